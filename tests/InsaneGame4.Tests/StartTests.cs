/*
 * Starts the game and checks the first screen, the menu song and how many fonts, textures, sounds,
 * songs and effects MediaStore holds.
 */
using System.Collections;
using System.Reflection;
using InsaneGame4.ContentManagement;
using InsaneGame4.GameStates;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace InsaneGame4.Tests
{
    public class StartTests
    {
        static int storedCount(string field)
        {
            // Reads a private static dictionary of MediaStore by field name, so renaming that
            // field breaks these counts.
            IDictionary store = (IDictionary)typeof(MediaStore).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            foreach (object value in store.Values)
            {
                // Each stored entry must be non-null, not just present.
                Assert.NotNull(value);
            }
            return store.Count;
        }

        [Fact]
        public void TheTitleSplashShowsWithTheMenuSongAndAllContentLoaded()
        {
            using (GameDriver game = GameDriver.start())
            {
                game.wait(2);
                Assert.IsType<TitleSplashState>(game.Top);
                Assert.Equal(2, game.StateCount);
                // Queried inside call, so MediaPlayer is read on the game thread.
                Assert.True(game.call(() => MediaPlayer.State == MediaState.Playing && MediaPlayer.Queue.ActiveSong == MediaStore.getMusic("menu")));

                Assert.Equal(2, storedCount("fonts"));
                Assert.Equal(97, storedCount("textures"));
                Assert.Equal(12, storedCount("sounds"));
                Assert.Equal(3, storedCount("music"));
                Assert.Equal(19, storedCount("effects"));
            }
        }
    }
}
