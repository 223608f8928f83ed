/*
 * Holds a TableSelection reference; OnEnable and Update have empty bodies.
 */
using UnityEngine;

public class sc_GUI_inGameSettings : MonoBehaviour {
	public	 TableSelection tableSelector;

	private bool lastActiveStatus;

	void OnEnable() {

	}
	
	void Update() {

	}
}
