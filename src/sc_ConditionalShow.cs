/*
 * Shows either a portrait or a landscape object to match the screen mode, and only while switched
 * on through objectToShowIsActive.
 */
using UnityEngine;

public class sc_ConditionalShow : MonoBehaviour
{
		bool objectToShowIsActive_;
		/// <summary>
		/// Write-only switch that also enables or disables the component. When set to false, Update
		/// stops and both objects keep their last state.
		/// </summary>
		public bool objectToShowIsActive {
				set {
						objectToShowIsActive_ = value;
						if (value == true)
								enabled = true;
						else
								enabled = false;
				}
		}

		public sc_ScreenResManager screenResManager;

		public GameObject object_portrait;
		public GameObject object_landscape;

		// Use this for initialization
		void Start ()
		{
		}
	
		// Update is called once per frame
		void Update ()
		{
				// SetActive is called only when an object's state differs from the one wanted.
				if (objectToShowIsActive_) {
						switch (screenResManager.currentMode) {
						case sc_ScreenResManager.ScreenMode.Portrait:
								if (object_landscape.activeSelf)
										object_landscape.SetActive (false);
								if (!object_portrait.activeSelf)
										object_portrait.SetActive (true);
								break;

						case sc_ScreenResManager.ScreenMode.Landscape:
								if (!object_landscape.activeSelf)
										object_landscape.SetActive (true);
								if (object_portrait.activeSelf)
										object_portrait.SetActive (false);
								break;
						}
				}
		}
}
