/*
 * Shows a stored credit balance, normal or Bluetooth depending on creditType, as an animated
 * "Credito" label with a euro sign. A NumberFollower created from the stored value is retargeted
 * to that value every frame, and the property exposes it to other code.
 */
using UnityEngine;
using BelbeRio.DataTypes;
using BelbeRio.Helpers;

public class sc_GUI_PlayerCreditLabel : MonoBehaviour {
	public enum CreditType {
		Normal,
		Bluetooth
	}

	private const float NUMBER_FOLLOWER_SPEED	= 10f;

	public	 UILabel label;
	public	 CreditType creditType;

	private NumberFollower numberFollower_;
	private int lastTargetValue;

	// ========================================================================================
	// PROPERTIES
	// ========================================================================================
	public NumberFollower numberFollower {
		get { return(numberFollower_); }
	}

	// ========================================================================================
	// METHODS
	// ========================================================================================
	private void Start() {
		if(creditType == CreditType.Normal) {
			numberFollower_ = new NumberFollower(BetterPrefs.GetInt(AppData.Prefs.Credit_Normal, 10000), NUMBER_FOLLOWER_SPEED);
		}
		else {
			numberFollower_ = new NumberFollower(BetterPrefs.GetInt(AppData.Prefs.Credit_Bluetooth, 10000), NUMBER_FOLLOWER_SPEED);
		}
	}

	private void OnEnable() {
		if(numberFollower_ != null) {
			// Re-enabling skips any pending animation by clamping the value to its current target.
			numberFollower_.ClampToTarget();
		}
	}

	private void Update() {
		if(numberFollower_ != null) {
			numberFollower_.Update(Time.deltaTime);

			if(creditType == CreditType.Normal) {
				// The target is set after the follower advances, so a new credit value starts
				// animating on the next frame.
				numberFollower_.targetValue = BetterPrefs.GetInt(AppData.Prefs.Credit_Normal, 10000);
			}
			else {
				numberFollower_.targetValue = BetterPrefs.GetInt(AppData.Prefs.Credit_Bluetooth, 10000);
			}

			// Large gaps are not animated: a change from 10000 to 200000 differs by 190000, so the
			// value snaps straight to the target.
			if(Mathf.Abs(numberFollower_.targetValue - numberFollower_.Value) > 100000) {
				numberFollower_.ClampToTarget();
			}

			label.text = string.Format("Credito: {0} {1}", numberFollower_.Value.ToString("N", ScoreFormatter.SCORE_FORMAT), '€');
		}
		else {
			// Creates the follower if Update runs without one.
			Start();
		}
	}
}
