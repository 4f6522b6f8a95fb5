/*
 * Plays start-menu music. Start loads every AudioClip under the Resources path into TunesToPlay,
 * and Update picks a random loaded clip and plays it once whenever nothing is playing.
 */
using UnityEngine;
using System.Collections;

public class StartMenuController : MonoBehaviour {
    public AudioSource Music;
    private System.Collections.ArrayList TunesPlayed;
    public System.Collections.ArrayList TunesToPlay;
    void Start() {
        TunesToPlay = new System.Collections.ArrayList(Resources.LoadAll("Music/Alex Orig", typeof(AudioClip)));
        Debug.Log("Loaded " + TunesToPlay.Count + " bangin tunes");
    }
    void OnEnable() {
        Music.Play();
    }
    void Update() {
        if (!Music.isPlaying) {
            AudioClip StartMusic = GetRandomTrack();
            // With no clips loaded, nothing plays and Update tries again next frame.
            if (StartMusic) {
                Music.PlayOneShot(StartMusic);
            }
        }
    }
    AudioClip GetRandomTrack() {
        if (TunesToPlay != null && TunesToPlay.Count > 0) {
            // Integer Random.Range excludes the maximum, so five clips give an index from 0 to 4.
            return ((AudioClip)TunesToPlay[UnityEngine.Random.Range(0, TunesToPlay.Count)]);
        }
        return null;
    }

}
