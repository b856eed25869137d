// Stand-in for XNA's NetworkGamer: a gamer in the stand-in session, with its session-unique byte Id and the packets sent to it.
using System.Collections.Generic;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public class NetworkGamer : Gamer
    {
        private readonly Queue<KeyValuePair<NetworkGamer, byte[]>> _inbox = new Queue<KeyValuePair<NetworkGamer, byte[]>>();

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

        internal int InboxCount
        {
            get { return _inbox.Count; }
        }

        /// <summary>
        /// Loads the next packet into the reader (at position 0) and returns its length, or 0 when none is waiting.
        /// </summary>
        internal int Receive(PacketReader data, out NetworkGamer sender)
        {
            sender = null;
            if (_inbox.Count == 0)
            {
                return 0;
            }
            KeyValuePair<NetworkGamer, byte[]> packet = _inbox.Dequeue();
            sender = packet.Key;
            data.Load(packet.Value);
            return packet.Value.Length;
        }

        internal void Deliver(NetworkGamer sender, byte[] data)
        {
            _inbox.Enqueue(new KeyValuePair<NetworkGamer, byte[]>(sender, data));
        }
    }
}
