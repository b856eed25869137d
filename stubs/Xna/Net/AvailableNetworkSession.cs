// Stand-in for XNA's AvailableNetworkSession: a session hosted by a remote gamer, known to the stand-in only if a test registered it.
using System.Collections.Generic;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public sealed class AvailableNetworkSession
    {
        internal AvailableNetworkSession(NetworkSessionType sessionType, string hostGamertag, bool joinFails)
        {
            SessionType = sessionType;
            HostGamertag = hostGamertag;
            JoinFails = joinFails;
        }

        public string HostGamertag { get; private set; }

        internal NetworkSessionType SessionType { get; private set; }

        internal bool JoinFails { get; private set; }

        /// <summary>
        /// The gamers of the Find (or invite) that gave this session: they are the ones who join it.
        /// </summary>
        internal IEnumerable<SignedInGamer> LocalGamers { get; set; }
    }
}
