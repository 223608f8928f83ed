/*
 * Switches between the right- and left-handed sc_VariableAnchor components to match
 * Options.handMode. It does so when the hand mode changes, or when the screen resolution signal
 * fires while BetterPrefs exists.
 */
using UnityEngine;

public class sc_VariableAnchor_HandMode : MonoBehaviour
{
		public sc_VariableAnchor variableAnchor_rightHanded;
		public sc_VariableAnchor vairableAnchor_leftHanded;
		public sc_ScreenResManager screenResManager;
		Options.HandMode lastHandMode;

		void OnEnable ()
		{
				// Stores the opposite of the current mode so that the first Update always applies
				// the setting.
				if (Options.handMode == Options.HandMode.LeftHanded)
						lastHandMode = Options.HandMode.RightHanded;
				else
						lastHandMode = Options.HandMode.LeftHanded;
		}
		
		// Use this for initialization
		void Start ()
		{
		}
	
		// Update is called once per frame
		void Update ()
		{
				// && binds tighter than ||, so the resolution signal counts only with a
				// BetterPrefs instance, while a hand mode change always counts.
				if (screenResManager.signal_ChangedScreenRes && BetterPrefs.instance != null || Options.handMode != lastHandMode) {
						if (Options.handMode == Options.HandMode.RightHanded) {
								vairableAnchor_leftHanded.enabled = false;
								variableAnchor_rightHanded.enabled = true;
						} else {
								vairableAnchor_leftHanded.enabled = true;
								variableAnchor_rightHanded.enabled = false;
						}
				}
				lastHandMode = Options.handMode;
		}
}
