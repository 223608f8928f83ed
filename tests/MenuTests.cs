using System;
using System.IO;
using System.Reflection;
using Host;
using UnityEngine;
using Xunit;
using SocialNetwork = SocialCommon.SocialNetwork;

public class MenuTests
{
    static void Frames(float seconds)
    {
        Runner.Frames((int)(seconds * 60f), 1f / 60f);
    }

    // A fresh start with its own prefs and cloud, signed out; "online" also names a sign-in user
    // and gives the device a connection.
    static void Start(bool online = false)
    {
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Directory.CreateTempSubdirectory().FullName);
        Environment.SetEnvironmentVariable("SOCIAL_TEST_USER", online ? "mario" : null);
        FB.Logout();
        TwitterCombo.logout();
        GooglePlus.Logout();
        com.shephertz.app42.paas.sdk.csharp.App42API.Reset();
        Screen.width = 1280;
        Screen.height = 720;
        // A new process starts with no game loaded; an earlier test may have left one.
        typeof(UIManager).GetField("gameLoaded_", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        Runner.Start();
        UIManager.HideSpinner(true);
        if (online)
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Frames(1.5f);
    }

    static void Tap(params string[] names)
    {
        foreach (string name in names)
        {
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
        object view = typeof(UIManager).GetField(banner, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        return view != null && (bool)view.GetType().GetField("visible", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(view);
    }

    [Fact]
    public void SettingsPageOpensFromItsCardWithItsSubPagesAndClosesHome()
    {
        Start();
        Tap("Settings");
        Frames(1f);
        Assert.Equal(UIManager.SubPage.Settings, UIManager.CurrentSubPage);
        Assert.False(Runner.Click("Settings"));
        Tap("General");
        Assert.Equal(UIManager.SubPage.GeneralSettings, UIManager.CurrentSubPage);
        Tap("General Settings/Back");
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
        Tap("Graphic", "Tables/2", "Graphic Settings/Back", "General", "Music", "General Settings/Back", "Home", "2");
        Frames(1f);
        Assert.Equal("table_purple", BetterPrefs.GetString(AppData.Prefs.Table, ""));
        Assert.Equal(new Color(151 / 255f, 56 / 255f, 161 / 255f), Find("Table/Background").GetComponent<SpriteRenderer>().color);
        AudioSource music = Find("Table").GetComponent<AudioSource>();
        Assert.False(music.isPlaying);
        Tap("Settings", "Music", "Resume");
        Assert.True(Options.audio_Music && music.isPlaying);
    }

    [Fact]
    public void ScoreShareSignsInPostsOnceAndThanks()
    {
        Start(online: true);
        Tap("2");
        UnityEngine.Object.FindObjectOfType<sc_GameReferee>().outcomePopup_win_landscape.gameObject.SetActive(true);
        Tap("Win Landscape/Share Score");
        Frames(1f);
        Assert.True(FB.IsLoggedIn && App42Manager.SocialNetworksOnDevice.Contains(SocialNetwork.Facebook));
        Assert.Equal("Hai condiviso correttamente", UIElements.Toasts[1].text);
        Assert.NotEqual("", PlayerPrefs.GetString("lastShare"));
    }

    [Fact]
    public void BannerFollowsTheOrientationAndHidesOnRequest()
    {
        Start();
        Assert.Equal(ScreenHelper.ScreenOrientation.Landscape, OrientationManager.CurrentOrientation);
        Assert.True(Shown("lBanner"));
        Assert.False(Shown("pBanner"));
        UIManager.HideBanners(ScreenHelper.ScreenOrientation.Unsupported);
        Assert.False(Shown("lBanner"));
        UIManager.ShowBanner(ScreenHelper.ScreenOrientation.Landscape);
        Assert.True(Shown("lBanner"));
    }

    [Fact]
    public void PushRegistrationIsStoredAndKeptOnTheNextStart()
    {
        Start();
        GameObject manager = Find("App42 Manager");
        foreach (string toast in new[] { "Invito spedito", "Invito spedito" })
        {
            manager.SendMessage("RegisterPush", "device-1", SendMessageOptions.RequireReceiver);
            App42Manager.SendPushInvite(App42Manager.MyUsername);
            Assert.Equal(toast, UIElements.Toasts[0].text);
        }
        Assert.True(BetterPrefs.GetBool(AppData.Prefs.RegisteredPush));
        Assert.Equal("device-1", BetterPrefs.GetString(AppData.Prefs.PushDeviceID, ""));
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
        UIManager.ShowToast("Ciao");
        Assert.All(UIElements.Toasts, toast => Assert.Equal("Ciao", toast.text));
        int yes = 0;
        foreach (string answer in new[] { "No", "Yes" })
        {
            UIManager.ShowConfirm("Sicuro?", new EventDelegate(() => yes++), null);
            Assert.True(UIElements.ShowingConfirmation);
            Tap("Confirmation/" + answer);
            Assert.False(UIElements.ShowingConfirmation);
        }
        Assert.Equal(1, yes);
        // The spinner counts its callers: the first one's text stays, the last hide takes it away.
        UIManager.ShowSpinner(null, "Attendi");
        UIManager.ShowSpinner(new EventDelegate(() => yes++), "Altro");
        Assert.True(UIManager.ShowingSpinnerWithText("Attendi") && !UIElements.SpinnersCancel[1].gameObject.activeSelf);
        UIManager.HideSpinner();
        Assert.True(UIElements.Spinners[1].activeSelf);
        UIManager.HideSpinner();
        Assert.False(UIManager.ShowingSpinner || UIElements.Spinners[1].activeSelf);
        UIManager.ShowSpinner();
        UIManager.ShowSpinner();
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
        Vector3 rest = vertical.GetChild(0).localPosition;
        Tap("Vertical");
        Assert.Equal(0, BetterPrefs.GetInt(AppData.Prefs.Orientation, 2));
        Assert.Equal("radio_p", vertical.GetComponent<UISprite>().spriteName);
        Assert.Equal(rest + new Vector3(0f, -4f, 0f), vertical.GetChild(0).localPosition);
        vertical.GetComponent<PushableButton>().OnPress(false);
        Assert.Equal(rest + new Vector3(0f, -4f, 0f), vertical.GetChild(0).localPosition);
        Tap("Auto");
        Assert.Equal(rest, vertical.GetChild(0).localPosition);
        Assert.Equal("radio", vertical.GetComponent<UISprite>().spriteName);
        vertical.parent.GetComponent<RadioButton>().OnClickRadio("x");
        Assert.Equal(0, BetterPrefs.GetInt(AppData.Prefs.Orientation, 2));
        // The match length: two players at the slider's low end, mirrored on the other copy.
        Assert.True(Runner.Click("Slider=0"));
        Assert.Equal(2, BetterPrefs.GetInt(AppData.Prefs.NumOfPlayers, 4));
        Assert.All(UIElements.MatchLengthSliders, slider => Assert.Equal(0f, slider.value));
        Assert.True(UIElements.MatchLengthSelected[3].activeSelf && !UIElements.MatchLengthSelected[5].activeSelf);
        Assert.Equal(sc_RoomSetup.PlayersNumber.Two, Find("Fast Match/2").GetComponent<sc_Button_StartGame>().playerNumbers);
    }

    [Fact]
    public void DeckChoiceKeepsTheBuiltInDeckUntilAnotherIsDownloaded()
    {
        Start();
        Tap("Settings");
        Frames(1f);
        Tap("Graphic");
        Assert.Equal("NAPOLETANE", Text("Graphic Settings/Deck Name"));
        Assert.Equal(new Vector3(1.5f, 1.5f, 1.5f), Find("Decks/0").transform.localScale);
        Tap("Decks/1", "Download");
        Assert.Equal("FRANCESI", Text("Graphic Settings/Deck Name"));
        Assert.Equal(0.5f, Find("Decks/0").GetComponent<UIWidget>().alpha);
        Assert.Equal("Nessuna connessione a internet", UIElements.Toasts[1].text);
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Tap("Download");
        Assert.StartsWith("Errore nel download", UIElements.Toasts[1].text);
        BetterPrefs.SetString(AppData.Prefs.Deck, "Francesi");
        Assert.Equal("Napoletane", DeckSelection.SelectedDeckPrefab.name);
        Tap("Decks/0");
        Assert.Null(Find("Download"));
        Assert.Equal("Napoletane", BetterPrefs.GetString(AppData.Prefs.Deck, ""));
    }

    [Fact]
    public void InGameSettingsPauseTheMatchAndResumeOnTheChosenTable()
    {
        Start();
        Tap("2", "Settings");
        sc_GameReferee referee = UnityEngine.Object.FindObjectOfType<sc_GameReferee>();
        Assert.False(referee.enabled || UnityEngine.Object.FindObjectOfType<sc_AIRoot>().enabled);
        Tap("Tables/3", "Music", "Resume");
        Assert.True(referee.enabled && UnityEngine.Object.FindObjectOfType<sc_AIRoot>().enabled);
        Assert.Equal("table_red", BetterPrefs.GetString(AppData.Prefs.Table, ""));
        Assert.Equal(new Color(204 / 255f, 26 / 255f, 26 / 255f), Find("Table/Background").GetComponent<SpriteRenderer>().color);
        Assert.False(Find("Table").GetComponent<AudioSource>().isPlaying);
    }

    [Fact]
    public void TurningTheDeviceLaysOutTheOtherOrientation()
    {
        Start();
        int turns = 0;
        OrientationManager.OrientationChangedEvent count = o => turns++;
        OrientationManager.OnOrientationChange += count;
        Screen.width = 720;
        Screen.height = 1280;
        Frames(0.5f);
        OrientationManager.OnOrientationChange -= count;
        Assert.Equal(ScreenHelper.ScreenOrientation.Portrait, OrientationManager.CurrentOrientation);
        Assert.Equal(1, turns);
        Assert.Equal((1 << OrientationManager.CommonLayer) | (1 << OrientationManager.PortraitLayer), Camera.main.cullingMask);
        Assert.True(Shown("pBanner") && !Shown("lBanner"));
        BetterPrefs.SetInt(AppData.Prefs.Orientation, 1);
        Assert.Equal(ScreenHelper.ScreenOrientation.Landscape, ScreenHelper.CurrentOrientation);
        Assert.Equal(53, ScreenHelper.DpToPixel(52));
        Screen.width = 1280;
        Screen.height = 720;
    }
}
