/*
 * Each frame enables the sprite when the flag for the current screen mode is set and disables it
 * otherwise.
 */
using UnityEngine;

public class sc_ConditionalSpriteShow : MonoBehaviour
{
		public sc_ScreenResManager screenResManager;
		public UISprite sprite;

		public bool showInPortrait;
		public bool showInLandscape;

		// Use this for initialization
		void Start ()
		{
		}
	
		// Update is called once per frame
		void Update ()
		{
				// Any mode other than Portrait or Landscape leaves the sprite as it is.
				switch (screenResManager.currentMode) {
				case sc_ScreenResManager.ScreenMode.Portrait:
						if (sprite.enabled && !showInPortrait)
								sprite.enabled = false;
						if (!sprite.enabled && showInPortrait)
								sprite.enabled = true;
						break;

				case sc_ScreenResManager.ScreenMode.Landscape:
						if (!sprite.enabled && showInLandscape)
								sprite.enabled = true;
						if (sprite.enabled && !showInLandscape)
								sprite.enabled = false;
						break;
				}
		}
}
