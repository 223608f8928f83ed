/*
 * Runs Bluetooth local multiplayer on Android and layers Unity networking on top of the Bluetooth
 * link. Host and Join switch Bluetooth on if needed. The host then starts a Bluetooth server,
 * while the client picks a device and, once linked, connects Unity networking to loopback on the
 * same port. The host collects client names in connectedDevices through SetClientData.
 * SendInitialize then broadcasts a buffered InitMatch carrying a deck ID and player count, and
 * each peer builds its room setup, finds the game's server object and seeds its cache. Later game
 * messages travel as buffered GotMessage RPCs, which clients postpone until that server object
 * exists. Leaving goes through the PlayerDisconnected RPC and End, which clears the device list
 * and closes both links.
 */
using MiniJSON;
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class LocalMultiplayerManager : BetterMonoBehaviour<LocalMultiplayerManager>
{
	/// <summary>
	/// Upper limit on how many times GotMessage re-queues early messages, and on how many rounds of
	/// frames each one waits for the server, so a client that never gets a server does not retry
	/// forever.
	/// </summary>
	const int MESSAGE_MAX_RETRY = 100;

	/// <summary>
	/// Game server component found by _InitMatch; while it is null, GotMessage postpones incoming
	/// messages instead of handling them.
	/// </summary>
	sc_LocalPlayServer server;
	/// <summary>
	/// Counts messages postponed since the last InitMatch, which resets it; once it reaches
	/// MESSAGE_MAX_RETRY no further message is postponed.
	/// </summary>
	int postponeCount = 0;

	/// <summary>
	/// Set by Host (true) and Join (false); the RPC handlers use it to act only on the host
	/// (SetClientData) or only on clients (GotMessage, UpdateConnectedDevices).
	/// </summary>
	public static bool ImHost = false;
	/// <summary>
	/// This phone's Bluetooth device, set when listening starts on the host or when the Bluetooth
	/// link to the server is up on a client; the client's name is sent to the host from
	/// OnConnectedToServer.
	/// </summary>
	public static BluetoothDevice MyDevice = null;
	/// <summary>
	/// Clients call Network.Connect to this address only after the Bluetooth link to the host is
	/// up.
	/// </summary>
	const string LocalIp = "127.0.0.1";
	/// <summary>
	/// Shared by the Bluetooth server, the Bluetooth connect and the Unity network server and
	/// client.
	/// </summary>
	const int Port = 28000;

	/// <summary>
	/// On the host, entry 0 is this device, added when listening starts, and SetClientData appends
	/// one entry per client. UpdateUI shows these names, and ConnectedPlayers is their count.
	/// </summary>
	public List<MyBluetoothDevice> connectedDevices = new List<MyBluetoothDevice>();

	public sc_RoomSetup prefab_RoomSetup;

	const string GAME_NAME = "SETTEMEZZO_LAN_GAME";
	/// <summary>
	/// Remembers whether Host or Join was asked for while Bluetooth was off;
	/// onBluetoothAdapterEnabled carries out that request and then resets this to None.
	/// </summary>
	static BluetoothMultiplayerModes _desiredMode = BluetoothMultiplayerModes.None;

	/// <summary>
	/// Includes the host's own entry, so a host with two registered clients reports 3.
	/// </summary>
	public static int ConnectedPlayers
	{
		get
		{
			return LocalMultiplayerManager.Instance.connectedDevices.Count;
		}
	}

	/// <summary>
	/// Subscribes to the plugin's static events; OnDestroy removes exactly the same handlers, so a
	/// destroyed instance is not called afterwards.
	/// </summary>
	void Awake()
	{
		BluetoothMultiplayerAndroidManager.onBluetoothListeningStartedEvent += onBluetoothListeningStarted;
		BluetoothMultiplayerAndroidManager.onBluetoothListeningCanceledEvent += onBluetoothListeningCanceled;

		BluetoothMultiplayerAndroidManager.onBluetoothAdapterEnabledEvent += onBluetoothAdapterEnabled;
		BluetoothMultiplayerAndroidManager.onBluetoothAdapterEnableFailedEvent += onBluetoothAdapterEnableFailed;
		BluetoothMultiplayerAndroidManager.onBluetoothAdapterDisabledEvent += onBluetoothAdapterDisabled;

		BluetoothMultiplayerAndroidManager.onBluetoothDiscoverabilityEnabledEvent += onBluetoothDiscoverabilityEnabled;
		BluetoothMultiplayerAndroidManager.onBluetoothDiscoverabilityEnableFailedEvent += onBluetoothDiscoverabilityEnableFailed;

		BluetoothMultiplayerAndroidManager.onBluetoothConnectedToServerEvent += onBluetoothConnectedToServer;
		BluetoothMultiplayerAndroidManager.onBluetoothConnectToServerFailedEvent += onBluetoothConnectToServerFailed;
		BluetoothMultiplayerAndroidManager.onBluetoothDisconnectedFromServerEvent += onBluetoothDisconnectedFromServer;

		BluetoothMultiplayerAndroidManager.onBluetoothClientConnectedEvent += onBluetoothClientConnected;
		BluetoothMultiplayerAndroidManager.onBluetoothClientDisconnectedEvent += onBluetoothClientDisconnected;

		BluetoothMultiplayerAndroidManager.onBluetoothDevicePickedEvent += onBluetoothDevicePicked;
	}

	void OnDestroy()
	{
		BluetoothMultiplayerAndroidManager.onBluetoothListeningStartedEvent -= onBluetoothListeningStarted;
		BluetoothMultiplayerAndroidManager.onBluetoothListeningCanceledEvent -= onBluetoothListeningCanceled;

		BluetoothMultiplayerAndroidManager.onBluetoothAdapterEnabledEvent -= onBluetoothAdapterEnabled;
		BluetoothMultiplayerAndroidManager.onBluetoothAdapterEnableFailedEvent -= onBluetoothAdapterEnableFailed;
		BluetoothMultiplayerAndroidManager.onBluetoothAdapterDisabledEvent -= onBluetoothAdapterDisabled;

		BluetoothMultiplayerAndroidManager.onBluetoothDiscoverabilityEnabledEvent -= onBluetoothDiscoverabilityEnabled;
		BluetoothMultiplayerAndroidManager.onBluetoothDiscoverabilityEnableFailedEvent -= onBluetoothDiscoverabilityEnableFailed;

		BluetoothMultiplayerAndroidManager.onBluetoothConnectedToServerEvent -= onBluetoothConnectedToServer;
		BluetoothMultiplayerAndroidManager.onBluetoothConnectToServerFailedEvent -= onBluetoothConnectToServerFailed;
		BluetoothMultiplayerAndroidManager.onBluetoothDisconnectedFromServerEvent -= onBluetoothDisconnectedFromServer;

		BluetoothMultiplayerAndroidManager.onBluetoothClientConnectedEvent -= onBluetoothClientConnected;
		BluetoothMultiplayerAndroidManager.onBluetoothClientDisconnectedEvent -= onBluetoothClientDisconnected;

		BluetoothMultiplayerAndroidManager.onBluetoothDevicePickedEvent -= onBluetoothDevicePicked;
	}

	/// <summary>
	/// With Bluetooth on, it shows the host panel, asks for 120 seconds of discoverability and
	/// starts the Bluetooth server. Otherwise it records Server mode and requests Bluetooth, and
	/// onBluetoothAdapterEnabled finishes the setup.
	/// </summary>
	public static void Host(int numberOfPlayers)
	{
		BluetoothMultiplayerAndroid.Init(GAME_NAME);

		ImHost = true;

		if (BluetoothMultiplayerAndroid.IsBluetoothEnabled())
		{
			LocalMultiplayerUI.ShowHost();

			BluetoothMultiplayerAndroid.RequestDiscoverable(120);

			// Drops any earlier Unity session before the Bluetooth server starts; the Unity server
			// itself is started later, in onBluetoothListeningStarted.
			Network.Disconnect();

			BluetoothMultiplayerAndroid.InitializeServer(Port);
		}
		else
		{
			LocalMultiplayerManager._desiredMode = BluetoothMultiplayerModes.Server;

			BluetoothMultiplayerAndroid.RequestBluetoothEnable();
		}
	}

	/// <summary>
	/// With Bluetooth on, the device list opens; picking a device leads to onBluetoothDevicePicked.
	/// Otherwise Client mode is recorded and Bluetooth is requested.
	/// </summary>
	public static void Join(int numberOfPlayers)
	{
		ImHost = false;

		if (BluetoothMultiplayerAndroid.IsBluetoothEnabled())
		{
			Network.Disconnect();

			BluetoothMultiplayerAndroid.ShowDeviceList(false);
		}
		else
		{
			_desiredMode = BluetoothMultiplayerModes.Client;

			BluetoothMultiplayerAndroid.RequestBluetoothEnable();
		}

		// Shown in both branches; dismissing the spinner runs Disconnect.
		UIManager.ShowSpinner(new EventDelegate(Disconnect), null);
	}

	/// <summary>
	/// Host-side start of a match. Listening stops so that no more clients join, then one random
	/// deck ID is chosen so that every peer deals from the same deck.
	/// </summary>
	public static void SendInitialize()
	{
		if (ImHost) BluetoothMultiplayerAndroid.StopListen();

		JSONClass node = new JSONClass();

		string deckID = sc_Deck.GenerateRandomDeckID();
		node["deck"] = deckID;
		// Sent as text; for example, a host with 2 clients sends "3", which InitMatch turns into a
		// two-player table.
		node["numOfPlayers"] = ConnectedPlayers.ToString();

		Move msg = new Move(0, Move.Type.INITIALIZE, "HOST", node.ToString());

		try
		{
			LocalMultiplayerManager.Instance.Log("BT -  sending initialize...");

			// AllBuffered runs InitMatch on the host as well, and Unity replays buffered RPCs to
			// players that connect later.
			LocalMultiplayerManager.Instance.networkView.RPC("InitMatch", RPCMode.AllBuffered, msg.JSON.ToString());
		}
		catch
		{
			LocalMultiplayerManager.Instance.Log("BT - inizialize ERROR!!!");
		}
	}

	/// <summary>
	/// Runs on every peer. It removes any existing room setup, sets the table colour and fixed chip
	/// and entry values, resets the postpone count, and continues in _InitMatch.
	/// </summary>
	[RPC]
	void InitMatch(string j)
	{
		Move msg = Move.FromJson(j);
		LocalMultiplayerManager.Instance.Log("Got Init\n", msg.move);

		JSONNode json = JSON.Parse(msg.move);

		LocalMultiplayerManager.Instance.Log("RPC - Init Match: " + j);
		// Only one object is destroyed per call: the scene copy if present, otherwise a spawned
		// clone.
		if (GameObject.Find("Room Setup") != null)
		{
			Destroy(GameObject.Find("Room Setup"));
		}
		else if (GameObject.Find("Room Setup(Clone)") != null)
		{
			Destroy(GameObject.Find("Room Setup(Clone)"));
		}

		int numOfPlayers = json["numOfPlayers"].AsInt;
		// Counts below 4 give a two-player table; for example, 3 becomes 2 and 4 stays 4.
		Players.startingPlayers = numOfPlayers < 4 ? 2 : 4;

		string table = "table_green";
		// Without a BetterPrefs instance the table stays green; a stored value outside the four
		// cases leaves Options.tableColor as it was.
		if (BetterPrefs.instance != null) table = BetterPrefs.GetString(AppData.Prefs.Table,"table_green");
		switch (table) 
		{
		case "table_green":
			Options.tableColor = ColorDictionary.TABLE_COLOR_GREEN;
			break;
		case "table_blue":
			Options.tableColor = ColorDictionary.TABLE_COLOR_BLUE;
			break;
		case "table_purple":
			Options.tableColor = ColorDictionary.TABLE_COLOR_PURPLE;
			break;
		case "table_red":
			Options.tableColor = ColorDictionary.TABLE_COLOR_RED;
			break;
		}

		Options.ficheValue_min = 250;
		Options.ficheValue_low = 500;
		Options.ficheValue_mid = 1500;
		Options.ficheValue_high = 2500;

		Options.playerEnterMoney = 5000;

		// Gives each new match the full retry budget for early messages.
		postponeCount = 0;

		StartCoroutine(_InitMatch(json));
	}

	/// <summary>
	/// Creates the room setup, keeps it across the scene load and starts the game. It then waits so
	/// that the game's objects exist before it looks up the server and fills the cache with players
	/// and deck.
	/// </summary>
	IEnumerator _InitMatch(JSONNode jsonFromInitMatch)
	{
		GameObject newObj = (GameObject)Instantiate(prefab_RoomSetup.gameObject);
		DontDestroyOnLoad(newObj);

		newObj.GetComponent<sc_RoomSetup>().gameType = sc_GameReferee.GameType.BlueTooth;

		UIManager.StartSetteEMezzo();

		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();

		// The five end-of-frame waits give the started game time to create "Game Logic" and its
		// "Server" child; this chained lookup assumes both exist.
		server = GameObject.Find("Game Logic").transform.Find("Server").GetComponent<sc_LocalPlayServer>();

		if (Players.startingPlayers == 2)
		{
			newObj.GetComponent<sc_RoomSetup>().playersNumber = sc_RoomSetup.PlayersNumber.Two;
		}
		else
		{
			newObj.GetComponent<sc_RoomSetup>().playersNumber = sc_RoomSetup.PlayersNumber.Four;
		}
		newObj.GetComponent<sc_RoomSetup>().gameType = sc_GameReferee.GameType.BlueTooth;

		// Only the host fills the list here. Clients keep it empty and add players as
		// Message_PlayerJoin arrives in GotMessage. No yield separates finding the server from
		// this reset, so a postponed message cannot slip in between.
		server.warpConnector.cache.joinedPlayers = new List<Player>();
		if (ImHost) 
		{
			foreach (MyBluetoothDevice device in connectedDevices)
			{
				// Devices are matched by name only; the one matching this phone becomes LocalHuman
				// and every other device becomes LocalDebug.
				if (device.name == BluetoothMultiplayerAndroid.GetCurrentDevice().name)
				{
					server.warpConnector.cache.joinedPlayers.Add(new Player(device.name, Player.PlayerType.LocalHuman));
				}
				else
				{
					server.warpConnector.cache.joinedPlayers.Add(new Player(device.name, Player.PlayerType.LocalDebug));
				}
			}
		}

		// Every peer takes the same deck ID from the initialize message.
		server.warpConnector.cache.deckID = (string)jsonFromInitMatch["deck"];

		LocalMultiplayerManager.Instance.Log("Init match done");
	}

	[RPC]
	void StartMatch(string nextTurn)
	{
		LocalMultiplayerManager.Instance.Log("received start");

		// _StartMatch only yields once and does nothing else.
		StartCoroutine(_StartMatch(nextTurn));
	}

	IEnumerator _StartMatch(string nextTurn)
	{
		yield return 0;
	}

	/// <summary>
	/// Only Message_ChangeDealer with a player, and Message_PlayerJoin, are serialised; every other
	/// message, or a dealer change without a player, is logged and dropped. Sent buffered to all
	/// peers, the host's own copy is ignored by GotMessage.
	/// </summary>
	public static void SendMessage(cMessage message)
	{
		var node = new JSONClass();

		bool send = true;
		// The class name is the message key, and GotMessage switches on the same strings, so both
		// sides must agree on them.
		node["messageName"] = message.GetType().Name;

		LocalMultiplayerManager.Instance.Log("BT - Sending message to bluetooth clients: " + message.GetType().Name);

		switch (message.GetType().Name)
		{
		case "Message_ChangeDealer":
			{
				var _message = (Message_ChangeDealer)message;
				if (_message.player != null)
				{
					node["dealerName"] = _message.player.name;
					send = true;
				}
				else
				{
					send = false;
				}
				break;
			}
		case "Message_PlayerJoin":
			{
				var _message = (Message_PlayerJoin)message;
				node["playerName"] = _message.player.name;
				send = true;
				break;
			}
		default:
			{
				send = false;
				break;
			}
		}

		if (send) 
		{
			try
			{
				// Exceptions from the RPC call are caught and only logged.
				LocalMultiplayerManager.Instance.networkView.RPC("GotMessage", RPCMode.AllBuffered, node.ToString());
				LocalMultiplayerManager.Instance.Log("BT - Success");
			}
			catch
			{
				LocalMultiplayerManager.Instance.Log("BT - Error");
			}
		}
		else 
		{
			LocalMultiplayerManager.Instance.Log("BT - Message will not be dispatched");
		}
	}

	[RPC]
	void GotMessage(string moveData) 
	{
		if (ImHost)
		{
			// lo host non deve processare il feedback sui messaggi che ci si e' mandato da solo :D
			return;
		}
		LocalMultiplayerManager.Instance.Log("RPC - received message: " + moveData);
		var data = JSON.Parse(moveData);

		// Messages can arrive before _InitMatch has found the server. Each one is retried once the
		// server is found (two frames later at least, MESSAGE_MAX_RETRY rounds of two at most),
		// up to MESSAGE_MAX_RETRY times in total, and after that it is handled even with server
		// still null.
		if (server == null && postponeCount < MESSAGE_MAX_RETRY)
		{
			// Messages that arrive early are postponed
			StartCoroutine(_PostponeMessage(moveData, 2));
			postponeCount++;
			return;
		}

		// Any other message name falls through without effect.
		switch ((string)data["messageName"])
		{
		case "Message_ChangeDealer":
			{
				LocalMultiplayerManager.Instance.Log("RPC - received message: " + (string)data["messageName"]);
				// Only the name is kept: the referee looks the dealer up once the joined players
				// are seated, which may be after this message.
				server.warpConnector.cache.newDealerID = (string)data["dealerName"];
				break;
			}
		case "Message_PlayerJoin":
			{
				LocalMultiplayerManager.Instance.Log("RPC - received message: " + (string)data["messageName"]);
				string name = (string)data["playerName"];
				// Compared with the sender's name to decide whether the joining player is the
				// person holding this phone.
				string deviceName = BluetoothMultiplayerAndroid.GetCurrentDevice().name;
				LocalMultiplayerManager.Instance.Log("RPC - name: " + name);
				LocalMultiplayerManager.Instance.Log("RPC - device: " + deviceName);
				// For example, a client named PhoneB receiving a join for PhoneB seats it as
				// LocalHuman, and any other name becomes LocalDebug, the same rule the host uses
				// in _InitMatch.
				Player.PlayerType type = name == deviceName ? Player.PlayerType.LocalHuman : Player.PlayerType.LocalDebug;
				LocalMultiplayerManager.Instance.Log("RPC - " + type);
				Player player = new Player((string)data["playerName"], type);
				// Creates the list if nothing has set it yet, so the first join does not hit a
				// null list.
				if (server.warpConnector.cache.joinedPlayers == null)
				{
					server.warpConnector.cache.joinedPlayers = new List<Player>();
				}
				server.warpConnector.cache.joinedPlayers.Add(player);
				break;
			}
		}
	}

	/// <summary>
	/// Because &amp;&amp; binds tighter than ||, the loop waits at least numOfFrames frames and,
	/// while server is still null, up to numOfFrames × MESSAGE_MAX_RETRY frames. With 2 frames and
	/// the server found after 5, it waits 5; it then re-enters GotMessage, which may postpone the
	/// message again.
	/// </summary>
	IEnumerator _PostponeMessage(string msgData, int numOfFrames = 1)
	{
		int k = 0;
		while (k < numOfFrames || server == null && k < numOfFrames * MESSAGE_MAX_RETRY)
		{
			yield return new WaitForEndOfFrame();
			k++;
		}
		GotMessage(msgData);
	}

	public static void SendMove()
	{
	}

	[RPC]
	void GotMove(string moveData) 
	{

	}

	/// <summary>
	/// Only the host restarts, by sending a fresh buffered InitMatch; clients just wait for it.
	/// </summary>
	public static void Rematch()
	{
		if (ImHost)
		{
			SendInitialize();
		}
	}

	/// <summary>
	/// Sends this peer's guid to every peer; only the peer whose own guid matches ends its session,
	/// through PlayerDisconnected. RPC errors are ignored.
	/// </summary>
	public static void Disconnect()
	{
		UIManager.HideSpinner();

		LocalMultiplayerManager.Instance.Log("BT - Sending PlayerDisconnected", Network.player.guid);

		try
		{
			LocalMultiplayerManager.Instance.networkView.RPC("PlayerDisconnected", RPCMode.All, Network.player.guid); 
		}
		catch
		{

		}
	}

	/// <summary>
	/// Waits at least one second of level time, checked each end of frame, before calling End.
	/// </summary>
	static IEnumerator _End()
	{
		float t = Time.timeSinceLevelLoad;
		while (Time.timeSinceLevelLoad - t < 1)
		{
			yield return new WaitForEndOfFrame();
		}
		End();
	}

	/// <summary>
	/// Clears the device list, then closes Unity networking, Bluetooth discovery and the Bluetooth
	/// connection. Exceptions from these calls are swallowed; the spinner and list are cleared
	/// before any call can throw.
	/// </summary>
	public static void End()
	{
		UIManager.HideSpinner();

		LocalMultiplayerManager.Instance.connectedDevices.Clear();

		try
		{
			Network.Disconnect();
			LocalMultiplayerManager.Instance.Log("BT - Stopping discovery", BluetoothMultiplayerAndroid.StopDiscovery());
			LocalMultiplayerManager.Instance.Log("Disconnecting", BluetoothMultiplayerAndroid.Disconnect());
		}
		catch
		{

		}
	}

	/// <summary>
	/// On the host, each client is registered until the list holds four devices, the host included.
	/// The next caller is found among the Unity connections by its guid and receives TooMany alone.
	/// </summary>
	[RPC]
	void SetClientData(string id, string name)
	{
		if (LocalMultiplayerManager.ImHost)
		{
			LocalMultiplayerManager.Instance.Log("Got client data", id, name);
			if (connectedDevices.Count < 4)
			{
				// Each UI is flagged to redraw, since UpdateUI only redraws when its flag is set.
				connectedDevices.Add(new MyBluetoothDevice(name));

				foreach (LocalMultiplayerUI ui in LocalMultiplayerUI.Instances)
				{
					ui.updateUI = true;
				}
			}
			else
			{
				foreach (NetworkPlayer networkPLayer in Network.connections)
				{
					if (networkPLayer.guid.Equals(id))
					{
						networkView.RPC("TooMany", networkPLayer);
						break;
					}
				}
			}
		}
	}

	[RPC]
	void UpdateConnectedDevices(List<MyBluetoothDevice> connectedDevices)
	{
		if (!ImHost)
		{
			Debug.Log("BT - Updating connected devices...");
			this.connectedDevices = new List<MyBluetoothDevice>(connectedDevices);
		}
	}

	[RPC]
	void TooMany()
	{
		// Runs on the rejected client, which leaves the session and shows a toast.
		LocalMultiplayerManager.ExplosiveDisconnection("BT - Raggiunto il numero massimo\ndi giocatori");
	}

	/// <summary>
	/// Returns to the main menu if a game is showing, closes both links, then shows the message.
	/// </summary>
	public static void ExplosiveDisconnection(string text)
	{
		if (UIManager.CurrentPage == Page.Game)
		{
			UIManager.GoToMainMenu(false, true);
		}
		LocalMultiplayerManager.End();
		UIManager.ShowToast(text);
	}

	[RPC]
	void PlayerDisconnected(string id)
	{
		LocalMultiplayerManager.Instance.Log("BT - Player Disconnected", id);

		// Only the peer named by the guid ends; every other peer just logs.
		if (id.Equals(Network.player.guid))
		{
			LocalMultiplayerManager.Instance.Log("It's me, disconnecting BT");
			StartCoroutine(_End());
		}
	}

	/// <summary>
	/// The Bluetooth server is up: the device list restarts with just this phone, the UIs are
	/// flagged, and a Unity server for four connections starts on Port.
	/// </summary>
	void onBluetoothListeningStarted()
	{
		LocalMultiplayerManager.Instance.Log("Event - onBluetoothListeningStarted()");

		LocalMultiplayerManager.MyDevice = BluetoothMultiplayerAndroid.GetCurrentDevice();
		connectedDevices.Clear();
		connectedDevices.Add(new MyBluetoothDevice(LocalMultiplayerManager.MyDevice.name));

		foreach (LocalMultiplayerUI ui in LocalMultiplayerUI.Instances)
		{
			ui.updateUI = true;
		}

		Network.InitializeServer(4, Port, false);
		LocalMultiplayerManager.Instance.Log("Event - success!");
	}

	void onBluetoothListeningCanceled()
	{
		LocalMultiplayerManager.Instance.Log("Event - onBluetoothListeningCanceled()");
	}

	/// <summary>
	/// A successful connect leads to onBluetoothConnectedToServer, which opens the Unity
	/// connection.
	/// </summary>
	void onBluetoothDevicePicked(BluetoothDevice device)
	{
		LocalMultiplayerManager.Instance.Log("Event - onBluetoothDevicePicked(): " + device.name);

		BluetoothMultiplayerAndroid.Connect(device.address, Port);
	}

	void onBluetoothClientDisconnected(BluetoothDevice device)
	{
		LocalMultiplayerManager.Instance.Log("Event - onBluetoothClientDisconnected(): " + device.name);
		// Removes the last entry with that name; if none matches, FindLast gives null and nothing
		// is removed.
		connectedDevices.Remove(connectedDevices.FindLast(d => d.name == device.name));

		foreach (LocalMultiplayerUI ui in LocalMultiplayerUI.Instances)
		{
			ui.updateUI = true;
		}
	}

	void onBluetoothClientConnected(BluetoothDevice device)
	{
		LocalMultiplayerManager.Instance.Log("Event - onBluetoothClientConnected(): " + device.name);

		// ConnectedPlayers is 3 when the host and two clients are registered, so the Bluetooth
		// connection that triggers this is the fourth device and listening stops.
		if (ImHost && ConnectedPlayers == 3)
		{
			BluetoothMultiplayerAndroid.StopListen();
		}
	}

	void onBluetoothDisconnectedFromServer(BluetoothDevice device)
	{
		LocalMultiplayerManager.Instance.Log("Event - onBluetoothDisconnectedFromServer(): " + device.name);
		// The Unity session cannot outlive the Bluetooth link it runs over, so it is closed as
		// well.
		Network.Disconnect();
	}

	/// <summary>
	/// Unity calls this on the client once its network connection succeeds. The client sends the
	/// host its guid, which the host needs to send TooMany, and its Bluetooth device name.
	/// </summary>
	void OnConnectedToServer()
	{
		if (!ImHost)
		{
			try
			{
				LocalMultiplayerManager.Instance.Log("Event - OnConnectedToServer()");
				networkView.RPC("SetClientData", RPCMode.Server, Network.player.guid, LocalMultiplayerManager.MyDevice.name);
			}
			catch
			{

			}
		}
	}

	void OnFailedToConnect(NetworkConnectionError error)
	{
		LocalMultiplayerManager.Instance.Log("Can't connect to the networking server");
		UIManager.HideSpinner();
		UIManager.ShowToast("Errore di connessione");
	}

	void OnPlayerDisconnected(NetworkPlayer player)
	{
		LocalMultiplayerManager.Instance.Log("OnPlayerDisconnected " + player.guid);
		// Removes the buffered RPCs sent by the departed player so they are not replayed to later
		// connections.
		Network.RemoveRPCs(player);
	}

	void onBluetoothConnectToServerFailed(BluetoothDevice device)
	{
		LocalMultiplayerManager.Instance.Log("Event - onBluetoothConnectToServerFailed(): " + device.name);
		LocalMultiplayerManager.ExplosiveDisconnection("Errore di connessione");
	}

	void onBluetoothConnectedToServer(BluetoothDevice device)
	{
		LocalMultiplayerManager.Instance.Log("Event - onBluetoothConnectedToServer(): " + device.name);

		// Recorded before connecting so that OnConnectedToServer can send this phone's name.
		LocalMultiplayerManager.MyDevice = BluetoothMultiplayerAndroid.GetCurrentDevice();

		Network.Connect(LocalIp, Port);
	}

	void onBluetoothAdapterDisabled()
	{
		LocalMultiplayerManager.Instance.Log("Event - onBluetoothAdapterDisabled()");
	}

	void onBluetoothAdapterEnableFailed()
	{
		LocalMultiplayerManager.Instance.Log("Event - onBluetoothAdapterEnableFailed()");
	}

	/// <summary>
	/// Carries out the Host or Join request that had to wait for Bluetooth. Resetting the mode
	/// afterwards means a later enable by the user starts nothing.
	/// </summary>
	void onBluetoothAdapterEnabled()
	{
		LocalMultiplayerManager.Instance.Log("Event - onBluetoothAdapterEnabled()");

		switch (LocalMultiplayerManager._desiredMode)
		{
			case BluetoothMultiplayerModes.Server:
				{
					Network.Disconnect();
					BluetoothMultiplayerAndroid.InitializeServer(Port);
					LocalMultiplayerUI.ShowHost();
					break;
				}
			case BluetoothMultiplayerModes.Client:
				{
					Network.Disconnect();
					BluetoothMultiplayerAndroid.ShowDeviceList(false);
					break;
				}
			default:
				break;
		}

		LocalMultiplayerManager._desiredMode = BluetoothMultiplayerModes.None;
	}

	void onBluetoothDiscoverabilityEnableFailed()
	{
		LocalMultiplayerManager.Instance.Log("Event - onBluetoothDiscoverabilityEnableFailed()");
	}

	void onBluetoothDiscoverabilityEnabled(int discoverabilityDuration)
	{
		LocalMultiplayerManager.Instance.Log(string.Format("Event - onBluetoothDiscoverabilityEnabled(): {0} seconds", discoverabilityDuration));
	}
}
