/*
 * Holds every object of a match in typed lists and drives them each frame. update applies gravity
 * from each gravity source, advances all bodies, resolves overlaps by comparing squared distances
 * against radii, then prunes dead bodies; draw and drawSimulation render the same lists in a fixed
 * layer order. Particles are recycled through a pool that is filled at construction, drawn from by
 * createParticles and refilled whenever a dead particle is removed. Spawning helpers add bullets,
 * ships, hills, text particles and weighted random powerup containers. trace walks a pixel line
 * through the level, stopping at the level edge or at terrain, then checks that segment for the
 * nearest ship it crosses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace InsaneGame4.WorldObjects
{
    public class World
    {
        /// <summary>
        /// Each list is typed as Body but is later cast to one concrete type (Ship, Bullet,
        /// PowerupContainer, Hill, StringParticle, Particle, GravitySource). Only that type may be
        /// added, including through the public getters, or the cast throws InvalidCastException.
        /// </summary>
        List<Body> ships;
        List<Body> bullets;
        List<Body> particles;
        /// <summary>
        /// Inactive particles waiting to be reused. Within this class a particle moves between this
        /// list and particles and is never in both at once.
        /// </summary>
        List<Body> particlePool;
        List<Body> stringParticles;
        List<Body> gravitySources;
        List<Body> hills;
        List<Body> powerups;
        Terrain.TerrainMap terrain;
        string message = "";
        /// <summary>
        /// Set together by setMissileTarget. update counts the timer down from 2 seconds, and draw
        /// shows the target marker only while the timer is above zero and a target exists.
        /// </summary>
        Body missileTarget;
        double missileTargetInfoTimer;

        /// <summary>
        /// These getters hand out the live lists, so callers that add or remove through them change
        /// what update and draw will process.
        /// </summary>
        public List<Body> Ships { get { return ships; } }
        public List<Body> Bullets { get { return bullets; } }
        public List<Body> GravitySources { get { return gravitySources; } }
        public List<Body> Hills { get { return hills; } }
        public List<Body> Powerups { get { return powerups; } }
        public Terrain.TerrainMap Terrain { get { return terrain; } }
        public void setMessage(string text) { message = text; }
        /// <summary>
        /// Maps the 2-second countdown to roughly 1..0. Because update subtracts a whole frame
        /// while the timer is still positive, it can end slightly below zero; for example, 0.01
        /// minus 0.016 gives -0.003 here.
        /// </summary>
        public double NormalisedMissileTargetInfoTimer { get { return missileTargetInfoTimer / 2.0; } }
        double timer = 0;

        /// <summary>
        /// Constructor
        /// </summary>
        public World()
        {
            ships = new List<Body>();
            bullets = new List<Body>();
            particles = new List<Body>();
            particlePool = new List<Body>();
            stringParticles = new List<Body>();
            gravitySources = new List<Body>();
            hills = new List<Body>();
            powerups = new List<Body>();
            terrain = new Terrain.TerrainMap();

            // Fills the pool with 500 dormant particles. This is the limit on particles from
            // createParticles until dead particles are returned to the pool.
            for (int i = 0; i < 500; i++)
            {
                particlePool.Add(new Particle(Vector2.Zero, Vector2.Zero, 0.0, Color.White, this));
            }

            missileTarget = null;
            missileTargetInfoTimer = 0;
        }

        /// <summary>
        /// Update the hills only (x seconds have passed)
        /// </summary>
        /// <param name="seconds">Time that has passed</param>
        public void updateHillsOnly(double seconds)
        {
            // Advances only the hills. Nothing else moves, no gravity or collision is applied and
            // no dead hill is removed, so dead hills stay in the list until update runs.
            foreach (List<Body> bodyList in new List<Body>[] { hills })
            {
                for (int i = 0; i < bodyList.Count; i++)
                {
                    Body body = bodyList[i];
                    body.update(seconds);
                }
            }
        }


        /// <summary>
        /// A lighter frame step than update. Gravity reaches only particles and text particles;
        /// particles, text particles and powerup containers advance; only dead particles are
        /// culled. Dead text particles and containers remain until a full update runs.
        /// </summary>
        public void updateParticlesOnly(double seconds)
        {
            // The same accumulator that update advances, so both kinds of step move it forward.
            timer += seconds;

            //Update Gravty Sources
            for (int i = 0; i < gravitySources.Count; i++)
            {
                GravitySource gs = (GravitySource)gravitySources[i];
                gs.update(seconds);

                // Gravity is added as a force before the bodies' own update, so it acts in this
                // same frame.
                applyGravity(gs, particles);
                applyGravity(gs, stringParticles);
            }

            //Update Other Entities
            foreach (List<Body> bodyList in new List<Body>[] { particles, stringParticles, powerups })
            {
                for (int i = 0; i < bodyList.Count; i++)
                {
                    Body body = bodyList[i];
                    body.update(seconds);
                }
            }

            //Check Particle Values (Are they still alive)
            {
                // Dead particles are gathered first and removed afterwards, so the index loop
                // above never walks a list that is shrinking under it.
                List<Body> toRemove = new List<Body>();
                toRemove.Clear();

                for (int i = 0; i < particles.Count; i++)
                {
                    Particle particle = (Particle)particles[i];

                    if (!particle.IsAlive)
                    {
                        toRemove.Add(particle);
                    }
                }

                for (int i = 0; i < toRemove.Count; i++)
                {
                    // Culled particles go back into the pool, where createParticles can reuse
                    // them.
                    particlePool.Add(toRemove[i]);
                    particles.Remove(toRemove[i]);
                }
            }
        }

        /// <summary>
        /// Update the World (x seconds have passed)
        /// </summary>
        /// <param name="seconds">Time that has passed</param>
        public void update(double seconds)
        {
            // The full frame step always runs in this order: timers, gravity and suck-in per
            // source, advancing every body, collisions, then removal of dead bodies. Collisions
            // therefore see positions after this frame's movement, and anything a collision kills
            // is pruned in the same call.
            timer += seconds;

            // The timer only counts down while it is positive, so it stops at the first value at
            // or below zero.
            if (missileTargetInfoTimer > 0)
            {
                missileTargetInfoTimer -= seconds;
            }

            //	Update the gravity sources
            for (int i = 0; i < gravitySources.Count; i++)
            {
                GravitySource gs = (GravitySource)gravitySources[i];
                gs.update(seconds);

                applyGravity(gs, particles);
                applyGravity(gs, stringParticles);
                applyGravity(gs, bullets);
                applyGravity(gs, ships);

                // Powerup containers feel gravity only when round info exists and the
                // ReverseGravity mutator is not active. With no current round they are never
                // pulled.
                if (Globals.get().CurrentRoundInfo != null && !Globals.get().CurrentRoundInfo.CurrentMutators.isActive(GameData.MutatorType.ReverseGravity))
                {
                    applyGravity(gs, powerups);
                }
                // Each gravity source, after pulling, also gets to act on ships, missiles and
                // powerup containers directly with the current lists.
                gs.checkSuckedIn(ships, seconds);
                gs.suckInMissiles(bullets, ships);
                gs.suckInPowerupContainers(powerups);
            }

            //	Update all the entities
            foreach (List<Body> bodyList in new List<Body>[] { ships, bullets, particles, stringParticles, hills, powerups })
            {
                // Count is read on every pass, so a body appended while another updates (for
                // example a bullet fired during a ship's update) is also updated in this same
                // frame.
                for (int i = 0; i < bodyList.Count; i++)
                {
                    Body body = bodyList[i];
                    body.update(seconds);
                }
            }

            //Ships
            for (int i = 0; i < ships.Count; i++)
            {
                // Dead ships are never removed from ships; they stay in the list and are skipped
                // here and in trace.
                Ship a = (Ship)ships[i];

                if (!a.IsAlive)
                {
                    continue;
                }

                //VS Ships
                for (int j = i + 1; j < ships.Count; j++)
                {
                    Ship b = (Ship)ships[j];

                    if (!b.IsAlive)
                    {
                        continue;
                    }

                    // Two ships overlap when their centres are closer than the sum of their radii.
                    // For example, radii 16 and 20 give a threshold of 36, so squared distances
                    // below 1296 count as a hit. Starting j at i + 1 tests each pair once, and
                    // only a.collide(b) is called for it.
                    float collisionDistance = a.PixelRadius + b.PixelRadius;

                    if (Vector2.DistanceSquared(a.Position, b.Position) < collisionDistance * collisionDistance)
                    {
                        a.collide(b);
                    }
                }

                //VS Bullets
                for (int j = 0; j < bullets.Count; j++)
                {
                    Bullet b = (Bullet)bullets[j];

                    if (!b.IsAlive)
                    {
                        continue;
                    }

                    // A bullet is treated as a point, so only the ship's radius is used.
                    float collisionDistance = a.PixelRadius;

                    if (Vector2.DistanceSquared(a.Position, b.Position) < collisionDistance * collisionDistance)
                    {
                        a.collide(b);
                    }
                }

                //VS Powerups
                for (int j = 0; j < powerups.Count; j++)
                {
                    PowerupContainer b = (PowerupContainer)powerups[j];

                    if (!b.IsAlive)
                    {
                        continue;
                    }

                    // Ships and containers use the summed radii, like the ship-versus-ship test.
                    float collisionDistance = a.PixelRadius + b.PixelRadius;

                    if (Vector2.DistanceSquared(a.Position, b.Position) < collisionDistance * collisionDistance)
                    {
                        a.collide(b);
                    }
                }
            }

            //Powerups
            for (int i = 0; i < powerups.Count; i++)
            {
                // Bullets can also strike powerup containers directly, again treating the bullet
                // as a point inside the container's radius.
                PowerupContainer pc = (PowerupContainer)powerups[i];

                for (int j = 0; j < bullets.Count; j++)
                {
                    Bullet b = (Bullet)bullets[j];

                    if (!b.IsAlive)
                    {
                        continue;
                    }

                    float collisionDistance = pc.PixelRadius;

                    if (Vector2.DistanceSquared(pc.Position, b.Position) < collisionDistance * collisionDistance)
                    {
                        pc.collide(b);
                    }
                }
            }

            //	Remove all the dead bodies
            {
                // One scratch list is reused for every list and cleared before each, so bodies
                // from one list are never removed from another.
                List<Body> toRemove = new List<Body>();

                // Ships and gravity sources are not in this set, so they are never removed here.
                foreach (List<Body> bodyList in new List<Body>[] { bullets, stringParticles, hills, powerups })
                {
                    toRemove.Clear();

                    for (int i = 0; i < bodyList.Count; i++)
                    {
                        Body body = bodyList[i];

                        if (!body.IsAlive)
                        {
                            toRemove.Add(body);
                        }
                    }

                    for (int i = 0; i < toRemove.Count; i++)
                    {
                        // Remove deletes the first matching reference, so this step depends on
                        // each body appearing only once in its list.
                        bodyList.Remove(toRemove[i]);
                    }
                }

                toRemove.Clear();

                // Particles are handled separately from the other lists so the dead ones can go
                // back into the pool instead of being dropped.
                for (int i = 0; i < particles.Count; i++)
                {
                    Particle particle = (Particle)particles[i];

                    if (!particle.IsAlive)
                    {
                        toRemove.Add(particle);
                    }
                }

                for (int i = 0; i < toRemove.Count; i++)
                {
                    particlePool.Add(toRemove[i]);
                    particles.Remove(toRemove[i]);
                }
            }
        }

        /// <summary>
        /// Draw all the entities
        /// </summary>
        /// <param name="spriteBatch">XNA requires a sprite batch to draw most things</param>
        public void draw(SpriteBatch spriteBatch)
        {
            // Unlike drawSimulation, this method neither begins nor ends the batch, so the caller
            // must have called Begin. Later draws cover earlier ones: the boundary, then terrain,
            // then ships, bullets, particles, containers, hills, text particles, and last the
            // missile target marker.
            Texture2D blankTexture = ContentManagement.MediaStore.getTexture2D("lineblank");

            // Four 1-pixel lines trace the level boundary: top and bottom rows at full width, and
            // left and right columns starting at Top + 1 so the corners are not drawn twice.
            spriteBatch.Draw(blankTexture, new Rectangle(
                Globals.get().WorldInfo.LevelBoundary.Left, Globals.get().WorldInfo.LevelBoundary.Top, Globals.get().WorldInfo.LevelBoundary.Width, 1), Color.White);

            spriteBatch.Draw(blankTexture, new Rectangle(
                Globals.get().WorldInfo.LevelBoundary.Left, Globals.get().WorldInfo.LevelBoundary.Bottom - 1, Globals.get().WorldInfo.LevelBoundary.Width, 1), Color.White);

            spriteBatch.Draw(blankTexture, new Rectangle(
                Globals.get().WorldInfo.LevelBoundary.Left, Globals.get().WorldInfo.LevelBoundary.Top + 1, 1, Globals.get().WorldInfo.LevelBoundary.Height - 1), Color.White);

            spriteBatch.Draw(blankTexture, new Rectangle(
                Globals.get().WorldInfo.LevelBoundary.Right - 1, Globals.get().WorldInfo.LevelBoundary.Top + 1, 1, Globals.get().WorldInfo.LevelBoundary.Height - 1), Color.White);

            terrain.draw(spriteBatch);

            // All time bubbles are drawn in their own pass before any ship, so no ship is covered
            // by another ship's bubble.
            for (int i = 0; i < ships.Count; i++)
            {
                Ship b = (Ship)ships[i];
                b.drawTimeBubble(spriteBatch);
            }

            for (int i = 0; i < ships.Count; i++)
            {
                Ship b = (Ship)ships[i];
                b.draw(spriteBatch);
            }

            for (int i = 0; i < bullets.Count; i++)
            {
                Bullet b = (Bullet)bullets[i];
                b.draw(spriteBatch);
            }

            for (int i = 0; i < particles.Count; i++)
            {
                Particle p = (Particle)particles[i];
                p.draw(spriteBatch);
            }

            for (int i = 0; i < powerups.Count; i++)
            {
                PowerupContainer p = (PowerupContainer)powerups[i];
                p.draw(spriteBatch);
            }

            for (int i = 0; i < hills.Count; i++)
            {
                Hill b = (Hill)hills[i];
                b.draw(spriteBatch);
            }

            for (int i = 0; i < stringParticles.Count; i++)
            {
                StringParticle b = (StringParticle)stringParticles[i];
                b.draw(spriteBatch);
            }

            if (missileTargetInfoTimer > 0 && missileTarget != null)
            {
                // The label sits 40 pixels above the target. It is centred by using half its
                // measured size as the origin, and drawn twice: first a translucent black copy
                // offset by (2, 2) as a shadow, then the white text.
                spriteBatch.DrawString(ContentManagement.MediaStore.getFont("font"), "Target",
                    missileTarget.Position - new Vector2(0, 40) + new Vector2(2, 2),
                    new Color(0, 0, 0, 192), 0, ContentManagement.MediaStore.getFont("font").MeasureString("Target") * 0.5f, 1, SpriteEffects.None, 0);
                spriteBatch.DrawString(ContentManagement.MediaStore.getFont("font"), "Target",
                    missileTarget.Position - new Vector2(0, 40),
                    Color.White, 0, ContentManagement.MediaStore.getFont("font").MeasureString("Target") * 0.5f, 1, SpriteEffects.None, 0);

                Texture2D targetTexture = ContentManagement.MediaStore.getTexture2D("missiletarget");
                // The scale is 1 plus the fractional part of the countdown, so the reticle shrinks
                // from about 2 toward 1 during each second and then snaps back. For example, a
                // timer of 1.75 gives scale 1.75 and a timer of 0.25 gives 1.25.
                spriteBatch.Draw(targetTexture, missileTarget.Position + new Vector2(2, 2), null, Color.Black * 0.75f, 0,
                    Util.textureCentre(targetTexture), 1 + (float)(missileTargetInfoTimer - (int)(missileTargetInfoTimer)), SpriteEffects.None, 0);

                spriteBatch.Draw(targetTexture, missileTarget.Position, null, Color.White, 0,
                    Util.textureCentre(targetTexture), 1 + (float)(missileTargetInfoTimer - (int)(missileTargetInfoTimer)), SpriteEffects.None, 0);

                Texture2D targetLine = ContentManagement.MediaStore.getTexture2D("missiletargetline");
                Color lineColour = Color.White;
                // Alpha runs through cos(t·4π)·0.25 + 0.75, which lies in 0.5..1, times 200, so it
                // varies between 100 and 200. This completes two full pulses per second of
                // countdown.
                lineColour.A = (byte)((Math.Cos(missileTargetInfoTimer * MathHelper.Pi * 4) * 0.25 + 0.75) * 200);

                for (int i = 0; i < bullets.Count; i++)
                {
                    if (bullets[i] is Missile)
                    {
                        // Every missile in bullets gets a line toward the target. The line is no
                        // longer than 1024 pixels.
                        float length = Math.Min((missileTarget.Position - (bullets[i] as Missile).Position).Length(), 1024);
                        Rectangle farEndofLine = new Rectangle(0, 0, (int)length, 1);
                        // The width of the source rectangle sets the drawn length. Rotating by
                        // atan2 of the missile-to-target offset, around an origin at the texture's
                        // left middle, makes each line start at the missile and point at the
                        // target.
                        spriteBatch.Draw(targetLine, (bullets[i] as Missile).Position, farEndofLine, lineColour,
                            (float)Math.Atan2(missileTarget.Position.Y - (bullets[i] as Missile).Position.Y,
                            missileTarget.Position.X - (bullets[i] as Missile).Position.X),
                            new Vector2(0, targetLine.Height * 0.5f), new Vector2(1, 1), SpriteEffects.None, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Simulate Drawing
        /// </summary>
        /// <param name="spriteBatch">XNA requires a sprite batch to draw most things</param>
        public void drawSimulation(SpriteBatch spriteBatch)
        {
            // Owns its own Begin/End pair, so it must not be called while another batch on the
            // same SpriteBatch is open.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

            for (int i = 0; i < ships.Count; i++)
            {
                Ship b = (Ship)ships[i];
                b.drawSimulation(spriteBatch);
            }

            for (int i = 0; i < bullets.Count; i++)
            {
                Bullet b = (Bullet)bullets[i];
                b.drawSimulation(spriteBatch);
            }

            for (int i = 0; i < particles.Count; i++)
            {
                Particle p = (Particle)particles[i];
                p.drawSimulation(spriteBatch);
            }

            for (int i = 0; i < powerups.Count; i++)
            {
                PowerupContainer p = (PowerupContainer)powerups[i];
                p.drawSimulation(spriteBatch);
            }

            for (int i = 0; i < hills.Count; i++)
            {
                Hill b = (Hill)hills[i];
                b.drawSimulation(spriteBatch);
            }

            for (int i = 0; i < stringParticles.Count; i++)
            {
                StringParticle b = (StringParticle)stringParticles[i];
                b.drawSimulation(spriteBatch);
            }

            // Here terrain goes last, over all bodies, while in draw it goes first, beneath them.
            terrain.drawSimulation(spriteBatch);

            spriteBatch.End();
        }

        /// <summary>
        /// Is the World Ready? (We need to wait for textures etc to finish)
        /// </summary>
        public bool isReady()
        {
            // Readiness depends on the terrain alone.
            return terrain.isReady();
        }

        /// <summary>
        /// Add a bullet to the World
        /// </summary>
        public void addBullet(Bullet b)
        {
            // A new bullet has no collision on the frame it is added; it first meets gravity and
            // collisions on the next update.
            bullets.Add(b);
        }

        /// <summary>
        /// Add a gravity source to the World
        /// </summary>
        public void addGravitySource(GravitySource gs)
        {
            gravitySources.Add(gs);
        }

        public void addShip(Ship s)
        {
            ships.Add(s);
        }

        public void addHill(Hill h)
        {
            hills.Add(h);
        }

        public void addRandomPowerupContainer()
        {
            // The cap counts every entry in powerups, including dead containers not yet pruned by
            // update.
            if (powerups.Count >= 5)
            {
                return;
            }

            // Relative odds by slot: 0 adds nothing, 1 TouchKill, 2 Drill, 3 DoubleFireRate, 4
            // Shotgun, 5 TimeSlow, 6 Laser. TimeSlow and Laser are rarer at 0.25 and 0.1.
            double[] weightings = new double[7] { 0, 1, 1, 1, 1, 0.25, 0.1 };

            // A powerup turned off in the game settings gets weight zero, so it can only be picked
            // on a draw that lands exactly on a boundary.
            if (!Globals.get().CurrentGameInfo.CurrentGameSettings.isPowerupEnabled(PowerupType.TouchKill))
            {
                weightings[1] = 0.0;
            }

            if (!Globals.get().CurrentGameInfo.CurrentGameSettings.isPowerupEnabled(PowerupType.Drill))
            {
                weightings[2] = 0.0;
            }

            if (!Globals.get().CurrentGameInfo.CurrentGameSettings.isPowerupEnabled(PowerupType.DoubleFireRate))
            {
                weightings[3] = 0.0;
            }

            if (!Globals.get().CurrentGameInfo.CurrentGameSettings.isPowerupEnabled(PowerupType.Shotgun))
            {
                weightings[4] = 0.0;
            }

            if (!Globals.get().CurrentGameInfo.CurrentGameSettings.isPowerupEnabled(PowerupType.TimeSlow))
            {
                weightings[5] = 0.0;
            }

            if (!Globals.get().CurrentGameInfo.CurrentGameSettings.isPowerupEnabled(PowerupType.Laser))
            {
                weightings[6] = 0.0;
            }

            double totalWeightings = 0.0;

            for (int i = 0; i < weightings.Length; i++)
            {
                totalWeightings += weightings[i];
            }

            int objType = 0;
            // Standard weighted pick. With every powerup enabled the total is 4.35. A draw of 2.5
            // becomes 2.5 after slot 0, 1.5 after slot 1, 0.5 after slot 2 and -0.5 after slot 3,
            // so DoubleFireRate is chosen.
            double randomly = Util.getRandomDouble(totalWeightings);

            for (int i = 0; i < weightings.Length; i++)
            {
                randomly -= weightings[i];

                if (randomly <= 0)
                {
                    objType = i;
                    break;
                }
            }

            // Slot 0, or any draw the loop never reaches zero on, leaves objType at 0 and spawns
            // nothing.
            switch (objType)
            {
                case 1:
                    addPowerupContainer(PowerupType.TouchKill);
                    break;
                case 2:
                    // A Drill pick in a level without terrain spawns nothing this time rather than
                    // picking again.
                    if (Globals.get().CurrentGameInfo.CurrentGameSettings.HasTerrain)
                    {
                        addPowerupContainer(PowerupType.Drill);
                    }

                    break;
                case 3:
                    addPowerupContainer(PowerupType.DoubleFireRate);
                    break;
                case 4:
                    addPowerupContainer(PowerupType.Shotgun);
                    break;
                case 5:
                    addPowerupContainer(PowerupType.TimeSlow);
                    break;
                case 6:
                    addPowerupContainer(PowerupType.Laser);
                    break;
            }
        }

        public void addPowerupContainer(PowerupType type)
        {
            Vector2 position = Vector2.Zero;
            Vector2 velocity = Vector2.Zero;
            // Picks the side the container enters from: 0 above the level moving down, 1 right of
            // the world moving left, 2 below the world moving up, 3 left of the level moving
            // right, all at 200 pixels per second. Any other value leaves position and velocity at
            // zero.
            byte spawnLocation = (byte)Util.getRandomInt(4);
            float safetyBoundary = 32;
            float speed = 200;

            switch (spawnLocation)
            {
                case 0:
                    {
                        Rectangle levelBounds = Globals.get().WorldInfo.LevelBoundary;
                        // Spawn points along an edge keep 64 pixels (twice the margin) clear of
                        // each end of the level. For a 1280-wide level, x runs from Left + 64 over
                        // a span of up to 1152. The spawn point itself is 32 pixels outside the
                        // edge.
                        position = new Vector2(levelBounds.Left + safetyBoundary * 2 + Util.getRandomFloat(Globals.get().WorldInfo.LevelBoundary.Width - safetyBoundary * 4), -safetyBoundary);
                        velocity = new Vector2(0, speed);
                    }
                    break;
                case 1:
                    // The right and bottom spawns are placed past the world boundary's width and
                    // height, while the left and top spawns are placed 32 pixels before zero.
                    position = new Vector2(Globals.get().WorldInfo.WorldBoundary.Width + safetyBoundary,
                        Globals.get().WorldInfo.LevelBoundary.Top + safetyBoundary * 2 + Util.getRandomFloat(Globals.get().WorldInfo.LevelBoundary.Height - safetyBoundary * 4));
                    velocity = new Vector2(-speed, 0);
                    break;
                case 2:
                    {
                        Rectangle levelBounds = Globals.get().WorldInfo.LevelBoundary;
                        position = new Vector2(
                            levelBounds.Left + safetyBoundary * 2 + Util.getRandomFloat(Globals.get().WorldInfo.LevelBoundary.Width - safetyBoundary * 4),
                            Globals.get().WorldInfo.WorldBoundary.Height + safetyBoundary);
                        velocity = new Vector2(0, -speed);
                    }
                    break;
                case 3:
                    position = new Vector2(-safetyBoundary,
                        Globals.get().WorldInfo.LevelBoundary.Top + safetyBoundary * 2 + Util.getRandomFloat(Globals.get().WorldInfo.LevelBoundary.Height - safetyBoundary * 4));
                    velocity = new Vector2(speed, 0);
                    break;
            }

            powerups.Add(new PowerupContainer(position, velocity, type, this));
        }

        public void addPowerupContainer(PowerupType type, Vector2 position)
        {
            // This overload places a stationary container at an exact point, with no random side
            // or margins.
            powerups.Add(new PowerupContainer(position, Vector2.Zero, type, this));
        }



        /// <summary>
        /// Create Particle
        /// </summary>
        public void createParticle(Vector2 initialPosition, Vector2 initialVelocity, double life, Color colour)
        {
            // This builds a new particle instead of taking one from the pool. When it dies, update
            // still returns it to the pool, so the pool can grow beyond its first 500.
            particles.Add(new Particle(initialPosition, initialVelocity, life, colour, this));
        }

        /// <summary>
        /// Create Particles
        /// </summary>
        public void createParticles(int number, Vector2 initialPosition, Vector2 initialVelocity, float burstSpeed, Color colour, double life)
        {
            for (int i = 0; i < number; i++)
            {
                // Each particle gets the shared base velocity plus a burst in a random direction.
                // The burst's x and y scales are drawn separately, so the burst is not a fixed
                // length.
                double angle = Util.getRandomDouble(MathHelper.TwoPi);
                Vector2 newV = initialVelocity + new Vector2((float)Math.Cos(angle) * Util.getRandomFloat(burstSpeed), (float)Math.Sin(angle) * Util.getRandomFloat(burstSpeed));

                Particle p = null;

                // Takes particles from the end of the pool, which makes RemoveAt cheap. Once the
                // pool is empty, later particles in the request are silently skipped, so fewer
                // than number may appear.
                if (particlePool.Count > 0)
                {
                    p = (Particle)particlePool[particlePool.Count - 1];
                    p.reset(initialPosition, newV, life, colour);
                    particlePool.RemoveAt(particlePool.Count - 1);
                }

                if (p != null)
                {
                    particles.Add(p);
                }
            }
        }

        /// <summary>
        /// Create String Particle
        /// </summary>
        public void createTextParticle(Vector2 initialPosition, Vector2 initialVelocity, Color colour, float life, String text)
        {
            // Text particles are always newly built and are dropped, not pooled, when update finds
            // them dead.
            stringParticles.Add(new StringParticle(text, initialPosition, initialVelocity, life, colour, this));
        }

        public void setMissileTarget(Body b)
        {
            // Restarts the 2-second marker countdown and points every missile currently in bullets
            // at b, recolouring it to b's colour. Missiles added later are not retargeted here. b
            // must be non-null whenever a missile exists, since b.Colour is read for each one.
            missileTarget = b;
            missileTargetInfoTimer = 2;

            for (int i = 0; i < bullets.Count; i++)
            {
                if (bullets[i] is Missile)
                {
                    (bullets[i] as Missile).setTargetBody(b);
                    (bullets[i] as Missile).Colour = b.Colour;
                }
            }
        }

        public TraceResult trace(int x0, int y0, int x1, int y1, Body sourceBody)
        {
            // The result starts as HitNothing at the requested end point, so a trace that reaches
            // (x1, y1) without stopping reports the end point unchanged. The ship check further
            // down can still turn it into HitPlayer.
            TraceResult traceResult = new TraceResult();
            traceResult.state = TraceResult.TraceResultState.HitNothing;
            traceResult.startX = x0;
            traceResult.startY = y0;
            traceResult.collideX = x1;
            traceResult.collideY = y1;
            traceResult.hitBody = null;

            // A start on or outside the level boundary ends the trace immediately as HitEdge at
            // the start point, without any line walk or ship check.
            if (traceResult.startX <= Globals.get().WorldInfo.LevelBoundary.Left)
            {
                traceResult.collideX = traceResult.startX;
                traceResult.collideY = traceResult.startY;
                traceResult.state = TraceResult.TraceResultState.HitEdge;
                return traceResult;
            }
            if (traceResult.startX >= Globals.get().WorldInfo.LevelBoundary.Right)
            {
                traceResult.collideX = traceResult.startX;
                traceResult.collideY = traceResult.startY;
                traceResult.state = TraceResult.TraceResultState.HitEdge;
                return traceResult;
            }
            if (traceResult.startY <= Globals.get().WorldInfo.LevelBoundary.Top)
            {
                traceResult.collideX = traceResult.startX;
                traceResult.collideY = traceResult.startY;
                traceResult.state = TraceResult.TraceResultState.HitEdge;
                return traceResult;
            }
            if (traceResult.startY >= Globals.get().WorldInfo.LevelBoundary.Bottom)
            {
                traceResult.collideX = traceResult.startX;
                traceResult.collideY = traceResult.startY;
                traceResult.state = TraceResult.TraceResultState.HitEdge;
                return traceResult;
            }

            // This is Bresenham's line walk. For lines steeper than 45 degrees, x and y are
            // swapped, together with their boundary pairs, so the loop always steps one unit along
            // the major axis. Coordinates are swapped back whenever a hit is recorded.
            bool steep = System.Math.Abs(y0 - y1) > System.Math.Abs(x0 - x1);
            int maxXboundary = Globals.get().WorldInfo.LevelBoundary.Right;
            int minXboundary = Globals.get().WorldInfo.LevelBoundary.Left;
            int maxYboundary = Globals.get().WorldInfo.LevelBoundary.Bottom;
            int minYboundary = Globals.get().WorldInfo.LevelBoundary.Top;
            if (steep == true)
            {
                Util.swap(ref x0, ref y0);
                Util.swap(ref x1, ref y1);
                Util.swap(ref maxXboundary, ref maxYboundary);
                Util.swap(ref minXboundary, ref minYboundary);
            }

            int deltaX = x1 - x0;
            int deltaY = System.Math.Abs(y1 - y0);
            // The error term starts at minus half the major length, using integer division that
            // truncates toward zero. Tracing (0,0) to (4,2): dx=4, dy=2, error=-2. The loop visits
            // (0,0), (1,1), (2,1) and (3,2), then stops when x reaches 4.
            int error = -(System.Math.Abs(deltaX) + 1) / 2;

            int currentY = y0;
            int yStep;
            int xStep;

            if (y0 < y1)
            {
                yStep = 1;
            }
            else
            {
                yStep = -1;
                // When moving toward smaller values, the boundary to watch becomes the minimum
                // one, so each axis only checks the edge it is heading for.
                maxYboundary = minYboundary;
            }

            if (x0 < x1)
            {
                xStep = 1;
            }
            else
            {
                xStep = -1;
                // deltaX is made positive so subtracting it from error works the same in both
                // directions.
                deltaX = -deltaX;
                maxXboundary = minXboundary;
            }

            int currentX = x0;
            // The end pixel itself is never tested: the loop stops as soon as currentX equals x1.
            // The start pixel is tested, so a trace starting inside terrain reports HitTerrain at
            // its start.
            bool reachedDestination = currentX == x1;

            while (!reachedDestination)
            {
                // In steep mode currentX holds the real y, so the terrain lookup and the recorded
                // hit pass (currentY, currentX) to restore real x,y order.
                if (steep == true)
                {
                    if (currentX == maxXboundary)
                    {
                        traceResult.collideX = currentY;
                        traceResult.collideY = currentX;
                        traceResult.state = TraceResult.TraceResultState.HitEdge;
                        break;
                    }

                    // Any terrain value above zero counts as solid.
                    if (terrain.getValue(currentY, currentX) > 0)
                    {
                        traceResult.collideX = currentY;
                        traceResult.collideY = currentX;
                        traceResult.state = TraceResult.TraceResultState.HitTerrain;
                        break;
                    }
                }
                else
                {
                    if (currentX == maxXboundary)
                    {
                        traceResult.collideX = currentX;
                        traceResult.collideY = currentY;
                        traceResult.state = TraceResult.TraceResultState.HitEdge;
                        break;
                    }

                    if (terrain.getValue(currentX, currentY) > 0)
                    {
                        traceResult.collideX = currentX;
                        traceResult.collideY = currentY;
                        traceResult.state = TraceResult.TraceResultState.HitTerrain;
                        break;
                    }
                }

                // Whenever the error turns non-negative, the minor axis steps once. That step is
                // checked against its edge at once, because a one-unit step can land exactly on
                // the boundary value.
                error = error + deltaY;
                if (error >= 0)
                {
                    currentY = currentY + yStep;
                    if (currentY == maxYboundary)
                    {
                        if (steep)
                        {
                            traceResult.collideX = currentY;
                            traceResult.collideY = currentX;
                        }
                        else
                        {
                            traceResult.collideX = currentX;
                            traceResult.collideY = currentY;
                        }

                        traceResult.state = TraceResult.TraceResultState.HitEdge;
                        break;
                    }
                    error = error - deltaX;
                }
                currentX = currentX + xStep;
                reachedDestination = currentX == x1;
            }

            //Check if it hit a ship
            Vector2 start = new Vector2(traceResult.startX, traceResult.startY);
            // The ship test uses the segment from the start to wherever the walk stopped, so ships
            // beyond terrain or an edge cannot be hit.
            Vector2 end = new Vector2(traceResult.collideX, traceResult.collideY);

            float distSquared = float.MaxValue;
            Ship shipHitted = null;
            Vector2 collidePoint = end;
            for (int i = 0; i < ships.Count; i++)
            {
                Ship s = (Ship)ships[i];

                if (s == sourceBody)
                {
                    continue;
                }

                if (!s.IsAlive)
                {
                    continue;
                }

                // The firing body and dead ships are skipped. Among the ships the segment crosses,
                // the one whose intersection point is closest to the start wins, and it replaces
                // any terrain or edge result with HitPlayer.
                Vector2? appliedCollidePoint = Util.lineCircleIntersection(start, end, s.Position, s.PixelRadius);

                if (appliedCollidePoint != null)
                {
                    float d = Vector2.DistanceSquared(start, appliedCollidePoint.Value);
                    if (d < distSquared)
                    {
                        distSquared = d;
                        shipHitted = s;
                        collidePoint = appliedCollidePoint.Value;
                        traceResult.state = TraceResult.TraceResultState.HitPlayer;
                    }
                }
            }

            if (shipHitted != null)
            {
                // The intersection point is truncated to whole pixels when stored.
                traceResult.collideX = (int)collidePoint.X;
                traceResult.collideY = (int)collidePoint.Y;
                traceResult.hitBody = shipHitted;
            }

            return traceResult;
        }

        private void applyGravity(Body gSource, List<Body> bodyList)
        {
            // Forces scale with G·m1·m2/d². G is multiplied by five when the list's first entry is
            // a Particle, and only that first entry is checked, so the choice applies to the whole
            // list.
            float G = 5000;

            if (bodyList.Count > 0 && bodyList[0] is Particle)
            {
                G *= 5;
            }

            for (int i = 0; i < bodyList.Count; i++)
            {
                Body body = bodyList[i];

                float deltaX = gSource.Position.X - body.Position.X;
                float deltaY = gSource.Position.Y - body.Position.Y;

                float deltaXX = deltaX * deltaX;
                float deltaYY = deltaY * deltaY;

                float distanceSquared = deltaXX + deltaYY;

                // The squared offsets keep the sign of the original offset, so the force always
                // points toward the source along each axis.
                if (deltaX < 0)
                {
                    deltaXX = -deltaXX;
                }
                if (deltaY < 0)
                {
                    deltaYY = -deltaYY;
                }

                // For example, with G 5000, masses 2 and 1 and a distance of 50: d² = 2500, giving
                // Fg = 4; the cap for this body would be 10000.
                float Fg = (G * gSource.Mass * body.Mass) / distanceSquared;

                // Fg is clamped to at most 10000 times the body's mass in its own sign, which
                // stops the force from running away as bodies get very close to a source.
                if (Fg > 0)
                {
                    Fg = Math.Min(10000.0f * body.Mass, Fg);
                }
                else
                {
                    Fg = Math.Max(-10000.0f * body.Mass, Fg);
                }

                // Each axis gets its signed squared offset over d², and the absolute values of
                // these two fractions add to 1. An offset of (30, -40) gives d²=2500 and fractions
                // 0.36 and -0.64, so Fg is split 36/64 between x and y rather than along the exact
                // line to the source.
                body.addForce(new Vector2((deltaXX / distanceSquared) * Fg, (deltaYY / distanceSquared) * Fg));
            }
        }

        public void exertTimeSlowDown(Vector2 position, double slowdown, Body timeslowSource)
        {
            foreach (List<Body> bodies in new List<Body>[] { ships, bullets, particles, powerups })
            {
                for (int i = 0; i < bodies.Count; i++)
                {
                    Body body = bodies[i];

                    // Only ships, bullets, particles and powerup containers within 96 pixels are
                    // affected; hills and text particles are left out.
                    if (Vector2.DistanceSquared(position, body.Position) < (96 * 96))
                    {
                        float slowDownStrength = 1.0f - (float)(slowdown * Util.makeTimerBetween0and1(Vector2.DistanceSquared(position, body.Position), 96 * 96, 80 * 80));
                        // For other bodies the limit maps a strength of 0..1 onto 0.2..1. A
                        // strength of 0.5 gives 0.6.
                        float slowDownLimit = slowDownStrength * 0.8f + 0.2f;

                        if (body == timeslowSource)
                        {
                            // The source of the slowdown is affected less, with a limit in 0.6..1;
                            // a strength of 0.5 gives 0.8 for it.
                            slowDownLimit = slowDownStrength * 0.4f + 0.6f;
                        }

                        // This only ever lowers TimeMultiplier, so where several slowdowns overlap
                        // the strongest one wins. It never restores the multiplier itself.
                        if (body.TimeMultiplier > slowDownLimit)
                        {
                            body.TimeMultiplier = slowDownLimit;
                        }
                    }
                }
            }
        }

        public void makeHolesInTerrainForObjects()
        {
            for (int i = 0; i < gravitySources.Count; i++)
            {
                // Each gravity source, ship and powerup container clears terrain with a size of 64
                // around its position.
                terrain.makeHole(gravitySources[i].Position, 64);
            }
            for (int i = 0; i < ships.Count; i++)
            {
                terrain.makeHole(ships[i].Position, 64);
            }
            for (int i = 0; i < powerups.Count; i++)
            {
                terrain.makeHole(powerups[i].Position, 64);
            }
            for (int i = 0; i < hills.Count; i++)
            {
                // Hills clear a larger area, with a size of 96.
                terrain.makeHole(hills[i].Position, 96);
            }
        }
    }
}
