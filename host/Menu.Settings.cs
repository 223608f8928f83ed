// The start: what the menus, settings, social, ads and push code looks up in the menu scene: the
// settings card and the info button, the pages the menu loads late ("menu_settings", "menu_info"),
// the error, confirmation and share popups, the orientation manager and the social manager.
// A page shows while its entrance tween group has played and hides when its exit group (+100) ends.
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// Orientation names, matching both the children of "UI" and of "Popups", so the loop below
        /// builds each card and popup set once per orientation.
        /// </summary>
        static readonly string[] Sides = { "Landscape", "Portrait" };

        /// <summary>
        /// Expects BuildMenu to have already made uiRoot's "UI" and "Popups" nodes, each with an
        /// OptimizedPlayTween, and each orientation's "Main Menu/Cards" path. Transform.Find
        /// returns null for a missing name, and the next member access then throws.
        /// </summary>
        static void MenuSettings(GameObject uiRoot, UIManager manager)
        {
            // The registered builder runs only when the "menu_settings" scene is loaded, not now.
            EngineLoop.RegisterScene("menu_settings", () =>
            {
                // LateElement fills all three panels with a copy of the settings page, so the
                // hierarchy holds one DeckSelection and one TableSelection per copy.
                GameObject root = LateElement(sc_LateMenuElement.MenuElement.Settings, "Settings", UIManager.SubPage.Settings, SettingsPage);
                // Pair takes the first two copies found in hierarchy order. Each copy's
                // centersOnChild becomes a one-item list holding the other copy's carousel,
                // replacing any earlier list.
                Pair<DeckSelection>(root, (a, b) => a.centersOnChild = new List<UICenterOnChild> { b.centerOnChild });
                Pair<TableSelection>(root, (a, b) => a.centersOnChild = new List<UICenterOnChild> { b.centerOnChild });
            });
            EngineLoop.RegisterScene("menu_info", () => LateElement(sc_LateMenuElement.MenuElement.Info, "InfoPage", UIManager.SubPage.Info, InfoPage));
            // Kept marks the object DontDestroyOnLoad, so the social manager outlives later scene
            // loads.
            Kept("Social Manager").AddComponent<SocialManager>();

            // The UI camera, the menu tweens that reach into the pages and popups, the orientation copies.
            Node("Camera", uiRoot).AddComponent<Camera>().gameObject.AddComponent<UICamera>();
            Transform ui = uiRoot.transform.Find("UI");
            ui.GetComponent<OptimizedPlayTween>().includeChildren = true;
            uiRoot.transform.Find("Popups").GetComponent<OptimizedPlayTween>().includeChildren = true;
            ui.Find("Landscape").tag = "16_9";
            OrientationManager orientation = Node("Orientation Manager", null).AddComponent<OrientationManager>();
            orientation.PortraitContainer = Node("Portrait Container", uiRoot).AddComponent<UIWidget>();
            orientation.LandscapeContainer = Node("Landscape Container", uiRoot).AddComponent<UIWidget>();
            // Portraits takes an array and Landscapes a list. Each wraps the one panel added to
            // the existing orientation node.
            orientation.Portraits = new[] { ui.Find("Portrait").gameObject.AddComponent<UIPanel>() };
            orientation.Landscapes = new List<UIPanel> { ui.Find("Landscape").gameObject.AddComponent<UIPanel>() };

            foreach (string side in Sides)
            {
                // The "Main Menu" copy that MainMenu built for this orientation.
                GameObject home = ui.Find(side).Find("Main Menu").gameObject;
                Sprite("Header", home);
                GameObject card = Node("Settings", home.transform.Find("Cards").gameObject);
                // The 2D collider is what lets the card receive taps.
                card.AddComponent<BoxCollider2D>();
                MenuAnimationHelper helper = card.AddComponent<MenuAnimationHelper>();
                // Both fields share one empty array, so the card has no entrance or pressed
                // tweens.
                helper.PressedTween = helper.EntranceTween = new UITweener[0];
                // A tap is a press released on the card.
                card.AddComponent<UIButton>().onClick.Add(new EventDelegate(card.AddComponent<CardButton>(), "OnPress"));
                // These buttons sit on the main menu itself, not on the card.
                Call("Info", home, "Info");
                Call("Share Result", home, "OpenShareWindow");

                // The popup root for this orientation, created by Popups in BuildMenu.
                GameObject popups = uiRoot.transform.Find("Popups").Find(side).gameObject;
                GameObject error = Node("Error", popups);
                Label("Text", error, "");
                Call("OK", error, "HideError");
                // The error popup starts hidden, and its OK button calls HideError to close it
                // again.
                error.SetActive(false);
                ConfirmationPopup confirm = Node("Confirmation", popups).AddComponent<ConfirmationPopup>();
                confirm.text = Label("Text", confirm.gameObject, "");
                confirm.yes = Node("Yes", confirm.gameObject).AddComponent<UIButton>();
                confirm.no = Node("No", confirm.gameObject).AddComponent<UIButton>();
                // Starts hidden, with its text label and yes/no buttons exposed through the
                // popup's fields.
                confirm.gameObject.SetActive(false);
                SharePopup(popups, side, manager);
            }
        }

        // The share window: the text, a toggle per network (its "Sprite" shows it is on), post and close.
        static void SharePopup(GameObject popups, string side, UIManager manager)
        {
            // Exit group 9102 is the entrance group 9002 plus 100, following Page's convention.
            // The window starts inactive until its entrance group plays.
            GameObject share = Page("Share", popups, 9002, 9102, false);
            GameObject frame = Node("Frame", share);
            UIInput input = Node("Text Area", frame).AddComponent<UIInput>();
            // Puts the input on the layer named after this orientation, "Landscape" or "Portrait".
            input.gameObject.layer = LayerMask.NameToLayer(side);
            input.onChange.Add(new EventDelegate(manager, "OnShareChanged"));
            input.onSubmit.Add(new EventDelegate(manager, "OnShareSubmit"));
            GameObject subTitle = Node("SubTitle", frame);
            foreach (string network in new[] { "Facebook", "Twitter", "Gplus" })
                Label("Sprite", Call(network, subTitle, "ShareActivate" + (network == "Facebook" ? "FB" : network)), network + " on").gameObject.SetActive(false);
            Call("Post", frame, "ShareSubmit");
            Call("Close", frame, "CloseShareWindow");
        }

        // In the game's settings popup: the music switch, and taps on the table colours; on the win
        // popup of the same orientation, the button that shares the score.
        static void InGameSettings(GameObject popup)
        {
            // Finds the popup's sibling whose name has "Settings" replaced by "Win". For example,
            // a popup "Portrait Settings" looks for "Portrait Win". If that sibling is missing,
            // Find returns null and .gameObject throws.
            Button<sc_button_shareScore>("Share Score", popup.transform.parent.Find(popup.name.Replace("Settings", "Win")).gameObject);
            Toggle("Music", popup, AppData.Prefs.SoundMusic);
            // Toggle has already created the "Music" node, and this adds a second component to
            // that node.
            popup.transform.Find("Music").gameObject.AddComponent<sc_Button_MusicToggle>();
            // The "Tables" child must already carry a UICenterOnChild, because it is fetched here
            // rather than added.
            UICenterOnChild center = popup.transform.Find("Tables").GetComponent<UICenterOnChild>();
            foreach (Transform child in center.transform)
                child.gameObject.AddComponent<UIButton>().onClick.Add(new EventDelegate(() => center.CenterOn(child)));
        }

        // A late menu element's scene: three panels (portrait, landscape, landscape 4:3) each holding
        // one copy of the page, which sc_LateMenuElement moves into the menu.
        static GameObject LateElement(sc_LateMenuElement.MenuElement element, string name, UIManager.SubPage group, System.Action<GameObject> fill)
        {
            // Created with no parent, so the element's root is a top-level object.
            GameObject root = Node("Late " + name, null);
            sc_LateMenuElement late = root.AddComponent<sc_LateMenuElement>();
            late.menuElement = element;
            late.landscapePanel_standard = Node("Landscape", root).AddComponent<UIPanel>();
            late.portraitPanel = Node("Portrait", root).AddComponent<UIPanel>();
            late.landscapePanel_4_3 = Node("Landscape 4_3", root).AddComponent<UIPanel>();
            foreach (UIPanel panel in new[] { late.landscapePanel_standard, late.portraitPanel, late.landscapePanel_4_3 })
                fill(Page(name, panel.gameObject, (int)group, (int)group + 100, true));
            return root;
        }

        /// <summary>
        /// Needs at least two T components under root, otherwise indexing throws. The link runs in
        /// both directions.
        /// </summary>
        static void Pair<T>(GameObject root, System.Action<T, T> link) where T : Component
        {
            T[] both = root.GetComponentsInChildren<T>(true);
            link(both[0], both[1]);
            link(both[1], both[0]);
        }

        static void InfoPage(GameObject page)
        {
            Label("Version", page, "Versione $VERSIONE$").gameObject.AddComponent<SetVersionText>();
            // ClickedURL is handed this label, and the UIButton makes the label clickable.
            UILabel credits = Label("Credits", page, "Grafica di [url=https://www.example.com/credits]Example Studio[/url]");
            credits.gameObject.AddComponent<UIButton>();
            credits.gameObject.AddComponent<ClickedURL>().lbl = credits;
            Call("Facebook Page", page, "FacebookHome");
            Call("Twitter Page", page, "TwitterHome");
            Call("Google Page", page, "GooglePlusHome");
            // "Home" calls DeselectedElement, which leaves the page, as the settings page's own
            // "Home" button does.
            Call("Home", page, "DeselectedElement");
        }

        // The settings page and its two sub-pages.
        static void SettingsPage(GameObject page)
        {
            // The layer comes from the enclosing panel's name. "Portrait" gives the Portrait
            // layer; "Landscape" and "Landscape 4_3" both give the Landscape layer.
            int layer = LayerMask.NameToLayer(page.transform.parent.name.StartsWith("Portrait") ? "Portrait" : "Landscape");
            Call("General", page, "GeneralSettings");
            Call("Graphic", page, "GraphicSettings");
            Call("Home", page, "DeselectedElement");

            // The sub-page starts inactive, is shown by its own group, and is hidden by that group
            // plus 100.
            GameObject general = Page("General Settings", page, (int)UIManager.SubPage.GeneralSettings, (int)UIManager.SubPage.GeneralSettings + 100, false);
            Toggle("Music", general, AppData.Prefs.SoundMusic);
            Toggle("Effects", general, AppData.Prefs.SoundEffects);
            Toggle("Left Handed", general, AppData.Prefs.LeftHanded);
            RadioButton radio = Node("Orientation", general).AddComponent<RadioButton>();
            radio.Pref = AppData.Prefs.Orientation;
            // The default index 2 is "Auto" in the options below.
            radio.def = 2;
            string[] options = { "Vertical", "Horizontal", "Auto" };
            radio.circles = new UISprite[options.Length];
            radio.buttons = new UIButton[options.Length];
            for (int i = 0; i < options.Length; i++)
            {
                // The for variable i is shared across every pass in C#. Copying it into value
                // makes the three lambdas pass "0", "1" and "2", instead of all seeing 3.
                string value = i.ToString();
                radio.circles[i] = Sprite(options[i], radio.gameObject);
                radio.circles[i].spriteName = "radio";
                // Each radio circle is pushed 4 units down when pressed.
                radio.circles[i].gameObject.AddComponent<PushableButton>().offset = new Vector3(0f, -4f, 0f);
                Label("Label", radio.circles[i].gameObject, options[i]);
                radio.buttons[i] = radio.circles[i].gameObject.AddComponent<UIButton>();
                radio.buttons[i].onClick.Add(new EventDelegate(() => radio.OnClickRadio(value)));
            }
            GameObject sync = Node("Sync", general);
            sync.AddComponent<SyncMenu>();
            foreach (string network in new[] { "Facebook", "Twitter", "Gplus" })
                Label("Linked", Call(network, sync, network == "Gplus" ? "GooglePlusLogin" : network + "Login"), network + ": collegato");
            Call("Back", general, "BackSubPage");

            GameObject graphic = Page("Graphic Settings", page, (int)UIManager.SubPage.GraphicSettings, (int)UIManager.SubPage.GraphicSettings + 100, false);
            // The carousel has one child per name in Options.DeckStyles.
            GameObject decks = Carousel("Decks", graphic, layer, System.Enum.GetNames(typeof(Options.DeckStyles)).Length);
            ScaleSelection scale = decks.AddComponent<ScaleSelection>();
            scale.centerOnChild = decks.GetComponent<UICenterOnChild>();
            scale.selectedName = Label("Deck Name", graphic, "");
            DeckSelection deck = decks.AddComponent<DeckSelection>();
            // ScaleSelection and DeckSelection drive the same UICenterOnChild.
            deck.centerOnChild = scale.centerOnChild;
            GameObject download = Node("Download Button Panel", graphic);
            Sprite("Download", download).gameObject.AddComponent<UIButton>().onClick.Add(new EventDelegate(deck, "DownloadDeck"));
            // The download panel starts hidden, and its button calls DownloadDeck on this
            // DeckSelection.
            download.SetActive(false);
            GameObject tables = Carousel("Tables", graphic, layer, 4);
            tables.tag = "MainMenu";
            TableSelection table = tables.AddComponent<TableSelection>();
            table.centerOnChild = tables.GetComponent<UICenterOnChild>();
            // A single preview sprite serves as the whole tableBackground array.
            table.tableBackground = new[] { Sprite("Table Preview", graphic) };
            Call("Back", graphic, "BackSubPage");
        }

        // Children "0".."n-1", each a half-faded widget with its picture; a tap centres the carousel on it.
        static GameObject Carousel(string name, GameObject parent, int layer, int count)
        {
            GameObject go = Node(name, parent);
            go.layer = layer;
            UICenterOnChild center = go.AddComponent<UICenterOnChild>();
            for (int i = 0; i < count; i++)
            {
                // child is declared inside the loop body, so each tap lambda keeps its own child,
                // named by its index ("0", "1", …).
                Transform child = Node(i.ToString(), go).transform;
                child.gameObject.AddComponent<UIWidget>().alpha = 0.5f;
                Sprite("Picture", child.gameObject);
                child.gameObject.AddComponent<UIButton>().onClick.Add(new EventDelegate(() => center.CenterOn(child)));
            }
            return go;
        }

        static void Toggle(string name, GameObject parent, string pref)
        {
            ToggleButton toggle = Button<ToggleButton>(name, parent);
            toggle.Pref = pref;
            toggle.circleOnSprite = "on";
            toggle.circleOffSprite = "off";
            // Empty icon sprite names for both states. The icon is a label, not a sprite.
            toggle.iconOnSprite = toggle.iconOffSprite = string.Empty;
            toggle.circle = toggle.gameObject.AddComponent<UISprite>();
            toggle.icon = Label("Label", toggle.gameObject, "");
            toggle.button = toggle.GetComponent<UIButton>();
        }

        // A button that calls the UI Manager's method of that name.
        static GameObject Call(string name, GameObject parent, string method)
        {
            // The returned GameObject lets callers hang labels under the button, as the share and
            // sync buttons do.
            sc_button_CallUIManagerMethod call = Button<sc_button_CallUIManagerMethod>(name, parent);
            call.methodName = method;
            return call.gameObject;
        }

        // A page shown by its entrance tween group and hidden when its exit group has played.
        static GameObject Page(string name, GameObject parent, int enter, int exit, bool active)
        {
            GameObject go = Node(name, parent);
            // The entrance tween's handle isn't needed, since only the exit tween gets a finish
            // callback.
            Tween(go, enter);
            UITweener leave = Tween(go, exit);
            go.AddComponent<sc_DeactivateObjectOnRequest>();
            leave.eventReceiver = go;
            // When the exit tween finishes, it calls Deactivate on this object, handled by
            // sc_DeactivateObjectOnRequest added above.
            leave.callWhenFinished = "Deactivate";
            go.SetActive(active);
            return go;
        }

        static UITweener Tween(GameObject go, int group)
        {
            TweenPosition tween = go.AddComponent<TweenPosition>();
            tween.tweenGroup = group;
            tween.duration = 0.3f;
            // Disabled so the tween does not run on creation, only when its group is played. Each
            // play lasts 0.3 s.
            tween.enabled = false;
            return tween;
        }
    }
}
