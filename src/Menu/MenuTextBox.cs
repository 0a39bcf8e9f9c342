/*
 * Bordered text box that can show inline pictures and fades in and out. resetText turns
 * "#pic:name#" tokens into runs of spaces wide enough to cover each picture and records where each
 * picture starts, so draw can render the padded text centred and lay the textures over the gaps. A
 * TransitionTimer drives the text fade and a MenuBorder draws the background; reset, destroy,
 * finish, disable and update pass to both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using InsaneGame4.Transition;
using InsaneGame4.ContentManagement;

namespace InsaneGame4.Menu
{
    public class MenuTextBox
    {
        protected MenuBorder border;
        protected string text;
        protected SpriteFont font;
        protected Vector2 textSize;
        protected List<Texture2D> textures;
        /// <summary>
        /// Horizontal pixel offset of each picture from the left edge of the padded text, matching
        /// textures by index.
        /// </summary>
        protected List<float> textureOffsets;

        protected TransitionTimer transitionTimer;
        /// <summary>
        /// True while fading in or fully shown, false while fading out or inactive.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return transitionTimer.State == TransitionState.Active || transitionTimer.State == TransitionState.TransitionOn;
            }
        }

        public MenuTextBox(Vector2 centrePosition, string text, Vector2 margins, Color borderColour, string font, double delay)
        {
            this.font = MediaStore.getFont(font);
            // The font must be loaded first, since resetText measures with it; the border is then
            // sized to the padded text plus margins.
            resetText(text);
            border = new MenuBorder(centrePosition, textSize + margins, delay);
            border.FillColour = Color.Black * 0.9f;
            border.BorderColour = borderColour;
            transitionTimer = new TransitionTimer(0.4, delay);
        }

        //Destructive - replaces any pictures that were already in there.
        public void resetText(string newText)
        {
            float spaceWidth = font.MeasureString(" ").X;
            float kerning = font.Spacing;

            textures = new List<Texture2D>();
            textureOffsets = new List<float>();
            
            // Text is split on '#': "#pic:A_button# Continue..." gives "", "pic:A_button" and "
            // Continue...".
            String[] splits = newText.Split(new char[] { '#' });

            StringBuilder fillString = new StringBuilder();
            // A leading space pads the text, so offsets are measured from after it.
            fillString.Append(" ");

            for (int i = 0; i < splits.Length; i++)
            {
                if (splits[i].StartsWith("pic:"))
                {
                    Texture2D picture = MediaStore.getTexture2D(splits[i].Substring(4));
                    if (picture != null)
                    {
                        textures.Add(picture);
                        // The picture starts where the text so far ends.
                        textureOffsets.Add(font.MeasureString(fillString.ToString()).X);
                        // Spaces needed to cover the picture width: with a 30-pixel picture,
                        // 8-pixel space and 1-pixel spacing, (30 + 1) / (8 + 1) = 3.44, rounded up
                        // to 4.
                        int numSpaces = (int)(Math.Ceiling((double)(((float)picture.Width + kerning) / (spaceWidth + kerning))));

                        for (int j = 0; j < numSpaces; j++)
                        {
                            fillString.Append(" ");
                        }
                        
                    }
                    else
                        fillString.Append(splits[i]);
                }
                else
                {
                    fillString.Append(splits[i]);
                }
            }

            // A trailing space balances the leading one so the text sits evenly in the border.
            fillString.Append(" ");

            text = fillString.ToString();
            // textSize now includes the padding for pictures, so both the border size and the
            // centring account for them.
            textSize = font.MeasureString(text);
        }

        public virtual void reset(double delay)
        {
            transitionTimer.reset(delay);
            border.reset(delay);
        }

        public void reset()
        {
            reset(0);
        }

        public void destroy(double delay)
        {
            transitionTimer.destroy(delay);
            // The border fades out 0.2 seconds after the text, so the text disappears first.
            border.destroy(delay + 0.2);
        }

        public void destroy()
        {
            destroy(0);
        }

        public void finish()
        {
            transitionTimer.finish();
            border.finish();
        }

        public void disable()
        {
            transitionTimer.disable();
            border.disable();
        }

        public virtual void update(double seconds)
        {
            transitionTimer.update(seconds);
            border.update(seconds);
        }

        public virtual void draw(SpriteBatch spriteBatch)
        {
            border.draw(spriteBatch);
            if (transitionTimer.State != TransitionState.Inactive)
            {
                Color colour = Color.White * (float)Util.makeTimerBetween0and1(transitionTimer.NormalisedTransitionTimer, 0.5, 1.0);
                // The origin at half the text size centres the text on the border position.
                spriteBatch.DrawString(font, text, border.Position + new Vector2(0, 0), colour, 0, textSize * 0.5f, 1.0f, SpriteEffects.None, 1.0f);

                for (int i = 0; i < textures.Count; i++)
                {
                    // Pictures are placed from the left edge of the centred text and centred
                    // vertically on the text line.
                    spriteBatch.Draw(textures[i], border.Position + new Vector2(textureOffsets[i], 0) - new Vector2(textSize.X * 0.5f, 0), null, colour, 0, new Vector2(0, (float)textures[i].Height * 0.5f), 1.0f, SpriteEffects.None, 0.0f);
                }
            }
        }
    }
}
