// Stand-in for XNA's Gamer: a gamertag, the signed-in gamers and a placeholder profile.
using System;

namespace Microsoft.Xna.Framework.GamerServices
{
    public abstract class Gamer
    {
        private static readonly SignedInGamerCollection _signedInGamers = new SignedInGamerCollection();

        internal Gamer(string gamertag)
        {
            Gamertag = gamertag;
        }

        public static SignedInGamerCollection SignedInGamers
        {
            get { return _signedInGamers; }
        }

        public string Gamertag { get; private set; }

        public IAsyncResult BeginGetProfile(AsyncCallback callback, object asyncState)
        {
            // This stub always yields a new GamerProfile instead of fetching this gamer's own
            // profile as XNA does.
            return new AsyncOperation(() => new GamerProfile(), callback, asyncState);
        }

        public GamerProfile EndGetProfile(IAsyncResult result)
        {
            return (GamerProfile)AsyncOperation.End(result);
        }
    }
}
