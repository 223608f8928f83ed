using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using SimpleJSON;

/// <summary>
/// The 40-card deck of the table. It owns every sc_Card of the match (cards), keeps the ones not yet
/// dealt in its cardPool, and moves to the dealer (anchorPos).
/// A deck ID lists the 40 cards from the top down, two characters each, in sc_Card's own string
/// codes (ConvertCardNumberToCardStringID), e.g. "DKS7BA...". A card number is suit*10 + symbol.
/// </summary>
public class sc_Deck : MonoBehaviour
{
    public const int CARDS_COUNT = 40;
    private const float ANCHOR_SPEED = 4f;

    // Local scale that a card takes in any pool: the scale the deck shows its cards at.
    public static Vector3 resetScale = Vector3.one;

    public GameObject prefab_Card;
    public sc_SpriteAtlas cardAtlas;
    public sc_CardPool cardPool;
    public AudioSource audioSource;
    public Transform anchorPos;

    private List<sc_Card> cards_ = new List<sc_Card>();
    public List<sc_Card> cards { get { return cards_; } }

    void Awake()
    {
        resetScale = transform.lossyScale;
        if (cardPool == null)
            cardPool = GetComponentInChildren<sc_CardPool>();
        Popupate();
    }

    void Update()
    {
        if (anchorPos != null && transform.position != anchorPos.position)
            transform.position = Vector3.Lerp(transform.position, anchorPos.position, Time.deltaTime * ANCHOR_SPEED);
    }

    /// <summary>
    /// Builds the 40 cards (the deck's sc_Card children, or copies of prefab_Card) on first call, and
    /// gives every card its sprites from the card atlas of the selected deck.
    /// </summary>
    public void Popupate()
    {
        if (cards_.Count == 0)
        {
            cards_.AddRange(GetComponentsInChildren<sc_Card>(true));
            for (int i = cards_.Count; i < CARDS_COUNT; i++)
            {
                GameObject card = (GameObject)Instantiate(prefab_Card);
                cards_.Add(card.GetComponent<sc_Card>());
            }
            for (int i = 0; i < CARDS_COUNT; i++)
            {
                cards_[i].suit = (sc_Card.Suits)(i / 10);
                cards_[i].symbol = (sc_Card.Symbols)(i % 10);
                cardPool.AddCard(cards_[i], false, false, 0f);
            }
        }

        if (cardAtlas == null)
        {
            GameObject selected = DeckSelection.SelectedDeckPrefab;
            if (selected != null)
                cardAtlas = selected.GetComponent<sc_SpriteAtlas>();
        }

        foreach (sc_Card card in cards_)
        {
            string id = CardID(card.suit, card.symbol);
            card.Initialize(card.suit, card.symbol, GetSprite("Back"), GetSprite(id), GetSprite(id + "_Symbol"));
        }
    }

    private Sprite GetSprite(string spriteName)
    {
        return cardAtlas == null ? null : cardAtlas.GetSprite(spriteName);
    }

    /// <summary>
    /// Brings every card back into the deck, face down, in fresh order (card number 0 to 39).
    /// </summary>
    public void Reset(bool animate)
    {
        cards_.Sort((a, b) => CardNumber(a).CompareTo(CardNumber(b)));
        foreach (sc_Card card in cards_)
        {
            bool faceUp = card.currentStatus == sc_Card.CardStatus.Visible || card.currentStatus == sc_Card.CardStatus.FlippingToVisible;
            if (card.cardPool != cardPool)
                cardPool.AddCard(card, animate, faceUp, 0f);
            else if (faceUp)
                card.Flip(true);
        }
        cardPool.Reset(cards_);
    }

    /// <summary>
    /// Brings every card back into the deck in the order given by a deck ID.
    /// </summary>
    public void Reset(string deckID)
    {
        Reset(false);
        Order(deckID);
    }

    /// <summary>
    /// Puts the cards in a new random order and returns its deck ID.
    /// </summary>
    public string Shuffle()
    {
        string deckID = GenerateRandomDeckID();
        Order(deckID);
        return deckID;
    }

    private void Order(string deckID)
    {
        List<sc_Card> ordered = new List<sc_Card>(CARDS_COUNT);
        for (int i = 0; i + 1 < deckID.Length; i += 2)
            ordered.Add(GetCard(deckID[i], deckID[i + 1]));
        cards_ = ordered;
        cardPool.Reset(ordered.FindAll(c => c.cardPool == cardPool));
    }

    /// <summary>
    /// Puts the cards of a pool (the discards) back under the deck, face down, in that pool's order.
    /// </summary>
    public void Recycle(sc_CardPool fromPool, bool animate)
    {
        List<sc_Card> recycled = new List<sc_Card>(fromPool.cards);
        foreach (sc_Card card in recycled)
        {
            bool faceUp = card.currentStatus == sc_Card.CardStatus.Visible || card.currentStatus == sc_Card.CardStatus.FlippingToVisible;
            cardPool.AddCard(card, animate, faceUp, 0f);
        }
    }

    public bool IsEmpty()
    {
        return cardPool.cards.Count == 0;
    }

    public sc_Card GetCard(char suit, char symbol)
    {
        sc_Card.Suits s = sc_Card.DecodeCardSuit(suit);
        sc_Card.Symbols n = sc_Card.DecodeCardSymbol(symbol);
        return cards_.Find(c => c.suit == s && c.symbol == n);
    }

    public static string GenerateRandomDeckID()
    {
        int[] numbers = new int[CARDS_COUNT];
        for (int i = 0; i < CARDS_COUNT; i++)
            numbers[i] = i;
        for (int i = CARDS_COUNT - 1; i > 0; i--)
        {
            int j = UnityEngine.Random.Range(0, i + 1);
            int swap = numbers[i];
            numbers[i] = numbers[j];
            numbers[j] = swap;
        }
        StringBuilder id = new StringBuilder(CARDS_COUNT * 2);
        foreach (int n in numbers)
            id.Append(sc_Card.ConvertCardNumberToCardStringID(n));
        return id.ToString();
    }

    /// <summary>
    /// The server sends a deck as a JSON array of card numbers, either as a node or as its text.
    /// </summary>
    public static string ConvertJSONToStringID(JSONNode json)
    {
        if (json.Count == 0)
            json = JSON.Parse(json.Value);
        StringBuilder id = new StringBuilder(CARDS_COUNT * 2);
        for (int i = 0; i < json.Count; i++)
            id.Append(sc_Card.ConvertCardNumberToCardStringID(Convert.ToInt32((string)json[i])));
        return id.ToString();
    }

    private static int CardNumber(sc_Card card)
    {
        return (int)card.suit * 10 + (int)card.symbol;
    }

    private static string CardID(sc_Card.Suits suit, sc_Card.Symbols symbol)
    {
        return sc_Card.EncodeCardSuit(suit).ToString() + sc_Card.EncodeCardSymbol(symbol);
    }
}
