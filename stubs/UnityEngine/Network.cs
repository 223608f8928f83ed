// Stand-in for the Unity engine (UnityEngine): legacy networking (Network, NetworkView, NetworkPlayer, RPC).
// Nothing opens a socket. A server "starts" locally; a connection attempt fails unless a relay (the
// Bluetooth stand-in) accepts it through Network.connectHook. RPC calls are observable through
// NetworkView.rpcSent / rpcSentToPlayer; NetworkView.Receive delivers an RPC that came from a peer.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RPCMode { Server = 0, Others = 1, OthersBuffered = 5, All = 2, AllBuffered = 6 }

    public enum NetworkConnectionError { NoError = 0, ConnectionFailed = 15 }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RPC : Attribute { }

    public struct NetworkPlayer
    {
        internal NetworkPlayer(string guid) { this.guid = guid; }

        public string guid { get; private set; }

        public override string ToString() { return guid; }
    }

    public static class Network
    {
        internal static readonly List<NetworkPlayer> connectionList = new List<NetworkPlayer>();
        internal static bool isServer, isClient;
        internal static Func<string, int, bool> connectHook;

        public static NetworkPlayer player { get; } = new NetworkPlayer(Guid.NewGuid().ToString("N"));

        public static NetworkPlayer[] connections { get { return connectionList.ToArray(); } }

        public static NetworkConnectionError InitializeServer(int connections, int listenPort, bool useNat)
        {
            isServer = true;
            return NetworkConnectionError.NoError;
        }

        public static NetworkConnectionError Connect(string ip, int remotePort)
        {
            bool ok = connectHook != null && connectHook(ip, remotePort);
            isClient = ok;
            EngineLoop.nextFrame.Add(() =>
            {
                if (ok) Broadcast("OnConnectedToServer", null);
                else Broadcast("OnFailedToConnect", NetworkConnectionError.ConnectionFailed);
            });
            return NetworkConnectionError.NoError;
        }

        public static void Disconnect() { Reset(); }

        public static void RemoveRPCs(NetworkPlayer playerToRemove) { }

        internal static void Broadcast(string message, object value)
        {
            foreach (GameObject g in EngineLoop.objects.ToArray())
                if (g.activeInHierarchy) g.SendMessage(message, value, SendMessageOptions.DontRequireReceiver);
        }

        internal static void Reset()
        {
            connectionList.Clear();
            isServer = isClient = false;
        }
    }

    public class NetworkView : Behaviour
    {
        public static Action<NetworkView, string, RPCMode, object[]> rpcSent;
        public static Action<NetworkView, string, NetworkPlayer, object[]> rpcSentToPlayer;

        public void RPC(string name, RPCMode mode, params object[] args)
        {
            if (rpcSent != null) rpcSent(this, name, mode, args);
            if (!Network.isServer && !Network.isClient)
            {
                Debug.LogError("Can't send RPC function since no connection was started");
                return;
            }
            if (mode == RPCMode.All || mode == RPCMode.AllBuffered || mode == RPCMode.Server && Network.isServer)
                Receive(name, args);
        }

        public void RPC(string name, NetworkPlayer target, params object[] args)
        {
            if (rpcSentToPlayer != null) rpcSentToPlayer(this, name, target, args);
            if (target.guid == Network.player.guid) Receive(name, args);
        }

        internal void Receive(string name, object[] args)
        {
            foreach (Component c in gameObject.components.ToArray())
                if (c is MonoBehaviour && !c.destroyed) EngineLoop.CallWithArgs(c, name, args);
        }
    }
}
