// Stand-in for the AppWarp Unity client (com.shephertz.app42.gaming.multiplayer.client.WarpClient and
// its result codes and connection states). An in-process client: no socket, no address is contacted.
// Rooms, lobby and users live in static memory shared by every client in the process; each call answers
// the client's registered listeners on its next Update (callbacks arrive on the main thread one frame
// later, as the network client's do). Chat and updates reach every client subscribed to the room,
// the sender included. The static Server* members let a test act as the room's server logic.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
using com.shephertz.app42.gaming.multiplayer.client.command;
using com.shephertz.app42.gaming.multiplayer.client.events;
using com.shephertz.app42.gaming.multiplayer.client.listener;
using com.shephertz.app42.gaming.multiplayer.client.message;
using com.shephertz.app42.gaming.multiplayer.client.transformer;
using com.shephertz.app42.unity.wrapper;

namespace com.shephertz.app42.gaming.multiplayer.client
{
    public class WarpClient : MonoBehaviour
    {
        static WarpClient instance;
        static string apiKey;
        static string host;
        static int port;
        static int recoveryAllowance;

        // Test hook standing for the room's server logic: called with (roomId, sender, message,
        // isUpdate) for each chat (isUpdate false) and update (true, UTF-8 text) a client sends to
        // its room; returning false keeps it from being broadcast.
        public static Func<string, string, string, bool, bool> RoomLogic;

        readonly Dictionary<Type, List<object>> listeners = new Dictionary<Type, List<object>>();
        readonly List<Action> pending = new List<Action>();
        internal string userName;
        internal int state = ConnectionState.DISCONNECTED;
        internal Room joined;
        internal readonly HashSet<string> subscribed = new HashSet<string>();
        internal bool inLobby;
        internal bool lobbySubscribed;
        float droppedAt;

        /// <summary>
        /// The key, host and port are only stored and nothing reads them; the real client uses them
        /// to reach and authenticate with the server.
        /// </summary>
        public static void initialize(string key, string hostAddress, int hostPort)
        {
            apiKey = key;
            host = hostAddress;
            port = hostPort;
        }

        public static WarpClient GetInstance()
        {
            if (instance == null)
                instance = new GameObject("WarpClient").AddComponent<WarpClient>();
            return instance;
        }

        public static void setRecoveryAllowance(int seconds)
        {
            recoveryAllowance = seconds;
        }

        /// <summary>
        /// Unity calls this each frame on the object GetInstance creates; the real client is not a
        /// component, and the game calls its Update itself for callbacks to arrive.
        /// </summary>
        void Update()
        {
            int n = pending.Count;
            for (int i = 0; i < n && pending.Count > 0; i++)
            {
                Action a = pending[0];
                pending.RemoveAt(0);
                a();
            }
        }

        // The object going away drops its connection: the room and lobby see the user leave.
        void OnDestroy()
        {
            if (userName != null)
                EndSession();
        }

        void Listen(Type role, object listener)
        {
            List<object> list;
            if (!listeners.TryGetValue(role, out list))
                listeners[role] = list = new List<object>();
            if (!list.Contains(listener))
                list.Add(listener);
        }

        internal void Tell<T>(Action<T> call)
        {
            pending.Add(() =>
            {
                List<object> list;
                if (listeners.TryGetValue(typeof(T), out list))
                    foreach (object l in list.ToArray())
                        call((T)l);
            });
        }

        public void AddConnectionRequestListener(ConnectionRequestListener l) { Listen(typeof(ConnectionRequestListener), l); }
        public void AddLobbyRequestListener(LobbyRequestListener l) { Listen(typeof(LobbyRequestListener), l); }
        public void AddZoneRequestListener(ZoneRequestListener l) { Listen(typeof(ZoneRequestListener), l); }
        public void AddRoomRequestListener(RoomRequestListener l) { Listen(typeof(RoomRequestListener), l); }
        public void AddChatRequestListener(ChatRequestListener l) { Listen(typeof(ChatRequestListener), l); }
        public void AddUpdateRequestListener(UpdateRequestListener l) { Listen(typeof(UpdateRequestListener), l); }
        public void AddNotificationListener(NotifyListener l) { Listen(typeof(NotifyListener), l); }

        public int GetConnectionState()
        {
            return state;
        }

        byte Online()
        {
            return state == ConnectionState.CONNECTED ? WarpResponseResultCode.SUCCESS : WarpResponseResultCode.CONNECTION_ERROR;
        }

        // Every other connected client that passes the test gets the notification (a dropped one
        // misses it).
        void NotifyOthers(Func<WarpClient, bool> test, Action<NotifyListener> call)
        {
            foreach (WarpClient c in Zone.Clients.ToArray())
                if (!ReferenceEquals(c, this) && c.state == ConnectionState.CONNECTED && test(c))
                    c.Tell(call);
        }

        static void NotifyRoom(string roomId, Action<NotifyListener> call)
        {
            foreach (WarpClient c in Zone.Clients.ToArray())
                if (c.state == ConnectionState.CONNECTED && c.subscribed.Contains(roomId))
                    c.Tell(call);
        }

        /// <summary>
        /// authData is ignored here; the real client sends it to the server for custom
        /// authentication.
        /// </summary>
        public void Connect(string user, string authData)
        {
            byte r = WarpResponseResultCode.SUCCESS;
            if (string.IsNullOrEmpty(user) || state == ConnectionState.CONNECTED)
                r = WarpResponseResultCode.BAD_REQUEST;
            else if (Zone.Clients.Exists(c => c.userName == user))
                r = WarpResponseResultCode.AUTH_ERROR;
            else
            {
                userName = user;
                state = ConnectionState.CONNECTED;
                Zone.Clients.Add(this);
            }
            Tell<ConnectionRequestListener>(l => l.onConnectDone(new ConnectEvent(r)));
        }

        // Resumes a dropped session within the recovery allowance; after it the server has ended
        // the session (the room and lobby saw the user leave) and the recovery fails.
        public void RecoverConnection()
        {
            byte r = userName == null ? WarpResponseResultCode.BAD_REQUEST : WarpResponseResultCode.SUCCESS_RECOVERED;
            if (userName != null && state != ConnectionState.CONNECTED && Time.realtimeSinceStartup - droppedAt > recoveryAllowance)
            {
                EndSession();
                r = WarpResponseResultCode.CONNECTION_ERROR;
            }
            else if (userName != null)
                state = ConnectionState.CONNECTED;
            Tell<ConnectionRequestListener>(l => l.onConnectDone(new ConnectEvent(r)));
        }

        void EndSession()
        {
            if (joined != null)
                ExitRoom();
            if (inLobby)
                ExitLobby();
            subscribed.Clear();
            lobbySubscribed = false;
            Zone.Clients.Remove(this);
            userName = null;
            state = ConnectionState.DISCONNECTED;
        }

        public void Disconnect()
        {
            EndSession();
            Tell<ConnectionRequestListener>(l => l.onDisconnectDone(new ConnectEvent(WarpResponseResultCode.SUCCESS)));
        }

        public void JoinLobby()
        {
            byte r = Online();
            if (r == WarpResponseResultCode.SUCCESS && joined != null)
                r = WarpResponseResultCode.BAD_REQUEST;
            if (r == WarpResponseResultCode.SUCCESS && !inLobby)
            {
                inLobby = true;
                string user = userName;
                NotifyOthers(c => c.lobbySubscribed, l => l.onUserJoinedLobby(new LobbyData(), user));
            }
            Tell<LobbyRequestListener>(l => l.onJoinLobbyDone(new LobbyEvent(r)));
        }

        void ExitLobby()
        {
            inLobby = false;
            string user = userName;
            NotifyOthers(c => c.lobbySubscribed, l => l.onUserLeftLobby(new LobbyData(), user));
        }

        public void LeaveLobby()
        {
            byte r = Online();
            if (r == WarpResponseResultCode.SUCCESS && !inLobby)
                r = WarpResponseResultCode.BAD_REQUEST;
            if (r == WarpResponseResultCode.SUCCESS)
                ExitLobby();
            Tell<LobbyRequestListener>(l => l.onLeaveLobbyDone(new LobbyEvent(r)));
        }

        public void SubscribeLobby()
        {
            byte r = Online();
            lobbySubscribed |= r == WarpResponseResultCode.SUCCESS;
            Tell<LobbyRequestListener>(l => l.onSubscribeLobbyDone(new LobbyEvent(r)));
        }

        public void UnsubscribeLobby()
        {
            byte r = Online();
            lobbySubscribed = false;
            Tell<LobbyRequestListener>(l => l.onUnSubscribeLobbyDone(new LobbyEvent(r)));
        }

        public void GetLiveLobbyInfo()
        {
            byte r = Online();
            string[] users = r == WarpResponseResultCode.SUCCESS
                ? Zone.Clients.FindAll(c => c.inLobby).ConvertAll(c => c.userName).ToArray() : null;
            Tell<LobbyRequestListener>(l => l.onGetLiveLobbyInfoDone(new LiveRoomInfoEvent(r, null, users, null)));
        }

        public void CreateRoom(string name, string owner, int maxUsers, Dictionary<string, object> tableProperties)
        {
            byte r = Online();
            RoomData data = null;
            if (r == WarpResponseResultCode.SUCCESS)
            {
                Room room = new Room((Zone.NextRoomId++).ToString(CultureInfo.InvariantCulture), name, owner, maxUsers, tableProperties);
                // No onRoomCreated reaches lobby subscribers here, unlike the real server.
                Zone.Rooms.Add(room);
                data = room.Data;
            }
            Tell<ZoneRequestListener>(l => l.onCreateRoomDone(new RoomEvent(r, data)));
        }

        public void JoinRoom(string roomId)
        {
            Join(Zone.Rooms.Find(x => x.id == roomId));
        }

        public void JoinRoomWithProperties(Dictionary<string, object> tableProperties)
        {
            Join(Zone.Rooms.Find(x => x.Matches(tableProperties)));
        }

        void Join(Room room)
        {
            byte r = Online();
            if (r == WarpResponseResultCode.SUCCESS && (room == null || room.users.Count >= room.maxUsers))
                r = WarpResponseResultCode.RESOURCE_NOT_FOUND;
            else if (r == WarpResponseResultCode.SUCCESS && joined != null)
                r = WarpResponseResultCode.BAD_REQUEST;
            if (r == WarpResponseResultCode.SUCCESS)
            {
                if (inLobby)
                    ExitLobby();
                joined = room;
                room.users.Add(userName);
                string user = userName;
                NotifyOthers(c => c.subscribed.Contains(room.id), l => l.onUserJoinedRoom(room.Data, user));
            }
            RoomData data = room == null ? null : room.Data;
            Tell<RoomRequestListener>(l => l.onJoinRoomDone(new RoomEvent(r, data)));
        }

        void ExitRoom()
        {
            Room room = joined;
            joined = null;
            room.users.Remove(userName);
            string user = userName;
            NotifyOthers(c => c.subscribed.Contains(room.id), l => l.onUserLeftRoom(room.Data, user));
            if (room.users.Count == 0)
                Zone.Rooms.Remove(room);
        }

        public void LeaveRoom(string roomId)
        {
            byte r = Online();
            RoomData data = joined == null ? null : joined.Data;
            if (r == WarpResponseResultCode.SUCCESS && (joined == null || joined.id != roomId))
                r = WarpResponseResultCode.BAD_REQUEST;
            if (r == WarpResponseResultCode.SUCCESS)
                ExitRoom();
            Tell<RoomRequestListener>(l => l.onLeaveRoomDone(new RoomEvent(r, data)));
        }

        public void SubscribeRoom(string roomId)
        {
            byte r = Online();
            Room room = Zone.Rooms.Find(x => x.id == roomId);
            if (r == WarpResponseResultCode.SUCCESS && room == null)
                r = WarpResponseResultCode.RESOURCE_NOT_FOUND;
            if (r == WarpResponseResultCode.SUCCESS)
                subscribed.Add(roomId);
            RoomData data = room == null ? null : room.Data;
            Tell<RoomRequestListener>(l => l.onSubscribeRoomDone(new RoomEvent(r, data)));
        }

        public void UnsubscribeRoom(string roomId)
        {
            byte r = Online();
            if (r == WarpResponseResultCode.SUCCESS && !subscribed.Remove(roomId ?? ""))
                r = WarpResponseResultCode.BAD_REQUEST;
            Tell<RoomRequestListener>(l => l.onUnSubscribeRoomDone(new RoomEvent(r, new RoomData(roomId))));
        }

        public void GetLiveRoomInfo(string roomId)
        {
            byte r = Online();
            Room room = Zone.Rooms.Find(x => x.id == roomId);
            if (r == WarpResponseResultCode.SUCCESS && room == null)
                r = WarpResponseResultCode.RESOURCE_NOT_FOUND;
            LiveRoomInfoEvent e = r == WarpResponseResultCode.SUCCESS
                ? new LiveRoomInfoEvent(r, room.Data, room.users.ToArray(), new Dictionary<string, object>(room.properties))
                : new LiveRoomInfoEvent(r, null, null, null);
            Tell<RoomRequestListener>(l => l.onGetLiveRoomInfoDone(e));
        }

        public void SendChat(string message)
        {
            byte r = Online();
            if (r == WarpResponseResultCode.SUCCESS && joined == null)
                r = WarpResponseResultCode.BAD_REQUEST;
            if (r == WarpResponseResultCode.SUCCESS && (RoomLogic == null || RoomLogic(joined.id, userName, message, false)))
                ServerSendChat(joined.id, userName, message);
            Tell<ChatRequestListener>(l => l.onSendChatDone(r));
        }

        public void SendUpdatePeers(byte[] update)
        {
            byte r = Online();
            if (r == WarpResponseResultCode.SUCCESS && joined == null)
                r = WarpResponseResultCode.BAD_REQUEST;
            if (r == WarpResponseResultCode.SUCCESS && (RoomLogic == null || RoomLogic(joined.id, userName, Encoding.UTF8.GetString(update), true)))
                ServerSendUpdate(joined.id, update);
            Tell<UpdateRequestListener>(l => l.onSendUpdateDone(r));
        }

        public void sendPrivateChat(string toUser, string message)
        {
            byte r = Online();
            if (r == WarpResponseResultCode.SUCCESS && !ServerSendPrivateChat(toUser, userName, message))
                r = WarpResponseResultCode.RESOURCE_NOT_FOUND;
            Tell<ChatRequestListener>(l => l.onSendPrivateChatDone(r));
        }

        // A turn-based move: the room's subscribers are told the move was completed.
        public void sendMove(string moveData)
        {
            // moveData is dropped, the move is not checked against whose turn it is, and the
            // sender gets no onSendMoveDone; the real client answers its turn-based listener and
            // the server passes the move data to subscribers.
            if (Online() == WarpResponseResultCode.SUCCESS && joined != null)
                NotifyRoom(joined.id, l => l.onMoveCompleted(new MoveEvent()));
        }

        public void SetCustomUserData(string userName, string customData)
        {
            byte r = Online();
            if (r == WarpResponseResultCode.SUCCESS)
                Zone.UserData[userName] = customData;
            // The event is empty and carries no result, even when offline; the real event gives
            // the result code and the user's name and data.
            Tell<ZoneRequestListener>(l => l.onSetCustomUserDataDone(new LiveUserInfoEvent()));
        }

        // No zone-side functions exist in-process: the call is answered and does nothing.
        public void invokeZoneRPC(string function, params object[] args)
        {
            Tell<ZoneRequestListener>(l => l.onInvokeZoneRPCDone(new RPCEvent()));
        }

        // ---- Test API: the room's server side. ----

        // Chat as the server (or any sender) sends it: onChatReceived on every client subscribed to the room.
        public static void ServerSendChat(string roomId, string sender, string message)
        {
            NotifyRoom(roomId, l => l.onChatReceived(new ChatEvent(message)));
        }

        // An update: onUpdatePeersReceived on every client subscribed to the room.
        public static void ServerSendUpdate(string roomId, byte[] update)
        {
            NotifyRoom(roomId, l => l.onUpdatePeersReceived(new UpdateEvent(update)));
        }

        // A private chat to a connected user: onPrivateChatReceived; false if the user is not online.
        public static bool ServerSendPrivateChat(string toUser, string sender, string message)
        {
            WarpClient to = Zone.Clients.Find(c => c.userName == toUser && c.state == ConnectionState.CONNECTED);
            if (to == null)
                return false;
            to.Tell<NotifyListener>(l => l.onPrivateChatReceived(sender, message));
            return true;
        }

        // A dropped connection, as a lost network gives it: the user's client is told
        // CONNECTION_ERROR_RECOVERABLE and misses what is said until RecoverConnection resumes the
        // session, which keeps its room and lobby for the recovery allowance.
        public static void ServerDropConnection(string user)
        {
            WarpClient c = Zone.Clients.Find(x => x.userName == user);
            c.state = ConnectionState.DISCONNECTED;
            c.droppedAt = Time.realtimeSinceStartup;
            c.Tell<ConnectionRequestListener>(l => l.onConnectDone(new ConnectEvent(WarpResponseResultCode.CONNECTION_ERROR_RECOVERABLE)));
        }

        // Forgets all rooms, custom user data and the RoomLogic hook; clients stay connected, outside any room.
        public static void ServerReset()
        {
            Zone.Rooms.Clear();
            Zone.UserData.Clear();
            RoomLogic = null;
            foreach (WarpClient c in Zone.Clients)
            {
                c.joined = null;
                c.subscribed.Clear();
            }
        }
    }
}

namespace com.shephertz.app42.gaming.multiplayer.client.command
{
    public static class WarpResponseResultCode
    {
        public const byte SUCCESS = 0;
        public const byte AUTH_ERROR = 1;
        public const byte RESOURCE_NOT_FOUND = 2;
        public const byte RESOURCE_MOVED = 3;
        public const byte BAD_REQUEST = 4;
        public const byte CONNECTION_ERROR = 5;
        public const byte UNKNOWN_ERROR = 6;
        public const byte RESULT_SIZE_ERROR = 7;
        public const byte SUCCESS_RECOVERED = 8;
        public const byte CONNECTION_ERROR_RECOVERABLE = 9;
    }
}

namespace com.shephertz.app42.unity.wrapper
{
    /// <summary>
    /// The real client also has states such as connecting and disconnecting; this stub's client
    /// only switches between these two, at once.
    /// </summary>
    public static class ConnectionState
    {
        public const int DISCONNECTED = 0;
        public const int CONNECTED = 2;
    }
}

namespace com.shephertz.app42.gaming.multiplayer.client.message
{
    // A room kept in memory by the stand-in's zone.
    internal class Room
    {
        public readonly string id;
        public readonly string name;
        public readonly string owner;
        public readonly int maxUsers;
        public readonly Dictionary<string, object> properties;
        public readonly List<string> users = new List<string>();

        public Room(string id, string name, string owner, int maxUsers, Dictionary<string, object> properties)
        {
            this.id = id;
            this.name = name;
            this.owner = owner;
            this.maxUsers = maxUsers;
            this.properties = properties == null ? new Dictionary<string, object>() : new Dictionary<string, object>(properties);
        }

        public RoomData Data
        {
            get { return new RoomData(id); }
        }

        // Free and holding every asked property with an equal value (compared as invariant text).
        public bool Matches(Dictionary<string, object> asked)
        {
            if (users.Count >= maxUsers)
                return false;
            foreach (KeyValuePair<string, object> kv in asked)
            {
                object v;
                if (!properties.TryGetValue(kv.Key, out v)
                    || Convert.ToString(v, CultureInfo.InvariantCulture) != Convert.ToString(kv.Value, CultureInfo.InvariantCulture))
                    return false;
            }
            return true;
        }
    }
}

namespace com.shephertz.app42.gaming.multiplayer.client.transformer
{
    // The zone's shared state: connected clients, rooms (in creation order), custom user data.
    internal static class Zone
    {
        public static readonly List<WarpClient> Clients = new List<WarpClient>();
        public static readonly List<Room> Rooms = new List<Room>();
        public static readonly Dictionary<string, string> UserData = new Dictionary<string, string>();
        public static int NextRoomId = 1;
    }
}
