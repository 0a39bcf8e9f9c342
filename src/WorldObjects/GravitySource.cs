/*
 * A body that starts at rest and whose signed mass drives its behaviour. Above 100 it emits an
 * outward-flowing particle halo; below -100 it emits an inward-drifting one; in between it emits
 * none. While its mass is positive it shrinks quickly whenever a live ship is at its centre and
 * regrows toward its starting mass otherwise. It also calls destroy on missiles inside its radius
 * that are not near a ship and on bodies within 20 units of its centre.
 */
namespace InsaneGame4.WorldObjects
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    public class GravitySource : Body
    {
        /// <summary>
        /// The construction mass, which checkSuckedIn draws the current mass back toward.
        /// </summary>
        float startingMass;
        public float StartingMass
        {
            get
            {
                return startingMass;
            }
        }

        private ParticleTimer blueParticleTimer, whiteParticleTimer;

        public GravitySource(Vector2 initialPosition, float mass, World inWorld)
            : base(initialPosition, Vector2.Zero, 0, inWorld)
        {
            this.mass = mass;
            startingMass = mass;
            // Fixed radius used by suckInMissiles; no texture is assigned here, so nothing
            // recalculates it.
            this.pixelRadius = 32;

            blueParticleTimer = new ParticleTimer(0.1f, 0.3f);
            whiteParticleTimer = new ParticleTimer(0.05f, 0.1f);
        }

        public override void update(double seconds)
        {
            if (mass > 100)
            {
                //particle emission
                int newParticles = blueParticleTimer.numParticlesToEmit(seconds);
                for (int i = 0; i < newParticles; i++)
                {
                    double angleToCentre = Util.getRandomDouble(MathHelper.TwoPi);

                    // Two particles for each tick of the blue timer, at a random point 20 units
                    // from the centre, with no velocity.
                    world.createParticles(2, pos + new Vector2((float)Math.Cos(angleToCentre) * 20, (float)Math.Sin(angleToCentre) * 20), Vector2.Zero, 600f, Color.Cyan, 1.5d);
                }

                newParticles = whiteParticleTimer.numParticlesToEmit(seconds);
                for (int i = 0; i < newParticles; i++)
                {
                    double angleToCentre = Util.getRandomDouble(MathHelper.TwoPi);

                    float randomisedRadius = Util.getRandomFloat(20) + 60;

                    // Starts 60 to 80 units out, with a velocity of 300 pointing away from the
                    // centre.
                    world.createParticles(1, pos + new Vector2((float)Math.Cos(angleToCentre) * randomisedRadius, (float)Math.Sin(angleToCentre) * randomisedRadius),
                        new Vector2((float)Math.Cos(angleToCentre) * 300, (float)Math.Sin(angleToCentre) * 300), 0f, Color.White, 0.15f);
                }
            }
            else if (mass < -100)
            {
              
                int newParticles = whiteParticleTimer.numParticlesToEmit(seconds);
                // Five particles per white-timer tick, on a 40-unit ring.
                for (int i = 0; i < (newParticles * 5); i++)
                {
                    double angleToCentre = Util.getRandomDouble(MathHelper.TwoPi);

                    world.createParticles(1, pos + new Vector2((float)Math.Cos(angleToCentre) * 40, (float)Math.Sin(angleToCentre) * 40), Vector2.Zero, 300f, Color.Cyan, 0.1f);
                }

                newParticles = blueParticleTimer.numParticlesToEmit(seconds);
                for (int i = 0; i < newParticles; i++)
                {
                    double angleToCentre = Util.getRandomDouble(MathHelper.TwoPi);

                    float randomisedRadius = Util.getRandomFloat(20) + 60;

                    // Velocity of 50 along the radius, toward the centre.
                    world.createParticles(1, pos + new Vector2((float)Math.Cos(angleToCentre) * randomisedRadius, (float)Math.Sin(angleToCentre) * randomisedRadius),
                        new Vector2((float)Math.Cos(angleToCentre) * -50, (float)Math.Sin(angleToCentre) * -50), 150f, Color.White, 0.2f);
                }
            }
            // base.update also applies friction and integration, and it resets timeMultiplier to
            // 1.
            base.update(seconds);
        }

        public override void collide(Body otherObject)
        {

        }

        public override void draw(SpriteBatch spriteBatch)
        {

        }

        public override void drawSimulation(SpriteBatch spriteBatch)
        {

        }

        /// <summary>
        /// Only positive sources react. Every entry is cast to Ship, so the list may hold only
        /// ships. Any live ship within 20 units (squared distance under 400) counts, whatever the
        /// mass.
        /// </summary>
        public void checkSuckedIn(List<Body> ships, double seconds)
        {
            if (mass > 0)
            {
                bool suckedIn = false;
                for (int i = 0; i < ships.Count; i++)
                {
                    Ship s = (Ship)ships[i];
                    if (s.IsAlive)
                    {
                        float dst = Vector2.DistanceSquared(pos, s.Position);
                        float size = 20; //mass has no effect
                        if (dst < size * size)
                        {
                            suckedIn = true;
                        }
                    }
                }


                // Any multiplier other than 1 halves the rate instead of scaling it. Because
                // base.update resets timeMultiplier, this takes effect only if called after the
                // multiplier is set and before update.
                float multiplier = timeMultiplier;

                if (multiplier != 1)
                {
                    multiplier = 0.5f;
                }

                float massDecrease = startingMass - mass;

                if (suckedIn)
                {
                    // Removes seconds × multiplier of the current mass, so 1000 over 0.1 s becomes
                    // 900, then 810. Below 100 it drops to 0.01, which stays positive, so the
                    // source keeps reacting but stops emitting particles.
                    mass -= mass * (float)seconds * multiplier;
                    if (mass < 100)
                    {
                        mass = 0.01f;
                    }
                }
                else
                {
                    // Regrows by the gap to startingMass times seconds: with a start of 1000, a
                    // mass of 0.01 and 0.1 s, the mass becomes about 100.01.
                    mass += massDecrease * (float)seconds;
                }
            }
        }

        /// <summary>
        /// Runs whatever the sign of the mass. Every entry of ships is cast to Ship.
        /// </summary>
        public void suckInMissiles(List<Body> bullets, List<Body> ships)
        {
            for (int i = 0; i < bullets.Count; i++)
            {
                if (bullets[i] is Missile)
                {
                    Missile b = (Missile)bullets[i];
                    
                    bool suckedIn = false;

                    if (Vector2.DistanceSquared(pos, b.Position) < pixelRadius * pixelRadius)
                    {
                        suckedIn = true;
                    }

                    //ensure that it's not too close to a ship
                    if (suckedIn)
                    {
                        for (int s = 0; s < ships.Count; s++)
                        {
                            Ship ship = (Ship)ships[s];
                            if (ship.IsAlive)
                            {
                                // The squared-distance test makes the guard radius 8 × PixelRadius
                                // × Scale, so a ship of radius 16 at scale 1 protects missiles
                                // within 128 units.
                                if (Vector2.DistanceSquared(ship.Position, b.Position) < ship.PixelRadius * ship.Scale * ship.PixelRadius * ship.Scale * 64)
                                {
                                    suckedIn = false;
                                    break;
                                }
                            }
                        }
                    }
                    
                    //destroy it
                    if (suckedIn)
                    {
                        b.destroy();
                    }
                }
            }
        }

        public void suckInPowerupContainers(List<Body> powerups)
        {
            for (int i = 0; i < powerups.Count; i++)
            {
                // The 20-unit radius is fixed and does not depend on mass or pixelRadius.
                if (Vector2.DistanceSquared(pos, powerups[i].Position) < 20 * 20)
                {
                    powerups[i].destroy();
                }
            }
        }
    }
}
