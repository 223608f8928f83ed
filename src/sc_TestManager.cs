/*
 * Inspector-selected debug driver for the card game, picking its behavior each frame from
 * testScene. PlayerSeatTest seats four players at start and lets R re-roll the dealer. NetworkTest
 * forces a master and remote layout every frame. GameTest draws per-player status labels beneath
 * each seat.
 */
using UnityEngine;

public class sc_TestManager : MonoBehaviour {

	public TestScene	testScene;
	public sc_GameReferee	gameReferee;
	public sc_CardPool	targetPool;
	public sc_Deck		deck;
	public sc_LocalPlayServer server;

	public enum TestScene {
		PlayerSeatTest,
		DeckTest,
		GameTest,
		NetworkTest
	}

	/// <summary>
	/// NewGame(4) runs before the four Join calls and the dealer draw, so the seats exist before
	/// players take them.
	/// </summary>
	private void Start() {
		switch (testScene) {
			case TestScene.PlayerSeatTest:
				Players.NewGame(4);
				Players.Join(new Player("Blue 1" , Player.PlayerType.LocalHuman , string.Empty) , gameReferee);
				Players.Join(new Player("Blue 2" , Player.PlayerType.LocalDebug , string.Empty) , gameReferee);
				Players.Join(new Player("Red 1"  , Player.PlayerType.LocalDebug , string.Empty) , gameReferee);
				Players.Join(new Player("Red 2"  , Player.PlayerType.LocalDebug , string.Empty) , gameReferee);
				Players.SelectRandomDealer();
				break;
			case TestScene.DeckTest:
				break;
			case TestScene.GameTest:
				break;
		}
	}
	private void Update() {
		switch(testScene) {
			case TestScene.PlayerSeatTest:
				if(Input.GetKeyDown(KeyCode.R))
					Players.SelectRandomDealer();
				break;
			case TestScene.GameTest:
				break;
			case TestScene.NetworkTest:
				// Reapplied every Update, so any change made elsewhere to player 0's role or the
				// others' types is overwritten on the next frame.
				if(Players.players != null && Players.players.Count > 0) {
					Players.players[0].isMaster = true;
					Players.players[0].ChangePlayerType(Player.PlayerType.LocalHuman , null);
					for(int i = 1 ; i < Players.players.Count ; i++) {
						// Only switches players that are not already remote, avoiding a redundant
						// type change each frame.
						if(Players.players[i].playerType != Player.PlayerType.RemoteHuman)
							Players.players[i].ChangePlayerType(Player.PlayerType.RemoteHuman , null);
						Players.players[i].isMaster = false;
					}
				}
				break;
		}
	}

	private void OnGUI() {
		switch(testScene) {
			case TestScene.PlayerSeatTest:
				break;
			case TestScene.GameTest:
				foreach(Player player in Players.players) {
					Vector3 pos = Players.GetPlayerSeat(player.name).transform.position;
					// Anchors the label 0.15 units below the seat's world position.
					Vector3 screenPos = Camera.main.WorldToScreenPoint(pos + (Vector3.down * 0.15f));
					float handValue = Rules.CalculateHandValue(Players.GetPlayerSeat(player.name).cardPool , false);
					// Totals the bets of all non-dealers; for the dealer the label shows
					// currentBet minus this, e.g. 100 with player bets 20 and 30 shows 50.
					int allPlayerBets = 0;
					for(int i = 0 ; i < Players.players.Count ; i++) {
						if(!Players.players[i].isDealer)
							allPlayerBets += Players.players[i].currentBet;
					}
					// Hand values above 7.5 show as Busted, e.g. 8; placeholders 5 and 6 add an
					// arrow for the current player and (D) for the dealer.
					string label = string.Format("{5}{6}Hand Value: {0}\n {7}: {1} Money: {2} \n {3} {4}" , handValue <= 7.5f? handValue.ToString() : "Busted" , player.isDealer? player.currentBet - allPlayerBets : player.currentBet , player.money , Rules.HasSetteEMezzo(player)? "SETTE E MEZZO" : string.Empty , Rules.HasSetteEMezzoReale(player)? "REALE!" : string.Empty , Players.current == player? "-->" : string.Empty , player.isDealer? "(D)" : string.Empty , player.isDealer? "Banco" : "Bet");
					// Screen points count Y from the bottom while GUI rects count from the top,
					// hence Screen.height minus y.
					GUI.Label(new Rect(screenPos.x , Screen.height - screenPos.y , 200f , 100f) , label);
				}
				break;
		}
	}
}
