/*
 * Powerup pickup that drifts into the level and gives up its powerup when shot. Until it is fully
 * inside the level boundary it moves in a straight line and ignores physics; once inside it cuts a
 * small hole in the terrain, switches to normal body physics and collides with the background. A
 * shared timer makes all three textures pulse in size. The static getColour and getName map each
 * PowerupType to a colour and display name, which the instance uses for its icon tint and Name.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using InsaneGame4.ContentManagement;

namespace InsaneGame4.WorldObjects
{
    public class PowerupContainer : Body
    {
        private PowerupType type;
        public PowerupType Type { get { return type; } }

        /// <summary>
        /// False while the container is still flying in from outside the level.
        /// </summary>
        private bool enteredArena;
        public bool EnteredArena { get { return enteredArena; } }

        /// <summary>
        /// Pulse phase in radians, kept in [-π, π].
        /// </summary>
        private double modulateTimer;

        private Texture2D iconTexture;
        private Vector2 iconTextureCentrepoint;
        private Texture2D overlayTexture;
        private Vector2 overlayTextureCentrepoint;

        public string Name { get { return getName(type); } }

        public PowerupContainer(Vector2 initialPosition, Vector2 initialVelocity, PowerupType type, World inWorld)
            : base(initialPosition, initialVelocity, 0.0f, inWorld)
        {
            this.type = type;
            mass = 100.0f;
            TextureName = "powerupback";
            // The pickup is drawn from three layers: the back texture, a tinted icon and a white
            // overlay.
            overlayTexture = MediaStore.getTexture2D("powerupoverlay");
            overlayTextureCentrepoint = Util.textureCentre(overlayTexture);
            colour = getColour(this.type);

            switch (this.type)
            {
                case PowerupType.DoubleFireRate:
                    iconTexture = MediaStore.getTexture2D("powerdoublefire");
                    break;
                case PowerupType.Drill:
                    iconTexture = MediaStore.getTexture2D("powerdrill");
                    break;
                case PowerupType.Laser:
                    // The Laser type uses the missile icon, matching its display name "Rockets".
                    iconTexture = MediaStore.getTexture2D("powermissile");
                    break;
                case PowerupType.Shotgun:
                    iconTexture = MediaStore.getTexture2D("powershotgun");
                    break;
                case PowerupType.TimeSlow:
                    iconTexture = MediaStore.getTexture2D("powertimeslow");
                    break;
                case PowerupType.TouchKill:
                    iconTexture = MediaStore.getTexture2D("powerramming");
                    break;
            }

            iconTextureCentrepoint = Util.textureCentre(iconTexture);
        }

        public override void update(double seconds)
        {
            // Advances the phase by 2π per second, wrapping it; sin(2 * phase) then pulses the
            // scale between 0.7 and 1.3 twice per second.
            modulateTimer = MathHelper.WrapAngle((float)(modulateTimer + seconds * MathHelper.TwoPi));

            if (!enteredArena)
            {
                // Outside the arena the position moves at constant velocity, facing the direction
                // of travel, and any force is cleared.
                pos += vel * (float)seconds;
                ang = (float)Math.Atan2(vel.Y, vel.X);
                force = Vector2.Zero;
                // The container counts as inside only when a 50-unit margin on every side is
                // within the boundary.
                if (pos.X - 50.0f > Globals.get().WorldInfo.LevelBoundary.Left && pos.X + 50.0f < Globals.get().WorldInfo.LevelBoundary.Right && pos.Y - 50.0f > Globals.get().WorldInfo.LevelBoundary.Top && pos.Y + 50.0f < Globals.get().WorldInfo.LevelBoundary.Bottom)
                {
                    enteredArena = true;
                    // Cuts a 32-unit hole where the container lands so it does not start inside
                    // terrain.
                    world.Terrain.makeHole(pos, 32);
                }
            }
            else
            {
                // From here on it moves under normal body physics and collides with the background
                // terrain.
                base.update(seconds);
                world.Terrain.BackgroundCollision(seconds, this, 1.0f, false);
            }
        }

        public override void collide(Body otherObject)
        {
            // Only bullets react here: the bullet is killed too, so one shot opens one container;
            // other bodies are ignored by this method.
            if (otherObject is Bullet)
            {
                otherObject.IsAlive = false;
                destroy();
            }
        }

        public override void destroy()
        {
            isAlive = false;
            SoundManager.playSound("suckedin", pos);
            // Bursts 50 particles of the powerup's colour at its position.
            world.createParticles(50, pos, Vector2.Zero, 1000.0f, colour, 0.25);
        }

        public override void draw(SpriteBatch spriteBatch)
        {
            draw(spriteBatch, 1.0f);
        }

        public void draw(SpriteBatch spriteBatch, float alpha)
        {
            // Drawn back to front: white back texture, icon tinted by the powerup colour, then the
            // white overlay, all with the same pulsing scale.
            spriteBatch.Draw(texture, pos, null, Color.White * alpha, 0, textureCentrepoint, (float)Math.Sin(modulateTimer * 2) * 0.3f + 1.0f, SpriteEffects.None, 0);
            spriteBatch.Draw(iconTexture, pos, null, colour * alpha, 0, iconTextureCentrepoint, (float)Math.Sin(modulateTimer * 2) * 0.3f + 1.0f, SpriteEffects.None, 0);
            spriteBatch.Draw(overlayTexture, pos, null, Color.White * alpha, 0, overlayTextureCentrepoint, (float)Math.Sin(modulateTimer * 2) * 0.3f + 1.0f, SpriteEffects.None, 0);
        }

        public override void drawSimulation(SpriteBatch spriteBatch)
        {
            // In the simulation layer only a faint white icon at 20% opacity is drawn.
            spriteBatch.Draw(iconTexture, pos, null, Color.White * 0.2f, 0, iconTextureCentrepoint, (float)Math.Sin(modulateTimer * 2) * 0.3f + 1.0f, SpriteEffects.None, 0);
        }

        public static Color getColour(PowerupType type)
        {
            switch (type)
            {
                case PowerupType.DoubleFireRate:
                    return Color.Cyan;
                case PowerupType.Drill:
                    return Color.Orange;
                case PowerupType.Laser:
                    return Color.Green;
                case PowerupType.Shotgun:
                    return Color.DarkGray;
                case PowerupType.TimeSlow:
                    return Color.Red;
                case PowerupType.TouchKill:
                    return Color.White;
                // Types not listed fall back to white, the same as TouchKill.
                default:
                    return Color.White;
            }
        }

        public static string getName(PowerupType type)
        {
            switch (type)
            {
                case PowerupType.DoubleFireRate:
                    return "Double fire";
                case PowerupType.Drill:
                    return "Drill";
                case PowerupType.Laser:
                    return "Rockets";
                case PowerupType.Shotgun:
                    return "Shotgun";
                case PowerupType.TimeSlow:
                    return "Time-slow";
                case PowerupType.TouchKill:
                    return "Ramming";
                default:
                    // Types not listed are shown as "Unknown".
                    return "Unknown";
            }
        }
    }
}
