/*
 * Sends a throw as a random seed, a shot count and a target point, rather than each snowball's
 * path. Send fills the shared instance and DoSend carries it. Seed, shots and target are written
 * and read in that order.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using DRARAVAN.Net;

namespace DRARAVAN.Games.AvatarSnowballFight.Network.Messages
{
    /// <summary>
    /// A throw by the sender's player. The seed makes every machine draw the same spread.
    /// </summary>
    public class ShootMessage : Message
    {
        private int _seed;
        private int _shots;
        private Vector3 _shootingAt;

        static ShootMessage Instance;

        private ShootMessage()
        {
        }

        public int Seed
        {
            get { return _seed; }
        }

        public int Shots
        {
            get { return _shots; }
        }

        public Vector3 ShootingAt
        {
            get { return _shootingAt; }
        }

        public static void Send(LocalNetworkGamer from, int seed, int shots, Vector3 target)
        {
            if (Instance == null)
            {
                Instance = new ShootMessage();
            }
            // Sending the seed instead of the drawn spread keeps these fields to two ints and a
            // Vector3, which is 4 + 4 + 12 = 20 bytes however many shots there are.
            Instance._seed = seed;
            Instance._shots = shots;
            Instance._shootingAt = target;
            Instance.DoSend(from);
        }

        public override SendDataOptions SendDataOptions
        {
            get { return SendDataOptions.ReliableInOrder; }
        }

        protected override void RecieveData(PacketReader reader)
        {
            // The order must mirror SendData (seed, shots, target), or the ints and the vector
            // would be read into the wrong fields.
            _seed = reader.ReadInt32();
            _shots = reader.ReadInt32();
            _shootingAt = reader.ReadVector3();
        }

        protected override void SendData(PacketWriter writer)
        {
            writer.Write(_seed);
            writer.Write(_shots);
            writer.Write(_shootingAt);
        }
    }
}
