/*
 * Checks the hand arithmetic and betting limits of Rules against real card pools. The constructor
 * seats a player and a dealer at a fresh two-seat table. Deal builds card objects straight into a
 * player's pool, and Value reads the score the way the game does. xUnit builds a new instance for
 * each test, so every fact starts with empty hands, the bet values 10 to 50 and a dealer already
 * set.
 */
using UnityEngine;
using Xunit;
using Suits = sc_Card.Suits;
using Symbols = sc_Card.Symbols;

public class RulesTests
{
    private Player dealer, player;

    // A dealer and a player seated at a two-seat table, each with an empty hand.
    public RulesTests()
    {
        // Engine, seats and the Rules bet table are static, so they are reset here before any seat
        // or player is made.
        EngineLoop.Reset();
        Players.ClearPlayerSeats();
        Rules.betValues = new int[] { 10, 20, 30, 40, 50 };
        sc_PlayerSeat bottom = Seat("Bottom", sc_PlayerSeat.SeatType.CurrentPlayer);
        sc_PlayerSeat front = Seat("Front", sc_PlayerSeat.SeatType.Opponent);
        // The two seats point at each other, forming the ring that seating and turn order walk.
        bottom.nextSeat = front;
        front.nextSeat = bottom;
        Players.NewGame(2);
        Options.playerEnterMoney = 1000;
        player = new Player("Human", Player.PlayerType.LocalHuman);
        dealer = new Player("CPU", Player.PlayerType.LocalDebug);
        Players.Join(player, null);
        Players.Join(dealer, null);
        Players.SetDealer(dealer, false);
    }

    private static sc_PlayerSeat Seat(string name, sc_PlayerSeat.SeatType type)
    {
        GameObject obj = new GameObject(name);
        obj.AddComponent<sc_CardPool>();
        sc_PlayerSeat seat = obj.AddComponent<sc_PlayerSeat>();
        seat.seatType = type;
        return seat;
    }

    /// <summary>
    /// Each card gets a renderer, a "Foreground" child renderer and a disabled lerper, then goes
    /// into the pool looked up by the player's name.
    /// </summary>
    private static void Deal(Player p, params (Suits, Symbols)[] cards)
    {
        foreach ((Suits suit, Symbols symbol) in cards)
        {
            GameObject obj = new GameObject("Card");
            obj.AddComponent<SpriteRenderer>();
            new GameObject("Foreground").AddComponent<SpriteRenderer>().transform.parent = obj.transform;
            obj.AddComponent<sc_Lerper>().enabled = false;
            sc_Card card = obj.AddComponent<sc_Card>();
            card.suit = suit;
            card.symbol = symbol;
            Players.GetPlayerPool(p.name).AddCard(card, false, false);
        }
    }

    private static float Value(Player p)
    {
        return Rules.CalculateHandValue(Players.GetPlayerPool(p.name), false);
    }

    [Fact]
    public void FaceCardsCountHalfAndTheKingOfCoinsFillsTheHand()
    {
        Deal(player, (Suits.Spade, Symbols.Fante), (Suits.Coppe, Symbols.Cavallo), (Suits.Bastoni, Symbols.Re), (Suits.Denari, Symbols.Four));
        // Three face cards at a half each plus a four: 0.5 × 3 + 4 = 5.5.
        Assert.Equal(5.5f, Value(player));
        Deal(dealer, (Suits.Denari, Symbols.Re));
        // These asserts trace the king of coins: alone the hand is 7, with an ace it stays 7, and
        // adding a six lifts it to 7.5 but not past it.
        Assert.Equal(7f, Value(dealer));
        Deal(dealer, (Suits.Coppe, Symbols.Ace));
        Assert.Equal(7f, Value(dealer));
        Deal(dealer, (Suits.Coppe, Symbols.Six));
        Assert.Equal(7.5f, Value(dealer));
    }

    [Fact]
    public void OverSevenAndAHalfBustsAndSevenAndAHalfInTwoCardsIsReale()
    {
        Deal(player, (Suits.Spade, Symbols.Seven), (Suits.Spade, Symbols.Fante));
        // 7 + 0.5 reaches 7.5 with only two cards, which counts both as sette e mezzo and as
        // reale.
        Assert.True(Rules.HasSetteEMezzo(player));
        Assert.True(Rules.HasSetteEMezzoReale(player));
        Assert.False(Rules.HasBusted(player));
        Deal(dealer, (Suits.Coppe, Symbols.Four), (Suits.Coppe, Symbols.Three), (Suits.Bastoni, Symbols.Cavallo));
        // 4 + 3 + 0.5 also reaches 7.5 but in three cards, so it is not reale; one more half point
        // makes 8 and busts.
        Assert.True(Rules.HasSetteEMezzo(dealer));
        Assert.False(Rules.HasSetteEMezzoReale(dealer));
        Deal(dealer, (Suits.Bastoni, Symbols.Fante));
        Assert.True(Rules.HasBusted(dealer));
    }

    [Fact]
    public void APlayerBeatsTheDealerByABustAHigherHandOrAKingOfCoinsReale()
    {
        Deal(player, (Suits.Spade, Symbols.Six));
        Deal(dealer, (Suits.Coppe, Symbols.Six));
        Assert.False(Rules.BeatsDealer(player));            // a tie goes to the dealer
        Deal(player, (Suits.Spade, Symbols.Fante));
        Assert.True(Rules.BeatsDealer(player));             // higher, not busted
        Deal(dealer, (Suits.Coppe, Symbols.Two));
        Assert.True(Rules.BeatsDealer(player));             // the dealer busts
        Deal(player, (Suits.Bastoni, Symbols.Two));
        Assert.False(Rules.BeatsDealer(player));            // both bust: the dealer wins
    }

    [Fact]
    public void ARealeWithTheKingOfCoinsBeatsAPlainSevenAndAHalfOfTheDealer()
    {
        Deal(player, (Suits.Denari, Symbols.Re), (Suits.Spade, Symbols.Seven));
        Deal(dealer, (Suits.Coppe, Symbols.Seven), (Suits.Coppe, Symbols.Fante));
        Assert.False(Rules.BeatsDealer(player));            // the dealer's own reale keeps the hand
        // The dealer's cards are cleared straight from the pool list, so the player's
        // king-of-coins reale now faces a three-card 7.5.
        Players.GetPlayerPool(dealer.name).cards.Clear();
        Deal(dealer, (Suits.Coppe, Symbols.Four), (Suits.Coppe, Symbols.Three), (Suits.Bastoni, Symbols.Fante));
        Assert.True(Rules.BeatsDealer(player));
    }

    [Fact]
    public void ABetNeedsUncommittedMoneyAndStaysWithinTheDealersBank()
    {
        // The dealer's own bet is the bank: only his money limits it.
        dealer.PlaceBet(Rules.BetValues.Mid, null);
        dealer.PlaceBet(Rules.BetValues.Low, null);
        Assert.Equal(50, dealer.currentBet);
        // The bet values follow from these asserts: two Lows make 40, so Low is 20; the dealer's
        // Mid + Low is 50, so Mid is 30; Min is the 10 that later lifts 40 to 50.
        player.money = 45;
        player.PlaceBet(Rules.BetValues.Low, null);
        player.PlaceBet(Rules.BetValues.Low, null);
        Assert.Equal(40, player.currentBet);
        player.PlaceBet(Rules.BetValues.Min, null);         // 5 left uncommitted: refused
        Assert.Equal(40, player.currentBet);
        player.money = 1000;
        player.PlaceBet(Rules.BetValues.Mid, null);         // 70 would pass the dealer's 50
        Assert.Equal(40, player.currentBet);
        player.PlaceBet(Rules.BetValues.Min, null);
        Assert.Equal(50, player.currentBet);
        Assert.Equal(0, Rules.GetBetValue(Rules.BetValues.AllIn, player));
    }
}
