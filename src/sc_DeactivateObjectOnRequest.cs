using UnityEngine;

/// <summary>
/// Lets other components or UI events hide this object.
/// </summary>
public class sc_DeactivateObjectOnRequest : MonoBehaviour {
	
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	public void Deactivate()
	{
		gameObject.SetActive(false);
	}
}
