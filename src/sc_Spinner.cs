/*
 * Shows a message overlay by activating its object and hides it by deactivating it; Awake
 * publishes it through SpinnerHelper.instance for other code.
 */
using UnityEngine;

public class sc_Spinner : MonoBehaviour {
	public	 UILabel messageLabel;

	void Awake() {
		SpinnerHelper.instance = this;
	}

	void Update() {
		
	}

	public void Show(string message) {
		Debug.Log("Showing Spinner");

		gameObject.SetActive(true);

		messageLabel.text = message;
	}

	public void Hide() {
		Debug.Log("Hiding Spinner");

		gameObject.SetActive(false);
	}
}

public static class SpinnerHelper {
	public static sc_Spinner instance = null;
}
