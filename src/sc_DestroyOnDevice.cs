/*
 * Awake destroys the whole game object whenever destroyOnAndroid is set, on any platform.
 */
using UnityEngine;

public class sc_DestroyOnDevice : MonoBehaviour {
	
	public enum Action {
		Destroy,
		Disable
	};
	
	public Action action;
	
	public bool destroyOnIOS;
	public bool destroyOnAndroid;
	public bool destroyOnAmazon;
	
	void Awake () {
		if(destroyOnAndroid)
		{
			Destroy(gameObject);
		}
	}
}
