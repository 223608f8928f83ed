/*
 * Plays the card game end to end in online multiplayer against a simulated AppWarp room server.
 * Each test calls Start first, which resets persisted data and server state and empties the shared
 * `sent` log. The test then taps UI paths, injects server chat and update messages built by Move,
 * and advances frames at 30 per second. It checks players, credit, UI and the exact moves the
 * clients sent. Phone adds extra lobby clients whose private chats are captured for assertions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using com.shephertz.app42.gaming.multiplayer.client;
using com.shephertz.app42.gaming.multiplayer.client.listener;
using Host;
using SimpleJSON;
using UnityEngine;
using Xunit;

public class OnlineTests
{
    // What the room saw the clients send, as "sender type move".
    static readonly List<string> sent = new List<string>();
    /// <summary>
    /// Pre-incremented in Move and never reset here, so message ids start at 1 and keep growing
    /// across tests; the client's lastReceivedMessageID comes from these ids.
    /// </summary>
    static int moveId;

    // A second user's phone: a client that keeps the private chats it gets.
    public class Inbox : DispatchProxy
    {
        /// <summary>
        /// Each entry is the two callback arguments joined by a space; later asserts read it as
        /// "sender payload", e.g. Me + " {\"refusedInvite\":true}".
        /// </summary>
        public readonly List<string> got = new List<string>();

        /// <summary>
        /// Every listener callback lands here and gets null back; only private chats are recorded,
        /// and all other notifications are ignored.
        /// </summary>
        protected override object Invoke(MethodInfo method, object[] args)
        {
            if (method.Name == "onPrivateChatReceived")
                got.Add(args[0] + " " + args[1]);
            return null;
        }
    }

    static void Frames(float seconds)
    {
        // Seconds are turned into whole frames of 1/30 s, e.g. 1.5 s gives 45 frames; the cast
        // truncates, so fractions below one frame are lost.
        Runner.Frames((int)(seconds * 30f), 1f / 30f);
    }

    static void Tap(string name)
    {
        // The path is the assert message so a missing button names itself; the 18 frames after it
        // let the tap's effects run.
        Assert.True(Runner.Click(name), name);
        Frames(0.6f);
    }

    static string Me
    {
        get { return AppWarpManager.AppWarpID; }
    }

    static WarpConnector Connector
    {
        get { return AppWarpManager.listeners.warpConnector; }
    }

    // The room's server logic: it relays what the clients say, but keeps the requests it answers
    // itself (next player "-", a card "HIT", lost moves) for the test to answer.
    static void Start(Action offline = null)
    {
        // A fresh temp directory per Start means prefs start empty, which is why credit begins at
        // 10000 in the asserts.
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Directory.CreateTempSubdirectory().FullName);
        com.shephertz.app42.paas.sdk.csharp.App42API.Reset();
        WarpClient.ServerReset();
        sent.Clear();
        // The static flag would survive from a previous Start, including the three Starts in one
        // test, so it is cleared by reflection.
        typeof(UIManager).GetField("gameLoaded_", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        Runner.Start();
        // Reachability is set before the first frames so the app tries to go online during them.
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Frames(1.5f);
        // Returning true relays the message to the room, and false keeps it for the test. For
        // example, "BET 100" is relayed, while a CURR_PLAYER with move "-" is kept and the test
        // then names the next player itself.
        WarpClient.RoomLogic = (room, sender, message, update) =>
        {
            JSONNode m = JSON.Parse(message);
            sent.Add(m["sender_id"].Value + " " + m["type"].Value + " " + m["move"].Value);
            return m["move"].Value != "-" && m["move"].Value != "HIT" && m["type"].Value != "RECOVER";
        };
        // The callback runs after the 45 start-up frames and the room logic, but before the
        // Multiplayer page is opened.
        if (offline != null) offline();
        Tap("Cards/Multiplayer");
        Frames(1f);
    }

    static Inbox Phone(string user, out WarpClient client)
    {
        client = new GameObject(user).AddComponent<WarpClient>();
        // DispatchProxy builds a NotifyListener whose runtime class is Inbox; the cast through
        // object recovers it for reading `got`.
        NotifyListener inbox = DispatchProxy.Create<NotifyListener, Inbox>();
        client.AddNotificationListener(inbox);
        client.Connect(user, "");
        client.JoinLobby();
        // Six frames let the connect and lobby join complete, so the phone shows up in
        // PlayersInLobby.
        Frames(0.2f);
        return (Inbox)(object)inbox;
    }

    static string Move(string type, string sender, string move)
    {
        // Move is spliced in raw, so callers pass a JSON literal such as "\"25-0\"" or an array or
        // object. Each call gets a new id and GUID, so a duplicate only arises when the same
        // string is sent again.
        return "{\"id\":" + (++moveId) + ",\"type\":\"" + type + "\",\"sender_id\":\"" + sender + "\",\"move\":" + move + ",\"messageGUID\":\"" + Guid.NewGuid() + "\"}";
    }

    static void Chat(string type, string sender, string move)
    {
        // The transport sender is always "server"; the acting player is the sender_id inside the
        // JSON, and that is what `sent` records.
        WarpClient.ServerSendChat(AppWarpManager.CurrentRoomID, "server", Move(type, sender, move));
    }

    static void Update(string type, string sender, string move)
    {
        WarpClient.ServerSendUpdate(AppWarpManager.CurrentRoomID, Encoding.UTF8.GetBytes(Move(type, sender, move)));
    }

    static void Join()
    {
        Tap("Multiplayer/Content/Main/Fast Match/2");
        Frames(1f);
    }

    // The server deals: me and Bob with one card each, the deck in card-number order, the dealer named.
    static sc_GameReferee Deal(int myCard, int bobCard, string dealer)
    {
        // Card numbers 0 to 39 in order; the reversed form in NEW_DECK puts 39 first.
        string deck = "[" + string.Join(",", Enumerable.Range(0, 40)) + "]";
        // My entry uses my AppWarp name and id; Bob's id is "bob", matching the Bob property's
        // lookup.
        Chat("INITIALIZE", "server", "{\"players\":[{\"name\":\"" + AppWarpManager.AppWarpName + "\",\"id\":\"" + Me + "\",\"cards\":[" + myCard
            + "]},{\"name\":\"Bob\",\"id\":\"bob\",\"cards\":[" + bobCard + "]}],\"deck\":" + deck + ",\"dealer\":\"" + dealer + "\"}");
        // Sixty frames give the client time to set up the table before the referee is returned.
        Frames(2f);
        return GameRefereeHelper.instance;
    }

    static string Cards(string player)
    {
        // Looks up by display name ("Bob"), unlike Bob below, which looks up by online id ("bob").
        return string.Join(" ", Players.GetPlayerPool(player).cards.Select(c => c.name));
    }

    static Player Bob
    {
        get { return Players.GetPlayerWithOnlineID("bob"); }
    }

    [Fact]
    public void AnOnlineHandIsPlayedFromTheServersMessagesToItsResult()
    {
        Start();
        Assert.True(AppWarpManager.AmOnline);
        Assert.False(UIManager.ShowingSpinner);
        // Zone is reached through reflection; its UserData maps user id to the profile JSON stored
        // at connect.
        Type zone = typeof(WarpClient).Assembly.GetType("com.shephertz.app42.gaming.multiplayer.client.transformer.Zone");
        JSONNode profile = JSON.Parse(((Dictionary<string, string>)zone.GetField("UserData").GetValue(null))[Me]);
        Assert.Equal(AppWarpManager.AppWarpName, profile["name"].Value);

        Join();
        Assert.Equal("1000", Warp.roomParams["Money"]);
        sc_GameReferee referee = Deal(14, 13, "bob");
        Assert.Equal(sc_GameReferee.GameType.Online, referee.gameType);
        Assert.Equal(sc_GameReferee.GamePhases.Playing, referee.currentPhase);
        Assert.True(Bob.isDealer);
        Assert.Equal(300, Bob.currentBet);
        // Credit drops from 10000 to 9000 once INITIALIZE arrives, the 1000 matching the room's
        // Money parameter.
        Assert.Equal(9000, BetterPrefs.GetInt(AppData.Prefs.Credit_Normal, 0));
        Assert.Equal("Bastoni_Two", Cards(AppWarpManager.AppWarpName));
        Assert.Equal("Bastoni_Ace", Cards("Bob"));

        Tap("Fiche_Low");
        Tap("Confirm");
        // 1000 table money minus the 100 low chip gives 900.
        Assert.Equal(900, Players.current.money);
        Tap("Hit");
        // The room kept my HIT, so the test answers it with card "25-0", which appears as
        // Denari_Three.
        Update("ASK_CARD", Me, "\"25-0\"");
        Frames(1f);
        Assert.Equal("Bastoni_Two Denari_Three", Cards(Players.current.name));
        Tap("Stand");
        // My kept "-" request is answered by naming bob as the next player.
        Chat("CURR_PLAYER", Me, "\"bob\"");
        Frames(1f);
        Assert.Same(Bob, Players.current);
        Update("ASK_CARD", "bob", "\"24-0\"");
        Frames(1f);
        Update("STAY", "bob", "\"HIT\"");
        Chat("NEW_HAND", "server", "{\"players\":[{\"id\":\"" + Me + "\",\"lastHandOutcome\":\"WON\",\"lastAmountWon\":200,\"money\":1100,\"cards\":[14,25,5]},"
            + "{\"id\":\"bob\",\"lastHandOutcome\":\"LOST\",\"lastAmountWon\":0,\"money\":900,\"cards\":[13,24,6]}],\"dealer\":\"bob\"}");
        Frames(0.5f);
        Assert.Equal(Player.HandOutcome.Won, Players.GetPlayerWithOnlineID(Me).lastOutcome);
        Chat("NEW_DECK", "server", "[" + string.Join(",", Enumerable.Range(0, 40).Reverse()) + "]");
        // Five seconds let the next hand start from the reversed deck.
        Frames(5f);
        Assert.Equal("Coppe_Seven", referee.deck.cards[0].name);
        Assert.Equal(1, referee.numberOfGames);
        Assert.Equal(1100, Players.GetPlayerWithOnlineID(Me).money);
        // Bob's 900 minus the new 300 dealer bet gives 600, matching the second "bob BET 300" in
        // the log.
        Assert.Equal(600, Bob.money);
        Assert.Equal("Spade_Three", Cards(AppWarpManager.AppWarpName));
        // The whole log in order, relayed and kept messages alike, including the entries sent
        // under bob's id.
        Assert.Equal(new[] { "bob BET 300", Me + " BET 100", Me + " ASK_CARD HIT", Me + " STAY HIT", Me + " CURR_PLAYER -", "bob CURR_PLAYER -", "bob BET 300", "bob CURR_PLAYER -" }, sent);
    }

    [Fact]
    public void ALeaverIsPlayedByTheClientAndMovesFromUnknownPlayersWait()
    {
        Start();
        WarpClient bob;
        // A real second client, so bob is in the room until he leaves it.
        Phone("bob", out bob);
        Join();
        bob.JoinRoom(AppWarpManager.CurrentRoomID);
        Deal(14, 13, Me);
        Assert.Same(Bob, Players.current);
        string early = Move("CURR_PLAYER", "carl", "\"bob\"");
        // carl is not at the table, so his moves wait in the connector queue. The same string is
        // sent twice, yet only one copy is queued.
        WarpClient.ServerSendChat(AppWarpManager.CurrentRoomID, "server", early);
        WarpClient.ServerSendChat(AppWarpManager.CurrentRoomID, "server", early);
        string card = Move("ASK_CARD", "carl", "\"25-0\""), stay = Move("STAY", "carl", "\"HIT\"");
        WarpClient.ServerSendUpdate(AppWarpManager.CurrentRoomID, Encoding.UTF8.GetBytes(card));
        WarpClient.ServerSendUpdate(AppWarpManager.CurrentRoomID, Encoding.UTF8.GetBytes(stay));
        Frames(0.1f);
        Assert.Equal(new[] { early, card, stay }, Connector.queue_messages);

        // Once bob leaves, the client takes over his seat as a CPU; 240 frames let it bet and act.
        bob.LeaveRoom(AppWarpManager.CurrentRoomID);
        Frames(8f);
        Assert.Equal(Player.PlayerType.LocalCPU, Bob.playerType);
        Assert.NotNull(Bob.AIBrain);
        Assert.Contains("bob BET " + Bob.currentBet, sent);
        Assert.Contains(sent, m => m == "bob ASK_CARD HIT" || m == "bob STAY HIT");
    }

    [Fact]
    public void RecoveryReplaysMissedMovesAndAnExpiredSessionEndsTheMatchWithTheCreditBack()
    {
        Start();
        Join();
        Deal(14, 13, Me);
        // While dropped, bob's BET is missed: the spinner shows and his bet stays 0.
        WarpClient.ServerDropConnection(Me);
        Chat("BET", "bob", "\"100\"");
        Frames(1f);
        Assert.True(UIManager.ShowingSpinner);
        Assert.Equal(0, Bob.currentBet);
        // After 165 more frames the client reconnects and asks RECOVER from the last id it saw;
        // the room keeps that request for the test.
        Frames(5.5f);
        Assert.True(AppWarpManager.RecoveredConnection);
        Assert.Equal(Me + " RECOVER " + Connector.lastReceivedMessageID, sent.Last());
        // Missed moves are replayed in order, giving Bob the bet of 100 and the card Denari_Three.
        Chat("RECOVER", "server", "[" + Move("BET", "bob", "\"100\"") + "," + Move("ASK_CARD", "bob", "\"25-0\"") + "]");
        Frames(1f);
        Assert.False(UIManager.ShowingSpinner);
        Assert.Equal(100, Bob.currentBet);
        Assert.Equal("Bastoni_Ace Denari_Three", Cards("Bob"));
        Chat("BOT", "server", "\"bob\"");
        Frames(0.5f);
        Assert.Equal(Player.PlayerType.LocalCPU, Bob.playerType);

        WarpClient.ServerDropConnection(Me);
        Frames(1f);
        // One 45-second frame lets the dropped session expire. The match then ends, the room id is
        // cleared, the 1000 fee comes back to credit, and toast 1 shows the connection error.
        Runner.Frames(1, 45f);
        Frames(1f);
        Assert.False(UIManager.gameLoaded);
        Assert.False(AppWarpManager.AmOnline);
        Assert.Equal("", AppWarpManager.CurrentRoomID);
        Assert.Equal(10000, BetterPrefs.GetInt(AppData.Prefs.Credit_Normal, 0));
        Assert.Equal("Errore di connessione al server", UIElements.Toasts[1].text);
    }

    [Fact]
    public void AMatchWonOnlineLeavesTheRoomAndItsMenuButtonDisconnects()
    {
        Start();
        Join();
        Deal(14, 13, Me);
        // Bob bets, stands and passes the turn to me, so Stand ends my turn.
        Chat("BET", "bob", "\"100\"");
        Update("STAY", "bob", "\"HIT\"");
        Chat("CURR_PLAYER", "bob", "\"" + Me + "\"");
        Frames(1f);
        Tap("Stand");
        Chat("NEW_HAND", "server", "{\"players\":[{\"id\":\"" + Me + "\",\"lastHandOutcome\":\"WON\",\"lastAmountWon\":100,\"money\":2000,\"cards\":[14,5]},"
            + "{\"id\":\"bob\",\"lastHandOutcome\":\"LOST\",\"lastAmountWon\":0,\"money\":0,\"cards\":[13,6]}],\"dealer\":\"" + Me + "\"}");
        Frames(6f);
        Assert.Single(Players.players);
        Assert.Equal("", AppWarpManager.CurrentRoomID);
        Assert.Equal(11000, BetterPrefs.GetInt(AppData.Prefs.Credit_Normal, 0));
        Tap("Menu");
        Frames(1f);
        Assert.False(UIManager.gameLoaded);
        Assert.False(AppWarpManager.AmOnline);
        // The menu button also disconnects the underlying client.
        Assert.Equal(com.shephertz.app42.unity.wrapper.ConnectionState.DISCONNECTED, WarpClient.GetInstance().GetConnectionState());
    }

    [Fact]
    public void TheMoveTimerBetsThenStandsForAPlayerWhoWaits()
    {
        Start();
        Join();
        sc_GameReferee referee = Deal(14, 13, "bob");
        // After 750 idle frames the turn timer is showing and reads "3".
        Frames(25f);
        Assert.True(referee.turnTimer.activeSelf);
        Assert.Equal("3", referee.turnTimer.GetComponentInChildren<UILabel>().text);
        Frames(6f);
        // Six more seconds and the timer places the 100 bet for me.
        Assert.Equal(Me + " BET 100", sent.Last());
        Frames(31f);
        // Another 31 seconds and it stands for me and passes the turn, as the last two log
        // entries.
        Assert.Equal(new[] { Me + " STAY HIT", Me + " CURR_PLAYER -" }, sent.Skip(sent.Count - 2));
    }

    [Fact]
    public void LeavingAWaitingRoomKeepsTheCreditAndLeavingAfterInitializeRestoresTheBackup()
    {
        // No fee is taken before the server's INITIALIZE: leaving the room, or a dropped
        // connection, keeps the credit.
        Start();
        Join();
        Tap("Settings");
        Tap("Leave");
        Assert.Equal(10000, ProgressTests.Credit);
        Start();
        Join();
        WarpClient.ServerDropConnection(Me);
        Frames(1f);
        // The session expires in a waiting room; no INITIALIZE came, so credit is untouched.
        Runner.Frames(1, 45f);
        Frames(1f);
        Assert.False(UIManager.gameLoaded);
        Assert.Equal(10000, ProgressTests.Credit);

        Start();
        Join();
        Deal(14, 13, "bob");
        // The fee is taken at INITIALIZE, and leaving afterwards restores the 10000.
        Assert.Equal(9000, ProgressTests.Credit);
        Tap("Settings");
        Tap("Leave");
        Assert.Equal(10000, ProgressTests.Credit);
    }

    [Fact]
    public void AServerMessageThatArrivesAsThePlayerLeavesTheMatchIsDropped()
    {
        Start();
        Join();
        Deal(14, 13, "bob");
        Tap("Settings");
        // The BOT message is in flight while the settings page is open and Leave is tapped.
        Chat("BOT", "server", "\"bob\"");
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        // Console output is captured so any exception logged during leaving can be detected;
        // finally restores it even if the click assert fails.
        Console.SetOut(log);
        try
        {
            Assert.True(Runner.Click("Leave"));
            Frames(1f);
        }
        finally
        {
            Console.SetOut(console);
        }
        Assert.False(UIManager.gameLoaded);
        Assert.DoesNotContain("Exception", log.ToString());
    }

    [Fact]
    public void TheFriendsCardHiddenWhileItWaitsToBeOnlineFillsItsListsWhenShownAgain()
    {
        List<MultiplayerCardUI> cards = null;
        try
        {
            // A recent opponent is listed; the card is hidden and shown again before the player
            // goes online (another page opened and closed).
            Start(() =>
            {
                // The buddy is added before the cards are toggled, so their recent lists must fill
                // once online.
                App42Manager.Buddies.Add(new LeaderboardElement(0, "dana", "Dana", "-"));
                // Only visible cards are toggled and later checked.
                cards = MultiplayerCardUI.Instances.Where(c => c.gameObject.activeInHierarchy).ToList();
                foreach (MultiplayerCardUI card in cards)
                {
                    card.gameObject.SetActive(false);
                    card.gameObject.SetActive(true);
                }
                Frames(1f);
            });
            Assert.True(AppWarpManager.AmOnline);
            Assert.NotEmpty(cards);
            foreach (MultiplayerCardUI card in cards)
            {
                Assert.True(card.recentsScroll.activeSelf);
                Assert.False(card.recentsVoid.activeSelf);
            }
        }
        finally
        {
            // Buddies is static, so dana is removed even when an assert fails.
            App42Manager.Buddies.Clear();
        }
    }

    static string Invite(string name)
    {
        // The id is the lowercased name, matching the phone user ids "bob" and "carl".
        return "{\"id\":\"" + name.ToLowerInvariant() + "\",\"numberOfPlayers\":2,\"friends\":false,\"name\":\"" + name + "\",\"pic\":\"-\"}";
    }

    [Fact]
    public void InvitesArePoppedUpInTurnAndTheAnswerGoesBackToTheInviter()
    {
        Start();
        WarpClient carlPhone;
        Inbox bob = Phone("bob", out _), carl = Phone("carl", out carlPhone);
        // Lobby order is me, then phones in the order they connected.
        Assert.Equal(new[] { Me, "bob", "carl" }, AppWarpManager.PlayersInLobby);
        AppWarpManager.SendInvite(2, "bob", "Bob", false);
        Frames(1f);
        // Substring strips "sender " from bob's single chat, leaving the invite JSON with my name.
        Assert.Equal(AppWarpManager.AppWarpName, JSON.Parse(bob.got.Single().Substring(Me.Length + 1))["name"].Value);
        Assert.True(UIManager.ShowingSpinner);
        // Bob's refusal clears the waiting spinner and shows toast 1.
        WarpClient.ServerSendPrivateChat(Me, "bob", "{\"refusedInvite\":true}");
        Frames(1f);
        Assert.False(UIManager.ShowingSpinner);
        Assert.Equal("Invito rifiutato", UIElements.Toasts[1].text);

        // carl leaves the lobby, yet his invite, sent after, is still queued, so both invites wait
        // in arrival order.
        carlPhone.LeaveLobby();
        WarpClient.ServerSendPrivateChat(Me, "bob", Invite("Bob"));
        WarpClient.ServerSendPrivateChat(Me, "carl", Invite("Carl"));
        Frames(1f);
        Assert.Equal(new[] { Me, "bob" }, AppWarpManager.PlayersInLobby);
        Assert.Equal(2, AppWarpManager.InvitesQueue.Count);
        Assert.Equal("HAI RICEVUTO UN INVITO DA\nBob", UIElements.InvitePopups[1].Find("Title").GetComponent<UILabel>().text);
        // Refusing sends the refusal back to bob, then the next queued invite, from Carl, pops up.
        Tap("Invite/No");
        Frames(1f);
        Assert.Equal(Me + " {\"refusedInvite\":true}", bob.got.Last());
        Assert.Equal("HAI RICEVUTO UN INVITO DA\nCarl", UIElements.InvitePopups[1].Find("Title").GetComponent<UILabel>().text);
        // Accepting empties the queue and creates a private room. Its id is sent back to carl
        // only.
        Tap("Invite/Yes");
        Frames(1f);
        Assert.Empty(AppWarpManager.InvitesQueue);
        Assert.Equal("Invite", Warp.roomParams["Privacy"]);
        Assert.Equal(Me + " {\"roomID\":\"" + AppWarpManager.CurrentRoomID + "\"}", carl.got.Single());
    }
}
