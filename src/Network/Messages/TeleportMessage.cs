/*
 * Moves a player. Send fills the reused instance with a position, a rotation and a leave-effect
 * flag, and DoSend carries them. Apply later puts these values on a given PlayerEntity. The fields
 * are written and read in the order position, rotation, flag.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using DRARAVAN.Net;

namespace DRARAVAN.Games.AvatarSnowballFight.Network.Messages
{
    /// <summary>
    /// Moves the sender's player to a new place and heading on every machine, its own included.
    /// </summary>
    public class TeleportMessage : Message
    {
        private Vector3 _position;
        private Quaternion _rotation;
        private bool _playLeaveEffect;

        static TeleportMessage Instance;

        private TeleportMessage()
        {
        }

        public static void Send(LocalNetworkGamer from, Vector3 position, Quaternion rotation, bool playLeaveEffect)
        {
            if (Instance == null)
            {
                Instance = new TeleportMessage();
            }
            Instance._position = position;
            Instance._rotation = rotation;
            Instance._playLeaveEffect = playLeaveEffect;
            Instance.DoSend(from);
        }

        public override SendDataOptions SendDataOptions
        {
            get { return SendDataOptions.ReliableInOrder; }
        }

        /// <summary>
        /// Apply changes only the player it is given and sends nothing, using whatever values this
        /// instance last received or was filled with.
        /// </summary>
        public void Apply(PlayerEntity player)
        {
            // The leave effect plays where the player was, before it moves.
            if (_playLeaveEffect)
            {
                player.PlayTeleportEffect(AvatarSnowballFightGame.Instance._environment);
            }
            player.LocalPosition = _position;
            player.LocalRotation = _rotation;
            // Velocity is cleared so that the player's old motion does not carry on from the new
            // place after the jump.
            player.PlayerPhysics.LocalVelocity = Vector3.Zero;
        }

        protected override void RecieveData(PacketReader reader)
        {
            _position = reader.ReadVector3();
            _rotation = reader.ReadQuaternion();
            _playLeaveEffect = reader.ReadBoolean();
        }

        protected override void SendData(PacketWriter writer)
        {
            // Payload order and size: Vector3 (12 bytes), Quaternion (16 bytes) and bool (1 byte),
            // 29 bytes in all, read back in the same order.
            writer.Write(_position);
            writer.Write(_rotation);
            writer.Write(_playLeaveEffect);
        }
    }
}
