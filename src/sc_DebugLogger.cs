/*
 * Writes the count of Players.players to the log every frame.
 */
using UnityEngine;

public class sc_DebugLogger : MonoBehaviour {
	
	void Start () {
		
	}
	
	void Update () {
	Debug.Log(Players.players.Count);
	}
}
