/*
 * Renders a random layered backdrop once into an off-screen render target, then draws that texture
 * every frame under a colour tint. generate picks four distinct layer textures and paints two far
 * and two near silhouettes, each pair mirrored top and bottom with a gradient band, and resets the
 * tint to white. While colour cycling is on, update eases each RGB channel toward a random target
 * and picks a new target once all three arrive; draw multiplies the texture by the current tint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using InsaneGame4.ContentManagement;

namespace InsaneGame4.Terrain
{
    public class BackgroundTerrain
    {
        /// <summary>
        /// Sized to the preferred back buffer; Texture exposes it as a plain Texture2D.
        /// </summary>
        RenderTarget2D backgroundRT;
        
        private const int RED   = 0;
        private const int GREEN = 1;
        private const int BLUE  = 2;
        bool colourCycling;
        /// <summary>
        /// Current tint per channel, indexed by RED, GREEN and BLUE, alongside the target update
        /// moves it toward.
        /// </summary>
        float[] colourTint;
        float[] colourTintTarget;

        public Texture2D Texture { get { return backgroundRT; } }

        public BackgroundTerrain()
        {
            backgroundRT = new RenderTarget2D(Globals.get().GraphicsDevice, Globals.get().GraphicsDeviceManager.PreferredBackBufferWidth, Globals.get().GraphicsDeviceManager.PreferredBackBufferHeight,
                false, SurfaceFormat.Color, DepthFormat.None);

            colourTint = new float[3];
            colourTintTarget = new float[3];
            // Filled once on construction; generate can be called again to redraw into the same
            // render target.
            generate();
        }

        public void generate()
        {
            // Stopping cycling and setting tint and target to 1 makes the new backdrop show
            // untinted.
            colourCycling = false;
            // default colour values
            for (int i = 0; i < 3; i++)
            {
                colourTint[i] = 1.0f;
                colourTintTarget[i] = 1.0f;
            }

            // setup
            Texture2D gradient = MediaStore.getTexture2D("backgroundgradient");
            Texture2D bgFrag;
            int yOffset;
            Color col1 = new Color(0.2f, 0.2f, 0.2f); // nearer
            Color col0 = new Color(0.15f, 0.15f, 0.15f); // further

            List<int> bgLayerIndices = new List<int>();
            for (int i = 1; i <= 9; i++)
            {
                bgLayerIndices.Add(i);
            }
            // Fisher-Yates shuffle of layer numbers 1 to 9: each position from the end is swapped
            // with a random position at or before it, so the first four entries used below are
            // four different layers.
            int n = bgLayerIndices.Count;
            while (n > 1)
            {
                n--;
                int k = Util.getRandomInt(n+1);
                int value = bgLayerIndices[k];
                bgLayerIndices[k] = bgLayerIndices[n];
                bgLayerIndices[n] = value;
            }

            // generate texture
            Globals.get().GraphicsDevice.SetRenderTarget(backgroundRT);
            // Cleared to transparent black, so areas no layer covers stay transparent in the
            // texture.
            Globals.get().GraphicsDevice.Clear(Color.Black * 0.0f);
            // don't use SpriteSortMode.BackToFront here because we are drawing
            // one layer at a time which AND with the unwanted black background
            Globals.get().Sprites.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
            // draw further layer at the bottom
            bgFrag = MediaStore.getTexture2D("background" + bgLayerIndices[0]);
            // yOffset is 250 minus a random amount; the bottom layer's lower edge sits at 720 -
            // yOffset with the 250-pixel gradient below it. Example: yOffset 230 puts the layer's
            // bottom at y=490 and the gradient over 490 to 740.
            yOffset = 250 - Util.getRandomInt(50);
            Globals.get().Sprites.Draw(bgFrag, new Vector2(0f, 720 - yOffset - bgFrag.Height), null, col0, 0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);
            Globals.get().Sprites.Draw(gradient, new Rectangle(0, 720 - yOffset, 1280, 250), null, col0, 0f, Vector2.Zero, SpriteEffects.None, 0.0f);
            // draw further layer at the top, flipped
            bgFrag = MediaStore.getTexture2D("background" + bgLayerIndices[1]);
            yOffset = 250 - Util.getRandomInt(50);
            // The top copy is flipped vertically with its top edge at yOffset, and the gradient
            // fills the 250 pixels above it, mirroring the bottom pair.
            Globals.get().Sprites.Draw(bgFrag, new Vector2(0f, yOffset), null, col0, 0f, Vector2.Zero, 1.0f, SpriteEffects.FlipVertically, 0.0f);
            Globals.get().Sprites.Draw(gradient, new Rectangle(0, yOffset - 250, 1280, 250), null, col0, 0f, Vector2.Zero, SpriteEffects.FlipVertically, 0.0f);
            // draw nearer layer at the bottom
            bgFrag = MediaStore.getTexture2D("background" + bgLayerIndices[2]);
            // Near layers use a smaller offset, 100 minus a random amount, so they sit closer to
            // the screen edges than the far pair, and the lighter col1; being drawn later, they
            // cover the far layers.
            yOffset = 100 - Util.getRandomInt(25);
            Globals.get().Sprites.Draw(bgFrag, new Vector2(0f, 720 - yOffset - bgFrag.Height), null, col1, 0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);
            Globals.get().Sprites.Draw(gradient, new Rectangle(0, 720 - yOffset, 1280, 250), null, col1, 0f, Vector2.Zero, SpriteEffects.None, 0.0f);
            // draw nearer layer at the top, flipped
            bgFrag = MediaStore.getTexture2D("background" + bgLayerIndices[3]);
            yOffset = 100 - Util.getRandomInt(25);
            Globals.get().Sprites.Draw(bgFrag, new Vector2(0f, yOffset), null, col1, 0f, Vector2.Zero, 1.0f, SpriteEffects.FlipVertically, 0.0f);
            Globals.get().Sprites.Draw(gradient, new Rectangle(0, yOffset - 250, 1280, 250), null, col1, 0f, Vector2.Zero, SpriteEffects.FlipVertically, 0.0f);

            Globals.get().Sprites.End();
        }

        /**
         * Put the background into colour-cycling (party) mode
         */ 
        public void setColourCycling(bool enabled)
        {
            colourCycling = enabled;
        }

        /// <summary>
        /// Each channel moves 0.5 per second toward its target, clamped to land exactly on it, so a
        /// full swing from 1 to 0 takes two seconds. While cycling is off nothing changes and the
        /// tint holds its last value.
        /// </summary>
        public void update(double seconds)
        {
            if (colourCycling)
            {
                bool notChanging = true;
                for (int i = 0; i < 3; i++)
                {
                    if (colourTint[i] < colourTintTarget[i])
                    {
                        colourTint[i] = (float)Math.Min(colourTint[i] + seconds * 0.5, colourTintTarget[i]);
                    }
                    else if (colourTint[i] > colourTintTarget[i])
                    {
                        colourTint[i] = (float)Math.Max(colourTint[i] - seconds * 0.5, colourTintTarget[i]);
                    }
                    if (colourTint[i] != colourTintTarget[i])
                    {
                        notChanging = false;
                    }
                }
                // Runs when all three channels have reached their targets, including the first
                // update after cycling is enabled, since generate leaves tint and target equal.
                if (notChanging)
                {
                    // reset all
                    colourTintTarget[RED] = 0.0f;
                    colourTintTarget[GREEN] = 0.0f;
                    colourTintTarget[BLUE] = 0.0f;
                    // select two colours to brighten
                    int i1 = Util.getRandomInt(4);
                    int i2 = Util.getRandomInt(4);
                    // select brighthness to brighten to
                    int i3 = Util.getRandomInt(3);
                    int i4 = Util.getRandomInt(4);
                    // do
                    if (i1 < 3)
                    {
                        colourTintTarget[i1] = 0.5f;
                    }
                    if (i2 < 3)
                    {
                        colourTintTarget[i2] = 0.5f;
                    }
                    if (i3 < 3)
                    {
                        colourTintTarget[i3] = 1.0f;
                    }
                    if (i4 < 3)
                    {
                        colourTintTarget[i4] = 1.0f;
                    }
                }
            }
        }

        public void draw(SpriteBatch spriteBatch)
        {
            // Position and origin are both the texture centre, so the screen-scale factor scales
            // the backdrop about its centre; the tint multiplies every pixel.
            spriteBatch.Draw(backgroundRT, Util.textureCentre(backgroundRT), null, new Color(colourTint[RED], colourTint[GREEN], colourTint[BLUE]), 0.0f, Util.textureCentre(backgroundRT), Globals.get().GeneralGameSettings.getScreenScale(), SpriteEffects.None, 0.0f);
        }
    }
}
