// Stand-in for the AppWarp client's event objects (com.shephertz.app42.gaming.multiplayer.client.events):
// what the listeners receive, with the getters the game reads.
using System.Collections.Generic;

namespace com.shephertz.app42.gaming.multiplayer.client.events
{
    public class ConnectEvent
    {
        readonly byte result;

        public ConnectEvent(byte result)
        {
            this.result = result;
        }

        public byte getResult()
        {
            return result;
        }
    }

    public class LobbyEvent
    {
        readonly byte result;

        public LobbyEvent(byte result)
        {
            this.result = result;
        }

        public byte getResult()
        {
            return result;
        }
    }

    /// <summary>
    /// Only the id is kept; the real RoomData also gives the room's name, owner and maximum number
    /// of users.
    /// </summary>
    public class RoomData
    {
        readonly string id;

        public RoomData(string id)
        {
            this.id = id;
        }

        public string getId()
        {
            return id;
        }
    }

    public class RoomEvent
    {
        readonly byte result;
        readonly RoomData data;

        public RoomEvent(byte result, RoomData data)
        {
            this.result = result;
            this.data = data;
        }

        public byte getResult()
        {
            return result;
        }

        public RoomData getData()
        {
            return data;
        }
    }

    public class LiveRoomInfoEvent : RoomEvent
    {
        readonly string[] users;
        readonly Dictionary<string, object> properties;

        public LiveRoomInfoEvent(byte result, RoomData data, string[] users, Dictionary<string, object> properties)
            : base(result, data)
        {
            this.users = users;
            this.properties = properties;
        }

        public string[] getJoinedUsers()
        {
            return users;
        }

        public Dictionary<string, object> getProperties()
        {
            return properties;
        }
    }

    public class ChatEvent
    {
        readonly string message;

        public ChatEvent(string message)
        {
            this.message = message;
        }

        public string getMessage()
        {
            return message;
        }
    }

    public class UpdateEvent
    {
        readonly byte[] update;

        public UpdateEvent(byte[] update)
        {
            this.update = update;
        }

        public byte[] getUpdate()
        {
            return update;
        }
    }

    public class LobbyData
    {
    }

    /// <summary>
    /// Empty here, unlike the real MoveEvent, which carries the move's sender, data and next turn.
    /// </summary>
    public class MoveEvent
    {
    }

    public class RPCEvent
    {
    }

    public class LiveUserInfoEvent
    {
    }

    public class AllRoomsEvent
    {
    }

    public class AllUsersEvent
    {
    }

    public class MatchedRoomsEvent
    {
    }
}
