using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Button that will replay the game with the same settings
/// </summary>
public class sc_Button_Replay : MonoBehaviour {

    public sc_GameReferee gameReferee;  //Reference to the core game manager script of the scene
    private static int replayCount = 0; // Counter to keep track of how many times the player has replayed (every 3rd offline replay shows an ad)

    // Use this for initialization
    void Start() {
    }

    /// <summary>
    /// On a button click, destroy the content of the level and start it over again with the same settings
    /// </summary>
    void OnClick() {
        //Clear all seats
        Players.ClearPlayerSeats();

        //If the game is online, start a new match with the same money settings in a new room
        if (gameReferee.gameType == sc_GameReferee.GameType.Online) {
            Debug.Log("Starting multiplayer game");

            Dictionary<string, System.Object> roomPropMap = new Dictionary<string, System.Object>();
            // Room properties are all strings, and "Started" marks the room as not yet begun.
            roomPropMap.Add("Random", "2");

            roomPropMap.Add("Money", Options.playerEnterMoney.ToString());
            roomPropMap.Add("Started", "false");

            Warp.roomParams = roomPropMap;

            AppWarpManager.WC.JoinRoomWithProperties(roomPropMap);
        }

        //Disable the game contents
        GameObject.Find("/MainGame/MainInside/UI Root").SetActive(false);
        GameObject.Find("/MainGame/MainInside/Game Logic").SetActive(false);
        // Delegates are cleared before the camera is deactivated and MainGame is destroyed.
        GameObject.Find("/MainGame/MainInside/Main Camera").GetComponent<sc_ScreenResManager>().ClearDelegates();
        GameObject.Find("/MainGame/MainInside/Main Camera").SetActive(false);

        // The counter counts all replays, but only offline ones can show the ad, on counts 0, 3, 6
        // and so on. The first offline replay therefore shows one.
        if (replayCount % 3 == 0 && gameReferee.gameType != sc_GameReferee.GameType.Online) {
            UIManager.ShowInterstitial();
        }
        replayCount++;

        //Destroy the game contents and reload main
        Destroy(GameObject.Find("MainGame"));
        // Unity completes Destroy and the additive load later, not within this call.
        Application.LoadLevelAdditive("main");

        //If the game is online, reactivate the select
        if (GameObject.Find("Room Setup") != null) {
            // GameObject.Find returns only active objects. The "(Clone)" name is what Unity gives
            // an instantiated copy.
            GameObject.Find("Room Setup").GetComponent<sc_RoomSetup>().enabled = true;
        }
        else if (GameObject.Find("Room Setup(Clone)") != null) {
            GameObject.Find("Room Setup(Clone)").GetComponent<sc_RoomSetup>().enabled = true;
        }
    }
}
