using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using DRARAVAN.Input;
using DRARAVAN.Net;

namespace DRARAVAN.Games.AvatarSnowballFight.Network.Messages
{
    /// <summary>
    /// The sender's player as it moves: place, heading, velocity, aim pitch and the stick that
    /// picks its gait, so remote copies move, animate and spread their throws alike.
    /// </summary>
    public class PlayerUpdateMessage : Message
    {
        private Vector3 _position;
        private Quaternion _rotation;
        private Vector3 _velocity;
        private float _torsoPitch;
        private float _speedMult;
        private Vector2 _leftStick;

        static PlayerUpdateMessage Instance;

        private PlayerUpdateMessage()
        {
        }

        public static void Send(LocalNetworkGamer from, PlayerEntity player, GameController controller)
        {
            if (Instance == null)
            {
                Instance = new PlayerUpdateMessage();
            }
            Instance._position = player.LocalPosition;
            Instance._rotation = player.LocalRotation;
            Instance._velocity = player.PlayerPhysics.WorldVelocity;
            Instance._torsoPitch = player.torsoPitch;
            Instance._speedMult = player.SpeedMult;
            // While any in-game screen is over the game UI the player's pad is not read, so it stands still.
            AvatarSnowballFightGame game = AvatarSnowballFightGame.Instance;
            Instance._leftStick = game._gameUIGRoup.CurrentScreen != game._gameUI ? Vector2.Zero : controller.CurrentState.ThumbSticks.Left;
            Instance.DoSend(from);
        }

        public override SendDataOptions SendDataOptions
        {
            get { return SendDataOptions.InOrder; }
        }

        public void Apply(PlayerEntity player)
        {
            player.torsoPitch = _torsoPitch;
            player.SpeedMult = _speedMult;
            player.UpdateAnimation(_leftStick.Y, _leftStick.X, _torsoPitch);
            // Set after the gait, which may set a velocity of its own.
            player.LocalPosition = _position;
            player.LocalRotation = _rotation;
            player.PlayerPhysics.WorldVelocity = _velocity;
        }

        protected override void RecieveData(PacketReader reader)
        {
            _position = reader.ReadVector3();
            _rotation = reader.ReadQuaternion();
            _velocity = reader.ReadVector3();
            _torsoPitch = reader.ReadSingle();
            _speedMult = reader.ReadSingle();
            _leftStick = reader.ReadVector2();
        }

        protected override void SendData(PacketWriter writer)
        {
            writer.Write(_position);
            writer.Write(_rotation);
            writer.Write(_velocity);
            writer.Write(_torsoPitch);
            writer.Write(_speedMult);
            writer.Write(_leftStick);
        }
    }
}
