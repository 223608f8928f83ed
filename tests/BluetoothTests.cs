/*
 * Runs the game's Bluetooth play end to end inside one test process. The default load context is
 * the host phone; Phone loads Game, Stubs and Host a second time into a collectible load context,
 * so that copy has its own engine world and statics, and is reached only by reflection through
 * Get, which returns dynamic values. Until advances both sides one frame at a time until a
 * condition holds, and Tap is built on it. Tests that make a second phone reset its engine loop
 * and unload it in finally, and tests that hook NetworkView.rpcSent clear it there as well. Two
 * tests use no second phone and feed messages straight into the host's objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using Host;
using SimpleJSON;
using UnityEngine;
using Xunit;

public class BluetoothTests
{
    /// <summary>
    /// Seconds per simulated frame; with Until's cap of 3000 frames, a condition has up to 300
    /// simulated seconds on each side to come true.
    /// </summary>
    const float Dt = 0.1f;

    // A second phone in this process: the program (host, game and stand-ins) loaded again in its own
    // load context, with its own engine world and game statics. The two meet only on the Bluetooth
    // stand-in's air, so each side runs the project's own send and receive code.
    sealed class Phone : AssemblyLoadContext
    {
        /// <summary>
        /// The second argument makes the context collectible, which is what lets the finally blocks
        /// Unload it once a test ends.
        /// </summary>
        public Phone() : base("phone", true) { }

        protected override Assembly Load(AssemblyName name)
        {
            // Returning null hands every other assembly (the runtime, xunit and the rest) to the
            // default context, so only these three are loaded twice and only they get a second set
            // of statics.
            if (name.Name != "Game" && name.Name != "Stubs" && name.Name != "Host")
                return null;
            // Loads the same dll files the default side uses, from the test output folder, by
            // assembly name.
            return LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll"));
        }

        // A static method (by argument types), property or field (set when a value is given).
        public dynamic Get(string type, string member, params object[] args)
        {
            // LoadFromAssemblyName on this context goes through Load above, so the type is taken
            // from the phone's own copy; assemblies are searched in the order Host, Game, Stubs,
            // and First throws if none defines the name.
            Type t = new[] { "Host", "Game", "Stubs" }.Select(a => LoadFromAssemblyName(new AssemblyName(a)).GetType(type)).First(x => x != null);
            // The lookup uses the runtime types of the arguments: Get("Host.Runner", "Frames", 1,
            // Dt) finds Frames(int, float), and no arguments finds a parameterless method such as
            // Start.
            MethodInfo m = t.GetMethod(member, args.Select(a => a.GetType()).ToArray());
            if (m != null)
                return m.Invoke(null, args);
            // Properties are only read; a value passed for one is ignored.
            if (t.GetProperty(member) != null)
                return t.GetProperty(member).GetValue(null);
            // With a single argument and no method taking it, the argument is written to the
            // static field of that name, and the new value is then read back and returned.
            if (args.Length == 1)
                t.GetField(member).SetValue(null, args[0]);
            return t.GetField(member).GetValue(null);
        }
    }

    /// <summary>
    /// Set only by tests that create a second phone; Until always steps it, so Until and Tap need
    /// it in place.
    /// </summary>
    Phone phone;

    // One frame on each phone, until done (a tap that took, a state reached).
    void Until(Func<bool> done, string what)
    {
        // Checked before any frame runs, so a condition that already holds costs no frames.
        bool ok = done();
        for (int i = 0; i < 3000 && !ok; i++)
        {
            // The host steps first, then the phone, one frame each, so whatever one side sent in a
            // frame can be handled by the other before the check.
            Runner.Frames(1, Dt);
            phone.Get("Host.Runner", "Frames", 1, Dt);
            ok = done();
        }
        // The description names which step never came true when the 3000 frames run out.
        Assert.True(ok, what);
    }

    void Tap(string target, bool onPhone)
    {
        // The click is tried again every frame until Runner.Click reports that it took, for
        // example once the button has appeared; the phone's dynamic result is used as the bool.
        Until(() => onPhone ? phone.Get("Host.Runner", "Click", target) : Runner.Click(target), target);
    }

    static void Start()
    {
        // A new empty temp folder per test, set before Runner.Start; the variable is process-wide,
        // so a phone started later in the same test sees the same path.
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Directory.CreateTempSubdirectory().FullName);
        Runner.Start();
    }

    // Who sits, with money, dealer and cards: the same on both phones when they agree.
    static string Table(IEnumerable players, Func<string, dynamic> pool)
    {
        // Produces one line such as "Host 500 dealer, <card>, <card>, Phone 500, <card>": each
        // player's name, money and dealer mark, followed by the names of the cards in that
        // player's pool.
        List<string> seen = new List<string>();
        // The host and the phone have separate Player types from separate load contexts, so
        // players and pools are read dynamically, and pool chooses which side is asked.
        foreach (dynamic p in players)
        {
            seen.Add(p.name + " " + p.money + (p.isDealer ? " dealer" : ""));
            foreach (dynamic card in pool(p.name).cards)
                seen.Add(card.name);
        }
        return string.Join(", ", seen);
    }

    [Fact]
    public void AHostAndAJoinedPhonePlayAHandWithTheHostsDealerAndDeckThenThePhoneLeaves()
    {
        Start();
        BluetoothMultiplayerAndroid.deviceName = "Host";
        List<string> relayed = new List<string>();
        // Only the host's NetworkView is hooked, since the phone holds its own copy of that
        // static. A GotMessage RPC is recorded by the messageName inside its JSON payload, and any
        // other RPC by its own name.
        NetworkView.rpcSent = (view, name, mode, args) => relayed.Add(name == "GotMessage" ? JSON.Parse((string)args[0])["messageName"] : name);
        phone = new Phone();
        try
        {
            phone.Get("Host.Runner", "Start");
            // The phone's device name is a field in the phone's context, so it is set through
            // Get's single-argument field write.
            phone.Get("BluetoothMultiplayerAndroid", "deviceName", "Phone");

            // Order matters: the host opens the lobby, the phone joins it, and only then can the
            // host start the match.
            Tap("HostGame", false);
            Tap("JoinGame", true);
            Tap("StartBTGame", false);
            Assert.Equal(new[] { "Host", "Phone" }, LocalMultiplayerManager.Instance.connectedDevices.Select(d => d.name));
            Assert.Single(Network.connections);

            // Each phone plays both seats (moves are not sent); the bets and stands go on both.
            foreach (string target in new[] { "Fiche_Low", "Confirm", "Stand" })
            {
                Tap(target, false);
                Tap(target, true);
            }
            string before = Table(Players.players, n => Players.GetPlayerPool(n));
            // Before the dealer plays, both phones must show the same seats, money, dealer and
            // cards.
            Assert.Equal(before, Table((IEnumerable)phone.Get("Players", "players"), n => phone.Get("Players", "GetPlayerPool", n)));
            Assert.Equal(Player.PlayerType.LocalHuman, Players.GetPlayerWithName("Host").playerType);
            // The phone's enum is a different type from the host's, so it is compared by name.
            Assert.Equal("LocalHuman", phone.Get("Players", "GetPlayerWithName", "Phone").playerType.ToString());
            // The dealer's stand is tapped only after both sides have reached the dealer's turn.
            Until(() => Players.current.isDealer && phone.Get("Players", "current").isDealer, "dealer's turn");
            Tap("Stand", false);
            Tap("Stand", true);

            Until(() => GameRefereeHelper.instance.numberOfGames == 1, "host hand over");
            string hostTable = Table(Players.players, n => Players.GetPlayerPool(n));
            // The host's table is captured as soon as its hand ends, then the phone is given
            // frames to finish and must match that same text.
            Until(() => phone.Get("GameRefereeHelper", "instance").numberOfGames == 1, "phone hand over");
            Assert.Equal(hostTable, Table((IEnumerable)phone.Get("Players", "players"), n => phone.Get("Players", "GetPlayerPool", n)));
            Assert.NotEqual(before, hostTable);
            // After a hand, the saved Bluetooth credit equals 5000 plus the player's money on each
            // phone.
            Assert.Equal(5000 + Players.GetPlayerWithName("Host").money, BetterPrefs.GetInt(AppData.Prefs.Credit_Bluetooth, 0));
            Assert.Equal(5000 + phone.Get("Players", "GetPlayerWithName", "Phone").money, phone.Get("BetterPrefs", "GetInt", AppData.Prefs.Credit_Bluetooth, 0));
            // The normal-mode credit stays at 10000, which is also the default passed here, so an
            // unsaved key passes too.
            Assert.Equal(10000, BetterPrefs.GetInt(AppData.Prefs.Credit_Normal, 10000));
            // Checks the order of the host's first four relayed RPCs: the match setup, one join
            // per device, then the dealer.
            Assert.Equal(new[] { "InitMatch", "Message_PlayerJoin", "Message_PlayerJoin", "Message_ChangeDealer" }, relayed.Take(4));

            phone.Get("LocalMultiplayerManager", "Disconnect");
            // The host must lose its connection and the phone must count no players before the
            // test ends.
            Until(() => Network.connections.Length == 0 && phone.Get("LocalMultiplayerManager", "ConnectedPlayers") == 0, "phone left");
        }
        finally
        {
            NetworkView.rpcSent = null;
            // The phone's engine world is reset before the unload, and Unload only starts the
            // context's collection.
            phone.Get("UnityEngine.EngineLoop", "Reset");
            phone.Unload();
        }
    }

    [Fact]
    public void OnlyTheHostRelaysItsServersMessagesAndNeverAcks()
    {
        Start();
        List<string> sent = new List<string>();
        NetworkView.rpcSent = (view, name, mode, args) =>
        {
            JSONNode json = JSON.Parse((string)args[0]);
            // Each entry reads as mode, RPC name, messageName, then playerName and dealerName
            // joined with no space, because only one of the two is present in a given message.
            sent.Add(mode + " " + name + " " + json["messageName"] + " " + json["playerName"] + json["dealerName"]);
        };
        SetteEMezzoServer server = new SetteEMezzoServer();
        // Registered as the server's client, this manager stands for the host device's own
        // receiver.
        MessageManager manager = new MessageManager(null);
        server.RegisterClient(manager);
        Player phonePlayer = new Player("Phone", Player.PlayerType.LocalDebug, string.Empty);
        Message_PlayerJoin join = new Message_PlayerJoin(phonePlayer);
        // Two devices in the lobby give the host someone to relay to; the list is cleared later to
        // test an empty lobby.
        List<MyBluetoothDevice> lobby = LocalMultiplayerManager.Instance.connectedDevices;
        lobby.Add(new MyBluetoothDevice("Host"));
        lobby.Add(new MyBluetoothDevice("Phone"));
        try
        {
            // The host sends joins and named dealers; acks, random dealers and other messages stay.
            LocalMultiplayerManager.ImHost = true;
            // Five messages are sent as host: a join, its ack, a dealer by name, a dealer with no
            // player, and a bet.
            server.ReceiveMessage(join);
            server.ReceiveMessage(new Message_Ack(join));
            server.ReceiveMessage(new Message_ChangeDealer(phonePlayer));
            server.ReceiveMessage(new Message_ChangeDealer(null));
            server.ReceiveMessage(new Message_PlayerBet("Phone", 500));
            Assert.Equal(new[] { "AllBuffered GotMessage Message_PlayerJoin Phone", "AllBuffered GotMessage Message_ChangeDealer Phone" }, sent);

            // A client, or a host with nobody in its lobby, relays nothing.
            sent.Clear();
            // Two more messages are sent, one as client and one as host with an empty lobby, which
            // brings the manager's queue to the 7 counted below.
            LocalMultiplayerManager.ImHost = false;
            server.ReceiveMessage(join);
            LocalMultiplayerManager.ImHost = true;
            lobby.Clear();
            server.ReceiveMessage(join);
            Assert.Empty(sent);

            // Every message still reaches this device's own message manager.
            Assert.Equal(7, manager.messageQueue.Count);
        }
        finally
        {
            NetworkView.rpcSent = null;
            // ImHost is static and shared by every test in the process, so it is put back to
            // client.
            LocalMultiplayerManager.ImHost = false;
        }
    }

    [Fact]
    public void LobbyMessagesThatArriveWhileTheMatchIsSlowToLoadWaitForItsServer()
    {
        // A client whose match scene takes about two seconds to come up: the host's two joins and
        // its dealer arrive first and must still seat both players, with that dealer, once the
        // server is found.
        Start();
        // This device plays the client named Phone, and the host's messages are delivered straight
        // into its manager object.
        BluetoothMultiplayerAndroid.deviceName = "Phone";
        GameObject manager = LocalMultiplayerManager.Instance.gameObject;
        LocalMultiplayerManager.ImHost = false;
        // Both joins and the dealer message arrive before any InitMatch, so the match and its
        // server do not exist yet.
        foreach (string name in new[] { "Host", "Phone" })
            manager.SendMessage("GotMessage", "{\"messageName\":\"Message_PlayerJoin\",\"playerName\":\"" + name + "\"}", SendMessageOptions.RequireReceiver);
        manager.SendMessage("GotMessage", "{\"messageName\":\"Message_ChangeDealer\",\"dealerName\":\"Host\"}", SendMessageOptions.RequireReceiver);
        // 120 frames at 1/60 s are the two seconds before the match is set up.
        Runner.Frames(120, 1f / 60f);
        // A random deck ID and two players are passed, as the host would send them, in the
        // INITIALIZE move's JSON.
        manager.SendMessage("InitMatch", new Move(0, Move.Type.INITIALIZE, "HOST", "{\"deck\":\"" + sc_Deck.GenerateRandomDeckID() + "\",\"numOfPlayers\":\"2\"}").JSON.ToString(), SendMessageOptions.RequireReceiver);
        // One more simulated second for the match to come up and for the queued lobby messages to
        // be applied.
        Runner.Frames(60, 1f / 60f);
        Assert.Equal(new[] { "Host", "Phone" }, Players.players.Select(p => p.name));
        Assert.Equal(Player.PlayerType.LocalHuman, Players.GetPlayerWithName("Phone").playerType);
        Assert.True(Players.GetPlayerWithName("Host").isDealer);
    }

    [Fact]
    public void APhoneThatLeavesTheLobbyLeavesTheHostsList()
    {
        Start();
        BluetoothMultiplayerAndroid.deviceName = "Host";
        phone = new Phone();
        try
        {
            phone.Get("Host.Runner", "Start");
            phone.Get("BluetoothMultiplayerAndroid", "deviceName", "Phone");
            Tap("HostGame", false);
            Tap("JoinGame", true);
            // The host's Start button must have turned on with two players before the phone
            // leaves.
            Until(() => LocalMultiplayerManager.ConnectedPlayers == 2 && GameObject.Find("StartBTGame").GetComponent<UIButton>().isEnabled, "phone joined");

            phone.Get("LocalMultiplayerManager", "Disconnect");
            Until(() => Network.connections.Length == 0, "phone left");
            // Extra host frames after the connection drops, to give the lobby list and the button
            // time to update.
            Runner.Frames(10, Dt);
            Assert.Equal(new[] { "Host" }, LocalMultiplayerManager.Instance.connectedDevices.Select(d => d.name));
            Assert.False(GameObject.Find("StartBTGame").GetComponent<UIButton>().isEnabled);
        }
        finally
        {
            phone.Get("UnityEngine.EngineLoop", "Reset");
            phone.Unload();
        }
    }
}
