// The start: the menu's Bluetooth page, as LocalMultiplayerUI and UIManager walk it ("Cards/Bluetooth" in
// each orientation's main menu): the main panel with the "HostGame" and "JoinGame" buttons, the
// "Hosting" panel with four device slots and the "StartBTGame" button; and what LocalMultiplayerManager
// uses on its object: a network view and the room setup prefab.
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        static void BluetoothPage(UIManager manager)
        {
            LocalMultiplayerManager local = Object.FindObjectOfType<LocalMultiplayerManager>();
            local.gameObject.AddComponent<NetworkView>();
            local.prefab_RoomSetup = ((GameObject)Resources.Load(RoomSetupPrefabPath)).GetComponent<sc_RoomSetup>();
            for (int i = manager.MainMenuPanels.Count - 1; i >= 0; i--)
            {
                GameObject page = Node("Bluetooth", manager.MainMenuPanels[i].transform.Find("Cards").gameObject);
                LocalMultiplayerUI ui = page.AddComponent<LocalMultiplayerUI>();
                ui.main = Node("Main", page);
                CallButton(ui.main, "HostGame");
                CallButton(ui.main, "JoinGame");
                ui.host = Node("Hosting", page);
                ui.connectedItems = new GameObject[4];
                for (int d = 0; d < 4; d++)
                {
                    ui.connectedItems[d] = Node("Device " + (d + 1), ui.host);
                    Label("Label", ui.connectedItems[d], "");
                    ui.connectedItems[d].SetActive(false);
                }
                ui.playButton = CallButton(ui.host, "StartBTGame");
                ui.host.SetActive(false);
            }
        }

        static UIButton CallButton(GameObject parent, string method)
        {
            GameObject go = Node(method, parent);
            go.AddComponent<sc_button_CallUIManagerMethod>().methodName = method;
            return go.AddComponent<UIButton>();
        }
    }
}
