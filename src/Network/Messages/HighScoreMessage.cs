/*
 * Sends a high-score table over a network session and rebuilds it on receipt. Send keeps one
 * lazily created message object, points it at the caller's table and sends it reliably and in
 * order. On the receiving side, RecieveData loads the table from the packet into a fresh
 * ASFHighScoreManager.
 */
using System.Linq;
using Microsoft.Xna.Framework.Net;
using DRARAVAN.Net;
using DRARAVAN.Net.Messages;
using DRARAVAN;

namespace DRARAVAN.Games.AvatarSnowballFight.Network.Messages
{
    public class HighScoreMessage : Message
    {
        /// <summary>
        /// Created on the first Send and reused for every send after that.
        /// </summary>
        private static HighScoreMessage Instance;

        public ASFHighScoreManager HighScores = new ASFHighScoreManager();

        private HighScoreMessage()
        {
        }

        public static void Send(LocalNetworkGamer from, ASFHighScoreManager highScores)
        {
            if (Instance == null)
            {
                Instance = new HighScoreMessage();
            }

            // Holds a reference to the caller's table rather than a copy, so SendData writes the
            // table's contents as they are at send time.
            Instance.HighScores = highScores;
            Instance.DoSend(from);
        }

        public override SendDataOptions SendDataOptions
        {
            get { return SendDataOptions.Reliable | SendDataOptions.InOrder; }
        }

        protected override void RecieveData(PacketReader reader)
        {
            // Replaces the table with a new one before loading, so no entries from an earlier
            // message carry over.
            HighScores = new ASFHighScoreManager();
            HighScores.Load(reader);
        }

        protected override void SendData(PacketWriter writer)
        {
            HighScores.Save(writer);
        }
    }
}
