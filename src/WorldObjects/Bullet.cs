/*
 * Models a projectile body that ages each update, digs into terrain and dies on contact with
 * another body, the level edge or terrain unless the BouncyBullets mutator is active. update runs
 * the base body step, then checks the terrain cache, then adds the elapsed time to life and
 * retires the bullet past maxLife. destroy supplies the impact particles and optional sound; draw
 * stretches the sprite along its angle with speed and slowed time.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using InsaneGame4.Terrain;
using InsaneGame4.ContentManagement;
using InsaneGame4.GameData;

namespace InsaneGame4.WorldObjects
{
    public class Bullet : Body
    {
        /// <summary>
        /// Seconds since creation; stays 0.0 until the end of the first update, which update uses
        /// to spot a bullet created inside terrain.
        /// </summary>
        protected double life;
        protected double maxLife;
        protected int parentPlayer;
        /// <summary>
        /// When false, both the impact sound in destroy and the dig sound in update are skipped.
        /// </summary>
        protected bool createsSound;

        public double MaxLife { set { maxLife = value; } }
        /// <summary>
        /// True during the first half second of life.
        /// </summary>
        public bool IsRecent { get { return life < 0.5; } }
        public int ParentPlayer { get { return parentPlayer; } }
        public bool CreatesSound { get { return createsSound; } set { createsSound = value; } }

        public Bullet(Vector2 initialPosition, Vector2 initialVelocity, float initialAngle, int parentPlayer, Color colour, World inWorld)
            : base(initialPosition, initialVelocity, initialAngle, inWorld)
        {
            mass = 10.0f;
            friction = 0.0f;
            maxLife = 60.0;
            life = 0.0;
            createsSound = true;
            this.parentPlayer = parentPlayer;
            this.colour = colour;
            TextureName = "bullet";  // set texture after colour, because the rendertexture texture is not a local member
        }

        public override void destroy()
        {
            // no need to check isAlive, PhysicsEngine flags that
            isAlive = false;
            // Impact effect: 3 white particles carried along at a quarter of the bullet's
            // velocity.
            world.createParticles(3, pos, vel * 0.25f, 200.0f, Color.White, 0.2);

            if (createsSound)
            {
                SoundManager.playSound("smallhit", pos);
            }
        }

        public override void collide(Body otherObject)
        {
            destroy();
        }

        public override void collideEdges()
        {
            // With BouncyBullets the base body handles the edges; otherwise the bullet is
            // destroyed once its radius crosses any level boundary.
            if (Globals.get().CurrentRoundInfo.CurrentMutators.isActive(MutatorType.BouncyBullets))
            {
                base.collideEdges();
            }
            else
            {
                if (pos.X - pixelRadius < Globals.get().WorldInfo.LevelBoundary.Left)
                    destroy();
                if (pos.X + pixelRadius > Globals.get().WorldInfo.LevelBoundary.Right)
                    destroy();
                if (pos.Y - pixelRadius < Globals.get().WorldInfo.LevelBoundary.Top)
                    destroy();
                if (pos.Y + pixelRadius > Globals.get().WorldInfo.LevelBoundary.Bottom)
                    destroy();
            }
        }

        public override void update(double seconds)
        {
            base.update(seconds);

            Vector2? terrainCollision = world.Terrain.getCachedCollision(pos);
            if (terrainCollision != null)
            {
                // life is still 0.0 only on the first update, so this handles a bullet that starts
                // inside terrain: it digs a larger 24 hole and is marked dead. Execution still
                // continues into the branch below on the same update.
                if (life == 0.0)
                {
                    world.Terrain.makeHole(pos, 24);
                    world.createParticles(8, pos, Vector2.Zero, 200.0f, Color.Gray, 0.5);
                    if (createsSound)
                    {
                        SoundManager.playSound("dig", pos);
                    }
                    isAlive = false;
                }
                if (Globals.get().CurrentRoundInfo.CurrentMutators.isActive(MutatorType.BouncyBullets))
                {
                    // take a step back in time out of the terrain
                    pos -= vel * (float)seconds;
                    bounce((float)Math.Atan2(terrainCollision.Value.Y, terrainCollision.Value.X));
                }
                else
                {
                    // Without the mutator the bullet leaves a small hole of 8 and runs the normal
                    // impact effects.
                    world.Terrain.makeHole(pos, 8);
                    destroy();
                }
            }

            life += seconds;

            // Retired after maxLife seconds (60 unless MaxLife is set) by clearing isAlive,
            // without destroy's particles or sound.
            if (life >= maxLife)
            {
                isAlive = false;
            }
        }

        public override void draw(SpriteBatch spriteBatch)
        {
            Color drawColour = colour;
            // When time is altered the colour shifts toward cyan with lerp amount 0.5 + 0.5 *
            // oldTimeMultiplier, so a multiplier of 0 gives a half-cyan blend and 1 the plain
            // colour.
            if (oldTimeMultiplier != 1.0)
            {
                drawColour = Color.Lerp(Color.Cyan, colour, 0.5f + oldTimeMultiplier * 0.5f);
            }

            // The x scale stretches the sprite along its angle: speed times 0.002 plus 3 per unit
            // of slowdown, never below 1. Example: speed 1000 at normal time gives 2; at
            // multiplier 0.5 it gives 3.5.
            spriteBatch.Draw(texture, pos, null, drawColour, ang, textureCentrepoint, new Vector2(Math.Max(1f, vel.Length() * 0.002f + (1.0f - oldTimeMultiplier) * 3.0f), 1f), SpriteEffects.None, 0.0f);
        }

        public override void drawSimulation(SpriteBatch spriteBatch)
        {
            // Same stretch as draw, drawn as a faint white ghost at 3% opacity.
            spriteBatch.Draw(texture, pos, null, Color.White * 0.03f, ang, textureCentrepoint, new Vector2(Math.Max(1f, vel.Length() * 0.002f + (1.0f - oldTimeMultiplier) * 3.0f), 1f), SpriteEffects.None, 0.0f);
        }
    }
}
