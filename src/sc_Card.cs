using UnityEngine;
using System;
using UnityEngine.UI;

public class sc_Card : MonoBehaviour
{

    #region variables

    // guid - unique identifier for this Card object.
    private System.Guid GUID_;
    public Guid GUID { get { return GUID_; } }

    // Store currentStatus.
    public CardStatus currentStatus {get;set;}

    // Define the territoty to which the card belongs to.
    public enum Suits : int { Spade = 0, Bastoni, Denari, Coppe };
    [HideInInspector] public Suits suit;
    
    // Define the type of symbol the card is showing (how much so we know which one wins).
    public enum Symbols : int { Fante = 0, Cavallo, Re, Ace, Two, Three, Four, Five, Six, Seven };
    [HideInInspector] public Symbols symbol;
    
    private const bool VISIBLE_CARD_PLAY = false;
    private const float FLIPPLING_SPEED = 6f;
    
    // Pool in which this card is at the moment.
    private sc_CardPool cardPool_;
    public sc_CardPool cardPool {get {return cardPool_;}}

    // Three sprites to which we have to assign the possible card's state:
    // Front: The numerical part of the card.
    // Symbol: The seed shown on the front of the card.
    // Back: The back of the card.
    public Sprite sprite_Front, sprite_Symbol, sprite_Back;
    private SpriteRenderer renderer_background, renderer_foreground;
    private float originalScale;

    private float animationCounter = -1f;        // store the animation counter [-1 indicates that no animation are being playing]
    public bool HasFinishedFlippingAnimation { get { return animationCounter == -1f; } }
    public bool HasJustStartedFlippingAnimation { get { return animationCounter == 0f; } }

    // Callbacks.
    // CardClickEvent - receives callback when user clicked on a given card
    public delegate void CardClickEvent(sc_Card card);
    public CardClickEvent cardClickEvent;
    #endregion

    #region main methods

    private Color colorOverlay = Color.white;

    // Assign the proper sprites to the card and its back.
    public void Initialize(Suits suit, Symbols symbol, Sprite backSprite, Sprite frontSprite, Sprite symbolSprite)
    {
        this.suit = suit;
        this.symbol = symbol;
        name = this.suit + "_" + this.symbol;
        this.sprite_Back = backSprite;
        this.sprite_Front = frontSprite;
        this.sprite_Symbol = symbolSprite;
        renderer_background = GetComponent<SpriteRenderer>();
        renderer_foreground = transform.FindChild("Foreground").GetComponent<SpriteRenderer>();
        RefreshSprites();
    }

    // Use this for initialization
    void Start () {
        this.GUID_ = Guid.NewGuid();        // via System library generate a GUID
        originalScale = transform.localScale.x;
        renderer_background = GetComponent<SpriteRenderer>();
        renderer_foreground = transform.FindChild("Foreground").GetComponent<SpriteRenderer>();
        RefreshSprites();
    }
	
	// Update is called once per frame
	void Update () {
        // animationCounter runs 0 to 2: below 1 the card shrinks in width to zero, at 1 the
        // sprites swap, and from 1 to 2 it widens back; -1 means idle.
        if (animationCounter != -1f)
        {
            if (animationCounter < 1f)
            { 
                // Speed is per second, so at FLIPPLING_SPEED 6 and multiplier 1 each half of the
                // flip takes about 1/6 s (about 1/3 s in all).
                animationCounter += Time.deltaTime * FLIPPLING_SPEED * Options.animationSpeedMultiplier;
                // A large frame step can push the counter past 1, giving a negative width for that
                // frame; the second half then starts from there.
                transform.localScale = new Vector3((1-animationCounter) * originalScale, transform.localScale.y, transform.localScale.z);
                if (animationCounter >= 1f)
                {
                    // Sprites swap only here, at zero width, so the face change is hidden by the
                    // squash.
                    RefreshSprites();
                }
            }
            else
            {
                animationCounter += Time.deltaTime * FLIPPLING_SPEED * Options.animationSpeedMultiplier;
                transform.localScale = new Vector3((animationCounter-1f)*originalScale, transform.localScale.y, transform.localScale.z);
                if (animationCounter >= 2f)
                {
                    // Resetting to -1 marks the flip finished for HasFinishedFlippingAnimation;
                    // the width is set exactly to originalScale so that rounding errors do not
                    // build up.
                    animationCounter = -1f;
                    transform.localScale = new Vector3(originalScale, transform.localScale.y, transform.localScale.z);
                    // A Flipping state ends as its target; an immediate flip during the animation
                    // has already set the final status, which is kept.
                    if (currentStatus == CardStatus.FlippingToCovered)
                        currentStatus = CardStatus.Covered;
                    else if (currentStatus == CardStatus.FlippingToVisible)
                        currentStatus = CardStatus.Visible;
                }
            }
        }
	}

    /// <summary>
    /// Assign the card to a card pool, allowing to remove it whenever needed
    /// </summary>
    /// <param name="cardPool">The pool the card has to be assigned</param>
    public void AssignToPool(sc_CardPool cardPool)
    {
        // If I have assigned to a pool, I have to remove me from it.
        if (cardPool_ != null)
        {
            // The card leaves its old pool before joining the new one; RemoveCard also re-spaces
            // the old pool.
            cardPool_.RemoveCard(this);
        }

        this.cardPool_ = cardPool;
        if (cardPool != null)
		{
        	// Sorting orders step by 2 because each card uses two orders: background at level and
        	// foreground at level+1.
        	switch (cardPool.sortMode)
			{
				case sc_CardPool.SortingMode.NewCardsOnTop:
					// The card is assumed to be already in cardPool.cards (AddCard adds it before
					// calling this), so Count-1 is its own index.
					ChangeSortingDepth((cardPool.cards.Count-1)*2);
					break;
				case sc_CardPool.SortingMode.NewCardsOnBottom:
					// With NewCardsOnBottom every card is renumbered, so the last card in the list
					// gets depth 0 and the first gets the highest depth.
					for (int i=cardPool_.cards.Count-1; i >= 0; i--)
					{
						cardPool_.cards[i].ChangeSortingDepth(((cardPool_.cards.Count-1) - i)*2);
					}
					break;
			}
		}
    }

    /// <summary>
    /// Flips the card.
    /// </summary>
    /// <param name="immediate">If <c>true</c>, the flip has to be executed immediately.</param>
    public void Flip(bool immediate)
    {
        if (!immediate)
        {
            // While the lerper is still moving the card, its target scale is used as the full
            // width instead of the current scale, which is still changing.
            if (GetComponent<sc_Lerper>().enabled)
            {
                originalScale = GetComponent<sc_Lerper>().targetScale;
            }
            else
            {
                originalScale = transform.lossyScale.x;
            }
            // A flip requested while one is already running only refreshes originalScale and does
            // not restart or reverse the animation.
            if (animationCounter == -1f)
            {
                animationCounter = 0f;
                if (currentStatus == CardStatus.Covered)
                    currentStatus = CardStatus.FlippingToVisible;
                else
                    currentStatus = CardStatus.FlippingToCovered;
            }
        }
        else
        {
            // An immediate flip during an animation jumps to the opposite of the animation's
            // target. The counter is left unchanged, so Update still finishes the running flip.
            switch (currentStatus) {
                case CardStatus.Visible:
                    currentStatus = CardStatus.Covered;
                    break;
                case CardStatus.Covered:
                    currentStatus = CardStatus.Visible;
                    break;
                case CardStatus.FlippingToCovered:
                    currentStatus = CardStatus.Visible;
                    break;
                case CardStatus.FlippingToVisible:
                    currentStatus = CardStatus.Covered;
                    break;
            }
            RefreshSprites();
        }
    }
    public void Flip()
    {
        Flip(false);
    }

    /// <summary>
    /// Set the status of the card.
    /// </summary>
    /// <param name="enable">If <c>true</c> tells the card to enable input detection.</param>
    /// <param name="disableOverlay">Overlay to be shown when card is disabled.</param>
    public void EnablePlay(bool enable, Color disableOverlay)
    {
        // Disabling the collider stops OnMouseDown, so a disabled card raises no cardClickEvent.
        collider2D.enabled = enable;
        if (!enable)
        {
            renderer_background.color = disableOverlay;
            renderer_foreground.color = disableOverlay;
        }
        else
        {
            // colorOverlay is the tint that RefreshSprites last chose for a shown card, so
            // enabling a card restores that tint.
            renderer_background.color = colorOverlay;
            renderer_foreground.color = colorOverlay;
        }       
    }
    public void EnablePlay(bool enable)
    {
        EnablePlay(enable, colorOverlay);
    }

    /// <summary>
    /// Reassign sprites to the card in order to show the visible/covered image.
    /// </summary>
    private void RefreshSprites()
    {
        bool shown = false;
        switch (currentStatus)
        {
            case CardStatus.Visible:
                shown = true;
                break;
            case CardStatus.Covered:
                shown = false;
                break;
            case CardStatus.FlippingToVisible:
                // While flipping, the old face stays until the midpoint (counter 1) and the new
                // face shows after it.
                shown = animationCounter >= 1f;
                break;
            case CardStatus.FlippingToCovered:
                shown = animationCounter < 1f;
                break;
        }

        if (shown)
        {
            if (!renderer_foreground.enabled)
            {
                renderer_foreground.enabled = true;
                // The foreground is put one order above the background when it is shown again,
                // matching ChangeSortingDepth.
                renderer_foreground.sortingOrder = renderer_background.sortingOrder + 1;
            }
            renderer_foreground.sprite = sprite_Symbol;
            renderer_background.sprite = sprite_Front;
            // This block runs only when shown is true and VISIBLE_CARD_PLAY is false, so the
            // condition is always false here.
            if (VISIBLE_CARD_PLAY || !shown)
            {
                colorOverlay = ColorDictionary.SHOWN_CARD_PLAY_CARD_COLOR;
                renderer_foreground.color = ColorDictionary.SHOWN_CARD_PLAY_CARD_COLOR;
                renderer_background.color = ColorDictionary.SHOWN_CARD_PLAY_CARD_COLOR;
            }
            else
            {
                colorOverlay = Color.white;
                renderer_foreground.color = Color.white;
                renderer_background.color = Color.white;
            }
        }
        else
        {
            if (renderer_foreground.enabled)
                renderer_foreground.enabled = false;
            renderer_background.sprite = sprite_Back;
        }
    }

    /// <summary>
    /// Used to change the depth of the card - moving it in the Foreground and in the Background.
    /// </summary>
    /// <param name="level">The level of depth in which we want to bring the card.</param>
    public void ChangeSortingDepth(int level)
    {
        if (renderer_background == null)
            renderer_background = GetComponent<SpriteRenderer>();
        renderer_background.sortingOrder = level;
        if (renderer_foreground == null)
            renderer_foreground = transform.FindChild("Foreground").GetComponent<SpriteRenderer>();
        renderer_foreground.sortingOrder = level+1;
    }

    #region lerper_calls

    /// <summary>
    /// Move the card.
    /// </summary>
    /// <param name="targetPos">Position in which we want to move the card.</param>
    /// <param name="offset">Offset from that position.</param>
    /// <param name="delay">Delay in seconds to wait before the movement actually starts.</param>
    public void GoTo(Transform targetPos, Vector3 offset, float delay, float speed)
    {
        GetComponent<sc_Lerper>().targetRotation = targetPos.rotation.z;
        // Pool layouts scale every card to the deck's reset scale; AddCard and RefreshCardOffset
        // then override this for the main card.
        GetComponent<sc_Lerper>().targetScale = sc_Deck.resetScale.x;
        GetComponent<sc_Lerper>().Go(targetPos, offset, delay, speed);
    }

    /// <summary>
    /// Move the card and flip it halfway.
    /// </summary>
    public void GoToAndFlip(Transform targetPos, Vector3 offset, float delay, float speed, float flipPercentage)
    {
        GoTo(targetPos,offset,delay,speed);
        // The lerper calls Flip (animated) once the move reaches flipPercentage of its path.
        sc_Lerper.AnimationEvent animEvent_FlipCard = Flip;
        GetComponent<sc_Lerper>().animationEvent = animEvent_FlipCard;
        GetComponent<sc_Lerper>().animationEventPercentage = flipPercentage;
    }
    #endregion

    #endregion
    #region static methods
    /// <summary>
    /// A card is encoded as suit letter plus symbol character, for example Denari Re becomes "DK".
    /// </summary>
    public static char EncodeCardSuit(sc_Card card)
    {
        return EncodeCardSuit(card.suit);
    }
    public static char EncodeCardSuit(Suits suit)
    {
        switch(suit)
        {
            case Suits.Bastoni:
                return 'B';
            case Suits.Spade:
                return 'S';
            case Suits.Denari:
                return 'D';
            case Suits.Coppe:
                return 'C';
            default:
                return '?';
        }
    }

    public static char EncodeCardSymbol(sc_Card card)
    {
        return EncodeCardSymbol(card.symbol);
    }
    public static char EncodeCardSymbol(Symbols symbol)
    {
        switch (symbol) {
            case Symbols.Two: return '2';
            case Symbols.Three: return '3';
            case Symbols.Four: return '4';
            case Symbols.Five: return '5';
            case Symbols.Six: return '6';
            case Symbols.Seven: return '7';
            case Symbols.Cavallo: return 'Q';
            case Symbols.Fante: return 'J';
            case Symbols.Re: return 'K';
            case Symbols.Ace: return 'A';
            default: return '?';
        }
    }

    public static Suits DecodeCardSuit(char suit)
    {
        switch (suit) { 
            case 'B':
                return Suits.Bastoni;
            case 'S':
                return Suits.Spade;
            case 'D':
                return Suits.Denari;
            case 'C':
                return Suits.Coppe;
            default:
                // Unknown characters decode to Bastoni and Two without any error, so a bad code
                // quietly becomes a real card.
                return Suits.Bastoni;
        }
    }

    public static Symbols DecodeCardSymbol(char symbol)
    {
        switch (symbol) {
            case '2': return Symbols.Two;
            case '3': return Symbols.Three;
            case '4': return Symbols.Four;
            case '5': return Symbols.Five;
            case '6': return Symbols.Six;
            case '7': return Symbols.Seven;
            case 'Q': return Symbols.Cavallo;
            case 'J': return Symbols.Fante;
            case 'K': return Symbols.Re;
            case 'A': return Symbols.Ace;
            default: return Symbols.Two;
        }
    }

    /// <summary>
    /// Used for serialization/deserialization, transforms a card number into the string code for the storing format.
    /// </summary>
    /// <param name="cardNumber">The card number to be converted.</param>
    /// <returns><para>The string for that card:</para> 
    /// first character is the seed:
    /// B - Bastoni (Clubs);
    /// S - Spade (Spades);
    /// D - Denari (Diamonds);
    /// C - Coppe (Hearts).
    /// Second character is the card:
    /// J - Fante (Jack);
    /// Q - Cavallo (Queen);
    /// K - Re (King);
    /// A - Asso (Ace);
    /// 2 - Due (2);
    /// 3 - Tre (3);
    /// 4 - Quattro (4);
    /// 5 - Cinque (5);
    /// 6 - Sei (6);
    /// 7 - Sette (7).
    /// </returns>
    public static string ConvertCardNumberToCardStringID(int cardNumber)
    {
        string id = string.Empty;
        // get the two digits - the first one being the suit, the second the number of the card
        int suit = cardNumber/10;
        // A negative number gives negative digits, which fall to the defaults below.
        int card = cardNumber%10;
        bool badCard = false;
        
        Suits cardSuit = Suits.Bastoni;
        switch (suit)
        {
            case 0: cardSuit = Suits.Spade; break;
            case 1: cardSuit = Suits.Bastoni; break;
            case 2: cardSuit = Suits.Denari; break;
            case 3: cardSuit = Suits.Coppe; break;
            default:
                badCard = true; break;
        }
        
        Symbols cardSymbol = Symbols.Ace;
        switch (card)
        {
            case 0: cardSymbol = Symbols.Fante; break;
            case 1: cardSymbol = Symbols.Cavallo; break;
            case 2: cardSymbol = Symbols.Re; break;
            case 3: cardSymbol = Symbols.Ace; break;
            case 4: cardSymbol = Symbols.Two; break;
            case 5: cardSymbol = Symbols.Three; break;
            case 6: cardSymbol = Symbols.Four; break;
            case 7: cardSymbol = Symbols.Five; break;
            case 8: cardSymbol = Symbols.Six; break;
            case 9: cardSymbol = Symbols.Seven; break;
            default:
                badCard = true; break;
        }   
        // Out-of-range input returns an empty string instead of a partial code.
        if (!badCard)
        {
            id += EncodeCardSuit(cardSuit);
            id += EncodeCardSymbol(cardSymbol);
        }
        return id;
    }
    #endregion
    void OnMouseDown()
    {
        if (cardClickEvent != null)
            cardClickEvent(this);
    }

    /// <summary>
    /// Card statuses: Covered - Visible - FlippingToVisible - FlippingToCovered
    /// </summary>
    public enum CardStatus { Covered = 0, Visible, FlippingToVisible, FlippingToCovered };
}
