// Stand-in for the Android Bluetooth multiplayer plugin (BluetoothMultiplayerAndroid,
// BluetoothMultiplayerAndroidManager and its events, BluetoothDevice, BluetoothMultiplayerModes).
// A phone named deviceName whose adapter is off until asked on (the user allows it). Radios meet on
// "the air": a table kept in the process's AppDomain data, from each radio's address to the call that
// hands it a frame, so a second copy of the program loaded in its own AssemblyLoadContext is a second
// phone in the same process. A frame, like each plugin event, is handled on the receiver's next frame.
// A server listens; the device list asks the air who listens and the user picks the first answer;
// connect links the two radios; the legacy Network stand-in sends its packets over the links.
using System;
using System.Collections.Generic;
using UnityEngine;
using Manager = BluetoothMultiplayerAndroidManager;

public enum BluetoothMultiplayerModes
{
    None,
    Server,
    Client
}

public class BluetoothDevice
{
    public string name;
    public string address;

    public BluetoothDevice(string name, string address)
    {
        this.name = name;
        this.address = address;
    }
}

public static class BluetoothMultiplayerAndroidManager
{
    public static Action onBluetoothListeningStartedEvent;
    public static Action onBluetoothListeningCanceledEvent;
    public static Action onBluetoothAdapterEnabledEvent;
    public static Action onBluetoothAdapterEnableFailedEvent;
    public static Action onBluetoothAdapterDisabledEvent;
    public static Action<int> onBluetoothDiscoverabilityEnabledEvent;
    public static Action onBluetoothDiscoverabilityEnableFailedEvent;
    public static Action<BluetoothDevice> onBluetoothConnectedToServerEvent;
    public static Action<BluetoothDevice> onBluetoothConnectToServerFailedEvent;
    public static Action<BluetoothDevice> onBluetoothDisconnectedFromServerEvent;
    public static Action<BluetoothDevice> onBluetoothClientConnectedEvent;
    public static Action<BluetoothDevice> onBluetoothClientDisconnectedEvent;
    public static Action<BluetoothDevice> onBluetoothDevicePickedEvent;
}

public static class BluetoothMultiplayerAndroid
{
    public static string deviceName = Environment.MachineName;

    static readonly string address = BitConverter.ToString(Guid.NewGuid().ToByteArray(), 0, 6).Replace('-', ':');
    static readonly Dictionary<string, string> links = new Dictionary<string, string>();
    static bool enabled, listening, picking;
    static string server;

    static BluetoothMultiplayerAndroid()
    {
        Network.connectHook = (ip, port) => server != null;
        Network.sendHook = packet =>
        {
            foreach (string to in new List<string>(links.Keys)) Send(to, "net", packet);
        };
    }

    static Dictionary<string, Action<object[]>> Air
    {
        get
        {
            Dictionary<string, Action<object[]>> air = AppDomain.CurrentDomain.GetData("BluetoothAir") as Dictionary<string, Action<object[]>>;
            if (air == null) AppDomain.CurrentDomain.SetData("BluetoothAir", air = new Dictionary<string, Action<object[]>>());
            return air;
        }
    }

    static void Later(Action a)
    {
        EngineLoop.nextFrame.Add(a);
    }

    static void Send(string to, string kind, object payload = null)
    {
        Action<object[]> arrive;
        if (Air.TryGetValue(to, out arrive)) arrive(new object[] { kind, address, deviceName, payload });
    }

    static void Arrive(object[] frame)
    {
        Later(() => Handle((string)frame[0], new BluetoothDevice((string)frame[2], (string)frame[1]), frame[3]));
    }

    static void Handle(string kind, BluetoothDevice from, object payload)
    {
        switch (kind)
        {
            case "inquiry":
                if (listening) Send(from.address, "found");
                break;
            case "found":
                if (!picking) break;
                picking = false;
                Manager.onBluetoothDevicePickedEvent?.Invoke(from);
                break;
            case "connect":
                if (!listening)
                {
                    Send(from.address, "refused");
                    break;
                }
                links[from.address] = from.name;
                Send(from.address, "accepted");
                Manager.onBluetoothClientConnectedEvent?.Invoke(from);
                break;
            case "accepted":
                links[from.address] = from.name;
                server = from.address;
                Manager.onBluetoothConnectedToServerEvent?.Invoke(from);
                break;
            case "refused":
                Manager.onBluetoothConnectToServerFailedEvent?.Invoke(from);
                break;
            case "disconnect":
                if (!links.Remove(from.address)) break;
                if (from.address != server)
                {
                    Manager.onBluetoothClientDisconnectedEvent?.Invoke(from);
                    break;
                }
                server = null;
                Manager.onBluetoothDisconnectedFromServerEvent?.Invoke(from);
                break;
            case "net":
                if (links.ContainsKey(from.address)) Network.Deliver((object[])payload);
                break;
        }
    }

    /// <summary>
    /// The uuid is ignored, so radios meet whatever uuid each side passes, whereas on Android a
    /// client reaches a server only through the same service UUID.
    /// </summary>
    public static bool Init(string uuid)
    {
        return true;
    }

    public static bool IsBluetoothEnabled()
    {
        return enabled;
    }

    public static bool RequestBluetoothEnable()
    {
        enabled = true;
        Air[address] = Arrive;
        Later(() => Manager.onBluetoothAdapterEnabledEvent?.Invoke());
        return true;
    }

    /// <summary>
    /// This only raises the discoverability event and keeps no state: inquiries are answered by
    /// listening alone, and the duration never runs out. On Android the user is asked first, and
    /// discoverability ends after discoverableDuration seconds.
    /// </summary>
    public static bool RequestDiscoverable(int discoverableDuration)
    {
        if (enabled) Later(() => Manager.onBluetoothDiscoverabilityEnabledEvent?.Invoke(discoverableDuration));
        else Later(() => Manager.onBluetoothDiscoverabilityEnableFailedEvent?.Invoke());
        return enabled;
    }

    public static bool InitializeServer(int port)
    {
        listening = enabled;
        if (listening) Later(() => Manager.onBluetoothListeningStartedEvent?.Invoke());
        return listening;
    }

    public static bool ShowDeviceList(bool showAllDeviceTypes)
    {
        picking = enabled;
        foreach (string to in new List<string>(Air.Keys))
            if (picking && to != address) Send(to, "inquiry");
        return picking;
    }

    public static bool Connect(string serverAddress, int port)
    {
        if (enabled && Air.ContainsKey(serverAddress))
        {
            Send(serverAddress, "connect");
            return true;
        }
        BluetoothDevice device = new BluetoothDevice(string.Empty, serverAddress);
        Later(() => Manager.onBluetoothConnectToServerFailedEvent?.Invoke(device));
        return false;
    }

    public static bool StopListen()
    {
        listening = false;
        return true;
    }

    public static bool StopDiscovery()
    {
        picking = false;
        return true;
    }

    public static bool Disconnect()
    {
        foreach (string to in new List<string>(links.Keys)) Send(to, "disconnect");
        links.Clear();
        server = null;
        listening = false;
        return true;
    }

    /// <summary>
    /// This gives the address made at random when the class loads, and deviceName, which defaults
    /// to the machine name, rather than the name and address of a phone's adapter.
    /// </summary>
    public static BluetoothDevice GetCurrentDevice()
    {
        return new BluetoothDevice(deviceName, address);
    }

    // A fresh world (the engine reset): the links dropped, the adapter off and off the air.
    internal static void Reset()
    {
        Disconnect();
        Air.Remove(address);
        enabled = picking = false;
    }
}
