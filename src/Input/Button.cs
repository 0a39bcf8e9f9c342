using System.Linq;

namespace InsaneGame4.Input
{
    /// <summary>
    /// Holds a button's state for this tick and the last one, so that edges can be detected.
    /// </summary>
    public class Button
    {
        private bool state;//Current state of the button (on or off)
        private bool oldState;//The previous state of the button (from the previous tick).
        # region Convenience properties for finding our whether pressed, released, just pressed or just released.

        public bool Pressed
        {
            get
            {
                return state;
            }
        }

        public bool Released
        {
            get
            {
                return !state;
            }
        }

        /// <summary>
        /// True for only the one tick after Set changes false to true. Set must be called once per
        /// tick, or the edges are lost or repeated.
        /// </summary>
        public bool JustPressed
        {
            get
            {
                return (state && !oldState);
            }
        }

        public bool JustReleased
        {
            get
            {
                return (!state && oldState);
            }
        }

        #endregion

        //Create a button object with the initial state as a parameter.
        public Button(bool initialState)
        {
            // Old and new states start equal, so no edge is reported before the first Set.
            state = initialState;
            oldState = initialState;
        }

        //Set the state of the button to the parameter passed in.
        public void Set(bool newState)
        {
            oldState = state;
            state = newState;
        }
    }
}
