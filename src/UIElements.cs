/*
 * Finds UI objects by walking fixed child-name paths under the scene object named "UI Root" and
 * caches what it finds, so callers don't search the hierarchy each time. Most members are lazy
 * static getters: the first access runs the Find chain and stores the result in a private field,
 * and later accesses return that field. Most results are two-element arrays with the portrait copy
 * at index 0 and the landscape copy at index 1. Popup lookups go through Popups, whose root
 * switches to the one inside MainGame once UIManager reports the game loaded, and ResetPopupRoot
 * drops those caches so they are found again under the current root.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Globalization;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

/// <summary>
/// Static-only holder of cached scene lookups; every getter assumes the named children exist, since
/// a missing child makes Find return null and the next Find or GetComponent call throws
/// NullReferenceException.
/// </summary>
public class UIElements
{
    /// <summary>
    /// Built once by SCORE_FORMAT and not cleared by Reset, because it holds no scene objects.
    /// </summary>
    private static NumberFormatInfo _SCORE_FORMAT;
    private static Transform _UIRoot;
    private static UIRoot _NUIRoot;

    /// <summary>
    /// Orientation pairs like this one are indexed by the Portrait and Landscape convention: 0 is
    /// portrait and 1 is landscape.
    /// </summary>
    private static Transform[] _MainMenu;
    private static Transform[] _GameUI;

    private static OptimizedPlayTween _MainMenuTween;
    private static OptimizedPlayTween _GameUITween;

    private static Transform[] _Emoticons;
    private static OptimizedPlayTween _EmoticonsTween;

    private static Transform[] _EndGame;
    private static MatchEndUI[] _EndGameUI;
    private static OptimizedPlayTween _EndGameTween;

    private static UIWidget _LandscapeContainer;
    private static UIInput[] _ChatInputs;

    private static Transform _Popups;
    private static OptimizedPlayTween _PopupsTween;
    /// <summary>
    /// Main-menu cards are GameObjects rather than Transforms because callers toggle them directly.
    /// </summary>
    private static GameObject[] _MultiplayerDetailsCards;
    private static GameObject[] _MultiplayerMainCards;

    private static UIInput[] _ShareInputs;
    private static GameObject[] _ShareToggles;

    /// <summary>
    /// Holds two spinners before the game is loaded and one after, so code that indexes it has to
    /// check Length.
    /// </summary>
    private static GameObject[] _Spinners;
    private static UILabel[] _SpinnersText;
    private static UIButton[] _SpinnersCancel;

    private static ConfirmationPopup[] _Confirmations;
    private static Transform[] _InvitePopups;

    /// <summary>
    /// Filled by a recursive walk over UIManager's panel lists; see GetMainMenuScrolls.
    /// </summary>
    private static List<UIScrollView> _MainMenuScrolls;
    private static List<UIScrollView> _GameScrolls;

    private static GameObject[] _Errors;
    private static UILabel[] _Toasts;

    private static UILabel[] _Timers;

    private static Transform[] _TournamentPopups;

    private static UISlider[] _MatchLengthSliders;
    private static GameObject[] _MatchLengthSelected;
    private static GameObject[] _MatchLengthUnselected;

    /// <summary>
    /// Child names of the two orientation branches, used under "UI" and under "Popups".
    /// </summary>
    public static readonly string Portrait = "Portrait";
    public static readonly string Landscape = "Landscape";

    /// <summary>
    /// Drops every scene-bound cache so the next access runs its Find chain again. Single-object
    /// fields refresh themselves when their object is destroyed, because Unity's == null is true
    /// for destroyed objects. Arrays and lists don't, since the container itself stays non-null, so
    /// this must be called after the hierarchy is rebuilt.
    /// </summary>
    public static void Reset()
    {
        _ChatInputs = null;
        _Confirmations = null;
        _Emoticons = null;
        _EmoticonsTween = null;
        _EndGame = null;
        _EndGameTween = null;
        _EndGameUI = null;
        _Errors = null;
        _GameScrolls = null;
        _GameUI = null;
        _GameUITween = null;
        _InvitePopups = null;
        _LandscapeContainer = null;
        _MainMenu = null;
        _MainMenuScrolls = null;
        _MainMenuTween = null;
        _MatchLengthSelected = null;
        _MatchLengthSliders = null;
        _MatchLengthUnselected = null;
        _MultiplayerDetailsCards = null;
        _MultiplayerMainCards = null;
        _NUIRoot = null;
        _Popups = null;
        _PopupsTween = null;
        _ShareInputs = null;
        _ShareToggles = null;
        _Spinners = null;
        _SpinnersCancel = null;
        _SpinnersText = null;
        _Timers = null;
        _Toasts = null;
        _TournamentPopups = null;
        _UIRoot = null;
    }

    public static NumberFormatInfo SCORE_FORMAT
    {
        get
        {
            // Built lazily on the first read and shared by every later caller.
            if (_SCORE_FORMAT == null)
            {
                // The invariant culture's NumberFormatInfo is read-only and setting its properties
                // throws InvalidOperationException, so a writable clone is changed instead.
                _SCORE_FORMAT = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
                // With the invariant group size of 3 and no decimal digits, 1234567.ToString("N",
                // SCORE_FORMAT) gives "1.234.567".
                _SCORE_FORMAT.NumberGroupSeparator = ".";
                _SCORE_FORMAT.NumberDecimalDigits = 0;
            }

            return _SCORE_FORMAT;
        }
    }

    public static Transform UIRoot
    {
        get
        {
            // Also true after the cached root has been destroyed, so a new scene's root is found
            // again here.
            if (_UIRoot == null)
            {
                // GameObject.Find only returns active objects; if none is named "UI Root",
                // .transform on the null result throws.
                _UIRoot = GameObject.Find("UI Root").transform;
            }

            return _UIRoot;
        }
    }

    public static UIRoot NUIRoot
    {
        get
        {
            if (_NUIRoot == null)
            {
                // Goes through the UIRoot property, so this also triggers the root lookup if it
                // hasn't run yet.
                _NUIRoot = UIRoot.GetComponent<UIRoot>();
            }

            return _NUIRoot;
        }
    }

    public static Transform[] MainMenu
    {
        get
        {
            if (_MainMenu == null)
            {
                _MainMenu = new Transform[2];
                // Each orientation has its own copy of the menu under UI/Portrait and
                // UI/Landscape.
                _MainMenu[0] = UIRoot.Find("UI").Find(Portrait).Find("Main Menu");
                _MainMenu[1] = UIRoot.Find("UI").Find(Landscape).Find("Main Menu");
            }

            return _MainMenu;
        }
    }

    public static Transform[] GameUI
    {
        get
        {
            if (_GameUI == null)
            {
                _GameUI = new Transform[2];
                _GameUI[0] = UIRoot.Find("UI").Find(Portrait).Find("Game");
                _GameUI[1] = UIRoot.Find("UI").Find(Landscape).Find("Game");
            }

            return _GameUI;
        }
    }

    public static OptimizedPlayTween MainMenuTween
    {
        get
        {
            if (_MainMenuTween == null)
            {
                // The same component on "UI" is also what EmoticonsTween, EndGameTween and
                // GameUITween's first attempt read.
                _MainMenuTween = UIRoot.Find("UI").GetComponent<OptimizedPlayTween>();
            }

            return _MainMenuTween;
        }
    }

    public static OptimizedPlayTween GameUITween
    {
        get
        {
            if (_GameUITween == null)
            {
                // If the "UI" lookup throws, for example because Find returned null and
                // GetComponent was then called on null, the tween is taken from "In Game Menus"
                // instead. A missing component on "UI" returns null without throwing and does not
                // reach this fallback.
                try
                {
                    _GameUITween = UIRoot.Find("UI").GetComponent<OptimizedPlayTween>();
                }
                catch (Exception e)
                {
                    _GameUITween = UIRoot.Find("In Game Menus").GetComponent<OptimizedPlayTween>();
                }
            }

            return _GameUITween;
        }
    }

    public static Transform[] Emoticons
    {
        get
        {
            if (_Emoticons == null)
            {
                _Emoticons = new Transform[2];
                // Built from GameUI, so this first resolves the game UI pair if needed.
                _Emoticons[0] = GameUI[0].Find("Emoticons");
                _Emoticons[1] = GameUI[1].Find("Emoticons");
            }

            return _Emoticons;
        }
    }

    public static OptimizedPlayTween EmoticonsTween
    {
        get
        {
            if (_EmoticonsTween == null)
            {
                _EmoticonsTween = UIRoot.Find("UI").GetComponent<OptimizedPlayTween>();
            }

            return _EmoticonsTween;
        }
    }

    /// <summary>
    /// Not cached: each call runs both Finds and returns a new array. The player index is
    /// zero-based, so player 0 maps to the child "P1", player 1 to "P2", and so on.
    /// </summary>
    public static UISprite[] GetEmoticonSprite(int player)
    {
        UISprite[] sprites = new UISprite[2];
        sprites[0] = Emoticons[0].Find("P" + (player + 1)).GetComponent<UISprite>();
        sprites[1] = Emoticons[1].Find("P" + (player + 1)).GetComponent<UISprite>();

        return sprites;
    }

    public static Transform[] EndGame
    {
        get
        {
            if (_EndGame == null)
            {
                _EndGame = new Transform[2];
                _EndGame[0] = GameUI[0].Find("Match End");
                _EndGame[1] = GameUI[1].Find("Match End");
            }

            return _EndGame;
        }
    }

    public static MatchEndUI[] EndGameUI
    {
        get
        {
            if (_EndGameUI == null)
            {
                _EndGameUI = new MatchEndUI[2];
                // MatchEndUI is read from the same "Match End" transforms that EndGame caches.
                _EndGameUI[0] = EndGame[0].GetComponent<MatchEndUI>();
                _EndGameUI[1] = EndGame[1].GetComponent<MatchEndUI>();
            }
            
            return _EndGameUI;
        }
    }

    public static OptimizedPlayTween EndGameTween
    {
        get
        {
            if (_EndGameTween == null)
            {
                _EndGameTween = UIRoot.Find("UI").GetComponent<OptimizedPlayTween>();
            }

            return GameUITween;
        }
    }

    public static UIWidget LandscapeContainer
    {
        get
        {
            if (_LandscapeContainer == null)
            {
                // Found directly under the root rather than under an orientation branch, so there
                // is a single instance.
                _LandscapeContainer = UIRoot.Find("Landscape Container").GetComponent<UIWidget>();
            }

            return _LandscapeContainer;
        }
    }

    public static UIInput[] ChatInputs
    {
        get
        {
            if (_ChatInputs == null)
            {
                _ChatInputs = new UIInput[2];
                // Walks the chat frame down to the "Label" child, which carries the UIInput
                // component.
                _ChatInputs[0] = GameUI[0].Find("Chat").Find("Frame").Find("Background").Find("Text Area").Find("Label").GetComponent<UIInput>();
                _ChatInputs[1] = GameUI[1].Find("Chat").Find("Frame").Find("Background").Find("Text Area").Find("Label").GetComponent<UIInput>();
            }

            return _ChatInputs;
        }
    }

    /// <summary>
    /// Clears only what depends on the popup root: Popups and every lookup built from it
    /// (ShareInputs, ShareToggles, Confirmations, InvitePopups, Errors, TournamentPopups and the
    /// spinners' texts and cancel buttons too), so the next access finds them under the new root.
    /// </summary>
    public static void ResetPopupRoot() {
        // Spinners and Toasts are cleared here as well, because both are built from Popups.
        _Popups = null;
        _Spinners = null;
        _PopupsTween = null;
        _Toasts = null;
        _ShareInputs = null;
        _ShareToggles = null;
        _Confirmations = null;
        _InvitePopups = null;
        _Errors = null;
        _TournamentPopups = null;
        _SpinnersText = null;
        _SpinnersCancel = null;
    }

    public static Transform Popups
    {
        get
        {
            if (_Popups == null)
            {
                // Uses the local root's "Popups" until UIManager reports the game loaded and an
                // object named MainGame exists. After that it uses MainGame/MainInside/UI
                // Root/Popups. One of the two branches is always taken, and the result stays
                // cached until ResetPopupRoot or Reset.
                if (!UIManager.gameLoaded || GameObject.Find("MainGame") == null) {
                    _Popups = UIRoot.Find("Popups");

                }
                else if(GameObject.Find("MainGame") != null && GameObject.Find("MainGame").gameObject != null)
                {
                    _Popups = GameObject.Find("MainGame").transform.Find("MainInside").Find("UI Root").Find("Popups");
                }
            }

            return _Popups;
        }
    }

    public static OptimizedPlayTween PopupsTween
    {
        get
        {
            if (_PopupsTween == null)
            {
                // Same root as Popups: the local one until the game is loaded and MainGame exists.
                if (!UIManager.gameLoaded || GameObject.Find("MainGame") == null) _PopupsTween = UIRoot.Find("Popups").GetComponent<OptimizedPlayTween>();
                else _PopupsTween = GameObject.Find("MainGame").transform.Find("MainInside").Find("UI Root").Find("Popups").GetComponent<OptimizedPlayTween>();
            }

            return _PopupsTween;
        }
    }

    public static GameObject[] MultiplayerDetailsCards
    {
        get
        {
            if (_MultiplayerDetailsCards == null)
            {
                _MultiplayerDetailsCards = new GameObject[2];
                // Finds the "Multiplayer" child directly under the menu root; MultiplayerMainCards
                // finds the one under "Cards".
                _MultiplayerDetailsCards[0] = MainMenu[0].Find("Multiplayer").gameObject;
                _MultiplayerDetailsCards[1] = MainMenu[1].Find("Multiplayer").gameObject;
            }

            return _MultiplayerDetailsCards;
        }
    }

    public static GameObject[] MultiplayerMainCards
    {
        get
        {
            if (_MultiplayerMainCards == null)
            {
                _MultiplayerMainCards = new GameObject[2];
                _MultiplayerMainCards[0] = MainMenu[0].Find("Cards").Find("Multiplayer").gameObject;
                _MultiplayerMainCards[1] = MainMenu[1].Find("Cards").Find("Multiplayer").gameObject;
            }

            return _MultiplayerMainCards;
        }
    }

    public static UIInput[] ShareInputs
    {
        get
        {
            if (_ShareInputs == null)
            {
                _ShareInputs = new UIInput[2];
                // Relies on Popups, so these inputs belong to whichever popup root was current at
                // the time of the first access.
                _ShareInputs[0] = Popups.Find(Portrait).Find("Share").Find("Frame").Find("Text Area").GetComponent<UIInput>();
                _ShareInputs[1] = Popups.Find(Landscape).Find("Share").Find("Frame").Find("Text Area").GetComponent<UIInput>();
            }

            return _ShareInputs;
        }
    }

    public static GameObject[] ShareToggles
    {
        get
        {
            if (_ShareToggles == null) {
                // The array is interleaved: even indices are portrait (adr) and odd indices are
                // landscape (iphone). Pairs 0–1, 2–3 and 4–5 hold the Facebook, Twitter and Gplus
                // sprites.
                _ShareToggles = new GameObject[6];
                Transform adr = Popups.Find(Portrait).Find("Share").Find("Frame").Find("SubTitle");
                Transform iphone = Popups.Find(Landscape).Find("Share").Find("Frame").Find("SubTitle");
                _ShareToggles [0] = adr.Find ("Facebook").Find ("Sprite").gameObject;
                _ShareToggles [1] = iphone.Find ("Facebook").Find ("Sprite").gameObject;
                _ShareToggles [2] = adr.Find ("Twitter").Find ("Sprite").gameObject;
                _ShareToggles [3] = iphone.Find ("Twitter").Find ("Sprite").gameObject;
                _ShareToggles [4] = adr.Find ("Gplus").Find ("Sprite").gameObject;
                _ShareToggles [5] = iphone.Find ("Gplus").Find ("Sprite").gameObject;

            }
            return _ShareToggles;
        }
    }

    public static GameObject[] Spinners
    {
        get
        {
            // While Popups is null nothing is cached and null is returned, so the lookup is
            // retried on the next read.
            if (_Spinners == null && Popups != null)
            {
                if (!UIManager.gameLoaded)
                {
                    _Spinners = new GameObject[2];
                    _Spinners[0] = Popups.Find(Portrait).Find("Spinner").gameObject;
                    _Spinners[1] = Popups.Find(Landscape).Find("Spinner").gameObject;
                }
                else
                {
                    // Once the game is loaded, only the portrait spinner is looked up, so this
                    // holds a single element.
                    _Spinners = new GameObject[1];
                    _Spinners[0] = Popups.Find(Portrait).Find("Spinner").gameObject;
                }
            }

            return _Spinners;
        }
    }

    public static UILabel[] SpinnersText
    {
        get
        {
            if (_SpinnersText == null)
            {
                // One per spinner (one once the game is loaded). Throws on null when Spinners is null.
                _SpinnersText = new UILabel[Spinners.Length];
                for (int i = 0; i < Spinners.Length; i++)
                    _SpinnersText[i] = Spinners[i].transform.Find("Text").GetComponent<UILabel>();
            }

            return _SpinnersText;
        }
    }

    public static UIButton[] SpinnersCancel
    {
        get
        {
            // The array is sized to match Spinners, one or two buttons. If Spinners is null, this
            // stays null and the lookup is retried on the next access.
            if (_SpinnersCancel == null)
            {
                if (Spinners != null && Spinners.Length == 2)
                {
                    _SpinnersCancel = new UIButton[2];
                    _SpinnersCancel[0] = Spinners[0].transform.Find("Cancel").GetComponent<UIButton>();
                    _SpinnersCancel[1] = Spinners[1].transform.Find("Cancel").GetComponent<UIButton>();
                }
                else if (Spinners != null && Spinners.Length == 1)
                {
                    _SpinnersCancel = new UIButton[1];
                    _SpinnersCancel[0] = Spinners[0].transform.Find("Cancel").GetComponent<UIButton>();
                }
            }

            return _SpinnersCancel;
        }
    }

    public static bool ShowingSpinner
    {
        get
        {
            // Returns true if any spinner GameObject is active itself; activeSelf ignores whether
            // its parents are active.
            foreach (GameObject obj in Spinners)
            {
                if (obj.activeSelf) return true;
            }

            return false;
        }
    }

    public static ConfirmationPopup[] Confirmations
    {
        get
        {
            if (_Confirmations == null)
            {
                _Confirmations = new ConfirmationPopup[2];
                _Confirmations[0] = Popups.Find(Portrait).Find("Confirmation").GetComponent<ConfirmationPopup>();
                _Confirmations[1] = Popups.Find(Landscape).Find("Confirmation").GetComponent<ConfirmationPopup>();
            }

            return _Confirmations;
        }
    }

    public static bool ShowingConfirmation
    {
        get
        {
            // Checks the popup GameObject's own active flag, so a confirmation under an inactive
            // parent still counts as showing.
            foreach (ConfirmationPopup confirmation in Confirmations)
            {
                if (confirmation.gameObject.activeSelf) return true;
            }

            return false;
        }
    }

    public static Transform[] InvitePopups
    {
        get
        {
            if (_InvitePopups == null)
            {
                _InvitePopups = new Transform[2];
                _InvitePopups[0] = Popups.Find(Portrait).Find("Invite");
                _InvitePopups[1] = Popups.Find(Landscape).Find("Invite");
            }

            return _InvitePopups;
        }
    }

    public static List<UIScrollView> MainMenuScrolls
    {
        get
        {
            if (_MainMenuScrolls == null)
            {
                // The list must exist before the walk, because the recursive helper adds to the
                // field directly.
                _MainMenuScrolls = new List<UIScrollView>();
                GetMainMenuScrolls();
            }

            return _MainMenuScrolls;
        }
    }

    private static void GetMainMenuScrolls()
    {
        // Entries that are null in UIManager's MainMenuPanels are skipped.
        foreach (GameObject obj in BetterMonoBehaviour<UIManager>.Instance.MainMenuPanels)
        {
            if (obj == null) continue;
            GetMainMenuScrolls(obj.transform);
        }
    }

    /// <summary>
    /// A pre-order, depth-first walk: a node's own UIScrollView is added before any found in its
    /// children, and every descendant is visited whatever its active state.
    /// </summary>
    private static void GetMainMenuScrolls(Transform t)
    {
        UIScrollView scroll = t.GetComponent<UIScrollView>();

        if (scroll != null)
        {
            _MainMenuScrolls.Add(scroll);
        }

        foreach (Transform child in t)
        {
            GetMainMenuScrolls(child);
        }
    }

    public static List<UIScrollView> GameScrolls
    {
        get
        {
            if (_GameScrolls == null)
            {
                // Built once; panels added to GameplayPanels later are not picked up until Reset
                // clears the list.
                _GameScrolls = new List<UIScrollView>();
                GetGameScrolls();
            }

            return _GameScrolls;
        }
    }

    private static void GetGameScrolls()
    {
        foreach (GameObject obj in BetterMonoBehaviour<UIManager>.Instance.GameplayPanels)
        {
            if (obj == null) continue;
            GetGameScrolls(obj.transform);
        }
    }

    /// <summary>
    /// Same pre-order walk as GetMainMenuScrolls(Transform), but it fills _GameScrolls.
    /// </summary>
    private static void GetGameScrolls(Transform t)
    {
        UIScrollView scroll = t.GetComponent<UIScrollView>();

        if (scroll != null)
        {
            _GameScrolls.Add(scroll);
        }

        foreach (Transform child in t)
        {
            GetGameScrolls(child);
        }
    }

    public static GameObject[] Errors
    {
        get
        {
            if (_Errors == null)
            {
                _Errors = new GameObject[2];
                _Errors[0] = Popups.Find(Portrait).Find("Error").gameObject;
                _Errors[1] = Popups.Find(Landscape).Find("Error").gameObject;
            }

            return _Errors;
        }
    }

    public static bool ShowingError
    {
        get
        {
            // Like ShowingSpinner, this is true as soon as either orientation's error object is
            // active itself.
            foreach (GameObject obj in Errors)
            {
                if (obj.activeSelf) return true;
            }

            return false;
        }
    }

    public static UILabel[] Toasts
    {
        get
        {
            // Guarded on Popups like Spinners: returns null and leaves the cache empty until a
            // popup root is found.
            if (_Toasts == null && Popups != null)
            {
                _Toasts = new UILabel[2];
                _Toasts[0] = Popups.Find(Portrait).Find("Toast").GetComponent<UILabel>();
                _Toasts[1] = Popups.Find(Landscape).Find("Toast").GetComponent<UILabel>();
            }

            return _Toasts;
        }
    }

    public static UILabel[] Timers
    {
        get
        {
            if (_Timers == null)
            {
                _Timers = new UILabel[2];
                // Each orientation's game UI has its own "Timer" label, and both need updating
                // together.
                _Timers[0] = GameUI[0].Find("Timer").GetComponent<UILabel>();
                _Timers[1] = GameUI[1].Find("Timer").GetComponent<UILabel>();
            }

            return _Timers;
        }
    }

    public static Transform[] TournamentPopups
    {
        get
        {
            if (_TournamentPopups == null)
            {
                _TournamentPopups = new Transform[2];
                // Resolved through Popups, so ResetPopupRoot clears this to follow a root change.
                _TournamentPopups[0] = Popups.Find(Portrait).Find("Tournament");
                _TournamentPopups[1] = Popups.Find(Landscape).Find("Tournament");
            }

            return _TournamentPopups;
        }
    }

    public static UISlider[] MatchLengthSliders
    {
        get
        {
            if (_MatchLengthSliders == null)
            {
                _MatchLengthSliders = new UISlider[2];
                // Looks up the "Slider" under the single-player Fast Match length selector for
                // each orientation.
                _MatchLengthSliders[0] = MainMenu[0].Find("Cards").Find("SinglePlayer").Find("Content").Find("Main").Find("Fast Match").Find("Length Selector").Find("Slider").GetComponent<UISlider>();
                _MatchLengthSliders[1] = MainMenu[1].Find("Cards").Find("SinglePlayer").Find("Content").Find("Main").Find("Fast Match").Find("Length Selector").Find("Slider").GetComponent<UISlider>();
            }

            return _MatchLengthSliders;
        }
    }

    public static GameObject[] MatchLengthSelected
    {
        get
        {
            if (_MatchLengthSelected == null)
            {
                // The index is orientation * 3 + option: 0–2 are the portrait children "0", "1"
                // and "2", and 3–5 are the landscape ones. For example, landscape option 1 is
                // index 4.
                _MatchLengthSelected = new GameObject[6];

                Transform selected = MainMenu[0].Find("Cards").Find("SinglePlayer").Find("Content").Find("Main").Find("Fast Match").Find("Length Selector").Find("Selected");
                _MatchLengthSelected[0] = selected.Find("0").gameObject;
                _MatchLengthSelected[1] = selected.Find("1").gameObject;
                _MatchLengthSelected[2] = selected.Find("2").gameObject;

                selected = MainMenu[1].Find("Cards").Find("SinglePlayer").Find("Content").Find("Main").Find("Fast Match").Find("Length Selector").Find("Selected");
                _MatchLengthSelected[3] = selected.Find("0").gameObject;
                _MatchLengthSelected[4] = selected.Find("1").gameObject;
                _MatchLengthSelected[5] = selected.Find("2").gameObject;

            }

            return _MatchLengthSelected;
        }
    }

    public static GameObject[] MatchLengthUnselected
    {
        get
        {
            if (_MatchLengthUnselected == null)
            {
                // Uses the same layout as MatchLengthSelected, so the same index addresses the
                // matching unselected object for the same option and orientation.
                _MatchLengthUnselected = new GameObject[6];

                Transform deselected = MainMenu[0].Find("Cards").Find("SinglePlayer").Find("Content").Find("Main").Find("Fast Match").Find("Length Selector").Find("Unselected");
                _MatchLengthUnselected[0] = deselected.Find("0").gameObject;
                _MatchLengthUnselected[1] = deselected.Find("1").gameObject;
                _MatchLengthUnselected[2] = deselected.Find("2").gameObject;

                deselected = MainMenu[1].Find("Cards").Find("SinglePlayer").Find("Content").Find("Main").Find("Fast Match").Find("Length Selector").Find("Unselected");
                _MatchLengthUnselected[3] = deselected.Find("0").gameObject;
                _MatchLengthUnselected[4] = deselected.Find("1").gameObject;
                _MatchLengthUnselected[5] = deselected.Find("2").gameObject;
            }

            return _MatchLengthUnselected;
        }
    }
}
