// Stand-in for Microsoft.Xna.Framework.GamerServices (Xbox LIVE and its marketplace), which
// MonoGame does not have and which is not rebuilt here. Nothing here can sell the game: it stays
// in trial mode, and the marketplace refuses every profile.
using System;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// A plain component: there is no LIVE service to pump.
    /// </summary>
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }
    }

    public static class Guide
    {
        private static bool isTrialMode = true;

        /// <summary>
        /// The game is never bought here; only a test's own call sets this otherwise.
        /// </summary>
        public static bool IsTrialMode
        {
            get
            {
                return isTrialMode;
            }
            internal set
            {
                isTrialMode = value;
            }
        }

        /// <summary>
        /// There is no marketplace, so no profile can purchase.
        /// </summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
            throw new GamerPrivilegeException();
        }
    }

    public class GamerPrivilegeException : Exception
    {
    }
}
