using UnityEngine;

/// <summary>
/// Each frame copies the landscape or portrait style and relative size into the UIStretch; any mode
/// other than Landscape gets the portrait values.
/// </summary>
public class sc_VariableStretch : MonoBehaviour
{
		public UIStretch stretcher;
		public sc_ScreenResManager screenManager;

		public UIStretch.Style landscape_style;
		public Vector2 landscape_relativeSize;
		public UIStretch.Style portrait_style;
		public Vector2 portrait_relativeSize;

		// Use this for initialization
		void Start ()
		{
				
		}
	
		// Update is called once per frame
		void Update ()
		{
				if (screenManager.currentMode == sc_ScreenResManager.ScreenMode.Landscape) {
						stretcher.style = landscape_style;
						stretcher.relativeSize = landscape_relativeSize;
				} else {
						stretcher.style = portrait_style;
						stretcher.relativeSize = portrait_relativeSize;
				}
		}
}
