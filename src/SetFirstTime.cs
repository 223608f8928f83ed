/*
 * Initializes a two-option player-count slider from the stored count: 2 players gives position 0
 * and the "0" Selected marker, and 4 players gives position 1 and the "2" marker.
 */
using UnityEngine;

public class SetFirstTime : MonoBehaviour {

	void Awake () {
        if (gameObject != null)
        {
            int numOfPlayers = BetterPrefs.GetInt(AppData.Prefs.NumOfPlayers, 0);
            GetComponent<UISlider>().value = numOfPlayers == 2 ? 0 : 1;
                Transform parent = this.transform.parent.Find("Selected");
                foreach(Transform child in parent)
                {
                    // Every child name must parse as an integer; with the default count of 0, no
                    // Selected child is shown.
                    child.gameObject.SetActive(((int.Parse(child.name) == 0) && numOfPlayers == 2) || ((int.Parse(child.name) == 2) && numOfPlayers == 4));
                }
                parent = this.transform.parent.Find("Unselected");
                foreach (Transform child in parent)
                {
                    child.gameObject.SetActive(((int.Parse(child.name) == 0) && numOfPlayers != 2) || ((int.Parse(child.name) == 2) && numOfPlayers != 4));
                }
        }
	}
	
}
