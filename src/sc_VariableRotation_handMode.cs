/*
 * Keeps only the sc_VariableRotation for the current Options.handMode enabled. It reapplies when
 * the mode changes, or when the screen resolution signal fires while BetterPrefs exists.
 */
using UnityEngine;

public class sc_VariableRotation_handMode : MonoBehaviour
{
		public sc_VariableRotation variableRotation_rightHanded;
		public sc_VariableRotation vairableRotation_leftHanded;
		public sc_ScreenResManager screenResManager;
		Options.HandMode lastHandMode;

		void OnEnable ()
		{
				// Storing the opposite mode forces the first Update to apply the setting.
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
				if (screenResManager.signal_ChangedScreenRes && BetterPrefs.instance != null || Options.handMode != lastHandMode) {
						if (Options.handMode == Options.HandMode.RightHanded) {
								vairableRotation_leftHanded.enabled = false;
								variableRotation_rightHanded.enabled = true;
						} else {
								vairableRotation_leftHanded.enabled = true;
								variableRotation_rightHanded.enabled = false;
						}
						// Updated only when applying. A changed mode always enters this branch, so
						// the stored mode never lags.
						lastHandMode = Options.handMode;
				}
		}
}
