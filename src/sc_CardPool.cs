using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Holds the cards of one pile and lays them out by stackType, spreading them out when the pile
/// grows past stretchIfMoreThanCards.
/// </summary>
public class sc_CardPool : MonoBehaviour {

    private const float DEFAULT_OFFSET = 0.1f;
    private const float GIZMO_SIZE = 0.1f;
    public const float ANIMATION_SPEED = 5f;
    private const float FLIPPING_PERCENTAGE = 0.2f;

    /// <summary>
    /// Controls how quickly the spacing shrinks as cards are added beyond the stretch limit.
    /// </summary>
    public const float CARD_NUMBER_TO_STRETCH_RATIO = 0.45f;

    private List<sc_Card> cards_ = new List<sc_Card>();
    public List<sc_Card> cards { get { return cards_; } }

    //list of the possible methods of stacks for cards
    public enum StackType { Stack = 0, Cascade, Line, MainAndOthers, Grid};
    public enum LineDirection { Left = 0, Right };
    public enum SortingMode { NewCardsOnTop, NewCardsOnBottom };
    // if stacktype == cascade, how much should cards be offset from eachother
    // if stacktype == line, how much should cards be offset from eachother
    // if stacktype == grid, how much should cards be offset from eachother
    public float cardsOffset = DEFAULT_OFFSET;
    // if stacktype == line, towards what direction should the cards be laid down
    public LineDirection lineStackDirection = LineDirection.Right;
    public SortingMode sortMode;
    // if stacktype == grid, how many columns in the grid
    public int grid_columns = 5;
    // if stacktype == grid, how many rows in the grid
    public int grid_rows = 2;
    // where the main card should be offsetted from the deck position in case of a MainAndOthers stack
    public Vector2 mainAndOthers_MainCardOffset_portrait;
    public Vector2 mainAndOthers_MainCardOffset_landscape;
    // what should be the relative scale of the main card (for a mainandothers stack) 
    public float mainAndOthers_MainCardScale = 1.0f;
    public StackType stackType;
    public sc_ScreenResManager screenResManager;
    //if number of cards on the stack is above, it should stretch out a little
    public int stretchIfMoreThanCards;

    public void Initialize(List<sc_Card> withCards)
    {
        cards_ = new List<sc_Card>(withCards);
    }

    void Start()
    {
        if (screenResManager!=null)
            screenResManager.OnResChange += this.RefreshCardOffset;
        // The inspector offsets are kept as a base so that fine tuning in Update scales them fresh
        // each frame instead of building up.
        original_mainAndOthers_MainCardOffset_portrait = mainAndOthers_MainCardOffset_portrait;
        original_mainAndOthers_MainCardOffset_landscape = mainAndOthers_MainCardOffset_landscape;
    }

    private Vector2 original_mainAndOthers_MainCardOffset_portrait;
    private Vector2 original_mainAndOthers_MainCardOffset_landscape;

    void Update()
    {
        if (stackType == StackType.MainAndOthers && Options.DeckFineTuning)
        {
            mainAndOthers_MainCardOffset_landscape = new Vector2(original_mainAndOthers_MainCardOffset_landscape.x * Options.DeckFineTuning_mainCardOffset_landscape.x,
                original_mainAndOthers_MainCardOffset_landscape.y * Options.DeckFineTuning_mainCardOffset_landscape.y);
            mainAndOthers_MainCardOffset_portrait = new Vector2(original_mainAndOthers_MainCardOffset_portrait.x * Options.DeckFineTuning_mainCardOffset_portrait.x,
                original_mainAndOthers_MainCardOffset_portrait.y * Options.DeckFineTuning_mainCardOffset_portrait.y);
        }
    }


    /// <summary>
    /// Add card to the list of cards.
    /// </summary>
    /// <param name="card">The card to be added</param>
    /// <param name="animate">If <c>true</c> the card movement to the final position has to be animated.</param>
    /// <param name="flipCard">If <c>true</c> the card will be flipped.</param>
    /// <param name="delay">Delay in seconds to wait before starting the movement.</param>
    public void AddCard(sc_Card card, bool animate, bool flipCard, float delay = 0f, float speedMultiplier = 1)
    {
        if (animate)
        {
            // The card is parented first so the lerper moves it in this pool's space; the offset
            // is read before the card is added, so its index is cards_.Count.
            card.transform.parent = transform;
            if (flipCard)
            {
                card.GoToAndFlip(transform, GetNextCardOffset(), delay, ANIMATION_SPEED * speedMultiplier * Options.animationSpeedMultiplier, FLIPPING_PERCENTAGE);
            }
            else
            {
                card.GoTo(transform, GetNextCardOffset(), delay, ANIMATION_SPEED * speedMultiplier * Options.animationSpeedMultiplier);
            }
            // An empty MainAndOthers pool means this card becomes the main card and takes the
            // scaled size.
            if (stackType == StackType.MainAndOthers && cards_.Count == 0)
                card.GetComponent<sc_Lerper>().targetScale = mainAndOthers_MainCardScale * sc_Deck.resetScale.x;
            else
                card.GetComponent<sc_Lerper>().targetScale = sc_Deck.resetScale.x;
        }
        else
        {
            card.transform.parent = transform;
            card.transform.position = transform.position;
            card.transform.localPosition = Vector3.zero;
            // The offset is in world units, so the position is set in world space after the card
            // is parented.
            card.transform.position = transform.position + GetNextCardOffset();
            card.transform.localRotation = Quaternion.identity;
            card.transform.localScale = Vector3.one;
            if (flipCard)
                card.Flip(true);
        }
        // The card must be in cards_ before AssignToPool, which reads its index from the list
        // Count.
        cards_.Add(card);
        card.AssignToPool(this);
        if (cards_.Count > stretchIfMoreThanCards)
            RefreshCardOffset();
    }

    /// <summary>
    /// Remove card from the list of cards.
    /// </summary>
    /// <param name="card">The card to be removed.</param>
    public void RemoveCard(sc_Card card)
    {
        bool found = false;
        for (int i=0; !found && i<cards_.Count; i++)
        {
            // Cards are matched by GUID, which is only set in the card's Start.
            if (card.GUID == cards_[i].GUID)
            {
                found = true;
                cards_.RemoveAt(i);
            }
        }
        // Spacing is refreshed even when no card matched.
        RefreshCardOffset();
    }

    public void Reset(List<sc_Card> cardList)
    {
        cards_ = new List<sc_Card>(cardList);
        switch (sortMode)
        {
            case SortingMode.NewCardsOnTop:
                for (int i=0; i<cards_.Count; i++)
                {
                    cards[i].ChangeSortingDepth(i*2);
                }
                break;
            case SortingMode.NewCardsOnBottom:
                for (int i=cards.Count-1; i >= 0; i--)
                {
                    cards[i].ChangeSortingDepth(((cards.Count-1) - i)*2);
                }
                break;
        }
    }

    public sc_Card GetFirstCard()
    {
        if (cards_.Count > 0)
        {
            return cards_[0];
        }
        return null;
    }

    public sc_Card GetLastCard()
    {
        if (cards_.Count > 0)
        {
            return cards_[cards_.Count-1];
        }
        return null;
    }

    /// <summary>
    /// Get the position of the next card.
    /// </summary>
    /// <param name="cardCount">The index of the next card to be put on the deck.</param>
    /// <returns>The target offset (from the deck center) of the next card to be put on the deck.</returns>
    private Vector3 GetNextCardOffset(int cardCount)
    {
        // Index 0 sits on the pile's centre, except for Grid (centred as a block) and
        // MainAndOthers (which has its own main-card offset).
        if (cardCount == 0 && stackType != StackType.Grid && stackType != StackType.MainAndOthers)
            return Vector3.zero;

        Vector2 cardSize = CalculateCardSize();
        float card_width = cardSize.x;
        float card_height = cardSize.y;

        float stretchFactor = 0;
        if (cards_.Count > stretchIfMoreThanCards)
        {
            // The shrink rises smoothly towards (cardsOffset - DEFAULT_OFFSET). With cardsOffset
            // 0.3 and 2 cards over the limit: 0.2*(1-e^-0.9) is about 0.119, giving a spacing of
            // about 0.181.
            stretchFactor = (cardsOffset-DEFAULT_OFFSET) * (1-Mathf.Exp(-(CARD_NUMBER_TO_STRETCH_RATIO*(cards.Count - stretchIfMoreThanCards))));
        }

        // The spacing is a fraction of card size; for Grid it is the extra gap between cells.
        float offset_x = Mathf.Max(cardsOffset-stretchFactor,0);
        switch (stackType)
        {
            case StackType.Stack:
                return Vector3.zero;
            case StackType.Cascade:
                return Vector3.down * offset_x * cardCount * card_height;
            case StackType.Line:
                if (lineStackDirection == LineDirection.Right)
                    return Vector3.right * offset_x * cardCount * card_width;
                else
                    return Vector3.left * offset_x * cardCount * card_width;
            case StackType.Grid:
                // cardCount is an int, so the row is found by integer division, for example index
                // 7 with 5 columns gives column 2, row 1.
                float column = cardCount % grid_columns;
                float row = cardCount / grid_columns;
                float offset_x_grid = column * (card_width + offset_x * card_width);
                float offset_y_grid = -row * (card_height + offset_x * card_height);
                // fix for the lack of perfect card center.
                    offset_x_grid -= grid_columns/2 * (card_width + offset_x * card_width) - (grid_columns%2 == 0? card_width*0.5f : 0);
                    offset_y_grid += grid_rows/2 * (card_height + offset_x * card_height) - (grid_rows%2 == 0? card_height*0.5f : 0);
                return new Vector3(offset_x_grid,offset_y_grid,0);
            case StackType.MainAndOthers:
                if (cardCount == 0)
                {
                    if (screenResManager != null && screenResManager.currentMode == sc_ScreenResManager.ScreenMode.Portrait)
                        return new Vector3(mainAndOthers_MainCardOffset_portrait.x * card_width / sc_Deck.resetScale.x,
                                  mainAndOthers_MainCardOffset_portrait.y * card_height / sc_Deck.resetScale.y,
                                  0);       // X - we multiply the target offset by the card width, dividing it by the scaling factor of the card, as if we put a scaled deck prefab it wont scale the 2nd card to fit the offset
                    else
                        return new Vector3(mainAndOthers_MainCardOffset_landscape.x * card_width / sc_Deck.resetScale.x,
                                  mainAndOthers_MainCardOffset_landscape.y * card_height / sc_Deck.resetScale.y,
                                  0);       // X - we multiply the target offset by the card width, dividing it by the scaling factor of the card, as if we put a scaled deck prefab it wont scale the 2nd card to fit the offset
                }
                else
                {
                    if (lineStackDirection == LineDirection.Right)
                        return Vector3.right * offset_x * (cardCount-1) * card_width;
                    else
                        return Vector3.left * offset_x * (cardCount-1) * card_width;
                }
        }
        return Vector3.zero;
    }

    /// <summary>
    /// Default behaviour of the get Next Card Offset, will retrieve the cardCount as the number of cards in the pool.
    /// </summary>
    /// <returns>The target offset (from the deck center) of the next card to be put on the deck.</returns>
    private Vector3 GetNextCardOffset()
    {
        return GetNextCardOffset(cards_.Count);
    }

    /// <summary>
    /// Refresh all the cards using the new GetNextCardOffset, effectively putting the cards at the spot.
    /// </summary>
    public void RefreshCardOffset()
    {
        for (int i=0; i<cards_.Count; i++)
        {
            // Cards are moved at their current lerper speed with no delay, so a re-space does not
            // change how fast cards are already travelling.
            cards_[i].GoTo(transform, GetNextCardOffset(i), 0f, cards_[i].GetComponent<sc_Lerper>().speed);
            if (stackType == StackType.MainAndOthers && i == 0)
                cards_[i].GetComponent<sc_Lerper>().targetScale = sc_Deck.resetScale.x * mainAndOthers_MainCardScale;
        }
    }

    /// <summary>
    /// Calculate card size from either a card currently in this pool or the resources.
    /// </summary>
    /// <returns>The card size.</returns>
    public Vector2 CalculateCardSize()
    {
        float width = 0;
        float height = 0;

        // The target offset for next card depends on the number of elements already in this deck,
        // as the cardsOffset is defined as a ratio of the card size (times 2 for the first card, as we have no previous cards).
        if (cards.Count > 0 && cards[0] != null && stackType != StackType.MainAndOthers)
        {
            width = cards[0].GetComponent<SpriteRenderer>().bounds.size.x;
            height = cards[0].GetComponent<SpriteRenderer>().bounds.size.y;
        }
        else if (stackType == StackType.MainAndOthers && cards.Count > 1)
        {
            width = cards[1].GetComponent<SpriteRenderer>().bounds.size.x;
            height = cards[1].GetComponent<SpriteRenderer>().bounds.size.y;
        }
        else
        {
            // With no usable card the size comes from the deck prefab scaled to the reset scale,
            // or, with no deck, from the unscaled card resource.
            sc_Deck deck = FindObjectOfType<sc_Deck>();
            if (deck!=null)
            {
                width = deck.prefab_Card.GetComponent<SpriteRenderer>().bounds.size.x * sc_Deck.resetScale.x;
                height = deck.prefab_Card.GetComponent<SpriteRenderer>().bounds.size.y * sc_Deck.resetScale.y;
            }
            else
            {
                width = Resources.Load<GameObject>("Prefabs/Game Elements/Cards/Card").GetComponent<SpriteRenderer>().bounds.size.x;
                height = Resources.Load<GameObject>("Prefabs/Game Elements/Cards/Card").GetComponent<SpriteRenderer>().bounds.size.y;
            }
        }
        return (new Vector2(width,height));
    }

    /// <summary>
    /// Draw gizmos in editor for the cards in the card pool.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        Vector2 cardSize = CalculateCardSize();
        Vector3 position = Vector3.zero;    // the position of the card in the stack
        float width = cardSize.x;
        float height = cardSize.y;

        switch (stackType)
        {
            case StackType.Stack:
            case StackType.Cascade:
                position = transform.position + GetNextCardOffset();
                Gizmos.DrawWireCube(position, new Vector3(width, height, 0));
                break;
            case StackType.Grid:
                for (int rows = 0; rows < grid_rows; rows++)
                {
                    for (int columns = 0; columns < grid_columns; columns++)
                    {
                        // The editor preview fills grid_rows by grid_columns cells using the same
                        // offsets as the live layout.
                        position = transform.position + GetNextCardOffset(rows*grid_columns+columns);
                        Gizmos.DrawWireCube(position, new Vector3(width, height, 0));
                    }
                }
            break;
            case StackType.Line:
                // While executing, there's no need to show a deck line positions, as it should be used as a main pile (i.e, the ai card pool), which might have a undeterminable lenght
                if (Application.isPlaying)
                {
                    position = transform.position + GetNextCardOffset();
                    Gizmos.DrawWireCube(position, new Vector3(width, height, 0));
                }
                else // otherwise show what it would look like for grid_rows cards in the deck
                {
                    for (int rows = 0; rows < grid_rows; rows++)
                    {
                        position = transform.position + GetNextCardOffset(rows);
                        Gizmos.DrawWireCube(position, new Vector3(width, height, 0));
                }
                }
            break;
            case StackType.MainAndOthers:
                if (Application.isPlaying)
                {
                //while running, we only need to show the first one, which should is the main card position
                position = transform.position + GetNextCardOffset();
                Gizmos.DrawWireCube(position, new Vector3(width, height, 0));
                }
                else
                {
                //while designing, we need to show the main card position plus the next cards that should be moved
                for (int rows = 0; rows < grid_rows; rows++)
                {
                    position = transform.position + GetNextCardOffset(rows);
                        if (rows!=0)
                        Gizmos.DrawWireCube(position, new Vector3(width, height, 0));
                        else
                        Gizmos.DrawWireCube(position, new Vector3(width*mainAndOthers_MainCardScale, height*mainAndOthers_MainCardScale, 0));
                }
                }
            break;
        }
    }

    void OnDestroy()
    {   
        if (screenResManager!=null)
            screenResManager.OnResChange -= this.RefreshCardOffset;
    }
}
