/*
 * Homing projectile that turns toward a target body each tick and pushes itself along its heading.
 * While the target lives, the heading turns by a fixed step the shorter way round; once the target
 * dies, it is dropped and the missile flies on its last heading. It leaves grey exhaust particles
 * behind and restores its steered angle after the base Bullet update.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using InsaneGame4.Terrain;

namespace InsaneGame4.WorldObjects
{
    public class Missile : Bullet
    {
        private Body targetBody;
        private float thrusterForce;
        private ParticleTimer thrustParticles;

        public float Thrust
        {
            get
            {
                return thrusterForce;
            }
            set
            {
                thrusterForce = value;
            }
        }

        /// <summary>
        /// targetBody must not be null here, since its colour is passed to the base constructor and
        /// its position sets the starting heading.
        /// </summary>
        public Missile(Vector2 initialPosition, Vector2 initialVelocity, float initialAngle, int parentPlayer, Body targetBody, World inWorld)
            : base(initialPosition, initialVelocity, initialAngle, parentPlayer, targetBody.Colour, inWorld)
        {
            mass = 1.0f;
            friction = 4.0f;
            createsSound = true;
            this.targetBody = targetBody;
            Vector2 toTarget = targetBody.Position - pos;
            // The passed initialAngle is replaced by the direction to the target.
            ang = (float)Math.Atan2(toTarget.Y, toTarget.X);
            thrusterForce = 1200.0f;
            thrustParticles = new ParticleTimer(0.02, 0.05);
            TextureName = "missile";
        }

        public void setTargetBody(Body newTarget)
        {
            targetBody = newTarget;
        }

        public override void update(double seconds)
        {
            if (targetBody != null)
            {
                if (targetBody.IsAlive)
                {
                    Vector2 toTarget = targetBody.Position - pos;
                    // Atan2 and the wrapping below keep both angles in [-π, π], so diff lies
                    // between -2π and 2π.
                    double targetAngle = Math.Atan2(toTarget.Y, toTarget.X);
                    double diff = targetAngle - ang;
                    // The heading turns by 4π radians per second, scaled by timeMultiplier.
                    float turnFactor = (float)((Math.PI * 4.0) * seconds * timeMultiplier);
                    if (diff > 0)
                    {
                        // A diff above π means the target is closer by turning the other way: ang
                        // = -3.0 and target 3.0 give diff 6.0, so the heading decreases and wraps
                        // past -π.
                        if (diff < Math.PI)
                        {
                            ang += turnFactor;
                        }
                        else
                        {
                            ang -= turnFactor;
                        }
                    }
                    else
                    {
                        if (diff > -Math.PI)
                        {
                            ang -= turnFactor;
                        }
                        else
                        {
                            ang += turnFactor;
                        }
                    }
                    // Keeps ang within [-π, π] so the next diff comparison stays valid.
                    if (ang > Math.PI)
                    {
                        ang -= (float)(2.0f * Math.PI);
                    }
                    if (ang < -Math.PI)
                    {
                        ang += (float)(2.0f * Math.PI);
                    }
                }
                else
                {
                    // A dead target is dropped for good, so the missile stops homing even if a new
                    // body appears.
                    targetBody = null;
                }
            }
            // Thrust is applied every tick, with or without a target.
            addForceDirection(ang, thrusterForce);

            int numParticles = thrustParticles.numParticlesToEmit(seconds) * (Util.getRandomInt(1) + 1);
            
            for (int i = 0; i < numParticles; i++)
            {
                // Each particle leaves at 150 units per second opposite the heading, forming the
                // exhaust trail.
                world.createParticles(1, pos, new Vector2((float)Math.Cos(ang), (float)Math.Sin(ang)) * (-150.0f), 50.0f, Color.LightGray, 0.1f);
            }

            // Whatever base.update does to ang is discarded, so the heading is set only by the
            // steering above.
            float storeAng = ang;
            base.update(seconds);
            ang = storeAng;
        }
    }
}
