/*
 * Holds the state of one round: a RoundPlayerData per player, a newly rolled set of mutators,
 * reload rate values, the winner index and a round timer. The constructor reads the player count
 * from Globals' current game info, so that info must already hold its players when a round is
 * created.
 */
using System.Collections.Generic;
using InsaneGame4.WorldObjects;
using Microsoft.Xna.Framework;

namespace InsaneGame4.GameData
{
    public class RoundInfo
    {
        List<RoundPlayerData> playerData;

        Mutators currentMutators;

        float baseReloadRate;
        float reloadRateMultiplier;

        int roundWinner;

        double roundTimer;

        public List<RoundPlayerData> PlayerData
        {
            get { return playerData; }
        }

        /// <summary>
        /// Indexes the list directly, so i must be between 0 and PlayerData.Count - 1 or the list
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public RoundPlayerData getPlayerData(int i)
        {
            return playerData[i];
        }

        public Mutators CurrentMutators
        {
            get { return currentMutators; }
        }

        public float BaseReloadRate
        {
            get { return baseReloadRate; }
            set { baseReloadRate = value; }
        }

        public float ReloadRateMultiplier
        {
            get { return reloadRateMultiplier; }
            set { reloadRateMultiplier = value; }
        }

        /// <summary>
        /// Derived rather than stored: with the defaults 0.4 × 1 it is 0.4, and a multiplier of 0.5
        /// gives 0.2.
        /// </summary>
        public float ReloadRate
        {
            get { return baseReloadRate * reloadRateMultiplier; }
        }

        public int RoundWinner
        {
            get { return roundWinner; }
            set { roundWinner = value; }
        }

        public double RoundTimer
        {
            get { return roundTimer; }
            set { roundTimer = value; }
        }

        public RoundInfo()
        {
            playerData = new List<RoundPlayerData>();
            for (int i = 0; i < Globals.get().CurrentGameInfo.PlayerData.Count; i++)
                playerData.Add(new RoundPlayerData());

            currentMutators = new Mutators();
            // Every new round rolls its own random mutators, once: the roll made on construction
            // is cleared first.
            currentMutators.resetAll();
            currentMutators.generateRandomMutators();
            baseReloadRate = 0.4f;
            reloadRateMultiplier = 1;
            // -1 means no winner has been set yet.
            roundWinner = -1;
            roundTimer = 0;
        }
    }
}
