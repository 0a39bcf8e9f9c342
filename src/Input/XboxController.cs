/*
 * Feeds the Controller fields from one XNA gamepad and drives its rumble motors and a menu-repeat
 * cooldown. setPlayerIndex picks the pad and builds fresh Button objects from its current state;
 * update then calls Set on those Buttons each frame unless the controller is AI-controlled. The
 * rumble methods only set timers and magnitudes. updateRumble counts them down, sends the
 * magnitudes to the pad and also counts down the menu cooldown that moveMenu checks, so it must be
 * called every frame for rumble and menu movement to work.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace InsaneGame4.Input
{
    public class XboxController : Controller
    {
        // which gamepad this controller reads
        PlayerIndex pIndex;
        int index; // index into which player 
        protected bool isConnected;
        protected bool isAIControlled;

        // configured by the game
        public PlayerIndex PlayerIndex { get { return pIndex; } }
        public int Index { get { return index; } }
        public bool IsConnected { get { return isConnected; } }
        public bool IsAIControlled { get { return isAIControlled; } set { isAIControlled = value; } }

        // rumble properties
        double leftVibrationTimer;
        double rightVibrationTimer;
        float leftVibrationMagnitude;
        float rightVibrationMagnitude;

        double menuCooldownTimer;

        public XboxController()
        {
        }

        /// <summary>
        /// Runs setPlayerIndex so the Buttons exist before update calls Set on them; the
        /// parameterless constructor leaves that to a later setPlayerIndex call.
        /// </summary>
        public XboxController(PlayerIndex pIndex, int index)
        {
            setPlayerIndex(pIndex);
            this.index = index;
        }

        // set PlayerIndex
        public void setPlayerIndex(PlayerIndex playerIndex)
        {
            pIndex = playerIndex;

            // Each Button is seeded with the pad's current pressed state, so a button already held
            // when the pad is chosen starts out pressed.
            GamePadState state = GamePad.GetState(pIndex);
            a = new Button(state.Buttons.A == ButtonState.Pressed);
            b = new Button(state.Buttons.B == ButtonState.Pressed);
            x = new Button(state.Buttons.X == ButtonState.Pressed);
            y = new Button(state.Buttons.Y == ButtonState.Pressed);
            leftStick = state.ThumbSticks.Left;
            rightStick = state.ThumbSticks.Right;
            leftButton = new Button(state.Buttons.LeftShoulder == ButtonState.Pressed);
            rightButton = new Button(state.Buttons.RightShoulder == ButtonState.Pressed);
            leftTrigger = state.Triggers.Left;
            rightTrigger = state.Triggers.Right;
            start = new Button(state.Buttons.Start == ButtonState.Pressed);
            back = new Button(state.Buttons.Back == ButtonState.Pressed);
            dpadUp = new Button(state.DPad.Up == ButtonState.Pressed);
            dpadDown = new Button(state.DPad.Down == ButtonState.Pressed);
            dpadLeft = new Button(state.DPad.Left == ButtonState.Pressed);
            dpadRight = new Button(state.DPad.Right == ButtonState.Pressed);
        }

        // update all the Buttons using XNA's GamePad
        public void update()
        {
            // An AI-controlled controller is left untouched here, so values written from outside,
            // such as through the stick setters, are not overwritten by the physical pad.
            if (isAIControlled)
                return;

            GamePadState state = GamePad.GetState(pIndex);

            if (state.IsConnected)
            {
                isConnected = true;

                a.Set(state.Buttons.A == ButtonState.Pressed);
                b.Set(state.Buttons.B == ButtonState.Pressed);
                x.Set(state.Buttons.X == ButtonState.Pressed);
                y.Set(state.Buttons.Y == ButtonState.Pressed);
                leftStick = state.ThumbSticks.Left;
                rightStick = state.ThumbSticks.Right;
                leftButton.Set(state.Buttons.LeftShoulder == ButtonState.Pressed);
                rightButton.Set(state.Buttons.RightShoulder == ButtonState.Pressed);
                leftTrigger = state.Triggers.Left;
                rightTrigger = state.Triggers.Right;
                start.Set(state.Buttons.Start == ButtonState.Pressed);
                back.Set(state.Buttons.Back == ButtonState.Pressed);
                dpadUp.Set(state.DPad.Up == ButtonState.Pressed);
                dpadDown.Set(state.DPad.Down == ButtonState.Pressed);
                dpadLeft.Set(state.DPad.Left == ButtonState.Pressed);
                dpadRight.Set(state.DPad.Right == ButtonState.Pressed);
            }
            else
            {
                // On disconnect the last values read stay in place and only IsConnected changes.
                isConnected = false;
            }
        }

        public void updateRumble(double seconds)
        {
            // update timers
            if (leftVibrationTimer > 0)
            {
                leftVibrationTimer -= seconds;
                if (leftVibrationTimer <= 0)
                {
                    leftVibrationTimer = 0; // tidier when debugging
                    leftVibrationMagnitude = 0;
                }
            }
            if (rightVibrationTimer > 0)
            {
                rightVibrationTimer -= seconds;
                if (rightVibrationTimer <= 0)
                {
                    rightVibrationTimer = 0; // tidier when debugging
                    rightVibrationMagnitude = 0;
                }
            }

            // update GamePad object
            GamePad.SetVibration(pIndex, leftVibrationMagnitude, rightVibrationMagnitude);

            

            // The menu cooldown is counted down here and not in update, so moveMenu stays blocked
            // unless updateRumble runs.
            if (menuCooldownTimer > 0)
            {
                menuCooldownTimer -= seconds;
                if (menuCooldownTimer < 0)
                    menuCooldownTimer = 0; // tidier when debugging
            }
        }

        /// <summary>
        /// Rate-limits menu navigation: the first call returns true and arms a 0.2 s cooldown, and
        /// later calls return false until updateRumble has counted it back to zero.
        /// </summary>
        public bool moveMenu()
        {
            if (menuCooldownTimer > 0)
                return false;
            menuCooldownTimer = 0.2; // 0.2 second min between each menu change
            return true;
        }

        // call to make vibration
        public void shootRumble()
        {
            // Each rumble call overwrites the timer and magnitude of the motors it uses, so a new
            // shot restarts the 0.15 s instead of adding to what remains.
            rightVibrationTimer = 0.15;
            rightVibrationMagnitude = 0.5f;
        }
        public void hitRumble()
        {
            leftVibrationTimer = 0.2;
            leftVibrationMagnitude = 0.8f;
        }
        public void explodeRumble()
        {
            leftVibrationTimer = 0.4;
            leftVibrationMagnitude = 0.7f;
            rightVibrationTimer = 0.4;
            rightVibrationMagnitude = 0.2f;
        }

        public void stopAllRumble()
        {
            leftVibrationTimer = 0;
            leftVibrationMagnitude = 0;
            rightVibrationTimer = 0;
            rightVibrationMagnitude = 0;
            // Zero is sent to the pad at once instead of waiting for the next updateRumble.
            GamePad.SetVibration(pIndex, 0, 0);
        }
    }
}
