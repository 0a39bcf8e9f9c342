/*
 * Drives the full game through the virtual pad from the main menu into match options, edits custom
 * slot 1 of the powerups and of the game modes on their customise screens, then starts a match and
 * checks that the match's settings and its first round carry both edits. Each edit is read back
 * from GeneralGameSettings right after the presses that make it, so a wrong menu position fails at
 * that step rather than at the end.
 */
using System.Linq;
using InsaneGame4.GameData;
using InsaneGame4.GameStates;
using InsaneGame4.WorldObjects;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace InsaneGame4.Tests
{
    /// <summary>
    /// The full game's customise screens for game modes and powerups, opened from match options.
    /// </summary>
    public class CustomiseTests
    {
        [Fact]
        public void TheCustomiseScreensChangeAGameModeAndAPowerupThatTheMatchUses()
        {
            // Disposing the driver at the end of the using block closes the game even when an
            // assertion throws.
            using (GameDriver game = GameDriver.start())
            {
                // Guide starts in trial mode; the test switches it off before any menu is reached,
                // as the unplug test in DeathmatchTests does too.
                game.call(() => Guide.IsTrialMode = false);
                game.toMainMenu();
                game.press(Buttons.DPadUp);
                game.press(Buttons.A);
                game.waitFor<OptionsState>();

                // From GO! up to Random powerups, right to Custom 1: Double fire switched off.
                game.press(Buttons.DPadUp);
                game.press(Buttons.DPadUp);
                game.press(Buttons.DPadUp);
                game.press(Buttons.DPadRight);
                game.press(Buttons.DPadRight);
                game.press(Buttons.A);
                game.waitFor<CustomisePowerupsState>();
                game.press(Buttons.DPadDown);
                game.press(Buttons.DPadLeft);
                // Custom 1 is slot index 0 here; 0 is the switched-off value that the Left press
                // on the Double fire row should have set.
                Assert.Equal(0, game.call(() => Globals.get().GeneralGameSettings.getCustomPowerupEnabledIndex(0, PowerupType.DoubleFireRate)));
                game.press(Buttons.B);
                game.waitFor<OptionsState>();

                // Random game modes at Custom 1: One shot kills from Low to Always.
                game.press(Buttons.DPadUp);
                game.press(Buttons.DPadRight);
                game.press(Buttons.DPadRight);
                game.press(Buttons.A);
                game.waitFor<CustomiseMutatorsState>();
                game.press(Buttons.DPadRight);
                game.press(Buttons.DPadRight);
                // Two Right presses move the frequency two steps from Low to Always, read back as
                // the enum's int value for slot 0.
                Assert.Equal((int)GameModeFrequency.Always, game.call(() => Globals.get().GeneralGameSettings.getCustomGameModeFrequencyIndex(0, MutatorType.OneShotKills)));
                game.press(Buttons.B);
                game.waitFor<OptionsState>();

                game.press(Buttons.Start);
                game.waitFor<PlayerSelectState3>();
                // With one pad connected, two presses of A take its player from the lobby into the
                // round, as the first pad's two presses ready and start in the unplug test.
                game.press(Buttons.A);
                game.press(Buttons.A);
                game.waitFor<GameplayState>();
                GameSettings match = game.call(() => Globals.get().CurrentGameInfo.CurrentGameSettings);
                // Of the six powerups listed, only DoubleFireRate must drop out of the match's
                // enabled ones: the slot 0 edit reached CurrentGameSettings and the other five
                // stayed on.
                Assert.Equal(new[] { PowerupType.TouchKill, PowerupType.Drill, PowerupType.Shotgun, PowerupType.TimeSlow, PowerupType.Laser },
                    game.call(() => new[] { PowerupType.TouchKill, PowerupType.Drill, PowerupType.DoubleFireRate, PowerupType.Shotgun, PowerupType.TimeSlow, PowerupType.Laser }.Where(match.isPowerupEnabled).ToArray()));
                Assert.True(game.call(() => match.getGameModeFrequency(MutatorType.OneShotKills) == GameModeFrequency.Always && Globals.get().CurrentRoundInfo.CurrentMutators.isActive(MutatorType.OneShotKills)));
            }
        }
    }
}
