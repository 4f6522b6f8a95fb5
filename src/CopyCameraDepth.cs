using UnityEngine;

public class CopyCameraDepth : MonoBehaviour {

    public Camera CameraToCopy;
	// Use this for initialization
	void Start () {
        
	}
	
	// Update is called once per frame
	void Update () {
        // Copied every frame so zoom on CameraToCopy is followed at once.
        gameObject.GetComponent<Camera>().orthographicSize = CameraToCopy.orthographicSize;
	}
}
