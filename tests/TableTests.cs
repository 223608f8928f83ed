/*
 * Builds a deck out of bare game objects and checks how it shuffles, encodes its order as a deck
 * ID and rebuilds that order. It also checks how chips split an amount and how the seat ring sets
 * play order, dealer and turns. NewDeck wires a card prefab and a sprite atlas into an inactive
 * deck, then activates it and steps the engine once. PoolID reads a pool back in the
 * two-character-per-card code that Shuffle returns, so an order can be compared with an ID string.
 */
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using UnityEngine;
using Xunit;

public class TableTests
{
    // A card as the game's card prefab has it: background renderer, "Foreground" child, lerper.
    private static GameObject CardPrefab()
    {
        GameObject card = new GameObject("Card");
        card.AddComponent<SpriteRenderer>();
        GameObject fg = new GameObject("Foreground");
        fg.AddComponent<SpriteRenderer>();
        fg.transform.parent = card.transform;
        card.AddComponent<sc_Lerper>().enabled = false;
        card.AddComponent<sc_Card>();
        return card;
    }

    // The card atlas of a deck: the back and, per card, its front and symbol sprites.
    private static sc_SpriteAtlas CardAtlas()
    {
        // One back plus a front and a "_Symbol" sprite for each of the 40 card numbers gives 81
        // sprites; each front is named with the card's string ID.
        List<Sprite> sprites = new List<Sprite> { new Sprite { name = "Back" } };
        for (int n = 0; n < 40; n++)
        {
            string id = sc_Card.ConvertCardNumberToCardStringID(n);
            sprites.Add(new Sprite { name = id });
            sprites.Add(new Sprite { name = id + "_Symbol" });
        }
        GameObject obj = new GameObject("CardAtlas");
        // The object stays inactive while the sprites are assigned, so any Awake or OnEnable of
        // the atlas runs only after the array is in place.
        obj.SetActive(false);
        obj.AddComponent<sc_SpriteAtlas>().sprites = sprites.ToArray();
        obj.SetActive(true);
        return obj.GetComponent<sc_SpriteAtlas>();
    }

    private static sc_Deck NewDeck()
    {
        GameObject obj = new GameObject("Deck");
        // Inactive for the same reason: the prefab and atlas are set before the deck's own Awake
        // or OnEnable can run.
        obj.SetActive(false);
        obj.AddComponent<sc_CardPool>();
        sc_Deck deck = obj.AddComponent<sc_Deck>();
        deck.prefab_Card = CardPrefab();
        deck.cardAtlas = CardAtlas();
        obj.SetActive(true);
        EngineLoop.Step(0.02f);
        return deck;
    }

    private static string PoolID(sc_CardPool pool)
    {
        // Two characters per card, suit then symbol, in pool order, so 40 cards give 80 characters
        // and an empty pool gives an empty string.
        string id = string.Empty;
        foreach (sc_Card c in pool.cards)
            id += sc_Card.EncodeCardSuit(c).ToString() + sc_Card.EncodeCardSymbol(c);
        return id;
    }

    [Fact]
    public void ShuffleGivesFortyDistinctCardsInTheOrderOfItsDeckID()
    {
        EngineLoop.Reset();
        sc_Deck deck = NewDeck();
        deck.Reset(false);
        string id = deck.Shuffle();

        Assert.Equal(80, id.Length);
        Assert.Equal(40, deck.cardPool.cards.Count);
        Assert.Equal(40, new HashSet<string>(deck.cardPool.cards.Select(c => c.name)).Count);
        Assert.Equal(id, PoolID(deck.cardPool));
        // The ID's first two characters name the top card, and its front sprite has the same name,
        // which ties the atlas entries to the ID code.
        sc_Card top = deck.GetCard(id[0], id[1]);
        Assert.Same(deck.cardPool.GetFirstCard(), top);
        Assert.Equal(id.Substring(0, 2), top.sprite_Front.name);
        Assert.Equal("Back", top.sprite_Back.name);
    }

    [Fact]
    public void ADeckIDRebuildsTheSameOrderAfterCardsWereDealt()
    {
        EngineLoop.Reset();
        sc_Deck deck = NewDeck();
        string id = sc_Deck.GenerateRandomDeckID();
        sc_CardPool hand = new GameObject("Hand").AddComponent<sc_CardPool>();
        // Two cards go from the top of the deck into another pool, leaving 38; Reset must collect
        // them back.
        hand.AddCard(deck.cardPool.GetFirstCard(), false, true, 0f);
        hand.AddCard(deck.cardPool.GetFirstCard(), false, true, 0f);
        Assert.Equal(38, deck.cardPool.cards.Count);
        // A card still turning face up as the deck is rebuilt is turned down at once and stays so.
        sc_Card turning = deck.cardPool.GetFirstCard();
        turning.Flip();

        deck.Reset(id);
        Assert.Empty(hand.cards);
        Assert.Equal(id, PoolID(deck.cardPool));
        // Steps of 0.1 s run until the flip animation ends; the foreground renderer must then be
        // off, so the card stayed face down.
        while (!turning.HasFinishedFlippingAnimation)
            EngineLoop.Step(0.1f);
        Assert.False(turning.transform.Find("Foreground").GetComponent<SpriteRenderer>().enabled);
        Assert.All(deck.cards, c => Assert.Equal(sc_Card.CardStatus.Covered, c.currentStatus));

        // The server's deck is a JSON array of card numbers.
        JSONArray json = new JSONArray();
        // Numbers go in from 39 down to 0, so the rebuilt pool starts with the code of card 39 and
        // ends with that of card 0.
        for (int n = 39; n >= 0; n--)
            json.Add(n.ToString());
        string serverID = sc_Deck.ConvertJSONToStringID(JSON.Parse(json.ToString()));
        Assert.Equal(serverID, sc_Deck.ConvertJSONToStringID(json.ToString()));
        deck.Reset(serverID);
        Assert.Equal("C7", PoolID(deck.cardPool).Substring(0, 2));
        Assert.Equal("SJ", PoolID(deck.cardPool).Substring(78));
    }

    [Fact]
    public void ChipsMakeAnAmountFromTheTableBetValues()
    {
        EngineLoop.Reset();
        // With four values, High, Mid, Low and Min are 500, 300, 100 and 50; 950 takes one of
        // each, largest first.
        Rules.betValues = new int[] { 50, 100, 300, 500 };
        sc_ChipsManager chips = new GameObject("Chips").AddComponent<sc_ChipsManager>();

        Assert.Equal(new List<Rules.BetValues> { Rules.BetValues.High, Rules.BetValues.Mid, Rules.BetValues.Low, Rules.BetValues.Min },
            chips.GetFichesToAmount(950));
        // 1070 takes 500 + 500 + 50 = 1050; the remaining 20 is below the smallest chip and gets
        // no chip, just as 40 gives none at all.
        Assert.Equal(new List<Rules.BetValues> { Rules.BetValues.High, Rules.BetValues.High, Rules.BetValues.Min },
            chips.GetFichesToAmount(1070));
        Assert.Empty(chips.GetFichesToAmount(40));
    }

    [Fact]
    public void SeatRingGivesPlayOrderDealerAndNextPlayerThroughRemoval()
    {
        EngineLoop.Reset();
        Players.ClearPlayerSeats();
        string[] names = { "Bottom", "Left", "Front", "Right" };
        sc_PlayerSeat[] seats = new sc_PlayerSeat[4];
        for (int i = 0; i < 4; i++)
        {
            seats[i] = new GameObject(names[i]).AddComponent<sc_PlayerSeat>();
            seats[i].seatType = i == 0 ? sc_PlayerSeat.SeatType.CurrentPlayer : sc_PlayerSeat.SeatType.Opponent;
        }
        for (int i = 0; i < 4; i++)
            seats[i].nextSeat = seats[(i + 1) % 4];

        Players.NewGame(4);
        Player[] p = new Player[4];
        for (int i = 0; i < 4; i++)
        {
            p[i] = new Player(names[i], i == 0 ? Player.PlayerType.LocalHuman : Player.PlayerType.LocalDebug, string.Empty);
            Players.Join(p[i], null);
        }
        Assert.Equal(4, Players.players.Count);
        Assert.Same(seats[0], Players.GetOccupiedSeatOfType(sc_PlayerSeat.SeatType.CurrentPlayer));
        Assert.Equal(3, p[0].opponents.Count);

        // The seat after the dealer's plays first; the dealer plays last.
        Players.SetDealer(p[0], false);
        Assert.Same(p[0], Players.GetDealer());
        // With p0 dealing, Left, Front and Right play 1 to 3 and the dealer plays 4; the turn
        // starts with play order 1.
        Assert.Equal(new[] { 4, 1, 2, 3 }, System.Array.ConvertAll(p, x => x.playOrder));
        Assert.Same(p[1], Players.current);
        Players.NextPlayer();
        Assert.Same(p[2], Players.current);
        Assert.Same(p[3], Players.GetNextPlayer());

        // Removing the current player deactivates and empties its seat, drops the player from p0's
        // opponents and passes the turn to the next seat in the ring.
        Players.RemovePlayerFromPlay(p[2]);
        Assert.False(seats[2].gameObject.activeSelf);
        Assert.Null(seats[2].currentPlayer);
        Assert.Same(p[3], Players.current);
        Assert.DoesNotContain(p[2], p[0].opponents);

        // The empty seat is skipped when the ring is walked again.
        Players.SetDealer(p[1], false);
        // With p1 dealing, the ring from Left skips the empty Front seat: Right plays 1, Bottom 2
        // and the dealer 3.
        Assert.Equal(new[] { 2, 3, 1 }, new[] { p[0].playOrder, p[1].playOrder, p[3].playOrder });

        // The dealer, last in play order, leaves on his turn: the turn goes round to the first.
        Players.NextPlayer();
        Players.NextPlayer();
        Assert.Same(p[1], Players.current);
        Players.RemovePlayerFromPlay(p[1]);
        Assert.Same(p[3], Players.current);
        Players.NextPlayer();
        Assert.Same(p[0], Players.current);
        // The seat registry is static, so it is cleared here, leaving no seats behind for other
        // tests.
        Players.ClearPlayerSeats();
    }
}
