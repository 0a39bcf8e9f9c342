using System;
using System.Collections.Generic;
using System.Linq;
using InsaneGame4.Input;
using InsaneGame4.WorldObjects;
using Microsoft.Xna.Framework;
using InsaneGame4.GameData;

namespace InsaneGame4.AI
{
    public class AIController : XboxController
    {
        World inWorld;             //The world the ship is going to live in.
        Ship thisShip;              //A pointer to the ship this AIController is attached to.
        double timer;       //This allows for randomized actions where needed, if the ship is on cease fire, it will stop firing for a bit.

        //timer variables
        private bool circleClockwise = true;                            //once the AI has chosen a direction, they will stick to it.
        private bool circleDirectionChosen;                             //Decides whether or not the  game decides to move clockwise or counterclockwise.
        private double ceaseFireTimer;                                  //Decides how long before the AI gets bored of sitting still.                                
        private double stuckTimer;                                      //Time until a ship decides it is stuck and needs to fix itself.
        int distanceSquaredToCircle = 50000;                            //The distance away from the ship that the AI will circle around.
        Ship currentTarget;                                             //the current target the AI will attack.
        private bool ceaseFire = true;                                  //Decides whether or not to shoot at the target.
        private PowerupContainer currentPowerupTarget;                  //Current powerup the ship is trying to collect.
        Queue<Vector2> recentVelocities;                                //keeps track of where the ship has been recently.
        Queue<Vector2> recentMovements;                                 //Keeps track of distance traveled recently.
        Vector2 oldPosition;                                            //Where the ship used to be for recentMovements.
        private double invisibleTargetLastSeenTimer;                    //The time since the ship saw its target go invisible.
        private Vector2 invisibleTargetLastSeenPosition = Vector2.Zero; //Where the target was last seen.
        private Vector2 invisibleTargetLastSeenVelocity = Vector2.Zero; //Last seen velocity of the target when invisible.
        private Vector2 invisibleWaypoint = Vector2.Zero;               //The AI will always fly toward an invisible waypoint until it gets within a certain distance or times out.
        private Vector2 unstuckWaypoint = Vector2.Zero;                 //A waypoint the AI always flies toward until it is no longer stuck.
        private Vector2 laserAimOffset = Vector2.Zero;                  //How the laser aiming works is the AI has a virtual laser attached to its aim that it moves toward the target.
        private Vector2 laserAimTarget = Vector2.Zero;                  //The target that the laser beam is moving toward.
        private Vector2 insaneLeftStick = Vector2.Zero;                 //If the AI is acting insane, it will use these variables.
        private Vector2 insaneLeftStickTarget = Vector2.Zero;           //^
        private Vector2 insaneRightStick = Vector2.Zero;                //^^
        private Vector2 insaneRightStickTarget = Vector2.Zero;          //^^^
        private double insaneTimer;                                     //The amount of time before the next insane action.
        private double insaneStartedTimer;                              //Insane should fade in so that it's styles don't start out unexpectedly.
        private double distanceToCircleTimer;                           //The timer for choosing a new distance to circle around the target at.
        private double wallDodgeTimer;                                  //Makes the AI less hesitant to hit the walls by randomizing their intensity.
        private float wallDodgeForce = 50f;                             //The intensity of the hesitation to hit walls.
        private double ignorePowerupTimer;                              //The amount of time to ignore powerups and go straight for the target.
        private double targetStandingStillTimer;                        //Determines how long the target has been standing still in case the AI should cease firing.

        //Tweakable variables - not private so they can be tweaked
        public float speedMultiplier = 0.7f;                            //How quickly the ship moves around the screen.
        public int minDistanceSquaredToCircle = 20000;                  //The closest range that the AI will orbit around the target.
        public int maxDistanceSquaredToCircle = 50000;                  //The farthest range that the AI will orbit around the target.
        public double shootingMinTime = 2f;                             //The minimum amount of time the AI will shoot for at once.
        public double shootingMaxTime = 5f;                             //the maximum amount of time the AI will shoot for at once.
        public double notShootingMinTime = 3f;                          //The minimum amount of time the AI will hold fire.
        public double notShootingMaxTime = 6f;                          //The maximum amount of time the AI will hold fire.
        public float aimrandomness = 1f;                                //How randomized the AI's firing dirction is.
        public int bulletDodgeMaxRangeSquared = 10000;                  //The distance (squared) that AI must be from a bullet to start dodging it.
        public int bulletDodgeForce = 50;                               //The force (inverse squared) that the AI dodges bullets at.
        public int shipDodgeMaxRangeSquared = 2000;                     //The distance (squared) that the AI must be from another ship to start dodging it.
        public int shipDodgeForce = 40;                                 //The force (inverse squared) that the AI dodges ships at.
        public int blackHoleDodgeMaxRangeSquared = 20000;               //The distance (squared) that the AI must be from a black hole to start dodging it.
        public int blackHoleDodgeForce = 150;                           //The force (inverse squared) that the AI dodges black holes at.
        AIDifficulty difficulty;                                        //Determines the basic behaviors this AI will use.

        //The priority of powerup behavior is a Dictionary
        //The first item in the Dictionary is the powerup that this ship already has.
        //The second is the powerup that it is going for.
        //The int is the priority of chasing after that powerup.
        //If a pickup's priority is -1, that means that it is for the current powerup only, and the ship will not go for that powerup if it doesn't yet have anything.
        //The higher the int, the higher the priority.
        Dictionary<KeyValuePair<PowerupType, PowerupType>, int> preferredPowerups;  
        Dictionary<KeyValuePair<PowerupType, PowerupType>, int> competitivePowerups;

        /// <summary>
        /// Starts with every virtual button released and both sticks centred; difficulty defaults
        /// to Normal.
        /// </summary>
        public AIController(World inWorld, Ship thisShip)
        {
            this.inWorld = inWorld;
            this.thisShip = thisShip;
            IsAIControlled = true;
            isConnected = true;
            
            //Clear all controller variables 
            a = new Button(false);
            b = new Button(false);
            x = new Button(false);
            y = new Button(false);
            leftStick = Vector2.Zero;
            rightStick = Vector2.Zero;
            leftButton = new Button(false);
            rightButton = new Button(false);
            leftTrigger = 0;
            rightTrigger = 0;
            start = new Button(false);
            back = new Button(false);
            dpadUp = new Button(false);
            dpadDown = new Button(false);
            dpadLeft = new Button(false);
            dpadRight = new Button(false);
            timer = 0;
            recentMovements = new Queue<Vector2>();
            recentVelocities = new Queue<Vector2>();
            oldPosition = Vector2.Zero;

            //Initialize the major personality traits
            preferredPowerups = new Dictionary<KeyValuePair<PowerupType, PowerupType>, int>();
            preferredPowerups.Add(new KeyValuePair<PowerupType, PowerupType>(PowerupType.Invalid, PowerupType.BlackHole), 0);
            preferredPowerups.Add(new KeyValuePair<PowerupType, PowerupType>(PowerupType.Invalid, PowerupType.Invisibility), 0);
            preferredPowerups.Add(new KeyValuePair<PowerupType, PowerupType>(PowerupType.Invalid, PowerupType.Laser), 0);
            preferredPowerups.Add(new KeyValuePair<PowerupType, PowerupType>(PowerupType.Invalid, PowerupType.MachineGun), 0);
            preferredPowerups.Add(new KeyValuePair<PowerupType, PowerupType>(PowerupType.Invalid, PowerupType.Mines), 0);
            preferredPowerups.Add(new KeyValuePair<PowerupType, PowerupType>(PowerupType.Invalid, PowerupType.None), 0);
            preferredPowerups.Add(new KeyValuePair<PowerupType, PowerupType>(PowerupType.BlackHole, PowerupType.Laser), 0);
            preferredPowerups.Add(new KeyValuePair<PowerupType, PowerupType>(PowerupType.BlackHole, PowerupType.MachineGun), 0);
            preferredPowerups.Add(new KeyValuePair<PowerupType, PowerupType>(PowerupType.BlackHole, PowerupType.None), 0);
            preferredPowerups.Add(new KeyValuePair<PowerupType, PowerupType>(PowerupType.Invisibility, PowerupType.BlackHole), 0);
            preferredPowerups.Add(new KeyValuePair<PowerupType, PowerupType>(PowerupType.Invisibility, PowerupType.Laser), 0);
            preferredPowerups.Add(new KeyValuePair<PowerupType, PowerupType>(PowerupType.Invisibility, PowerupType.MachineGun), 0);
            preferredPowerups.Add(new KeyValuePair<PowerupType, PowerupType>(PowerupType.Invisibility, PowerupType.Mines), 0);
            preferredPowerups.Add(new KeyValuePair<PowerupType, PowerupType>(PowerupType.Invisibility, PowerupType.None), 0);
            preferredPowerups.Add(new KeyValuePair<PowerupType, PowerupType>(PowerupType.Laser, PowerupType.Mines), 0);
            preferredPowerups.Add(new KeyValuePair<PowerupType, PowerupType>(PowerupType.Laser, PowerupType.None), 0);
            preferredPowerups.Add(new KeyValuePair<PowerupType, PowerupType>(PowerupType.MachineGun, PowerupType.BlackHole), 0);
            preferredPowerups.Add(new KeyValuePair<PowerupType, PowerupType>(PowerupType.MachineGun, PowerupType.Invisibility), 0);
            preferredPowerups.Add(new KeyValuePair<PowerupType, PowerupType>(PowerupType.MachineGun, PowerupType.Laser), 0);
            preferredPowerups.Add(new KeyValuePair<PowerupType, PowerupType>(PowerupType.MachineGun, PowerupType.Mines), 0);
            preferredPowerups.Add(new KeyValuePair<PowerupType, PowerupType>(PowerupType.MachineGun, PowerupType.None), 0);
            preferredPowerups.Add(new KeyValuePair<PowerupType, PowerupType>(PowerupType.Mines, PowerupType.BlackHole), 0);
            preferredPowerups.Add(new KeyValuePair<PowerupType, PowerupType>(PowerupType.Mines, PowerupType.MachineGun), 0);
            preferredPowerups.Add(new KeyValuePair<PowerupType, PowerupType>(PowerupType.Mines, PowerupType.None), 0);
            preferredPowerups.Add(new KeyValuePair<PowerupType, PowerupType>(PowerupType.None, PowerupType.BlackHole), 0);
            preferredPowerups.Add(new KeyValuePair<PowerupType, PowerupType>(PowerupType.None, PowerupType.Laser), 0);
            preferredPowerups.Add(new KeyValuePair<PowerupType, PowerupType>(PowerupType.None, PowerupType.MachineGun), 0);
            preferredPowerups.Add(new KeyValuePair<PowerupType, PowerupType>(PowerupType.None, PowerupType.Mines), 0);

            //Competitive personality usually doesn't choose a target on its own, and instead only goes for the powerup if it is actitvely fighting another ship.s
            competitivePowerups = new Dictionary<KeyValuePair<PowerupType, PowerupType>, int>();
            // The competitive table is keyed by the target's powerup and not the ship's own, so an
            // entry matches only when the target holds the first type.
            competitivePowerups.Add(new KeyValuePair<PowerupType, PowerupType>(PowerupType.None, PowerupType.BlackHole), 0);
            
            setDifficulty(AIDifficulty.Normal);      //Set the default difficulty to normal
            ceaseFireTimer = Util.getRandomDouble(2);
        }

        //Sets the difficulty of each part of AI
        public void setDifficulty(AIDifficulty difficulty)
        {
            setShootingDifficulty(difficulty);
            setDodgingDifficulty(difficulty);
        }


        /// <summary>
        /// Sets the AI difficulty of shooting at the targets.
        /// Difficulty level is based on time value and aimrandomness.
        /// </summary>
        /// <param name="difficulty"></param>
        public void setShootingDifficulty(AIDifficulty difficulty)
        {
            switch (difficulty)
            {
                case AIDifficulty.Easy:
                    shootingMinTime = 2;
                    shootingMaxTime = 4;
                    notShootingMinTime = 4;
                    notShootingMaxTime = 8;
                    aimrandomness = 1.5f;
                    break;
                case AIDifficulty.Normal:
                    shootingMinTime = 3;
                    shootingMaxTime = 5;
                    notShootingMinTime = 3;
                    notShootingMaxTime = 6;
                    aimrandomness = 1;
                    break;
                case AIDifficulty.Hard:
                    shootingMinTime = 4;
                    shootingMaxTime = 6;
                    notShootingMinTime = 2;
                    notShootingMaxTime = 4;
                    aimrandomness = 0.5f;
                    break;
                case AIDifficulty.Insane:
                    shootingMinTime = 4;
                    shootingMaxTime = 8;
                    notShootingMinTime = 0;
                    notShootingMaxTime = 1;
                    aimrandomness = 0;
                    break;
            }
            ceaseFire = true;
            // Every difficulty change restarts the AI in a hold-fire phase.
            ceaseFireTimer = Util.getRandomDoubleBetween(notShootingMinTime, notShootingMaxTime);
        }

        public void setDodgingDifficulty(AIDifficulty difficulty)
        {
            // Only this method stores the difficulty field, so setShootingDifficulty alone leaves
            // difficulty-gated behaviour unchanged.
            this.difficulty = difficulty;
            switch (difficulty)
            {
                case AIDifficulty.Easy:
                    bulletDodgeMaxRangeSquared = 4000;
                    bulletDodgeForce = 10;
                    blackHoleDodgeMaxRangeSquared = 15000;
                    blackHoleDodgeForce = 60;
                    speedMultiplier = 0.6f;
                    break;
                case AIDifficulty.Normal:
                    bulletDodgeMaxRangeSquared = 8000;
                    bulletDodgeForce = 30;
                    blackHoleDodgeMaxRangeSquared = 16000;
                    blackHoleDodgeForce = 120;
                    speedMultiplier = 0.9f;
                    break;
                case AIDifficulty.Hard:
                    bulletDodgeMaxRangeSquared = 10000;
                    bulletDodgeForce = 500;
                    blackHoleDodgeMaxRangeSquared = 19000;
                    blackHoleDodgeForce = 150;
                    speedMultiplier = 1f;
                    break;
                case AIDifficulty.Insane:
                    bulletDodgeMaxRangeSquared = 12000;
                    bulletDodgeForce = 15000;
                    blackHoleDodgeMaxRangeSquared = 20000;
                    blackHoleDodgeForce = 150;
                    speedMultiplier = 1f;
                    break;
            }
            
        }

        /// <summary>
        /// Call this to get new joystick inputs from the AI
        /// </summary>
        /// <param name="seconds"></param>
        public void AIBehaviour(double seconds)
        {
            //Timer is used for AI behavior that requires it
            timer += seconds;

            //Check if the current target is still alive and visible
            if (currentTarget != null)
            {
                if (!currentTarget.IsAlive)
                {
                    currentTarget = null;
                    circleDirectionChosen = false;
                }
                // The target can be null by this point if it just died; canSeeShip treats null as
                // visible, so a dead target skips this block.
                if (!canSeeShip(currentTarget))
                {
                    // The ship keeps following the vanished target's dead-reckoned position for a
                    // random 0 to 3 seconds.
                    invisibleTargetLastSeenTimer = Util.getRandomDouble(3);
                    invisibleTargetLastSeenPosition = currentTarget.Position;
                    invisibleTargetLastSeenVelocity = currentTarget.Velocity;
                    currentTarget = null;
                    circleDirectionChosen = false;
                }
            }

            //If there is a target, seek it
            if (currentTarget != null)
            {
                //If there are enemies in the arena that are worth chasing that we can also see, target them
                //This compares how far away the target currently is to how far away the other ship is.
                //If the other ship is less than half as far away as the target, switch targets.
                for (int i = 0; i < inWorld.Ships.Count; i++)
                {
                    Ship currentShip = (Ship)inWorld.Ships[i];
                    // A rival replaces the target only if it is less than half as far away: the
                    // squared distances are compared with a factor of 4 (2 squared), which stops
                    // the AI flip-flopping between two ships at similar range.
                    if (currentShip != thisShip && currentShip != currentTarget && currentShip.IsAlive && canSeeShip(currentShip) && (currentTarget.Position - thisShip.Position).LengthSquared() > (currentShip.Position- thisShip.Position).LengthSquared()*4)
                    {
                        currentTarget = currentShip;
                    }
                }

                //Get the vector to the target
                Vector2 vectorToTarget = currentTarget.Position - thisShip.Position;

                //Get the distance to the target SQUARED
                float distanceSquaredToTarget = vectorToTarget.LengthSquared();

                /***Set the left stick***/
                //Count toward definining a distance for the AI to circle
                distanceToCircleTimer -= seconds;
                //If there is no distance chosen, choose a distance
                if (distanceToCircleTimer < 0)
                {
                    distanceToCircleTimer = Util.getRandomDouble(4);
                    // Picks the orbit radius squared uniformly between the min and max, so with
                    // the defaults of 20000 and 50000 the orbit radius is about 141 to 224 units.
                    distanceSquaredToCircle = Util.getRandomInt(maxDistanceSquaredToCircle - minDistanceSquaredToCircle) + minDistanceSquaredToCircle;
                    circleDirectionChosen = false;
                }

                //If there is no powerup to worry about and the target is far away, move toward it quickly.
                if (distanceSquaredToTarget > distanceSquaredToCircle || thisShip.CurrentPowerup == PowerupType.None)
                {
                    leftStick = vectorToTarget;
                    leftStick.Normalize();

                    //Make sure that clockwise and counterclockwise are still random when the AI has to circle around its targets.
                    circleDirectionChosen = false;
                }
                //If the AI is close to its target, start to circle it
                else
                {
                    //Choose a random direction to circle.
                    if (!circleDirectionChosen)
                    {
                        // Assumes getRandomByte(2) returns 0 or 1, giving a 50/50 choice of
                        // direction.
                        if (Util.getRandomByte(2) == 1)
                        {
                            circleClockwise = true;
                        }
                        else
                        {
                            circleClockwise = false;
                        }
                        circleDirectionChosen = true;
                    }

                    if (circleClockwise)
                    {
                        // Rotating the target vector by 90 degrees gives the tangent of a circle
                        // around the target, so following it orbits instead of closing in.
                        leftStick = new Vector2(vectorToTarget.Y, -vectorToTarget.X);   //This is a magic line of code. In vector math, taking the perpendicular to a vector makes you go around an object in a circle.
                    }
                    else
                    {
                        leftStick = new Vector2(-vectorToTarget.Y, vectorToTarget.X);  
                    }
                    leftStick.Normalize();//Make sure the vector is 1 unit long.
                }
                leftStick *= speedMultiplier;   //Move the left stick at the right speed

                //If the target is not moving, do ceasefire for a moment
                Vector2 targetVelocity = currentTarget.Velocity;
                // A target moving slower than about 71 units a second (squared speed 5000) for
                // more than 0.5 s forces a pause; this applies on every difficulty except Easy.
                if (targetVelocity.LengthSquared() < 5000 && difficulty != AIDifficulty.Easy)
                {
                    targetStandingStillTimer += seconds;
                    if (targetStandingStillTimer > 0.5)
                    {

                        // Zeroing the timer with ceaseFire true makes the cycle below switch to
                        // firing at once, and while the target keeps still this repeats every
                        // frame.
                        ceaseFireTimer = 0;
                        ceaseFire = true;
                    }
                }
                else
                {
                    targetStandingStillTimer = 0;
                }

                //Handle the cycle of shootign and pausing to calculate a final ceaseFire
                //For normal AI, this is when they shoot at their target multiple times, and pause and think for a while
                ceaseFireTimer -= seconds;
                // Firing and pausing alternate; each phase length is drawn from the difficulty's
                // min and max, so Insane pauses only 0 to 1 seconds.
                if (ceaseFireTimer <= 0)
                {
                    if (ceaseFire)
                    {
                        ceaseFire = false;
                        ceaseFireTimer = Util.getRandomDoubleBetween(shootingMinTime, shootingMaxTime);
                    }
                    else
                    {
                        ceaseFire = true;
                        ceaseFireTimer = Util.getRandomDoubleBetween(notShootingMinTime, notShootingMaxTime);
                    }
                }

                /***Set the right stick***/
                //Figure out how hard to randomize the lookAt vector
                float distanceToShip = Vector2.Distance(currentTarget.Position, thisShip.Position);
                // Aim noise scales with distance and aimrandomness: at 300 units with randomness
                // 1, each axis is offset by up to 150 units; Insane sets randomness to 0, which
                // removes the noise entirely.
                Vector2 randomNoise = new Vector2(Util.getRandomFloatBetween(-0.5f, 0.5f) * distanceToShip * aimrandomness, Util.getRandomFloatBetween(-.5f, .5f) * distanceToShip * aimrandomness);
                if (!ceaseFire)
                {
                    Vector2 leadTarget = Vector2.Zero;

                    //Lasers are very different to aim with because the AI needs to keep them on the target.
                    //Set the first vector to offset where the ship shoots.
                    //Set the second vector to aim the lookAt vector right next to it.
                    //This allows the ship's laser to follow around the target when they move sharply, as the ship needs to turn to keep up.
                    if (thisShip.CurrentPowerup != PowerupType.Laser)
                    {
                        //Set Target's velocity to align to shoot at the point where they will be.
                        float travelTime = distanceToShip / 200;
                        leadTarget = (currentTarget.Velocity - thisShip.Velocity) * travelTime;

                        //If the ship moves away, don't account for the lead target too much.
                        if (Vector2.Dot(leadTarget, currentTarget.Position - thisShip.Position) < 0 && leadTarget.Length() > distanceToShip)
                        {
                            leadTarget = Vector2.Zero;
                        }

                        //Prevent the bullet from aiming too much to the side
                        if (leadTarget.Length() > 600)
                        {
                            leadTarget.Normalize();
                            leadTarget *= 600;
                        }
                    }
                    //Laser
                    else
                    {
                        //Move toward the laser target
                        Vector2 laserAimOffsetDirection = laserAimTarget - laserAimOffset;
                        // Guards Normalize against a zero vector, which would give NaN components.
                        if (laserAimOffsetDirection.LengthSquared() > 0)
                        {
                            laserAimOffsetDirection.Normalize();
                        }
                        // The virtual laser point moves toward its goal at a speed equal to the
                        // target distance per second, so it sweeps faster across far targets.
                        laserAimOffset += laserAimOffsetDirection * distanceToShip * (float)seconds;

                        //Make sure the laser is always following its target
                        Vector2 toLaserAimTarget = laserAimTarget - laserAimOffset;
                        // Once the laser point is within 10 units of its goal (squared distance
                        // 100), a new noisy goal is picked so the beam keeps wandering over the
                        // target.
                        if (toLaserAimTarget.LengthSquared() < 100)
                        {
                            laserAimTarget = randomNoise;
                        }

                        //Set the laser target based on the current offset
                        randomNoise = laserAimOffset;
                    }      

                    //If there isn't a special situation, move and shoot toward the offset target
                    rightStick = currentTarget.Position + leadTarget + randomNoise - thisShip.Position ;
                    rightStick.Normalize();
                }
                else
                {
                    // While holding fire, both laser vectors are reset to one doubled noise offset
                    // so the next burst starts off target and sweeps in.
                    laserAimTarget = randomNoise * 2;
                    laserAimOffset = randomNoise * 2;
                    rightStick = Vector2.Zero;  //If the ship doesn't need to shoot, don't move the right joystick
                }
            }
            //If there is no target, find a new one
            else
            {
                //Pick the first visible ship as the new target
                for (int i = 0; i < inWorld.Ships.Count; i++)
                {
                    Ship currentShip = (Ship)inWorld.Ships[i];
                    if (currentShip != thisShip && currentShip.IsAlive && canSeeShip(currentShip))
                    {
                        currentTarget = currentShip;
                        break;
                    }
                }
                leftStick = Vector2.Zero;
                rightStick = Vector2.Zero;
                
                //If the ship has just lost track of its target because it became invisible, keep following it
                if (invisibleTargetLastSeenTimer > 0)
                {
                    invisibleTargetLastSeenTimer -= seconds;
                    invisibleTargetLastSeenPosition += invisibleTargetLastSeenVelocity * (float)seconds;
                    leftStick = invisibleTargetLastSeenPosition - thisShip.Position;
                    leftStick.Normalize();
                    rightStick = leftStick + Util.getRandomVector(.3f, .3f) - Util.getRandomVector(.3f, .3f);
                    rightStick.Normalize();
                }
                else
                {
                    //Invisible waypoints do not go away unless reached
                    if (invisibleWaypoint == Vector2.Zero || (thisShip.Position - invisibleWaypoint).LengthSquared() < 5000)
                    {
                        invisibleWaypoint = Globals.get().WorldInfo.getRandomVectorWithinLevelBoundary(50);
                    }                    
                    leftStick = invisibleWaypoint - thisShip.Position;
                    leftStick.Normalize();

                    // About 0.3% of frames give a random look direction; otherwise the right stick
                    // stays zero from above.
                    if (Util.getRandomDouble() < .003)
                    {
                        rightStick = Util.getRandomVector(1, 1) - Util.getRandomVector(-1, -1);
                    }
                }
            }
            
            //Powerup determination code
            PowerupType currentTargetPowerup = PowerupType.None;
            if (currentTarget != null)
            {
                currentTargetPowerup = currentTarget.CurrentPowerup;
            }

            //Only chase powerups when they are not being ignored
            if (ignorePowerupTimer == 0)
            {
                // A chosen powerup overrides the movement picked for the target; King of the Hill,
                // unstuck, and the avoidance steps below can still override or add to it.
                currentPowerupTarget = choosePowerupToCollect(inWorld.Powerups, thisShip, currentTargetPowerup);

                //Don't override the target if there are no powerups worth chasing
                if (currentPowerupTarget != null)
                {
                    leftStick = currentPowerupTarget.Position - thisShip.Position;
                    leftStick.Normalize();
                    leftStick *= speedMultiplier;
                }
            }
            else
            {
                ignorePowerupTimer -= seconds;
                if (ignorePowerupTimer < 0)
                {
                    ignorePowerupTimer = 0;
                }
            }

            //King of the hill is set to a special AI
            if (Globals.get().CurrentRoundInfo.CurrentMutators.isActive(MutatorType.KingOfTheHill))
            {
                if (inWorld.Hills.Count > 0)
                {
                    leftStick = inWorld.Hills[0].Position - thisShip.Position;
                    leftStick.Normalize();
                    leftStick *= speedMultiplier;
                }
            }

            //Set unstuck waypoint stuff
            if (isStuck() || stuckTimer < 0)
            {
                stuckTimer += seconds;
                if (stuckTimer > 0.5)
                {
                    ignorePowerupTimer = 2;
                    if (currentTarget != null && circleDirectionChosen)
                    {
                        circleClockwise = !circleClockwise;
                    }
                    rightStick = leftStick;

                    
                }

                if (stuckTimer > 0.8)
                {
                    ignorePowerupTimer = 5;
                    // A negative stuckTimer marks escape mode: it counts back up toward 0 through
                    // the += above, and the else branch only resets positive values, so escape
                    // mode is never cut short.
                    stuckTimer = -2;
                    unstuckWaypoint = Globals.get().WorldInfo.getRandomVectorWithinLevelBoundary(30);
                }
            }
            else
            {
                // Only a positive timer is cleared here; a negative one means escape mode and must
                // keep counting.
                if (stuckTimer > 0)
                {
                    stuckTimer = 0;
                    unstuckWaypoint = Vector2.Zero;
                }   
            }
            if (stuckTimer < 0)
            {
                // Vector2.Zero is the "no waypoint" marker, and a waypoint is replaced once within
                // a squared distance of 5000 (about 71 units).
                if (unstuckWaypoint == Vector2.Zero || (unstuckWaypoint - thisShip.Position).LengthSquared() < 5000)
                {
                    unstuckWaypoint = Globals.get().WorldInfo.getRandomVectorWithinLevelBoundary(30);
                }
                leftStick = unstuckWaypoint - thisShip.Position;
                leftStick.Normalize();
                rightStick = leftStick;
            }

            //Avoid other ships if this ship has a powerup
            if (thisShip.CurrentPowerup != PowerupType.None)
            {
                for (int i = 0; i < inWorld.Ships.Count; i++)
                {
                    Ship currentShip = (Ship)inWorld.Ships[i];
                    if (currentShip != thisShip && currentShip.IsAlive && canSeeShip(currentShip))
                    {
                        //Dodge away from other ships.
                        Vector2 direction = thisShip.Position - currentShip.Position;
                        if (direction.LengthSquared() < shipDodgeMaxRangeSquared)
                        {
                            leftStick += direction * (shipDodgeForce / direction.LengthSquared());

                        }
                    }
                }
                // The sticks are renormalized after each avoidance pass so one pass cannot leave
                // the stick longer than 1 before the next adds to it.
                if (leftStick.LengthSquared() > 1)
                {
                    leftStick.Normalize();
                }
            }

            //Set wall proximity behavioral stuff
            wallDodgeTimer -= seconds;
            if (wallDodgeTimer < 0)
            {
                wallDodgeForce = Util.getRandomFloatBetween(20, 50);
                wallDodgeTimer = Util.getRandomDoubleBetween(1, 5);
            }

            float wallDistance = thisShip.Position.X - Globals.get().WorldInfo.LevelBoundary.Left;
            // The distance must be positive so the division cannot hit zero or flip sign outside
            // the boundary; at 10 units from a wall with a force of 50 the push is 5, well past
            // full stick.
            if (wallDistance <= 100 && wallDistance > 0)
            {
                leftStick += new Vector2(1, 0) * (wallDodgeForce / wallDistance);
            }

            wallDistance = Globals.get().WorldInfo.LevelBoundary.Right - thisShip.Position.X;
            if (wallDistance <= 100 && wallDistance > 0)
            {
                leftStick += new Vector2(-1, 0) * (wallDodgeForce / wallDistance);
            }

            wallDistance = thisShip.Position.Y - Globals.get().WorldInfo.LevelBoundary.Top;
            if (wallDistance <= 100 && wallDistance > 0)
            {
                leftStick += new Vector2(0, 1) * (wallDodgeForce / wallDistance);
            }

            wallDistance = Globals.get().WorldInfo.LevelBoundary.Bottom - thisShip.Position.Y;
            if (wallDistance <= 100 && wallDistance > 0)
            {
                leftStick += new Vector2(0, -1) * (wallDodgeForce / wallDistance);
            }

            if (leftStick.LengthSquared() > 1)
            {
                leftStick.Normalize();
            }


            //Set bullet proximity behavioral stuff
            for (int i = 0; i < inWorld.Bullets.Count; i++)
            {
                Bullet currentBullet = (Bullet)inWorld.Bullets[i];
                // A ship's own bullets are ignored only while still recent, unless Vampire Mode is
                // on; in Vampire Mode its own bullets are always ignored.
                if (thisShip.ShipIndex != currentBullet.ParentPlayer || (!currentBullet.IsRecent && !Globals.get().CurrentRoundInfo.CurrentMutators.isActive(MutatorType.VampireMode)))
                {
                    Vector2 direction = thisShip.Position - currentBullet.Position;
                    if (direction.LengthSquared() < bulletDodgeMaxRangeSquared)
                    {
                        Vector2 bulletDodge = direction * (bulletDodgeForce / direction.LengthSquared());
                        if (difficulty == AIDifficulty.Hard || difficulty == AIDifficulty.Insane)
                        {
                            // On Hard and Insane the dodge is scaled by how fast the bullet closes
                            // in, and becomes zero for bullets moving away; this is why those
                            // difficulties use much larger dodge forces.
                            bulletDodge *= Math.Max(0, Vector2.Dot(currentBullet.Velocity - thisShip.Velocity, thisShip.Position - currentBullet.Position));
                        }
                        leftStick += bulletDodge;
                    }
                }
            }
            if (leftStick.LengthSquared() > 1)
            {
                leftStick.Normalize();
            }

            //set black hole proximity behavioral stuff
            for (int i = 0; i < inWorld.GravitySources.Count; i++)
            {
                GravitySource currentGravity = (GravitySource)inWorld.GravitySources[i];

                Vector2 direction = thisShip.Position - currentGravity.Position;
                if (direction.LengthSquared() < blackHoleDodgeMaxRangeSquared)
                {
                    leftStick += direction * (blackHoleDodgeForce / direction.LengthSquared());

                }
            }

            if (leftStick.LengthSquared() > 1)
            {
                leftStick.Normalize();
            }

            //Set black hole behavior if the AI is hard or insane
            if (difficulty == AIDifficulty.Hard || difficulty == AIDifficulty.Insane)
            {
                for (int i = 0; i < inWorld.GravitySources.Count; i++)
                {
                    // Near a black hole, Hard and Insane AIs mostly stop aiming, with a 0.3%
                    // chance per frame of a random look direction.
                    if ((thisShip.Position - inWorld.GravitySources[i].Position).LengthSquared() < 4000)
                    {
                        //The reason for this line of code is to prevent ghettobounce
                        rightStick = Vector2.Zero;
                        if (Util.getRandomDouble() < .003)
                        {
                            rightStick = Util.getRandomVector(1, 1) - Util.getRandomVector(-1, -1);
                            rightStick.Normalize();
                        }
                        break;
                    }
                }
            }

            /***Behaviors at the beginning of a round***/

            if (timer < .2)
            {
                Vector2 middleOfTheMap = Globals.get().WorldInfo.WorldBoundaryVector * .5f + Globals.get().WorldInfo.getRandomVectorWithinWorld() * .25f - thisShip.Position;
                middleOfTheMap.Normalize();
                leftStick = Vector2.Lerp(middleOfTheMap, leftStick, (float)timer * 5);
            }


            /*** Behaviors for stuck detection** */
            recentVelocities.Enqueue(new Vector2(leftStick.X, leftStick.Y));
            if (recentVelocities.Count > 30)
            {
                //Remove the first item in the queue
                recentVelocities.Dequeue();
            }
            //Invert the y before checking for stuck behavior.
            //For the rest of the program it doesn't matter because the y axis needs to save -1 and 1 for special cases as well as movement in a direction.
            //But for inverting directions purposes, inverting the y helps out a lot.
            leftStick.Y *= -1;
            // The Y flip runs after every stick decision, so whatever reads the sticks sees Y
            // inverted relative to the world vectors computed above; recentVelocities was filled
            // before the flip and so holds world-space Y.
            rightStick.Y *= -1;
            recentMovements.Enqueue(new Vector2((thisShip.Position - oldPosition).X, (thisShip.Position - oldPosition).Y));
            oldPosition = thisShip.Position;
            if (recentMovements.Count > 30)
            {
                //Remove the first item in the queue
                recentMovements.Dequeue();
            }
        }

        /// <summary>
        /// Checks if the ship can see the specified ship
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private bool canSeeShip(Ship s)
        {
            // An invisible ship counts as unseen only while it holds no powerup; with any powerup
            // it still counts as visible.
            if (s != null && s.isInvisible() && s.CurrentPowerup == PowerupType.None)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Choose from a list of available powerup objects a powerup to collect.
        /// </summary>
        /// <param name="powerups"></param>
        /// <param name="thisShip"></param>
        /// <param name="currentTargetPowerup"></param>
        /// <returns></returns>
        private PowerupContainer choosePowerupToCollect(List<Body> powerups, Ship thisShip, PowerupType currentTargetPowerup)
        {
            //Get a list of valid powerups
            List<PowerupContainer> resultPowerups = new List<PowerupContainer>();
            for (int i = 0; i < powerups.Count; i++)
            {
                PowerupContainer currentPowerup = (PowerupContainer)inWorld.Powerups[i];
                // The ship skips powerups of the type it already holds and any that haven't
                // entered the arena yet.
                if (currentPowerup.EnteredArena && currentPowerup.Type != thisShip.CurrentPowerup)
                {
                    // Only whether a pair appears in either table matters here; the stored
                    // priority values are never read, so a pair is either chased or ignored.
                    if (preferredPowerups.ContainsKey(new KeyValuePair<PowerupType, PowerupType>(thisShip.CurrentPowerup, currentPowerup.Type)) || competitivePowerups.ContainsKey(new KeyValuePair<PowerupType, PowerupType>(currentTargetPowerup, currentPowerup.Type)))
                    {
                        resultPowerups.Add(currentPowerup);
                    }
                }
            }

            //Select the closest valid powerup in the list of valid powerups
            PowerupContainer closestValidPowerup = null;
            for (int i = 0; i < resultPowerups.Count; i++)
            {
                PowerupContainer currentPowerup = resultPowerups[i];
                if (closestValidPowerup != null)
                {
                    if ((currentPowerup.Position - thisShip.Position).LengthSquared() < (closestValidPowerup.Position - thisShip.Position).LengthSquared())
                    {
                        closestValidPowerup = currentPowerup;
                    }
                }
                else
                {
                    closestValidPowerup = currentPowerup;
                }    
            }

            return closestValidPowerup;
        }

        /// <summary>
        /// This is a special behavior where upon the press of a button, a ship will run around the world randomly being insane.
        /// It gets more insane the longer the ship is alive.
        /// </summary>
        /// <param name="seconds"></param>
        public void AIInsaneBehaviour(double seconds)
        {
            insaneTimer -= seconds;
            // insaneStartedTimer rises to 5 and then stays there; with the 0.2 factor below, stick
            // strength fades in from 0 to full over 5 seconds.
            if (insaneStartedTimer < 5)
            {
                insaneStartedTimer += seconds;
                if (insaneStartedTimer > 5)
                {
                    insaneStartedTimer = 5;
                }
            }

            if (insaneTimer <= 0)
            {
                // A new random direction for each stick every 0.2 to 2 seconds.
                insaneTimer = Util.getRandomDoubleBetween(.2, 2);
                insaneLeftStickTarget = new Vector2(Util.getRandomFloatBetween(-1, 1), Util.getRandomFloatBetween(-1, 1));
                insaneLeftStickTarget.Normalize();
                insaneRightStickTarget = new Vector2(Util.getRandomFloatBetween(-1, 1), Util.getRandomFloatBetween(-1, 1));
                insaneRightStickTarget.Normalize();
            }



            // Each frame the stick moves a fraction of the way to its goal equal to seconds,
            // giving smooth turns rather than jumps.
            insaneLeftStick += (insaneLeftStickTarget - insaneLeftStick) * (float)seconds;
            insaneRightStick += (insaneRightStickTarget - insaneRightStick) * (float)seconds;

            //Fade in
            leftStick = Vector2.Lerp(Vector2.Zero, insaneLeftStick, (float)insaneStartedTimer * .2f);
            if (leftStick.LengthSquared() > 1)
            {
                leftStick.Normalize();
            }
            rightStick = Vector2.Lerp(Vector2.Zero, insaneRightStick, (float)insaneStartedTimer * .2f);
            if (rightStick.LengthSquared() > 1)
            {
                rightStick.Normalize();
            }
        }
        
        /// <summary>
        /// Calculates the direction that the AI is either moving in in terms of similar velocity, or similar movement.
        /// </summary>
        /// <returns></returns>
        public Vector2 RecentVelocities()
        {
            // Uses ElementAt on a queue of at most 30 items; the result is a sum, not an average,
            // so its length is compared with totals.
            Vector2 total = Vector2.Zero;
            for (int i = 0; i < recentVelocities.Count; i++)
            {
                total += recentVelocities.ElementAt(i);
            }
            return total;
        }

        /// <summary>
        /// Gets the recent movements as a queue so that it can check total movement over time
        /// </summary>
        /// <returns></returns>
        public Vector2 RecentMovements()
        {
            Vector2 total = Vector2.Zero;
            for (int i = 0; i < recentMovements.Count; i++)
            {
                total += recentMovements.ElementAt(i);
            }
            return total;
        }

        /// <summary>
        /// Returns whether or not the AI thinks it is stuck. It calls this a couple times every second and if it is stuck acts in very different ways.
        /// </summary>
        /// <returns></returns>
        public bool isStuck()
        {
            Vector2 velocity = RecentVelocities();

            //If close to a black hole, don't consider the ship stuck
            for (int i = 0; i < inWorld.GravitySources.Count; i++)
            {
                // Within a squared distance of 4000 of a black hole, pull overrides the stick, so
                // a mismatch between intent and movement is expected there and is not treated as
                // stuck.
                if ((thisShip.Position - inWorld.GravitySources[i].Position).LengthSquared() < 4000)
                {
                    return false;
                }
            }

            // Stuck means the summed stick over the window is longer than 13 (for example 30
            // frames of nearly full stick in one direction) while the actual travel projected onto
            // that direction gives a dot product under 400.
            if (velocity.Length() > 13 && Vector2.Dot(RecentMovements(), velocity) < 400)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// AI only want to chase the closest target, but sometimes the closest target is teh currentTarget! Use this to find another one.
        /// </summary>
        /// <param name="thisShip"></param>
        /// <returns></returns>
        private Ship getClosestTarget(Ship thisShip)
        {
            // Returns null when no other living, visible ship exists apart from the current
            // target.
            Ship resultShip = null;
            for (int i = 0; i < inWorld.Ships.Count; i++)
            {
                Ship currentShip = (Ship)inWorld.Ships[i];
                if (currentShip != thisShip && currentShip != currentTarget && currentShip.IsAlive && canSeeShip(currentShip))
                {
                    if (resultShip != null)
                    {
                        if ((currentShip.Position - thisShip.Position).LengthSquared() < (resultShip.Position - thisShip.Position).LengthSquared())
                        {
                            resultShip = currentShip;
                        }
                    }
                    else
                    {
                        resultShip = currentShip;
                    }
                }
            }
            return resultShip;
        }

        /// <summary>
        /// Basic helper function for moving the AI.
        /// </summary>
        /// <param name="location"></param>
        /// <param name="thisShip"></param>
        /// <returns></returns>
        private Vector2 moveTowards(Vector2 location, Ship thisShip)
        {
            Vector2 directionVector = location - thisShip.Position;
            // Gives NaN if the location equals the ship's position.
            directionVector.Normalize();

            return directionVector;
        }
    }
}
