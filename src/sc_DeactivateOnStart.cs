using UnityEngine;

/// <summary>
/// Hides the object as soon as it starts.
/// </summary>
public class sc_DeactivateOnStart : MonoBehaviour {
	
	// Use this for initialization
	void Start () {
		gameObject.SetActive(false);
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
