/*
 * Four transition states: turning on, active, turning off and inactive, with TransitionOn as the
 * zero default.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace InsaneGame4.Transition
{
    public enum TransitionState { TransitionOn, Active, TransitionOff, Inactive }
}
