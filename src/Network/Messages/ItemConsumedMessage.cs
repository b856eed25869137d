/*
 * Sends an item's ID and a consumed flag to the other machines. Send copies both values into a
 * single reused instance before DoSend. The two fields travel as an int and then a bool, in the
 * same order when writing and reading.
 */
using Microsoft.Xna.Framework.Net;
using DRARAVAN.Net;

namespace DRARAVAN.Games.AvatarSnowballFight.Network.Messages
{
    /// <summary>
    /// Removes an item on every machine: consumed by the sender's player (touched or shot), or
    /// simply gone (expired, or a snowman cleared away).
    /// </summary>
    public class ItemConsumedMessage : Message
    {
        private int _itemID;
        private bool _consumed;

        /// <summary>
        /// Created on first use and shared by every Send; each call overwrites both fields before
        /// sending.
        /// </summary>
        static ItemConsumedMessage Instance;

        private ItemConsumedMessage()
        {
        }

        public int ItemID
        {
            get { return _itemID; }
        }

        public bool Consumed
        {
            get { return _consumed; }
        }

        public static void Send(LocalNetworkGamer from, GameItemEntity item, bool consumed)
        {
            if (Instance == null)
            {
                Instance = new ItemConsumedMessage();
            }
            // Only the item's ID goes on the wire, never the item object itself, so a receiver can
            // only name the item by this number.
            Instance._itemID = item.ID;
            Instance._consumed = consumed;
            Instance.DoSend(from);
        }

        public override SendDataOptions SendDataOptions
        {
            get { return SendDataOptions.ReliableInOrder; }
        }

        protected override void RecieveData(PacketReader reader)
        {
            // Reads in the exact order SendData writes, the int ID first and then the bool;
            // changing one side without the other garbles every later field.
            _itemID = reader.ReadInt32();
            _consumed = reader.ReadBoolean();
        }

        protected override void SendData(PacketWriter writer)
        {
            writer.Write(_itemID);
            writer.Write(_consumed);
        }
    }
}
