/*
 * A single menu entry. Its title grows while selected, and a disabled entry draws a padlock that
 * shakes and reddens after the player selects or activates it. update eases the selection scale
 * and runs down the padlock timer, and draw reads both. Activating an enabled option returns
 * whatever its callback returns, or null when there is none. The value-related virtual members do
 * nothing here, and MenuOptionWithValues overrides some of them.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using InsaneGame4.GameStates;
using InsaneGame4.ContentManagement;

namespace InsaneGame4.Menu
{
    public class MenuOption
    {
        protected string title;
        /// <summary>
        /// Extra title scale while selected, from 0 to 0.2, added to 1 when drawn.
        /// </summary>
        float scale;
        protected Vector2 position;
        MenuCallback callback;
        protected SpriteFont font = MediaStore.getFont("font");
        bool disabled;
        protected bool hasValue;
        /// <summary>
        /// Counts from 1 down to 0 after a refused selection or activation; at 0 the padlock is
        /// still. It starts at 1, so a disabled option animates once after creation.
        /// </summary>
        double padlockTimer = 1.0;

        public Vector2 Position
        {
            get { return position; }
            set { position = value; }
        }

        public bool IsDisabled
        {
            get { return disabled; }
        }

        public MenuOption(string title, MenuCallback callback)
        {
            this.title = title;
            scale = 0.0f;
            position = new Vector2(0, 0);
            this.callback = callback;
            disabled = false;
        }

        public bool HasValue
        {
            get { return hasValue; }
        }

        public virtual float getValueWidth()
        {
            return 0;
        }

        public virtual void setValueXOffset(float value)
        {
        }

        public virtual IncrementChange increment()
        {
            return IncrementChange.NoIncrement;
        }

        public virtual IncrementChange decrement()
        {
            return IncrementChange.NoIncrement;
        }

        public float getTitleWidth()
        {
            // The factor 1.2 matches the largest drawn title scale, 1 + 0.2, so layouts measured
            // with it leave room for a selected title.
            return font.MeasureString(title).X * 1.2f;
        }

        public virtual GameState activate(int playerIndex)
        {
            // A disabled option only restarts the padlock animation and never runs its callback.
            if (disabled)
            {
                padlockTimer = 1.0;
                return null;
            }

            if (callback != null)
            {
                return callback(playerIndex);
            }
            return null;
        }

        public void onSelected()
        {
            if (disabled)
            {
                padlockTimer = 1.0;
            }
        }

        public void disable()
        {
            disabled = true;
        }

        public void enable()
        {
            disabled = false;
        }

        public void update(double seconds, bool isCurrentMenuOption)
        {
            if (isCurrentMenuOption)
            {
                // Scale moves at 1 per second, so growing to 0.2 or shrinking back to 0 takes 0.2
                // seconds.
                if (scale < 0.2f)
                {
                    scale += (float)seconds;
                    if (scale > 0.2f)
                    {
                        scale = 0.2f;
                    }
                }
            }
            else
            {
                if (scale > 0.0f)
                {
                    scale -= (float)seconds;
                    if (scale < 0.0f)
                    {
                        scale = 0.0f;
                    }
                }
            }

            if (padlockTimer > 0)
            {
                // Decays at 2 per second, so the padlock animation lasts half a second.
                padlockTimer -= seconds * 2;
                if (padlockTimer < 0)
                {
                    padlockTimer = 0;
                }
            }
        }

        public virtual void draw(SpriteBatch spriteBatch, bool isCurrentMenuOption, double normalisedTransitionTimer)
        {
            SpriteFont font = MediaStore.getFont("font");

            if (!disabled)
            {
                Color c = new Color(128, 128, 128);
                if (isCurrentMenuOption)
                {
                    c = Color.Yellow;
                }
                // Only enabled options use the selection scale; disabled titles are drawn at size
                // 1.
                spriteBatch.DrawString(font, title, position, c * (float)Util.makeTimerBetween0and1(normalisedTransitionTimer, 0.5, 1.0), 0, new Vector2(0, font.MeasureString(title).Y * 0.5f), 1.0f + scale, SpriteEffects.None, 0);
            }
            else
            {
                Color c = new Color(128, 128, 128);
                if (isCurrentMenuOption)
                {
                    c = Color.White;
                }
                spriteBatch.DrawString(font, title, position, c * (float)Util.makeTimerBetween0and1(normalisedTransitionTimer, 0.5, 1.0), 0, new Vector2(0, font.MeasureString(title).Y * 0.5f), 1.0f, SpriteEffects.None, 0);

                Texture2D padlockTexture = MediaStore.getTexture2D("padlock");
                // With p as the padlock timer, the tint moves from white towards red by sin(πp)/2,
                // peaking halfway. The rotation sin(4πp)·0.4·π/4 gives two wobbles of up to 18
                // degrees, and the scale pulse max(0, sin(2π(1 - p)))·0.2 acts only while p falls
                // from 1 to 0.5. At p = 0, all three are at rest.
                spriteBatch.Draw(padlockTexture, position + new Vector2(font.MeasureString(title).X + 30, 0), null, Color.Lerp(Color.White, Color.Red, (float)Math.Sin(padlockTimer * MathHelper.Pi) * 0.5f) * (float)Util.makeTimerBetween0and1(normalisedTransitionTimer, 0.5, 1.0), (float)Math.Sin(padlockTimer * MathHelper.TwoPi * 2) * MathHelper.PiOver4 * 0.4f, Util.textureSize(padlockTexture) * 0.5f, 1.0f + (float)Math.Max(0, Math.Sin((1 - padlockTimer) * MathHelper.Pi * 2)) * 0.2f, SpriteEffects.None, 0);
            }
        }
    }
}
