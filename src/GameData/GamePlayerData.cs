/*
 * Holds one player's ship choice, controller slot and running score across rounds. The constructor
 * zeroes the score and the round-won marker through resetScores. resetScores can be called again
 * later to zero them without replacing the object. The ship index can change after construction;
 * the controller index cannot.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using InsaneGame4.Input;

namespace InsaneGame4.GameData
{
    public class GamePlayerData
    {
        int shipIndex;
        int controllerIndex;

        int score;
        /// <summary>
        /// Round number of this player's most recent win. The score table uses it to break ties
        /// between equal scores when ranking players.
        /// </summary>
        int latestRoundWon;

        public int ShipIndex 
        {
            get
            {
                return shipIndex;
            }
            set
            {
                shipIndex = value;
            }
        }
    
        public int ControllerIndex 
        { 
            get
            {
                return controllerIndex;
            }
        }

        public bool IsAI
        {
            get
            {
                // A controller index of -1 marks a computer player. Every other value, including
                // out-of-range ones, counts as human.
                return (controllerIndex == -1);
            }
        }

        public int Score
        {
            get
            {
                return score;
            }
            set
            {
                score = value;
            }
        }

        public int LatestRoundWon
        {
            get
            {
                return latestRoundWon;
            }
            set
            {
                latestRoundWon = value;
            }
        }

        public GamePlayerData(int newShipType, int newControllerIndex)
        {
            shipIndex = newShipType;
            controllerIndex = newControllerIndex;

            resetScores();
        }

        public void resetScores()
        {
            score = 0;
            latestRoundWon = 0;
        }
    }
}
