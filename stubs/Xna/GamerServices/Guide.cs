// Stand-in for XNA's Guide: a trial that only a test may lift, a marketplace that never sells, no friends service.
using System.Collections.Generic;
using DRARAVAN;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        /// <summary>
        /// The game always runs as a trial: nothing here buys it. Only a test's own call sets this to false.
        /// </summary>
        public static bool SimulateTrialMode { get; set; } = true;

        public static bool IsTrialMode
        {
            get { return SimulateTrialMode; }
        }

        /// <summary>
        /// The marketplace stand-in answers unpaid: the game stays in trial.
        /// </summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
            GameConsole.WriteLine("Marketplace: nothing was bought; the game stays a trial.");
        }

        public static void ShowGameInvite(PlayerIndex player, IEnumerable<Gamer> recipients)
        {
            GameConsole.WriteLine("Invites: there is no friends service here; no invite was sent.");
        }
    }
}
