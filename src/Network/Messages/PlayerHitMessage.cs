/*
 * Reports which gamer the shooter's snowball struck. It sends the hit gamer's one-byte network Id
 * from the shooter's LocalNetworkGamer, through a single reused instance.
 */
using Microsoft.Xna.Framework.Net;
using DRARAVAN.Net;

namespace DRARAVAN.Games.AvatarSnowballFight.Network.Messages
{
    /// <summary>
    /// The sender's snowball hit the gamer with this id.
    /// </summary>
    public class PlayerHitMessage : Message
    {
        private byte _hitGamerID;

        static PlayerHitMessage Instance;

        private PlayerHitMessage()
        {
        }

        public byte HitGamerID
        {
            get { return _hitGamerID; }
        }

        public static void Send(LocalNetworkGamer shooter, NetworkGamer hit)
        {
            if (Instance == null)
            {
                Instance = new PlayerHitMessage();
            }
            // NetworkGamer.Id is a byte that names a gamer within its session, so the value only
            // has meaning inside the same session it was taken from.
            Instance._hitGamerID = hit.Id;
            Instance.DoSend(shooter);
        }

        public override SendDataOptions SendDataOptions
        {
            get { return SendDataOptions.ReliableInOrder; }
        }

        protected override void RecieveData(PacketReader reader)
        {
            // One byte is read back, matching the single byte that SendData writes.
            _hitGamerID = reader.ReadByte();
        }

        protected override void SendData(PacketWriter writer)
        {
            writer.Write(_hitGamerID);
        }
    }
}
