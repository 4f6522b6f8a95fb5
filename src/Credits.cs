using UnityEngine;
using UnityEngine.UI;

public class Credits : MonoBehaviour
{
	// Use this for initialization
	void Start()
    {
	
	}
	
	// Update is called once per frame
	void Update()
    {
	
	}

    public void GetButtonFocus()
    {
        // Needs a Button on this same GameObject, or GetComponent returns null.
        GetComponent<Button>().Select();
    }
}
