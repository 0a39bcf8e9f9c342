/*
 * A menu option that also draws a row of values after its title. The value at getCurrentValueIndex
 * is drawn in yellow at full size and the rest in grey at 0.75 size. Subclasses supply the values,
 * and the offset given to setValueXOffset places the row relative to the title position.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using InsaneGame4.GameStates;

namespace InsaneGame4.Menu
{
    public class MenuOptionWithValues : MenuOption
    {
        const float valueSeparatorWidth = 15.0f;
        float valueXOffset;

        public MenuOptionWithValues(string title, MenuCallback callback)
            : base(title, callback)
        {
            valueXOffset = 0;
            hasValue = true;
        }

        public virtual string getValue()
        {
            return "";
        }

        public virtual string[] getValues()
        {
            return new string[] { getValue() };
        }

        public virtual int getCurrentValueIndex()
        {
            return 0;
        }

        /// <summary>
        /// Total width is the sum of the full-size value widths plus 15 between each pair, e.g.
        /// values 40 and 60 wide give 115.
        /// </summary>
        public override float getValueWidth()
        {
            float width = 0;
            for (int i = 0; i < getValues().Length; ++i)
            {
                width += font.MeasureString(getValues()[i]).X;
            }
            width += (getValues().Length - 1) * valueSeparatorWidth;
            return width;
        }

        public override void setValueXOffset(float value)
        {
            valueXOffset = value;
        }

        public override void draw(SpriteBatch spriteBatch, bool isCurrentMenuOption, double normalisedTransitionTimer)
        {
            base.draw(spriteBatch, isCurrentMenuOption, normalisedTransitionTimer);

            string[] values = getValues();
            float nextX = 0;
            for (int i = 0; i < values.Length; ++i)
            {
                Color c = new Color(128, 128, 128);
                float scale = -0.25f;
                if (getCurrentValueIndex() == i)
                {
                    c = Color.Yellow;
                    scale = 0.0f;
                }
                // The vertical origin uses the title's height, so values line up with the title.
                spriteBatch.DrawString(font, values[i], position + new Vector2(valueXOffset + nextX, 0), c * (float)Util.makeTimerBetween0and1(normalisedTransitionTimer, 0.5, 1.0), 0, new Vector2(0, font.MeasureString(title).Y * 0.5f), 1.0f + scale, SpriteEffects.None, 0);
                // Advances by the full-size width even for shrunken values, matching
                // getValueWidth.
                nextX += font.MeasureString(values[i]).X + valueSeparatorWidth;
            }
        }
    }
}
