// Stand-in for XNA's Guide: a trial that only a test may lift, a marketplace that never sells, local sign-in, no friends service.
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

        /// <summary>
        /// Signs a local profile in on the first of the paneCount pads without one (a guest counts as none).
        /// The engine, knowing the pad that asked, calls SignedInGamer.SignIn itself.
        /// </summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            for (int i = 0; i < paneCount && i < 4; i++)
            {
                SignedInGamer gamer = Gamer.SignedInGamers[(PlayerIndex)i];
                if (gamer == null || gamer.IsGuest)
                {
                    gamer = SignedInGamer.SignIn((PlayerIndex)i, false);
                    GameConsole.WriteLine("Sign-in: " + gamer.Gamertag + " signed in on controller " + (i + 1) + ".");
                    return;
                }
            }
        }

        public static void ShowGameInvite(PlayerIndex player, IEnumerable<Gamer> recipients)
        {
            GameConsole.WriteLine("Invites: there is no friends service here; no invite was sent.");
        }
    }
}
