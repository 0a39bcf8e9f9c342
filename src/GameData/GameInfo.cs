/*
 * Holds the state of one match (the player list, tutorial and challenge flags, the active
 * GameSettings and the rounds played so far) and works out which players are close to winning.
 * Settings start as a fresh GameSettings until setGameSettings replaces them. Players are
 * identified by their position in playerData, so the indices returned by getIDsOfPlayersAboutToWin
 * are the ones getPlayerData accepts.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace InsaneGame4.GameData
{
    public class GameInfo
    {
        List<GamePlayerData> playerData;
        bool isTutorialMode, isChallengeMode;
        GameSettings currentGameSettings;
        int numRoundsPlayed;
        public List<GamePlayerData> PlayerData { get { return playerData; } }
        public GamePlayerData getPlayerData(int i) { return playerData[i]; }
        public bool IsTutorialMode { get { return isTutorialMode; } set { isTutorialMode = value; } }
        public bool IsChallengeMode { get { return isChallengeMode; } set { isChallengeMode = value; } }
        public GameSettings CurrentGameSettings { get { return currentGameSettings; } }
        public int NumRoundsPlayed { get { return numRoundsPlayed; } set { numRoundsPlayed = value; } }

        public GameInfo()
        {
            playerData = new List<GamePlayerData>();
            currentGameSettings = new GameSettings();
        }

        public void removeAllPlayers()
        {
            playerData.Clear();
        }

        public void setGameSettings(GameSettings settings) { currentGameSettings = settings; }

        // gets the players who are about to win, given the point distance for victory
        // returns null if no player is about to win
        public List<int> getIDsOfPlayersAboutToWin(int windistance)
        {
            int scoreLimit = currentGameSettings.getKillLimit();
            int roundLimit = currentGameSettings.getRoundLimit();
            int numRoundsLeft = roundLimit - numRoundsPlayed;

            // A limit of -1 means that limit is off, and with both off no one can be close to
            // winning.
            if (scoreLimit == -1 && roundLimit == -1)
                return null;

            // With at least one limit on, a list is returned, and it is empty when nobody
            // qualifies.
            List<int> toReturn = new List<int>();

            for (int i = 0; i < playerData.Count; ++i)
            {
                GamePlayerData data = playerData[i];

                // Kill-limit check: with a limit of 10 and windistance 2, a player on 8 qualifies
                // because 8 + 2 >= 10. A player who passes it skips the round check.
                if (scoreLimit > -1 && data.Score + windistance >= scoreLimit)
                {
                    toReturn.Add(i);
                }
                else if (roundLimit > -1)
                {
                    // difference ends as this player's score minus the best rival's score, and is
                    // negative when behind. Example: roundLimit 5 with 3 played leaves 2; scores
                    // of 4 against 3 and 1 give differences of 1 and 3, so difference is 1, and
                    // with windistance 1 the test 1 + 1 >= 2 adds the player.
                    int difference = Int32.MaxValue;
                    bool compared = false;
                    int myScore = data.Score;
                    for (int j = 0; j < playerData.Count; ++j)
                    {
                        if (j != i)
                        {
                            int playerScore = playerData[j].Score;
                            int differenceCandidate = myScore - playerScore;
                            if (differenceCandidate < difference)
                            {
                                difference = differenceCandidate;
                                compared = true;
                            }
                        }
                    }
                    if (!compared)
                        difference = -10; // doesn't matter what it is, as long as it's < 0, becasue there's only 1 player

                    // now use difference
                    if (difference + windistance >= numRoundsLeft)
                        toReturn.Add(i);
                }
            }

            return toReturn;
        }
    }
}
