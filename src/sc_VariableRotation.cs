using UnityEngine;

/// <summary>
/// Each frame sets the local rotation from the landscape or portrait Euler angles; any mode other
/// than Landscape uses the portrait angles.
/// </summary>
public class sc_VariableRotation : MonoBehaviour
{
		public sc_ScreenResManager screenManager;
		public Vector3 landscape_Rotation;
		public Vector3 portrait_Rotation;

		// Use this for initialization
		void Start ()
		{
		}
	
		// Update is called once per frame
		void Update ()
		{
				if (screenManager.currentMode == sc_ScreenResManager.ScreenMode.Landscape) {
						transform.localRotation = Quaternion.Euler (landscape_Rotation.x, landscape_Rotation.y, landscape_Rotation.z);
				} else {
						transform.localRotation = Quaternion.Euler (portrait_Rotation.x, portrait_Rotation.y, portrait_Rotation.z);
				}
		}
}
