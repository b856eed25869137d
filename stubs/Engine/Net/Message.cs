// Stand-in for the in-house engine's network message base (DRARAVAN.Net): type ids, sending, and rebuilding received messages.
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework.Net;

namespace DRARAVAN.Net
{
    public abstract class Message
    {
        /// <summary>
        /// Registered message types sorted by full name; a type's id is its index, the same on every machine.
        /// </summary>
        private static readonly List<Type> _types = new List<Type>();
        private static readonly PacketWriter _writer = new PacketWriter();

        protected Message()
        {
        }

        public abstract SendDataOptions SendDataOptions { get; }

        /// <summary>
        /// The gamer who sent a received message.
        /// </summary>
        public NetworkGamer Sender { get; private set; }

        public static void Register(Type type)
        {
            if (!_types.Contains(type))
            {
                _types.Add(type);
                _types.Sort((a, b) => string.CompareOrdinal(a.FullName, b.FullName));
            }
        }

        /// <summary>
        /// Registers every concrete Message subclass of the assembly (calling it again is harmless).
        /// </summary>
        public static void RegisterAll(Assembly assembly)
        {
            foreach (Type type in assembly.GetTypes())
            {
                if (type.IsSubclassOf(typeof(Message)) && !type.IsAbstract)
                {
                    Register(type);
                }
            }
        }

        /// <summary>
        /// Reads the type id, builds that message through its private parameterless constructor and
        /// lets it read the rest of the packet.
        /// </summary>
        internal static Message Read(PacketReader reader, NetworkGamer sender)
        {
            Message message = (Message)Activator.CreateInstance(_types[reader.ReadUInt16()], true);
            message.RecieveData(reader);
            message.Sender = sender;
            return message;
        }

        /// <summary>
        /// For tests: the messages a remote gamer of the stand-in session has received since last asked, in order.
        /// </summary>
        public static List<Message> ReceivedBy(NetworkGamer gamer)
        {
            List<Message> messages = new List<Message>();
            PacketReader reader = new PacketReader();
            NetworkGamer sender;
            while (gamer.Receive(reader, out sender) > 0)
            {
                messages.Add(Read(reader, sender));
            }
            return messages;
        }

        protected abstract void RecieveData(PacketReader reader);

        protected abstract void SendData(PacketWriter writer);

        /// <summary>
        /// Sends the type id and the message's data from that gamer to every gamer in the session.
        /// </summary>
        protected void DoSend(LocalNetworkGamer from)
        {
            int id = _types.IndexOf(GetType());
            if (id < 0)
            {
                throw new InvalidOperationException(GetType().FullName + " is not a registered message type.");
            }
            _writer.Write((ushort)id);
            SendData(_writer);
            from.SendData(_writer, SendDataOptions);
        }
    }
}
