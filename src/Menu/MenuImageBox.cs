/*
 * Shows a texture inside a MenuBorder centred on a given point, with the image's own
 * TransitionTimer running alongside the border's under the same delay. Every lifecycle call is
 * passed on to both, so they stay in step.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using InsaneGame4.Transition;

namespace InsaneGame4.Menu
{
    public class MenuImageBox
    {
        MenuBorder border;
        Texture2D image;
        TransitionTimer transitionTimer;

        public bool IsActive { get { return transitionTimer.State == TransitionState.Active; } }

        public MenuImageBox(Vector2 centrePosition, Texture2D image, Color borderColour, double delay)
        {
            this.image = image;
            border = new MenuBorder(centrePosition, Util.textureSize(image), delay);
            // A near-opaque black fill sits behind the image.
            border.FillColour = Color.Black * 0.9f;
            border.BorderColour = borderColour;
            transitionTimer = new TransitionTimer(0.4, delay);
        }

        public void reset(double delay) { transitionTimer.reset(delay); border.reset(delay); }
        public void reset() { reset(0); }
        /// <summary>
        /// The border's destroy starts 0.2 s after the image's, so the image goes before its frame.
        /// </summary>
        public void destroy(double delay) { transitionTimer.destroy(delay); border.destroy(delay + 0.2); }
        public void destroy() { destroy(0); }
        public void finish() { transitionTimer.finish(); border.finish(); }
        public void disable() { transitionTimer.disable(); border.disable(); }

        public void update(double seconds)
        {
            transitionTimer.update(seconds);
            border.update(seconds);
        }

        public void draw(SpriteBatch spriteBatch)
        {
            if (transitionTimer.IsDisabled)
                return;
            border.draw(spriteBatch);
            // The border is drawn first so the image lies over it. The image is skipped while
            // Inactive, and its alpha comes from remapping the normalised transition time over 0.5
            // to 1.
            if (transitionTimer.State != TransitionState.Inactive)
            {
                Color drawColour = Color.White * (float)Util.makeTimerBetween0and1(transitionTimer.NormalisedTransitionTimer, 0.5, 1);
                spriteBatch.Draw(image, border.Position - Util.textureCentre(image), drawColour);
            }
        }
    }
}
