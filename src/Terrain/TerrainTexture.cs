/*
 * Builds a random coloured noise background on the GPU with four shader passes. The passes bounce
 * between two screen-sized render targets. Every random shader parameter comes from one seeded
 * Random, so a given seed reproduces the same parameters. The shaders and the blank_1x1 texture
 * are fetched from MediaStore by name, so they must be loaded before generation.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using InsaneGame4.WorldObjects;
using InsaneGame4.ContentManagement;
using Microsoft.Xna.Framework.Content;

namespace InsaneGame4.Terrain
{
    public class TerrainTexture
    {
        private RenderTarget2D backgroundRT;
        private RenderTarget2D backgroundRT2;

        /// <summary>
        /// Kept between calls, so generating with reseed false reuses the last seed; it is zero
        /// until the first reseed.
        /// </summary>
        private int textureSeed;

        public Texture2D BackgroundRT
        {
            get
            {
                return backgroundRT;
            }
        }

        //initialise the rts for the textures used
        public TerrainTexture()
        {
            backgroundRT = new RenderTarget2D(Globals.get().GraphicsDevice, Globals.get().GraphicsDeviceManager.PreferredBackBufferWidth, Globals.get().GraphicsDeviceManager.PreferredBackBufferHeight);
            backgroundRT2 = new RenderTarget2D(Globals.get().GraphicsDevice, Globals.get().GraphicsDeviceManager.PreferredBackBufferWidth, Globals.get().GraphicsDeviceManager.PreferredBackBufferHeight);


            Globals.get().GraphicsDevice.SetRenderTarget(backgroundRT);
            Globals.get().GraphicsDevice.Clear(Color.Transparent);
            Globals.get().GraphicsDevice.SetRenderTarget(backgroundRT2);
            Globals.get().GraphicsDevice.Clear(Color.Transparent);
        }

        //generates a noise texture, using shaders which apply perlin noise
        public void generateBackgroundTexture(bool reseed, int newSeed)
        {
            if (reseed)
            {
                if (newSeed == 0)
                {
                    // Ticks are truncated to 32 bits, so the seed can be negative, zero or
                    // int.MinValue; the check below handles the last two.
                    textureSeed = (int)DateTime.Now.Ticks;
                }
                else
                {
                    textureSeed = newSeed;
                }
                if (textureSeed == int.MinValue || textureSeed == 0)
                {
                    textureSeed = 1;
                }
            }
            Random r = new Random(textureSeed);

            //clear the rts
            Globals.get().GraphicsDevice.SetRenderTarget(backgroundRT);
            Globals.get().GraphicsDevice.Clear(Color.Transparent);
            Globals.get().GraphicsDevice.SetRenderTarget(backgroundRT2);
            Globals.get().GraphicsDevice.Clear(Color.Transparent);

            //work out the perlin noise
            Effect noiseShader = MediaStore.getEffect("noiseGeneratorShader");

            float seedX = (float)r.NextDouble();
            noiseShader.Parameters["seed"].SetValue(seedX);
            // Each pass reads one target and writes the other: noise goes RT to RT2, smoothing RT2
            // to RT, summing RT to RT2, and colouring RT2 to RT. The finished image therefore
            // lands in backgroundRT, and adding or removing a pass would move it into the other
            // target.
            drawToRendertarget(backgroundRT2, backgroundRT, noiseShader); //backgroundRT2 now contains the result of this pass            


            //smoothen it out.
            Effect smoothingShader = MediaStore.getEffect("smoothingShader");
            drawToRendertarget(backgroundRT, backgroundRT2, smoothingShader);


            //add in this next sample
            Effect summingShader = MediaStore.getEffect("summingShader");
            drawToRendertarget(backgroundRT2, backgroundRT, summingShader);

            //colour the noise
            Effect colorShader = MediaStore.getEffect("coloringShader");
            // Each component is the difference of two values in [0,1) times 20, so it lies between
            // -20 and 20. The order of the r calls fixes which numbers each parameter gets, so
            // reordering them changes what an existing seed produces.
            colorShader.Parameters["period"].SetValue(new Vector2((((float)r.NextDouble() - (float)r.NextDouble()) * 20), (((float)r.NextDouble() - (float)r.NextDouble()) * 20)));
            colorShader.Parameters["noisePower"].SetValue((float)r.NextDouble() * 5);
            // Below, each amount channel is (Next(200) - Next(100)) / 255, which lies between
            // -99/255 and 199/255; draws of 150 and 30 give 120/255, about 0.47.
            colorShader.Parameters["sinspeed"].SetValue((float)(r.NextDouble() * 4 * Math.PI));
            //limit off the ranges of the colors so we get some more variety
            colorShader.Parameters["amount"].SetValue(new Vector4((r.Next(200) - r.Next(100)) / 255f, (r.Next(200) - r.Next(100)) / 255f, (r.Next(200) - r.Next(100)) / 255f, 1f));
            colorShader.Parameters["multiplier"].SetValue(new Vector4((float)r.NextDouble(), (float)r.NextDouble(), (float)r.NextDouble(), 1f));
            drawToRendertarget(backgroundRT, backgroundRT2, colorShader);


            Texture2D blankTexture = MediaStore.getTexture2D("blank_1x1");
            smoothingShader.Parameters["NoiseTexture"].SetValue(blankTexture);
            summingShader.Parameters["NoiseTexture"].SetValue(blankTexture);
            colorShader.Parameters["NoiseTexture"].SetValue(blankTexture);

            //backgroundRT now contains our final background noise texture.
        }
        
        /// <summary>
        /// Clears the target, then draws the whole texture at the origin through the effect. Opaque
        /// blending makes the shader output replace the target's pixels. The device is left on this
        /// target, so after generation it still targets backgroundRT.
        /// </summary>
        private void drawToRendertarget(RenderTarget2D renderTarget, Texture2D texture, Effect effect)
        {
            Globals.get().GraphicsDevice.SetRenderTarget(renderTarget);
            Globals.get().GraphicsDevice.Clear(Color.Transparent);
            Globals.get().Sprites.Begin(SpriteSortMode.Immediate, BlendState.Opaque, null, null, null, effect);
            Globals.get().Sprites.Draw(texture, new Vector2(0, 0), Color.White);
            Globals.get().Sprites.End();
        }

    }
}
