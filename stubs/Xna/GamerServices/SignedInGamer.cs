// Stand-in for XNA's SignedInGamer: a local profile (gamertag from the OS user name) with its privileges, presence and defaults.
using System;

namespace Microsoft.Xna.Framework.GamerServices
{
    public sealed class SignedInGamer : Gamer
    {
        internal SignedInGamer(PlayerIndex index, bool isGuest)
            : base(System.Environment.UserName + (index == PlayerIndex.One ? "" : " " + ((int)index + 1)) + (isGuest ? " (Guest)" : ""))
        {
            PlayerIndex = index;
            IsGuest = isGuest;
            Privileges = new GamerPrivileges();
            Presence = new GamerPresence();
            GameDefaults = new GameDefaults();
        }

        public static event EventHandler<SignedOutEventArgs> SignedOut;

        public PlayerIndex PlayerIndex { get; private set; }

        public bool IsGuest { get; private set; }

        public GamerPrivileges Privileges { get; private set; }

        public GamerPresence Presence { get; private set; }

        public GameDefaults GameDefaults { get; private set; }

        /// <summary>
        /// For tests and the engine's sign-in: signs a profile (or a guest) in on that pad in place of
        /// whoever is there (who is signed out first).
        /// </summary>
        public static SignedInGamer SignIn(PlayerIndex index, bool isGuest)
        {
            SignOut(index);
            SignedInGamer gamer = new SignedInGamer(index, isGuest);
            int i = 0;
            while (i < SignedInGamers.Count && SignedInGamers[i].PlayerIndex < index)
            {
                i++;
            }
            SignedInGamers.List.Insert(i, gamer);
            return gamer;
        }

        /// <summary>
        /// For tests: signs out whoever is signed in on that pad, and raises SignedOut.
        /// </summary>
        public static void SignOut(PlayerIndex index)
        {
            SignedInGamer gamer = SignedInGamers[index];
            if (gamer != null)
            {
                SignedInGamers.List.Remove(gamer);
                if (SignedOut != null)
                {
                    SignedOut(null, new SignedOutEventArgs(gamer));
                }
            }
        }
    }

    public class SignedOutEventArgs : EventArgs
    {
        public SignedOutEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }

        public SignedInGamer Gamer { get; private set; }
    }
}
