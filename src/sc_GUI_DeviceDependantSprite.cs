using UnityEngine;

public class sc_GUI_DeviceDependantSprite : MonoBehaviour
{
		public UISprite sprite;
		public string defaultSpriteName, IOSSpriteName, AndroidSpriteName;

		// Use this for initialization
		void Start ()
		{
				// An empty sprite name hides the sprite and disables any button on the same
				// object.
				sprite.spriteName = AndroidSpriteName;
				if (sprite.spriteName.Length == 0) {
						sprite.enabled = false;
						if (GetComponent<UIButton> () != null)
								GetComponent<UIButton> ().enabled = false;
				}
		}
	
		// Update is called once per frame
		void Update ()
		{
		}
}
