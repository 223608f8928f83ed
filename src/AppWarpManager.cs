/*
 * Keeps one persistent Unity object that owns the AppWarp client connection for online matches.
 * Awake initializes the client, registers one Warp listener for seven listener kinds, and
 * schedules two half-second polls. Responses reads the result codes left in the static
 * OnConnectDoneResponse and OnDisconnectDoneResponse fields on the main thread. From each code it
 * chooses a fresh login, a session recovery, a retry or a forced disconnect. Connection, invites,
 * random matchmaking and recovery share static state such as AmOnline, CurrentRoomID and
 * InvitesQueue, and most waits are coroutines that poll that state every frame.
 * ExplosiveDisconnection is the common exit: it resets that state and returns the UI to the main
 * menu.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

using SimpleJSON;

using com.shephertz.app42.gaming.multiplayer.client;
using com.shephertz.app42.gaming.multiplayer.client.command;
using com.shephertz.app42.gaming.multiplayer.client.events;
using com.shephertz.app42.gaming.multiplayer.client.listener;
using com.shephertz.app42.gaming.multiplayer.client.message;
using com.shephertz.app42.gaming.multiplayer.client.transformer;
using com.shephertz.app42.paas.sdk.csharp.gamestats;
using SetteEMezzoLogic.Referee;
using SocialNetwork = SocialCommon.SocialNetwork;

/// <summary>
/// The class derives from a generic BetterMonoBehaviour parameterized with itself. The static
/// members below reach the live component through Instance, which they use to start coroutines,
/// call Invoke and write log lines.
/// </summary>
public class AppWarpManager : BetterMonoBehaviour
        <AppWarpManager>
{
    /// <summary>
    /// The key, host address and port are passed once to WarpClient.initialize in Awake.
    /// </summary>
    private static readonly string Key = "YOUR_APPWARP_API_KEY";
    private static readonly string IP = "203.0.113.10";
    private static readonly int PORT = 12346;

    /// <summary>
    /// The PLAYER_ keys name the fields of the user data JSON that SendDataToServer builds.
    /// ManageBuddies reads the app42id, name and image keys back from player entries.
    /// </summary>
    public static readonly string PLAYER_ID = "id";
    public static readonly string PLAYER_NAME = "name";
    public static readonly string PLAYER_PIC = "image";
    public static readonly string PLAYER_APP42_ID = "app42id";
    public static readonly string PLAYER_APP_VERSION = "app_version";
    public static readonly string PLAYER_SOCIAL = "social";
    public static readonly string PLAYER_SOCIAL_ID = "social_id";
    public static readonly string PLAYER_SOCIAL_TYPE = "social_type";

    public static WarpClient WC
    {
        // Every access calls WarpClient.GetInstance. Awake calls initialize before the first WC
        // access in this class.
        get { return WarpClient.GetInstance(); }
    }

    /// <summary>
    /// Pending invites in arrival order; index 0 is the one the popup shows. AcceptInvite,
    /// LookForRandomMatch, Disconnect and ExplosiveDisconnection send a refusal to each remaining
    /// sender and then clear the list.
    /// </summary>
    public static List<Invite> InvitesQueue = new List<Invite>();
    public static List<string> PlayersInLobby = new List<string>();

    /// <summary>
    /// Indicate if the user is currently online
    /// </summary>
    public static bool AmOnline = false;
    /// <summary>
    /// Giver the ID of the room I joined
    /// </summary>
    public static string CurrentRoomID = String.Empty;
    /// <summary>
    /// The listener taking care of callbacks from AppWarp
    /// </summary>
    static Warp warp = null;
    public static Warp listeners
    {
        // Returns the Warp created in Awake, or null before Awake has run.
        get { return warp; }
    }

    /// <summary>
    /// A null value means no result is pending. Responses handles a non-null code once and then
    /// sets the field back to null, so if two codes are written between polls, only the last one is
    /// seen.
    /// </summary>
    public static byte? OnConnectDoneResponse = null;
    public static byte? OnDisconnectDoneResponse = null;
    /// <summary>
    /// Set true by CancelInvite and reset to false by SendInvite.
    /// </summary>
    public static bool canceledInvite = false;
    public static bool InviteFriends = false;
    public static string InviteFriendName = null;
    /// <summary>
    /// RematchTimeout keeps waiting only while WaitingForRematch is true and RematchOK is false.
    /// LeaveRoom, NoRematch, InitMatch and ExplosiveDisconnection each clear WaitingForRematch.
    /// </summary>
    public static bool WaitingForRematch = false;
    public static bool RematchOK = false;
    /// <summary>
    /// Holds the id of the last friend invited by _SendInvite. CancelInvite sends a cancel message
    /// only when this is non-empty.
    /// </summary>
    private static string InviteFriendID = String.Empty;
    public static bool RecoveredConnection = false;
    /// <summary>
    /// AttemptingRecovery makes Responses treat a later SUCCESS code as a recovered session instead
    /// of a fresh login. recoverAttempts counts calls to _RecoverConnection, up to five.
    /// </summary>
    public static bool AttemptingRecovery = false;
    public static int recoverAttempts = 0;

    private void Awake()
    {
        // Keeps the game loop running while the app is unfocused, so the repeating polls and
        // coroutines continue.
        Application.runInBackground = true;

        AmOnline = false;
        DebugEnabled = true;
        // Runs before the first WC access below, since WC.gameObject and the listener registration
        // both go through the client singleton.
        WarpClient.initialize(Key, IP, PORT);
        warp = new Warp();
        DontDestroyOnLoad(WC.gameObject);

        //Add required listeners, this is important or else AppWarp won't notify you since it is  multiplayer  API
        WC.AddChatRequestListener(warp);
        WC.AddConnectionRequestListener(warp);
        WC.AddLobbyRequestListener(warp);
        WC.AddNotificationListener(warp);
        WC.AddRoomRequestListener(warp);
        WC.AddUpdateRequestListener(warp);
        WC.AddZoneRequestListener(warp);

        WarpClient.setRecoveryAllowance(40);
        // Both methods are called by name every 0.5 s, starting 0.5 s after Awake. A connect
        // result can therefore wait up to half a second before it is acted on.
        InvokeRepeating("Responses", 0.5f, 0.5f);
        InvokeRepeating("Spinner", 0.5f, 0.5f);

        // The object is detached from its parent because DontDestroyOnLoad only keeps root objects
        // alive across scene loads.
        transform.parent = null;
        DontDestroyOnLoad(gameObject);
    }

    public void Initialize()
    {
        initializedOnline = true;
    }

    /// <summary>
    /// While localServer is null, this searches every frame for the "Server" child of the "Game
    /// Logic" object. Once found, the server is handed to the listener a single time.
    /// UnregisterLocalSetteEMezzoServer sets the field back to null so a later scene's server is
    /// found and registered again.
    /// </summary>
    void Update()
    {
        if (localServer == null && GameObject.Find("Game Logic") != null)
        {
            localServer = GameObject.Find("Game Logic").transform.Find("Server")
                                   .GetComponent<sc_LocalPlayServer>();
            if (localServer != null)
                listeners.RegisterLocalServer(localServer);
        }
    }

    public void UnregisterLocalSetteEMezzoServer()
    {
        localServer = null;
    }


    #region Responses

    /// <summary>
    /// Keeps the connection spinner in step with the connection, only on the two multiplayer
    /// subpages and only outside a loaded game. It shows or hides the spinner only when the current
    /// state differs from what is wanted, so repeated ticks do not show it again. Example: the
    /// client state is CONNECTED (2) but AmOnline is still false, so shouldBeVisible is false and
    /// the spinner stays up.
    /// </summary>
    private void Spinner()
    {
        var currentPage = UIManager.CurrentPage;
        var currentSubPage = UIManager.CurrentSubPage;
        if (currentSubPage != UIManager.SubPage.MultiPlayer &&
            currentSubPage != UIManager.SubPage.MultiDetails)
            return;

        if (UIManager.gameLoaded)
            return;

        var shouldBeVisible = WC.GetConnectionState() == CONNECTED && AmOnline;
        var isVisible = UIManager.ShowingSpinnerWithText("connessione al server...");
        if (shouldBeVisible && isVisible)
            UIManager.HideSpinner();
        else if (!shouldBeVisible && !isVisible)
        {
            // An exception from ShowSpinner is discarded; the next 0.5 s tick tries again.
            try
            {
                UIManager.ShowSpinner(text: "connessione al server...");
            }
            catch (Exception) { }
        }
    }

    /// <summary>
    /// Handles a pending disconnect result before a pending connect result. A disconnect hides the
    /// spinner, resets recoverAttempts and marks the user offline.
    /// </summary>
    private void Responses()
    {

        if (OnDisconnectDoneResponse != null)
        {
            Log("on disconnect " + Warp.GetResultMessage((byte)OnDisconnectDoneResponse));

            UIManager.HideSpinner(true);
            recoverAttempts = 0;
            AmOnline = false;

            OnDisconnectDoneResponse = null;
        }

        if (OnConnectDoneResponse != null)
        {
            Log("on connect " + Warp.GetResultMessage((byte)OnConnectDoneResponse));

            // The byte? field is compared through a lifted comparison with the int value of the
            // constant. On success, all three attempt counters are reset.
            if (OnConnectDoneResponse == (int)SUCCESS)
            {
                recoverAttemptsOnConnect = 0;
                reconnectionAttempt = 0;
                recoverAttempts = 0;

                // A success that follows a recovery request counts as a resumed session. The user
                // is marked online, and missed moves are requested only inside a loaded game.
                if (AttemptingRecovery)
                {
                    RecoveredConnection = true;
                    AmOnline = true;

                    if (UIManager.gameLoaded)
                    {
                        RequestLostMoves();
                    }

                    AttemptingRecovery = false;
                }
                else
                {
                    // A fresh login publishes the user data and then joins the lobby. AmOnline is
                    // not changed on this path.
                    AttemptingRecovery = false;
                    RecoveredConnection = false;

                    SendDataToServer();
                    ConnectToLobby();
                }

            }
            else if (OnConnectDoneResponse == (int)SUCCESS_RECOVERED)
            {
                recoverAttemptsOnConnect = 0;
                RecoveredConnection = true;
                AmOnline = true;
                reconnectionAttempt = 0;
                recoverAttempts = 0;

                if (UIManager.gameLoaded)
                {
                    RequestLostMoves();
                }

                AttemptingRecovery = false;
            }
            else if (OnConnectDoneResponse == (int)CONNECTION_ERROR_RECOVERABLE ||
                     OnConnectDoneResponse == (int)AUTH_ERROR)
            {
                if (UIManager.gameLoaded)
                {
                    if (!(goneInBG && Time.realtimeSinceStartup - BGtime > 30f) && recoverAttemptsOnConnect < 7)
                    {
                        AttemptingRecovery = true;
                        RecoveredConnection = false;

                        // RecoverConnection waits 5 s before trying. recoverAttemptsOnConnect
                        // counts error codes here, while _RecoverConnection keeps its own limit of
                        // five calls.
                        Instance.RecoverConnection();
                        recoverAttemptsOnConnect++;
                    }
                    else
                    {
                        if (goneInBG && Time.realtimeSinceStartup - BGtime > 30f)
                        {
                            goneInBG = false;
                            recoverAttemptsOnConnect = 0;

                            ExplosiveDisconnection("Sei stato troppo a lungo\nfuori dal gioco");
                        }
                        else
                        {
                            if (recoverAttemptsOnConnect < 7)
                            {
                                RefreshConnection();
                            }
                            else
                            {
                                recoverAttemptsOnConnect = 0;
                                ExplosiveDisconnection("Connessione persa");
                            }
                        }
                    }
                }
                else
                {
                    // Outside a game, attemptingReconnection stops a second _RetryConnect from
                    // starting while one is already running. With no network reachability, the
                    // session is ended at once with a toast.
                    if (!attemptingReconnection)
                    {
                        if (Application.internetReachability != NetworkReachability.NotReachable)
                        {
                            Instance.StartCoroutine(_RetryConnect());
                        }
                        else
                        {
                            UIManager.ShowToast("Non sei connesso a Internet");
                            ExplosiveDisconnection("Errore di connessione al server");
                        }
                    }
                }
            }
            else
            {
                // Any other code, such as CONNECTION_ERR or UNKNOWN_ERROR, ends a running game at
                // once. Outside a game it uses the same retry rules as above.
                if (UIManager.gameLoaded)
                {
                    ExplosiveDisconnection("Errore di connessione al server");
                }
                else
                {
                    if (!attemptingReconnection)
                    {
                        if (Application.internetReachability != NetworkReachability.NotReachable)
                        {
                            Instance.StartCoroutine(_RetryConnect());
                        }
                        else
                        {
                            UIManager.ShowToast("Non sei connesso a Internet");
                            ExplosiveDisconnection("Errore di connessione al server");
                        }
                    }
                }
            }
            // The field is cleared after every branch, so each code is handled once.
            OnConnectDoneResponse = null;
        }
    }

    public static void RefreshConnection()
    {
        // Static callers start coroutines through Instance, because a coroutine needs a live
        // MonoBehaviour.
        Instance.StartCoroutine(_RefreshConnection());
    }

    /// <summary>
    /// Disconnect also clears the room id, refuses queued invites and marks the user offline. The
    /// loop then waits frame by frame until the client reports DISCONNECTED (0) before calling
    /// Connect.
    /// </summary>
    static IEnumerator _RefreshConnection()
    {
        Instance.Log("Refresh connection");
        if (WC.GetConnectionState() != DISCONNECTED)
            Disconnect();
        Instance.Log("disconnection");

        while (WC.GetConnectionState() != DISCONNECTED)
        {
            yield return 0;
        }
        Instance.Log("disconnected");

        Connect();
    }

    /// <summary>
    /// Waits 5 s, then makes up to four Connect calls 5 s apart and stops early once AmOnline is
    /// true. The pre-increment gives attempts 1 to 4; at 5 the loop ends, for about 25 s in all.
    /// Failure results that arrive meanwhile do not start another retry, because
    /// attemptingReconnection is true.
    /// </summary>
    IEnumerator _RetryConnect()
    {
        attemptingReconnection = true;
        var t = Time.timeSinceLevelLoad;
        while (Time.timeSinceLevelLoad - t < 5)
            yield return 0;

        Log("Retry");
        while (++reconnectionAttempt < 5)
        {
            Connect();
            t = Time.timeSinceLevelLoad;
            while (Time.timeSinceLevelLoad - t < 5)
                yield return 0;
            if (AmOnline)
                break;
        }

        if (!AmOnline)
        {
            // When every attempt fails, the count logged here is 5.
            Log("Reconnection failed after " + this.reconnectionAttempt + " attempts");
            ExplosiveDisconnection("Errore di connessione al server");
        }

        reconnectionAttempt = 0;
        attemptingReconnection = false;
    }

    #endregion

    #region Invite

    /// <summary>
    /// The new invite is queued, but the popup always shows the head of the queue, which may be an
    /// older invite. If a popup is already visible, nothing is shown until RefuseInvite advances
    /// the queue.
    /// </summary>
    public static void GotInvite(Invite invite)
    {
        InvitesQueue.Add(invite);
        if (!UIManager.ShowingInvitePopup)
        {
            var first = InvitesQueue[0];
            UIManager.ShowInvite(first.name, first.picURL, first.numberOfPlayers, first.friends);
        }
    }

    /// <summary>
    /// Takes the head invite and creates a room for it, with the invited player count as the room's
    /// capacity. The room name joins two clock readings, for example realtime 12.5 and level time
    /// 3.2 give "12.5_3.2". The room properties are also stored in Warp.roomParams.
    /// </summary>
    public static void AcceptInvite()
    {
        if (InvitesQueue.Count > 0)
        {
            var inv = InvitesQueue[0];
            InvitesQueue.RemoveAt(0);
            UIManager.ShowSpinner();
            var properties = new Dictionary<string, object>
                                 {
                                     {"friendID", inv.friendID},
                                     {"friendName", inv.name},
                                     {"numberOfPlayers", inv.numberOfPlayers},
                                     {"Friend", inv.friends ? "True" : "False"},
                                     {"Privacy", "Invite"}
                                 };

            InviteFriendName = inv.name;
            InviteFriends = inv.friends;
            Warp.roomParams = properties;
            WC.CreateRoom(Time.realtimeSinceStartup.ToString() + "_" + Time.timeSinceLevelLoad.ToString(),
                          AppWarpID, inv.numberOfPlayers, properties);

            // showNext is false, so RefuseInvite does not change the list while this loop walks
            // it. The list is cleared afterwards.
            for (int i = 0; i < InvitesQueue.Count; i++)
            {
                RefuseInvite(InvitesQueue[i], false);
            }
            InvitesQueue.Clear();
        }
    }

    /// <summary>
    /// Runs only while online. On pause it records BGtime and goneInBG, which Responses uses for
    /// its 30-second rule, and tells the zone through an RPC. goneInBG is not cleared on resume;
    /// only Responses clears it.
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        if (!AmOnline) return;

        try
        {
            if (pauseStatus)
            {
                BGtime = Time.realtimeSinceStartup;
                goneInBG = true;
                Instance.Log("MultiplayerLobby: OnApplicationPause ");
                WC.invokeZoneRPC("userPaused", AppWarpID);
            }

            else
            {
                Instance.Log("MultiplayerLobby: OnApplicationResumed ");
                WC.invokeZoneRPC("userResumed", AppWarpID);
            }
        }
        catch (Exception e)
        {
            Instance.Log("OnApplicationPause: Exception: " + e.Message);
        }
    }

    /// <summary>
    /// Sends {"refusedInvite":true} as a private chat to the invite's sender. With showNext, the
    /// invite is removed and the next head is shown through _ShowInvite, which waits for the
    /// current popup to close.
    /// </summary>
    public static void RefuseInvite(Invite i, bool showNext)
    {
        var json = new JSONClass();
        json["refusedInvite"].AsBool = true;

        try
        {
            WC.sendPrivateChat(i.friendID, json.ToString());
            if (showNext)
            {
                if (InvitesQueue.Contains(i))
                    InvitesQueue.Remove(i);
                if (InvitesQueue.Count > 0)
                {
                    var first = InvitesQueue[0];
                    Instance.StartCoroutine(_ShowInvite(first));
                }
            }
        }
        catch (Exception)
        {
            // A failed send ends the whole session when the user refused this invite. A refusal
            // sent while the queue is being emptied (showNext false) does not, as
            // ExplosiveDisconnection would refuse the same queued invites again.
            if (showNext)
                ExplosiveDisconnection();
        }
    }

    #endregion

    #region Buddies

    /// <summary>
    /// Moves the players listed in a match JSON to the front of App42Manager.Buddies, skipping ids
    /// that start with "server" and the user's own id. Lookups search only a snapshot of the
    /// buddies with score 0, taken once before the loop, so its Count does not change while entries
    /// are inserted.
    /// </summary>
    public static void ManageBuddies(JSONNode json)
    {
        List<LeaderboardElement> buddies = new List<LeaderboardElement>();
        foreach (LeaderboardElement buddy in App42Manager.Buddies)
        {
            if (buddy.score == 0)
                buddies.Add(buddy);
        }
        var teams = json["teams"].AsArray;
        for (int i = 0; i < teams.Count; i++)
        {
            var team = teams[i];
            var players = team["players"].AsArray;
            for (int j = 0; j < players.Count; j++)
            {
                var player = players[j];

                if (!player["id"].Value.StartsWith("server") && !player["id"].Value.Equals(AppWarpID))
                {
                    var leader = Find(buddies, player[PLAYER_APP42_ID]);
                    if (leader != null)
                    {
                        App42Manager.Buddies.Remove(leader);
                        App42Manager.Buddies.Insert(0, leader);
                    }
                    else
                    {
                        // When the snapshot already holds 10 or more score-0 entries, the last
                        // score-0 entry in Buddies is dropped before the new one is inserted. Each
                        // new player in the same report repeats this check against the unchanged
                        // snapshot.
                        if (buddies.Count >= 10)
                        {
                            int k = App42Manager.Buddies.Count - 1;
                            k = App42Manager.Buddies.Count - 1;
                            for (; k >= 0; k--)
                            {
                                var buddy = App42Manager.Buddies[k];
                                if (buddy.score == 0)
                                {
                                    App42Manager.Buddies.RemoveAt(k);
                                    break;
                                }
                            }
                        }
                        // The new entry starts with score 0. The JSON nodes are converted
                        // implicitly to strings.
                        App42Manager.Buddies.Insert(0, new LeaderboardElement(0, player[PLAYER_APP42_ID], player[PLAYER_NAME], player[PLAYER_PIC]));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Linear search that returns the first element whose id equals the given id, or null when none
    /// matches.
    /// </summary>
    static LeaderboardElement Find(List<LeaderboardElement> list, string id)
    {
        foreach (var leaderboardElement in list)
        {
            if (leaderboardElement.id.Equals(id))
                return leaderboardElement;
        }
        return null;
    }

    #endregion

    #region Connection

    public static void Connect()
    {
        Instance.Log("Unity - Connect()");
        Instance.StartCoroutine(_Connect());
    }

    /// <summary>
    /// Polls at the end of each frame and hides the spinner once AmOnline becomes true. It keeps
    /// running for as long as the user stays offline.
    /// </summary>
    static IEnumerator _ConnectSpinner()
    {
        while (!AmOnline)
        {
            yield return new WaitForEndOfFrame();
        }
        UIManager.HideSpinner(true);

    }

    /// <summary>
    /// Local state and invite refusals are handled before WC.Disconnect, so the refusal messages
    /// are sent while the client is still connected.
    /// </summary>
    public static void Disconnect()
    {
        AmOnline = false;
        CurrentRoomID = String.Empty;

        foreach (var invite in InvitesQueue)
        {
            RefuseInvite(invite, false);
        }

        InvitesQueue.Clear();

        WC.Disconnect();
    }

    /// <summary>
    /// Waits up to 5 s of summed frame time for App42Manager.Ready (about 300 frames at 60 fps),
    /// then until the client reports DISCONNECTED. It connects only inside a game or on the two
    /// multiplayer subpages; elsewhere it ends without connecting.
    /// </summary>
    static IEnumerator _Connect()
    {
        var timeout = 0f;
        while (!App42Manager.Ready && timeout < 5)
        {
            Instance.Log("Unity - Appwarp not ready!");
            timeout += Time.deltaTime;
            yield return 0;
        }

        while (WC.GetConnectionState() != DISCONNECTED)
        {
            Instance.Log("Unity - NOT DISCONNECTED!");
            yield return 0;
        }

        if (UIManager.gameLoaded || UIManager.CurrentSubPage == UIManager.SubPage.MultiPlayer ||
            UIManager.CurrentSubPage == UIManager.SubPage.MultiDetails)
        {
            UIManager.ShowSpinner();
            Instance.StartCoroutine(_ConnectSpinner());
            // Past the wait, App42 not ready leaves no user id to connect with.
            if (Application.internetReachability == NetworkReachability.NotReachable || AppWarpID == null)
            {
                Instance.Log("No network connection");
                ExplosiveDisconnection("Errore di connessione al server");
            }
            else
            {
                Instance.Log("Start Connect");
                WC.Connect(AppWarpID, String.Empty);
            }
        }
    }

    public static string AppWarpID
    {
        get
        {
            // Returns null until App42Manager is ready; otherwise returns the shortened username.
            if (!App42Manager.Ready) return null;
            return GetShortID(App42Manager.MyUsername);
        }
    }

    public static string AppWarpName
    {
        get
        {
            if (!App42Manager.Ready) return null;
            var profile = App42Manager.GetPreferredProfile();
            if (profile == null)
                return "Player" + App42Manager.MyUsername.Substring(0, 8);
            return profile.name;
        }
    }

    public static string AppWarpPic
    {
        get
        {
            if (!App42Manager.Ready) return null;
            var profile = App42Manager.GetPreferredProfile();
            if (profile == null)
                return "-";
            return profile.pic;
        }
    }

    /// <summary>
    /// Keeps the last 25 characters of the id. Example: a 36-character id keeps characters 11 to
    /// 35. Ids shorter than 25 characters are returned unchanged.
    /// </summary>
    public static string GetShortID(string fullID)
    {
        if (fullID.Length < 25)
            return fullID;
        return fullID.Substring(fullID.Length - 25);
    }

    /// <summary>
    /// Builds the user's profile JSON and stores it as the AppWarp custom user data. The "social"
    /// array gets one element per network found on the device, in a fixed order, and i holds the
    /// next element's index. Example: with only Twitter present, social[0] holds its id and
    /// "twitter".
    /// </summary>
    public static void SendDataToServer()
    {
        var json = new JSONClass();
        json[PLAYER_ID] = AppWarpID;
        json[PLAYER_NAME] = AppWarpName;
        json[PLAYER_PIC] = AppWarpPic;
        json[PLAYER_APP42_ID] = App42Manager.MyUsername;
        json[PLAYER_APP_VERSION] = AppVersion.GetCurrentVersion();

        int i = 0;
        if (Extension.Contains(App42Manager.SocialNetworksOnDevice, SocialNetwork.Facebook))
        {
            // In SimpleJSON, assigning at index -1 appends to the array, creating it on first use.
            // The next lines then fill element i.
            json[PLAYER_SOCIAL][-1] = new JSONClass();
            json[PLAYER_SOCIAL][i][PLAYER_SOCIAL_ID] = App42Manager.GetLocalProfile(SocialNetwork.Facebook).ID;
            json[PLAYER_SOCIAL][i][PLAYER_SOCIAL_TYPE] = "facebook";
            i++;
        }
        if (Extension.Contains(App42Manager.SocialNetworksOnDevice, SocialNetwork.Twitter))
        {
            json[PLAYER_SOCIAL][-1] = new JSONClass();
            json[PLAYER_SOCIAL][i][PLAYER_SOCIAL_ID] = App42Manager.GetLocalProfile(SocialNetwork.Twitter).ID;
            json[PLAYER_SOCIAL][i][PLAYER_SOCIAL_TYPE] = "twitter";
            i++;
        }
        if (Extension.Contains(App42Manager.SocialNetworksOnDevice, SocialNetwork.GooglePlus))
        {
            json[PLAYER_SOCIAL][-1] = new JSONClass();
            json[PLAYER_SOCIAL][i][PLAYER_SOCIAL_ID] = App42Manager.GetLocalProfile(SocialNetwork.GooglePlus).ID;
            json[PLAYER_SOCIAL][i][PLAYER_SOCIAL_TYPE] = "google";
            i++;
        }
        // A random int in [0, Int32.MaxValue) is added, since Unity's int Random.Range excludes
        // its upper bound.
        json["check"].AsInt = UnityEngine.Random.Range(0, Int32.MaxValue);
        try
        {
            WC.SetCustomUserData(AppWarpID, json.ToString());
        }
        catch
        {
            // If storing the user data fails, the whole session is ended.
            ExplosiveDisconnection();
        }
    }

    public static void ConnectToLobby()
    {
        Instance.Log("Start Connect to lobby");
        WC.JoinLobby();
    }

    /// <summary>
    /// Refuses all pending invites, shows a spinner whose cancel action is CancelRandom, and then
    /// starts the search.
    /// </summary>
    public static void LookForRandomMatch(int numberOfPlayers)
    {
        foreach (var invite in InvitesQueue)
        {
            RefuseInvite(invite, false);
        }

        InvitesQueue.Clear();
        UIManager.ShowSpinner(new EventDelegate(CancelRandom));
        Instance.StartCoroutine(_LookForRandomMatch(numberOfPlayers));
    }

    /// <summary>
    /// Leaves the room only when one was joined. AmOnline is set to false first.
    /// </summary>
    private static void CancelRandom()
    {
        UIManager.HideSpinner();
        if (!CurrentRoomID.Equals(String.Empty))
        {
            AmOnline = false;
            LeaveRoom();
        }
        if (UIManager.CurrentPage == Page.Game)
        {
            UIManager.GoToMainMenu();
        }
    }

    /// <summary>
    /// Does what CancelRandom does, and also sets canceledInvite. The invited friend is sent
    /// {"canceledInvite": own id}.
    /// </summary>
    private static void CancelInvite()
    {
        canceledInvite = true;
        UIManager.HideSpinner();
        if (!CurrentRoomID.Equals(String.Empty))
        {
            AmOnline = false;
            LeaveRoom();
        }
        if (UIManager.CurrentPage == Page.Game)
        {
            UIManager.GoToMainMenu();
        }
        if (!InviteFriendID.Equals(String.Empty))
        {
            var json = new JSONClass();
            json["canceledInvite"] = AppWarpID;
            WC.sendPrivateChat(InviteFriendID, json.ToString());
        }
    }

    /// <summary>
    /// Waits until the user is online and in no room, then asks for a room matching these three
    /// properties. The properties are also stored in Warp.roomParams, as AcceptInvite does.
    /// </summary>
    private static IEnumerator _LookForRandomMatch(int numberOfPlayers)
    {
	while (!AmOnline || !CurrentRoomID.Equals(String.Empty))
            {
                yield return new WaitForEndOfFrame();
            }
        
        Instance.Log("Look for random");

        var properties = new Dictionary<string, object>();
        properties.Add("numberOfPlayers", numberOfPlayers);
        properties.Add ("Privacy", "Random");
        properties.Add("Friend", "False");
        Warp.roomParams = properties;
        WC.JoinRoomWithProperties(properties);
    }

    /// <summary>
    /// Waits up to delay seconds of level time, stopping early if RematchOK becomes true or
    /// WaitingForRematch becomes false. NoRematch runs only when the wait ends still waiting and
    /// without an OK. Example: with delay 10 and RematchOK set at 4 s, the loop ends and nothing
    /// else happens.
    /// </summary>
    static IEnumerator RematchTimeout(float delay)
    {
        Instance.Log("Start Rematch Timeout");
        var t = Time.timeSinceLevelLoad;
        while (Time.timeSinceLevelLoad - t < delay && !RematchOK && WaitingForRematch)
        {
            yield return new WaitForEndOfFrame();
        }

        if (!RematchOK && WaitingForRematch)
        {
            NoRematch();
        }
    }
    
    public static void NoRematch()
    {
        Instance.Log("no rematch");
        UIManager.HideSpinner();
        WaitingForRematch = false;
        UIManager.GoToMainMenu();
        UIManager.ShowToast("Gli altri giocatori hanno abbandonato la partita");
    }

    public static void InitMatch(JSONNode json)
    {
        UIManager.ResetMatch();
        WaitingForRematch = false;
        Instance.StartCoroutine(_InitMatch(json));
    }

	static IEnumerator _InitMatch (JSONNode json)
	{
        Debug.LogError("BRISCOLA FIX: _InitMatch call");
		return null;
	}

    public static void Rematch()
    {
	}
    
    /// <summary>
    /// Leaves the room only inside a game. It then resets the connection state, refuses queued
    /// invites and disconnects, logging any exception. In a game it returns to the main menu, and
    /// it always shows the given toast text.
    /// </summary>
    public static void ExplosiveDisconnection(string text = "Errore di connessione al server")
    {
        if (UIManager.gameLoaded)
        {
            try
            {
                WC.UnsubscribeRoom(CurrentRoomID);
                LeaveRoom();
            }
            catch
            {
            }
        }

        UIManager.HideSpinner(); 
        CurrentRoomID = String.Empty;
        WaitingForRematch = false;
        AttemptingRecovery = false;
        recoverAttempts = 0;
        AmOnline = false;
        RecoveredConnection = false;

        foreach (var invite in InvitesQueue)
        {
            RefuseInvite(invite, false);
        }

        InvitesQueue.Clear();

        try
        {
            WC.Disconnect();
        }
        catch (Exception e)
        {
            Instance.Log(e.Message);
        }
        
        // The UI element is deselected only outside a game.
        if (UIManager.Instance != null && !UIManager.gameLoaded)
            UIManager.Instance.DeselectedElement();

        if (UIManager.gameLoaded)
        {
            // If the entry fee was taken (the match is past its initial setup) and no game of the
            // match has finished, the credit is restored from the backup, here and in storage.
            if (GameRefereeHelper.instance != null && GameRefereeHelper.instance.numberOfGames == 0 && GameRefereeHelper.instance.currentPhase != sc_GameReferee.GamePhases.InitialSetup)
            {
                BetterPrefs.SetInt(AppData.Prefs.Credit_Normal, BetterPrefs.GetInt(AppData.Prefs.BackupCredit, 0), true);
                App42Manager.SendSingleStatToStorage(AppData.Prefs.Credit_Normal, BetterPrefs.GetInt(AppData.Prefs.BackupCredit, 0));
            }
            
            UIManager.GoBackToMainMenu(true);
        }
        UIManager.ShowToast(text);
    }
    #endregion

    #region Chat

    public static void ResendLastMove()
    {

    }
    public static void ResendLastChatMove()
    {

    }

    static IEnumerator _ResendLastMove()
    {
        Debug.LogError("BRISCOLA FIX: _ResendLastMove call");
        return null;
    }

    #endregion

    #region Invite

    public static void SendInvite(int numberOfPlayers, string id, string name, bool friends)
    {
        if (UIManager.ShowingInvitePopup)
        {
            UIManager.Instance.RefuseInvite();
        }
        canceledInvite = false;
        Instance.StartCoroutine(_SendInvite(numberOfPlayers, id, name, friends));
    }
    static IEnumerator _SendInvite(int numberOfPlayers, string id, string name, bool friends)
    {
        while (!AmOnline)
        {
            yield return new WaitForEndOfFrame();
        }
        Instance.Log("inviting friend " + id);
        var json = new JSONClass();
        json["id"] = AppWarpID;
        json["numberOfPlayers"].AsInt = numberOfPlayers;
        json["friends"].AsBool = friends;
        json["name"] = AppWarpName;
        json["pic"] = AppWarpPic;
        InviteFriendName = name;
        InviteFriends = friends;

        try
        {
            InviteFriendID = id;
            WC.sendPrivateChat(id, json.ToString());
            UIManager.ShowSpinner(new EventDelegate(CancelInvite));
        }
        catch
        {
            ExplosiveDisconnection();
        }
        
    }

    static IEnumerator _ShowInvite(Invite inv)
    {
        while (UIManager.ShowingInvitePopup || UIElements.PopupsTween.IsPlaying)
        {
            yield return new WaitForEndOfFrame();
        }
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        UIManager.ShowInvite(inv.name, inv.picURL, inv.numberOfPlayers, inv.friends);
    }

    #endregion

    #region Recovery

    /// <summary>
    /// Sends a room chat of type "RECOVER" carrying the id of the last message the connector
    /// received. A failed send is only logged, unlike the other sends here, which end the session.
    /// </summary>
    public static void RequestLostMoves()
    {
        Instance.Log("Requesting lost moves");
        JSONClass json = new JSONClass();
        json["id"].AsInt = 0;
        json["sender_id"] = AppWarpID;
        json["type"] = "RECOVER";
        json["move"].AsInt = listeners.warpConnector.lastReceivedMessageID;
        try
        {
            WC.SendChat(json.ToString());
        }
        catch
        {

            Instance.Log("ERROR: Requesto lost moves: socketException?");

        }
    }

    /// <summary>
    /// The method is invoked by name after 5 s, so the method name string must match
    /// _RecoverConnection.
    /// </summary>
    public void RecoverConnection()
    {
        Log("Attempting to recover connection in 5 secs");
        Invoke("_RecoverConnection", 5f);
    }

    void _RecoverConnection()
    {
        // Pre-increment: calls 1 to 5 ask the client to recover, and the sixth ends the session
        // and resets the count.
        if (++recoverAttempts <= 5)
        {
            WC.RecoverConnection();
        }
        else
        {
            Log("Recover connection failed after", recoverAttempts, "attempts");
            ExplosiveDisconnection("Errore di connessione al server");
            AttemptingRecovery = false;
            recoverAttempts = 0;
        }
    }

    /// <summary>
    /// CurrentRoomID is not cleared here; callers such as ExplosiveDisconnection clear it
    /// themselves.
    /// </summary>
    public static void LeaveRoom()
    {
        WaitingForRematch = false;
        WC.LeaveRoom(CurrentRoomID);
    }

    /// <summary>
    /// The first ten constants are result codes compared with OnConnectDoneResponse. CONNECTED and
    /// DISCONNECTED are values of GetConnectionState, a separate scale, which is why CONNECTED
    /// shares the value 2 with resource_not_found.
    /// </summary>
    const byte SUCCESS = 0;
    const byte AUTH_ERROR = 1;
    const byte resource_not_found = 2;
    const byte resource_moved = 3;
    const byte bad_request = 4;
    const byte CONNECTION_ERR = 5;
    const byte UNKNOWN_ERROR = 6;
    const byte result_size_error = 7;
    const byte SUCCESS_RECOVERED = 8;
    const byte CONNECTION_ERROR_RECOVERABLE = 9;
    const byte CONNECTED = 2;
    const byte DISCONNECTED = 0;

    /// <summary>
    /// Counts recoverable or auth errors received during a game; at 7 the session is ended.
    /// </summary>
    int recoverAttemptsOnConnect = 0;

    #endregion

    public static void SendChatMessage(string text)
    {

    }

    public bool initializedOnline = false;

    sc_LocalPlayServer localServer;

    /// <summary>
    /// attemptingReconnection stops a second _RetryConnect from starting, and reconnectionAttempt
    /// is that coroutine's counter. goneInBG and BGtime record the last pause for the 30-second
    /// check in Responses.
    /// </summary>
    bool attemptingReconnection = false;
    int reconnectionAttempt = 0;
    bool goneInBG = false;
    float BGtime = 0;
}
