/*
 * Holds the world in play, a staged next world, and two fixed rectangles: the 1280x720 world area
 * and a level area inset 64 pixels on every side (64 to 1216 across, 64 to 656 down). Callers
 * assign NextWorld and then call switchToNextWorld to make it current. The random-position helpers
 * sample points inside either rectangle.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using InsaneGame4.WorldObjects;
using InsaneGame4.Terrain;

namespace InsaneGame4.GameData
{
    /*
     * Holds all the information relating to the world
     */
    public class WorldInfo
    {
        /* Class members */
        private World currentWorld;
        /// <summary>
        /// Only staged here; it has no effect on CurrentWorld until switchToNextWorld copies it
        /// across, and it is not cleared afterwards.
        /// </summary>
        private World nextWorld;

        private Rectangle levelBoundary;

        private Rectangle worldBoundary;
        /// <summary>
        /// Same size as worldBoundary, kept as a Vector2 for callers that need the size in vector
        /// form.
        /// </summary>
        private Vector2 worldBoundaryVector;

        public World CurrentWorld
        {
            get { return currentWorld; }
        }

        public World NextWorld
        {
            get { return nextWorld; }
            set { nextWorld = value; }
        }

        public Rectangle LevelBoundary
        {
            get { return levelBoundary; }
        }

        public Rectangle WorldBoundary
        {
            get { return worldBoundary; }
        }

        public Vector2 WorldBoundaryVector
        {
            get { return worldBoundaryVector; }
        }

        /* Constructor methods */
        public WorldInfo()
        {
            /* Setup default values */

            /* Level data */
            levelBoundary = new Rectangle(64, 64, 1152, 592);
            
            worldBoundary = new Rectangle(0, 0, 1280, 720);
            worldBoundaryVector = new Vector2(1280, 720);
        }

        public void switchToNextWorld()
        {
            currentWorld = nextWorld;
            // A world change also sets a global flag so the simulation render targets are cleared
            // on the next frame.
            Globals.get().BooleanStates.ClearSimulationRendertargetsNextFrame = true;
        }

        /*
         * Returns a random vector that lies within the worldBoundary
         */
        public Vector2 getRandomVectorWithinWorld()
        {
            // No offset is added because worldBoundary starts at (0,0).
            return new Vector2(Util.getRandomFloat(worldBoundary.Width), Util.getRandomFloat(worldBoundary.Height));
        }

        /*
         * Returns a random vector within the level boundary
         */
        public Vector2 getRandomVectorWithinLevelBoundary()
        {
            // Samples across the level's width and height, then shifts by its top-left corner (64,
            // 64) so the point falls inside the level and not near the origin.
            return new Vector2(Util.getRandomFloat(levelBoundary.Width), Util.getRandomFloat(levelBoundary.Height)) 
                    + new Vector2(levelBoundary.Left, levelBoundary.Top);
        }

        /*
         * Returns a random vector within the Level boundary, but with a specified margin
         */
        public Vector2 getRandomVectorWithinLevelBoundary(int offset)
        {
            // The margin shrinks both sampled ranges by twice the offset and moves the start
            // inward by it: with offset 32 the x range is 1152 - 64 = 1088 starting at 96. The
            // offset must be at most 296, half the level height, for both ranges to stay
            // non-negative.
            return new Vector2(Util.getRandomFloat(levelBoundary.Width - (offset * 2)), Util.getRandomFloat(levelBoundary.Height - (offset * 2)))
                    + new Vector2(levelBoundary.Left + offset, levelBoundary.Top + offset);
        }

    }
}
