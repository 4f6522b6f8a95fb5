using UnityEngine;

/// <summary>
/// This has no behaviour of its own; only its presence on an object matters.
/// </summary>
public class ParticlesInFront : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
