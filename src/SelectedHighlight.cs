using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SelectedHighlight : MonoBehaviour, ISelectHandler, IDeselectHandler {

	public Image highlight;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	/// <summary>
	/// The highlight shows only between select and deselect; its starting state comes from the
	/// scene.
	/// </summary>
	public void OnSelect(BaseEventData b) {
		highlight.enabled = true;
	}

	public void OnDeselect(BaseEventData b) {
		highlight.enabled = false;
	}
}
