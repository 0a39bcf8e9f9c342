/*
 * Names the two transition actions, Reset and Destroy, mirroring by name the two ITransitional
 * methods.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace InsaneGame4.Transition
{
    public enum TransitionAction { Reset, Destroy }
}
