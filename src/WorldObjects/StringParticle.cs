/*
 * A particle that draws a text string centred on its position and fades it as life nears maxLife.
 * The constructor loads the shared font and measures the text once, and both draw paths reuse that
 * origin. draw puts a black shadow under the coloured text, while drawSimulation draws a single
 * faint copy.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace InsaneGame4.WorldObjects
{
    public class StringParticle : Particle
    {
        SpriteFont font;

        String text = "";
        /// <summary>
        /// Half the measured text size, used as the draw origin so the string is centred on pos; a
        /// 40 by 20 string gives (20, 10).
        /// </summary>
        Vector2 textCentrepoint;

        public StringParticle(String textString, Vector2 initialPosition, Vector2 initialVelocity, double life, Color colour, World inWorld)
            : base(initialPosition, initialVelocity, life, colour, inWorld)
        {
            font = ContentManagement.MediaStore.getFont("font");
            text = textString;

            textCentrepoint = new Vector2(font.MeasureString(text).X, font.MeasureString(text).Y) * 0.5f;
        }

        public override void draw(SpriteBatch spriteBatch)
        {
            // Fade is one minus Util.makeTimerBetween0and1 over the window from 0.8 to 1.0 times
            // maxLife.
            float fade = 1-(float)Util.makeTimerBetween0and1(life, maxLife * 0.8, maxLife);

            // The shadow is drawn first, two pixels down and right, and scaled by the text
            // colour's alpha so it matches the text's transparency.
            spriteBatch.DrawString(font, text, pos + new Vector2(2, 2), Color.Black * (this.colour.A / 255f) * fade, 0.0f, textCentrepoint, 1.0f, SpriteEffects.None, 1f);
            spriteBatch.DrawString(font, text, pos, colour * fade, 0.0f, textCentrepoint, 1.0f, SpriteEffects.None, 1f);
        }

        public override void drawSimulation(SpriteBatch spriteBatch)
        {
            float fade = 1 - (float)Util.makeTimerBetween0and1(life, maxLife * 0.8, maxLife);

            // Same fade, but the colour is further scaled to one percent, so this copy is nearly
            // transparent.
            spriteBatch.DrawString(font, text, this.pos, colour * 0.01f * fade, 0.0f, textCentrepoint, 1.0f, SpriteEffects.None, 1f);
        }

        public override float Mass
        {
            get
            {
                // The mass scales by the cube of the remaining life fraction,
                // (maxLife - life)/maxLife. At half life the factor is 0.125.
                return this.mass * (float)Math.Pow((this.maxLife - this.life) / this.maxLife,3);
            }
        }
    }
}
