/*
 * Result popup for a lost online match. Show fills fixed stake labels by walking a named child
 * hierarchy, hides other objects and resets the table background to green. Update then opens the
 * credit purchase popup at most once per Show when normal credit falls below 1000. It hides the
 * back-to-home button while that popup is open.
 */
using UnityEngine;

public class sc_GUI_OutcomePopup_Lose_Multiplayer : MonoBehaviour
{
		public sc_Button_StartGame[] startGameButtons;

		public GameObject creditBuyPopup;
		public UIButton backToHomeButton;

		bool creditBuyPopupAlreadyShown = false;

		public GameObject[] objectsToHide;

		// Use this for initialization
		void Start ()
		{
		}
	
		// Update is called once per frame
		void Update ()
		{
				if (!creditBuyPopupAlreadyShown) {
						if (!creditBuyPopup.activeSelf && BetterPrefs.GetInt (AppData.Prefs.Credit_Normal, 10000) < 1000) {
								creditBuyPopup.SetActive (true);	
								creditBuyPopupAlreadyShown = true;
						}
				}

				if (creditBuyPopup.activeSelf)
						backToHomeButton.gameObject.SetActive (false);
				else
						backToHomeButton.gameObject.SetActive (true);

		}

		public void Show ()
		{
				gameObject.SetActive (true);
				
				// These child names must exist: FindChild returns null otherwise and the chained
				// call throws.
				Transform fastGames = gameObject.transform.FindChild ("Content").FindChild ("Main").FindChild ("Fast Match");
				fastGames.FindChild ("2").FindChild ("Label").GetComponent<UILabel> ().text = 1000.ToString ("N", ScoreFormatter.SCORE_FORMAT) + " €";
				fastGames.FindChild ("4").FindChild ("Label").GetComponent<UILabel> ().text = 10000.ToString ("N", ScoreFormatter.SCORE_FORMAT) + " €";

				

				
				Transform minBets = gameObject.transform.FindChild ("Content").FindChild ("Main").FindChild ("MinBets");
				minBets.FindChild ("0").FindChild ("Value").GetComponent<UILabel> ().text = 100.ToString ("N", ScoreFormatter.SCORE_FORMAT) + " €";
				minBets.FindChild ("2").FindChild ("Value").GetComponent<UILabel> ().text = 1000.ToString ("N", ScoreFormatter.SCORE_FORMAT) + " €";

				// Rearms the one-time purchase popup for this showing.
				creditBuyPopupAlreadyShown = false;

				foreach (var item in objectsToHide) {
						item.SetActive (false);
				}

				// Needs a scene object named Table with a Background child that carries both
				// components.
				GameObject.Find ("Table").transform.Find ("Background").GetComponent<SpriteRenderer> ().color = ColorDictionary.TABLE_COLOR_GREEN;
				GameObject.Find ("Table").transform.Find ("Background").GetComponent<sc_SpriteToScreenSize> ().enabled = true;
		}
}
