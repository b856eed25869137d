/*
 * Carries the local player's avatar description bytes to the other machines. Send fills one shared
 * instance from the game's player and hands it to DoSend. SendData writes a length and then the
 * bytes, and RecieveData reads them back in that same order.
 */
using Microsoft.Xna.Framework.Net;
using DRARAVAN.Net;

namespace DRARAVAN.Games.AvatarSnowballFight.Network.Messages
{
    /// <summary>
    /// The local player's avatar description, so the other machines can show its avatar.
    /// </summary>
    public class AvatarDescriptionMessage : Message
    {
        private byte[] _avatarDescriptionData;

        /// <summary>
        /// A single instance is made on first use and reused by every Send, so each Send overwrites
        /// the bytes the last one carried.
        /// </summary>
        static AvatarDescriptionMessage Instance;

        private AvatarDescriptionMessage()
        {
        }

        public byte[] AvatarDescriptionData
        {
            get { return _avatarDescriptionData; }
        }

        public static void Send(LocalNetworkGamer from)
        {
            if (Instance == null)
            {
                Instance = new AvatarDescriptionMessage();
            }
            // The bytes are read from the game's player at the moment of sending; if the
            // description or its bytes are null, this line or SendData throws a
            // NullReferenceException.
            Instance._avatarDescriptionData = AvatarSnowballFightGame.Instance._player.Description.Description;
            Instance.DoSend(from);
        }

        public override SendDataOptions SendDataOptions
        {
            get { return SendDataOptions.ReliableInOrder; }
        }

        protected override void RecieveData(PacketReader reader)
        {
            // The length prefix sizes the byte read; for example, a 1000-byte description travels
            // as the int 1000 followed by 1000 bytes.
            _avatarDescriptionData = reader.ReadBytes(reader.ReadInt32());
        }

        protected override void SendData(PacketWriter writer)
        {
            writer.Write(_avatarDescriptionData.Length);
            writer.Write(_avatarDescriptionData);
        }
    }
}
