using System;
using System.Reflection;
using System.Runtime.InteropServices;
using InsaneGame4.GameData;
using InsaneGame4.GameStates;
using InsaneGame4.WorldObjects;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace InsaneGame4.Tests
{
    /// <summary>
    /// Steps of a deathmatch that the tests share. In a match started by GameDriver.startMatch the
    /// pad's player is ship 0 and the AI ship 1.
    /// </summary>
    static class DeathmatchPlay
    {
        public static World Arena
        {
            get { return Globals.get().WorldInfo.CurrentWorld; }
        }

        public static RoundInfo Round
        {
            get { return Globals.get().CurrentRoundInfo; }
        }

        /// <summary>
        /// A private field, read on the game thread.
        /// </summary>
        public static T field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        public static Ship ship(int index)
        {
            return (Ship)Arena.Ships[index];
        }

        /// <summary>
        /// Match options with nothing left to chance: no terrain, no powerups, no game modes.
        /// </summary>
        public static void quiet(GameSettings settings)
        {
            settings.HasTerrain = false;
            settings.setCustomPowerupSlot(0);
            settings.setCustomPowerupSlotFrequency(0, PowerupFrequency.None);
            settings.setCustomGameModeSlot(0);
            foreach (MutatorType mode in Enum.GetValues(typeof(MutatorType)))
            {
                settings.setCustomGameModeEnabled(0, mode, false);
            }
        }

        /// <summary>
        /// Waits for the countdown to reach GO!, when ships may fly and fire.
        /// </summary>
        public static void untilGo(GameDriver game)
        {
            Assert.True(game.until(() => Round.RoundTimer >= 3, 120), "the countdown did not reach GO!");
        }

        /// <summary>
        /// Fires the pad's ship to the right with the right stick while the given ship is held in
        /// the line of fire, until the bullets have killed it.
        /// </summary>
        public static void shootDown(GameDriver game, int target)
        {
            game.call(() => game.Pad.setRightStick(new Vector2(1, 0)));
            bool killed = game.until(() =>
            {
                Ship victim = ship(target);
                if (victim.IsAlive)
                {
                    victim.Position = ship(0).Position + new Vector2(80, 0);
                    victim.Velocity = Vector2.Zero;
                }
                return !victim.IsAlive;
            }, 90);
            game.call(() => game.Pad.setRightStick(Vector2.Zero));
            Assert.True(killed, "the shots did not kill ship " + target);
        }

        /// <summary>
        /// Plays a round from its start: the pad's ship shoots the AI ship down, and A on the round
        /// end screen goes on.
        /// </summary>
        public static void winRound(GameDriver game)
        {
            untilGo(game);
            shootDown(game, 1);
            EndGameState end = game.waitFor<EndGameState>();
            Assert.True(game.until(() => field<double>(end, "timer") >= 4, 60));
            game.press(Buttons.A);
        }
    }

    /// <summary>
    /// A second pad, an SDL virtual game controller that GamePad reports as PlayerIndex.Two, that
    /// can be unplugged.
    /// </summary>
    sealed class SecondPad
    {
        const string sdl = "libSDL2-2.0.so.0";

        [DllImport(sdl)]
        static extern int SDL_NumJoysticks();
        [DllImport(sdl)]
        static extern int SDL_JoystickAttachVirtual(int type, int axes, int buttons, int hats);
        [DllImport(sdl)]
        static extern int SDL_JoystickDetachVirtual(int deviceIndex);
        [DllImport(sdl)]
        static extern int SDL_JoystickGetDeviceInstanceID(int deviceIndex);
        [DllImport(sdl)]
        static extern IntPtr SDL_JoystickOpen(int deviceIndex);
        [DllImport(sdl)]
        static extern int SDL_JoystickInstanceID(IntPtr joystick);
        [DllImport(sdl)]
        static extern void SDL_JoystickClose(IntPtr joystick);
        [DllImport(sdl)]
        static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
        [DllImport(sdl)]
        static extern void SDL_JoystickUpdate();

        IntPtr joystick;

        /// <summary>
        /// Call on the game thread.
        /// </summary>
        public SecondPad()
        {
            joystick = SDL_JoystickOpen(SDL_JoystickAttachVirtual(1, 6, 15, 0));
        }

        /// <summary>
        /// Presses or lets go of A (SDL's button 0). Call on the game thread.
        /// </summary>
        public void setA(bool down)
        {
            SDL_JoystickSetVirtualButton(joystick, 0, (byte)(down ? 1 : 0));
            SDL_JoystickUpdate();
        }

        /// <summary>
        /// Unplugs the pad. Call on the game thread.
        /// </summary>
        public void unplug()
        {
            if (joystick == IntPtr.Zero)
                return;
            int id = SDL_JoystickInstanceID(joystick);
            for (int index = 0; index < SDL_NumJoysticks(); ++index)
            {
                if (SDL_JoystickGetDeviceInstanceID(index) == id)
                {
                    SDL_JoystickClose(joystick);
                    SDL_JoystickDetachVirtual(index);
                    break;
                }
            }
            joystick = IntPtr.Zero;
        }
    }
}
