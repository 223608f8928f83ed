using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Host;
using UnityEngine;
using Xunit;
using Hand = sc_GameReferee.HandPhases;
using Phase = sc_GameReferee.GamePhases;

// Single-player matches in the host's scenes, played by taps on the buttons that show.
public class MatchTests : IDisposable
{
    private const float Dt = 1f;
    private readonly string prefs = Path.Combine(Path.GetTempPath(), "match-" + Guid.NewGuid());
    private readonly string oldPrefs = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");

    public MatchTests()
    {
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", prefs);
        Runner.Start();
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", oldPrefs);
        if (Directory.Exists(prefs))
            Directory.Delete(prefs, true);
    }

    private static sc_GameReferee Referee { get { return UnityEngine.Object.FindObjectOfType<sc_GameReferee>(); } }
    private static Player Human { get { return Players.GetOccupiedSeatOfType(sc_PlayerSeat.SeatType.CurrentPlayer).currentPlayer; } }
    // The player seated before the human: as the dealer, he has the human play first.
    private static Player BeforeHuman { get { return Players.players.Single(p => Players.GetPlayerSeat(p.name).nextSeat.currentPlayer == Human); } }
    private static int Credit { get { return BetterPrefs.GetInt(AppData.Prefs.Credit_Normal, 10000); } }
    private static int TableMoney { get { return Players.players.Sum(p => p.money + p.currentBet); } }

    private static bool Shows(string name)
    {
        return GameObject.Find(name) != null;
    }

    private static bool At(Phase phase, Hand hand)
    {
        return Referee.currentPhase == phase && Referee.handPhase == hand;
    }

    // A hand's result, shown for a while before the table is cleared.
    private static bool Settled { get { return At(Phase.TimedPause, Hand.HandCleanUp); } }

    // Steps frames until the check (which may tap) holds; a stuck match fails instead of hanging.
    private static void Until(Func<bool> done)
    {
        for (int i = 0; !done(); i++)
        {
            if (i == 8000)
                Assert.Fail("stuck at " + Referee.currentPhase + "/" + Referee.handPhase);
            Runner.Frames(1, Dt);
        }
    }

    // From the menu's start button to the first deal. The first dealer, drawn at random, is set
    // when a test needs to know who plays first.
    private static void StartMatch(string stakeButton, Func<Player> dealer = null)
    {
        Assert.True(Runner.Click(stakeButton));
        Until(() => Referee != null && At(Phase.WaitingAcknowledgement, Hand.CardDistribution) && Players.GetDealer() != null);
        if (dealer != null)
            Players.SetDealer(dealer(), false);
    }

    // The human bets every chip the table takes, confirms, and stands on the first card.
    private static void PlayAllIn()
    {
        if (Shows("Fiche_Min"))
        {
            foreach (string chip in new[] { "Fiche_High", "Fiche_Mid", "Fiche_Low", "Fiche_Min" })
                for (int i = 0; i < 4; i++)
                    Runner.Click(chip);
            Runner.Frames(1, Dt);
            Runner.Click("Confirm");
        }
        else if (Shows("Stand"))
            Runner.Click("Stand");
    }

    [Fact]
    public void TheHumansBetAndStandAreSettledWithTheDealerAndTheNextHandBegins()
    {
        StartMatch("2", () => BeforeHuman);
        Until(() => Shows("Fiche_Min"));
        int before = Human.money;
        Assert.True(Runner.Click("Fiche_Min"));
        Runner.Frames(1, Dt);
        Assert.False(Shows("Confirm"));                     // 50 is below the table's minimum
        Assert.True(Runner.Click("Cancel"));
        Assert.Equal(0, Human.currentBet);
        Assert.True(Runner.Click("Fiche_Low"));
        Runner.Frames(1, Dt);
        Assert.True(Runner.Click("Confirm"));
        Until(() => At(Phase.Playing, Hand.HitStand));
        Assert.Equal(before - 100, Human.money);
        Assert.True(Runner.Click("Stand"));

        // A win pays back twice the stake, a loss leaves it with the dealer.
        Until(() => Settled);
        bool beats = Rules.BeatsDealer(Human);
        Assert.Equal(beats ? Player.HandOutcome.Won : Player.HandOutcome.Lose, Human.lastOutcome);
        Assert.Equal(before + (beats ? 100 : -100), Human.money);
        Assert.Equal(4000, TableMoney);
        Until(() => Referee.numberOfGames == 1 && Players.GetPlayerPool(Human.name).cards.Count == 1);
    }

    [Fact]
    public void AfterAHitTheConsoleListsTheMoveButtonsAgain()
    {
        // Two players; the human plays first and the top cards are Fanti and Cavalli (half a point
        // each), so a hit keeps his turn.
        Assert.True(Runner.Click("Slider=0"));
        Runner.Frames(1, Dt);
        StartMatch("2", () => BeforeHuman);
        Referee.deck.Reset(DeckID(0, 10, 20, 30, 1, 11, 21, 31));
        Until(() => Shows("Fiche_Min"));
        Assert.True(Runner.Click("Fiche_Low"));
        Runner.Frames(1, Dt);
        Assert.True(Runner.Click("Confirm"));
        Until(() => Shows("Hit"));
        Runner.Frames(60, 1f / 60f);

        // The buttons hide while the hit card is dealt, for less than the console waits to list them.
        string log = MenuTests.Logged(() => Runner.Click("Hit"), () => Runner.Frames(90, 1f / 60f));
        Assert.Equal(2, Players.GetPlayerPool(Human.name).cards.Count);
        Assert.Contains("[buttons] Settings, Hit, Stand", log);
    }

    [Fact]
    public void AFourPlayerMatchRunsToItsPopupAndTheStoredCreditIsWhatThePopupShows()
    {
        StartMatch("2");
        Assert.Equal(9000, Credit);
        // The in-game settings close on Resume and the match goes on.
        Assert.True(Runner.Click("Settings"));
        Runner.Frames(2, Dt);
        Assert.True(Runner.Click("Resume"));
        Runner.Frames(1, Dt);
        Assert.False(Shows("Resume"));

        Until(() =>
        {
            PlayAllIn();
            return Shows("Replay");
        });
        Transform popup = GameObject.Find("Replay").transform.parent;
        int credit = Credit;
        Assert.Equal(credit.ToString("N", ScoreFormatter.SCORE_FORMAT), popup.Find("TotalCredit").GetComponent<UILabel>().text);
        Transform gain = popup.Find("MoneyWon") ?? popup.Find("MoneyLost");
        Assert.Equal((credit - 10000).ToString("N", ScoreFormatter.SCORE_FORMAT), gain.GetComponent<UILabel>().text);
        // A human dealer out of money may still hold a pot below the minimum: Menu pays it back.
        int pot = Human.isDealer ? Human.currentBet : 0;
        Assert.True(Runner.Click("Menu"));
        Runner.Frames(2, Dt);
        Assert.Null(GameObject.Find("MainGame"));
        Assert.Equal(credit + pot, Credit);
    }

    [Fact]
    public void PlayersOutOfMoneyLeaveAndTheMatchEndsWithTheCreditPaidBack()
    {
        // The human wins as the dealer: the CPU players are left without money after a hand.
        StartMatch("2", () => Human);
        int money = 0, pot = -1;
        Until(() =>
        {
            if (Settled && pot < 0)
            {
                foreach (Player p in Players.players.Where(p => p != Human))
                    p.money = 0;
                money = Human.money;
                pot = Human.currentBet;
            }
            PlayAllIn();
            return Shows("Replay");
        });
        Assert.Single(Players.players);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<sc_PlayerSeat>());
        Assert.True(Shows("Win Landscape"));
        Assert.Equal(9000 + money + pot, Credit);
        Assert.Equal((money + pot - 1000).ToString("N", ScoreFormatter.SCORE_FORMAT), GameObject.Find("Win Landscape/MoneyWon").GetComponent<UILabel>().text);
        Assert.True(Runner.Click("Menu"));
        Runner.Frames(2, Dt);
        Assert.Equal(9000 + money + pot, Credit);

        // From the menu again; the human runs out of money and loses; replay starts over. Every
        // player is dealt a Three, so no CPU player stakes enough to leave after one hand.
        int kept = Credit;
        StartMatch("2");
        Referee.deck.Reset(DeckID(5, 15, 25, 35));
        Assert.Equal(kept - 1000, Credit);
        Until(() =>
        {
            PlayAllIn();
            return Settled;
        });
        Human.money = 0;
        Human.currentBet = 0;
        Until(() => Shows("Replay"));
        Assert.Equal(kept - 1000, Credit);
        Assert.Equal("4", GameObject.Find("Lose Landscape/Rank").GetComponent<UILabel>().text);
        Assert.Equal("-1.000", GameObject.Find("Lose Landscape/MoneyLost").GetComponent<UILabel>().text);
        Assert.True(Runner.Click("Replay"));
        Runner.Frames(2, Dt);
        Until(() => Referee.currentPhase == Phase.Playing);
        Assert.Equal(kept - 2000, Credit);
        Assert.Equal(4, Players.players.Count);
    }

    [Fact]
    public void TheTableChosenInTheMenuIsTheOneTheGamesSettingsKeep()
    {
        // As a new process: no game loaded yet, no table chosen.
        typeof(UIManager).GetField("gameLoaded_", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        TableSelection.selectedTableName = string.Empty;
        Runner.Start();
        foreach (string tap in new[] { "Settings", "Graphic", "Tables/2", "Graphic Settings/Back", "Home" })
        {
            Runner.Frames(60, 1f / 60f);
            Assert.True(Runner.Click(tap), tap);
        }
        Assert.Equal("table_purple", BetterPrefs.GetString(AppData.Prefs.Table, ""));
        StartMatch("2");
        Assert.True(Runner.Click("Settings"));
        Runner.Frames(2, Dt);
        Assert.True(Runner.Click("Resume"));
        Assert.Equal("table_purple", BetterPrefs.GetString(AppData.Prefs.Table, ""));
    }

    [Fact]
    public void TheLosePopupOfABluetoothMatchKeepsShowingTheBluetoothCredit()
    {
        StartMatch("2");
        BetterPrefs.SetInt(AppData.Prefs.Credit_Bluetooth, 4000);
        sc_GUI_OutcomePopup_Lose popup = Referee.outcomePopup_lose_landscape;
        popup.Show(Human, sc_GameReferee.GameType.BlueTooth, 2);
        Runner.Frames(2, Dt);
        Assert.Equal("4.000", popup.label_totalCredit.text);
    }

    [Fact]
    public void ASpinnerShownInAMatchIsShownAndHiddenAgainBackInTheMenu()
    {
        StartMatch("2");
        UIManager.ShowSpinner();
        UIManager.HideSpinner(true);
        Assert.True(Runner.Click("Settings"));
        Runner.Frames(2, Dt);
        Assert.True(Runner.Click("Leave"));
        Runner.Frames(2, Dt);
        UIManager.ShowSpinner(null, "Attendere");
        Assert.Equal("Attendere", UIElements.SpinnersText[1].text);
        UIManager.HideSpinner();
        Assert.False(UIManager.ShowingSpinner);
    }

    // A deck ID lists the cards from the top, by number (suit * 10 + symbol).
    private static string DeckID(params int[] top)
    {
        return string.Concat(top.Concat(Enumerable.Range(0, 40).Except(top)).Select(sc_Card.ConvertCardNumberToCardStringID));
    }

    [Fact]
    public void ARoyalSevenAndAHalfTakesTheDealAndTheDeckIsRebuilt()
    {
        // Two players; the human plays first. He gets a Fante, the dealer a Five; the human's hit
        // is a Seven, the dealer's hits are Sixes.
        Assert.True(Runner.Click("Slider=0"));
        Runner.Frames(1, Dt);
        StartMatch("2", () => BeforeHuman);
        string id = DeckID(0, 7, 9, 8, 18, 28);
        Referee.deck.Reset(id);
        Player human = Human, dealer = Players.GetDealer();
        Until(() => Shows("Fiche_Min"));
        Assert.True(Runner.Click("Fiche_Low"));
        Runner.Frames(1, Dt);
        Assert.True(Runner.Click("Confirm"));
        Until(() =>
        {
            if (At(Phase.Playing, Hand.HitStand))
                Runner.Click("Hit");
            return Referee.handPhase == Hand.ExecutingMove;
        });
        Assert.False(Shows("Stand"));                       // not while the hit card is dealt
        Until(() => Settled);
        Assert.True(Rules.HasSetteEMezzoReale(human));
        Assert.Equal(Player.HandOutcome.Won, human.lastOutcome);
        int dealerMoney = dealer.money + dealer.currentBet;
        Until(() => At(Phase.Playing, Hand.DealerAssignment));
        Assert.Equal(40, Referee.deck.cardPool.cards.Count);
        Assert.Empty(Referee.dumpPool.cards);
        Assert.NotEqual(id, string.Concat(Referee.deck.cardPool.cards.Select(c => sc_Card.ConvertCardNumberToCardStringID((int)c.suit * 10 + (int)c.symbol))));

        // The old dealer takes his bank back; the new one sets up his own.
        int money = human.money;
        Until(() => At(Phase.Playing, Hand.MoveSetup));
        Assert.Same(human, Players.GetDealer());
        Assert.Equal(dealerMoney, dealer.money);
        Assert.Equal(300, human.currentBet);
        Assert.Equal(money - 300, human.money);
    }

    [Fact]
    public void AnOnlineHandCleanUpGivesTheDealToTheDealerTheServerNames()
    {
        // Every player is dealt a Three, so no CPU player stakes enough to leave after one hand.
        StartMatch("2", () => Human);
        Referee.deck.Reset(DeckID(5, 15, 25, 35));
        foreach (Player p in Players.players)
            p.onlineID = p.name;
        Player next = BeforeHuman;
        Until(() =>
        {
            PlayAllIn();
            return Settled;
        });
        Referee.server_.warpConnector.cache.newDealerID = next.onlineID;
        Referee.ForceHandPhase(Hand.HandCleanUp_online);
        Until(() => Referee.numberOfGames == 1 && At(Phase.Playing, Hand.MoveSetup));
        Assert.Same(next, Players.GetDealer());
    }

    [Fact]
    public void WhenTheDeckRunsOutTheDiscardsComeBackAndTheNextHandHasAFreshDeck()
    {
        // The human deals: only his pot is at stake, the money he keeps stays above the minimum
        // bet, so the match outlasts its first hand.
        StartMatch("3", () => Human);
        Until(() => At(Phase.Playing, Hand.MoveSetup));
        sc_CardPool deck = Referee.deck.cardPool;
        while (deck.cards.Count > 0)
            Referee.dumpPool.AddCard(deck.GetFirstCard(), false, false);
        int recycled = Referee.dumpPool.cards.Count;
        Runner.Frames(1, Dt);
        Assert.Equal(recycled, deck.cards.Count);
        Assert.Empty(Referee.dumpPool.cards);
        Until(() =>
        {
            PlayAllIn();
            return Referee.numberOfGames == 1 && At(Phase.Playing, Hand.DealerAssignment);
        });
        Assert.Equal(40, deck.cards.Count);
        Assert.All(Referee.deck.cards, c => Assert.Equal(sc_Card.CardStatus.Covered, c.currentStatus));
    }

    [Fact]
    public void AHumanTurnedIntoACpuPlayerBetsAndPlaysTheHandAlreadyStarted()
    {
        StartMatch("4", () => BeforeHuman);
        Until(() => Shows("Fiche_Min"));
        Human.ChangePlayerType(Player.PlayerType.LocalCPU, Referee);
        Assert.NotNull(Human.AIBrain);
        Runner.Frames(1, Dt);
        bool bet = false;
        Until(() =>
        {
            Assert.False(Shows("Fiche_Min") || Shows("Stand"));
            bet |= Players.current == Human && Human.confirmedBet && Human.currentBet > 0;
            return Settled;
        });
        Assert.True(bet);
        Assert.Contains(Human.lastOutcome, new[] { Player.HandOutcome.Won, Player.HandOutcome.Lose, Player.HandOutcome.Busted });
        Assert.Equal(40000, TableMoney);
        Until(() => Referee.numberOfGames == 1 && Players.GetPlayerPool(Human.name).cards.Count == 1);
    }
}
