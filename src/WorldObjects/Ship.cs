/*
 * Models a player ship: each frame it turns controller input, human or AI, into thrust and shots,
 * and it also takes damage, picks up powerups and draws itself. The constructor ties the ship to
 * per-game and per-round player records by index, and gives it an AI controller when the record
 * has no controller index. update drives each frame: wobble decay, the AI step, movement, terrain
 * contact, powerup charge, and firing bullets, shotgun spreads or the laser. The laser's trace is
 * stored so draw can render it in the same frame. collide handles contact with bullets, other
 * ships and powerup containers, while hurt and destroy apply damage, death effects and the
 * explosion time that draw later animates. Health also sets the drawn scale, so each change to
 * health is followed by a radius recalculation.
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

using InsaneGame4.GameData;
using InsaneGame4.ContentManagement;
using InsaneGame4.Input;
using InsaneGame4.AI;


namespace InsaneGame4.WorldObjects
{
    /// <summary>
    /// A Body whose drawn scale follows its health, and whose round record notes who killed it and
    /// how.
    /// </summary>
    public class Ship : Body
    {
        /// <summary>
        /// One index shared by the game-wide and round-wide player data lists; the constructor
        /// reads both entries with it.
        /// </summary>
        private int playerDataIndex;

        /// <summary>
        /// Game-wide player record; supplies ShipIndex, used for kill credit and bullet ownership,
        /// and ControllerIndex, where -1 marks an AI ship.
        /// </summary>
        protected GamePlayerData gameData;
        /// <summary>
        /// Per-round record, reset in the constructor, where KilledBy and KilledMethod are written
        /// when this ship dies.
        /// </summary>
        protected RoundPlayerData roundData;

        /// <summary>
        /// Either a shared controller from Globals or this ship's own AIController; update casts it
        /// back to AIController whenever ControllerIndex is -1, so the two must stay in agreement.
        /// </summary>
        protected XboxController controller;
        /// <summary>
        /// Seconds of updates since construction; it keeps running after death, which lets draw
        /// time the explosion and spin the powerup icon.
        /// </summary>
        private double timer;
        /// <summary>
        /// Seconds until the next shot; firing is allowed at zero or below. It only counts down
        /// while positive, so it goes below zero by at most one frame's step before the next reload
        /// is added.
        /// </summary>
        private double reloadTimer;

        /// <summary>
        /// Hit points, 3 at the start; a float so vampire ramming can add another ship's whole
        /// health.
        /// </summary>
        private float health;

        /// <summary>
        /// Squash-and-stretch amount used by draw, decayed toward zero in update; a hit sets it to
        /// 0.75.
        /// </summary>
        private double wobbleMagnitude;

        /// <summary>
        /// 1 while an introduction plays, counting down, and -1 when idle. This class's own methods
        /// never leave it at exactly 0, but draw treats 0 as fully transparent.
        /// </summary>
        public double introductionTimer;

        private PowerupType currentPowerup;
        /// <summary>
        /// Meaning depends on the powerup: for Shotgun it is the extra-pellet charge (recharge caps
        /// it at 8), for TimeSlow the bubble charge from 0 to 1; other powerups leave it unused.
        /// </summary>
        private double currentPowerupVariable;
        /// <summary>
        /// Paces the powerup trail; built with 0.05 and 0.1 and asked each frame how many bursts to
        /// emit.
        /// </summary>
        private ParticleTimer powerupParticleTimer;

        /// <summary>
        /// Value of timer at the moment of death; draw plays the explosion for one second after it.
        /// </summary>
        public double explosionTimer;

        /// <summary>
        /// This frame's laser trace, cleared at the start of every update so the beam only shows on
        /// frames it fires.
        /// </summary>
        private TraceResult laserTraceToDraw;


        public int PlayerDataIndex
        {
            get
            {
                return playerDataIndex;
            }
        }
        /// <summary>
        /// Identity used for kill credit and bullet ownership, distinct from PlayerDataIndex.
        /// </summary>
        public int ShipIndex
        {
            get
            {
                return gameData.ShipIndex;
            }
        }
        public XboxController Controller
        {
            get
            {
                return controller;
            }
        }


        /// <summary>
        /// Scale grows with health: 3 health gives 1.0, 1 health gives 0.6 and 4 health gives 1.2.
        /// </summary>
        public override float Scale
        {
            get
            {
                return (health + 2) / 5.0f;
            }
        }
        public PowerupType CurrentPowerup
        {
            set
            {
                currentPowerup = value;
            }
            get
            {
                return currentPowerup;
            }
        }



        /// <summary>
        /// Order matters here: gameData must be read before the controller and appearance are
        /// chosen from it. reloadTimer starts at 0.01, so the ship cannot fire before its first
        /// update counts that down.
        /// </summary>
        public Ship(Vector2 initialPosition, Vector2 initialVelocity, int playerDataIndex, World inWorld)
            : base(initialPosition, initialVelocity, 0.0f, inWorld)
        {
            this.mass = 100;
            this.reloadTimer = 0.01;
            this.health = 3;
            this.wobbleMagnitude = 0;
            this.timer = 0;

            this.currentPowerup = PowerupType.None;

            this.laserTraceToDraw.state = TraceResult.TraceResultState.None;

            this.currentPowerupVariable = 0;

            this.playerDataIndex = playerDataIndex;

            this.gameData = Globals.get().CurrentGameInfo.PlayerData[playerDataIndex];
            this.roundData = Globals.get().CurrentRoundInfo.PlayerData[playerDataIndex];
            // Resets the round record when the ship is created, before any kill data is written to
            // it this round.
            roundData.reset();

            // -1 means no physical controller: the ship gets its own AIController, set to the
            // game's AI difficulty.
            if (gameData.ControllerIndex == -1)
            {
                this.controller = new AIController(inWorld, this);
                ((AIController)this.controller).setDifficulty(Globals.get().CurrentGameInfo.CurrentGameSettings.AIDifficulty);
            }
            else
            {
                this.controller = Globals.get().Controllers[gameData.ControllerIndex];
            }

            this.colour = Globals.get().ShipInfo.getShipColour(gameData.ShipIndex);
            this.TextureName = Globals.get().ShipInfo.getShipTextureName(gameData.ShipIndex);

            // -1 means not introducing, which also lets draw show the powerup icon.
            this.introductionTimer = -1;

            powerupParticleTimer = new ParticleTimer(0.05, 0.1);
        }


        /// <summary>
        /// Starts a one-second introduction; updateIntroductionTimer must be called each frame to
        /// run it down.
        /// </summary>
        public void introduce()
        {
            this.introductionTimer = 1;
        }
        /// <summary>
        /// Counts the introduction down and snaps it to -1 once it reaches zero or below, e.g. 0.01
        /// minus 0.016 becomes -1, not -0.006.
        /// </summary>
        public void updateIntroductionTimer(double seconds)
        {
            if (introductionTimer > 0)
            {
                introductionTimer -= seconds;
                if (introductionTimer <= 0)
                {
                    introductionTimer = -1;
                }
            }
        }

        /// <summary>
        /// Adds to the accumulated force rather than setting velocity; a unit direction adds
        /// 100000, or 140000 with TouchKill.
        /// </summary>
        public void move(Vector2 direction)
        {

            float moveConstant = 100000;
            if (currentPowerup == PowerupType.TouchKill)
            {
                // TouchKill gets 1.4 times the thrust so the rammer can catch other ships.
                moveConstant *= 1.4f;
            }
            this.force += direction * moveConstant;
        }

        /// <summary>
        /// Relative mode only ever raises the wobble, to speed over 500 (a speed of 250 gives 0.5).
        /// Absolute mode sets 0.75 outright, even over a larger running wobble.
        /// </summary>
        public void wobble(bool relativeToVelocity)
        {
            if (relativeToVelocity)
            {
                this.wobbleMagnitude = Math.Max(this.wobbleMagnitude, vel.Length() / 500);
            }
            else
            {
                this.wobbleMagnitude = 0.75;
            }
        }

        /// <summary>
        /// A wall bounce also wobbles the ship in proportion to its velocity as it stands after
        /// base.bounce.
        /// </summary>
        public override void bounce(float normalAngle)
        {
            base.bounce(normalAngle);
            wobble(true);
        }
       


        /// <summary>
        /// Health feeds Scale, so the radius is recalculated straight after to keep size and health
        /// in step.
        /// </summary>
        public void addHealth(float amount)
        {
            this.health += amount;
            this.calculatePixelRadius();
        }

        /// <summary>
        /// Drops health to 1 so the next hit kills; the ship also shrinks to scale 0.6.
        /// </summary>
        public void oneShotKills()
        {
            this.health = 1;
            this.calculatePixelRadius();
        }

        /// <summary>
        /// A hit costs one point. At 0 or below the ship is destroyed, which plays its own effects,
        /// so the hit rumble, sparks and sound only play for hits the ship survives.
        /// </summary>
        public void hurt()
        {
            health--;
            this.calculatePixelRadius();
            this.wobble(false);
            if (health <= 0)
            {
                this.destroy();
            }
            else
            {
                this.controller.hitRumble();
                world.createParticles(20, pos, vel, 500, colour, 0.5);
                SoundManager.playSound("hit", pos);
            }
        }

        /// <summary>
        /// Effects play first, then base.destroy runs, then isAlive is forced false and the death
        /// time is taken from timer for draw's explosion. The camera shakes last.
        /// </summary>
        public override void destroy()
        {
            this.world.createParticles(200, this.pos, this.vel, 500, this.colour, 3);
            SoundManager.playSound("explosion", pos);

            this.controller.explodeRumble();

            base.destroy();
            this.isAlive = false;
            this.explosionTimer = this.timer;


            Globals.get().InsaneParameters.shakeCamera();
        }

        /// <summary>
        /// Invisible only under the InvisiblePlayers mutator, after the round timer passes 3.5, and
        /// while the ship is ready to fire. A shot with a nonzero reload puts reloadTimer above
        /// zero and reveals the ship until the reload runs out.
        /// </summary>
        public bool isInvisible()
        {
            if (Globals.get().CurrentRoundInfo.CurrentMutators.isActive(MutatorType.InvisiblePlayers) &&
                               this.reloadTimer <= 0 && Globals.get().CurrentRoundInfo.RoundTimer > 3.5)
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Handles contact by the other body's type: bullets do damage, ships either ram-kill or
        /// bounce, and powerup containers are collected.
        /// </summary>
        public override void collide(Body otherObject)
        {
            if (otherObject is Bullet)
            {
                Bullet otherBullet = (Bullet)otherObject; 

                bool canDie = true;

                if(canDie)
                {
                    this.hurt();
                    
                    // Kill credit is written only if this hit was lethal and no round winner has
                    // been set yet.
                    if (!isAlive && Globals.get().CurrentRoundInfo.RoundWinner == -1)
                    {
                        this.roundData.KilledBy = otherBullet.ParentPlayer;
                        this.roundData.KilledMethod = KillMethod.Shot;
                    }

                    // Vampire mode heals the shooter by 1 on every hit, lethal or not. The loop
                    // takes the first living ship other than this one whose ShipIndex equals the
                    // bullet's owner.
                    if (Globals.get().CurrentRoundInfo.CurrentMutators.isActive(MutatorType.VampireMode))
                    {
                        for (int i = 0; i < this.world.Ships.Count; i++)
                        {
                            Ship ship = (Ship)this.world.Ships[i];
                            if (ship.ShipIndex != this.gameData.ShipIndex)
                            {
                                if (ship.ShipIndex == otherBullet.ParentPlayer)
                                {
                                    if(ship.isAlive)
                                    {
                                        ship.addHealth(1);
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    
                }

                // The bullet is used up whether or not it did damage.
                otherBullet.IsAlive = false;
            }
            else if (otherObject is Ship)
            {
                Ship otherPlayerShip = (Ship)otherObject;

                // TouchKill decides ramming. If both ships carry it, both are destroyed and each
                // is credited to the other. If only one does, it destroys the other outright,
                // whatever that ship's health.
                if (this.currentPowerup == PowerupType.TouchKill)
                {
                    if (otherPlayerShip.CurrentPowerup == PowerupType.TouchKill)
                    {
                        this.destroy();
                        this.roundData.KilledBy = otherPlayerShip.gameData.ShipIndex;
                        this.roundData.KilledMethod = KillMethod.Rammed;

                        otherPlayerShip.destroy();
                        otherPlayerShip.roundData.KilledBy = this.gameData.ShipIndex;
                        otherPlayerShip.roundData.KilledMethod = KillMethod.Rammed;
                    }
                    else
                    {
                        if (Globals.get().CurrentRoundInfo.CurrentMutators.isActive(MutatorType.VampireMode))
                        {
                            // Vampire ramming takes the victim's whole remaining health, e.g. a
                            // victim on 2 health adds 2.
                            this.addHealth(otherPlayerShip.health);
                        }

                        otherPlayerShip.destroy();
                        otherPlayerShip.roundData.KilledBy = this.gameData.ShipIndex;
                        otherPlayerShip.roundData.KilledMethod = KillMethod.Rammed;
                    }
                }
                else if (otherPlayerShip.CurrentPowerup == PowerupType.TouchKill)
                {
                    // Mirror case: the other ship rams this one and, under vampire mode, gains
                    // this ship's health.
                    if (Globals.get().CurrentRoundInfo.CurrentMutators.isActive(MutatorType.VampireMode))
                    {
                        otherPlayerShip.addHealth(this.health);
                    }

                    this.destroy();
                    this.roundData.KilledBy = otherPlayerShip.gameData.ShipIndex;
                    this.roundData.KilledMethod = KillMethod.Rammed;
                }
                else
                {
                    //do a bounce, like billiards
                    float restitution = 0.8f;

                    //calculate the angle at whihc they are colliding
                    Vector2 toOther = otherObject.Position - this.pos;
                    float dist = toOther.Length();
                    // If both ships share a position, toOther has zero length and the normalized
                    // vector is not a number, which then spreads into both velocities.
                    Vector2 impactNormal = Vector2.Normalize(toOther);


                    float collisionAngle = (float)Math.Atan2(impactNormal.Y, impactNormal.X);
                    // Only velocity along the line between the centres is exchanged. The parts
                    // across it (the perp parts) are kept unchanged.
                    float velocityAlongCollisionAngle = Vector2.Dot(this.vel, impactNormal);
                    float targetVelocityAlongCollisionAngle = Vector2.Dot(otherObject.Velocity, impactNormal);

                    Vector2 perpVelPart = this.vel - impactNormal * velocityAlongCollisionAngle;
                    Vector2 perpVelTargetPart = otherObject.Velocity - impactNormal * targetVelocityAlongCollisionAngle;

                    float thismass = this.mass;
                    float targetmass = otherObject.Mass;

                    // One-dimensional collision with restitution 0.8 that conserves momentum. Take
                    // equal masses of 100, this ship at 100 along the normal and the other at 0:
                    // this ship ends at 100*(100-80)/200 = 10 and the other at 1.8*100*100/200 =
                    // 90. Momentum stays 10000, and they separate at 0.8 of the closing speed.
                    float thisfinalvelocity = ((restitution + 1) * targetmass * targetVelocityAlongCollisionAngle + velocityAlongCollisionAngle * (thismass - restitution * targetmass)) / (thismass + targetmass);
                    float targetfinalvelocity = ((restitution + 1) * thismass * velocityAlongCollisionAngle + targetVelocityAlongCollisionAngle * (targetmass - restitution * thismass)) / (thismass + targetmass);

                    impactNormal.Normalize();
                    this.vel = impactNormal * thisfinalvelocity + perpVelPart;
                    otherObject.Velocity = impactNormal * targetfinalvelocity + perpVelTargetPart;


                    // Overlapping ships are each pushed apart by half the overlap along the
                    // normal, so they no longer overlap. For example, radii 20 and 20 at distance
                    // 30 move 5 each.
                    if (dist < (this.PixelRadius + otherObject.PixelRadius))
                    {
                        float correctionDist = (this.PixelRadius + otherObject.PixelRadius - dist) / 2;
                        this.pos -= impactNormal * correctionDist;
                        otherObject.Position += impactNormal * correctionDist;
                    }

                    // Both ships wobble in proportion to their new speeds.
                    this.wobble(true);
                    otherPlayerShip.wobble(true);
                }
            }
            else if (otherObject is PowerupContainer)
            {
                PowerupContainer powerup = (PowerupContainer)otherObject;

                // A second Shotgun adds one to the charge, with no cap at 8 here. A second
                // TimeSlow keeps its charge, and any other pickup resets the charge to 0. The new
                // type always replaces the old one.
                if (this.currentPowerup == PowerupType.Shotgun && powerup.Type == PowerupType.Shotgun)
                {
                    currentPowerupVariable++;
                }
                else if (this.currentPowerup == PowerupType.TimeSlow && powerup.Type == PowerupType.TimeSlow)
                {
                    //keep the current time slow charge
                }
                else
                {
                    currentPowerupVariable = 0;
                }


                this.currentPowerup = powerup.Type;
                
                powerup.IsAlive = false;

                SoundManager.playSound("powerup", powerup.Position);
                float textLife = 2;


                this.world.createParticles(50, powerup.Position, Vector2.Zero, 1000, powerup.Colour, 0.25);
                // The powerup's name floats upward at 100 pixels per second for textLife seconds.
                this.world.createTextParticle(powerup.Position, new Vector2(0, -100), powerup.Colour, textLife, powerup.Name);
            }
        }



        /// <summary>
        /// The timer and wobble decay run even for dead ships. Movement, terrain contact, shooting
        /// and base.update only run while alive, so a dead ship stops moving.
        /// </summary>
        public override void update(double seconds)
        {

            this.laserTraceToDraw.state = TraceResult.TraceResultState.None;

            this.timer += seconds;
            if (this.wobbleMagnitude > 0)
            {

                double wobbleDecay = 1;
                if (this.CurrentPowerup == PowerupType.TimeSlow)
                {   //decay more slowly while in time slow!
                    wobbleDecay = 1.0 - this.currentPowerupVariable * 0.5;
                }

                // Decay is limited by both timeMultiplier and wobbleDecay. With a full TimeSlow
                // charge wobbleDecay is 0.5, so a 0.75 wobble lasts 1.5 seconds rather than 0.75,
                // unless timeMultiplier is smaller.
                wobbleMagnitude -= seconds * Math.Min(timeMultiplier, wobbleDecay);
                if (this.wobbleMagnitude < 0)
                {
                    this.wobbleMagnitude = 0;
                }
            }


            if (this.isAlive)
            {

                // The AI behaviour runs first in the frame, before the controller's sticks are
                // read for movement and firing.
                if (this.gameData.ControllerIndex == -1)
                {
                    AIController ai = (AIController)this.controller;
                    ai.AIBehaviour(seconds);
                }

                // The stick's Y is negated to turn its up-positive axis into screen coordinates,
                // where Y grows downward.
                this.move(this.controller.LeftStick * new Vector2(1, -1));


                //this-collisions on the scale of the player ship
                if (this.world.Terrain.BackgroundCollision(seconds, this, Scale, this.currentPowerup == PowerupType.Drill))
                {
                    // Scraping the terrain wobbles the ship; the Drill flag is passed to the
                    // terrain check.
                    this.wobble(true);
                }


                //trail from powerup
                if (this.currentPowerup != PowerupType.None)
                {
                    // The particle timer turns elapsed time into a whole number of bursts. Each
                    // burst is 2 particles trailing backwards at half the ship's velocity.
                    int numParticles = powerupParticleTimer.numParticlesToEmit(seconds);
                    for (int i = 0; i < numParticles; i++)
                    {
                        this.world.createParticles(2, this.pos, this.vel * -0.5f, 50, PowerupContainer.getColour(this.currentPowerup), 0.2);
                    }
                }


                //shooting
                if (reloadTimer > 0)
                {
                    this.reloadTimer -= seconds;
                }

                // Shotgun charge builds at 0.75 per second while loaded, capped at 8. From empty,
                // one extra pellet takes about 1.33 s and the full 8 take about 10.7 s.
                if (currentPowerup == PowerupType.Shotgun && reloadTimer <= 0 && this.currentPowerupVariable < 8)
                {
                    this.currentPowerupVariable += seconds * 0.75;
                    if (this.currentPowerupVariable > 8) { this.currentPowerupVariable = 8; }
                }
                // TimeSlow charge fills at 1 per second while loaded, capped at 1.
                if (currentPowerup == PowerupType.TimeSlow && reloadTimer <= 0 && this.currentPowerupVariable < 1)
                {
                    this.currentPowerupVariable += seconds;
                    if (this.currentPowerupVariable > 1) { this.currentPowerupVariable = 1; }
                }
                
                
                
                
                
                
                // Base reload added after a shot; the powerup branches below scale or replace it.
                double actualReload = Globals.get().CurrentRoundInfo.ReloadRate;

                // The stick must be pushed past half its range to fire. TouchKill, the
                // ramming powerup, can never shoot.
                if (controller.RightStick.Length() > 0.5 && currentPowerup != PowerupType.TouchKill && reloadTimer <= 0)
                {
                    //shoot!

                    Vector2 bulletDir = Vector2.Normalize(controller.RightStick * new Vector2(1,-1));

                    // Plain bullets, the shotgun and DoubleFireRate share this path; Laser
                    // replaces it entirely.
                    if (currentPowerup != PowerupType.Laser)
                    {

                        float initialBulletVelocity = 200;
                        
                        Color bulletcol = Color.White;
                        if (Globals.get().CurrentRoundInfo.CurrentMutators.isActive(MutatorType.HighVelocityGuns))
                        {
                            initialBulletVelocity *= 2.0f;
                        }

                        if (Globals.get().CurrentRoundInfo.CurrentMutators.isActive(MutatorType.VampireMode))
                        {
                            bulletcol = this.colour;
                        }


                        // The bullet spawns 7 pixels outside the hull along the aim. It carries
                        // the ship's velocity plus 200, or 400 with HighVelocityGuns.
                        Bullet newBullet = new Bullet(this.Position + bulletDir * (this.pixelRadius + 7),
                                             this.Velocity + bulletDir * initialBulletVelocity, 0, 
                                             this.gameData.ShipIndex, bulletcol, world);

                        this.world.addBullet(newBullet);
                       
                        this.controller.shootRumble();

                        // The shotgun fires the normal bullet plus 1 + floor(charge) more, e.g.
                        // charge 2.6 gives 3 extra, 4 in all. Each extra gets random angle and
                        // speed offsets scaled by 33.75 degrees and 50.
                        if (this.currentPowerup == PowerupType.Shotgun)
                        {
                            //shotgun: fire extra bullets
                            int numberOfBullets = 1;
                            numberOfBullets += (int)Math.Floor(currentPowerupVariable);

                            double angle = Math.Atan2(bulletDir.Y, bulletDir.X);
                            double angleDeviation = 33.75 * (Math.PI/180);
                            double velDeviation = 50;

                            for (int i = 0; i < numberOfBullets; i++)
                            {
                                double newBulletAngle = angle + (Util.getRandomDouble(2) - 1.0) * angleDeviation;
                                double newBulletVelocity = initialBulletVelocity + (Util.getRandomDouble(2)-1.0) * velDeviation;
                                Bullet newBulletN = new Bullet(this.Position + bulletDir * (this.pixelRadius + 7),
                                             this.Velocity + new Vector2((float)(Math.Cos(newBulletAngle) * newBulletVelocity), (float)(Math.Sin(newBulletAngle) * newBulletVelocity)), 0,
                                             this.gameData.ShipIndex, bulletcol, world);

                                world.addBullet(newBulletN);
                            }

                            // Firing spends the whole charge. reloadTimer is zeroed first so
                            // leftover negative time doesn't shorten the 1.5x reload.
                            this.currentPowerupVariable = 0;
                            this.reloadTimer = 0;
                            actualReload *= 1.5;

                            SoundManager.playSound("shotgun", Position);
                        }
                        else if (newBullet.CreatesSound)
                        {
                            SoundManager.playSound("shoot", Position);
                        }

                        // Halves the reload. It never combines with the shotgun's 1.5x, since only
                        // one powerup is held at a time.
                        if (currentPowerup == PowerupType.DoubleFireRate)
                        {
                            actualReload *= 0.5;
                        }
                    }
                    else
                    {
                        //the laser
                        actualReload = 0;

                        // Laser: with zero reload the beam fires every frame while the stick is
                        // held. It traces 600 pixels from 2 pixels outside the hull.
                        Vector2 middleOfLaser = this.Position + bulletDir * (this.pixelRadius + 2);

                        int startX = (int)middleOfLaser.X;
                        int startY = (int)middleOfLaser.Y;

                        // The end point is 600 pixels along the aim, cut to whole pixels like the
                        // start.
                        int endX = startX + (int)(bulletDir.X * 600.0f);
                        int endY = startY + (int)(bulletDir.Y * 600.0f);

                        //draw the trace
                        TraceResult tr = world.trace(startX, startY, endX, endY, this);
                        Vector2 hitpos = new Vector2(tr.collideX, tr.collideY);

                        //terrain -- dig a hole! 
                        if (tr.state == TraceResult.TraceResultState.HitTerrain)
                        {
                            // A terrain hit under 16 pixels from the emitter digs one 24-pixel
                            // hole and costs a normal reload. Farther hits carve a 2-pixel hole
                            // each frame at no reload cost.
                            float distToLaserEmitter = Vector2.Distance(middleOfLaser, hitpos);

                            if (distToLaserEmitter < 16)
                            {  //close to laser emitter, the laser was probably turned on too early so it's too short - make dig relative to player 
                                world.Terrain.makeHole(hitpos, 24);

                                world.createParticles(8, pos, Vector2.Zero, 200, Color.Gray, 0.5); //particle effect @ emitter

                                actualReload = Globals.get().CurrentRoundInfo.ReloadRate;   

                                SoundManager.playSound("dig", hitpos);
                            }
                            else
                            {
                                //make smaller holes so it slices the landscape, animate over multiple frames
                                world.Terrain.makeHole(hitpos, 2);

                                world.createParticles(1, hitpos, Vector2.Zero, 100, this.colour, 1); //particle effect @ end
                            }
                        }
                        else if(tr.state == TraceResult.TraceResultState.HitPlayer || tr.state == TraceResult.TraceResultState.HitBody)
                        { //missile at targe
                            Color col = Color.White;
                            if (tr.hitBody is Ship)
                            {
                                Ship hitship = (Ship)tr.hitBody;
                                col = hitship.Colour;
                            }

                            // Hitting a ship or other body launches a homing missile at it
                            // instead, at the ship's velocity plus 100, and doubles the reload.
                            float initialMissileVelocity = 100;

                            Missile newMissile = new Missile(this.Position + bulletDir * (this.pixelRadius + 7),
                                                 this.Velocity + bulletDir * initialMissileVelocity, 0,
                                                 this.gameData.ShipIndex, tr.hitBody, world);

                            if (Globals.get().CurrentRoundInfo.CurrentMutators.isActive(MutatorType.HighVelocityGuns))
                            {
                                newMissile.Thrust *= 2;
                            }
                            //set the targeting body
                            
                            world.setMissileTarget(tr.hitBody);

                            this.world.addBullet(newMissile);

                            this.controller.shootRumble();

                            actualReload = Globals.get().CurrentRoundInfo.ReloadRate * 2;
                        }

                        // Kept for draw, which skips the beam only when the trace state is None.
                        this.laserTraceToDraw = tr;
                    }

                    // Reload is added onto the current timer, which may be slightly negative. With
                    // the laser's zero reload the timer stays at or below zero, so the laser keeps
                    // firing and the ship stays eligible for invisibility.
                    this.reloadTimer += actualReload;
                    // Any shot while holding TimeSlow drains its charge, so the bubble only builds
                    // while the ship isn't shooting.
                    if (currentPowerup == PowerupType.TimeSlow)
                    {
                        this.currentPowerupVariable = 0;
                    }
                }
                else if (this.CurrentPowerup == PowerupType.TimeSlow)
                {
                    // The slowdown field is exerted only on frames without a shot, with strength
                    // equal to the 0 to 1 charge.
                    this.world.exertTimeSlowDown(this.Position, this.currentPowerupVariable, this);
                }

                base.update(seconds);
            }
            else
            {
                // Dead AI ships still get their own behaviour call each frame.
                if(this.gameData.ControllerIndex == -1)
                {
                    AIController ai = (AIController)this.controller;
                    ai.AIInsaneBehaviour(seconds);
                }
            }
        }





        public override void draw(SpriteBatch spriteBatch)
        {
            if (isAlive)
            {
                
                int reloadPixels = 1;
                double reloadPixelsLimit = Globals.get().CurrentRoundInfo.ReloadRate * -1;
                while (reloadTimer < reloadPixelsLimit)
                {
                    reloadPixelsLimit -= reloadPixels * Globals.get().CurrentRoundInfo.ReloadRate;
                    reloadPixels++;
                }
                

                // Hidden ships skip the hull, the powerup icon and the controller warning.
                if (!isInvisible())
                {
                    Color col = this.colour;
                    // Shares the 3.5-second threshold with isInvisible, so the two must change
                    // together.
                    if (Globals.get().CurrentRoundInfo.CurrentMutators.isActive(MutatorType.InvisiblePlayers) &&
                        Globals.get().CurrentRoundInfo.RoundTimer < 3.5)
                    {
                        //become visible as the round progresses
                        col = this.colour * (float)Util.makeTimerBetween0and1(3.5 - Globals.get().CurrentRoundInfo.RoundTimer, 0, 1);
                    }
                    // During the first half-second of the introduction, a white ghost copy is
                    // drawn larger and fading behind the hull.
                    if (this.introductionTimer > 0)
                    {
                        if (this.introductionTimer > 0.5)
                        {
                            spriteBatch.Draw(this.texture, this.pos, null, Color.White * 0.6f * (float)Math.Min(1 - Util.makeTimerBetween0and1(1 - this.introductionTimer, 0, 0.5), Util.makeTimerBetween0and1(1 - this.introductionTimer, 0, 0.1)),
                                this.ang, this.textureCentrepoint, this.Scale * (float)(Util.makeTimerBetween0and1(1 - this.introductionTimer, 0, 0.5) * 3 + 1), SpriteEffects.None, 0f);
                        }

                        // The hull pulses 2.5 times over the introduction. At introductionTimer 1
                        // the factor is (sin(1.5π)+1)/2 = 0, and at 0.8 it is (sin(2.5π)+1)/2 = 1.
                        col = this.colour * (float)((Math.Sin((1 - this.introductionTimer) * Math.PI * 5.0 + Math.PI * 1.5) + 1) * 0.5);
                    }
                    else if (this.introductionTimer == 0)
                    {
                        col = Color.Black * 0.0f;
                    }

                    // At wobble 0 both axes are 1. At 0.75 the X factor is 1 + sin(6π)*0.1875 = 1
                    // and Y is 1 + cos(6π)*0.1875 ≈ 1.19. The stretch shifts between the axes as
                    // the wobble decays.
                    Vector2 wobbleScale = new Vector2((float)(1 + Math.Sin(wobbleMagnitude * 2 * Math.PI * 4) * wobbleMagnitude * 0.25),
                                                                       (float)(1 + Math.Cos(wobbleMagnitude * 2 * Math.PI * 4) * wobbleMagnitude * 0.25)) * this.Scale;
                    spriteBatch.Draw(this.texture, this.pos, null, col, this.ang,
                                        this.textureCentrepoint, wobbleScale, SpriteEffects.None, 0f);

                    //the powerup icon
                    if (this.currentPowerup != PowerupType.None && this.introductionTimer == -1)
                    {
                        // The powerup marker is hidden during introductions. It turns once per
                        // second of timer and is drawn at half the ship's scale in the powerup's
                        // colour.
                        Texture2D t = MediaStore.getTexture2D("hill2");
                        spriteBatch.Draw(t, this.Position, null, PowerupContainer.getColour(this.currentPowerup),
                                            (float)this.timer * (float)Math.PI * 2, Util.textureCentre(t), this.Scale * 0.5f, SpriteEffects.None, 0);
                    }
                    //the controller unplugged icon
                    if (!this.controller.IsConnected)
                    {

                        // A flashing red controller icon sits below the ship while its controller
                        // is disconnected, rocking up to 20 degrees either way.
                        Texture2D t = MediaStore.getTexture2D("xbox_controller");
                        spriteBatch.Draw(t, this.Position + new Vector2(0, this.pixelRadius), null, Color.Red * (float)((Util.makeTimerBetween0and1(Math.Sin(Globals.get().TotalGameTimer * Math.PI * 2), -1, 0)) * 0.7),
                                (float)Math.Sin(Globals.get().TotalGameTimer * Math.PI * 2 * 1.4) * MathHelper.ToRadians(20), Util.textureCentre(t), 1f, SpriteEffects.None, 0f);
                    }
                }

                //draw the laser beam - even when invisible

                if (this.laserTraceToDraw.state != TraceResult.TraceResultState.None)
                {

                    // Beam length and angle come from the stored trace's start and collision
                    // points.
                    Vector2 emitterLocation = new Vector2(this.laserTraceToDraw.startX, this.laserTraceToDraw.startY);
                    int rayDX = this.laserTraceToDraw.collideX - this.laserTraceToDraw.startX;
                    int rayDY = this.laserTraceToDraw.collideY - this.laserTraceToDraw.startY;
                    float rayRot = (float)Math.Atan2(rayDY, rayDX);
                    float rayDist = (float)Math.Sqrt(rayDX * rayDX + rayDY * rayDY);
                    Texture2D rayBeam = MediaStore.getTexture2D("laser");

                    // Scrolls the source window at 128 pixels per second of round time, wrapping
                    // at half the texture width, so the beam appears to flow.
                    int widthDeduct = (int)((Globals.get().CurrentRoundInfo.RoundTimer * 16 * 8) % (rayBeam.Width / 2));

                    // Source width is the beam's share of 600 pixels times half the texture. The X
                    // scale of rayDist over that width then stretches the beam to exactly rayDist.
                    Rectangle srect = new Rectangle(rayBeam.Width / 2 - widthDeduct, 0,
                                                    (int)(rayDist / 600 * (rayBeam.Width * 0.5f)), 5);

                    // Coloured outer beam whose thickness pulses by 0.2 four times a second.
                    spriteBatch.Draw(rayBeam, emitterLocation, srect, this.colour, rayRot, new Vector2(0, rayBeam.Height * 0.5f),
                                    new Vector2(rayDist / (srect.Width + 0.0f), 1 + (float)(Math.Sin(Globals.get().CurrentRoundInfo.RoundTimer * Math.PI * 2 * 4) * 0.2)), SpriteEffects.None, 0f);

                    // Half-transparent white core at about half the thickness, pulsing in step
                    // with the outer beam.
                    spriteBatch.Draw(rayBeam, emitterLocation, srect, new Color(255, 255, 255, 128), rayRot, new Vector2(0, rayBeam.Height * 0.5f),
                                    new Vector2(rayDist / (srect.Width + 0.0f), 0.5f + (float)(Math.Sin(Globals.get().CurrentRoundInfo.RoundTimer * Math.PI * 2 * 4) * 0.2)), SpriteEffects.None, 0f);

                    Texture2D laserGlow = MediaStore.getTexture2D("laserglow");
                    // Glow scale mixes 4, 3 and 1 cycle-per-second waves around 1, so it stays
                    // between 0.6 and 1.4.
                    float scaleChanger = 1.0f + (float)(Math.Sin(Globals.get().CurrentRoundInfo.RoundTimer * Math.PI * 2 * 4) * 0.2)
                                              + (float)(Math.Cos(Globals.get().CurrentRoundInfo.RoundTimer * Math.PI * 2 * 3) * 0.1) 
                                              + (float)(Math.Sin(Globals.get().CurrentRoundInfo.RoundTimer * Math.PI * 2 * 1) * 0.1);
                    // Coloured glow at the emitter, then a white one at half its size.
                    spriteBatch.Draw(laserGlow, emitterLocation, null, this.colour, 0,
                                     Util.textureCentre(laserGlow), scaleChanger, SpriteEffects.None, 0f);

                    spriteBatch.Draw(laserGlow, emitterLocation, null, Color.White, 0,
                                     Util.textureCentre(laserGlow), scaleChanger * 0.50f, SpriteEffects.None, 0f);
                }
            }
            else
            {
                //explosion
                if (timer - explosionTimer < 1.0)
                {
                    // Explosion: for one second after death the sprite grows from scale 0 to 2 in
                    // the ship's colour.
                    double progress = Util.makeTimerBetween0and1(timer - explosionTimer, 0, 1);

                    float alpha = (float)Util.makeTimerBetween0and1(progress, 1,0.5) * 0.4f;

                    Texture2D t = MediaStore.getTexture2D("playerexplode");
                    Vector2 origin = Util.textureCentre(t);
                    float scale = (float)(progress * 2.0);
                   

                    spriteBatch.Draw(t, pos, null,
                            this.colour * alpha, 0, origin, 
                            scale, SpriteEffects.None, 0);
                }
            }
        }



        //as drawn on the pregame minimap
        public override void drawSimulation(SpriteBatch spriteBatch)
        {
            // Same layout as draw, but the colour is forced to white and alpha is multiplied by
            // 0.01. A ship at exactly introductionTimer 0 is skipped here rather than drawn
            // transparent.
            if (isAlive)
            {
                if (!isInvisible() && this.introductionTimer != 0)
                {
                    Color col = Color.White;
                    if (Globals.get().CurrentRoundInfo.CurrentMutators.isActive(MutatorType.InvisiblePlayers) &&
                        Globals.get().CurrentRoundInfo.RoundTimer < 3.5)
                    {
                        //become visible as the round progresses
                        col = Color.White * (float)Util.makeTimerBetween0and1(3.5 - Globals.get().CurrentRoundInfo.RoundTimer, 0, 1);
                    }

                    Vector2 wobbleScale = new Vector2((float)(1 + Math.Sin(wobbleMagnitude * 2 * Math.PI * 4) * wobbleMagnitude * 0.25),
                                                                       (float)(1 + Math.Cos(wobbleMagnitude * 2 * Math.PI * 4) * wobbleMagnitude * 0.25)) * this.Scale;
                    spriteBatch.Draw(this.texture, this.pos, null, col * 0.01f, this.ang,
                                        this.textureCentrepoint, wobbleScale, SpriteEffects.None, 0f);

                    // The simulation bubble's grey opacity follows the TimeSlow charge, from 0 to
                    // 1.
                    if (currentPowerup == PowerupType.TimeSlow)
                    {
                        Texture2D t = MediaStore.getTexture2D("timebubblesimulation");
                        spriteBatch.Draw(t, pos, null, Color.Gray * (float)currentPowerupVariable, 0, Util.textureCentre(t),
                                         1, SpriteEffects.None, 0);
                    }
                }
            }
            else
            {
                //explosion
                if (timer - explosionTimer < 1.0)
                {
                    double progress = Util.makeTimerBetween0and1(timer - explosionTimer, 0, 1);

                    // Explosion alpha is scaled by 0.01 here instead of draw's 0.4.
                    float alpha = (float)Util.makeTimerBetween0and1(progress, 1, 0.5) * 0.01f;

                    Texture2D t = MediaStore.getTexture2D("playerexplode");
                    Vector2 origin = Util.textureCentre(t);
                    float scale = (float)(progress * 2.0);


                    spriteBatch.Draw(t, pos, null,
                            Color.White * alpha, 0, origin,
                            scale, SpriteEffects.None, 0);
                }
            }
        }
        
        /// <summary>
        /// Draws the TimeSlow bubble for living ships, red at half the charge, so a full charge
        /// gives 0.5 opacity.
        /// </summary>
        public void drawTimeBubble(SpriteBatch spriteBatch)
        {
            if (!isAlive) { return; }
            if (currentPowerup == PowerupType.TimeSlow)
            {
                Texture2D t = MediaStore.getTexture2D("timebubble");
                spriteBatch.Draw(t, pos, null, Color.Red * (float)currentPowerupVariable * 0.5f, 0, Util.textureCentre(t),
                                 1, SpriteEffects.None, 0);
            }
        }


        /// <summary>
        /// Restores the starting health of 3 and the size that goes with it.
        /// </summary>
        public void setFullHealth()
        {
            this.health = 3;
            this.calculatePixelRadius();
        }
        
    }
}
