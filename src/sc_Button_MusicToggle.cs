using UnityEngine;

/// <summary>
/// Button that will toggle the musics
/// </summary>
public class sc_Button_MusicToggle : MonoBehaviour {

    // Use this for initialization
    void Start() {
    }

    /// <summary>
    /// On a button click, toggle the play/pause of the only background music in game
    /// </summary>
    void OnClick() {
        // Needs an active object named "Table" with an AudioSource. Playback only changes when it
        // disagrees with Options.audio_Music.
        AudioSource tableToggle = GameObject.Find("Table").GetComponent<AudioSource>();

        //Toggles the music only if the audio option says so
        if (tableToggle.isPlaying && !Options.audio_Music) {
            tableToggle.Stop();
        }
        else if (!tableToggle.isPlaying && Options.audio_Music) {
            tableToggle.Play();
        }
    }
}
