/*
 * Configures the game table once its scene objects exist: Update polls every frame for the bottom
 * seat, Table and GameReferee, then in one pass sets seats, game type, colors, deck art, chip
 * values, music and starting money, and disables itself so setup runs only once. Settings are read
 * from Options, BetterPrefs and DeckSelection and written into Players, Rules and scene
 * components.
 */
using UnityEngine;

using System.Collections.Generic;

public class sc_RoomSetup : MonoBehaviour
{

    public enum PlayersNumber
    {
        Two,
        Four,
    };

    public sc_GameReferee.GameType gameType;

    /// <summary>
    /// Four leaves the scene's seats as they are; Two rewires them below.
    /// </summary>
    public PlayersNumber playersNumber = PlayersNumber.Four;

    private static Dictionary<string, int> fo;
    void Start()
    {
        
      
    }

    void Update()
    {
        // Logs the player count every frame until setup completes.
        Debug.Log("PLAYERS: " + Players.players.Count);
        if (GameObject.FindGameObjectWithTag("Seat_Bottom") != null && GameObject.Find("Table") != null && GameObject.Find("GameReferee") != null)
        {
            Debug.Log("-----ROOM SETUP------");
            if (playersNumber == PlayersNumber.Two)
            {
                Debug.Log("-Creating TWO players table");
                // SETUP 2 PLAYERS TABLE
                Players.ClearPlayerSeats();

                // Two-player setup clears registered seats, hides the left and right seats,
                // registers front then bottom and points each at the other, so turns alternate
                // between the two.
                GameObject seat = null;

                seat = GameObject.FindGameObjectWithTag("Seat_Left");
                seat.SetActive(false);

                seat = GameObject.FindGameObjectWithTag("Seat_Right");
                seat.SetActive(false);

                seat = GameObject.FindGameObjectWithTag("Seat_Front");
                Players.RegisterPlayerSeat(seat.GetComponent<sc_PlayerSeat>());
                seat.GetComponent<sc_PlayerSeat>().nextSeat = GameObject.FindGameObjectWithTag("Seat_Bottom").GetComponent<sc_PlayerSeat>();

                seat = GameObject.FindGameObjectWithTag("Seat_Bottom");
                Players.RegisterPlayerSeat(seat.GetComponent<sc_PlayerSeat>());
                seat.GetComponent<sc_PlayerSeat>().nextSeat = GameObject.FindGameObjectWithTag("Seat_Front").GetComponent<sc_PlayerSeat>();

                
            }
            
            GameObject.Find("GameReferee").GetComponent<sc_GameReferee>().gameType = gameType;

            GameObject.Find("Table").transform.FindChild("Background").GetComponent<SpriteRenderer>().color = Options.tableColor;
            if (Camera.main != null)
            {
                // Multiplying a Color scales all four channels, alpha included, so (0.2, 0.6, 0.2,
                // 1) becomes (0.1, 0.3, 0.1, 0.5).
                Camera.main.backgroundColor = Options.tableColor * 0.5f;
            }
            string savedDeck = BetterPrefs.GetString(AppData.Prefs.Deck, "Napoletane");
            // Lowercasing makes the name check ignore case and matches the keys used for
            // DownloadedDecks; the default deck skips the bundle path.
            savedDeck = savedDeck.ToLowerInvariant();

            if (DeckSelection.DownloadedDecks != null && savedDeck != "napoletane")
            {
                AssetBundle setteEMezzoDeckRessources = null;
                DeckSelection.DownloadedDecks.TryGetValue(savedDeck, out setteEMezzoDeckRessources);
                // If no bundle is found the deck keeps its current atlas, but Popupate still runs.
                if (setteEMezzoDeckRessources != null)
                {
                    GameObject.Find("Deck").GetComponent<sc_Deck>().cardAtlas = ((GameObject)setteEMezzoDeckRessources.Load("CardAtlas_" + savedDeck)).GetComponent<sc_SpriteAtlas>();
                }
                GameObject.Find("Deck").GetComponent<sc_Deck>().Popupate();
            }

            // Order is min, low, mid, high, matching the BetterValues used for the four chip
            // labels below.
            Rules.betValues = new int[] { Options.ficheValue_min, Options.ficheValue_low, Options.ficheValue_mid, Options.ficheValue_high };

            sc_GUI_FichesBar fichesBar = GameObject.Find("Bar_Fiches").GetComponent<sc_GUI_FichesBar>();
            fichesBar.label_Chip_Min.text = Rules.GetBetValue(Rules.BetValues.Min, null).ToString();
            fichesBar.label_Chip_Low.text = Rules.GetBetValue(Rules.BetValues.Low, null).ToString();
            fichesBar.label_Chip_Mid.text = Rules.GetBetValue(Rules.BetValues.Mid, null).ToString();
            fichesBar.label_Chip_High.text = Rules.GetBetValue(Rules.BetValues.High, null).ToString();

            // Playing background music
            if (Options.audio_Music)
            {
                GameObject.Find("Table").GetComponent<AudioSource>().Play();
            }

            // Runs after seat registration, and every registered player's money is replaced by the
            // entry amount.
            foreach (Player p in Players.players)
            {
                p.money = Options.playerEnterMoney;
            }
            
            
            Debug.Log("---- Room setup completed ----");
            this.enabled = false;
        }
    }
}
