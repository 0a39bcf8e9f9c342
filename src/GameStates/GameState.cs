using System;
using Microsoft.Xna.Framework.Graphics;
using InsaneGame4.Transition;

namespace InsaneGame4.GameStates
{
    // all game states are part of a state machine, where each state has delegates that determine state transitions
    public abstract class GameState
    {
        /// <summary>
        /// Assigned only by subclasses; until then CurrentTransitionState will throw.
        /// </summary>
        protected TransitionTimer transitionTimer;
        protected double timer;
        /// <summary>
        /// Both flags default to true, so a state hides and pauses the states below it unless it
        /// clears them.
        /// </summary>
        protected bool blockDraw = true;
        protected bool blockUpdate = true;

        /// <summary>
        /// Returns the state that comes next.
        /// </summary>
        public abstract GameState update(double seconds, bool isTopScreen);
        public abstract void draw(SpriteBatch spriteBatch);
        public abstract void drawSimulation(SpriteBatch spriteBatch);
        public abstract void destroy();
        public abstract String Name();
        public bool BlocksDraw { get { return blockDraw; } }
        public bool BlocksUpdate { get { return blockUpdate; } }
        public TransitionState CurrentTransitionState { get { return transitionTimer.State; } }

        public GameState()
        {
        }

        // default delegate for some buttons.
        public GameState doNothing(int playerIndex) { return null; }
    }
}
