// The start: the menu's part for credits, statistics, achievements and leaderboards. The menu gets
// the credit-buy popup (purchase buttons over the store, the video-ad reward) with its purchase
// manager, and a button per screen; the game's settings popup gets the way back to the menu.
// Each screen is a late menu element: UIManager loads it as the scene "menu_statistics",
// "menu_achievements" or "menu_leaderboards", and its sc_LateMenuElement moves one copy per
// orientation into the menu and plays the entrance tween of the screen's group.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        const int LeaderboardRows = 10;

        // Called by BuildMenu once the two main menu copies exist.
        static void ProgressMenu(GameObject uiRoot)
        {
            // The cloud, scoreboard and ad stand-ins live in this process: a phone with a network.
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            EngineLoop.RegisterScene("menu_statistics", () => LateScreen(sc_LateMenuElement.MenuElement.Statistics, UIManager.SubPage.Statistics, StatisticsScreen));
            EngineLoop.RegisterScene("menu_achievements", () => LateScreen(sc_LateMenuElement.MenuElement.Achievements, UIManager.SubPage.Achievements, AchievementsScreen));
            EngineLoop.RegisterScene("menu_leaderboards", () => LateScreen(sc_LateMenuElement.MenuElement.Leaderboards, UIManager.SubPage.Leaderboard, LeaderboardsScreen));

            AchievementsManager achievements = GameObject.Find("Achievements Manager").GetComponent<AchievementsManager>();
            InAppPurchaseManager purchases = Node("In App Purchase Manager", null).AddComponent<InAppPurchaseManager>();
            List<GameObject> popups = new List<GameObject>();
            List<sc_Button_MoneyBuyActions> actions = new List<sc_Button_MoneyBuyActions>();
            foreach (string side in Sides)
            {
                GameObject home = uiRoot.transform.Find("UI").Find(side).Find("Main Menu").gameObject;
                Call("Button_Statistics", home, "Statistics");
                Call("Button_Achievements", home, "Achievements");
                Call("Button_Leaderboards", home, "Leaderboards");
                actions.Add(MoneyAction("Button_Credit", home, sc_Button_MoneyBuyActions.ButtonActions.PopupOpen));

                GameObject popup = Node("Credit Popup", home);
                GameObject bottom = Node("Bottom", popup);
                for (int i = 0; i < InAppPurchaseManager.androidSkus.Length; i++)
                {
                    sc_Button_BuyCredit buy = Button<sc_Button_BuyCredit>("button_buyIn", Node("entry_BuyIn_" + (i + 1), bottom));
                    Label("Label", buy.gameObject, InAppPurchaseManager.androidSkus[i]);
                    buy.productIndex = i;
                    buy.purchaseManager = purchases;
                    buy.achievementsManager = achievements;
                }
                Button<sc_Button_PlayAdMovie>("Credit_Video", popup).achievementsManager = achievements;
                actions.Add(MoneyAction("Credit_Close", popup, sc_Button_MoneyBuyActions.ButtonActions.PopupClose));
                popup.SetActive(false);
                popups.Add(popup);
            }
            purchases.CreditBuyPopups = popups.ToArray();
            foreach (sc_Button_MoneyBuyActions action in actions)
                action.moneyBuyPopups = purchases.CreditBuyPopups;
        }

        // In the game's settings popup: back to the menu, the entry fee given back if no hand has ended.
        static void LeaveButton(GameObject popup, sc_GameReferee referee, sc_ScreenResManager screen)
        {
            sc_Button_BackToMainMenu leave = Button<sc_Button_BackToMainMenu>("Leave", popup);
            leave.gameReferee = referee;
            leave.screenResManager = screen;
        }

        static sc_Button_MoneyBuyActions MoneyAction(string name, GameObject parent, sc_Button_MoneyBuyActions.ButtonActions what)
        {
            sc_Button_MoneyBuyActions action = Button<sc_Button_MoneyBuyActions>(name, parent);
            action.buttonAction = what;
            action.hideWhenPopupIsVisible = new GameObject[0];
            return action;
        }

        // The loaded scene: a late menu element whose pages each have a button back home. Each time the
        // screen comes in (its entrance group), it fills itself from what is saved now.
        static void LateScreen(sc_LateMenuElement.MenuElement element, UIManager.SubPage group, Action<GameObject> fill)
        {
            LateElement(element, element.ToString(), group, page =>
            {
                fill(page);
                Call("Home", page, "DeselectedElement");
            });
        }

        // Page gives a page its entrance tween first, then its exit tween.
        static void OnEntrance(GameObject page, MonoBehaviour target, params string[] methods)
        {
            TweenPosition entrance = page.GetComponent<TweenPosition>();
            foreach (string method in methods)
                entrance.onFinished.Add(new EventDelegate(target, method));
        }

        // StatisticsUI: three pages (single player, online, Bluetooth) of counters with total,
        // percentage and bar, and the balance; StatsDragManager ties each page to its drag.
        static void StatisticsScreen(GameObject screen)
        {
            GameObject horizontal = Node("Horizontal", screen);
            horizontal.AddComponent<UIScrollView>();
            StatsDragManager drag = Node("Drag", screen).AddComponent<StatsDragManager>();
            drag.mainDrag = drag.gameObject.AddComponent<UIDragScrollView>();
            drag.center = horizontal.AddComponent<UICenterOnChild>();
            List<UIDragScrollView> drags = new List<UIDragScrollView>();
            StatsPage(horizontal, "Single Player", drags, "2p_handsPlayed", "2p_handsWon", "2p_setteEMezzo", "2p_sballato", "4p_handsWon", "4p_setteEMezzo", "4p_sballato");
            StatsPage(horizontal, "Multiplayer", drags, "2p_handsWon", "2p_setteEMezzo", "2p_sballato");
            StatsPage(horizontal, "Bluetooth", drags, "2p_handsWon", "2p_setteEMezzo", "2p_sballato", "3p_handsWon", "3p_setteEMezzo", "3p_sballato", "4p_handsWon", "4p_setteEMezzo", "4p_sballato");
            drag.drags = drags.ToArray();
            OnEntrance(screen, screen.AddComponent<StatisticsUI>(), "Reset", "Fill");
        }

        static void StatsPage(GameObject horizontal, string name, List<UIDragScrollView> drags, params string[] rows)
        {
            GameObject view = Node("Scroll View", Node(name, horizontal));
            UIDragScrollView drag = view.AddComponent<UIDragScrollView>();
            drag.scrollView = view.AddComponent<UIScrollView>();
            drags.Add(drag);
            GameObject stats = Node("Stats", view);
            foreach (string row in rows)
            {
                GameObject r = Node(row, stats);
                Label("Total", r, "");
                Label("Percent", r, "");
                Node("Bar", r).AddComponent<UIProgressBar>();
            }
            Label("Total", Node("Saldo", Node("Saldo", view)), "");
        }

        // AchievementsUI: a grid with one element per achievement, named one letter and its number.
        static void AchievementsScreen(GameObject screen)
        {
            GameObject view = Node("Scroll View", screen);
            UIGrid grid = Node("Grid", view).AddComponent<UIGrid>();
            grid.arrangement = UIGrid.Arrangement.Vertical;
            grid.sorting = UIGrid.Sorting.Alphabetic;
            int count = Enum.GetValues(typeof(AchievementsManager.Achievement)).Length;
            for (int i = 0; i < count; i++)
            {
                GameObject element = Node("A" + i, grid.gameObject);
                Label("Title", element, "");
                Label("Description", element, "");
                Label("Percent", Sprite("Progress", element).gameObject, "");
                Label("icon_text", Sprite("Icon", element).gameObject, "");
                Sprite("Back", element);
            }
            AchievementsUI ui = screen.AddComponent<AchievementsUI>();
            ui.grid = grid;
            ui.scrollview = view.AddComponent<UIScrollView>();
            ui.LockedColor = Color.grey;
            ui.NormalColor = Color.white;
            ui.CompletedColor = Color.green;
            ui.PercentColor = new Color(0f, 60f / 255f, 139f / 255f);
            OnEntrance(screen, ui, "UpdateOrder", "Fill");
        }

        // A LeaderboardPanel per scoreboard: the top rows and the player's own.
        static void LeaderboardsScreen(GameObject screen)
        {
            foreach (string board in new[] { AppData.Leaderboards.LEADERBOARD_SINGLE, AppData.Leaderboards.LEADERBOARD_MULTI, AppData.Leaderboards.LEADERBOARD_SETTEEMEZZO })
            {
                GameObject go = Node(board, screen);
                GameObject view = Node("Scroll View", go);
                GameObject rows = Node("Top " + board, view);
                for (int i = 0; i < LeaderboardRows; i++)
                    LeaderboardRow(rows, "Row");
                LeaderboardPanel panel = go.AddComponent<LeaderboardPanel>();
                panel.LeaderboardName = board;
                panel.apex = "°";
                panel.Grid = rows.transform;
                panel.ScrollView = view.AddComponent<UIScrollView>();
                view.AddComponent<UIPanel>();
                panel.me = LeaderboardRow(go, "Me").transform;
                panel.Spinner = Node("Spinner", go);
                panel.downSprite = Sprite("Pull", go);
                OnEntrance(screen, panel, "GetData");
            }
        }

        static GameObject LeaderboardRow(GameObject parent, string name)
        {
            GameObject row = Node(name, parent);
            Label("Position", row, "");
            Label("Name", row, "");
            Label("Score", row, "");
            Node("Pic", row).AddComponent<UITexture>();
            return row;
        }
    }
}
