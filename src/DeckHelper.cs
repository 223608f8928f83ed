// Finds a card of the deck in use (the running referee's deck) by its suit and symbol
// characters, the two characters of sc_Card.ConvertCardNumberToCardStringID.
public static class DeckHelper
{
    public static sc_Card FindCard(char suit, char symbol)
    {
        return GameRefereeHelper.instance.deck.GetCard(suit, symbol);
    }
}
