// The start: what the online code looks up in the menu scene. The Multiplayer card (a tap opens its
// page, whose entrance connects to the realtime server), its two online start buttons ("2": 1000
// entry, "4": 10000), the friends card that MultiplayerCardUI keeps, and the invite popup with its
// Yes and No buttons. A watcher shows the connection and the room on the console.
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        static void MenuOnline(GameObject uiRoot, UIManager manager)
        {
            Kept("Online Watch").AddComponent<OnlineWatch>();
            Transform ui = uiRoot.transform.Find("UI");
            ui.GetComponent<OptimizedPlayTween>().includeChildren = true;
            uiRoot.transform.Find("Popups").GetComponent<OptimizedPlayTween>().includeChildren = true;
            foreach (string side in new[] { "Landscape", "Portrait" })
            {
                Transform home = ui.Find(side).Find("Main Menu");
                GameObject card = home.Find("Cards/Multiplayer").gameObject;
                card.AddComponent<BoxCollider2D>();
                MenuAnimationHelper helper = card.AddComponent<MenuAnimationHelper>();
                helper.PressedTween = helper.EntranceTween = new UITweener[0];
                card.AddComponent<UIButton>().onClick.Add(new EventDelegate(card.AddComponent<CardButton>(), "OnPress"));
                OnlineTween(card, (int)UIManager.SubPage.MultiPlayer);
                Transform fast = card.transform.Find("Content/Main/Fast Match");
                UILabel credit = home.Find("Credit").GetComponent<UILabel>();
                StartGame(fast.Find("2").gameObject, sc_Button_StartGame.MoneySetup.Low, sc_GameReferee.GameType.Online, sc_RoomSetup.PlayersNumber.Two, manager, credit);
                StartGame(fast.Find("4").gameObject, sc_Button_StartGame.MoneySetup.High, sc_GameReferee.GameType.Online, sc_RoomSetup.PlayersNumber.Two, manager, credit);
                FriendsCard(home.gameObject);
                InvitePopup(uiRoot.transform.Find("Popups").Find(side).gameObject, manager);
            }
        }

        static UITweener OnlineTween(GameObject go, int group)
        {
            TweenAlpha tween = go.AddComponent<TweenAlpha>();
            tween.tweenGroup = group;
            tween.duration = 0.3f;
            tween.enabled = false;
            return tween;
        }

        // The friends card ("Main Menu/Multiplayer"), awake from the start as the lobby updates of
        // MultiplayerCardUI need it. Its lists stay empty: the game adds no recent opponents.
        static void FriendsCard(GameObject home)
        {
            GameObject card = Node("Multiplayer", home);
            MultiplayerCardUI friends = card.AddComponent<MultiplayerCardUI>();
            friends.recentsScroll = Node("Recents", card);
            friends.recentsScroll.AddComponent<UIScrollView>();
            friends.recentsT = Node("Grid", friends.recentsScroll).transform;
            friends.recentsVoid = Node("No Recents", card);
            friends.friendsScroll = Node("Friends", card);
            friends.friendsScroll.AddComponent<UIScrollView>();
            friends.friendsScroll.AddComponent<UIPanel>();
            friends.friendsT = Node("Grid", friends.friendsScroll).transform;
            friends.friendsVoid = Node("No Friends", card);
            friends.cellHeight = 80;
            friends.facebookLogged = friends.facebookShare = Node("Facebook", card);
            friends.twitterLogged = friends.twitterShare = Node("Twitter", card);
            friends.googleLogged = friends.googleShare = Node("Google", card);
            friends.mainShare = Node("Share", card).transform;
            Node("Grid", friends.mainShare.gameObject).AddComponent<UIGrid>();
            friends.spinner = Node("Spinner", card);
        }

        // The invite popup: shown by the popups tween group 9005, hidden by 9105.
        static void InvitePopup(GameObject popups, UIManager manager)
        {
            GameObject invite = Node("Invite", popups);
            OnlineTween(invite, 9005);
            UITweener leave = OnlineTween(invite, 9105);
            invite.AddComponent<sc_DeactivateObjectOnRequest>();
            leave.eventReceiver = invite;
            leave.callWhenFinished = "Deactivate";
            Label("Title", invite, "");
            Label("Details", invite, "");
            Node("Texture", invite).AddComponent<UITexture>();
            Node("Yes", invite).AddComponent<UIButton>().onClick.Add(new EventDelegate(manager, "AcceptInvite"));
            Node("No", invite).AddComponent<UIButton>().onClick.Add(new EventDelegate(manager, "RefuseInvite"));
            invite.SetActive(false);
        }
    }

    public class OnlineWatch : MonoBehaviour
    {
        bool online;
        string room = "";

        void Update()
        {
            if (online != AppWarpManager.AmOnline)
                System.Console.WriteLine("[online] " + ((online = AppWarpManager.AmOnline) ? "connected as " + AppWarpManager.AppWarpID + ", in the lobby" : "offline"));
            if (room != AppWarpManager.CurrentRoomID && (room = AppWarpManager.CurrentRoomID) != "")
                System.Console.WriteLine("[online] in room " + room + ": " + string.Join(", ", Warp.roomParams ?? new System.Collections.Generic.Dictionary<string, object>()));
        }
    }
}
