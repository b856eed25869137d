// Stand-in for XNA's NetworkSession: a plain in-process session; events and packets wait for Update; remote gamers exist only as tests add them.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public sealed class NetworkSession : IDisposable
    {
        private static readonly List<AvailableNetworkSession> _availableSessions = new List<AvailableNetworkSession>();
        private static AvailableNetworkSession _invitedSession;

        private readonly Queue<Action> _pending = new Queue<Action>();
        private NetworkGamer _remoteSender;
        private int _nextId;

        private NetworkSession(NetworkSessionType sessionType, int maxGamers)
        {
            SessionType = sessionType;
            MaxGamers = maxGamers;
            AllGamers = new GamerCollection<NetworkGamer>();
            LocalGamers = new GamerCollection<LocalNetworkGamer>();
            RemoteGamers = new GamerCollection<NetworkGamer>();
        }

        public static event EventHandler<InviteAcceptedEventArgs> InviteAccepted;

        public event EventHandler<GamerJoinedEventArgs> GamerJoined;

        public event EventHandler<GamerLeftEventArgs> GamerLeft;

        public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;

        public GamerCollection<NetworkGamer> AllGamers { get; private set; }

        public GamerCollection<LocalNetworkGamer> LocalGamers { get; private set; }

        public GamerCollection<NetworkGamer> RemoteGamers { get; private set; }

        public bool IsHost
        {
            get { return LocalGamers.Count > 0 && LocalGamers[0].IsHost; }
        }

        public bool IsDisposed { get; private set; }

        public int MaxGamers { get; private set; }

        public NetworkSessionType SessionType { get; private set; }

        /// <summary>
        /// A new session whose host is the first of localGamers.
        /// </summary>
        public static NetworkSession Create(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers, int maxGamers, int privateGamerSlots, NetworkSessionProperties sessionProperties)
        {
            return Open(sessionType, localGamers, maxGamers, null);
        }

        /// <summary>
        /// The registered sessions of that type (none unless a test registered some).
        /// </summary>
        public static AvailableNetworkSessionCollection Find(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers, NetworkSessionProperties searchProperties)
        {
            List<AvailableNetworkSession> found = new List<AvailableNetworkSession>();
            foreach (AvailableNetworkSession session in _availableSessions)
            {
                if (session.SessionType == sessionType)
                {
                    session.LocalGamers = new List<SignedInGamer>(localGamers);
                    found.Add(session);
                }
            }
            return new AvailableNetworkSessionCollection(found);
        }

        public static IAsyncResult BeginFind(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers, NetworkSessionProperties searchProperties, AsyncCallback callback, object asyncState)
        {
            return new AsyncOperation(() => Find(sessionType, localGamers, searchProperties), callback, asyncState);
        }

        public static AvailableNetworkSessionCollection EndFind(IAsyncResult result)
        {
            return (AvailableNetworkSessionCollection)AsyncOperation.End(result);
        }

        /// <summary>
        /// Joins a registered session (room for 8 gamers): its remote host is in the new session, and we are not host.
        /// </summary>
        public static NetworkSession Join(AvailableNetworkSession availableSession)
        {
            if (availableSession.JoinFails)
            {
                throw new NetworkSessionJoinException("The session could not be joined.");
            }
            return Open(availableSession.SessionType, availableSession.LocalGamers ?? Gamer.SignedInGamers, 8, availableSession.HostGamertag);
        }

        /// <summary>
        /// Joins the session of the last accepted invite.
        /// </summary>
        public static NetworkSession JoinInvited(IEnumerable<SignedInGamer> localGamers)
        {
            AvailableNetworkSession invited = _invitedSession;
            if (invited == null)
            {
                throw new NetworkSessionJoinException("No invite has been accepted.");
            }
            _invitedSession = null;
            invited.LocalGamers = new List<SignedInGamer>(localGamers);
            return Join(invited);
        }

        /// <summary>
        /// For tests: a session of that type hosted by a remote gamer, which Find returns from now on
        /// (a joinFails one throws NetworkSessionJoinException when joined).
        /// </summary>
        public static AvailableNetworkSession RegisterAvailableSession(NetworkSessionType sessionType, string hostGamertag, bool joinFails)
        {
            AvailableNetworkSession session = new AvailableNetworkSession(sessionType, hostGamertag, joinFails);
            _availableSessions.Add(session);
            return session;
        }

        /// <summary>
        /// For tests: forgets every registered session.
        /// </summary>
        public static void ClearAvailableSessions()
        {
            _availableSessions.Clear();
        }

        /// <summary>
        /// For tests: the gamer accepts an invite to that session; raises InviteAccepted, and JoinInvited then joins it.
        /// </summary>
        public static void AcceptInvite(SignedInGamer gamer, AvailableNetworkSession session)
        {
            _invitedSession = session;
            if (InviteAccepted != null)
            {
                InviteAccepted(null, new InviteAcceptedEventArgs(gamer));
            }
        }

        /// <summary>
        /// For tests: a remote gamer joins (it is in AllGamers now; GamerJoined comes at the next Update);
        /// Message.ReceivedBy reads the packets it gets.
        /// </summary>
        public NetworkGamer AddRemoteGamer(string gamertag)
        {
            return AddGamer(new NetworkGamer(gamertag, false));
        }

        /// <summary>
        /// For tests: a remote gamer leaves at the next Update, which raises GamerLeft.
        /// </summary>
        public void RemoveRemoteGamer(NetworkGamer gamer)
        {
            _pending.Enqueue(() =>
            {
                AllGamers.List.Remove(gamer);
                RemoteGamers.List.Remove(gamer);
                if (GamerLeft != null)
                {
                    GamerLeft(this, new GamerLeftEventArgs(gamer));
                }
            });
        }

        /// <summary>
        /// For tests: whatever local gamers send while send runs goes out as sent by that remote gamer,
        /// so a test can send the game's own messages as a remote player.
        /// </summary>
        public void SendAsRemoteGamer(NetworkGamer gamer, Action send)
        {
            _remoteSender = gamer;
            try
            {
                send();
            }
            finally
            {
                _remoteSender = null;
            }
        }

        /// <summary>
        /// For tests: the session ends at the next Update, which raises SessionEnded.
        /// </summary>
        public void EndSession(NetworkSessionEndReason reason)
        {
            _pending.Enqueue(() =>
            {
                if (SessionEnded != null)
                {
                    SessionEnded(this, new NetworkSessionEndedEventArgs(reason));
                }
            });
        }

        public NetworkGamer FindGamerById(byte gamerId)
        {
            foreach (NetworkGamer gamer in AllGamers)
            {
                if (gamer.Id == gamerId)
                {
                    return gamer;
                }
            }
            return null;
        }

        public void StartGame()
        {
        }

        /// <summary>
        /// Delivers the packets and raises the events queued since the last Update, in order.
        /// </summary>
        public void Update()
        {
            for (int count = _pending.Count; count > 0 && !IsDisposed; count--)
            {
                _pending.Dequeue()();
            }
        }

        public void Dispose()
        {
            IsDisposed = true;
        }

        internal void Send(NetworkGamer sender, byte[] data)
        {
            NetworkGamer from = _remoteSender ?? sender;
            _pending.Enqueue(() =>
            {
                foreach (NetworkGamer gamer in AllGamers)
                {
                    gamer.Deliver(from, data);
                }
            });
        }

        private static NetworkSession Open(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers, int maxGamers, string remoteHost)
        {
            NetworkSession session = new NetworkSession(sessionType, maxGamers);
            if (remoteHost != null)
            {
                session.AddGamer(new NetworkGamer(remoteHost, true));
            }
            foreach (SignedInGamer gamer in localGamers)
            {
                session.AddGamer(new LocalNetworkGamer(session, gamer, remoteHost == null && session.LocalGamers.Count == 0));
            }
            return session;
        }

        private NetworkGamer AddGamer(NetworkGamer gamer)
        {
            gamer.Id = (byte)_nextId++;
            AllGamers.List.Add(gamer);
            if (gamer.IsLocal)
            {
                LocalGamers.List.Add((LocalNetworkGamer)gamer);
            }
            else
            {
                RemoteGamers.List.Add(gamer);
            }
            _pending.Enqueue(() =>
            {
                if (GamerJoined != null)
                {
                    GamerJoined(this, new GamerJoinedEventArgs(gamer));
                }
            });
            return gamer;
        }
    }
}
