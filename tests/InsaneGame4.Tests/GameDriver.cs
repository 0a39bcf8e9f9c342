using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using InsaneGame4.GameStates;
using InsaneGame4.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace InsaneGame4.Tests
{
    /// <summary>
    /// Starts the real Game1 as Program does (the virtual pad attached, then Run) on a thread of
    /// its own, and lets a test act on that thread between frames. Every start gets a fresh Globals.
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

        private Thread thread;
        private volatile Func<bool> step;
        private readonly ManualResetEventSlim stepDone = new ManualResetEventSlim();
        private Exception failure;
        private bool running = true;
        private int stepFrames;
        private double stepSeconds;
        private readonly Stopwatch stepTime = new Stopwatch();
        private readonly Stopwatch sinceDraw = Stopwatch.StartNew();

        private GameDriver(Game1 game)
        {
            Game1 = game;
        }

        public static GameDriver start()
        {
            typeof(Globals).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            GameDriver driver = null;
            ManualResetEventSlim ready = new ManualResetEventSlim();
            Thread thread = new Thread(() =>
            {
                Game1 game = new Game1();
                driver = new GameDriver(game);
                try
                {
                    driver.Pad = VirtualPad.attachIfNoPad(game);
                    game.Components.Add(new FrameHook(game, driver));
                    ready.Set();
                    game.Run();
                }
                catch (Exception e)
                {
                    driver.failure = e;
                }
                finally
                {
                    driver.running = false;
                    driver.stepDone.Set();
                    game.Dispose();
                    ready.Set();
                }
            });
            thread.Start();
            ready.Wait();
            driver.thread = thread;
            Assert.NotNull(driver.Pad);
            return driver;
        }

        private void onFrame()
        {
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

        public void frames(int n)
        {
            post(() => false, n, 60);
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
            return (Stack<GameState>)typeof(Game1).GetField("gameStates", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game1);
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
        /// True once the game's own loop has ended (the state stack emptied or Exit was called).
        /// </summary>
        public bool hasExited(int milliseconds)
        {
            return thread.Join(milliseconds) && failure == null;
        }

        public void Dispose()
        {
            if (running)
                Game1.Exit();
            thread.Join(TimeSpan.FromMinutes(1));
            if (failure != null)
                throw new InvalidOperationException("the game failed", failure);
        }
    }
}
