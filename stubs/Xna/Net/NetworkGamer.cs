// Stand-in for XNA's NetworkGamer: a gamer in the stand-in session, with its session-unique byte Id.
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public class NetworkGamer : Gamer
    {
        internal NetworkGamer(string gamertag, bool isHost)
            : base(gamertag)
        {
            IsHost = isHost;
        }

        public byte Id { get; internal set; }

        public bool IsHost { get; private set; }

        public bool IsLocal
        {
            get { return this is LocalNetworkGamer; }
        }
    }
}
