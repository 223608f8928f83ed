/*
 * Receives AppWarp client callbacks for a card game and turns them into state on AppWarpManager
 * and into messages for a registered local play server. Lobby and room callbacks chain the next
 * request. Joining the lobby subscribes to it and fetches live lobby info. A join that finds no
 * room creates one and joins it, and a joined room is subscribed and its live info loaded into the
 * shared roomParams. Leaving a room returns to the lobby. Game traffic arrives as JSON Move
 * objects through chat or peer updates; a gate method checks each one, and a move the game cannot
 * take yet goes into the connector's queues instead of being applied. Private chats carry the
 * invite handshake, and game messages are dropped while no local server is registered.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Daltebex;
using com.shephertz.app42.gaming.multiplayer.client;
using com.shephertz.app42.gaming.multiplayer.client.command;
using com.shephertz.app42.gaming.multiplayer.client.events;
using com.shephertz.app42.gaming.multiplayer.client.listener;
using com.shephertz.app42.gaming.multiplayer.client.message;
using com.shephertz.app42.gaming.multiplayer.client.transformer;

/// <summary>
/// Implements all eight AppWarp listener interfaces so one instance can receive every kind of
/// callback; handlers the game does not react to have empty bodies.
/// </summary>
public class Warp :
com.shephertz.app42.gaming.multiplayer.client.listener.ChatRequestListener ,
com.shephertz.app42.gaming.multiplayer.client.listener.ConnectionRequestListener,
com.shephertz.app42.gaming.multiplayer.client.listener.LobbyRequestListener ,
com.shephertz.app42.gaming.multiplayer.client.listener.NotifyListener,
com.shephertz.app42.gaming.multiplayer.client.listener.RoomRequestListener ,
com.shephertz.app42.gaming.multiplayer.client.listener.UpdateRequestListener,
com.shephertz.app42.gaming.multiplayer.client.listener.ZoneRequestListener ,
com.shephertz.app42.gaming.multiplayer.client.listener.TurnBasedRoomListener
{
    /// <summary>
    /// Result codes named by GetResultMessage for logging; the handlers themselves compare results
    /// against WarpResponseResultCode or against raw numbers.
    /// </summary>
    private const byte SUCCESS = 0;
    private const byte AUTH_ERROR = 1;
    private const byte RESOURCE_NOT_FOUND = 2;
    private const byte RESOURCE_MOVED = 3;
    private const byte BAD_REQUEST = 4;
    private const byte CONNECTION_ERR = 5;
    private const byte UNKNOWN_ERROR = 6;
    private const byte RESULT_SIZE_ERROR = 7;
    private const byte SUCCESS_RECOVERED = 8;
    private const byte CONNECTION_ERROR_RECOVERABLE = 9;

    /// <summary>
    /// Set by RegisterLocalServer and cleared by UnregisterLocalServer; the game-message handlers
    /// reach the connector's cache and queues, and call server.ReceiveMessage, through this
    /// reference.
    /// </summary>
    private sc_LocalPlayServer localServer;

    public static string LastLeftUser = string.Empty;

    /// <summary>
    /// Forwards to the registered server's connector, so reading it while no server is registered
    /// throws a NullReferenceException.
    /// </summary>
    public WarpConnector warpConnector { get { return localServer.warpConnector; } }

    /// <summary>
    /// Properties of the current room, shared statically: replaced by onGetLiveRoomInfoDone,
    /// emptied by onLeaveRoomDone, and read by onJoinRoomDone for the keys "Privacy", "friendID",
    /// "Random" and "Money".
    /// </summary>
    public static Dictionary<string, object> roomParams;

    /// <summary>
    /// Counts retries made by _RetryDisconnect; reset to zero once the retry limit is passed.
    /// </summary>
    int disconnectionAttempt = 0;

    public void RegisterLocalServer(sc_LocalPlayServer localServer)
    {
        this.localServer = localServer;
    }

    /// <summary>
    /// After this, onChatReceived ignores incoming game messages, and MoveReceived neither applies
    /// nor queues them.
    /// </summary>
    public void UnregisterLocalServer()
    {
        localServer = null;
    }

    #region Utility

    /// <summary>
    /// Turns a result byte into its constant's name for log lines; e.g. 5 gives "CONNECTION_ERR",
    /// and any value outside 0 to 9, such as 111, gives "UNKNOWN CODE (111)".
    /// </summary>
    public static string GetResultMessage(byte code)
    {
        switch (code)
        {
            case SUCCESS:
                return "SUCCESS";
            case AUTH_ERROR:
                return "AUTH_ERROR";
            case RESOURCE_NOT_FOUND:
                return "RESOURCE_NOT_FOUND";
            case RESOURCE_MOVED:
                return "RESOURCE_MOVED";
            case BAD_REQUEST:
                return "BAD_REQUEST";
            case CONNECTION_ERR:
                return "CONNECTION_ERR";
            case UNKNOWN_ERROR:
                return "UNKNOWN_ERROR";
            case RESULT_SIZE_ERROR:
                return "RESULT_SIZE_ERROR";
            case SUCCESS_RECOVERED:
                return "SUCCESS_RECOVERED";
            case CONNECTION_ERROR_RECOVERABLE:
                return "CONNECTION_ERROR_RECOVERABLE";
            default:
                return "UNKNOWN CODE (" + code + ")";
        }
    }

    #endregion Utility

    #region Connection

    /// <summary>
    /// Only stores the raw result code on AppWarpManager; nothing else is done in this handler.
    /// </summary>
    public void onConnectDone(ConnectEvent eventObj)
    {
        AppWarpManager.OnConnectDoneResponse = eventObj.getResult();
    }

    public void onDisconnectDone(ConnectEvent eventObj)
    {
        AppWarpManager.OnDisconnectDoneResponse = eventObj.getResult();
    }

    /// <summary>
    /// Retries a disconnect up to four times. Calls one to four each wait two seconds of level
    /// time, polling once per frame, then call AppWarpManager.Disconnect. The fifth call logs
    /// "after 5 attempts" and resets the counter so a later sequence starts over. It must run as a
    /// coroutine for the wait to take effect.
    /// </summary>
    IEnumerator _RetryDisconnect()
    {
        if (++disconnectionAttempt <= 4)
        {
            float t = Time.timeSinceLevelLoad;
            while (Time.timeSinceLevelLoad - t < 2)
                yield return 0;

            AppWarpManager.Disconnect();
        }
        else
        {
            BetterMonoBehaviour<AppWarpManager>.Instance.Log("Disconnection failed after " + disconnectionAttempt + " attempts");
            disconnectionAttempt = 0;
        }
    }

    public void onInitUDPDone(byte resultCode)
    {

    }

    #endregion Connection

    #region Lobby

    /// <summary>
    /// On success clears the current room ID and subscribes to the lobby, which leads to
    /// onSubscribeLobbyDone and then to the live lobby info request; a failed join does nothing.
    /// </summary>
    public void onJoinLobbyDone(LobbyEvent eventObj)
    {
        if (eventObj.getResult() == WarpResponseResultCode.SUCCESS)
        {
            BetterMonoBehaviour<AppWarpManager>.Instance.Log("joinLobbyOK");
            AppWarpManager.CurrentRoomID = string.Empty;

            AppWarpManager.WC.SubscribeLobby();
        }
    }

    public void onLeaveLobbyDone(LobbyEvent eventObj) { }

    /// <summary>
    /// Asks for live lobby info whatever the subscribe result was.
    /// </summary>
    public void onSubscribeLobbyDone(LobbyEvent eventObj)
    {
        AppWarpManager.WC.GetLiveLobbyInfo();
    }

    public void onUnSubscribeLobbyDone(LobbyEvent eventObj) { }

    /// <summary>
    /// Rebuilds the lobby player list from scratch on every call, so users no longer reported drop
    /// out; a null user array gives an empty list. The player is marked online whenever an event
    /// object arrives, regardless of its result.
    /// </summary>
    public void onGetLiveLobbyInfoDone(LiveRoomInfoEvent eventObj)
    {
        if (eventObj != null)
        {
            string[] playersInLobby = eventObj.getJoinedUsers();
            AppWarpManager.PlayersInLobby = new List<string>();

            if (playersInLobby != null)
            {
                for (int i = 0; i < playersInLobby.Length; i++)
                {
                    AppWarpManager.PlayersInLobby.AddOnce(playersInLobby[i]);
                }
            }

            BetterMonoBehaviour<AppWarpManager>.Instance.Log("AM ONLINE");
            AppWarpManager.AmOnline = true;
        }
    }

    #endregion Lobby

    #region Zone Request Listener API

    public void onInvokeZoneRPCDone(RPCEvent rpcEvent) { }

    public void onDeleteRoomDone(RoomEvent eventObj) { }

    public void onGetAllRoomsDone(AllRoomsEvent eventObj) { }

    /// <summary>
    /// A successfully created room is joined at once, so room creation always continues in
    /// onJoinRoomDone; failures are only logged.
    /// </summary>
    public void onCreateRoomDone(RoomEvent eventObj)
    {
        if (eventObj.getResult() == WarpResponseResultCode.SUCCESS)
        {
            BetterMonoBehaviour<AppWarpManager>.Instance.Log("room created");
            AppWarpManager.WC.JoinRoom(eventObj.getData().getId());
        }
        else
        {
            BetterMonoBehaviour<AppWarpManager>.Instance.Log("room create fail " + eventObj.getResult());
        }
    }

    public void onGetOnlineUsersDone(AllUsersEvent eventObj) { }

    public void onGetLiveUserInfoDone(LiveUserInfoEvent eventObj) { }

    public void onSetCustomUserDataDone(LiveUserInfoEvent eventObj) { }

    public void onGetMatchedRoomsDone(MatchedRoomsEvent matchedRoomsEvent) { }

    #endregion Zone Request Listener API

    #region Room Request Listener API

    public void onInvokeRoomRPCDone(RPCEvent rpcEvent) { }

    public void onSubscribeRoomDone(RoomEvent eventObj)
    {
        if (eventObj.getResult() == WarpResponseResultCode.SUCCESS)
        {
            BetterMonoBehaviour<AppWarpManager>.Instance.Log("room subscribed");

            AppWarpManager.WC.GetLiveRoomInfo(AppWarpManager.CurrentRoomID);
        }
    }

    public void onUnSubscribeRoomDone(RoomEvent eventObj) { }

    /// <summary>
    /// Drives the outcome of a room join. On success the room ID is stored first; then a pending
    /// invite cancellation makes the player leave at once, or an invite room sends its ID privately
    /// to the invited friend before the room is subscribed and the lobby unsubscribed. A not-found
    /// result creates a new room when the parameters allow it, and a bad request goes back to the
    /// lobby.
    /// </summary>
    public void onJoinRoomDone(RoomEvent eventObj)
    {
        BetterMonoBehaviour<AppWarpManager>.Instance.Log("onJoinRoomDone " + GetResultMessage(eventObj.getResult()));

        if (eventObj.getResult() == WarpResponseResultCode.SUCCESS) // room joined
        {
            AppWarpManager.CurrentRoomID = eventObj.getData().getId();
            // canceledInvite is set by onPrivateChatReceived when a cancellation arrives with no
            // invite queued; resetting it here means only this one join is abandoned.
            if (AppWarpManager.canceledInvite)
            {
                BetterMonoBehaviour<AppWarpManager>.Instance.Log("Invite Canceled");
                AppWarpManager.canceledInvite = false;
                AppWarpManager.LeaveRoom();
                return;
            }
            // The friend receives {"roomID": id}, which onPrivateChatReceived handles by joining
            // that room; a failed send ends the connection through ExplosiveDisconnection.
            if (roomParams != null && roomParams.ContainsKey("Privacy") && roomParams["Privacy"].Equals("Invite") && roomParams.ContainsKey("friendID"))
            {
                SimpleJSON.JSONClass msg = new SimpleJSON.JSONClass();
                msg["roomID"] = AppWarpManager.CurrentRoomID;
                try
                {
                    AppWarpManager.WC.sendPrivateChat(roomParams["friendID"].ToString(), msg.ToString());
                }
                catch (Exception ex)
                {
                    BetterMonoBehaviour<AppWarpManager>.Instance.Log(ex.Message);
                    AppWarpManager.ExplosiveDisconnection("Errore di connessione al server");
                }
            }
            // Subscribing leads to onSubscribeRoomDone and then onGetLiveRoomInfoDone, which
            // refreshes roomParams with this room's properties.
            AppWarpManager.WC.SubscribeRoom(eventObj.getData().getId());
            AppWarpManager.WC.UnsubscribeLobby();
        }
        else if (eventObj.getResult() == WarpResponseResultCode.RESOURCE_NOT_FOUND) // room is full or invalid
        {
            // Only matchmaking parameters trigger a fallback room. The room name joins two float
            // clocks, e.g. "12.5_3.25". The "Random" value must parse as an int, or int.Parse
            // throws before any room is created.
            if (roomParams != null && roomParams.ContainsKey("Random") && roomParams.ContainsKey("Money"))
            {
                BetterMonoBehaviour<AppWarpManager>.Instance.Log("room not found, create with numberofp " + roomParams["Random"] + roomParams["Money"] + " owner " + AppWarpManager.AppWarpID);
                AppWarpManager.WC.CreateRoom(Time.realtimeSinceStartup.ToString() + "_" + Time.timeSinceLevelLoad.ToString(), AppWarpManager.AppWarpID, int.Parse(roomParams["Random"].ToString()), roomParams);
            }
        }
        else if (eventObj.getResult() == WarpResponseResultCode.BAD_REQUEST)
        {
            // A bad request forgets the room and rejoins the lobby, restarting the lobby chain.
            AppWarpManager.CurrentRoomID = string.Empty;
            AppWarpManager.WC.JoinLobby();
        }
    }

    /// <summary>
    /// Qua è dove finiscono tutti i giocatori quando si slogga
    /// </summary>
    /// <param name="eventObj"></param>
    public void onLeaveRoomDone(RoomEvent eventObj)
    {
        // Runs after every room leave, whatever caused it: room state is reset and the lobby
        // rejoined, which starts the lobby chain again. The shared roomParams dictionary is
        // emptied in place rather than replaced.
        AppWarpManager.CurrentRoomID = string.Empty;
        BetterMonoBehaviour<AppWarpManager>.Instance.Log("Left room");
        GotRoomInfo = false;

        if (roomParams != null)
        {
            roomParams.Clear();
        }

        AppWarpManager.WC.JoinLobby();
    }

    /// <summary>
    /// Set once live room info has been read; cleared on leaving a room.
    /// </summary>
    public static bool GotRoomInfo = false;

    /// <summary>
    /// Only a successful result replaces roomParams with the room's properties; a failure keeps the
    /// previous dictionary.
    /// </summary>
    public void onGetLiveRoomInfoDone(LiveRoomInfoEvent eventObj)
    {
        if (((RoomEvent)eventObj).getResult() == WarpResponseResultCode.SUCCESS)
        {
            BetterMonoBehaviour<AppWarpManager>.Instance.Log("Got room info");
            GotRoomInfo = true;
            roomParams = eventObj.getProperties();
        }
    }

    public void onSetCustomRoomDataDone(LiveRoomInfoEvent eventObj) { }

    public void onUpdatePropertyDone(LiveRoomInfoEvent lifeLiveRoomInfoEvent) { }

    public void onLockPropertiesDone(byte result) { }

    public void onUnlockPropertiesDone(byte result) { }

    #endregion Room Request Listener API

    #region TurnBasedRoomListener API

    /// <summary>
    /// Any result other than 0 resends the last move through AppWarpManager, with no retry limit in
    /// this handler.
    /// </summary>
    public void onSendMoveDone(byte result)
    {
        BetterMonoBehaviour<AppWarpManager>.Instance.Log("onSendMoveDone " + GetResultMessage(result));

        if (result != 0)
        {
            AppWarpManager.ResendLastMove();
        }
    }

    public void onStartGameDone(byte result)
    {

    }

    public void onStopGameDone(byte result)
    {

    }

    public void onGetMoveHistoryDone(byte result, MoveEvent[] moves)
    {

    }

    #endregion TurnBasedRoomListener API

    #region Chat Request Listener API

    public void onSendChatDone(byte result)
    {
        BetterMonoBehaviour<AppWarpManager>.Instance.Log("onSendChatDone " + GetResultMessage(result));
        // Neither 0 nor 111 triggers a resend; every other result resends the last chat move. 111
        // would log as "UNKNOWN CODE (111)".
        if (result != 0 && result != 111)
        {
            AppWarpManager.ResendLastChatMove();
        }
    }

    public void onSendPrivateChatDone(byte result) { }

    public void onSendUpdateDone(byte result) { }

    public void onSendPrivateUpdateDone(byte result) { }

    #endregion Chat Request Listener API

    #region Notify Listener API
    public void onRoomCreated(RoomData eventObj) { }

    public void onRoomDestroyed(RoomData eventObj) { }

    /// <summary>
    /// When a known, non-CPU player leaves, their online ID is added to the connector's bot list,
    /// which is created on first use; unknown names are ignored. This path reads localServer
    /// without a null check, so it needs a registered server.
    /// </summary>
    public void onUserLeftRoom(RoomData eventObj, string username)
    {
        Debug.Log(string.Format("Player {0} left room", username));

        if (Players.GetPlayerWithOnlineID(username) != null)
        {
            Debug.Log("Player found... switching to bot");
            if (Players.GetPlayerWithOnlineID(username).playerType != Player.PlayerType.LocalCPU)
            {
                if (this.localServer.warpConnector.cache.botIDs == null)
                {
                    this.localServer.warpConnector.cache.botIDs = new List<string>();
                }
                this.localServer.warpConnector.cache.botIDs.Add(username);
            }
        }
    }

    public void onUserJoinedRoom(RoomData eventObj, string username) { }

    /// <summary>
    /// Keeps the lobby list and the online status shown by MultiplayerCardUI in step with lobby
    /// notifications.
    /// </summary>
    public void onUserLeftLobby(LobbyData eventObj, string username)
    {
        if (AppWarpManager.PlayersInLobby.Contains(username))
        {
            AppWarpManager.PlayersInLobby.Remove(username);
        }
        MultiplayerCardUI.UpdateOnlineStatus(username, false);
    }

    public void onUserJoinedLobby(LobbyData eventObj, string username)
    {
        AppWarpManager.PlayersInLobby.AddOnce(username);
        MultiplayerCardUI.UpdateOnlineStatus(username, true);
    }

    /// <summary>
    /// Gate for chat moves. Only INITIALIZE is held back, until a GameRefereeHelper exists and is
    /// in the InitialSetup phase. queueMessage is always true, so a held message is always queued
    /// for later.
    /// </summary>
    bool canAcceptChat(ChatEvent eventObj, out bool queueMessage)
    {
        Move msgData = Move.FromJson(eventObj.getMessage());

        SimpleJSON.JSONNode jn = SimpleJSON.JSON.Parse(msgData.move);

        queueMessage = true;


        switch (msgData.type)
        {
            case Move.Type.INITIALIZE:
                if (GameRefereeHelper.instance == null || GameRefereeHelper.instance.currentPhase != sc_GameReferee.GamePhases.InitialSetup)
                    return false;
                break;
        }

        return true;
    }


    /// <summary>
    /// Applies a game message that arrived as room chat. The message ID is recorded before the gate
    /// check, so even a postponed message updates lastReceivedMessageID.
    /// </summary>
    public void onChatReceived(ChatEvent eventObj)
    {
        Move msgData = Move.FromJson(eventObj.getMessage());

        BetterMonoBehaviour<AppWarpManager>.Instance.Log(msgData.ToString());

        SimpleJSON.JSONNode jn = SimpleJSON.JSON.Parse(msgData.move);

        // A chat that arrives after the match's server was unregistered (the player left) has no
        // match to reach.
        if (localServer == null)
            return;
        localServer.warpConnector.lastReceivedMessageID = msgData.id;

        bool queueMessage = false;
        // Postponed events go into queue_chat once; the duplicate check compares object
        // references, so it only catches the very same event object.
        if (!canAcceptChat(eventObj, out queueMessage))
        {
            if (queueMessage)
            {
                bool a = false;
                for (int i = 0; i < localServer.warpConnector.queue_chat.Count; i++)
                {
                    if (localServer.warpConnector.queue_chat[i] == eventObj)
                    {
                        a = true;
                    }
                }
                if (!a)
                {
                    localServer.warpConnector.queue_chat.Add(eventObj);
                    Debug.Log("Postponing chat message: " + (msgData.type + ""));
                }
            }
            return;
        }

        switch (msgData.type)
        {
            case Move.Type.BOT:
                {
                    // The move is a quoted player ID; trimming quote characters turns "\"p2\""
                    // into "p2" before it joins the bot list, which is created on first use.
                    string playerName = msgData.move.Trim(new char[] { '\"' });
                    if (localServer.warpConnector.cache.botIDs == null)
                    {
                        localServer.warpConnector.cache.botIDs = new List<string>();
                    }
                    this.localServer.warpConnector.cache.botIDs.Add(playerName);
                    break;
                }
            case Move.Type.INITIALIZE:
                {
                    // INITIALIZE starts a match from scratch: both postponement queues are
                    // emptied, then players, deck, dealer and dealt cards are rewritten in the
                    // connector's cache.
                    localServer.warpConnector.queue_chat.Clear();
                    localServer.warpConnector.queue_messages.Clear();
                    
                    //Set players
                    bool myPlayerInGame = false;
                    localServer.warpConnector.cache.joinedPlayers = new List<Player>();
                    for (int i = 0; i < jn["players"].Count; i++)
                    {
                        // JSON string nodes print with quotes, so the name is stripped before
                        // comparing. The matching entry becomes the local human and every other
                        // entry a remote human. With no match, only an error is logged and setup
                        // carries on.
                        if (AppWarpManager.AppWarpName.ToString() == jn["players"][i]["name"].ToString().Trim(new char[] { '\"' }))
                        {
                            localServer.warpConnector.cache.joinedPlayers.Add(new Player(jn["players"][i]["name"], Player.PlayerType.LocalHuman, jn["players"][i]["id"]));
                            myPlayerInGame = true;
                        }
                        else
                        {
                            localServer.warpConnector.cache.joinedPlayers.Add(new Player(jn["players"][i]["name"], Player.PlayerType.RemoteHuman, jn["players"][i]["id"]));
                        }
                    }

                    if (!myPlayerInGame)
                    {
                        UnityEngine.Debug.LogError("MULTIPLAYER INIT ERROR: NO HUMAN PLAYER ADDED!!");
                    }
                    //Set deck
                    string deckID = sc_Deck.ConvertJSONToStringID(jn["deck"]);

                    localServer.warpConnector.cache.deckID = deckID;

                    //Set dealer
                    localServer.warpConnector.cache.newDealerID = jn["dealer"];

                    //Set cards distribution
                    localServer.warpConnector.cache.cardDistribution = new Dictionary<string, List<string>>(jn["players"].Count);
                    // Maps each player's id to its cards, converting every card number (sent as a
                    // string) into a card string ID; a repeated id makes Dictionary.Add throw.
                    for (int i = 0; i < jn["players"].Count; i++)
                    {
                        string pid = jn["players"][i]["id"];
                        List<string> cards = new List<string>();
                        for (int cc = 0; cc < jn["players"][i]["cards"].Count; cc++)
                        {
                            cards.Add(sc_Card.ConvertCardNumberToCardStringID(Convert.ToInt32((string)jn["players"][i]["cards"][cc])));
                        }
                        localServer.warpConnector.cache.cardDistribution.Add(pid, cards);
                    }

                    break;
                }


            // These types go to MoveReceived with the raw message, so they pass its own gate and
            // may also end up in queue_messages.
            case Move.Type.RECOVER:
            case Move.Type.BET:
            case Move.Type.ASK_CARD:
            case Move.Type.CURR_PLAYER:
                {
                    MoveReceived(eventObj.getMessage());
                    break;
                }
            case Move.Type.NEW_HAND:
                {
                    // NEW_HAND replaces the per-hand cache dictionaries, keyed by player id, with
                    // the last hand's outcome, winnings and money; any outcome string other than
                    // WON, LOST or BUSTED maps to HandOutcome.Null.
                    localServer.warpConnector.cache.playersOutcome = new Dictionary<string, Player.HandOutcome>();
                    localServer.warpConnector.cache.amountWon = new Dictionary<string, int>();
                    localServer.warpConnector.cache.playersMoney = new Dictionary<string, int>();
                    localServer.warpConnector.cache.cardDistribution = new Dictionary<string, List<string>>();

                    for (int i = 0; i < jn["players"].Count; i++)
                    {
                        string pid = jn["players"][i]["id"];
                        string outcome = jn["players"][i]["lastHandOutcome"];
                        Player.HandOutcome outcomeVal = Player.HandOutcome.Null;
                        switch (outcome)
                        {
                            case "WON":
                                outcomeVal = Player.HandOutcome.Won;
                                break;
                            case "LOST":
                                outcomeVal = Player.HandOutcome.Lose;
                                break;
                            case "BUSTED":
                                outcomeVal = Player.HandOutcome.Busted;
                                break;
                            default:
                                outcomeVal = Player.HandOutcome.Null;
                                break;
                        }

                        localServer.warpConnector.cache.playersOutcome.Add(pid, outcomeVal);
                        localServer.warpConnector.cache.amountWon.Add(pid, jn["players"][i]["lastAmountWon"].AsInt);
                        localServer.warpConnector.cache.playersMoney.Add(pid, jn["players"][i]["money"].AsInt);
                        //cards

                        List<string> cards = new List<string>(1);
                        // Only the last card in each player's list is kept; e.g. cards [12, 5, 31]
                        // keep just 31.
                        int lastInd = jn["players"][i]["cards"].Count - 1;
                        cards.Add(sc_Card.ConvertCardNumberToCardStringID(Convert.ToInt32((string)jn["players"][i]["cards"][lastInd])));

                        localServer.warpConnector.cache.cardDistribution.Add(pid, cards);


                        // For a known player whose first pooled card is neither visible nor
                        // turning visible, that card is flipped.
                        Player p = Players.GetPlayerWithOnlineID(pid);
                        if (p != null)
                        {
                            if (Players.GetPlayerPool(p.name).cards.Count > 0 && Players.GetPlayerPool(p.name).cards[0].currentStatus != sc_Card.CardStatus.Visible && Players.GetPlayerPool(p.name).cards[0].currentStatus != sc_Card.CardStatus.FlippingToVisible)
                            {
                                Players.GetPlayerPool(p.name).cards[0].Flip();
                            }
                        }
                    }


                    //Set dealer
                    localServer.warpConnector.cache.newDealerID = jn["dealer"];

                    // The next-player message goes to WARP before the local server receives the
                    // NEW_HAND message.
                    this.localServer.warpConnector.SendMessageToWARP(new Message_NextPlayer(), Players.current.onlineID, false);


                    Message_NewHand msg = new Message_NewHand();

                    localServer.server.ReceiveMessage(msg, false);
                    break;
                }
            case Move.Type.NEW_DECK:
                {
                    // The move string is wrapped as a JSON node to derive the deck ID; only the
                    // cached ID changes.
                    localServer.warpConnector.cache.deckID = sc_Deck.ConvertJSONToStringID((SimpleJSON.JSONNode)msgData.move);
                    break;
                }
        }
    }

    /// <summary>
    /// Peer updates carry the same move JSON as bytes; they are decoded as UTF-8 and follow the
    /// MoveReceived path, while null events or payloads are ignored.
    /// </summary>
    public void onUpdatePeersReceived(UpdateEvent eventObj)
    {
        if (eventObj != null)
        {
            if (eventObj.getUpdate() != null)
                MoveReceived(System.Text.Encoding.UTF8.GetString(eventObj.getUpdate()));
        }
    }

    public void onUserChangeRoomProperty(RoomData roomData, string sender, Dictionary<string, object> properties, Dictionary<string, string> lockedPropertiesTable) { }

    /// <summary>
    /// Handles the invite handshake carried in private chat, testing keys in order:
    /// "refusedInvite", then "canceledInvite", then a room to join or a new invite. A message with
    /// none of these keys does nothing.
    /// </summary>
    public void onPrivateChatReceived(string sender, string message)
    {
        BetterMonoBehaviour<AppWarpManager>.Instance.Log("got message from " + sender + " content " + message);
        SimpleJSON.JSONNode s = SimpleJSON.JSON.Parse(message);
        // A refusal acts only while the spinner is showing: it hides it, leaves the current room
        // and shows a toast.
        if (s["refusedInvite"] != null)
        {
            if (UIElements.ShowingSpinner)
            {
                UIManager.HideSpinner(false);
                AppWarpManager.LeaveRoom();
                UIManager.ShowToast("Invito rifiutato");
            }
        }
        else if (s["canceledInvite"] != null)
        {
            // Only an invite already taken off the queue (accepted) leaves a room message to drop.
            AppWarpManager.canceledInvite = AppWarpManager.InvitesQueue.Count == 0;
            string idInviteLeavingUser = s["canceledInvite"].Value;

            // If the first queued invite is from the cancelling user and the invite popup is open,
            // that invite stays queued and the Yes button on every invite popup is hidden.
            // Otherwise the newest matching invite is removed: for queue [B, A, C, A] cancelled by
            // A, the reverse loop removes index 3 and stops.
            if (AppWarpManager.InvitesQueue.Count > 0)
            {
                if (AppWarpManager.InvitesQueue[0].friendID.Equals(idInviteLeavingUser) && UIManager.ShowingInvitePopup)
                {
                    foreach (Transform inQ in UIElements.InvitePopups)
                    {
                        inQ.Find("Yes").gameObject.SetActive(false);
                    }
                    UIManager.ShowToast("Invito annullato dall'utente");
                }
                else
                {
                    for (int i = AppWarpManager.InvitesQueue.Count - 1; i >= 0; i--)
                    {
                        if (AppWarpManager.InvitesQueue[i].friendID.Equals(idInviteLeavingUser))
                        {
                            AppWarpManager.InvitesQueue.RemoveAt(i);
                            break;
                        }
                    }
                }
            }
            else
            {
                // With no queued invite, the spinner is hidden and any joined room is left.
                UIManager.HideSpinner(false);
                UIManager.ShowToast("Invito annullato dall'utente");
                if (!AppWarpManager.CurrentRoomID.Equals(string.Empty))
                {
                    AppWarpManager.LeaveRoom();
                }
            }
        }
        else
        {
            // A pending cancellation swallows this one message, such as a late roomID, and is then
            // reset.
            if (AppWarpManager.canceledInvite)
            {
                AppWarpManager.canceledInvite = false;
                return;
            }

            // "roomID" joins the room named by onJoinRoomDone's invite message; a message carrying
            // all five invite fields becomes an Invite passed to AppWarpManager.GotInvite.
            if (s["roomID"] != null)
            {
                AppWarpManager.WC.JoinRoom(s["roomID"].Value);
            }
            else if (s["numberOfPlayers"] != null && s["id"] != null && s["friends"] != null && s["name"] != null && s["pic"] != null)
            {
                AppWarpManager.GotInvite(new Invite(s["id"].Value, s["name"].Value, s["pic"].Value, s["numberOfPlayers"].AsInt, s["friends"].AsBool));
            }
        }
    }
    #endregion Notify Listener API
    /// <summary>
    /// Gate for moves. With no server or connector the move is dropped outright, because
    /// queueMessage is false. BET, STAY and CURR_PLAYER wait until the sender's online ID maps to a
    /// known player, and ASK_CARD also waits while sc_GameReferee.onlineHold_cardMove is set. Every
    /// other type, RECOVER included, is accepted.
    /// </summary>
    bool canAcceptMove(string moveData, out bool queueMessage)
    {
        Move msgData = Move.FromJson(moveData);

        SimpleJSON.JSONNode jn = SimpleJSON.JSON.Parse(msgData.move);

        string playerName = string.Empty;

        queueMessage = true;

        if (localServer == null || localServer.warpConnector == null)
        {
            queueMessage = false;
            return false;
        }

        switch (msgData.type)
        {
            case Move.Type.BET:
                if (Players.GetPlayerWithOnlineID(msgData.sender_id) == null)
                {
                    return false;
                }
                break;
            case Move.Type.STAY:
            case Move.Type.CURR_PLAYER:
                if (Players.GetPlayerWithOnlineID(msgData.sender_id) == null)
                {
                    return false;
                }
                break;
            case Move.Type.ASK_CARD:
                if (sc_GameReferee.onlineHold_cardMove || Players.GetPlayerWithOnlineID(msgData.sender_id) == null)
                {
                    return false;
                }
                break;
        }

        return true;
    }

    /// <summary>
    /// Applies one game move to the local server. Unlike the chat path, lastReceivedMessageID is
    /// set only after the gate accepts the move. Postponed moves go into queue_messages once,
    /// compared as strings, so an identical resend is not queued twice.
    /// </summary>
    public void MoveReceived(string moveData)
    {
        Move msgData = Move.FromJson(moveData);

        BetterMonoBehaviour<AppWarpManager>.Instance.Log("RECEIVED MOVE FROM WARP: " + msgData.ToString());

        SimpleJSON.JSONNode jn = SimpleJSON.JSON.Parse(msgData.move);

        string playerName = string.Empty;

        bool queueMessage = false;
        if (!canAcceptMove(moveData, out queueMessage))
        {
            if (queueMessage)
            {
                bool a = false;
                for (int i = 0; i < localServer.warpConnector.queue_messages.Count; i++)
                {
                    if (localServer.warpConnector.queue_messages[i] == moveData)
                    {
                        a = true;
                    }
                }
                if (!a)
                {
                    localServer.warpConnector.queue_messages.Add(moveData);
                    Debug.Log("Postponing move message: " + (msgData.type + ""));
                }
            }
            return;
        }

        localServer.warpConnector.lastReceivedMessageID = msgData.id;

        switch (msgData.type)
        {
            case Move.Type.BET:
                {
                    playerName = Players.GetPlayerWithOnlineID(msgData.sender_id).name;

                    // The bet arrives as a quoted number: "\"50\"" loses its first and last
                    // characters to give 50. The local server then gets a bet of 50 followed by a
                    // money change of -50 for that player, and the bet keeps the sender's GUID.
                    string tmp = msgData.move.Substring(1, msgData.move.Length - 2);//trim left and right

                    int bet = Convert.ToInt32(tmp);
                    Message_PlayerBet msgBet = new Message_PlayerBet(playerName, bet);
                    msgBet.ChangeGUID(new Guid(msgData.messageGUID));

                    Message_PlayerMoneyChange msgMoney = new Message_PlayerMoneyChange(playerName, -bet, false);

                    localServer.server.ReceiveMessage(msgBet, false);
                    localServer.server.ReceiveMessage(msgMoney, false);

                    break;
                }
            case Move.Type.ASK_CARD:
                {
                    playerName = Players.GetPlayerWithOnlineID(msgData.sender_id).name;
                    // The move holds a card number and an outcome joined by '-': "\"23-1\"" splits
                    // into "\"23" and "1\"", which trim to "23" and "1".
                    string sCard = msgData.move.Split('-')[0].Trim(new char[] { '\"' });
                    string outcome = msgData.move.Split('-')[1].Trim(new char[] { '\"' });

                    // A bust moves play on, adds the player's current bet to the dealer's bet,
                    // shows the player's first card and sends their chips to the dealer seat's
                    // spawn point.
                    if (outcome == "1") //BUSTED
                    {
                        Players.GetPlayerWithName(playerName).lastOutcome = Player.HandOutcome.Busted;
                        Players.GetPlayerWithName(playerName).currentGameStats.sballato++;

                        //NEXT MOVE
                        this.localServer.warpConnector.SendMessageToWARP(new Message_NextPlayer(), Players.current.onlineID, false);
                        
                       
                        //ASSEGNA DENARI
                        Players.GetDealer().currentBet += Players.GetPlayerWithOnlineID(msgData.sender_id).currentBet;

                        //Girare carta
                        if (Players.GetPlayerPool(playerName).cards[0].currentStatus != sc_Card.CardStatus.Visible && Players.GetPlayerPool(playerName).cards[0].currentStatus != sc_Card.CardStatus.FlippingToVisible)
                        {
                            Players.GetPlayerPool(playerName).cards[0].Flip();
                        }

                        //Banco vince soldi
                        Players.GetPlayerSeat(playerName).GetComponentsInChildren<sc_ChipsManager>()[0].PayTo(Players.GetPlayerSeat(Players.GetDealer().name).GetComponentsInChildren<sc_ChipsManager>()[0].transform.Find("SpawnPoint").transform, true, 0f);
                    }
                    else if (outcome == "2") //SETTE E MEZZO
                    {
                        // Outcome "2" clears the outcome, counts the stat, moves play on and shows
                        // the first card, with no chip transfer; any other outcome only clears
                        // lastOutcome.
                        Players.GetPlayerWithName(playerName).lastOutcome = Player.HandOutcome.Null;
                        Players.GetPlayerWithName(playerName).currentGameStats.setteEMezzo++;

                        //NEXT MOVE
                        this.localServer.warpConnector.SendMessageToWARP(new Message_NextPlayer(), Players.current.onlineID, false);

                        //Girare carta
                        if (Players.GetPlayerPool(playerName).cards[0].currentStatus != sc_Card.CardStatus.Visible && Players.GetPlayerPool(playerName).cards[0].currentStatus != sc_Card.CardStatus.FlippingToVisible)
                        {
                            Players.GetPlayerPool(playerName).cards[0].Flip();
                        }
                    }
                    else
                    {
                        Players.GetPlayerWithName(playerName).lastOutcome = Player.HandOutcome.Null;
                    }


                    int cardNumber = Convert.ToInt32(sCard);
                    Message_PlayerMove msgMove = new Message_PlayerMove(playerName, Player.Moves.Hit);
                    msgMove.ChangeGUID(new Guid(msgData.messageGUID));

                    sc_Card card = DeckHelper.FindCard(sc_Card.ConvertCardNumberToCardStringID(cardNumber)[0], sc_Card.ConvertCardNumberToCardStringID(cardNumber)[1]);//Traduce il numero in index e suit e poi cerca la card nel mazzo utilizzato

                    // The flag passed is true when the found card is covered or turning covered.
                    Message_MoveCard msgMoveCard = new Message_MoveCard(card, Players.GetPlayerPool(playerName), card.currentStatus == sc_Card.CardStatus.Covered || card.currentStatus == sc_Card.CardStatus.FlippingToCovered, 0);

                    // Every player with an AI brain records the drawn card.
                    foreach (Player p in Players.players)
                    {
                        if (p.AIBrain != null)
                        {
                            p.AIBrain.RemeberPlayedCard(DeckHelper.FindCard(sc_Card.ConvertCardNumberToCardStringID(cardNumber)[0], sc_Card.ConvertCardNumberToCardStringID(cardNumber)[1]), true);
                        }
                    }

                    // The Hit move is processed first, then the player's move is reset to Null,
                    // then the card move is processed. Setting onlineHold_cardMove last makes
                    // canAcceptMove queue any further ASK_CARD until the flag is cleared.
                    localServer.server.ReceiveMessage(msgMove, true);
                    Players.GetPlayerWithOnlineID(msgData.sender_id).SetMove(Player.Moves.Null);
                    localServer.server.ReceiveMessage(msgMoveCard, false);
                    sc_GameReferee.onlineHold_cardMove = true;

                    break;
                }
            case Move.Type.STAY:
                {
                    playerName = Players.GetPlayerWithOnlineID(msgData.sender_id).name;

                    Message_PlayerMove msgMove = new Message_PlayerMove(playerName, Player.Moves.Stand);
                    msgMove.ChangeGUID(new Guid(msgData.messageGUID));

                    localServer.server.ReceiveMessage(msgMove, false);
                    break;
                }
            case Move.Type.CURR_PLAYER:
                {
                    playerName = Players.GetPlayerWithOnlineID(msgData.sender_id).name;
                    // The move is the next player's online ID in quotes; an unknown ID is logged,
                    // and the message is still built with a null player.
                    Player nextPlayer = Players.GetPlayerWithOnlineID(msgData.move.Trim(new char[] { '\"' }));
                    if (nextPlayer == null)
                    {
                        UnityEngine.Debug.LogError("ERROR!");
                    }
                    Message_NextPlayer msgPlayer = new Message_NextPlayer(nextPlayer);
                    msgPlayer.ChangeGUID(new Guid(msgData.messageGUID));

                    localServer.server.ReceiveMessage(msgPlayer, false);
                    break;
                }
            case Move.Type.RECOVER:
                {
                    // RECOVER carries a quoted JSON array of moves; each element goes back through
                    // MoveReceived in array order, so each one is gated, possibly queued and
                    // applied on its own.
                    SimpleJSON.JSONArray array = SimpleJSON.JSON.Parse(msgData.move.Trim(new char[] { '\"' })).AsArray;
                    foreach (SimpleJSON.JSONNode node in array)
                    {
                        MoveReceived(node.ToString());
                    }
                    break;
                }
        }
    }

    public void onMoveCompleted(MoveEvent moveEvent)
    {

    }
    public void onUserPaused(string locid, bool isLobby, string username)
    {

    }

    public void onUserResumed(string locid, bool isLobby, string username)
    {

    }

    /// <summary>
    /// Only logs the first turn; no game state changes here.
    /// </summary>
    public void onGameStarted(string sender, string roomId, string nextTurn)
    {

        BetterMonoBehaviour<AppWarpManager>.Instance.Log("received start " + nextTurn);
    }
    IEnumerator _Start(string nextTurn)
    {
        Debug.LogError("BRISCOLA FIX: _Start call");
        return null;
    }
    public void onGameStopped(string sender, string roomId)
    {
    }


    public void onPrivateUpdateReceived(string sender, byte[] update, bool fromUdp)
    {
    }

}
