/*
 * A short-lived particle body drawn with two textures that bounces off terrain and dies once its
 * age reaches its lifetime. The constructor and reset both start the age at zero with a new
 * lifetime, so an instance can be reused without reloading textures. Each update moves through
 * Body.update, checks the cached terrain collision one step ahead, then ages the particle. Drawing
 * stretches the sprites along the motion and fades them with remaining life.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using InsaneGame4.GameData;
using InsaneGame4.ContentManagement;

namespace InsaneGame4.WorldObjects
{
    public class Particle : Body
    {
        /// <summary>
        /// Age in seconds, counting up from 0 toward maxLife.
        /// </summary>
        protected double life;
        protected double maxLife;

        protected Vector2 textureCentrepoint2;
        protected Texture2D texture2;
        private string textureName2;
        public string TextureName2
        {
            get { return textureName2; }
            set
            {
                textureName2 = value;
                // Setting the name loads the texture and recomputes its centre, so set this
                // property and not texture2 directly.
                texture2 = MediaStore.getTexture2D(textureName2);
                textureCentrepoint2 = Util.textureCentre(texture2);
            }
        }

        public Particle(Vector2 initialPosition, Vector2 initialVelocity, double life, Color colour, World inWorld)
            : base(initialPosition, initialVelocity, 0, inWorld)
        {
            this.life = 0;
            maxLife = life;
            this.colour = colour;
            mass = 1;
            friction = 0;

            TextureName = "particle";
            TextureName2 = "particleOverlay";
        }

        /// <summary>
        /// Leaves textures, mass and friction as they are; only motion, age, lifetime, colour and
        /// isAlive are reset.
        /// </summary>
        public void reset(Vector2 initialPosition, Vector2 initialVelocity, double life, Color colour)
        {
            isAlive = true;
            pos = initialPosition;
            vel = initialVelocity;
            this.life = 0;
            maxLife = life;
            this.colour = colour;
        }
        
        /* Virtual methods */

        /*
         * World update method with game variable
         */
        public override void update(double seconds)
        {
            base.update(seconds);
            
            //Bounce on terrain
            Vector2? result = world.Terrain.getCachedCollision(pos + vel * (float)seconds);

            if (result != null)
            {
                Vector2 ter = (Vector2)result;
                // A near-zero collision vector (length squared under 0.000001) gives no usable
                // direction, so the velocity is used instead and the particle is stepped back by
                // one frame's movement.
                if (ter.LengthSquared() < 0.000001f)
                {
                    ter = vel;
                    pos -= vel * (float)seconds;
                }

                // The collision vector's direction, in radians, becomes the bounce angle.
                bounce((float)Math.Atan2(ter.Y, ter.X));
            }

            //Remove at end of life, if life is defined
            life += seconds;
            // A lifetime of 0 or less ends the particle on its first update.
            if (life >= maxLife)
            {
                isAlive = false;
            }
        }

        /*
         * Collide method used to compare with other bodies for purpose of possibly destroying this body
         */
        public override void collide(Body otherObject)
        {
        }

        public override void draw(SpriteBatch spriteBatch)
        {
            // Speed times 0.0005, capped at 1, blends the colour toward white: speed 1000 gives a
            // halfway blend, and 2000 or more gives pure white.
            float velocityRatio = vel.Length() * 0.0005f;
            if (velocityRatio > 1)
            {
                velocityRatio = 1;
            }
            Color blendedColour = new Color((byte)(colour.R * (1 - velocityRatio) + 255 * velocityRatio),
                                            (byte)(colour.G * (1 - velocityRatio) + 255 * velocityRatio),
                                            (byte)(colour.B * (1 - velocityRatio) + 255 * velocityRatio));

            // Alpha is (maxLife - life) / maxLife, falling from 1 to 0 over the lifetime; the
            // sprite is stretched along x by max(1, speed * 0.01), so speed 300 gives 3x, and
            // halved along y.
            spriteBatch.Draw(texture, pos, null, blendedColour * (float)((maxLife - life) / maxLife), ang, textureCentrepoint, new Vector2(Math.Max(1f, vel.Length() * 0.01f), 0.5f), SpriteEffects.None, 0.0f);
            // The overlay is always white and uses the same fade and stretch as the base sprite.
            spriteBatch.Draw(texture2, pos, null, Color.White * (float)((maxLife - life) / maxLife), ang, textureCentrepoint2, new Vector2(Math.Max(1f, vel.Length() * 0.01f), 0.5f), SpriteEffects.None, 0.0f);
        }

        public override void drawSimulation(SpriteBatch spriteBatch)
        {
            // The simulation pass draws the base texture in white at 1 percent of the fading
            // alpha.
            spriteBatch.Draw(texture, pos, null, Color.White * (float)((maxLife - life) / maxLife) * 0.01f, ang, textureCentrepoint, new Vector2(Math.Max(1f, vel.Length() * 0.01f), 0.5f), SpriteEffects.None, 0.0f);
        }
    }
}
