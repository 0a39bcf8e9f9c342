/*
 * Round-trips GameSettings through the storage container and checks that a stream too short to
 * load leaves default values. The container is reached by retrying
 * StorageManager.getStorageContainer, each write or read is followed by closeStorageContainer, and
 * reading back opens the container again.
 */
using System.IO;
using InsaneGame4.ContentManagement;
using InsaneGame4.GameData;
using InsaneGame4.WorldObjects;
using Microsoft.Xna.Framework.Storage;
using Xunit;

namespace InsaneGame4.Tests
{
    public class SettingsTests
    {
        static StorageContainer openContainer()
        {
            StorageContainer container = null;
            // Up to ten tries, stopping at the first non-null container; the assert fails the test
            // if all ten give null.
            for (int i = 0; i < 10 && container == null; i++)
            {
                container = StorageManager.getStorageContainer();
            }
            Assert.NotNull(container);
            return container;
        }

        [Fact]
        public void SavedSettingsAreReadBackThroughTheStorageDevice()
        {
            GameSettings saved = new GameSettings();
            saved.decrementMusicVolume();
            saved.incrementRoundLimit();
            saved.setCustomPowerupSlot(2);
            saved.setCustomPowerupEnabled(2, PowerupType.Drill, false);

            StorageContainer container = openContainer();
            BinaryWriter writer = new BinaryWriter(container.CreateFile("savegame.sav"));
            Assert.True(saved.save(writer));
            // Closing the writer flushes it before the container is closed.
            writer.Close();
            StorageManager.closeStorageContainer();

            container = openContainer();
            Assert.True(container.FileExists("savegame.sav"));
            GameSettings loaded = new GameSettings();
            BinaryReader reader = new BinaryReader(container.OpenFile("savegame.sav", FileMode.Open));
            Assert.True(loaded.load(reader));
            reader.Close();
            StorageManager.closeStorageContainer();

            Assert.Equal(9, loaded.getRawMusicVolume());
            Assert.Equal(saved.getRoundLimit(), loaded.getRoundLimit());
            // Proves incrementRoundLimit changed the value, so the equality above is not met by
            // defaults alone.
            Assert.NotEqual(new GameSettings().getRoundLimit(), loaded.getRoundLimit());
            Assert.True(loaded.isCustomPowerupFrequency());
            Assert.Equal(2, loaded.getCustomPowerupFrequencySlot());
            Assert.False(loaded.isPowerupEnabled(PowerupType.Drill));
            // Shotgun still on shows that disabling Drill in slot 2 touched only Drill.
            Assert.True(loaded.isPowerupEnabled(PowerupType.Shotgun));
        }

        [Fact]
        public void AShortFileLoadsTheDefaultsNotHalfTheFile()
        {
            GameSettings settings = new GameSettings();
            settings.decrementMusicVolume();
            Assert.False(settings.load(new BinaryReader(new MemoryStream(new byte[] { 5, 3 }))));
            // A failed load of just two bytes still puts the volume back to 10, not the
            // decremented value set before it.
            Assert.Equal(10, settings.getRawMusicVolume());
        }
    }
}
