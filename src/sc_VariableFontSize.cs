using UnityEngine;

/// <summary>
/// Sets the label's font size for the current screen mode every frame.
/// </summary>
public class sc_VariableFontSize : MonoBehaviour
{
		public sc_ScreenResManager screenManager;
		public int landscape_size;
		public int portrait_size;
		
		public UILabel label;

		// Use this for initialization
		void Start ()
		{
		}
	
		// Update is called once per frame
		void Update ()
		{
			if (screenManager.currentMode == sc_ScreenResManager.ScreenMode.Landscape) {
				label.fontSize = landscape_size;
			}else{
				label.fontSize = portrait_size;
			}
		}
}
