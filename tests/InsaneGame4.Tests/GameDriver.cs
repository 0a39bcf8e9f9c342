using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using InsaneGame4.GameData;
using InsaneGame4.GameStates;
using InsaneGame4.Input;
using InsaneGame4.Transition;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace InsaneGame4.Tests
{
    /// <summary>
    /// Runs the real Game1 as Program does (the virtual pad attached, then Run) on a thread of its
    /// own, and lets a test act on that thread between frames. MonoGame runs one game per process,
    /// so the tests share it: each start brings it back to how it starts, with a fresh Globals, the
    /// title splash, trial mode and no saved settings.
    /// </summary>
    public sealed class GameDriver : IDisposable
    {
        /// <summary>
        /// Runs at the start of each frame's update, before the game reads its pads.
        /// </summary>
        private class FrameHook : GameComponent
        {
            private GameDriver driver;

            public FrameHook(Game game, GameDriver driver)
                : base(game)
            {
                this.driver = driver;
            }

            public override void Update(GameTime gameTime)
            {
                driver.onFrame();
            }
        }

        public Game1 Game1 { get; private set; }
        public VirtualPad Pad { get; private set; }

        private volatile Func<bool> step;
        private readonly ManualResetEventSlim stepDone = new ManualResetEventSlim();
        private Exception failure;
        private bool running = true;
        private int stepFrames;
        private double stepSeconds;
        private readonly Stopwatch stepTime = new Stopwatch();
        private readonly Stopwatch sinceDraw = Stopwatch.StartNew();

        private static GameDriver shared;
        private static volatile bool suspended;

        /// <summary>
        /// Holds the shared game still between frames, so it takes no processor time while a test
        /// runs the program in a process of its own.
        /// </summary>
        public static void suspend(bool hold)
        {
            suspended = hold;
        }

        private GameDriver(Game1 game)
        {
            Game1 = game;
        }

        public static GameDriver start()
        {
            if (shared == null)
            {
                ManualResetEventSlim ready = new ManualResetEventSlim();
                Thread thread = new Thread(() =>
                {
                    Game1 game = new Game1();
                    shared = new GameDriver(game);
                    try
                    {
                        shared.Pad = VirtualPad.attachIfNoPad(game);
                        game.Components.Add(new FrameHook(game, shared));
                        ready.Set();
                        game.Run();
                    }
                    catch (Exception e)
                    {
                        shared.failure = e;
                    }
                    finally
                    {
                        shared.running = false;
                        shared.stepDone.Set();
                        ready.Set();
                    }
                });
                thread.IsBackground = true;
                thread.Start();
                ready.Wait();
                Assert.NotNull(shared.Pad);
            }
            string save = Path.Combine(Environment.GetEnvironmentVariable("INSANEGAME_STORAGE_ROOT"), "InsaneGame", "savegame.sav");
            if (File.Exists(save))
                File.Delete(save);
            shared.restart();
            return shared;
        }

        /// <summary>
        /// Brings the game back to its first frame, as a new start would: a fresh Globals and an
        /// empty screen stack, so the next update opens the main menu and its title splash. Saved
        /// settings stay, and are read again after the splash.
        /// </summary>
        public void restart()
        {
            call(() =>
            {
                foreach (Buttons button in new Buttons[] { Buttons.A, Buttons.B, Buttons.X, Buttons.Y, Buttons.Start, Buttons.Back, Buttons.LeftShoulder, Buttons.RightShoulder, Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight })
                {
                    Pad.setButton(button, false);
                }
                Pad.setLeftStick(Vector2.Zero);
                Pad.setRightStick(Vector2.Zero);
                Pad.setTriggers(0, 0);
                Guide.IsTrialMode = true;

                typeof(Globals).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
                Globals.get().Sprites = privateField<SpriteBatch>(Game1, "spriteBatch");
                Globals.get().GraphicsDevice = Game1.GraphicsDevice;
                Globals.get().GraphicsDeviceManager = privateField<GraphicsDeviceManager>(Game1, "graphics");
                states().Clear();
                typeof(Game1).GetField("firstUpdate", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Game1, true);
            });
        }

        private void onFrame()
        {
            while (suspended)
                Thread.Sleep(50);

            // Software OpenGL takes a few tenths of a second to draw a frame, so a frame is drawn
            // only once a second: the game's state does not depend on drawing.
            if (sinceDraw.Elapsed.TotalSeconds < 1)
                Game1.SuppressDraw();
            else
                sinceDraw.Restart();

            if (step == null)
                return;
            bool finished;
            try
            {
                finished = step() || --stepFrames == 0 || stepTime.Elapsed.TotalSeconds >= stepSeconds;
            }
            catch (Exception e)
            {
                failure = e;
                finished = true;
            }
            if (finished)
            {
                step = null;
                stepDone.Set();
            }
        }

        /// <summary>
        /// Runs condition on the game thread once a frame until it holds or the seconds have
        /// passed; returns whether it held.
        /// </summary>
        public bool until(Func<bool> condition, double seconds = 60)
        {
            bool held = false;
            post(() => held = condition(), -1, seconds);
            return held;
        }

        public T call<T>(Func<T> f)
        {
            T result = default(T);
            post(() => { result = f(); return true; }, 1, 60);
            return result;
        }

        public void call(Action a)
        {
            post(() => { a(); return true; }, 1, 60);
        }

        /// <summary>
        /// Lets the game run for the given seconds.
        /// </summary>
        public void wait(double seconds)
        {
            post(() => false, -1, seconds);
        }

        /// <summary>
        /// Holds a button for one frame, then lets it go for one.
        /// </summary>
        public void press(Buttons button)
        {
            call(() => Pad.setButton(button, true));
            call(() => Pad.setButton(button, false));
        }

        /// <summary>
        /// Waits until a state of the given kind is on top and taking input.
        /// </summary>
        public T waitFor<T>() where T : GameState
        {
            Assert.True(until(() => states().Count > 0 && states().Peek() is T && states().Peek().CurrentTransitionState == TransitionState.Active),
                "waiting for " + typeof(T).Name + ", top is " + call(() => states().Count > 0 ? states().Peek().Name() : "nothing"));
            return (T)Top;
        }

        /// <summary>
        /// Dismisses the title splash with Start and waits for the main menu.
        /// </summary>
        public MainMenuState toMainMenu()
        {
            waitFor<TitleSplashState>();
            press(Buttons.Start);
            return waitFor<MainMenuState>();
        }

        /// <summary>
        /// Starts a deathmatch of the pad's player against an AI ship from the main menu, with the
        /// trial flag set off and the match options as the given call leaves them, and waits for
        /// the round's screen.
        /// </summary>
        public GameplayState startMatch(Action<GameSettings> options)
        {
            call(() => Guide.IsTrialMode = false);
            toMainMenu();
            press(Buttons.DPadUp);
            press(Buttons.A);
            waitFor<OptionsState>();
            call(() => options(Globals.get().GeneralGameSettings));
            press(Buttons.Start);
            waitFor<PlayerSelectState3>();
            press(Buttons.A);
            press(Buttons.A);
            return waitFor<GameplayState>();
        }

        /// <summary>
        /// Moves a menu down by the given rows (blank rows are skipped) and presses A.
        /// </summary>
        public void choose(int rowsDown)
        {
            for (int i = 0; i < rowsDown; i++)
            {
                press(Buttons.DPadDown);
            }
            press(Buttons.A);
        }

        /// <summary>
        /// A private field of a game object, read on the game thread.
        /// </summary>
        public T field<T>(object owner, string name)
        {
            return call(() => privateField<T>(owner, name));
        }

        private static T privateField<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        public GameState Top
        {
            get { return call(() => states().Count > 0 ? states().Peek() : null); }
        }

        public int StateCount
        {
            get { return call(() => states().Count); }
        }

        private Stack<GameState> states()
        {
            return privateField<Stack<GameState>>(Game1, "gameStates");
        }

        private void post(Func<bool> f, int maxFrames, double seconds)
        {
            if (failure != null || !running)
                throw new InvalidOperationException("the game has stopped", failure);
            stepDone.Reset();
            stepFrames = maxFrames;
            stepSeconds = seconds;
            stepTime.Restart();
            step = f;
            if (!stepDone.Wait(TimeSpan.FromSeconds(seconds + 60)))
                throw new TimeoutException("the game stopped running frames");
            if (failure != null)
                throw new InvalidOperationException("the game failed", failure);
        }

        /// <summary>
        /// The game keeps running for the next test; a failure in it fails this one.
        /// </summary>
        public void Dispose()
        {
            if (failure != null)
                throw new InvalidOperationException("the game failed", failure);
        }
    }
}
