/*
 * Turns a menu button into the launcher for a match at one stake level and player count. Each
 * frame, CheckIfEnoughMoney enables the button only when the saved credit covers the entry money.
 * OnClick then replaces any room setup object with a new persistent one, writes the table color,
 * chip values and entry money into the static Options, joins an online room when needed, and hands
 * control to UIManager.StartSetteEMezzo. _StartGame waits for the credit label to finish counting
 * before it reloads the main scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class sc_Button_StartGame : MonoBehaviour
{
		public GameObject prefab_RoomSetup;
		public sc_RoomSetup.PlayersNumber playerNumbers = sc_RoomSetup.PlayersNumber.Two;
		public MoneySetup moneySetup = MoneySetup.Low;

		public sc_GameReferee.GameType gameType;

		public UIManager UIManagerInstance;
		public UILabel creditLabel;

		private static bool waitingForCreditMovement = false;

		void Start ()
		{
		}
	
		// Update is called once per frame
		void Update ()
		{
				CheckIfEnoughMoney ();
		}

		/// <summary>
		/// The entry amounts here must stay equal to the Options.playerEnterMoney values set in
		/// OnClick. An unset credit counts as 10000. With Mid (5000), a Bluetooth credit of 4000
		/// disables the button and a normal credit of 6000 enables it. Local and Online share the
		/// normal credit pool.
		/// </summary>
		void CheckIfEnoughMoney ()
		{
				int playerEnterMoney = 0;
				switch (moneySetup) {
				case MoneySetup.Low:
						playerEnterMoney = 1000;
						break;
				case MoneySetup.Mid:
						playerEnterMoney = 5000;
						break;
				case MoneySetup.High:
						playerEnterMoney = 10000;
						break;
				}

				switch (gameType) {
				case sc_GameReferee.GameType.Local:
				case sc_GameReferee.GameType.Online:
						if (BetterPrefs.GetInt (AppData.Prefs.Credit_Normal, 10000) < playerEnterMoney)
								GetComponent<UIButton> ().isEnabled = false;
						else
								GetComponent<UIButton> ().isEnabled = true;
						break;
				case sc_GameReferee.GameType.BlueTooth:
						if (BetterPrefs.GetInt (AppData.Prefs.Credit_Bluetooth, 10000) < playerEnterMoney)
								GetComponent<UIButton> ().isEnabled = false;
						else
								GetComponent<UIButton> ().isEnabled = true;
						break;
				}
		}

		void OnClick ()
		{
				// Does nothing while this component is disabled or a credit animation is pending.
				if (!enabled || waitingForCreditMovement)
						return;
		
				// Only one room setup is kept: a scene instance or an earlier clone is destroyed
				// before a new one is made.
				if (GameObject.Find ("Room Setup") != null)
						Destroy (GameObject.Find ("Room Setup"));
				else if (GameObject.Find ("Room Setup(Clone)") != null)
						Destroy (GameObject.Find ("Room Setup(Clone)"));

				// Any player count other than Two starts four seats.
				switch (playerNumbers) {
				case sc_RoomSetup.PlayersNumber.Two:
						Players.startingPlayers = 2;
						break;
				default:
						Players.startingPlayers = 4;
						break;
				}

				GameObject room = Instantiate (prefab_RoomSetup) as GameObject;
				// The room survives the scene load, so sc_RoomSetup can carry the player count and
				// game type into the match.
				DontDestroyOnLoad (room);

				room.GetComponent<sc_RoomSetup> ().playersNumber = playerNumbers;
				room.GetComponent<sc_RoomSetup> ().gameType = gameType;

				// Green is used when BetterPrefs has no instance or no saved table. An unknown
				// table name leaves Options.tableColor as it was.
				string savedTable = "table_green";
				if (BetterPrefs.instance != null)
						savedTable = BetterPrefs.GetString (AppData.Prefs.Table, "table_green");
				switch (savedTable) {
				case "table_green":
						Options.tableColor = ColorDictionary.TABLE_COLOR_GREEN;
						break;

				case "table_blue":
						Options.tableColor = ColorDictionary.TABLE_COLOR_BLUE;
						break;

				case "table_purple":
						Options.tableColor = ColorDictionary.TABLE_COLOR_PURPLE;
						break;

				case "table_red":
						Options.tableColor = ColorDictionary.TABLE_COLOR_RED;
						break;
				}
		
				// In every tier the chips are 1, 2, 6 and 10 times the minimum, and the entry
				// money is 20 times it. Low gives chips of 50, 100, 300 and 500 and an entry of
				// 1000.
				switch (moneySetup) {
				case MoneySetup.Low:
						Options.ficheValue_min = 50;
						Options.ficheValue_low = 100;
						Options.ficheValue_mid = 300;
						Options.ficheValue_high = 500;
						Options.playerEnterMoney = 1000;
						break;
				case MoneySetup.Mid:
						Options.ficheValue_min = 250;
						Options.ficheValue_low = 500;
						Options.ficheValue_mid = 1500;
						Options.ficheValue_high = 2500;
						Options.playerEnterMoney = 5000;
						break;
				case MoneySetup.High:
						Options.ficheValue_min = 500;
						Options.ficheValue_low = 1000;
						Options.ficheValue_mid = 3000;
						Options.ficheValue_high = 5000;
						Options.playerEnterMoney = 10000;
						break;
				}
				// Online rooms are joined by these string properties. Money carries the entry
				// amount, for example "5000" for Mid.
				if (gameType == sc_GameReferee.GameType.Online) {
						Debug.Log ("Starting multiplayer game");
						Dictionary<string,object> roomParams = new Dictionary<string, object> ();
						roomParams.Add ("Random", "2");
						roomParams.Add ("Money", Options.playerEnterMoney.ToString ());
						roomParams.Add ("Started", "false");
						Warp.roomParams = roomParams;

						AppWarpManager.WC.JoinRoomWithProperties (roomParams);
				}
				waitingForCreditMovement = false;

				UIManager.StartSetteEMezzo ();
		}

		/// <summary>
		/// Polls once per frame until the credit label's number follower reaches its target. If the
		/// main scene is already loaded, its UI root and game logic are switched off and the seats
		/// cleared before the scene is loaded again.
		/// </summary>
		IEnumerator _StartGame ()
		{
				while (creditLabel.GetComponent<sc_GUI_PlayerCreditLabel> ().numberFollower.Value != creditLabel.GetComponent<sc_GUI_PlayerCreditLabel> ().numberFollower.targetValue)
						yield return 0;

				waitingForCreditMovement = false;

				//if wasnt needed for first game (main scene)
				if (Application.loadedLevelName == "main") {
						GameObject.Find ("UI Root").SetActive (false);
						GameObject.Find ("Game Logic").SetActive (false);
						Players.ClearPlayerSeats ();
				}
				Application.LoadLevel ("main");
		}

		/// <summary>
		/// Stake tiers. Each maps to an entry amount in both CheckIfEnoughMoney and OnClick.
		/// </summary>
		public enum MoneySetup
		{
				Low,
				Mid,
				High}
		;
}
