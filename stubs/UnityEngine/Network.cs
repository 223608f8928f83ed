// Stand-in for the Unity engine (UnityEngine): legacy networking (Network, NetworkView, NetworkPlayer, RPC).
// Nothing opens a socket. A server "starts" locally; a client connects only over a link that the
// Bluetooth stand-in holds (Network.connectHook), else the attempt fails next frame. Packets (a join, a
// leave, an RPC for the view of the same object name) go out through Network.sendHook to every linked
// device and come in through Network.Deliver. A client's RPC reaches the server only; buffered RPCs are
// not replayed to later joiners. RPC calls are observable through NetworkView.rpcSent.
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
        internal static Action<object[]> sendHook;

        public static NetworkPlayer player { get; } = new NetworkPlayer(Guid.NewGuid().ToString("N"));

        public static NetworkPlayer[] connections { get { return connectionList.ToArray(); } }

        /// <summary>
        /// All three arguments are ignored and nothing listens; unlike Unity, no
        /// OnServerInitialized message is sent to the scene after the server starts.
        /// </summary>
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
                if (!ok)
                {
                    Broadcast("OnFailedToConnect", NetworkConnectionError.ConnectionFailed);
                    return;
                }
                Send("join", "");
                Broadcast("OnConnectedToServer", null);
            });
            return NetworkConnectionError.NoError;
        }

        public static void Disconnect()
        {
            if (isServer || isClient) Send("leave", "");
            connectionList.Clear();
            isServer = isClient = false;
        }

        /// <summary>
        /// Empty in this stub; Unity removes the buffered RPCs sent by that player.
        /// </summary>
        public static void RemoveRPCs(NetworkPlayer playerToRemove) { }

        // A packet: kind, target guid ("" for any), sender guid, then the RPC's view name, name and arguments.
        internal static void Send(string kind, string target, params object[] rest)
        {
            object[] packet = new object[3 + rest.Length];
            packet[0] = kind;
            packet[1] = target;
            packet[2] = player.guid;
            rest.CopyTo(packet, 3);
            if (sendHook != null) sendHook(packet);
        }

        internal static void Deliver(object[] packet)
        {
            string target = (string)packet[1];
            if (!isServer && !isClient || target.Length > 0 && target != player.guid) return;
            NetworkPlayer from = new NetworkPlayer((string)packet[2]);
            switch ((string)packet[0])
            {
                case "join":
                    // A join only records the sender; Unity's server also sends OnPlayerConnected,
                    // which this stub never sends.
                    if (isServer) connectionList.Add(from);
                    break;
                case "leave":
                    if (isServer && connectionList.Remove(from)) Broadcast("OnPlayerDisconnected", from);
                    else if (!isServer) isClient = false;
                    break;
                default:
                    foreach (NetworkView view in Object.FindObjectsOfType<NetworkView>())
                        if (view.gameObject.name == (string)packet[3]) view.Receive((string)packet[4], (object[])packet[5]);
                    break;
            }
        }

        internal static void Broadcast(string message, object value)
        {
            foreach (GameObject g in EngineLoop.objects.ToArray())
                if (g.activeInHierarchy) g.SendMessage(message, value, SendMessageOptions.DontRequireReceiver);
        }

        internal static void Reset()
        {
            connectionList.Clear();
            isServer = isClient = false;
            BluetoothMultiplayerAndroid.Reset();
        }
    }

    public class NetworkView : Behaviour
    {
        public static Action<NetworkView, string, RPCMode, object[]> rpcSent;

        public void RPC(string name, RPCMode mode, params object[] args)
        {
            if (rpcSent != null) rpcSent(this, name, mode, args);
            if (!Network.isServer && !Network.isClient)
            {
                Debug.LogError("Can't send RPC function since no connection was started");
                return;
            }
            if (mode != RPCMode.Server || Network.isClient) Network.Send("rpc", "", gameObject.name, name, args);
            if (mode == RPCMode.All || mode == RPCMode.AllBuffered || mode == RPCMode.Server && Network.isServer)
                Receive(name, args);
        }

        public void RPC(string name, NetworkPlayer target, params object[] args)
        {
            if (target.guid == Network.player.guid) Receive(name, args);
            else if (Network.isServer || Network.isClient) Network.Send("rpc", target.guid, gameObject.name, name, args);
        }

        internal void Receive(string name, object[] args)
        {
            foreach (Component c in gameObject.components.ToArray())
                if (c is MonoBehaviour && !c.destroyed) EngineLoop.CallWithArgs(c, name, args);
        }
    }
}
