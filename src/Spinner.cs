/*
 * Rotates its object by a fixed Euler step each frame, so the speed follows frame rate.
 */
using UnityEngine;

public class Spinner : MonoBehaviour {

	public Vector3 rotation=new Vector3(0,0,-5);
	
	private Transform me;
	void Awake () {
		me=transform;
	}
	
	void Update () {
		me.Rotate(rotation);
	}
}
