/*
 * Text box that blinks its text once per second while fully shown. It reuses MenuTextBox's layout
 * and fade-in, adding only a running timer that reset clears and update advances; draw repeats the
 * base drawing but replaces the colour with a sine-driven one in the Active state.
 */
using System;
using Microsoft.Xna.Framework;
using InsaneGame4.Transition;
using Microsoft.Xna.Framework.Graphics;

namespace InsaneGame4.Menu
{
    //Flashes ON and OFF when active (not on transition)
    public class FlashingMenuTextBox : MenuTextBox
    {
        /// <summary>
        /// Seconds since the last reset; drives the blink phase.
        /// </summary>
        private double timer;

        public FlashingMenuTextBox(Vector2 centrePosition, string text, Vector2 margins, Color borderColour, string font, double delay)
            :base(centrePosition, text, margins, borderColour, font, delay)
        {

        }

        public override void reset(double delay)
        {
            base.reset(delay);
            // Clearing the timer makes every reset start the blink from the same phase.
            timer = 0;
        }

        public override void update(double seconds)
        {
            base.update(seconds);
            timer += seconds;
        }

        public override void draw(SpriteBatch spriteBatch)
        {
            border.draw(spriteBatch);
            if (transitionTimer.State != TransitionState.Inactive)
            {
                // During transitions the fade follows the transition timer, as in the base class.
                Color colour = Color.White * (float)Util.makeTimerBetween0and1(transitionTimer.NormalisedTransitionTimer, 0.5, 1.0);

                if (transitionTimer.State == TransitionState.Active)
                {
                    // sin(timer * 2π) completes one cycle per second, so the text blinks once per
                    // second while Active.
                    colour = Color.White * (float)Util.makeTimerBetween0and1(Math.Sin(timer * MathHelper.TwoPi), -1, 0);
                }

                spriteBatch.DrawString(font, text, border.Position + new Vector2(0, 0), colour, 0, textSize * 0.5f, 1.0f, SpriteEffects.None, 1.0f);

                for (int i = 0; i < textures.Count; i++)
                {
                    // Pictures are drawn with the same blinking colour, so they flash together
                    // with the text.
                    spriteBatch.Draw(textures[i], border.Position + new Vector2(textureOffsets[i], 0) - new Vector2(textSize.X * 0.5f, 0), null, colour, 0, new Vector2(0, (float)textures[i].Height * 0.5f), 1.0f, SpriteEffects.None, 0.0f);
                }
            }
        }
    }
}
