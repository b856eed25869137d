/*
 * Sends the ID of the animation the sending player started, as a single int. Send stores it in a
 * lazily made shared instance and DoSend carries it.
 */
using Microsoft.Xna.Framework.Net;
using DRARAVAN.Avatars;
using DRARAVAN.Net;

namespace DRARAVAN.Games.AvatarSnowballFight.Network.Messages
{
    /// <summary>
    /// An animation action the sender's player started, for the other machines to play.
    /// </summary>
    public class PlayAnimationMessage : Message
    {
        private AnimationID _animID;

        static PlayAnimationMessage Instance;

        private PlayAnimationMessage()
        {
        }

        public AnimationID AnimID
        {
            get { return _animID; }
        }

        public static void Send(LocalNetworkGamer from, AnimationID animID)
        {
            if (Instance == null)
            {
                Instance = new PlayAnimationMessage();
            }
            Instance._animID = animID;
            Instance.DoSend(from);
        }

        public override SendDataOptions SendDataOptions
        {
            get { return SendDataOptions.ReliableInOrder; }
        }

        protected override void RecieveData(PacketReader reader)
        {
            // The enum travels as its int value, so both machines need the same AnimationID
            // numbering; C# casts an int outside the enum without any check or exception.
            _animID = (AnimationID)reader.ReadInt32();
        }

        protected override void SendData(PacketWriter writer)
        {
            writer.Write((int)_animID);
        }
    }
}
