using UnityEngine;

/// <summary>
/// Each frame writes the landscape or portrait side and relative offset into the UIAnchor; any mode
/// other than Landscape uses the portrait values.
/// </summary>
public class sc_VariableAnchor : MonoBehaviour
{
		public UIAnchor anchor;
		public sc_ScreenResManager screenManager;
		public UIAnchor.Side landscape_side;
		public Vector2 landscape_relativeOffset;
		public UIAnchor.Side portrait_side;
		public Vector2 portrait_relativeOffset;

		// Use this for initialization
		void Start ()
		{
		}
	
		// Update is called once per frame
		void Update ()
		{
				if (screenManager.currentMode == sc_ScreenResManager.ScreenMode.Landscape) {
						anchor.side = landscape_side;
						anchor.relativeOffset = landscape_relativeOffset;
				} else {
						anchor.side = portrait_side;
						anchor.relativeOffset = portrait_relativeOffset;
				}
		}
}
