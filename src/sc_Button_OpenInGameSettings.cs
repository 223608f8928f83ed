using UnityEngine;
using System.Collections.Generic;

public class sc_Button_OpenInGameSettings : MonoBehaviour {
    public ButtonAction buttonAction;               //What the button will do
    public sc_ScreenResManager screenResManager;    //Reference to the screen manager
    public GameObject optionsPopup_portrait;        //Reference to the popup
    public GameObject optionsPopup_landscape;        //Reference to the popup
    public sc_ConditionalShow conditionalShow;      //Reference to the conditional show script of the inputController button gameObject


    //states
    public enum ButtonAction {
        OpenSettings,
        CloseSettings,
    }


    //Dictionary
    static Dictionary<string, int> fl;

    // Use this for initialization
    void Start () {
        
	}

    void OnClick() {
        if (buttonAction == ButtonAction.OpenSettings) {
            //Activate popup
            optionsPopup_portrait.SetActive(true);

            //Freeze game and partially disable input
            GamePauser.Pause();
            // Input is limited only after the game is paused.
            conditionalShow.objectToShowIsActive = true;
        }
        else {
            //Deactivate popup
            optionsPopup_portrait.SetActive(false);

            //Disable partial input dependancies
            conditionalShow.objectToShowIsActive = false;

            //Unfreeze game
            GamePauser.UnPause();

            // Green is used when no prefs instance exists. In that case nothing is stored or
            // logged from this branch.
            string chosenTableName = "table_green";
            if (BetterPrefs.instance != null) {
                // Get which table was ahcked
                chosenTableName = TableSelection.selectedTableName;

                // Store for quick reload next time
                BetterPrefs.SetString(AppData.Prefs.Table, chosenTableName, true);

                // GA event
                if (GoogleAnalyticsV3.instance != null) {
                    // The event value is always 0.
                    GoogleAnalyticsV3.instance.LogEvent("Settings", "Table", chosenTableName, 0);
                }
            }

            // Set local var color for immediate use
            switch (chosenTableName) {
                // Any other name leaves Options.tableColor unchanged, and that old color is still
                // applied.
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

            // Change table color
            GameObject.Find("Table").transform.FindChild("Background").GetComponent<SpriteRenderer>().color = Options.tableColor;

            //Store the table choice
            BetterPrefs.SetString(AppData.Prefs.Table, chosenTableName, true);

            //Toggles the music only if the audio option says so
            AudioSource tableToggle = GameObject.Find("Table").GetComponent<AudioSource>();
            // Music is brought back in line with the option, which may have changed in the popup.
            if (tableToggle.isPlaying && !Options.audio_Music) {
                tableToggle.Stop();
            }
            else if (!tableToggle.isPlaying && Options.audio_Music) {
                tableToggle.Play();
            }
        }
    }

}
