using System;
using System.IO;
using System.Linq;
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
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", oldPrefs);
        if (Directory.Exists(prefs))
            Directory.Delete(prefs, true);
    }

    private static sc_GameReferee Referee { get { return UnityEngine.Object.FindObjectOfType<sc_GameReferee>(); } }
    private static Player Human { get { return Players.GetOccupiedSeatOfType(sc_PlayerSeat.SeatType.CurrentPlayer).currentPlayer; } }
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
            if (i == 5000)
                Assert.Fail("stuck at " + Referee.currentPhase + "/" + Referee.handPhase);
            Runner.Frames(1, Dt);
        }
    }

    private static void StartMatch(string stakeButton)
    {
        Runner.Start();
        Assert.True(Runner.Click(stakeButton));
        Until(() => Referee != null && Referee.currentPhase == Phase.Playing);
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
            Assert.True(Runner.Click("Confirm"));
        }
        else if (Shows("Stand"))
            Runner.Click("Stand");
    }

    [Fact]
    public void TheHumansBetAndStandAreSettledWithTheDealerAndTheNextHandBegins()
    {
        StartMatch("2");
        int before = 0, bet = 0, hands = -1;
        Until(() =>
        {
            if (bet == 0 && Shows("Fiche_Min"))
            {
                before = Human.money;
                Assert.True(Runner.Click("Fiche_Min"));
                Runner.Frames(1, Dt);
                Assert.True(Runner.Click("Cancel"));
                Assert.Equal(0, Human.currentBet);
                Runner.Frames(1, Dt);
                Assert.False(Shows("Confirm"));
                Runner.Click("Fiche_Min");
                Runner.Click("Fiche_Min");
                Runner.Frames(1, Dt);
                bet = Human.currentBet;
                Assert.True(Runner.Click("Confirm"));
            }
            else if (Shows("Stand"))
                Runner.Click("Stand");
            else if (bet > 0 && hands < 0 && Settled)
            {
                // A win pays back twice the stake, a loss leaves it with the dealer.
                hands = Referee.numberOfGames;
                bool beats = Rules.BeatsDealer(Human);
                Assert.Equal(beats ? Player.HandOutcome.Won : Player.HandOutcome.Lose, Human.lastOutcome);
                Assert.Equal(before + (beats ? bet : -bet), Human.money);
                Assert.Equal(4000, TableMoney);
            }
            return hands >= 0 && Referee.numberOfGames > hands && Players.GetPlayerPool(Human.name).cards.Count == 1;
        });
        Assert.True(bet >= 50 && bet <= 100);
    }

    [Fact]
    public void AFourPlayerMatchRunsToItsPopupAndTheStoredCreditIsWhatThePopupShows()
    {
        StartMatch("2");
        Assert.Equal(9000, Credit);
        Until(() => Shows("Fiche_Min") || Shows("Stand"));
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
        Assert.True(Runner.Click("Menu"));
        Runner.Frames(2, Dt);
        Assert.Null(GameObject.Find("MainGame"));
        Assert.Equal(credit, Credit);
    }

    [Fact]
    public void PlayersOutOfMoneyLeaveAndTheMatchEndsWithTheCreditPaidBack()
    {
        // The human wins as the dealer: the CPU players are left without money after a hand.
        StartMatch("2");
        Until(() => At(Phase.WaitingAcknowledgement, Hand.CardDistribution) && Players.GetDealer() != null);
        Players.SetDealer(Human, false);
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

        // From the menu again; the human runs out of money and loses; replay starts over.
        int kept = Credit;
        Assert.True(Runner.Click("2"));
        Until(() =>
        {
            PlayAllIn();
            return Referee != null && Settled;
        });
        Assert.Equal(kept - 1000, BetterPrefs.GetInt(AppData.Prefs.StartingCredit, 0));
        Human.money = 0;
        Human.currentBet = 0;
        Until(() => Shows("Replay"));
        Assert.Equal(kept - 1000, Credit);
        Assert.Equal("4", GameObject.Find("Lose Landscape/Rank").GetComponent<UILabel>().text);
        Assert.Equal("-1.000", GameObject.Find("Lose Landscape/MoneyLost").GetComponent<UILabel>().text);
        Assert.True(Runner.Click("Replay"));
        Runner.Frames(2, Dt);
        Until(() => Referee != null && Referee.currentPhase == Phase.Playing);
        Assert.Equal(kept - 2000, Credit);
        Assert.Equal(4, Players.players.Count);
    }

    // Deck IDs list cards from the top, two characters each (suit*10 + symbol as sc_Card codes).
    private static string DeckID(params int[] top)
    {
        return string.Concat(top.Concat(Enumerable.Range(0, 40).Except(top)).Select(sc_Card.ConvertCardNumberToCardStringID));
    }

    [Fact]
    public void ARoyalSevenAndAHalfTakesTheDealAndTheDeckIsRebuilt()
    {
        // Two players. The first to play gets a Fante, the dealer a Five; the first hit is a Seven
        // (a CPU always hits on a half), then Sixes. Whoever plays first makes the royal 7.5.
        Runner.Start();
        Assert.True(Runner.Click("Slider=0"));
        Runner.Frames(1, Dt);
        Assert.True(Runner.Click("2"));
        string id = DeckID(0, 7, 9, 8, 18, 28);
        Until(() => Referee != null && At(Phase.Playing, Hand.DealerAssignment));
        Referee.deck.Reset(id);
        Player dealer = null, first = null;
        int dealerMoney = 0;
        Until(() =>
        {
            if (dealer == null && At(Phase.Playing, Hand.CardDistribution))
            {
                dealer = Players.GetDealer();
                first = Players.players.Single(p => p != dealer);
            }
            if (Shows("Fiche_Min"))
            {
                Runner.Click("Fiche_Min");
                Runner.Click("Fiche_Min");
                Runner.Frames(1, Dt);
                Runner.Click("Confirm");
            }
            else if (Shows("Stand"))
                Runner.Click(Human == first ? "Hit" : "Stand");
            if (Settled && dealerMoney == 0)
            {
                Assert.True(Rules.HasSetteEMezzoReale(first));
                Assert.Equal(Player.HandOutcome.Won, first.lastOutcome);
                dealerMoney = dealer.money + dealer.currentBet;
            }
            return dealerMoney > 0 && At(Phase.Playing, Hand.DealerAssignment);
        });
        Assert.Equal(40, Referee.deck.cardPool.cards.Count);
        Assert.Empty(Referee.dumpPool.cards);
        Assert.NotEqual(id, string.Concat(Referee.deck.cardPool.cards.Select(c => sc_Card.ConvertCardNumberToCardStringID((int)c.suit * 10 + (int)c.symbol))));
        int firstMoney = first.money;
        Until(() => At(Phase.Playing, Hand.MoveSetup));
        Assert.Same(first, Players.GetDealer());
        Assert.Equal(dealerMoney, dealer.money);
        Assert.Equal(Math.Min(300, firstMoney), first.currentBet);
        Assert.Equal(firstMoney - first.currentBet, first.money);
    }

    [Fact]
    public void WhenTheDeckRunsOutTheDiscardsComeBackAndTheNextHandHasAFreshDeck()
    {
        StartMatch("3");
        int recycled = 0;
        Until(() => At(Phase.Playing, Hand.MoveSetup));
        sc_CardPool deck = Referee.deck.cardPool;
        while (deck.cards.Count > 0)
            Referee.dumpPool.AddCard(deck.GetFirstCard(), false, false);
        recycled = Referee.dumpPool.cards.Count;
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
        StartMatch("4");
        Until(() =>
        {
            if (Shows("Stand"))
                Runner.Click("Stand");
            return Shows("Fiche_Min");
        });
        int hands = Referee.numberOfGames;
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
        Until(() => Referee.numberOfGames > hands && Players.GetPlayerPool(Human.name).cards.Count == 1);
    }
}
