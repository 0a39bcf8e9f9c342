/*
 * Base class for moving objects. Forces pile up through addForce and addForceDirection. Each
 * update adds friction proportional to velocity, turns the total into acceleration, integrates
 * velocity then position, keeps the body's circle inside the level boundary and aims the angle
 * along the velocity. The circle's radius comes from the texture chosen through TextureName;
 * calculatePixelRadius reads that texture, so TextureName must be set first.
 */
namespace InsaneGame4.WorldObjects
{
    using System;
    using InsaneGame4.ContentManagement;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;

    public abstract class Body
    {
        protected Vector2 pos = Vector2.Zero;
        protected Vector2 vel = Vector2.Zero;
        protected float ang;
        protected float mass = 1;
        /// <summary>
        /// Friction force per unit of velocity: with the default mass of 1 and no other force,
        /// deceleration is 300 times the velocity.
        /// </summary>
        protected float friction = 300;

        protected Vector2 force = Vector2.Zero;

        protected Color colour = Color.White;

        protected bool isAlive = true;

        protected World world;

        /// <summary>
        /// Scales only the next update's time step. update resets it to 1 and records the value it
        /// used in oldTimeMultiplier.
        /// </summary>
        protected float timeMultiplier = 1;
        protected float oldTimeMultiplier = 1;

        protected float pixelRadius;
        protected Vector2 textureCentrepoint;

        protected Texture2D texture;
        private string textureName;

        public Vector2 Position
        {
            get
            {
                return pos;
            }
            set
            {
                pos = value;
            }
        }

        public Vector2 Velocity
        {
            get
            {
                return vel;
            }
            set
            {
                vel = value;
            }
        }

        public float Angle
        {
            get
            {
                return ang;
            }
        }

        public virtual float Mass
        {
            get
            {
                return mass;
            }
            set
            {
                mass = value;
            }
        }

        public float Friction
        {
            get
            {
                return friction;
            }
            set
            {
                friction = value;
            }
        }

        public Vector2 Force
        {
            get
            {
                return force;
            }
        }

        public Color Colour
        {
            get
            {
                return colour;
            }
            set
            {
                colour = value;
            }
        }

        public bool IsAlive
        {
            get
            {
                return isAlive;
            }
            set
            {
                isAlive = value;
            }
        }

        public float TimeMultiplier
        {
            get
            {
                return timeMultiplier;
            }
            set
            {
                timeMultiplier = value;
            }
        }

        public float OldTimeMultiplier
        {
            get
            {
                return oldTimeMultiplier;
            }
        }

        public virtual float Scale
        {
            get
            {
                return 1.0f;
            }
        }
		
        public float PixelRadius
        {
            get
            {
                return pixelRadius;
            }
        }

        public Texture2D Texture
        {
            get
            {
                return texture;
            }
        }
        /// <summary>
        /// MediaStore throws if no texture was loaded under the name; on success the centre and
        /// radius are recomputed from the new texture.
        /// </summary>
        public string TextureName
        {
            get
            {
                return textureName;
            }
            set
            {
                textureName = value;
                texture = MediaStore.getTexture2D(textureName);

                textureCentrepoint = Util.textureCentre(texture);

                calculatePixelRadius();
            }
        }

        /// <summary>
        /// Half the texture width times Scale, so a 64-pixel-wide texture at scale 1 gives 32. A
        /// subclass whose Scale changes must call this again.
        /// </summary>
        public void calculatePixelRadius()
        {
            pixelRadius = texture.Width * 0.5f * Scale;
        }

        public Body(Vector2 initialPosition, Vector2 initialVelocity, float initialAngle, World inWorld)
        {
            pos = initialPosition;
            vel = initialVelocity;
            ang = initialAngle;
            world = inWorld;
        }

        public abstract void collide(Body otherObject);

        public void addForce(Vector2 force)
        {
            this.force += force;
        }

        public void addForceDirection(float angle, float force)
        {
            this.force.X += (float)Math.Cos(angle) * force;
            this.force.Y += (float)Math.Sin(angle) * force;
        }

        /// <summary>
        /// The accumulated force minus velocity times friction, divided by mass, gives the
        /// acceleration, and the force is then cleared. Velocity is updated before position, so the
        /// new velocity moves the body. Example: mass 1, friction 300, velocity (10, 0), no other
        /// force and 0.001 s give acceleration (-3000, 0), new velocity (7, 0) and a move of 0.007.
        /// </summary>
        public virtual void update(double seconds)
        {
            
            //friction
            force -= vel * friction; //frictional force is proprtional to the velocity
            
            //acceleration: F = ma, a = F/m
            Vector2 accel = force / mass;

            //reset the force for next time
            force = Vector2.Zero;

            oldTimeMultiplier = 1;
            if (timeMultiplier != 1)
            {
                seconds *= timeMultiplier;
                oldTimeMultiplier = timeMultiplier;
                timeMultiplier = 1;
            }

            //here, assume that a is constant in the interval between time frames

            //v' = at'
            vel += accel * (float)seconds;

            //s' = v't'
            pos += vel * (float)seconds;

            collideEdges();

            // Atan2 of a zero velocity is 0, so a body that stops faces angle 0.
            ang = (float)Math.Atan2(vel.Y, vel.X);
        }

        /// <summary>
        /// Reflects the heading about the normal angle as 2 × normal + π - heading, keeping the
        /// speed. Heading 0 (moving right) against the right wall's normal 0 becomes π, moving
        /// left.
        /// </summary>
        public virtual void bounce(float normalAngle)
        {
            float dir = (float)Math.Atan2(vel.Y, vel.X);
            float dAngle = normalAngle + MathHelper.Pi - dir;
            dir = normalAngle + dAngle;
            
            float velLength = vel.Length();
            vel.X = (float)Math.Cos(dir) * velLength;
            vel.Y = (float)Math.Sin(dir) * velLength;
        }

        /// <summary>
        /// For each side the circle crosses, the body is pushed back until the circle just touches
        /// that side, and its velocity is reflected with that side's normal. Y grows downward, so
        /// Top is the smaller Y, and a corner can trigger two sides in one call.
        /// </summary>
        public virtual void collideEdges()
        {
            if (pos.X - pixelRadius < Globals.get().WorldInfo.LevelBoundary.Left)
            {
                pos.X = pixelRadius + Globals.get().WorldInfo.LevelBoundary.Left;

                bounce(MathHelper.Pi);
            }
            if (pos.X + pixelRadius > Globals.get().WorldInfo.LevelBoundary.Right)
            {
                pos.X = Globals.get().WorldInfo.LevelBoundary.Right - pixelRadius;

                bounce(0);
            }
            if (pos.Y - pixelRadius < Globals.get().WorldInfo.LevelBoundary.Top)
            {
                pos.Y = pixelRadius + Globals.get().WorldInfo.LevelBoundary.Top;

                // Heading -π/2 (upward) becomes 4.5π, which equals π/2 (downward).
                bounce(MathHelper.Pi + MathHelper.PiOver2);
            }
            if (pos.Y + pixelRadius > Globals.get().WorldInfo.LevelBoundary.Bottom)
            {
                pos.Y = Globals.get().WorldInfo.LevelBoundary.Bottom - pixelRadius;

                bounce(MathHelper.PiOver2);
            }
        }

        public abstract void draw(SpriteBatch spriteBatch);
        public abstract void drawSimulation(SpriteBatch spriteBatch);

        public virtual void destroy()
        {

        }
    }
}
