/*
 * Drives the menus, the lobby and the menu's background world through GameDriver's virtual pad and
 * checks the results, reading private menu fields with game.field and live values inside game.call
 * so each read happens on the game thread between frames. Each in-process test starts from
 * GameDriver.start, which brings the shared game back to its title splash in trial mode. One test
 * instead launches the built program in a process of its own on an Xvfb display, keeps the shared
 * game suspended while it does, and presses keys with xdotool. Tests that turn trial mode off or
 * plug in a second pad undo it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using InsaneGame4.GameData;
using InsaneGame4.GameStates;
using InsaneGame4.Menu;
using InsaneGame4.WorldObjects;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace InsaneGame4.Tests
{
    /// <summary>
    /// The menus, driven through the virtual pad as a player would.
    /// </summary>
    public class MenuTests
    {
        /// <summary>
        /// The value a menu row shows: the chosen one of its values.
        /// </summary>
        static string shownValue(GameDriver game, GameState state, string menuField, int row)
        {
            // The MenuBox is fetched from the state's private field by name, and the row is cast
            // to MenuOptionWithValues, so the row must be one that cycles through values.
            MenuOptionWithValues option = (MenuOptionWithValues)game.field<MenuBox>(state, menuField).getOption(row);
            // The shown text is the entry of the option's values at its current index, read on the
            // game thread so it matches the latest frame.
            return game.call(() => option.getValues()[option.getCurrentValueIndex()]);
        }

        /// <summary>
        /// Holds a key long enough for a slowly drawn frame to see it, then lets the game run on.
        /// </summary>
        static void holdKey(string display, string key, int thenWaitMilliseconds)
        {
            // The one-second hold spans at least one whole frame even when software rendering
            // makes frames slow, so the game sees the key go down.
            run("xdotool", "keydown " + key, display);
            Thread.Sleep(1000);
            run("xdotool", "keyup " + key, display);
            Thread.Sleep(thenWaitMilliseconds);
        }

        static Process run(string program, string arguments, string display)
        {
            // The working directory is the test output folder, so "dotnet InsaneGame4.dll" finds
            // the built program there; output is redirected so the caller can read the program's
            // console lines.
            ProcessStartInfo info = new ProcessStartInfo(program, arguments) { WorkingDirectory = AppContext.BaseDirectory, RedirectStandardOutput = true };
            // DISPLAY points both the program and xdotool at the Xvfb server started for this
            // test.
            info.Environment["DISPLAY"] = display;
            return Process.Start(info);
        }

        [Fact]
        public void TheProgramStartsAtTheSplashAndExitOnTheMainMenuQuits()
        {
            // The main menu reads saved settings as soon as the splash has gone, and says so.
            string save = Path.Combine(Environment.GetEnvironmentVariable("INSANEGAME_STORAGE_ROOT"), "InsaneGame", "savegame.sav");
            Directory.CreateDirectory(Path.GetDirectoryName(save));
            using (BinaryWriter writer = new BinaryWriter(File.Create(save)))
            {
                new GameSettings().save(writer);
            }

            // The program itself, as the README starts it, on a display of its own: with no pad
            // here it attaches the virtual pad, which the keyboard drives.
            GameDriver.suspend(true);
            // With -displayfd 1, Xvfb picks a free display number and writes it to its standard
            // output, which the next line reads.
            Process screen = Process.Start(new ProcessStartInfo("Xvfb", "-displayfd 1 -screen 0 1280x720x24") { RedirectStandardOutput = true });
            string display = ":" + screen.StandardOutput.ReadLine();
            Process program = run("dotnet", "InsaneGame4.dll", display);
            try
            {
                // With --sync, xdotool search blocks until the program has a visible window, so no
                // key is sent before the window exists.
                run("xdotool", "search --sync --onlyvisible --pid " + program.Id, display).WaitForExit();
                // Frames are slow on software OpenGL, so each screen's opening takes seconds here.
                Thread.Sleep(8000);
                // The program must still be running after eight seconds, so a crash on startup
                // fails here rather than at the key presses.
                Assert.False(program.HasExited);
                // Start leaves the splash; in trial mode the cursor is on Learn to play, and Exit
                // is two rows down.
                run("xdotool", "keydown Return", display).WaitForExit();
                // Reads the program's output line by line on another task until the "Loaded" line
                // appears, or returns false if the stream ends first.
                Task<bool> loaded = Task.Run(() =>
                {
                    string line;
                    while ((line = program.StandardOutput.ReadLine()) != null)
                    {
                        if (line == "Loaded")
                            return true;
                    }
                    return false;
                });
                // The two-minute wait is for this line reaching the test; the && ensures Result is
                // read only once the task has finished.
                Assert.True(loaded.Wait(120000) && loaded.Result);
                // Return is released only after "Loaded" appears, so the key is down for at least
                // as long as the splash takes to see it.
                run("xdotool", "keyup Return", display).WaitForExit();
                Thread.Sleep(8000);
                holdKey(display, "k", 4000);
                holdKey(display, "k", 4000);
                // The last key needs no pause after it, since the test then waits up to a minute
                // for the program to exit with code 0.
                holdKey(display, "space", 0);
                Assert.True(program.WaitForExit(60000));
                Assert.Equal(0, program.ExitCode);
            }
            finally
            {
                // Cleanup runs even when an assert fails, so no program or Xvfb process outlives
                // the test.
                if (!program.HasExited)
                    program.Kill();
                screen.Kill();
                // The shared game is resumed here; otherwise its frame hook would sleep for good
                // and later tests would hit post's timeout.
                GameDriver.suspend(false);
            }
        }

        [Fact]
        public void GameOptionsChangeTheMusicVolumeAndBCloses()
        {
            using (GameDriver game = GameDriver.start())
            {
                game.toMainMenu();
                game.choose(1);
                GameOptionsState options = game.waitFor<GameOptionsState>();
                string before = shownValue(game, options, "menu", 0);
                game.press(Buttons.DPadLeft);
                game.press(Buttons.DPadLeft);
                Assert.NotEqual(before, shownValue(game, options, "menu", 0));
                // The setting itself is checked as well as the shown text: after the two left
                // presses the raw music volume must be 8.
                Assert.Equal(8, game.call(() => Globals.get().GeneralGameSettings.getRawMusicVolume()));

                game.press(Buttons.B);
                game.waitFor<MainMenuState>();
            }
        }

        [Fact]
        public void MatchOptionsChangeTheScoreLimitAndGoOpensTheLobby()
        {
            using (GameDriver game = GameDriver.start())
            {
                // Deathmatch options can be opened only with trial mode off.
                game.call(() => Guide.IsTrialMode = false);
                try
                {
                    game.toMainMenu();
                    game.press(Buttons.DPadUp);
                    game.press(Buttons.A);
                    OptionsState options = game.waitFor<OptionsState>();
                    int limit = game.call(() => Globals.get().GeneralGameSettings.getKillLimit());
                    string before = shownValue(game, options, "menu", 0);
                    // The cursor starts on GO!, the last row; down wraps to First to score.
                    game.press(Buttons.DPadDown);
                    game.press(Buttons.DPadRight);
                    Assert.NotEqual(before, shownValue(game, options, "menu", 0));
                    Assert.NotEqual(limit, game.call(() => Globals.get().GeneralGameSettings.getKillLimit()));

                    game.press(Buttons.Start);
                    game.waitFor<PlayerSelectState3>();
                }
                finally
                {
                    // Trial mode is turned back on even if an assert fails, though the next
                    // GameDriver.start also resets it.
                    game.call(() => Guide.IsTrialMode = true);
                }
            }
        }

        [Fact]
        public void TheLobbyJoinsPicksAColourReadiesAddsAndRemovesAIAndLeaves()
        {
            using (GameDriver game = GameDriver.start())
            {
                game.toMainMenu();
                game.press(Buttons.A);
                PlayerSelectState3 lobby = game.waitFor<PlayerSelectState3>();
                // These are the lobby's own arrays, so later reads through game.call see their
                // contents as they change.
                int[] choices = game.field<int[]>(lobby, "playerChoices");
                bool[] ready = game.field<bool[]>(lobby, "playerReady");
                // The pad that opened the lobby has joined; the AI slots are 4 to 6.
                Assert.NotEqual(-1, choices[0]);

                int colour = choices[0];
                game.press(Buttons.DPadRight);
                Assert.NotEqual(colour, game.call(() => choices[0]));

                game.press(Buttons.X);
                Assert.NotEqual(-1, game.call(() => choices[4]));
                game.press(Buttons.Y);
                Assert.Equal(-1, game.call(() => choices[4]));

                game.press(Buttons.A);
                Assert.True(game.call(() => ready[0]));
                game.press(Buttons.B);
                Assert.False(game.call(() => ready[0]));

                game.press(Buttons.B);
                Assert.Equal(-1, game.call(() => choices[0]));
                game.waitFor<MainMenuState>();
            }
        }

        [Fact]
        public void APlayerWhoLeavesAndRejoinsMidSlideIsDrawnAndAWithStartStartsOnce()
        {
            using (GameDriver game = GameDriver.start())
            {
                // The second pad is created on the game thread and unplugged in the finally block,
                // so later tests see only the virtual pad.
                SecondPad second = game.call(() => new SecondPad());
                try
                {
                    game.toMainMenu();
                    game.press(Buttons.A);
                    PlayerSelectState3 lobby = game.waitFor<PlayerSelectState3>();
                    int[] choices = game.field<int[]>(lobby, "playerChoices");
                    // The second pad joins, so the lobby stays open while the first one leaves.
                    game.call(() => second.setA(true));
                    game.call(() => second.setA(false));
                    // Each pad joins on its own ship: the first pad on ship 0 and the second on
                    // ship 1.
                    Assert.Equal(new[] { 0, 1 }, game.call(() => choices.Take(2).ToArray()));

                    // Right, leave and join again within the 0.2 s slide, back on ship 0.
                    game.press(Buttons.DPadRight);
                    game.press(Buttons.B);
                    game.press(Buttons.A);
                    Assert.Equal(0, game.call(() => choices[0]));
                    // The slide leaves nothing to see between the frames GameDriver lets through,
                    // so the lobby is drawn by hand; an exception while drawing fails the test
                    // through call.
                    game.call(() =>
                    {
                        SpriteBatch sprites = Globals.get().Sprites;
                        sprites.Begin();
                        lobby.draw(sprites);
                        sprites.End();
                    });

                    game.call(() => second.setA(true));
                    game.call(() => second.setA(false));
                    game.press(Buttons.A);
                    // A and Start go down in the same frame and are released together in the next
                    // one.
                    game.call(() => { game.Pad.setButton(Buttons.A, true); game.Pad.setButton(Buttons.Start, true); });
                    game.call(() => { game.Pad.setButton(Buttons.A, false); game.Pad.setButton(Buttons.Start, false); });
                    game.waitFor<TutorialState>();
                    // Exactly two players with ships 0 and 1 show the match was set up once, with
                    // the player who rejoined still on ship 0.
                    Assert.Equal(new[] { 0, 1 }, game.call(() => Globals.get().CurrentGameInfo.PlayerData.Select(p => p.ShipIndex).OrderBy(s => s).ToArray()));
                }
                finally
                {
                    game.call(() => second.unplug());
                }
            }
        }

        [Fact]
        public void TheMenusBlackHolesPullTextLeftFromAMatch()
        {
            using (GameDriver game = GameDriver.start())
            {
                game.toMainMenu();
                // Puts a motionless "Hit!" text particle in the menu's background world and
                // returns its body from the world's private string particle list.
                Body text = game.call(() =>
                {
                    World world = Globals.get().WorldInfo.CurrentWorld;
                    world.createTextParticle(new Vector2(640, 200), Vector2.Zero, Color.White, 5, "Hit!");
                    return DeathmatchPlay.field<List<Body>>(world, "stringParticles").Last();
                });
                game.wait(0.5);
                // The particle started with zero velocity, so moving more than 20 pixels in half a
                // second means the world itself pulled it.
                Assert.True(game.call(() => Vector2.Distance(text.Position, new Vector2(640, 200))) > 20);
            }
        }

        [Fact]
        public void TrialModeLocksDeathmatchAndYCannotPurchase()
        {
            using (GameDriver game = GameDriver.start())
            {
                game.toMainMenu();
                game.press(Buttons.DPadUp);
                game.press(Buttons.A);
                // After half a second with the main menu still on top, choosing the deathmatch row
                // in trial mode has opened nothing.
                game.wait(0.5);
                Assert.IsType<MainMenuState>(game.Top);

                game.press(Buttons.Y);
                ConfirmBoxState box = game.waitFor<ConfirmBoxState>();
                Assert.Contains("cannot\nbe used to purchase", game.field<string>(box, "questionText"));
            }
        }
    }
}
