using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using DRARAVAN.Net;

namespace DRARAVAN.Games.AvatarSnowballFight.Network.Messages
{
    /// <summary>
    /// Tells every machine about an item the host has placed: its type, id, remaining life and
    /// position.
    /// </summary>
    public class ItemCreatedMessage : Message
    {
        private GameItemTypes _itemType;
        private int _itemID;
        private TimeSpan _lifeTime;
        private Vector3 _position;

        static ItemCreatedMessage Instance;

        private ItemCreatedMessage()
        {
        }

        public static void Send(LocalNetworkGamer from, GameItemEntity item)
        {
            if (Instance == null)
            {
                Instance = new ItemCreatedMessage();
            }
            Instance._itemType = item.ItemType;
            Instance._itemID = item.ID;
            Instance._lifeTime = item.LifeTime;
            Instance._position = item.LocalPosition;
            Instance.DoSend(from);
        }

        public override SendDataOptions SendDataOptions
        {
            get { return SendDataOptions.ReliableInOrder; }
        }

        /// <summary>
        /// Builds the item from the pools with the sender's id. The caller drops it when the id is
        /// already known, as on the sender's own echo.
        /// </summary>
        public GameItemEntity CreateItem()
        {
            GameItemEntity item;
            if (_itemType == GameItemTypes.DummyAvatar)
            {
                item = DummyAvatar.Create(AvatarSnowballFightGame.Instance._rand, _itemID, _lifeTime);
            }
            else
            {
                item = Powerup.Create(_itemType, _itemID, _lifeTime);
            }
            item.LocalPosition = _position;
            item.OnCreated();
            return item;
        }

        protected override void RecieveData(PacketReader reader)
        {
            _itemType = (GameItemTypes)reader.ReadInt32();
            _itemID = reader.ReadInt32();
            _lifeTime = TimeSpan.FromSeconds(reader.ReadDouble());
            _position = reader.ReadVector3();
        }

        protected override void SendData(PacketWriter writer)
        {
            writer.Write((int)_itemType);
            writer.Write(_itemID);
            writer.Write(_lifeTime.TotalSeconds);
            writer.Write(_position);
        }
    }
}
