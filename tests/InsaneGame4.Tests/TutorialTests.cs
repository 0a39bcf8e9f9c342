/*
 * Plays Learn to play through the virtual pad in trial mode and checks TutorialManager on its own.
 * The played tests step through the main menu, the PlayerSelectState3 lobby, a TutorialState tip,
 * GameplayState and the EndGameState scores, until TutorialTrialEndState lies over
 * EndGameSummaryState. Game objects are read inside game.call or game.until, on the game thread,
 * and private fields by name through game.field, so renaming those fields breaks the tests. The
 * last two tests build a fresh TutorialManager inside call and step it with nextTutorial to check
 * lesson order and each lesson's settings without playing rounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InsaneGame4.GameData;
using InsaneGame4.GameStates;
using InsaneGame4.Menu;
using InsaneGame4.Transition;
using InsaneGame4.Tutorial;
using InsaneGame4.WorldObjects;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace InsaneGame4.Tests
{
    /// <summary>
    /// Learn to play and the trial limits around it, played through the virtual pad.
    /// </summary>
    public class TutorialTests
    {
        [Fact]
        public void LearnToPlayOpensEachRoundWithItsLessonAndPlaysToTheSummary()
        {
            using (GameDriver game = GameDriver.start())
            {
                game.toMainMenu();
                game.press(Buttons.A);
                PlayerSelectState3 lobby = game.waitFor<PlayerSelectState3>();
                MenuTextBox trialHint = game.field<MenuTextBox>(lobby, "trialModeInstruction");
                // The presses wait until the trial hint is active; they then ready the opener and
                // start the round.
                Assert.True(game.until(() => trialHint.IsActive, 30));
                game.press(Buttons.A);
                game.press(Buttons.A);

                // The tip ignores A for its first 2 s; an AI ship filled the second place.
                TutorialState tip = game.waitFor<TutorialState>();
                game.press(Buttons.A);
                // Still Active after the early press, so that A was ignored rather than starting
                // to close the tip.
                Assert.Equal(TransitionState.Active, game.call(() => tip.CurrentTransitionState));
                // A ControllerIndex of -1 marks the AI place: the first place has the pad, the
                // second is AI.
                Assert.Equal(new[] { false, true }, game.call(() => Globals.get().CurrentGameInfo.PlayerData.Select(p => p.ControllerIndex == -1).ToArray()));

                List<int> played = new List<int>();
                while (true)
                {
                    TutorialObject lesson = TutorialPlay.closeTip(game);
                    // Every lesson comes once; the first four come in index order 0 to 3, any
                    // order after.
                    Assert.DoesNotContain(lesson.Index, played);
                    if (played.Count < 4)
                        Assert.Equal(played.Count, lesson.Index);
                    played.Add(lesson.Index);

                    // Terrain from the Terrain lesson (the third) on; the lesson's powerup lies
                    // in the arena, or its game mode runs.
                    GameSettings settings = game.call(() => Globals.get().CurrentGameInfo.CurrentGameSettings);
                    World world = game.call(() => Globals.get().WorldInfo.CurrentWorld);
                    // Both the settings flag and a non-empty terrain in the world must match, so
                    // neither is off while the other is on.
                    Assert.Equal(played.Count >= 3, game.call(() => settings.HasTerrain));
                    Assert.Equal(played.Count >= 3, !game.field<bool>(world.Terrain, "isEmpty"));
                    PowerupType powerup;
                    // The powerup must be both enabled and lying in the world as a
                    // PowerupContainer of that type.
                    if (TutorialPlay.PowerupOf.TryGetValue(lesson.Type, out powerup))
                        Assert.True(game.call(() => settings.isPowerupEnabled(powerup) && world.Powerups.Any(c => ((PowerupContainer)c).Type == powerup)));
                    MutatorType gameMode;
                    if (TutorialPlay.GameModeOf.TryGetValue(lesson.Type, out gameMode))
                        Assert.True(game.call(() => Globals.get().CurrentRoundInfo.CurrentMutators.isActive(gameMode)));

                    TutorialPlay.winRound(game);
                    TutorialPlay.continueFromScores(game);
                    // After the scores comes either the next tip or the trial end screen, which
                    // ends the loop.
                    Assert.True(game.until(() => TutorialPlay.top(game) is TutorialState || TutorialPlay.top(game) is TutorialTrialEndState, 120));
                    if (game.Top is TutorialTrialEndState)
                        break;
                }

                // The trial tutorial is ten rounds; the summary lies under the trial end screen.
                Assert.Equal(10, played.Count);
                // Names are read top first from the stack.
                Assert.Equal(new[] { "TutorialTrialEndState", "EndGameSummaryState" }, game.call(() => TutorialPlay.states(game).Select(s => s.Name()).ToArray()));
            }
        }

        [Fact]
        public void TheTrialEndScreenListsLessonsMissedYCannotBuyAndAClosesIt()
        {
            using (GameDriver game = GameDriver.start())
            {
                game.toMainMenu();
                TutorialPlay.startTutorial(game);
                TutorialPlay.closeTip(game);
                // This round is made the tutorial's last.
                game.call(() => Globals.get().CurrentGameInfo.NumRoundsPlayed = Globals.get().CurrentGameInfo.CurrentGameSettings.getRoundLimit() - 1);
                // With a round limit of 10, as checked for every lesson in the last test, the line
                // above sets 9 rounds played, so this win reaches the limit.
                TutorialPlay.winRound(game);
                TutorialPlay.continueFromScores(game);

                TutorialTrialEndState trialEnd = game.waitFor<TutorialTrialEndState>();
                int[] listed = game.field<int[]>(trialEnd, "tutorialIndexes");
                List<TutorialObject> lessons = game.call(() => Globals.get().TutorialManager.Tutorials);
                // Three different lessons are listed, each not yet shown and none of them
                // InvisibleTerrain; lesson 0, the one just played, counts as shown.
                Assert.Equal(3, listed.Distinct().Count());
                Assert.All(listed, i => Assert.False(game.call(() => lessons[i].HasBeenShown || lessons[i].Type == TutorialType.InvisibleTerrain)));
                Assert.True(game.call(() => lessons[0].HasBeenShown));

                // Waits until the trial end screen has been open 2 s; then Y brings a refusal box,
                // A closes it back to the trial end screen, and a second A goes on to the summary.
                Assert.True(game.until(() => TutorialPlay.openFor<TutorialTrialEndState>(game, 2), 60));
                game.press(Buttons.Y);
                ConfirmBoxState refusal = game.waitFor<ConfirmBoxState>();
                Assert.Contains("cannot\nbe used to purchase", game.field<string>(refusal, "questionText"));
                game.press(Buttons.A);
                game.waitFor<TutorialTrialEndState>();
                game.press(Buttons.A);

                game.waitFor<EndGameSummaryState>();
                // B on the summary, once open 4 s, returns to the main menu, where option 0 is now
                // enabled.
                Assert.True(game.until(() => TutorialPlay.openFor<EndGameSummaryState>(game, 4), 60));
                game.press(Buttons.B);
                MenuBox mainMenu = game.field<MenuBox>(game.waitFor<MainMenuState>(), "mainMenu");
                Assert.False(game.call(() => mainMenu.getOption(0).IsDisabled));
            }
        }

        [Fact]
        public void ATipUnlocksDeathmatchWhereCustomValuesAskToBuy()
        {
            using (GameDriver game = GameDriver.start())
            {
                MenuBox mainMenu = game.field<MenuBox>(game.toMainMenu(), "mainMenu");
                // Option 0 starts disabled before any lesson is played.
                Assert.True(game.call(() => mainMenu.getOption(0).IsDisabled));
                TutorialPlay.startTutorial(game);
                TutorialPlay.closeTip(game);

                // The round is left from the pause screen.
                Assert.True(game.until(() => TutorialPlay.top(game) is GameplayState && Globals.get().CurrentRoundInfo.RoundTimer > 3.2, 120));
                game.press(Buttons.Start);
                game.waitFor<PauseState>();
                game.press(Buttons.B);
                game.waitFor<ConfirmBoxState>();
                game.press(Buttons.A);
                mainMenu = game.field<MenuBox>(game.waitFor<MainMenuState>(), "mainMenu");
                // Leaving after a single tip is enough to enable option 0.
                Assert.False(game.call(() => mainMenu.getOption(0).IsDisabled));

                // Deathmatch: from GO! up to Random powerups, right to Custom 1; A offers the
                // purchase and No goes back.
                game.press(Buttons.A);
                game.waitFor<OptionsState>();
                game.press(Buttons.DPadUp);
                game.press(Buttons.DPadUp);
                game.press(Buttons.DPadUp);
                game.press(Buttons.DPadRight);
                game.press(Buttons.DPadRight);
                // Confirms the presses landed on a custom powerup frequency before A.
                Assert.True(game.call(() => Globals.get().GeneralGameSettings.isCustomPowerupFrequency()));
                game.press(Buttons.A);
                ConfirmBoxState offer = game.waitFor<ConfirmBoxState>();
                Assert.Contains("Purchase the game now?", game.field<string>(offer, "questionText"));
                // B answers No, closing the offer back to the options screen.
                game.press(Buttons.B);
                game.waitFor<OptionsState>();

                // Random game modes at Custom 1: Yes brings the purchase message.
                game.press(Buttons.DPadUp);
                // From Random game modes, two rights reach Custom 1.
                game.press(Buttons.DPadRight);
                game.press(Buttons.DPadRight);
                game.press(Buttons.A);
                offer = game.waitFor<ConfirmBoxState>();
                Assert.Contains("Purchase the game now?", game.field<string>(offer, "questionText"));
                game.press(Buttons.A);
                // Waits for a new confirm box on top, not the offer.
                Assert.True(game.until(() => TutorialPlay.top(game) is ConfirmBoxState && TutorialPlay.top(game) != offer, 60));
                Assert.Contains("cannot\nbe used to purchase", game.field<string>(game.Top, "questionText"));
            }
        }

        [Fact]
        public void LessonsRunInOrderThenAtRandomEachOnceWithRocketMatchAfterRockets()
        {
            using (GameDriver game = GameDriver.start())
            {
                // Twenty runs, since the lessons after the fourth are chosen at random.
                for (int run = 0; run < 20; run++)
                {
                    List<TutorialObject> order = game.call(() =>
                    {
                        TutorialManager manager = new TutorialManager();
                        List<TutorialObject> shown = new List<TutorialObject>();
                        // The loop stops when the manager has no current lesson; the cap of 40
                        // keeps a manager that never ends from looping forever.
                        for (manager.nextTutorial(); manager.getCurrentTutorial() != null && shown.Count < 40; manager.nextTutorial())
                            shown.Add(manager.getCurrentTutorial());
                        return shown;
                    });
                    Assert.Equal(new[] { 0, 1, 2, 3 }, order.Take(4).Select(t => t.Index));
                    // Sorted indexes equal 0 to 19: twenty lessons, each shown exactly once.
                    Assert.Equal(Enumerable.Range(0, 20), order.Select(t => t.Index).OrderBy(i => i));
                    // Rockets is shown before RocketMatch in every run.
                    Assert.True(order.FindIndex(t => t.Type == TutorialType.Rockets) < order.FindIndex(t => t.Type == TutorialType.RocketMatch));
                }
            }
        }

        [Fact]
        public void EachLessonSwitchesOnOnlyItsPowerupOrGameModeAndTerrainFromTheTerrainLesson()
        {
            using (GameDriver game = GameDriver.start())
            {
                var rounds = game.call(() =>
                {
                    TutorialManager manager = new TutorialManager();
                    // Read after each modifyGameSettings, so each entry holds what that lesson
                    // left in the current game settings.
                    GameSettings settings = Globals.get().CurrentGameInfo.CurrentGameSettings;
                    var seen = new List<(TutorialType type, bool terrain, bool insane, PowerupType[] powerups, MutatorType[] gameModes, string others)>();
                    for (manager.nextTutorial(); manager.getCurrentTutorial() != null && seen.Count < 40; manager.nextTutorial())
                    {
                        manager.modifyGameSettings();
                        // Only powerups from TouchKill to Laser in enum order are listed, and
                        // every mode not set to Never.
                        seen.Add((manager.getCurrentTutorial().Type, settings.HasTerrain, settings.HasInsaneMode,
                            Enum.GetValues<PowerupType>().Where(p => p >= PowerupType.TouchKill && p <= PowerupType.Laser && settings.isPowerupEnabled(p)).ToArray(),
                            Enum.GetValues<MutatorType>().Where(m => settings.getGameModeFrequency(m) != GameModeFrequency.Never).ToArray(),
                            settings.getPowerupFrequency() + " " + settings.AIDifficulty + " " + settings.getKillLimit() + " " + settings.getRoundLimit()));
                    }
                    return seen;
                });

                Assert.Equal(20, rounds.Count);
                for (int i = 0; i < rounds.Count; i++)
                {
                    var round = rounds[i];
                    PowerupType powerup;
                    MutatorType gameMode;
                    // i counts from 0, so terrain is on from the third lesson on.
                    Assert.Equal(i >= 2, round.terrain);
                    Assert.Equal(round.type == TutorialType.InsaneMode, round.insane);
                    // A lesson in neither map must turn on no powerup in that range and no game
                    // mode.
                    Assert.Equal(TutorialPlay.PowerupOf.TryGetValue(round.type, out powerup) ? new[] { powerup } : new PowerupType[0], round.powerups);
                    Assert.Equal(TutorialPlay.GameModeOf.TryGetValue(round.type, out gameMode) ? new[] { gameMode } : new MutatorType[0], round.gameModes);
                    // Powerups often, easy AI, no score limit, ten rounds in trial mode.
                    Assert.Equal("High Easy -1 10", round.others);
                }
                // After the lessons, the general settings are on no custom powerup or game mode
                // frequency.
                Assert.False(game.call(() => Globals.get().GeneralGameSettings.isCustomPowerupFrequency() || Globals.get().GeneralGameSettings.isCustomGameModeFrequency()));
            }
        }
    }
}
