using UnityEngine;

/// <summary>
/// Permits to pause a game
/// </summary>
public static class GamePauser {

	/// <summary>
	/// Pausing a game, update stops
	/// </summary>
	public static void Pause() {
		// Stop rules engine and AI
		GameObject.Find("Game Logic").transform.Find("GameReferee").GetComponent<sc_GameReferee>().enabled = false;
        // Disabling the components stops their Update calls; the lookups throw if the objects
        // named in the code are absent.
        GameObject.Find("AI Root").GetComponent<sc_AIRoot>().enabled = false;
        
	}
	
	/// <summary>
	/// Unpausing a game, update resumes
	/// </summary>
	public static void UnPause() {
		// Resume rules engine and AI
		GameObject.Find("Game Logic").transform.Find("GameReferee").GetComponent<sc_GameReferee>().enabled = true;
	    GameObject.Find("AI Root").GetComponent<sc_AIRoot>().enabled = true;
	}
}
