/*
 * Internal interface for objects that can be reset or destroyed, each call taking a delay given as
 * a double.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace InsaneGame4.Transition
{
    interface ITransitional
    {
        void reset(double delay);
        void destroy(double delay);
    }
}
