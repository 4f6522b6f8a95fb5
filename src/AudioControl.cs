/*
 * Turns UI volume values into levels on two exposed AudioMixer parameters, each bounded by its own
 * Min/Max pair, and can hand UI selection to a child control.
 */
using fentevo.Utils;
using Rewired;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AudioControl : MonoBehaviour {

    public AudioMixer MasterMixer;
    public float MaxSFX;
    public float MinSFX;
    public float MaxMusic;
    public float MinMusic;
	// Use this for initialization
	void Start () {

    }
	
	// Update is called once per frame
	void Update () {

    }

    public void SFXUpdateVolume(float sfxVol)
    {
        // SetFloat only takes effect if the mixer exposes a parameter named exactly SFXVolume.
        MasterMixer.SetFloat("SFXVolume", Math.RatioRange(MinSFX, MaxSFX, sfxVol));
    }

    public void MusicUpdateVolume(float musicVol)
    {
        MasterMixer.SetFloat("MusicVolume", Math.RatioRange(MinMusic, MaxMusic, musicVol));
    }

    public void GetButonFocus()
    {
        // Selects the first Selectable found on this object or its children; if none is found, the
        // call on null throws.
        GetComponentInChildren<Selectable>().Select();
    }

    public void OnDisable()
    {
    }
}
