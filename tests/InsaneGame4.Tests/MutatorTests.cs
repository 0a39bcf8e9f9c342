/*
 * Checks how a round's game modes are rolled from the settings placed on the current game info: a
 * mode set to always is active and one set to never is not, a mode left at Low comes up at about
 * its chance, and invisible terrain needs terrain on. Each check installs a GameSettings through
 * setGameSettings first, then builds a Mutators or RoundInfo, which reads it.
 */
using InsaneGame4.GameData;
using Xunit;

namespace InsaneGame4.Tests
{
    public class MutatorTests
    {
        /// <summary>
        /// Rolls a round's game modes from a custom slot where every mode is Low except the two
        /// given.
        /// </summary>
        static Mutators roll(MutatorType always, MutatorType never, bool hasTerrain)
        {
            GameSettings settings = new GameSettings();
            // The slot is chosen before the two modes are changed, and both changes go to that
            // same slot 1.
            settings.setCustomGameModeSlot(1);
            settings.setCustomGameModeEnabled(1, always, true);
            settings.setCustomGameModeEnabled(1, never, false);
            settings.HasTerrain = hasTerrain;
            // Installed before the constructor below, which rolls from the settings current at
            // that moment.
            Globals.get().CurrentGameInfo.setGameSettings(settings);
            return new Mutators();
        }

        [Fact]
        public void AModeSetToAlwaysIsActiveAndOneSetToNeverIsNot()
        {
            // Twenty rolls, so a mode left to chance would very likely land the wrong way at least
            // once.
            for (int i = 0; i < 20; i++)
            {
                Mutators mutators = roll(MutatorType.KingOfTheHill, MutatorType.VampireMode, true);
                Assert.True(mutators.isActive(MutatorType.KingOfTheHill));
                Assert.False(mutators.isActive(MutatorType.VampireMode));
            }
        }

        [Fact]
        public void ARoundRollsEachGameModeOnceAtItsChance()
        {
            using (GameDriver game = GameDriver.start())
            {
                // Every mode Low: one shot kills comes up in a tenth of the rounds.
                int rounds = game.call(() =>
                {
                    GameSettings settings = new GameSettings();
                    settings.setCustomGameModeSlot(1);
                    Globals.get().CurrentGameInfo.setGameSettings(settings);
                    int count = 0;
                    // 2000 rounds at a tenth give about 200, and the range checked below allows 70
                    // either way.
                    for (int i = 0; i < 2000; i++)
                    {
                        if (new RoundInfo().CurrentMutators.isActive(MutatorType.OneShotKills))
                            count++;
                    }
                    return count;
                });
                Assert.InRange(rounds, 130, 270);
            }
        }

        [Fact]
        public void InvisibleTerrainIsDroppedWhenTerrainIsOff()
        {
            Assert.True(roll(MutatorType.InvisibleTerrain, MutatorType.VampireMode, true).isActive(MutatorType.InvisibleTerrain));
            // The same roll with only HasTerrain changed.
            Assert.False(roll(MutatorType.InvisibleTerrain, MutatorType.VampireMode, false).isActive(MutatorType.InvisibleTerrain));
        }
    }
}
