/*
 * Abstract input snapshot for concrete controllers: face, shoulder, start, back and d-pad inputs
 * are Button objects, sticks are Vector2 and triggers are floats. Subclasses fill the protected
 * fields and callers only read them, except the two sticks, whose setters let outside code write
 * stick values directly.
 */
using Microsoft.Xna.Framework;

namespace InsaneGame4.Input
{
    public abstract class Controller
    {
        /// <summary>
        /// These stay unassigned until a subclass creates them; the getters hand out whatever the
        /// subclass stored.
        /// </summary>
        protected Button a;
        protected Button b;
        protected Button x;
        protected Button y;
        protected Vector2 leftStick;
        protected Vector2 rightStick;
        protected Button leftButton;
        protected Button rightButton;
        /// <summary>
        /// Analogue trigger values are copied as read, not wrapped in a Button.
        /// </summary>
        protected float leftTrigger;
        protected float rightTrigger;
        protected Button start;
        protected Button back;
        protected Button dpadUp;
        protected Button dpadDown;
        protected Button dpadLeft;
        protected Button dpadRight;

        public Button A { get { return a; }  }
        public Button B { get { return b; } }
        public Button X { get { return x; } }
        public Button Y { get { return y; } }
        public Vector2 LeftStick { get { return leftStick; } set { leftStick = value; } }
        public Vector2 RightStick { get { return rightStick; } set { rightStick = value; } }
        public Button LeftButton { get { return leftButton; } }
        public Button RightButton { get { return rightButton; } }
        public float LeftTrigger { get { return leftTrigger; } }
        public float RightTrigger { get { return rightTrigger; } }
        public Button Start { get {return start; } }
        public Button Back { get { return back; } }
        public Button DPadUp { get { return dpadUp; } }
        public Button DPadDown { get { return dpadDown; } }
        public Button DPadLeft { get { return dpadLeft; } }
        public Button DPadRight { get { return dpadRight; } }
    }
}
