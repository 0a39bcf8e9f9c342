/*
 * Drives a four-phase fade. TransitionOn counts a timer up to the maximum and switches to Active.
 * TransitionOff counts it down to zero and switches to Inactive. NormalisedTransitionTimer gives
 * the position as a 0-to-1 fraction for drawing. reset and destroy can be deferred by queuing a
 * TransitionDelayedAction, which update counts down and fires. disable empties that queue and
 * blocks destroy and finish until the next reset. Nothing advances unless the owner calls update
 * every frame.
 */
using InsaneGame4.Transition;
using System;
using System.Collections.Generic;
using System.Linq;

namespace InsaneGame4.Transition
{
    public class TransitionDelayedAction
    {
        public TransitionAction action;
        public double delay;

        public TransitionDelayedAction(TransitionAction action, double delay)
        {
            this.action = action;
            this.delay = delay;
        }

        /// <summary>
        /// Returns true once the delay has run out. For example, 0.5 with three updates of 0.2 goes
        /// to 0.3, then 0.1, then -0.1, and fires on the third.
        /// </summary>
        public bool update(double seconds)
        {
            delay -= seconds;

            if (delay <= 0)
            {
                return true;
            }

            return false;
        }
    }

    public class TransitionTimer
    {
        TransitionState state;

        double transitionTimer;
        double maxTransition;

        bool disabled;

        List<TransitionDelayedAction> delayedActions;

        public TransitionState State
        {
            get
            {
                return state;
            }
        }

        public double NormalisedTransitionTimer
        {
            get
            {
                // Timer over maximum, clamped to 0 to 1. For example, 1 second into a 4-second
                // fade gives 0.25.
                return Math.Min(Math.Max(transitionTimer / maxTransition, 0), 1);
            }
        }

        public bool IsDisabled
        {
            get
            {
                return disabled;
            }
        }

        public TransitionTimer(double max)
        {
            state = TransitionState.Inactive;

            maxTransition = max;

            delayedActions = new List<TransitionDelayedAction>();

            // A delay of 0 takes the immediate branch, so a new timer begins fading in straight
            // away.
            reset(0f);
        }

        public TransitionTimer(double max, double delay)
        {
            state = TransitionState.Inactive;

            maxTransition = max;

            delayedActions = new List<TransitionDelayedAction>();

            // With a positive delay the timer stays Inactive and invisible until the queued reset
            // fires in update.
            reset(delay);
        }

        /// <summary>
        /// Delays of zero or less act at once instead of being queued.
        /// </summary>
        public void reset(double delay)
        {
            if (delay > 0)
            {
                delayedActions.Add(new TransitionDelayedAction(TransitionAction.Reset, delay));
            }
            else
            {
                reset();
            }
        }

        public void destroy(double delay)
        {
            if (delay > 0)
            {
                delayedActions.Add(new TransitionDelayedAction(TransitionAction.Destroy, delay));
            }
            else
            {
                destroy();
            }
        }

        public void reset()
        {
            transitionTimer = 0;
            state = TransitionState.TransitionOn;

            // A reset also re-enables a timer stopped by disable.
            disabled = false;
        }

        public void destroy()
        {
            // Has no effect after disable, so a disabled timer stays Inactive.
            if(disabled == false)
            {
                setState(TransitionState.TransitionOff);
            }
        }

        public void finish()
        {
            if(disabled == false)
            {
                setState(TransitionState.Active);
            }
        }

        public void disable()
        {
            disabled = true;
            setState(TransitionState.Inactive);

            delayedActions.Clear();
        }

        /// <summary>
        /// TransitionOff keeps the current timer, so a fade-out started partway through a fade-in
        /// counts down from there. For example, destroy 1 second into a 4-second fade-in fades out
        /// over 1 second.
        /// </summary>
        public void setState(TransitionState newState)
        {
            state = newState;

            switch (state)
            {
                case TransitionState.TransitionOn:
                    transitionTimer = 0;
                    break;

                case TransitionState.Active:
                    transitionTimer = maxTransition;
                    break;

                case TransitionState.Inactive:
                    transitionTimer = 0;
                    break;

                case TransitionState.TransitionOff:
                    break;
            }
        }

        public void setMaximum(double max)
        {
            maxTransition = max;
            // Clamping lets a long fade-in be followed by a shorter fade-out. For example, a fully
            // faded-in 4 becomes 0.4.
            transitionTimer = Math.Min(transitionTimer, maxTransition);
        }

        public void update(double seconds)
        {
            if (state == TransitionState.TransitionOn)
            {
                transitionTimer += seconds;

                if (transitionTimer >= maxTransition)
                {
                    transitionTimer = maxTransition;

                    state = TransitionState.Active;
                }
            }
            else if (state == TransitionState.TransitionOff)
            {
                transitionTimer -= seconds;

                if (transitionTimer <= 0)
                {
                    transitionTimer = 0;

                    state = TransitionState.Inactive;
                }
            }

            // Walks backwards so RemoveAt does not skip entries. Delayed actions fire after the
            // state step, so a reset fired here begins counting on the next update.
            for (int index = delayedActions.Count - 1; index >= 0; index--)
            {
                if (delayedActions[index].update(seconds) == true)
                {
                    switch (delayedActions[index].action)
                    {
                        case TransitionAction.Reset:
                            reset();
                            break;

                        case TransitionAction.Destroy:
                            destroy();
                            break;
                    }

                    delayedActions.RemoveAt(index);
                }
                
            }


        }
    }
}
