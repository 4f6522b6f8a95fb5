/*
 * Logs the Steam persona name at startup if SteamManager is initialized.
 */
using UnityEngine;

public class SteamScript : MonoBehaviour {

	// Use this for initialization
	void Start () {
		if (SteamManager.Initialized) {
			string name = Steamworks.SteamFriends.GetPersonaName();
			Debug.Log (name);
		}	
	}
}
