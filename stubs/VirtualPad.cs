// Stands in for an Xbox pad where none is plugged in: an SDL virtual game controller that
// MonoGame's GamePad reports as a connected pad (PlayerIndex.One when it is the only one), driven
// from the keyboard or directly by a caller.
//
// Key map:
//   W A S D           left stick (up, left, down, right; full deflection, diagonals too)
//   arrow keys        right stick
//   I J K L           D-pad up, left, down, right
//   Space             A
//   B, X, Y           B, X, Y
//   Enter             Start
//   Backspace         Back
//   Q, E              left shoulder, right shoulder
//   Z, C              left trigger, right trigger (fully pulled while held)
using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace InsaneGame4.Input
{
    public class VirtualPad : GameComponent
    {
        const string sdl = "libSDL2-2.0.so.0";

        [DllImport(sdl)]
        static extern int SDL_NumJoysticks();
        [DllImport(sdl)]
        static extern int SDL_IsGameController(int deviceIndex);
        [DllImport(sdl)]
        static extern int SDL_JoystickAttachVirtual(int type, int axes, int buttons, int hats);
        [DllImport(sdl)]
        static extern IntPtr SDL_JoystickOpen(int deviceIndex);
        [DllImport(sdl)]
        static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
        [DllImport(sdl)]
        static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);
        [DllImport(sdl)]
        static extern void SDL_JoystickUpdate();

        // SDL's button order; keys[i] drives buttons[i] (Keys.None: no key)
        static readonly Buttons[] buttons = { Buttons.A, Buttons.B, Buttons.X, Buttons.Y,
            Buttons.Back, Buttons.BigButton, Buttons.Start, Buttons.LeftStick, Buttons.RightStick,
            Buttons.LeftShoulder, Buttons.RightShoulder,
            Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight };
        static readonly Keys[] keys = { Keys.Space, Keys.B, Keys.X, Keys.Y,
            Keys.Back, Keys.None, Keys.Enter, Keys.None, Keys.None,
            Keys.Q, Keys.E,
            Keys.I, Keys.K, Keys.J, Keys.L };

        IntPtr joystick;
        KeyboardState lastKeys;

        VirtualPad(Game game, IntPtr joystick)
            : base(game)
        {
            this.joystick = joystick;
        }

        /// <summary>
        /// Call after the Game is constructed (that starts SDL) and before its first frame (the
        /// pad is announced to GamePad when the game first reads SDL's events). Returns null and
        /// changes nothing when a pad is already connected.
        /// </summary>
        public static VirtualPad attachIfNoPad(Game game)
        {
            for (int index = 0; index < SDL_NumJoysticks(); ++index)
            {
                if (SDL_IsGameController(index) != 0)
                    return null;
            }

            // 1: a game controller, with 6 axes, 15 buttons and no hats
            int device = SDL_JoystickAttachVirtual(1, 6, 15, 0);
            VirtualPad pad = new VirtualPad(game, SDL_JoystickOpen(device));
            game.Components.Add(pad);
            return pad;
        }

        // Each set reaches GamePad.GetState at once, with no frame in between: SDL_JoystickUpdate
        // applies it.
        public void setButton(Buttons button, bool down)
        {
            int index = Array.IndexOf(buttons, button);
            if (index < 0)
                throw new ArgumentException("not a pad button: " + button);
            SDL_JoystickSetVirtualButton(joystick, index, (byte)(down ? 1 : 0));
            SDL_JoystickUpdate();
        }

        // +Y is up, -1..1 on each axis. GamePad.GetState's default dead zone reshapes values
        // between 0 and 1 (0.5 reads as 0.34); GamePadDeadZone.None reads them as set.
        public void setLeftStick(Vector2 v)
        {
            setAxis(0, v.X);
            setAxis(1, -v.Y);
        }

        public void setRightStick(Vector2 v)
        {
            setAxis(2, v.X);
            setAxis(3, -v.Y);
        }

        // 0..1 each
        public void setTriggers(float left, float right)
        {
            setTrigger(4, left);
            setTrigger(5, right);
        }

        // A trigger's axis spans SDL's whole range: -1 is released, 1 fully pulled.
        void setTrigger(int axis, float value)
        {
            setAxis(axis, MathHelper.Clamp(value, 0, 1) * 2 - 1);
        }

        // GamePad divides negative values by 32768 and the others by 32767, so -1 and 1 read back
        // exactly.
        void setAxis(int axis, float value)
        {
            value = MathHelper.Clamp(value, -1, 1);
            short sdlValue = (short)Math.Round(value * (value < 0 ? 32768 : 32767));
            SDL_JoystickSetVirtualAxis(joystick, axis, sdlValue);
            SDL_JoystickUpdate();
        }

        /// <summary>
        /// Applies only the keys that went down or up since the last frame, so whatever a caller
        /// set directly stays until a key of that button, stick or trigger changes.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            KeyboardState now = Keyboard.GetState();

            for (int index = 0; index < keys.Length; ++index)
            {
                if (keys[index] != Keys.None && changed(now, keys[index]))
                    setButton(buttons[index], now.IsKeyDown(keys[index]));
            }
            if (changed(now, Keys.W, Keys.A, Keys.S, Keys.D))
                setLeftStick(direction(now, Keys.W, Keys.A, Keys.S, Keys.D));
            if (changed(now, Keys.Up, Keys.Left, Keys.Down, Keys.Right))
                setRightStick(direction(now, Keys.Up, Keys.Left, Keys.Down, Keys.Right));
            if (changed(now, Keys.Z))
                setTrigger(4, now.IsKeyDown(Keys.Z) ? 1 : 0);
            if (changed(now, Keys.C))
                setTrigger(5, now.IsKeyDown(Keys.C) ? 1 : 0);

            lastKeys = now;
        }

        // true when any of the keys went down or up since the last frame
        bool changed(KeyboardState now, params Keys[] any)
        {
            foreach (Keys key in any)
            {
                if (now.IsKeyDown(key) != lastKeys.IsKeyDown(key))
                    return true;
            }
            return false;
        }

        // full deflection towards the held keys; opposite keys cancel
        static Vector2 direction(KeyboardState now, Keys up, Keys left, Keys down, Keys right)
        {
            Vector2 v = Vector2.Zero;
            if (now.IsKeyDown(up))
                v.Y += 1;
            if (now.IsKeyDown(down))
                v.Y -= 1;
            if (now.IsKeyDown(left))
                v.X -= 1;
            if (now.IsKeyDown(right))
                v.X += 1;
            return v;
        }
    }
}
