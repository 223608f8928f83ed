using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using com.shephertz.app42.paas.sdk.csharp;
using com.shephertz.app42.paas.sdk.csharp.storage;
using Host;
using SimpleJSON;
using UnityEngine;
using Xunit;
using Achievement = AchievementsManager.Achievement;
using Object = UnityEngine.Object;

public class ProgressTests
{
    static Statistics Stats { get { return StatisticsManager.MyStatistics; } }

    internal static int Credit { get { return BetterPrefs.GetInt(AppData.Prefs.Credit_Normal, 10000); } }

    static void Frames(float seconds)
    {
        Runner.Frames((int)(seconds * 30f), 1f / 30f);
    }

    // A new install (own prefs, empty cloud), or the same phone started again.
    static void Start(bool again = false)
    {
        if (!again)
        {
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Directory.CreateTempSubdirectory().FullName);
            App42API.Reset();
            App42Manager.SocialNetworksOnDevice.Clear();
        }
        (Screen.width, Screen.height) = (1280, 720);
        typeof(UIManager).GetField("gameLoaded_", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        Runner.Start();
        Frames(1f);
    }

    static void Tap(params string[] names)
    {
        foreach (string name in names)
        {
            Assert.True(Runner.Click(name), name);
            Frames(0.5f);
        }
    }

    static string Text(string path)
    {
        return GameObject.Find(path).GetComponent<UILabel>().text;
    }

    static string Logged(Action action)
    {
        TextWriter stdout = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        action();
        Console.SetOut(stdout);
        return log.ToString();
    }

    static bool MatchOver
    {
        get { return GameObject.Find("Win Landscape") != null || GameObject.Find("Lose Landscape") != null; }
    }

    // A two-player match at the low stake: the human bets the biggest chip the table takes and
    // draws below 5, until the referee has ended that many hands or the match.
    static Player Play(int hands)
    {
        Tap("Slider=0", "2");
        Frames(1f);
        sc_GameReferee referee = Object.FindObjectOfType<sc_GameReferee>();
        Player me = Players.players[0];
        // A tap each half second; the hand's outcome is read in the frame its end is counted.
        for (int i = 0; i < 60000 && referee.numberOfGames < hands && !MatchOver; i++)
        {
            if (i % 15 == 0 && !Runner.Click("Confirm") && !Bet(me))
                Runner.Click(Rules.CalculateHandValue(Players.GetPlayerPool(me.name), false) < 5f ? "Hit" : "Stand");
            Runner.Frames(1, 1f / 30f);
        }
        return me;
    }

    static bool Bet(Player me)
    {
        if (Players.GetDealer() == null)
            return false;
        int room = Math.Min(me.money, Players.GetDealer().currentBet) - me.currentBet;
        foreach (Rules.BetValues chip in new[] { Rules.BetValues.High, Rules.BetValues.Mid, Rules.BetValues.Low, Rules.BetValues.Min })
        {
            if (Rules.GetBetValue(chip, me) <= room)
                return Runner.Click("Fiche_" + chip);
        }
        return false;
    }

    // The stats document of the cloud, as another device would read it.
    static JSONNode CloudStats()
    {
        Found found = new Found();
        App42API.BuildStorageService().FindDocumentById("SetteEMezzoDB", "StatsData", BetterPrefs.GetString(App42Manager.App42StatsObjectID, "-"), found);
        return found.Doc;
    }

    class Found : App42CallBack
    {
        public JSONNode Doc;

        public void OnSuccess(object response)
        {
            Doc = JSON.Parse(((Storage)response).GetJsonDocList()[0].GetJsonDoc());
        }

        public void OnException(Exception e)
        {
        }
    }

    static void SignIn()
    {
        App42Manager.AddSocialNetwork(SocialCommon.SocialNetwork.Facebook, "42", "Mario", "pic.example/mario");
        Frames(1f);
        Assert.NotNull(CloudStats());
    }

    [Fact]
    public void MatchTakesTheEntryFeeAndPaysTheMoneyBackIntoTheCredit()
    {
        Start();
        Player me = Play(int.MaxValue);
        Assert.True(MatchOver);
        Assert.Equal(new[] { 10000, 9000 }, new[] { BetterPrefs.GetInt(AppData.Prefs.BackupCredit, 0), BetterPrefs.GetInt(AppData.Prefs.StartingCredit, 0) });
        // Won: the table's money (two entry fees, less what the loser kept, below a bet) comes back
        // and the gain goes to the scoreboard; lost: what was left, below a bet.
        if (GameObject.Find("Win Landscape") != null)
        {
            Assert.InRange(Credit, 11001 - Rules.GetMinBet(), 11000);
            Assert.Equal(Credit - 10000, App42Manager.MyScores[AppData.Leaderboards.LEADERBOARD_SINGLE].score);
        }
        else
            Assert.True(Credit == 9000 + me.money && me.money < Rules.GetMinBet());
        Tap("Menu");
        Frames(1f);
        Assert.Equal("Credito: " + Credit.ToString("N", ScoreFormatter.SCORE_FORMAT) + " €", Text("Landscape/Main Menu/Credit"));
    }

    [Fact]
    public void HandIsCountedSavedAndShownOnTheStatisticsScreen()
    {
        Start();
        Player me = Play(1);
        int won = me.lastOutcome == Player.HandOutcome.Won ? 1 : 0;
        int busted = me.lastOutcome == Player.HandOutcome.Busted ? 1 : 0;
        Assert.Equal(new[] { 1, 1, won, busted, won, 9000 + me.money }, new[] { Stats.SinglePlayed2p, Stats.TotalGames, Stats.SingleWins2p, Stats.SingleSballato2p, Stats.WinStreak, Stats.Credit_normal });
        Assert.Contains("i\tSinglePlayed2p\t1", File.ReadAllText(Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt")));

        Start(again: true);
        Assert.Equal(1, Stats.SinglePlayed2p);
        Tap("Button_Statistics");
        Frames(3f);
        Assert.Equal(won.ToString(), Text("Single Player/Scroll View/Stats/2p_handsWon/Total"));
        Assert.Equal(won * 100 + "%", Text("Single Player/Scroll View/Stats/2p_handsWon/Percent"));
        Assert.Equal(busted.ToString(), Text("Single Player/Scroll View/Stats/2p_sballato/Total"));
        Assert.Equal(Credit.ToString("N", ScoreFormatter.SCORE_FORMAT), Text("Single Player/Scroll View/Saldo/Saldo/Total"));
    }

    [Fact]
    public void WonHandCountsAsAWonGameOnlyWhenTheOpponentCannotStay()
    {
        Start();
        Player me = Play(0);
        Player other = me.opponents[0];
        StatisticsManager stats = Object.FindObjectOfType<StatisticsManager>();
        me.lastOutcome = Player.HandOutcome.Won;
        other.money = 0;
        // Broke, but a dealer whose pot still holds a bet stays at the table.
        other.currentBet = Rules.GetMinBet();
        stats.HandEnd(Object.FindObjectOfType<sc_GameReferee>());
        other.currentBet = 0;
        stats.HandEnd(Object.FindObjectOfType<sc_GameReferee>());
        Assert.Equal(new[] { 2, 1, 2 }, new[] { Stats.SingleWins2p, Stats.SingleGamesWon2p, Stats.WinStreak });
    }

    [Fact]
    public void StatisticsFollowTheCloudCopyWithMoreHands()
    {
        Start();
        SignIn();
        Stats.SinglePlayed4p = 3;
        App42Manager.SendStatsToStorage();
        Assert.Equal(3, CloudStats()["SinglePlayed4p"].AsInt);

        // Another device played more: on the next start the cloud copy replaces the local one.
        GameObject.Find("App42 Manager").SendMessage("OnApplicationQuit");
        App42API.BuildStorageService().AddOrUpdateKeys("SetteEMezzoDB", "StatsData", BetterPrefs.GetString(App42Manager.App42StatsObjectID, "-"), "{\"SinglePlayed4p\": 8, \"SingleWins4p\": 5}", null);
        Start(again: true);
        Assert.Equal(new[] { 8, 5 }, new[] { Stats.SinglePlayed4p, Stats.SingleWins4p });

        // A local copy with more hands is sent up instead.
        Stats.SinglePlayed4p = 20;
        GameObject.Find("App42 Manager").SendMessage("OnApplicationQuit");
        Start(again: true);
        Assert.Equal(new[] { 20, 20 }, new[] { Stats.SinglePlayed4p, CloudStats()["SinglePlayed4p"].AsInt });
    }

    [Fact]
    public void AchievementUnlocksOnceFromItsStatisticIsSavedAndListed()
    {
        Start();
        AchievementsManager manager = Object.FindObjectOfType<AchievementsManager>();
        Stats.SingleWins2p = 10;
        string log = Logged(() =>
        {
            manager.UpdateProgressables();
            manager.UpdateProgressables();
        });
        Assert.Single(Regex.Matches(log, "Unlocked / WinHands_10 "));
        Assert.Equal(new[] { 1f, 0.2f }, new[] { AchievementsManager.Progress[Achievement.WinHands_10], AchievementsManager.Progress[Achievement.WinHands_50] });

        GameObject.Find("Achievements Manager").SendMessage("OnApplicationQuit");
        Start(again: true);
        Assert.Equal(1f, AchievementsManager.Progress[Achievement.WinHands_10]);
        Tap("Button_Achievements");
        Frames(3f);
        Assert.Equal(LocalizationManager.getString("achievement_WinHands_10_title"), Text("Grid/0000/Title"));
        Assert.Equal("100%", Text("Grid/0000/Progress/Percent"));
        Assert.Equal("20%", Text("Grid/1001/Progress/Percent"));
    }

    [Fact]
    public void AchievementProgressRules()
    {
        Start();
        AchievementsManager manager = Object.FindObjectOfType<AchievementsManager>();
        Stats.SingleSballato4p = 7;
        Stats.WinStreak = 3;
        Stats.MultiPlayed2p = 1;
        manager.UpdateProgressables();
        Assert.Equal(new[] { 0.7f, 0.14f, 1f, 1f }, new[] { AchievementsManager.Progress[Achievement.Bust_10], AchievementsManager.Progress[Achievement.Bust_50], AchievementsManager.Progress[Achievement.Win3HandsRow], AchievementsManager.Progress[Achievement.Play1Multiplayer] });

        // A broken streak does not take an unlocked achievement back.
        Stats.WinStreak = 0;
        manager.UpdateProgressables();
        Assert.Equal(1f, AchievementsManager.Progress[Achievement.Win3HandsRow]);
    }

    [Fact]
    public void LeaderboardScreenListsTheSavedScoresInOrderWithThePlayersOwnRow()
    {
        Start();
        string board = AppData.Leaderboards.LEADERBOARD_SINGLE;
        App42API.BuildScoreBoardService().SaveUserScore(board, "anna", 5000, null);
        App42API.BuildScoreBoardService().SaveUserScore(board, "bruno", 1500, null);
        App42Manager.SendScore(board, 2000);
        App42Manager.SendScore(board, 1000);
        App42Manager.SendScore(board, -500);
        Tap("Button_Leaderboards");
        Frames(3f);
        string[] names = { "Player anna", "IO", "Player bruno" };
        string[] scores = { "5.000€", "3.000€", "1.500€" };
        for (int i = 0; i < 3; i++)
        {
            string row = "Top Single Player/00000000" + i + "/";
            Assert.Equal(new[] { (i + 1) + "°", names[i], scores[i] }, new[] { Text(row + "Position"), Text(row + "Name"), Text(row + "Score") });
        }
        Assert.Null(GameObject.Find("Top Single Player/000000003"));
        Assert.Equal(new[] { "2°", "3.000" }, new[] { Text("Single Player/Me/Position"), Text("Single Player/Me/Score") });
    }

    [Fact]
    public void CreditPurchaseRefusedByTheStoreLeavesTheCreditAndSaysWhy()
    {
        Start();
        Tap("Button_Credit");
        string log = Logged(() => Tap("entry_BuyIn_1/button_buyIn"));
        Assert.Contains("purchase error: cancelled", log);
        Assert.Equal(10000, Credit);
    }

    [Fact]
    public void DailyBonusIsGivenAtStartOnceADay()
    {
        Start();
        Assert.Equal(10000, Credit);
        // Two days later: each date the first start noted is two days old.
        string twoDaysAgo = DateTime.Now.AddDays(-2).ToString();
        foreach (string key in new[] { AppData.Prefs.LastDailyBonus, "lastBonusString_local" })
            if (PlayerPrefs.GetString(key) != "")
                PlayerPrefs.SetString(key, twoDaysAgo);
        Start(again: true);
        Assert.Equal(11000, Credit);
        Assert.Equal("Credito bonus: +1000€", Text("Popups/Landscape/Toast"));
        Start(again: true);
        Assert.Equal(11000, Credit);
    }

    [Fact]
    public void CreditRules()
    {
        Start();
        SignIn();

        // A paid purchase (only a test can have one) and a watched video add to the credit, and the
        // cloud copy follows.
        IAP.SimulatePurchaseSuccess("bonus_25000");
        Tap("Button_Credit", "entry_BuyIn_2/button_buyIn", "Credit_Video");
        Assert.Equal(36000, Credit);
        Assert.Equal(36000, CloudStats()[AppData.Prefs.Credit_Normal].AsInt);
        Assert.Equal("Credito bonus: +1000€", Text("Popups/Landscape/Toast"));
        Application.internetReachability = NetworkReachability.NotReachable;
        Tap("Credit_Video");
        Assert.Equal(36000, Credit);
        Assert.Equal("Non sei connesso a Internet", Text("Popups/Landscape/Toast"));
        Tap("Credit_Close");

        // The start buttons grey out below their entry fee (1000, 5000, 10000).
        BetterPrefs.SetInt(AppData.Prefs.Credit_Normal, 3000);
        Frames(0.5f);
        Assert.Equal(new[] { true, false, false }, new[] { "2", "3", "4" }.Select(b => GameObject.Find("SinglePlayer/Content/Main/Fast Match/" + b).GetComponent<UIButton>().isEnabled));

        // Leaving the table before a hand has ended gives the entry fee back, in the cloud too.
        Tap("2");
        Assert.Equal(new[] { 2000, 2000 }, new[] { Credit, CloudStats()[AppData.Prefs.Credit_Normal].AsInt });
        Tap("Settings", "Leave");
        Assert.Equal(new[] { 3000, 3000 }, new[] { Credit, CloudStats()[AppData.Prefs.Credit_Normal].AsInt });
    }

    // Calls wait for the cloud's start requests; when one fails for a reason other than a missing
    // account (offline, a server error), the wait still ends.
    [Fact]
    public void CloudCallsStopWaitingWhenAStartRequestFails()
    {
        Start();
        FieldInfo ready = typeof(App42Manager).GetField("ready", BindingFlags.NonPublic | BindingFlags.Static);
        // Another request keeps the cloud busy: the leaderboards give up after their wait, empty.
        ready.SetValue(null, false);
        Tap("Button_Leaderboards");
        Frames(5f);
        Assert.All(Object.FindObjectsOfType<LeaderboardPanel>(), panel => Assert.False(panel.Loading));

        App42Exception offline = new App42Exception(1500, "Internal Server Error: the service is unreachable.");
        App42CallBack[] failed = { new App42Manager.UserCallback(App42Manager.UserCallback.Request.CreateOrUpdate), new App42Manager.StorageCallback(App42Manager.StorageCallback.Request.LoadStats), new App42Manager.StorageCallback(App42Manager.StorageCallback.Request.FindMyself) };
        foreach (App42CallBack request in failed)
        {
            ready.SetValue(null, false);
            request.OnException(offline);
            Assert.True(App42Manager.Ready, request.ToString());
        }
    }

    [Fact]
    public void MergeThatKeepsThisAccountWithoutStatsStoresTheIdOfItsNewStatsDocument()
    {
        Start();
        App42Manager.AddSocialNetwork(SocialCommon.SocialNetwork.Twitter, "7", "Mario", "pic.example/mario");
        Frames(1f);
        string me = App42Manager.MyUsername;
        // This account has lost its stats; another one, with Facebook and on no device, has some.
        JSONNode stats = CloudStats();
        StorageService storage = App42API.BuildStorageService();
        storage.DeleteDocumentsByKeyValue("SetteEMezzoDB", "StatsData", "username", me, null);
        stats["username"] = "bruno";
        stats["SinglePlayed4p"].AsInt = 5;
        storage.InsertJSONDocument("SetteEMezzoDB", "StatsData", stats.ToString(), null);
        JSONClass social = new JSONClass();
        social["username"] = "bruno";
        for (int i = 1; i <= 10; i++)
        {
            social["Social" + i + "ID"] = social["Social" + i + "Name"] = social["Social" + i + "Pic"] = i == 1 ? "Facebook42" : "-";
            social["Social" + i + "Devices"] = new JSONArray();
        }
        storage.InsertJSONDocument("SetteEMezzoDB", "SocialData", social.ToString(), null);

        // Linking that Facebook merges the two into this account, on more devices.
        App42Manager.AddSocialNetwork(SocialCommon.SocialNetwork.Facebook, "42", "Mario", "pic.example/mario");
        Frames(1f);
        Assert.Equal(me, App42Manager.MyUsername);
        Assert.Equal(new[] { me, "5" }, new[] { CloudStats()["username"].Value, CloudStats()["SinglePlayed4p"].Value });
    }

    [Fact]
    public void ScoreDateSavedUnderOneLocaleIsReadBackUnderAnother()
    {
        Start();
        SignIn();
        string board = AppData.Leaderboards.LEADERBOARD_SINGLE;
        DateTime sent = new DateTime(2026, 12, 5, 21, 5, 0);
        CultureInfo dayFirst = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        dayFirst.DateTimeFormat.ShortDatePattern = "dd/MM/yyyy";
        CultureInfo culture = CultureInfo.CurrentCulture;
        try
        {
            // A phone that writes the day first sends the score's date; one that writes the month first reads it.
            CultureInfo.CurrentCulture = dayFirst;
            App42Manager.MyScores[board].date = sent;
            App42Manager.SendStatsToStorage();
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            GameObject.Find("App42 Manager").SendMessage("OnApplicationQuit");
            Start(again: true);
            Assert.Equal(sent, App42Manager.MyScores[board].date);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void AchievementUnlockedBeforeTheAppIsPausedAndClosedIsKept()
    {
        Start();
        Stats.SingleWins2p = 10;
        Object.FindObjectOfType<AchievementsManager>().UpdateProgressables();
        // The system ends the paused app: no resume, no quit.
        GameObject.Find("Achievements Manager").SendMessage("OnApplicationPause", true, SendMessageOptions.RequireReceiver);
        Start(again: true);
        Assert.Equal(1f, AchievementsManager.Progress[Achievement.WinHands_10]);
    }

    [Fact]
    public void DailyBonusCountsItsDaysByTheServerClock()
    {
        // The time server's clock runs 25 hours ahead of the phone's.
        Environment.SetEnvironmentVariable("TIME_SERVICE_OFFSET_HOURS", "25");
        try
        {
            Start();
            foreach (string key in new[] { AppData.Prefs.LastDailyBonus, "lastBonusString_local" })
                PlayerPrefs.SetString(key, DateTime.Now.AddDays(-2).ToString());
            Start(again: true);
            Assert.Equal(11000, Credit);
            // Started again at once: no day has passed since that bonus.
            Start(again: true);
            Assert.Equal(11000, Credit);
        }
        finally
        {
            Environment.SetEnvironmentVariable("TIME_SERVICE_OFFSET_HOURS", null);
        }
    }

    // Players p0.. with scores 1000.. on the single-player board, whose screen is then opened.
    static LeaderboardPanel OpenLeaderboardWith(int scores)
    {
        Start();
        string board = AppData.Leaderboards.LEADERBOARD_SINGLE;
        for (int i = 0; i < scores; i++)
            App42API.BuildScoreBoardService().SaveUserScore(board, "p" + i, 1000 + i, null);
        Tap("Button_Leaderboards");
        Frames(3f);
        return GameObject.Find(board).GetComponent<LeaderboardPanel>();
    }

    // A mirror panel (AlsoFill) that was never shown is woken and filled with its panel, stays
    // armed for more scores on a second fill, and scrolls once shown.
    [Fact]
    public void LeaderboardMirrorNeverShownIsFilledAndScrollsOnceShown()
    {
        LeaderboardPanel panel = OpenLeaderboardWith(15);
        GameObject other = panel.transform.parent.Find(AppData.Leaderboards.LEADERBOARD_MULTI).gameObject;
        other.SetActive(false);
        LeaderboardPanel mirror = ((GameObject)Object.Instantiate(other)).GetComponent<LeaderboardPanel>();
        other.SetActive(true);
        panel.AlsoFill.Add(mirror);
        FieldInfo armed = typeof(LeaderboardPanel).GetField("canGetMoreElements", BindingFlags.NonPublic | BindingFlags.Instance);
        for (int fill = 0; fill < 2; fill++)
        {
            panel.GetData();
            Frames(1f);
            Assert.True((bool)armed.GetValue(mirror));
        }
        Assert.Equal("Player p14", mirror.transform.Find("Scroll View/Top " + AppData.Leaderboards.LEADERBOARD_MULTI + "/000000000/Name").GetComponent<UILabel>().text);
        mirror.gameObject.SetActive(true);
        Frames(0.5f);
        Assert.True(mirror.swp.enabled && mirror.me.gameObject.activeSelf && mirror.Loaded);
    }

    // In a two-column grid the first place keeps the left column when fewer scores than rows show.
    [Fact]
    public void LeaderboardGridKeepsTheFirstPlaceInTheLeftColumn()
    {
        OpenLeaderboardWith(3).disposition = LeaderboardPanel.Disposition.Grid;
        Tap("Leaderboards/Home", "Button_Leaderboards");
        Frames(3f);
        Assert.Equal(new[] { -342f, 342f, -342f }, new[] { 0, 1, 2 }.Select(i => GameObject.Find("Top Single Player/00000000" + i).transform.localPosition.x));
    }
}
