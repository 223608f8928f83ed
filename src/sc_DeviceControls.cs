using UnityEngine;

/// <summary>
/// On Android the back button arrives as Escape, so it quits the app.
/// </summary>
public class sc_DeviceControls : MonoBehaviour {
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			Application.Quit();	
		}
	}
}
