using Microsoft.Xna.Framework;

namespace InsaneGame4.GameData
{
    /// <summary>
    /// Cached info for one player for one round.
    /// </summary>
    public class RoundPlayerData
    {
        private int killedBy = -1;

        /// <summary>
        /// The player number who killed this player.
        /// </summary>
        public int KilledBy
        {
            get { return killedBy; }
            set { killedBy = value; }
        }

        private KillMethod killedMethod;

        /// <summary>
        /// How this player was killed.
        /// </summary>
        public KillMethod KilledMethod
        {
            get { return killedMethod; }
            set { killedMethod = value; }
        }

        public RoundPlayerData()
        {
        }

        /// <summary>
        /// Puts the record back to the state of a living player, with no killer and StillAlive, so
        /// it can be used again for the next round.
        /// </summary>
        public void reset()
        {
            killedBy = -1;
            killedMethod = KillMethod.StillAlive;
        }
    }
}
