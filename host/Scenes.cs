// The start: the scene builders. Scenes are not written; each builder creates only the objects the
// game's code looks up (by name, path, tag, component or field), named as the code names them, with
// the project's own components, and wires their fields as the scene would. Art is absent: names only.
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        const string CardPrefabPath = "Prefabs/Game Elements/Cards/Card";
        const string DeckAtlasPath = "Cards/Napoletane";
        const string RoomSetupPrefabPath = "Prefabs/Room Setup";

        public static void RegisterAll()
        {
            EngineLoop.RegisterScene("menu", BuildMenu);
            EngineLoop.RegisterScene("main", BuildMain);
            Asset(RoomSetupPrefabPath, RoomSetupPrefab());
            Asset(CardPrefabPath, CardPrefab());
            Asset(DeckAtlasPath, DeckAtlas());
        }

        // A prefab is built asleep, then registered as an asset: it never wakes, its copies do.
        static void Asset(string path, GameObject prefab)
        {
            EngineLoop.RegisterResource(path, prefab);
            prefab.SetActive(true);
        }

        static GameObject Asleep(string name)
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            return go;
        }

        // The first scene: the managers that live across scenes, then the menu and its UI Manager.
        public static void BuildMenu()
        {
            Kept("Better Prefs").AddComponent<BetterPrefs>();
            sc_LocalizationManager localization = Kept("Localization Manager").AddComponent<sc_LocalizationManager>();
            localization.localizationFile = Resources.Load<TextAsset>("Localization");
            Kept("Statistics Manager").AddComponent<StatisticsManager>();
            Kept("Achievements Manager").AddComponent<AchievementsManager>();
            Kept("App42 Manager").AddComponent<App42Manager>();
            Kept("AppWarp Manager").AddComponent<AppWarpManager>();
            Kept("Local Multiplayer Manager").AddComponent<LocalMultiplayerManager>();

            GameObject menu = Node("MainMenu", null);
            GameObject inside = Node("MenuInside", menu);
            MainCamera(inside);
            GameObject uiRoot = Node("UI Root", inside);
            uiRoot.AddComponent<UIRoot>();
            GameObject ui = Node("UI", uiRoot);
            ui.AddComponent<OptimizedPlayTween>();
            Popups(uiRoot);

            UIManager manager = Node("UI Manager", null).AddComponent<UIManager>();
            manager.GameplayPanels = new List<GameObject>();
            manager.CardsAtlases = new List<UIAtlas>();
            // The copy on screen (landscape) comes first, so a typed path reaches it first.
            GameObject landscape = MainMenu(ui, "Landscape", manager);
            manager.MainMenuPanels = new List<GameObject> { MainMenu(ui, "Portrait", manager), landscape };
            ProgressMenu(uiRoot);
            BluetoothPage(manager);
            MenuSettings(uiRoot, manager);
            MenuOnline(uiRoot, manager);
        }

        // One orientation's copy of the main menu, as UIManager and UIElements walk it. The children
        // "2", "3" and "4" of Fast Match are the single-player start buttons for the Low, Mid and High
        // stakes (UIManager writes their entry fees on their labels).
        static GameObject MainMenu(GameObject ui, string orientation, UIManager manager)
        {
            GameObject mainMenu = Node("Main Menu", Node(orientation, ui));
            UILabel credit = Label("Credit", mainMenu, "");
            sc_GUI_PlayerCreditLabel creditLabel = credit.gameObject.AddComponent<sc_GUI_PlayerCreditLabel>();
            creditLabel.label = credit;

            GameObject cards = Node("Cards", mainMenu);
            GameObject single = Node("Main", Node("Content", Node("SinglePlayer", cards)));
            GameObject fastMatch = Node("Fast Match", single);
            StartButton(fastMatch, "2", sc_Button_StartGame.MoneySetup.Low, manager, credit);
            StartButton(fastMatch, "3", sc_Button_StartGame.MoneySetup.Mid, manager, credit);
            StartButton(fastMatch, "4", sc_Button_StartGame.MoneySetup.High, manager, credit);
            GameObject selector = Node("Length Selector", fastMatch);
            UISlider slider = Node("Slider", selector).AddComponent<UISlider>();
            slider.onChange.Add(new EventDelegate(manager, "SelectNumOfPlayers"));
            Children(Node("Selected", selector), "0", "1", "2");
            Children(Node("Unselected", selector), "0", "1", "2");
            Values(Node("MinBets", single), "0", "1", "2");

            GameObject multi = Node("Main", Node("Content", Node("Multiplayer", cards)));
            GameObject multiFast = Node("Fast Match", multi);
            Label("Label", Node("2", multiFast), "");
            Label("Label", Node("4", multiFast), "");
            Values(Node("MinBets", multi), "0", "2");
            return mainMenu;
        }

        static void StartButton(GameObject parent, string name, sc_Button_StartGame.MoneySetup stake, UIManager manager, UILabel credit)
        {
            GameObject go = Node(name, parent);
            Label("Label", go, "");
            StartGame(go, stake, sc_GameReferee.GameType.Local, sc_RoomSetup.PlayersNumber.Four, manager, credit);
        }

        static void StartGame(GameObject go, sc_Button_StartGame.MoneySetup stake, sc_GameReferee.GameType type, sc_RoomSetup.PlayersNumber players, UIManager manager, UILabel credit)
        {
            go.AddComponent<UIButton>();
            sc_Button_StartGame button = go.AddComponent<sc_Button_StartGame>();
            button.prefab_RoomSetup = (GameObject)Resources.Load(RoomSetupPrefabPath);
            button.moneySetup = stake;
            button.gameType = type;
            button.playerNumbers = players;
            button.UIManagerInstance = manager;
            button.creditLabel = credit;
        }

        static void Children(GameObject parent, params string[] names)
        {
            foreach (string name in names)
                Node(name, parent);
        }

        static void Values(GameObject parent, params string[] names)
        {
            foreach (string name in names)
                Label("Value", Node(name, parent), "");
        }

        // The popup root of a UI Root, as UIElements, UIManager and AchievementsManager walk it.
        static void Popups(GameObject uiRoot)
        {
            GameObject popups = Node("Popups", uiRoot);
            popups.AddComponent<OptimizedPlayTween>();
            foreach (string orientation in new[] { "Portrait", "Landscape" })
            {
                GameObject side = Node(orientation, popups);
                GameObject spinner = Node("Spinner", side);
                Label("Text", spinner, "").gameObject.SetActive(false);
                Node("Cancel", spinner).AddComponent<UIButton>().gameObject.SetActive(false);
                spinner.SetActive(false);
                Node("Widget", Label("Toast", side, "").gameObject).AddComponent<UIWidget>();
                GameObject element = Node("Element", Node("Achievement", side));
                Label("Title", element, "");
                Label("Description", element, "");
                Label("Percent", Sprite("Progress", element).gameObject, "");
                Sprite("Icon", element);
                Sprite("Back", element);
            }
        }

        // The prefab that sc_Button_StartGame instantiates and keeps into the game scene.
        static GameObject RoomSetupPrefab()
        {
            GameObject prefab = Asleep("Room Setup");
            prefab.AddComponent<sc_RoomSetup>();
            return prefab;
        }

        // A card as sc_Card and the pools use it: a sprite renderer, a "Foreground" sprite child, a
        // 2D collider for taps, and a lerper that waits until a move starts it.
        static GameObject CardPrefab()
        {
            GameObject card = Asleep("Card");
            card.AddComponent<SpriteRenderer>();
            Node("Foreground", card).AddComponent<SpriteRenderer>();
            card.AddComponent<BoxCollider2D>();
            card.AddComponent<sc_Lerper>().enabled = false;
            card.AddComponent<sc_Card>();
            return card;
        }

        // The Napoletane deck: its atlas holds the back and, per card code (e.g. "DK"), the face and
        // the symbol sprites, as sc_Deck asks for them.
        static GameObject DeckAtlas()
        {
            GameObject deck = Asleep("Napoletane");
            List<Sprite> sprites = new List<Sprite> { new Sprite { name = "Back" } };
            for (int n = 0; n < sc_Deck.CARDS_COUNT; n++)
            {
                string id = sc_Card.ConvertCardNumberToCardStringID(n);
                sprites.Add(new Sprite { name = id });
                sprites.Add(new Sprite { name = id + "_Symbol" });
            }
            deck.AddComponent<sc_SpriteAtlas>().sprites = sprites.ToArray();
            return deck;
        }

        static GameObject Kept(string name)
        {
            GameObject go = Node(name, null);
            Object.DontDestroyOnLoad(go);
            return go;
        }

        static GameObject MainCamera(GameObject parent)
        {
            GameObject go = Node("Main Camera", parent);
            go.tag = "MainCamera";
            go.AddComponent<Camera>();
            go.AddComponent<UICamera>();
            return go;
        }

        static GameObject Node(string name, GameObject parent)
        {
            GameObject go = new GameObject(name);
            if (parent != null)
                go.transform.parent = parent.transform;
            return go;
        }

        static GameObject Node(string name, GameObject parent, float x, float y)
        {
            GameObject go = Node(name, parent);
            go.transform.localPosition = new Vector3(x, y, 0f);
            return go;
        }

        static UILabel Label(string name, GameObject parent, string text)
        {
            UILabel label = Node(name, parent).AddComponent<UILabel>();
            label.text = text;
            return label;
        }

        static UISprite Sprite(string name, GameObject parent)
        {
            return Node(name, parent).AddComponent<UISprite>();
        }

        static T Button<T>(string name, GameObject parent) where T : Component
        {
            GameObject go = Node(name, parent);
            go.AddComponent<UIButton>();
            return go.AddComponent<T>();
        }
    }
}
