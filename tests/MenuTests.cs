/*
 * Drives the main menu and its UI managers through the host runner. Each fact starts the game
 * afresh with its own persistent-data folder and with social sign-ins cleared, taps buttons by
 * name, steps frames, and then checks stored prefs, shown labels, toasts and the managers' static
 * state. Tap paces the facts by stepping 0.6 s of frames after every tap, so pages settle before
 * the next one. Logged captures console output, and Shown reads a banner's private visibility
 * through reflection. Two layout facts skip the game start and build their objects by hand on the
 * engine loop.
 */
using System;
using System.IO;
using System.Reflection;
using Host;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class MenuTests
{
    static void Frames(float seconds)
    {
        // Converts seconds into a count of 1/60 s frames, truncating: 1.5 gives 90 and 0.6 gives
        // 36.
        Runner.Frames((int)(seconds * 60f), 1f / 60f);
    }

    // A fresh start: own prefs and cloud, signed out; "online": a sign-in user and a connection.
    static void Start(bool online = false)
    {
        // A new temporary folder on each start gives an empty prefs store. The social test user is
        // set only when online and is cleared otherwise.
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Directory.CreateTempSubdirectory().FullName);
        Environment.SetEnvironmentVariable("SOCIAL_TEST_USER", online ? "mario" : null);
        // Signs out of every network and empties the list of linked networks, so no sign-in
        // carries over from an earlier fact.
        FB.Logout();
        TwitterCombo.logout();
        GooglePlus.Logout();
        com.shephertz.app42.paas.sdk.csharp.App42API.Reset();
        App42Manager.SocialNetworksOnDevice.Clear();
        (Screen.width, Screen.height) = (1280, 720);
        // As a new process: no game loaded (an earlier test may have left one).
        typeof(UIManager).GetField("gameLoaded_", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        Runner.Start();
        // HideSpinner(true) hides the spinner whatever its caller count, as the popup fact shows,
        // so any spinner left by startup is gone.
        UIManager.HideSpinner(true);
        // Reachability is set after the start. The 1.5 s of frames then let the menu settle before
        // the first tap.
        Application.internetReachability = online ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
        Frames(1.5f);
    }

    static void Tap(params string[] names)
    {
        foreach (string name in names)
        {
            // The button name is the assertion message, so a failure names the button that could
            // not be clicked.
            Assert.True(Runner.Click(name), name);
            Frames(0.6f);
        }
    }

    static GameObject Find(string path)
    {
        return GameObject.Find(path);
    }

    static string Text(string path)
    {
        return Find(path).GetComponent<UILabel>().text;
    }

    static bool Shown(string banner)
    {
        // Reads the private static UIManager field named by the argument, then that object's
        // private visible flag. A missing banner object counts as hidden.
        object view = typeof(UIManager).GetField(banner, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        return view != null && (bool)view.GetType().GetField("visible", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(view);
    }

    internal static string Logged(params Action[] actions)
    {
        // The console writer is swapped for a StringWriter while the actions run. The original
        // writer is then restored and the captured text returned.
        TextWriter stdout = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        foreach (Action action in actions)
            action();
        Console.SetOut(stdout);
        return log.ToString();
    }

    [Fact]
    public void SettingsPageOpensFromItsCardWithSubPagesAndClosesHome()
    {
        Start();
        Tap("Settings");
        Frames(1f);
        Assert.Equal(UIManager.SubPage.Settings, UIManager.CurrentSubPage);
        // While the settings page is open its button cannot be clicked, so Click returns false.
        // After Home, the same button can be clicked again.
        Assert.False(Runner.Click("Settings"));
        Tap("General", "General Settings/Back");
        Assert.Equal(UIManager.SubPage.Settings, UIManager.CurrentSubPage);
        Assert.Null(Find("General Settings"));
        Tap("Home");
        Assert.Equal(UIManager.SubPage.None, UIManager.CurrentSubPage);
        Assert.Null(Find("Main Menu/Settings"));
        Assert.True(Runner.Click("Settings"));
    }

    [Fact]
    public void TableAndMusicChosenInTheMenuAreStoredAndAppliedInTheMatch()
    {
        Start();
        Tap("Settings");
        Frames(1f);
        // The first Music tap turns music off, so the match started by tapping "2" runs silent.
        // The second Music tap, made in the game's own settings, turns it back on.
        Tap("Graphic", "Tables/2", "Graphic Settings/Back", "General", "Music", "General Settings/Back", "Home", "2");
        Frames(1f);
        Assert.Equal("table_purple", BetterPrefs.GetString(AppData.Prefs.Table, ""));
        Assert.Equal(new Color(151 / 255f, 56 / 255f, 161 / 255f), Find("Table/Background").GetComponent<SpriteRenderer>().color);
        AudioSource music = Find("Table").GetComponent<AudioSource>();
        Assert.False(music.isPlaying);
        // The game's own settings pause the referee and the players until they close.
        Tap("Settings");
        // Both the referee and the AI root must be disabled while the in-game settings are open,
        // and enabled again after Resume.
        Behaviour referee = Object.FindObjectOfType<sc_GameReferee>(), ai = Object.FindObjectOfType<sc_AIRoot>();
        Assert.False(referee.enabled || ai.enabled);
        Tap("Tables/3", "Music", "Resume");
        Assert.True(referee.enabled && ai.enabled);
        Assert.Equal("table_red", BetterPrefs.GetString(AppData.Prefs.Table, ""));
        Assert.Equal(new Color(204 / 255f, 26 / 255f, 26 / 255f), Find("Table/Background").GetComponent<SpriteRenderer>().color);
        Assert.True(Options.audio_Music && music.isPlaying);
    }

    [Fact]
    public void ScoreShareSignsInPostsAndThanks()
    {
        Start(online: true);
        Tap("2");
        // The win popup is activated by hand so its Share Score button can be tapped without
        // playing a match to the end.
        Object.FindObjectOfType<sc_GameReferee>().outcomePopup_win_landscape.gameObject.SetActive(true);
        Tap("Win Landscape/Share Score");
        // Sharing signs in to Facebook first and records it among the device's networks. A success
        // toast and a stored last-share value follow.
        Assert.True(FB.IsLoggedIn && App42Manager.SocialNetworksOnDevice.Contains(SocialCommon.SocialNetwork.Facebook));
        Assert.Equal("Hai condiviso correttamente", UIElements.Toasts[1].text);
        Assert.NotEqual("", PlayerPrefs.GetString("lastShare"));
    }

    [Fact]
    public void BannerFollowsTheOrientationAndHidesOnRequest()
    {
        Start();
        Assert.Equal(ScreenHelper.ScreenOrientation.Landscape, OrientationManager.CurrentOrientation);
        // The start at 1280x720 gives landscape, so only the landscape banner is visible.
        Assert.True(Shown("lBanner") && !Shown("pBanner"));
        UIManager.HideBanners(ScreenHelper.ScreenOrientation.Unsupported);
        Assert.False(Shown("lBanner"));
        UIManager.ShowBanner(ScreenHelper.ScreenOrientation.Landscape);
        Assert.True(Shown("lBanner"));
        UIManager.RequestInterstitial();
        // One request followed by two show calls must log the ad once. Splitting the log on the
        // marker gives one more piece than there are occurrences: 2 pieces minus 1 is 1.
        Assert.Equal(1, Logged(UIManager.ShowInterstitial, UIManager.ShowInterstitial).Split("Interstitial Ad").Length - 1);
        GameObject ads = new GameObject("Ads");
        ads.AddComponent<sc_BasicBanner>();
        ads.AddComponent<sc_BannerIOSFixer>();
        Frames(0.1f);
        // The fixer component is expected to remove itself within the 0.1 s of frames.
        Assert.Null(ads.GetComponent<sc_BannerIOSFixer>());
    }

    [Fact]
    public void PushRegistrationIsStoredAndKeptOnTheNextStart()
    {
        Start();
        // The push plugin gave the start a device token to register.
        Assert.True(BetterPrefs.GetBool(AppData.Prefs.RegisteredPush));
        GameObject manager = Find("App42 Manager");
        // Registering the same device token twice keeps the registration, and an invite to the
        // player's own user still succeeds each time.
        for (int start = 0; start < 2; start++)
        {
            manager.SendMessage("RegisterPush", "device-1", SendMessageOptions.RequireReceiver);
            App42Manager.SendPushInvite(App42Manager.MyUsername);
            Assert.Equal("Invito spedito", UIElements.Toasts[0].text);
        }
        Assert.True(BetterPrefs.GetBool(AppData.Prefs.RegisteredPush));
        // An invite to a user that does not exist shows the failure toast instead.
        App42Manager.SendPushInvite("nobody");
        Assert.Equal("Impossibile spedire l'invito", UIElements.Toasts[0].text);
    }

    [Fact]
    public void PopupsShowTheirTextAndCloseAsAsked()
    {
        Start();
        UIManager.ShowError("Errore");
        Assert.Equal("Errore", Text("Landscape/Error/Text"));
        Tap("Error/OK");
        Assert.False(UIElements.ShowingError);
        int yes = 0;
        foreach (string answer in new[] { "No", "Yes" })
        {
            // Only the Yes answer runs the delegate, so after No and then Yes the counter is 1.
            UIManager.ShowConfirm("Sicuro?", new EventDelegate(() => yes++), null);
            Tap("Confirmation/" + answer);
            Assert.False(UIElements.ShowingConfirmation);
        }
        Assert.Equal(1, yes);
        // The spinner counts its callers; the first one's text and cancel button stay.
        UIManager.ShowSpinner(null, "Attendi");
        // A second caller raises the spinner's count but keeps the first text, and its delegate
        // does not bring up the cancel button.
        UIManager.ShowSpinner(new EventDelegate(() => yes++), "Altro");
        Assert.True(UIManager.ShowingSpinnerWithText("Attendi") && !UIElements.SpinnersCancel[1].gameObject.activeSelf);
        // Each HideSpinner call releases one caller: after the first the spinner is still up,
        // after the second it is gone.
        UIManager.HideSpinner();
        Assert.True(UIElements.Spinners[1].activeSelf);
        UIManager.HideSpinner();
        Assert.False(UIElements.Spinners[1].activeSelf);
        UIManager.ShowSpinner();
        UIManager.ShowSpinner();
        // HideSpinner(true) hides the spinner even though two callers showed it.
        UIManager.HideSpinner(true);
        Assert.False(UIManager.ShowingSpinner);
    }

    [Fact]
    public void MenuControlsStoreTheirPrefsAndShowTheChoice()
    {
        Start();
        Tap("Settings");
        Frames(1f);
        Tap("General", "Left Handed");
        Assert.Equal("ON", Text("General Settings/Left Handed/Label"));
        Assert.Equal(Options.HandMode.LeftHanded, Options.handMode);
        Transform vertical = Find("Orientation/Vertical").transform;
        // The radio's child rests at this position. Selecting Vertical moves it down by 4 and
        // switches the sprite to "radio_p", and Auto moves it back.
        Vector3 rest = vertical.GetChild(0).localPosition;
        Tap("Vertical");
        // Vertical is stored as 0. The default of 2 passed to GetInt would appear if nothing had
        // been stored.
        Assert.Equal(0, BetterPrefs.GetInt(AppData.Prefs.Orientation, 2));
        Assert.Equal("radio_p", vertical.GetComponent<UISprite>().spriteName);
        Assert.Equal(rest + new Vector3(0f, -4f, 0f), vertical.GetChild(0).localPosition);
        Tap("Auto");
        Assert.True(rest == vertical.GetChild(0).localPosition && vertical.GetComponent<UISprite>().spriteName == "radio");
        // Two players at the match length slider's low end, mirrored on the other copy.
        Assert.True(Runner.Click("Slider=0"));
        // The slider's low end stores 2 players. Every copy of the slider reads 0, and the
        // fast-match "2" button is set for two players.
        Assert.Equal(2, BetterPrefs.GetInt(AppData.Prefs.NumOfPlayers, 4));
        Assert.All(UIElements.MatchLengthSliders, slider => Assert.Equal(0f, slider.value));
        Assert.Equal(sc_RoomSetup.PlayersNumber.Two, Find("Fast Match/2").GetComponent<sc_Button_StartGame>().playerNumbers);
    }

    [Fact]
    public void AnotherDeckIsDownloadedStoredAndSelected()
    {
        Start();
        Tap("Settings");
        Frames(1f);
        Tap("Graphic");
        Assert.Equal("NAPOLETANE", Text("Graphic Settings/Deck Name"));
        Assert.Equal(new Vector3(1.5f, 1.5f, 1.5f), Find("Decks/0").transform.localScale);
        // Choosing the second deck shows its name at once. Offline, Download only shows the
        // no-connection toast; once reachable, it downloads, stores and selects the deck.
        Tap("Decks/1", "Download");
        Assert.Equal("FRANCESI", Text("Graphic Settings/Deck Name"));
        Assert.Equal("Nessuna connessione a internet", UIElements.Toasts[1].text);
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Tap("Download");
        Assert.Equal("Download completato", UIElements.Toasts[1].text);
        // Downloaded decks are kept as one semicolon-separated string, with the built-in deck
        // first.
        Assert.Equal("Napoletane;francesi", BetterPrefs.GetString(AppData.Prefs.DownloadedDecks, ""));
        Assert.Equal("Francesi", BetterPrefs.GetString(AppData.Prefs.Deck, ""));
        // The store's bundle holds no art: the game's own deck is dealt.
        Assert.Equal("Napoletane", DeckSelection.SelectedDeckPrefab.name);
        Tap("Decks/0");
        // The built-in deck shows no Download button. Choosing the downloaded deck again selects
        // it without another download.
        Assert.Null(Find("Download"));
        Assert.Equal("Napoletane", BetterPrefs.GetString(AppData.Prefs.Deck, ""));
        Tap("Decks/1");
        Assert.Equal("Francesi", BetterPrefs.GetString(AppData.Prefs.Deck, ""));
    }

    [Fact]
    public void TurningTheDeviceLaysOutTheOtherOrientation()
    {
        Start();
        (Screen.width, Screen.height) = (720, 1280);
        // Half a second after the screen turns portrait, the orientation manager has switched: the
        // camera renders only the common and portrait layers, and the portrait banner shows.
        Frames(0.5f);
        Assert.Equal(ScreenHelper.ScreenOrientation.Portrait, OrientationManager.CurrentOrientation);
        Assert.Equal(1 << OrientationManager.CommonLayer | 1 << OrientationManager.PortraitLayer, Camera.main.cullingMask);
        Assert.True(Shown("pBanner") && !Shown("lBanner"));
        // Storing orientation 1 makes ScreenHelper report landscape even though the screen is
        // still portrait. The resize that follows restores the landscape size for later facts.
        BetterPrefs.SetInt(AppData.Prefs.Orientation, 1);
        Assert.Equal(ScreenHelper.ScreenOrientation.Landscape, ScreenHelper.CurrentOrientation);
        (Screen.width, Screen.height) = (1280, 720);
    }

    [Fact]
    public void NetworksSignInOnceOnlineAndOutAfterConfirming()
    {
        Start();
        Tap("Settings");
        Frames(1f);
        Tap("General", "Sync/Facebook");
        // Offline, the Facebook tap only shows the no-internet toast.
        Assert.Equal("Non sei connesso a Internet", UIElements.Toasts[1].text);
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Tap("Sync/Twitter");
        // Online but with no test user set, the Twitter sign-in neither completes nor leaves a
        // spinner behind.
        Assert.False(UIManager.ShowingSpinner || TwitterCombo.isLoggedIn());
        Environment.SetEnvironmentVariable("SOCIAL_TEST_USER", "mario");
        // With a user set, each of the three networks links and shows its Linked mark, and all
        // three are recorded on the device.
        foreach (string network in new[] { "Facebook", "Twitter", "Gplus" })
        {
            Tap("Sync/" + network);
            Frames(1.5f);
            Assert.NotNull(Find("Sync/" + network + "/Linked"));
        }
        Assert.Equal(3, App42Manager.SocialNetworksOnDevice.Count);
        // Tapping a linked network asks for confirmation; Yes signs it out, clears the spinner and
        // removes the mark.
        Tap("Sync/Facebook", "Confirmation/Yes");
        Frames(1.5f);
        Assert.False(FB.IsLoggedIn || UIManager.ShowingSpinner);
        Assert.Null(Find("Sync/Facebook/Linked"));
    }

    [Fact]
    public void ShareWindowPostsToTheNetworksSwitchedOn()
    {
        Start(online: true);
        Tap("Share Result");
        Assert.Equal("***MISSING SHARE TEXT***", UIElements.ShareInputs[1].value);
        // With no network switched on, Post leaves the share window open. Switching Facebook on
        // stores ShareFB and shows its mark, and the next Post logs a feed post and closes the
        // window.
        Tap("Post");
        Assert.NotNull(Find("Share/Frame"));
        Tap("SubTitle/Facebook");
        Assert.True(BetterPrefs.GetBool("ShareFB") && Find("SubTitle/Facebook/Sprite") != null);
        Assert.Contains("Facebook feed post", Logged(() => Tap("Post")));
        Assert.Null(Find("Share/Frame"));
    }

    [Fact]
    public void LayoutScriptsFollowTheScreenModeAndTheHand()
    {
        // Builds a layout by hand on a fresh engine loop: a camera root with prefs and a screen
        // manager working at 9:16, and a widget that carries each variable-layout script with
        // landscape values.
        EngineLoop.Reset();
        (Screen.width, Screen.height) = (720, 1280);
        GameObject root = new GameObject("Layout");
        // The root stays inactive until every field is wired, so the scripts start with their
        // references set.
        root.SetActive(false);
        root.AddComponent<BetterPrefs>();
        root.tag = "MainCamera";
        root.AddComponent<Camera>();
        sc_ScreenResManager screen = root.AddComponent<sc_ScreenResManager>();
        (screen.workingScreenAspectRatio, screen.anchors, screen.stretchers) = (new Vector2(9f, 16f), new UIAnchor[0], new UIStretch[0]);
        GameObject go = new GameObject("Widget");
        go.transform.parent = root.transform;
        go.transform.position = new Vector3(1.40625f, 2.5f, 0f);
        go.AddComponent<SpriteRenderer>().sprite = new Sprite { bounds = new Bounds(Vector3.zero, Vector3.one) };
        sc_VariableFontSize font = go.AddComponent<sc_VariableFontSize>();
        (font.screenManager, font.label, font.landscape_size) = (screen, go.AddComponent<UILabel>(), 30);
        sc_VariableRotation turn = go.AddComponent<sc_VariableRotation>();
        (turn.screenManager, turn.landscape_Rotation) = (screen, new Vector3(0f, 0f, 90f));
        sc_VariableStretch stretch = go.AddComponent<sc_VariableStretch>();
        (stretch.screenManager, stretch.stretcher, stretch.landscape_style) = (screen, go.AddComponent<UIStretch>(), UIStretch.Style.Vertical);
        sc_VariableAnchor_HandMode hand = go.AddComponent<sc_VariableAnchor_HandMode>();
        (hand.screenResManager, hand.variableAnchor_rightHanded, hand.vairableAnchor_leftHanded) = (screen, go.AddComponent<sc_VariableAnchor>(), go.AddComponent<sc_VariableAnchor>());
        UIAnchor uiAnchor = go.AddComponent<UIAnchor>();
        foreach (sc_VariableAnchor anchor in go.GetComponents<sc_VariableAnchor>())
            (anchor.screenManager, anchor.anchor, anchor.landscape_side) = (screen, uiAnchor, UIAnchor.Side.Right);
        sc_Anchor fixer = go.AddComponent<sc_Anchor>();
        (fixer.screenResManager, fixer.runOnlyOnce) = (screen, false);
        sc_Stretcher stretcher = go.AddComponent<sc_Stretcher>();
        (stretcher.screenResManager, stretcher.basedOn) = (screen, sc_Stretcher.SizeReference.Width);
        root.SetActive(true);
        // One frame runs in portrait. The screen then turns landscape and left-handed mode is set,
        // and two more frames let the scripts apply the landscape values.
        EngineLoop.Step(0.02f);
        (Screen.width, Screen.height) = (1280, 720);
        Options.handMode = Options.HandMode.LeftHanded;
        EngineLoop.Step(0.02f);
        EngineLoop.Step(0.02f);
        // Each script must have applied its landscape setting: font size 30, a 90-degree turn,
        // vertical stretch, right-side anchor, and the left-handed anchor enabled in place of the
        // right-handed one.
        Assert.Equal(30, font.label.fontSize);
        Assert.Equal(90f, go.transform.localEulerAngles.z, 3);
        Assert.Equal(UIStretch.Style.Vertical, stretch.stretcher.style);
        Assert.Equal(UIAnchor.Side.Right, uiAnchor.side);
        Assert.True(hand.vairableAnchor_leftHanded.enabled && !hand.variableAnchor_rightHanded.enabled);
        // Both expected values match the ratio of the new aspect 1280/720 to the working 9/16,
        // which is 256/81 ≈ 3.16: 1.40625 × 3.16 ≈ 4.444, and the unit-wide sprite's x scale is
        // about 3.16.
        Assert.Equal(4.444f, go.transform.position.x, 2);
        Assert.Equal(3.16f, go.transform.localScale.x, 2);
    }

    [Fact]
    public void DownloadedDeckChosenInTheMenuIsTheOneDealt()
    {
        Start(online: true);
        Tap("Settings");
        Frames(1f);
        Tap("Graphic", "Decks/1", "Download");
        Assert.Equal("Francesi", BetterPrefs.GetString(AppData.Prefs.Deck, ""));
        // The store's bundle, with its art this time.
        GameObject deck = new GameObject("FrancesiPrefab");
        // The downloaded bundle's asset table gets a prefab under the name the selection looks
        // for, and the selected deck prefab is then that very object.
        DeckSelection.DownloadedDecks["francesi"].assets["FrancesiPrefab"] = deck;
        Assert.Same(deck, DeckSelection.SelectedDeckPrefab);
    }

    [Fact]
    public void PushRegistrationOfTheNextStartKeepsTheDevice()
    {
        Start();
        // The same phone started again: the push plugin hands over the same device token.
        typeof(UIManager).GetField("gameLoaded_", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        Runner.Start();
        Frames(1.5f);
        // An invite to the player's own user still succeeds after the restart, so the registration
        // carried over.
        App42Manager.SendPushInvite(App42Manager.MyUsername);
        Assert.Equal("Invito spedito", UIElements.Toasts[0].text);
    }

    // A Twitter profile request that fails leaves the next answer, the friend list, alone.
    [Fact]
    public void FailedTwitterProfileRequestDoesNotTakeTheFriendListAsTheProfile()
    {
        Start(online: true);
        Tap("Settings");
        Frames(1f);
        Tap("General", "Sync/Twitter");
        Assert.Equal("mario", SocialManager.TwitterID);
        TwitterCombo.logout();
        // The profile request is made while signed out and is followed at once by a buddy load.
        // After the frames, the user must still be signed in with the same Twitter ID.
        SocialManager.Instance.GetAndStoreTwitterData("mario");
        SocialManager.Instance.LoadBuddies(true, true);
        Frames(1.5f);
        Assert.True(TwitterCombo.isLoggedIn());
        Assert.Equal("mario", SocialManager.TwitterID);
    }

    [Fact]
    public void FourThirdsScreenKeepsOnlyTheFourThirdsLandscapeLayouts()
    {
        Start();
        (Screen.width, Screen.height) = (1024, 768);
        GameObject go = new GameObject("4_3 Orientation Manager");
        // Built inactive so its containers and layouts are set before it starts at 1024x768 (4:3).
        // Only the panel tagged 4_3 must remain in its list, even after the screen changes back.
        go.SetActive(false);
        OrientationManager orientation = go.AddComponent<OrientationManager>();
        (orientation.PortraitContainer, orientation.LandscapeContainer) = (go.AddComponent<UIWidget>(), go.AddComponent<UIWidget>());
        UIPanel wide = new GameObject("16_9 Layout").AddComponent<UIPanel>(), square = new GameObject("4_3 Layout").AddComponent<UIPanel>();
        (wide.gameObject.tag, square.gameObject.tag) = ("16_9", "4_3");
        orientation.Landscapes = new System.Collections.Generic.List<UIPanel> { wide, square };
        go.SetActive(true);
        (Screen.width, Screen.height) = (1280, 720);
        Assert.Equal(new[] { square }, orientation.Landscapes);
    }

    [Fact]
    public void StatisticsScreenShowsTheWirelessWinsOfEachTableSize()
    {
        Start();
        (StatisticsManager.MyStatistics.BTPlayed3p, StatisticsManager.MyStatistics.BTWins3p) = (4, 3);
        (StatisticsManager.MyStatistics.BTPlayed4p, StatisticsManager.MyStatistics.BTWins4p) = (4, 1);
        Tap("Button_Statistics");
        Frames(3f);
        Assert.Equal("3 75% 1 25%", string.Join(" ", Text("Bluetooth/Scroll View/Stats/3p_handsWon/Total"), Text("Bluetooth/Scroll View/Stats/3p_handsWon/Percent"),
            Text("Bluetooth/Scroll View/Stats/4p_handsWon/Total"), Text("Bluetooth/Scroll View/Stats/4p_handsWon/Percent")));
    }

    [Fact]
    public void LatePageCountsItsEntranceTweensBackToNone()
    {
        // The static counter is zeroed first, since an earlier fact may have left it raised. After
        // the page's entrance tweens end it must be back to 0, with no late page left.
        sc_LateMenuElement.ActiveLateAnimations = 0;
        Start();
        Tap("Settings");
        Frames(1f);
        Assert.NotNull(Find("Main Menu/Settings"));
        Assert.Null(Find("Late Settings"));
        Assert.Equal(0, sc_LateMenuElement.ActiveLateAnimations);
    }

    [Fact]
    public void RunOnceAnchorFollowsLaterResolutionChangesAndHeightStretchKeepsTheShape()
    {
        // Here the anchor keeps its default run-once setting and the stretcher follows height. The
        // sprite is twice as wide as it is tall.
        EngineLoop.Reset();
        (Screen.width, Screen.height) = (720, 1280);
        GameObject root = new GameObject("Layout");
        root.SetActive(false);
        root.tag = "MainCamera";
        root.AddComponent<Camera>();
        sc_ScreenResManager screen = root.AddComponent<sc_ScreenResManager>();
        (screen.workingScreenAspectRatio, screen.anchors, screen.stretchers) = (new Vector2(9f, 16f), new UIAnchor[0], new UIStretch[0]);
        GameObject go = new GameObject("Wide Sprite");
        go.transform.parent = root.transform;
        go.transform.position = new Vector3(1.40625f, 2.5f, 0f);
        go.AddComponent<SpriteRenderer>().sprite = new Sprite { bounds = new Bounds(Vector3.zero, new Vector3(2f, 1f, 1f)) };
        go.AddComponent<sc_Anchor>().screenResManager = screen;
        sc_Stretcher stretcher = go.AddComponent<sc_Stretcher>();
        (stretcher.screenResManager, stretcher.basedOn) = (screen, sc_Stretcher.SizeReference.Height);
        root.SetActive(true);
        EngineLoop.Step(0.02f);
        (Screen.width, Screen.height) = (1280, 720);
        EngineLoop.Step(0.02f);
        EngineLoop.Step(0.02f);
        // The anchor must still follow the later resize: 1.40625 × 256/81 ≈ 4.444. A height-based
        // stretch must scale x and y equally, so the 2:1 shape stays.
        Assert.Equal(4.444f, go.transform.position.x, 2);
        Assert.Equal(go.transform.localScale.y, go.transform.localScale.x, 3);
    }
}
