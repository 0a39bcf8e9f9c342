/*
 * Plays deathmatches end to end through GameDriver and the virtual pad, reading and nudging the
 * game's globals inside game.call and game.until lambdas. Ships are moved, healed or held still
 * every frame so that each outcome does not wait on what the AI happens to do. Most tests start
 * from DeathmatchPlay.quiet, which removes terrain, powerups and game modes, and then switch on
 * only what they test. The rule tests skip play: they fill GameInfo and RoundInfo by hand, build a
 * PlayerScoreWidget, EndGameState or EndGameSummaryState directly, and read its private result
 * with field. The line-circle test runs no game at all.
 */
using System;
using System.IO;
using InsaneGame4.ContentManagement;
using InsaneGame4.GameData;
using InsaneGame4.GameStates;
using InsaneGame4.Menu;
using InsaneGame4.WorldObjects;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Xunit;
using static InsaneGame4.Tests.DeathmatchPlay;

namespace InsaneGame4.Tests
{
    /// <summary>
    /// A deathmatch from the lobby to the summary, played through the virtual pad: the pad's
    /// player against an AI ship.
    /// </summary>
    public class DeathmatchTests
    {
        [Fact]
        public void MatchStartSavesTheSettingsAndTheNextStartReadsThemBack()
        {
            using (GameDriver game = GameDriver.start())
            {
                game.startMatch(settings => settings.incrementRoundLimit());
                int roundLimit = game.call(() => Globals.get().GeneralGameSettings.getRoundLimit());
                // Any round limit but -1 passes here; what matters is that the same value comes
                // back after the restart.
                Assert.NotEqual(-1, roundLimit);
                // The storage stub opens containers under INSANEGAME_STORAGE_ROOT when it is set,
                // so this path expects the variable set and the container named InsaneGame to hold
                // savegame.sav once the match has started.
                Assert.True(File.Exists(Path.Combine(Environment.GetEnvironmentVariable("INSANEGAME_STORAGE_ROOT"), "InsaneGame", "savegame.sav")));
                Assert.True(game.call(() => MediaPlayer.Queue.ActiveSong == MediaStore.getMusic("ingame")));

                // After the restart the limit must be read back, and LoadedSettingsFromFile must
                // turn true, once the main menu is reached.
                game.restart();
                game.toMainMenu();
                Assert.True(game.until(() => Globals.get().BooleanStates.LoadedSettingsFromFile));
                Assert.Equal(roundLimit, game.call(() => Globals.get().GeneralGameSettings.getRoundLimit()));
            }
        }

        [Fact]
        public void ARoundIntroducesTheShipsCountsDownToGoAndAShotKillsTheAIShip()
        {
            using (GameDriver game = GameDriver.start())
            {
                GameplayState round = game.startMatch(quiet);
                // field returns the array object the state holds, so the later reads inside until
                // see the game's writes to it without fetching it again.
                bool[] introduced = game.field<bool[]>(round, "shipIntroduced");
                // Both ships must be introduced while RoundTimer is still 0, that is, before the
                // countdown has moved.
                Assert.True(game.until(() => introduced[0] && introduced[1] && Round.RoundTimer == 0));
                untilGo(game);
                Assert.Equal(GameProgress.GameInProgress, game.field<GameProgress>(round, "gameProgress"));

                // The stick's +Y is up; the ship must then reach a Y velocity below -20, so upward
                // flight is negative Y on screen.
                game.call(() => game.Pad.setLeftStick(new Vector2(0, 1)));
                Assert.True(game.until(() => ship(0).Velocity.Y < -20));
                game.call(() => game.Pad.setLeftStick(Vector2.Zero));

                shootDown(game, 1);
                game.waitFor<EndGameState>();
                Assert.Equal(0, game.call(() => Round.RoundWinner));
                Assert.Equal(1, game.call(() => Globals.get().CurrentGameInfo.PlayerData[0].Score));
                Assert.Equal(0, game.call(() => Globals.get().CurrentGameInfo.PlayerData[1].Score));
                Assert.Equal(KillMethod.Shot, game.call(() => Round.getPlayerData(1).KilledMethod));
                // The kill is credited to the ship the pad flies, compared by ShipIndex rather
                // than by list position.
                Assert.Equal(game.call(() => ship(0).ShipIndex), game.call(() => Round.getPlayerData(1).KilledBy));
            }
        }

        [Fact]
        public void TerrainHoldsLandThatIsDrawnAndABulletDigsAHole()
        {
            using (GameDriver game = GameDriver.start())
            {
                game.startMatch(settings => { quiet(settings); settings.HasTerrain = true; });
                untilGo(game);
                // Land with a clear run of 100 pixels to its left, where the ship is held.
                Point land = game.call(() =>
                {
                    // Scans rows every 4 pixels, 40 in from the top and bottom, for a land pixel
                    // with air to its left; x starts 140 in from the left so that x - 100 stays 40
                    // inside the boundary.
                    Rectangle level = Globals.get().WorldInfo.LevelBoundary;
                    for (int y = level.Top + 40; y < level.Bottom - 40; y += 4)
                    {
                        for (int x = level.Left + 140; x < level.Right - 40; x++)
                        {
                            bool clear = true;
                            // For a candidate at (500, 300) this checks x 499 down to 400 at y
                            // 280, 284 and so on to 320, 11 rows in all; a single land pixel among
                            // them rejects the candidate.
                            for (int dx = 1; dx <= 100 && clear; dx++)
                            {
                                for (int dy = -20; dy <= 20 && clear; dy += 4)
                                {
                                    clear = Arena.Terrain.getValue(x - dx, y + dy) == 0;
                                }
                            }
                            if (clear && Arena.Terrain.getValue(x, y) == 1)
                                return new Point(x, y);
                        }
                    }
                    // Point.Zero marks that no such spot exists, which the next assertion rejects.
                    return Point.Zero;
                });
                Assert.NotEqual(Point.Zero, land);
                // The terrain texture is read at the same coordinates as getValue, so land must
                // show as a pixel with alpha above 0.
                Assert.True(game.call(() => terrainPixel(land).A) > 0, "the land is not drawn");

                game.call(() => game.Pad.setRightStick(new Vector2(1, 0)));
                // Neither ship may die and end the round before the hole is dug.
                bool dug = game.until(() =>
                {
                    // Both ships are healed every frame, since a death ends the round before the
                    // bullets have dug through.
                    ship(0).setFullHealth();
                    ship(1).setFullHealth();
                    // 70 pixels to the left keeps the ship inside the clear 100-pixel run, in open
                    // air and facing the land.
                    ship(0).Position = new Vector2(land.X - 70, land.Y);
                    ship(0).Velocity = Vector2.Zero;
                    return Arena.Terrain.getValue(land.X, land.Y) == 0;
                }, 90);
                game.call(() => game.Pad.setRightStick(Vector2.Zero));
                Assert.True(dug, "no hole was dug");
                // A dug hole must also clear the drawn pixel, so the texture is updated along with
                // the values.
                Assert.Equal(0, game.call(() => terrainPixel(land).A));
            }
        }

        /// <summary>
        /// Copies one pixel of mip level 0 of the terrain texture, at the given point, into a
        /// one-element array.
        /// </summary>
        static Color terrainPixel(Point at)
        {
            Color[] pixel = new Color[1];
            Arena.Terrain.Texture.GetData(0, new Rectangle(at.X, at.Y, 1, 1), pixel, 0, 1);
            return pixel[0];
        }

        [Fact]
        public void APowerupCrateFliesInAndPickingItUpSetsTheShipsPowerup()
        {
            using (GameDriver game = GameDriver.start())
            {
                game.startMatch(settings =>
                {
                    quiet(settings);
                    // With five of the six powerups switched off, Shotgun is the only one a crate
                    // can carry, which the assertion on crate.Type relies on.
                    settings.setCustomPowerupSlotFrequency(0, PowerupFrequency.High);
                    foreach (PowerupType type in new PowerupType[] { PowerupType.TouchKill, PowerupType.Drill, PowerupType.DoubleFireRate, PowerupType.TimeSlow, PowerupType.Laser })
                        settings.setCustomPowerupEnabled(0, type, false);
                });
                untilGo(game);
                // The AI's shots must not end the round before the first crate comes.
                Assert.True(game.until(() =>
                {
                    // Only the pad's ship is healed, as the AI ship may shoot it while the test
                    // waits up to 120 frames for a crate.
                    ship(0).setFullHealth();
                    return Arena.Powerups.Count > 0;
                }, 120), "no crate flew in");
                PowerupContainer crate = game.call(() => (PowerupContainer)Arena.Powerups[0]);
                Assert.Equal(PowerupType.Shotgun, crate.Type);
                Assert.True(game.until(() =>
                {
                    // The crate is placed 20 pixels right of the ship every frame, so the ship's
                    // own drift cannot carry it away before the pickup.
                    crate.Position = ship(0).Position + new Vector2(20, 0);
                    return ship(0).CurrentPowerup == PowerupType.Shotgun;
                }, 30));
                // crate is the same object taken from the list earlier, so the check is that the
                // pickup removed that very crate.
                Assert.False(game.call(() => Arena.Powerups.Contains(crate)));
            }
        }

        [Fact]
        public void EveryGameModeSetToAlwaysIsActiveInTheRound()
        {
            using (GameDriver game = GameDriver.start())
            {
                game.startMatch(settings =>
                {
                    // Slot index 1 is used with every mode enabled, without quiet, so terrain and
                    // powerups keep their defaults.
                    settings.setCustomGameModeSlot(1);
                    foreach (MutatorType mode in Enum.GetValues(typeof(MutatorType)))
                        settings.setCustomGameModeEnabled(1, mode, true);
                });
                foreach (MutatorType mode in Enum.GetValues(typeof(MutatorType)))
                    Assert.True(game.call(() => Round.CurrentMutators.isActive(mode)), mode + " is not active");
                // One hill and a Laser on both ships are what the modes set up before play starts;
                // the rockets are checked only after GO!.
                Assert.Equal(1, game.call(() => Arena.Hills.Count));
                Assert.Equal(PowerupType.Laser, game.call(() => ship(0).CurrentPowerup));
                Assert.Equal(PowerupType.Laser, game.call(() => ship(1).CurrentPowerup));

                untilGo(game);
                // The rockets of rocket match, fired at the AI ship.
                game.call(() => game.Pad.setRightStick(new Vector2(1, 0)));
                Assert.True(game.until(() =>
                {
                    // The AI ship is held 150 pixels to the right while it lives; the test needs
                    // only a fired Missile, not a kill.
                    if (ship(1).IsAlive)
                        ship(1).Position = ship(0).Position + new Vector2(150, 0);
                    return Arena.Bullets.Exists(bullet => bullet is Missile);
                }, 60), "no rocket was fired");
                game.call(() => game.Pad.setRightStick(Vector2.Zero));
            }
        }

        [Fact]
        public void KingOfTheHillAwardsTheRoundToTheShipHoldingTheHill()
        {
            using (GameDriver game = GameDriver.start())
            {
                game.startMatch(settings =>
                {
                    quiet(settings);
                    settings.setCustomGameModeEnabled(0, MutatorType.KingOfTheHill, true);
                    // A lower AI difficulty, with the AI ship also kept away from the hill, leaves
                    // the pad's ship to hold the hill unchallenged.
                    settings.decrementAIDifficulty();
                });
                untilGo(game);
                Vector2 hill = game.call(() => Arena.Hills[0].Position);
                // Sends the AI ship to the opposite quarter of the screen around (640, 360): a
                // hill at (300, 500) gives (1150, 120).
                Vector2 away = game.call(() => new Vector2(hill.X < 640 ? 1150 : 130, hill.Y < 360 ? 600 : 120));
                Assert.True(game.until(() =>
                {
                    ship(0).Position = hill;
                    ship(0).Velocity = Vector2.Zero;
                    if (ship(1).IsAlive)
                    {
                        ship(1).Position = away;
                        ship(1).Velocity = Vector2.Zero;
                    }
                    // The round is decided when the AI ship dies, which the assertions after the
                    // end screen credit to the hill.
                    return !ship(1).IsAlive;
                }, 90), "the hill was not taken");
                game.waitFor<EndGameState>();
                Assert.Equal(0, game.call(() => Round.RoundWinner));
                Assert.Equal(KillMethod.Hill, game.call(() => Round.getPlayerData(1).KilledMethod));
                Assert.Equal(1, game.call(() => Globals.get().CurrentGameInfo.PlayerData[0].Score));
            }
        }

        [Fact]
        public void AIShipsMoveAndFire()
        {
            using (GameDriver game = GameDriver.start())
            {
                game.startMatch(quiet);
                Assert.True(game.call(() => Globals.get().CurrentGameInfo.PlayerData[1].IsAI));
                untilGo(game);
                Vector2 start = game.call(() => ship(1).Position);
                int aiShip = game.call(() => ship(1).ShipIndex);
                bool moved = false, fired = false;
                Assert.True(game.until(() =>
                {
                    // Both flags are ORed in across frames, since the AI may move and fire at
                    // different times; the message reports which one never happened.
                    moved |= Vector2.Distance(start, ship(1).Position) > 50;
                    // A bullet counts only when its ParentPlayer equals the AI ship's ShipIndex,
                    // so the pad's ship, which does not fire here, cannot satisfy it.
                    fired |= Arena.Bullets.Exists(bullet => ((Bullet)bullet).ParentPlayer == aiShip);
                    return moved && fired;
                }, 120), "moved " + moved + ", fired " + fired);
            }
        }

        [Fact]
        public void InsaneModeWarpsTheScreenFromADeadPlayersPad()
        {
            using (GameDriver game = GameDriver.start())
            {
                game.startMatch(settings => { quiet(settings); settings.HasInsaneMode = true; });
                untilGo(game);
                // The AI ship rams the pad's ship.
                Assert.True(game.until(() =>
                {
                    // The AI ship gets TouchKill and is pushed 20 pixels from the pad's ship every
                    // frame, so contact kills the pad's player.
                    ship(1).CurrentPowerup = PowerupType.TouchKill;
                    ship(1).Position = ship(0).Position + new Vector2(20, 0);
                    return !ship(0).IsAlive;
                }, 30));
                // The warp starts at 0; once the pad's player is dead, its right stick must turn
                // the screen past 0.3 within 30 frames.
                Assert.Equal(0f, game.call(() => Globals.get().InsaneParameters.Rotation));
                game.call(() => game.Pad.setRightStick(new Vector2(1, 0)));
                Assert.True(game.until(() => Globals.get().InsaneParameters.Rotation > 0.3f, 30));
                game.call(() => game.Pad.setRightStick(Vector2.Zero));

                // The round's end: B, then A on the question, quits to the menu.
                EndGameState end = game.waitFor<EndGameState>();
                // At the round's end the music plays at half volume.
                Assert.Equal(0.5f, game.call(() => MusicManager.VolumeModifier));
                // The test waits for the end screen's private timer to reach 4 before pressing,
                // and every other end screen in the tests is handled the same way.
                Assert.True(game.until(() => field<double>(end, "timer") >= 4, 60));
                game.press(Buttons.B);
                game.waitFor<ConfirmBoxState>();
                game.press(Buttons.A);
                game.waitFor<MainMenuState>();
            }
        }

        [Fact]
        public void RoundsGoOnToTheLimitThenTheSummaryWhereXPlaysAgainAndBReturnsToTheMenu()
        {
            using (GameDriver game = GameDriver.start())
            {
                // setRoundLimit(2) must read back as a limit of 2 rounds, checked next.
                GameplayState first = game.startMatch(settings => { quiet(settings); settings.setRoundLimit(2); });
                Assert.Equal(2, game.call(() => Globals.get().CurrentGameInfo.CurrentGameSettings.getRoundLimit()));
                untilGo(game);
                shootDown(game, 1);
                // B on the round's end asks first; No keeps the match going.
                EndGameState end = game.waitFor<EndGameState>();
                Assert.True(game.until(() => field<double>(end, "timer") >= 4, 60));
                game.press(Buttons.B);
                game.waitFor<ConfirmBoxState>();
                // B on the question answers No and goes back to the round's end screen, and A
                // there starts the next round.
                game.press(Buttons.B);
                game.waitFor<EndGameState>();
                game.press(Buttons.A);

                GameplayState second = game.waitFor<GameplayState>();
                // The second round runs in a new GameplayState object, not the first one resumed.
                Assert.NotSame(first, second);
                Assert.Equal(1, game.call(() => Globals.get().CurrentGameInfo.NumRoundsPlayed));
                winRound(game);
                EndGameSummaryState summary = game.waitFor<EndGameSummaryState>();
                Assert.Equal(2, game.call(() => Globals.get().CurrentGameInfo.PlayerData[0].Score));
                Assert.True(game.call(() => MediaPlayer.Queue.ActiveSong == MediaStore.getMusic("endgame")));
                // Insane mode's screen warp on the summary, from any pad.
                game.call(() => game.Pad.setRightStick(new Vector2(-1, 0)));
                Assert.True(game.until(() => Globals.get().InsaneParameters.Rotation < -0.3f, 30));
                game.call(() => game.Pad.setRightStick(Vector2.Zero));

                Assert.True(game.until(() => field<double>(summary, "timer") >= 4, 60));
                // X starts a new match: rounds played and scores go back to 0 while the same
                // settings stay in use.
                game.press(Buttons.X);
                game.waitFor<GameplayState>();
                Assert.Equal(0, game.call(() => Globals.get().CurrentGameInfo.NumRoundsPlayed));
                Assert.Equal(0, game.call(() => Globals.get().CurrentGameInfo.PlayerData[0].Score));
                // A match of one round this time, to reach the summary again sooner.
                game.call(() => Globals.get().CurrentGameInfo.CurrentGameSettings.setRoundLimit(1));
                winRound(game);
                summary = game.waitFor<EndGameSummaryState>();
                Assert.True(game.until(() => field<double>(summary, "timer") >= 4, 60));
                game.press(Buttons.B);
                game.waitFor<MainMenuState>();
            }
        }

        [Fact]
        public void StartPausesAndResumesXOpensTheOptionsAndBThenAQuits()
        {
            using (GameDriver game = GameDriver.start())
            {
                game.startMatch(quiet);
                untilGo(game);
                game.press(Buttons.Start);
                game.waitFor<PauseState>();
                Assert.True(game.call(() => Globals.get().BooleanStates.GamePaused));
                // Pausing drops the music to 0.3 of its volume, and resuming restores it to 1.
                Assert.Equal(0.3f, game.call(() => MusicManager.VolumeModifier));
                double paused = game.call(() => Round.RoundTimer);
                // Half a second of waiting must leave RoundTimer unchanged, so the paused round
                // does not advance.
                game.wait(0.5);
                Assert.Equal(paused, game.call(() => Round.RoundTimer));

                game.press(Buttons.Start);
                game.waitFor<GameplayState>();
                Assert.False(game.call(() => Globals.get().BooleanStates.GamePaused));
                Assert.Equal(1f, game.call(() => MusicManager.VolumeModifier));
                // After resuming, the timer must pass the paused value by more than 0.2.
                Assert.True(game.until(() => Round.RoundTimer > paused + 0.2));

                game.press(Buttons.Start);
                game.waitFor<PauseState>();
                game.press(Buttons.X);
                game.waitFor<GameOptionsState>();
                game.press(Buttons.B);
                game.waitFor<PauseState>();
                game.press(Buttons.B);
                game.waitFor<ConfirmBoxState>();
                game.press(Buttons.A);
                game.waitFor<MainMenuState>();
            }
        }

        [Fact]
        public void APadUnpluggedMidRoundWaitsWithAMessageAndBackQuits()
        {
            using (GameDriver game = GameDriver.start())
            {
                // The second pad is attached inside game.call, as its own comments ask for the
                // game thread, and before the menus, so the lobby sees it.
                SecondPad second = game.call(() => new SecondPad());
                // The finally block detaches the virtual pad even when an assertion fails; unplug
                // returns at once when the pad is already gone, so the second call after a passing
                // run does nothing.
                try
                {
                    game.call(() => Guide.IsTrialMode = false);
                    game.toMainMenu();
                    game.press(Buttons.DPadUp);
                    game.press(Buttons.A);
                    game.waitFor<OptionsState>();
                    game.call(() => quiet(Globals.get().GeneralGameSettings));
                    game.press(Buttons.Start);
                    game.waitFor<PlayerSelectState3>();
                    // The second pad joins and readies, then the first readies and starts.
                    for (int i = 0; i < 2; i++)
                    {
                        game.call(() => second.setA(true));
                        game.call(() => second.setA(false));
                    }
                    game.press(Buttons.A);
                    game.press(Buttons.A);
                    GameplayState round = game.waitFor<GameplayState>();
                    // Player 1 must be the second pad's human player, not the AI ship.
                    Assert.False(game.call(() => Globals.get().CurrentGameInfo.PlayerData[1].IsAI));
                    untilGo(game);

                    game.call(() => second.unplug());
                    MenuTextBox message = game.field<MenuTextBox>(round, "unpluggedMessage");
                    // Unplugging mid-round must show the state's unplugged message within 30
                    // frames while the round timer stands still.
                    Assert.True(game.until(() => message.IsActive, 30), "no message");
                    double waiting = game.call(() => Round.RoundTimer);
                    game.wait(0.5);
                    Assert.Equal(waiting, game.call(() => Round.RoundTimer));

                    // Back on the remaining pad leaves the waiting round for the main menu.
                    game.press(Buttons.Back);
                    game.waitFor<MainMenuState>();
                }
                finally
                {
                    game.call(() => second.unplug());
                }
            }
        }

        /// <summary>
        /// Players for the rule tests, with the given scores and rounds last won.
        /// </summary>
        static GameInfo players(int[] scores, int[] latestRoundsWon, int roundsPlayed)
        {
            GameInfo info = Globals.get().CurrentGameInfo;
            // Clears the current players and adds one per score; LatestRoundWon is the round
            // number each last won.
            info.removeAllPlayers();
            for (int i = 0; i < scores.Length; i++)
            {
                info.PlayerData.Add(new GamePlayerData(i, i == 0 ? 0 : -1));
                info.PlayerData[i].Score = scores[i];
                info.PlayerData[i].LatestRoundWon = latestRoundsWon[i];
            }
            info.NumRoundsPlayed = roundsPlayed;
            // A fresh RoundInfo clears any winner left over from earlier calls.
            Globals.get().CurrentRoundInfo = new RoundInfo();
            return info;
        }

        [Fact]
        public void TheRoundWinnerScoresOnceAndTheTableRanksByScoreThenByTheLatestWin()
        {
            using (GameDriver game = GameDriver.start())
            {
                GameInfo info = null;
                PlayerScoreWidget table = game.call(() =>
                {
                    // Scores {1, 1, 0} with last wins {1, 2, 0} after 3 rounds, and player 2
                    // winning this round.
                    info = players(new int[] { 1, 1, 0 }, new int[] { 1, 2, 0 }, 3);
                    Round.RoundWinner = 2;
                    return new PlayerScoreWidget(false);
                });
                // Building the widget with false awarded the win: player 2 goes to 1 point and its
                // latest win becomes round 3, the rounds played.
                Assert.Equal(1, info.PlayerData[2].Score);
                Assert.Equal(3, info.PlayerData[2].LatestRoundWon);
                // Index 0 is the lowest rank: all three on one point, the latest winner leads.
                Assert.Equal(new int[] { 1, 2, 0 }, game.field<int[]>(table, "rankByPlayerIndex"));
                Assert.Equal(new int[] { 0, 1, 2 }, game.field<int[]>(table, "newRankByPlayerIndex"));

                // A drawn round and the pause screen's table award nothing.
                game.call(() =>
                {
                    Round.RoundWinner = -1;
                    new PlayerScoreWidget(false);
                    new PlayerScoreWidget(true);
                });
                // Scores stay {1, 1, 1} after a drawn round and a table built with true.
                Assert.Equal(new int[] { 1, 1, 1 }, info.PlayerData.ConvertAll(player => player.Score).ToArray());
            }
        }

        /// <summary>
        /// Whether the match ends when player 0, on one point after two rounds, wins the next
        /// round; the limits are table indexes (0 none, 2 two, 3 three).
        /// </summary>
        static bool endsAfterPlayerZeroWins(GameDriver game, byte killLimitIndex, byte roundLimitIndex)
        {
            return game.call(() =>
            {
                GameSettings settings = new GameSettings();
                settings.setKillLimit(killLimitIndex);
                settings.setRoundLimit(roundLimitIndex);
                Globals.get().CurrentGameInfo.setGameSettings(settings);
                players(new int[] { 1, 0 }, new int[] { 1, 0 }, 2);
                Round.RoundWinner = 0;
                // The state is destroyed at once; only its endOfGame verdict is kept.
                EndGameState end = new EndGameState();
                end.destroy();
                return field<bool>(end, "endOfGame");
            });
        }

        [Fact]
        public void TheMatchEndsAtTheScoreLimitOrTheRoundLimitAndTheSummaryCrownsTheTopScorer()
        {
            using (GameDriver game = GameDriver.start())
            {
                // A kill limit of two ends the match, as player 0 reaches 2 points.
                Assert.True(endsAfterPlayerZeroWins(game, 2, 0));
                // With a kill limit of three and a round limit of two, the match still ends after
                // this third round.
                Assert.True(endsAfterPlayerZeroWins(game, 3, 2));
                // With both limits at three the match goes on, and with neither limit it never
                // ends.
                Assert.False(endsAfterPlayerZeroWins(game, 3, 3));
                Assert.False(endsAfterPlayerZeroWins(game, 0, 0));

                int[] order = game.call(() =>
                {
                    // Scores {2, 3, 1}: the order lists player indexes from lowest to highest
                    // score, so player 1 on 3 points comes last.
                    players(new int[] { 2, 3, 1 }, new int[] { 2, 4, 1 }, 6);
                    return field<int[]>(new EndGameSummaryState(), "playerScoreOrder");
                });
                Assert.Equal(new int[] { 2, 0, 1 }, order);
            }
        }

        [Fact]
        public void AShotThatEndsInsideAShipMeetsItsEdge()
        {
            // The ship's centre is 2 off the shot's line and 3 beyond its end: the shot enters
            // where the line crosses the circle, sqrt(5 * 5 - 2 * 2) before the centre.
            Vector2? hit = Util.lineCircleIntersection(new Vector2(0, 0), new Vector2(10, 0), new Vector2(13, 2), 5);
            // 13 - sqrt(21) is about 8.42, inside the shot's run from 0 to 10; both coordinates
            // are compared to 3 decimal places.
            Assert.Equal(13 - Math.Sqrt(21), hit.Value.X, 3);
            Assert.Equal(0, hit.Value.Y, 3);
        }

        [Fact]
        public void ASoundFromBeyondTheScreenEdgePlays()
        {
            using (GameDriver game = GameDriver.start())
            {
                // There is no assertion: the test passes if playing a sound left of the screen and
                // far to its right throws nothing.
                game.call(() => SoundManager.playSound("explosion", new Vector2(-100, 360)));
                game.call(() => SoundManager.playSound("explosion", new Vector2(1500, 360)));
            }
        }
    }
}
