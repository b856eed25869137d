// Stand-in for XNA's LocalNetworkGamer: a signed-in gamer in the session; its packets go to every gamer, itself included.
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public sealed class LocalNetworkGamer : NetworkGamer
    {
        private readonly NetworkSession _session;

        internal LocalNetworkGamer(NetworkSession session, SignedInGamer signedInGamer, bool isHost)
            : base(signedInGamer.Gamertag, isHost)
        {
            _session = session;
            SignedInGamer = signedInGamer;
        }

        public SignedInGamer SignedInGamer { get; private set; }

        public bool IsDataAvailable
        {
            get { return InboxCount > 0; }
        }

        /// <summary>
        /// Sends the writer's bytes to every gamer in the session, this one included; they arrive at the
        /// session's next Update. The writer is emptied, as XNA does.
        /// </summary>
        public void SendData(PacketWriter data, SendDataOptions options)
        {
            _session.Send(this, data.TakeData());
        }

        /// <summary>
        /// Loads the next packet into the reader (at position 0) and returns its length, or 0 when none is waiting.
        /// </summary>
        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            return Receive(data, out sender);
        }
    }
}
