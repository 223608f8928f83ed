// Stand-in for the Android Bluetooth multiplayer plugin (BluetoothMultiplayerAndroid,
// BluetoothMultiplayerAndroidManager and its events, BluetoothDevice, BluetoothMultiplayerModes).
// A device without a usable Bluetooth adapter: Bluetooth is never enabled, asking to enable it
// raises onBluetoothAdapterEnableFailedEvent, no peer is ever found or picked, and a connect
// call raises onBluetoothConnectToServerFailedEvent. The events are plain delegate fields so that
// other stand-ins (the legacy Network one) can raise them.
using System;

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
    public static bool Init(string uuid)
    {
        return true;
    }

    public static bool IsBluetoothEnabled()
    {
        return false;
    }

    public static bool RequestBluetoothEnable()
    {
        if (BluetoothMultiplayerAndroidManager.onBluetoothAdapterEnableFailedEvent != null)
        {
            BluetoothMultiplayerAndroidManager.onBluetoothAdapterEnableFailedEvent();
        }
        return false;
    }

    public static bool RequestDiscoverable(int discoverableDuration)
    {
        if (BluetoothMultiplayerAndroidManager.onBluetoothDiscoverabilityEnableFailedEvent != null)
        {
            BluetoothMultiplayerAndroidManager.onBluetoothDiscoverabilityEnableFailedEvent();
        }
        return false;
    }

    public static bool InitializeServer(int port)
    {
        return false;
    }

    public static bool ShowDeviceList(bool showAllDeviceTypes)
    {
        return false;
    }

    public static bool Connect(string address, int port)
    {
        if (BluetoothMultiplayerAndroidManager.onBluetoothConnectToServerFailedEvent != null)
        {
            BluetoothMultiplayerAndroidManager.onBluetoothConnectToServerFailedEvent(new BluetoothDevice(string.Empty, address));
        }
        return false;
    }

    public static bool StopListen()
    {
        return false;
    }

    public static bool StopDiscovery()
    {
        return false;
    }

    public static bool Disconnect()
    {
        return false;
    }

    public static BluetoothDevice GetCurrentDevice()
    {
        return new BluetoothDevice(Environment.MachineName, "00:00:00:00:00:00");
    }
}
