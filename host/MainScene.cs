// The start: the builder of the game scene "main", which the menu loads additively.
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// Wires the whole game hierarchy in dependency order. Objects are created before the
        /// components that refer to them: seats before their info panels and the chips bar, popups
        /// before the hide lists, and everything before the referee is filled in at the end. Nearly
        /// every object comes from Node with its parent, and several widgets come from the Label,
        /// Sprite and Button helpers.
        /// </summary>
        public static void BuildMain()
        {
            // The MainGame node has a null parent, so it is a top-level object, and everything in
            // the scene hangs under MainInside.
            GameObject inside = Node("MainInside", Node("MainGame", null));
            // The single screen manager is shared: the pool bar, controls, conditional shows,
            // settings buttons and end buttons all receive this same instance.
            sc_ScreenResManager screen = MainCamera(inside).AddComponent<sc_ScreenResManager>();
            screen.workingScreenAspectRatio = new Vector2(16f, 9f);
            // Anchors and stretchers are given as empty arrays, so the manager starts with zero
            // registered elements rather than null fields.
            screen.anchors = new UIAnchor[0];
            screen.stretchers = new UIStretch[0];

            // The server, referee and AI root are siblings under Game Logic. Only the server and
            // referee are kept in locals, because the referee needs the server at the end.
            GameObject logic = Node("Game Logic", inside);
            sc_LocalPlayServer server = Node("Server", logic).AddComponent<sc_LocalPlayServer>();
            sc_GameReferee referee = Node("GameReferee", logic).AddComponent<sc_GameReferee>();
            Node("AI Root", logic).AddComponent<sc_AIRoot>();

            // The table: the deck, the discards and the four seats, each at its own spot so that a
            // card always has a way to travel (a card already at its target does not move or flip).
            GameObject table = Node("Table", inside);
            table.AddComponent<AudioSource>();
            Node("Background", table).AddComponent<SpriteRenderer>();
            GameObject deckGo = Node("Deck", table);
            // The deck pool stacks its cards and passes sc_Deck.CARDS_COUNT as the stretch
            // threshold. The dump below uses the same stack type and threshold.
            sc_CardPool deckPool = Pool(deckGo, sc_CardPool.StackType.Stack, sc_Deck.CARDS_COUNT);
            sc_Deck deck = deckGo.AddComponent<sc_Deck>();
            deck.prefab_Card = (GameObject)Resources.Load(CardPrefabPath);
            deck.cardPool = deckPool;
            deck.audioSource = deckGo.AddComponent<AudioSource>();
            // The dump sits at (4, 3) on the table, away from the deck and all four seats.
            sc_CardPool dump = Pool(Node("Dump", table, 4f, 3f), sc_CardPool.StackType.Stack, sc_Deck.CARDS_COUNT);

            // Only the bottom seat is the current player; the other three are opponents at (5, 0),
            // (0, 3) and (-5, 0).
            sc_PlayerSeat bottom = Seat(table, "Seat_Bottom", 0f, -3f, sc_PlayerSeat.SeatType.CurrentPlayer);
            sc_PlayerSeat right = Seat(table, "Seat_Right", 5f, 0f, sc_PlayerSeat.SeatType.Opponent);
            sc_PlayerSeat front = Seat(table, "Seat_Front", 0f, 3f, sc_PlayerSeat.SeatType.Opponent);
            sc_PlayerSeat left = Seat(table, "Seat_Left", -5f, 0f, sc_PlayerSeat.SeatType.Opponent);
            // These four links form a closed ring: bottom, right, front, left, and back to bottom.
            // Following nextSeat from any seat returns to it after four steps.
            bottom.nextSeat = right;
            right.nextSeat = front;
            front.nextSeat = left;
            left.nextSeat = bottom;

            GameObject uiRoot = Node("UI Root", inside);
            uiRoot.AddComponent<UIRoot>();
            Popups(uiRoot);
            GameObject game = Node("Game", uiRoot);
            // Each info panel is bound to one seat, in the same order the seats were created.
            PlayerInfo(game, "Info_Bottom", bottom);
            PlayerInfo(game, "Info_Right", right);
            PlayerInfo(game, "Info_Front", front);
            PlayerInfo(game, "Info_Left", left);

            sc_GUI_PoolBar pool = Node("Pool", game).AddComponent<sc_GUI_PoolBar>();
            pool.label_Banco = Label("Banco", pool.gameObject, "");
            // The pool bar's widget reference points to the same label as label_Banco.
            pool.NGUIWIdget = pool.label_Banco;
            pool.currentPlayerZoneBackground = Sprite("Zone", pool.gameObject);
            pool.anchor = pool.gameObject.AddComponent<UIAnchor>();
            pool.screenResManager = screen;

            // The match-end popups, one per orientation, each shown by its conditional show.
            sc_GUI_OutcomePopup_win winPortrait = WinPopup(game, "Win Portrait", referee, screen);
            sc_GUI_OutcomePopup_win winLandscape = WinPopup(game, "Win Landscape", referee, screen);
            sc_GUI_OutcomePopup_Lose losePortrait = LosePopup(game, "Lose Portrait", referee, screen);
            sc_GUI_OutcomePopup_Lose loseLandscape = LosePopup(game, "Lose Landscape", referee, screen);

            // The in-game settings: the button that opens them (it carries their conditional show)
            // and a popup per orientation with the button that closes them.
            GameObject settingsPortrait = Node("Settings Portrait", game);
            // Both settings popups exist before the opening button, because its conditional show
            // must refer to both copies.
            GameObject settingsLandscape = Node("Settings Landscape", game);
            GameObject settingsButton = Node("Settings", game);
            settingsButton.AddComponent<UIButton>();
            // One conditional show is created here. The Settings button and each popup's Resume
            // button all receive this same instance.
            sc_ConditionalShow settingsShow = Show(settingsButton, screen, settingsPortrait, settingsLandscape);
            SettingsButton(settingsButton, sc_Button_OpenInGameSettings.ButtonAction.OpenSettings, screen, settingsPortrait, settingsLandscape, settingsShow);
            // Both orientation copies get identical contents: a table selector, the settings
            // widgets, a Leave button and a Resume button.
            foreach (GameObject popup in new[] { settingsPortrait, settingsLandscape })
            {
                popup.AddComponent<sc_GUI_inGameSettings>().tableSelector = Tables(popup);
                InGameSettings(popup);
                LeaveButton(popup, referee, screen);
                GameObject resume = Node("Resume", popup);
                // The UIButton must be on Resume before ClosedByResume runs, because that method
                // reads it with GetComponent and adds to its onClick.
                resume.AddComponent<UIButton>();
                SettingsButton(resume, sc_Button_OpenInGameSettings.ButtonAction.CloseSettings, screen, settingsPortrait, settingsLandscape, settingsShow);
                ClosedByResume(popup, resume);
                // Each settings popup starts inactive, as do the four outcome popups built above.
                popup.SetActive(false);
            }
            // This one array instance is handed to both the chips bar and the controls as their
            // hide list. It holds six objects: the four outcome popups and both settings copies.
            GameObject[] popups = { winPortrait.gameObject, winLandscape.gameObject, losePortrait.gameObject, loseLandscape.gameObject, settingsPortrait, settingsLandscape };

            // The chips bar of the human's bet, with the confirm and cancel buttons.
            sc_GUI_FichesBar fiches = Node("Bar_Fiches", game).AddComponent<sc_GUI_FichesBar>();
            fiches.gameReferee = referee;
            fiches.hideIfActive = popups;
            // Seat adds sc_ChipsManager only to the seat's Chips child. This search from the
            // bottom seat therefore finds the human's chips, which every fiche button receives.
            sc_ChipsManager humanChips = bottom.GetComponentInChildren<sc_ChipsManager>();
            // Four fiches are created in Min, Low, Mid, High order. Each call also writes that
            // fiche's label into the matching field of the bar through its out parameter.
            fiches.fichesObjects = new[]
            {
                Fiche(fiches, "Fiche_Min", Rules.BetValues.Min, humanChips, out fiches.label_Chip_Min),
                Fiche(fiches, "Fiche_Low", Rules.BetValues.Low, humanChips, out fiches.label_Chip_Low),
                Fiche(fiches, "Fiche_Mid", Rules.BetValues.Mid, humanChips, out fiches.label_Chip_Mid),
                Fiche(fiches, "Fiche_High", Rules.BetValues.High, humanChips, out fiches.label_Chip_High),
            };
            // Confirm and Cancel differ only in their BetModifier, and both start hidden.
            fiches.button_confirmBet = BetFinalizer(fiches, "Confirm", sc_Button_BetFinalizer.BetModifier.ConfirmBet);
            fiches.button_cancelBet = BetFinalizer(fiches, "Cancel", sc_Button_BetFinalizer.BetModifier.CancelBet);

            // The move buttons.
            sc_GUI_PlayControls controls = Node("Controls", game).AddComponent<sc_GUI_PlayControls>();
            controls.gameReferee = referee;
            controls.screenResManager = screen;
            // Only the portrait copy of the settings popup is given to the controls.
            controls.inGameSettingsPopup = settingsPortrait;
            controls.hideIfActive = popups;
            // Hit and Stand both hold the deck and differ only in their MoveModifier.
            controls.button_Hit = Move(controls, "Hit", sc_Button_PlayerMove.MoveModifier.Hit, deck);
            controls.button_Stand = Move(controls, "Stand", sc_Button_PlayerMove.MoveModifier.Stand, deck);

            GameObject timer = Node("Timer", game);
            // The timer's only child is an empty label. The referee receives the Timer object
            // itself, not the label.
            Label("Label", timer, "");
            sc_Spinner spinner = Node("Spinner", game).AddComponent<sc_Spinner>();
            spinner.messageLabel = Label("Message", spinner.gameObject, "");
            // The spinner starts inactive, with an empty message label.
            spinner.gameObject.SetActive(false);

            referee.server_ = server;
            referee.deck = deck;
            referee.dumpPool = dump;
            // FindObjectOfType searches the objects that exist when this runs. If no
            // StatisticsManager is found, it returns null and the referee is given null.
            referee.statsManager = Object.FindObjectOfType<StatisticsManager>();
            referee.turnTimer = timer;
            referee.spinner = spinner;
            referee.outcomePopup_win = winPortrait;
            referee.outcomePopup_win_landscape = winLandscape;
            // Win and lose each get their own show node. Each show pairs the portrait and
            // landscape copies of one outcome popup.
            referee.outcomePopupWin_ConditionalShow = Show(Node("Win Show", game), screen, winPortrait.gameObject, winLandscape.gameObject);
            referee.outcomePopup_lose = losePortrait;
            referee.outcomePopup_lose_landscape = loseLandscape;
            referee.outcomePopupLose_ConditionalShow = Show(Node("Lose Show", game), screen, losePortrait.gameObject, loseLandscape.gameObject);
        }

        /// <summary>
        /// Sets the stack type and the card count above which the pool stretches. Deck and dump
        /// pass sc_Deck.CARDS_COUNT, while seats pass 5 with a line layout.
        /// </summary>
        static sc_CardPool Pool(GameObject go, sc_CardPool.StackType stackType, int stretchIfMoreThan)
        {
            sc_CardPool pool = go.AddComponent<sc_CardPool>();
            pool.stackType = stackType;
            pool.stretchIfMoreThanCards = stretchIfMoreThan;
            return pool;
        }

        // The table colours carousel of the in-game settings: children "0" to "3", each with its
        // swatch; it keeps the chosen table that closing the settings stores.
        static TableSelection Tables(GameObject popup)
        {
            GameObject go = Node("Tables", popup);
            TableSelection tables = go.AddComponent<TableSelection>();
            tables.centerOnChild = go.AddComponent<UICenterOnChild>();
            tables.centersOnChild = new List<UICenterOnChild>();
            tables.tableBackground = new UISprite[0];
            foreach (string name in new[] { "0", "1", "2", "3" })
                Sprite("Swatch", Node(name, go));
            return tables;
        }

        // A seat: tagged as sc_RoomSetup finds it, its cards laid in a line, and its chips, which
        // appear at the "SpawnPoint" beside the seat and pile up on the chips object.
        static sc_PlayerSeat Seat(GameObject table, string tag, float x, float y, sc_PlayerSeat.SeatType seatType)
        {
            GameObject go = Node(tag, table, x, y);
            // The object's name and its tag are the same string, so each seat tag must exist among
            // the project's tags.
            go.tag = tag;
            Pool(go, sc_CardPool.StackType.Line, 5);
            // The chips sit at (1.5, 0) from the seat, and their SpawnPoint sits at (0, -1) from
            // the chips.
            GameObject chips = Node("Chips", go, 1.5f, 0f);
            Node("SpawnPoint", chips, 0f, -1f);
            chips.AddComponent<sc_ChipsManager>();
            sc_PlayerSeat seat = go.AddComponent<sc_PlayerSeat>();
            seat.seatType = seatType;
            return seat;
        }

        // A seat's panel: hand value, bet, money, outcome, turn highlight.
        static void PlayerInfo(GameObject game, string name, sc_PlayerSeat seat)
        {
            sc_GUI_PlayerInfo info = Node(name, game).AddComponent<sc_GUI_PlayerInfo>();
            GameObject go = info.gameObject;
            info.playerSeat = seat;
            info.label_handValue = Label("Value", go, "");
            // This is the only panel label with fixed text; the others start empty and are filled
            // at run time.
            info.label_handValue_setteEMezzo = Label("SetteEMezzo", go, "Sette e mezzo!");
            // The star, with its sprite and continuous rotation, is a child of the "Sette e
            // mezzo!" label. It starts hidden, along with that label.
            GameObject star = Node("icon_star", info.label_handValue_setteEMezzo.gameObject);
            star.AddComponent<UISprite>();
            star.AddComponent<sc_ContinuosRotation>();
            star.SetActive(false);
            info.label_handValue_setteEMezzo.gameObject.SetActive(false);
            info.label_currentBet = Label("Bet", go, "");
            info.label_totalMoney = Label("Money", go, "");
            info.label_handOutcome = Label("Outcome", go, "");
            // The outcome label and the turn highlight start hidden, so a new panel shows only its
            // value, bet, money and background.
            info.label_handOutcome.gameObject.SetActive(false);
            info.sprite_currentPlayerHighlight = Sprite("Highlight", go);
            info.sprite_currentPlayerHighlight.gameObject.SetActive(false);
            info.backround = Sprite("Background", go);
            info.audioSource = go.AddComponent<AudioSource>();
            // The panel's anchor uses the background sprite as its container.
            go.AddComponent<UIAnchor>().container = info.backround.gameObject;
        }

        static GameObject Fiche(sc_GUI_FichesBar bar, string name, Rules.BetValues value, sc_ChipsManager chips, out UILabel label)
        {
            // Fiche buttons start inactive; the method returns the button's GameObject, which goes
            // into the bar's fichesObjects.
            sc_Button_Fiche fiche = Button<sc_Button_Fiche>(name, bar.gameObject);
            fiche.betValue = value;
            fiche.chipsManager = chips;
            fiche.gameObject.AddComponent<UIAnchor>();
            label = Label("Label", fiche.gameObject, "");
            fiche.gameObject.SetActive(false);
            return fiche.gameObject;
        }

        /// <summary>
        /// Returns the UIButton on the same object as the finalizer, which the bar stores as its
        /// confirm or cancel button.
        /// </summary>
        static UIButton BetFinalizer(sc_GUI_FichesBar bar, string name, sc_Button_BetFinalizer.BetModifier modifier)
        {
            sc_Button_BetFinalizer button = Button<sc_Button_BetFinalizer>(name, bar.gameObject);
            button.betModifier = modifier;
            button.gameObject.SetActive(false);
            return button.GetComponent<UIButton>();
        }

        static UIButton Move(sc_GUI_PlayControls controls, string name, sc_Button_PlayerMove.MoveModifier modifier, sc_Deck deck)
        {
            sc_Button_PlayerMove button = Button<sc_Button_PlayerMove>(name, controls.gameObject);
            button.moveModifier = modifier;
            button.deck = deck;
            button.gameObject.SetActive(false);
            return button.GetComponent<UIButton>();
        }

        /// <summary>
        /// The same component type both opens and closes the settings; only buttonAction differs.
        /// Both kinds share the two popup copies and the show.
        /// </summary>
        static void SettingsButton(GameObject go, sc_Button_OpenInGameSettings.ButtonAction action, sc_ScreenResManager screen, GameObject portrait, GameObject landscape, sc_ConditionalShow show)
        {
            sc_Button_OpenInGameSettings button = go.AddComponent<sc_Button_OpenInGameSettings>();
            button.buttonAction = action;
            button.screenResManager = screen;
            button.optionsPopup_portrait = portrait;
            button.optionsPopup_landscape = landscape;
            button.conditionalShow = show;
        }

        /// <summary>
        /// Pairs a portrait object and a landscape object with the screen manager. Callers keep the
        /// result to pass it on or assign it.
        /// </summary>
        static sc_ConditionalShow Show(GameObject go, sc_ScreenResManager screen, GameObject portrait, GameObject landscape)
        {
            sc_ConditionalShow show = go.AddComponent<sc_ConditionalShow>();
            show.screenResManager = screen;
            show.object_portrait = portrait;
            show.object_landscape = landscape;
            return show;
        }

        static sc_GUI_OutcomePopup_win WinPopup(GameObject game, string name, sc_GameReferee referee, sc_ScreenResManager screen)
        {
            sc_GUI_OutcomePopup_win popup = Node(name, game).AddComponent<sc_GUI_OutcomePopup_win>();
            GameObject go = popup.gameObject;
            popup.label_setteEMezzo = Label("SetteEMezzo", go, "");
            popup.label_Sballato = Label("Sballato", go, "");
            popup.label_moneyWon = Label("MoneyWon", go, "");
            popup.label_totalCredit = Label("TotalCredit", go, "");
            // The win popup gets an empty chip generator array, so it has zero generators.
            popup.chipsGenerators = new sc_ChipsManager[0];
            // The win popup ignores the returned replay button, while the lose popup stores it as
            // ReplayButton.
            EndButtons(go, referee, screen);
            // Outcome popups start inactive; they are shown through the referee's conditional
            // shows.
            go.SetActive(false);
            return popup;
        }

        static sc_GUI_OutcomePopup_Lose LosePopup(GameObject game, string name, sc_GameReferee referee, sc_ScreenResManager screen)
        {
            sc_GUI_OutcomePopup_Lose popup = Node(name, game).AddComponent<sc_GUI_OutcomePopup_Lose>();
            GameObject go = popup.gameObject;
            popup.rankLabel = Label("Rank", go, "");
            popup.label_setteEMezzo = Label("SetteEMezzo", go, "");
            popup.label_Sballato = Label("Sballato", go, "");
            popup.label_moneyLost = Label("MoneyLost", go, "");
            popup.label_totalCredit = Label("TotalCredit", go, "");
            popup.ReplayButton = EndButtons(go, referee, screen);
            go.SetActive(false);
            return popup;
        }

        // Replay and back to the menu; returns the replay button.
        static UIButton EndButtons(GameObject popup, sc_GameReferee referee, sc_ScreenResManager screen)
        {
            // Both end buttons hold the referee. Only Menu also gets the screen manager, and the
            // caller receives the Replay button.
            sc_Button_Replay replay = Button<sc_Button_Replay>("Replay", popup);
            replay.gameReferee = referee;
            sc_Button_BackToMainMenu back = Button<sc_Button_BackToMainMenu>("Menu", popup);
            back.gameReferee = referee;
            back.screenResManager = screen;
            return replay.GetComponent<UIButton>();
        }
    }
}
