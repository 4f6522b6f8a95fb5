/*
 * Animates this object in three timed phases toward the last child of Target, whose sprite stays
 * hidden until the animation ends. The scale pulses from TravelSize to GrowSize and back, then the
 * position eases to the child, then the scale pulses toward 4 while pinned there. Afterwards the
 * sprite is shown again and this object deactivates, with OnDisable resetting the timer for the
 * next run.
 */
using UnityEngine;
using UnityEngine.UI;

public class MoveToScore : MonoBehaviour {

	public GameObject Target;
	GameObject subTarget;
	Vector3 target;

	public float TransferTime;
	public float GrowTime;
	public float GrowSize;
	public float TravelSize;
	/// <summary>
	/// Base scale taken in Start; every phase size multiplies it.
	/// </summary>
	Vector2 scale;

	GameObject latestPoint;
	public GameObject LatestPoint {
		get { return latestPoint; }
		set { latestPoint = value; }
	}

	GameObject pointObject;

	Vector3 startPos;

	float transferTimer;
	float x;
	float y;

	void Start (){
		scale = transform.localScale;
	}

	void OnEnable(){
		startPos = Vector3.zero;
		// Target must have at least one child; its last child is the landing point.
		subTarget = Target.transform.GetChild (Target.transform.childCount - 1).gameObject;
		subTarget.GetComponent<SpriteRenderer> ().enabled = false;
	}

	// Update is called once per frame
	void Update () {

		transferTimer += Time.deltaTime;

		if (subTarget) {
			target = subTarget.transform.position;
		}

		if (transferTimer < GrowTime) {
			// Weight is 0 at time 0, 1 at GrowTime/2 and 0 again at GrowTime, so scale ends back
			// at TravelSize.
			x = Mathf.Lerp (TravelSize, GrowSize, (1 + Mathf.Cos (Mathf.PI * (1 - (2 * transferTimer) / GrowTime))) / 2);
			y = Mathf.Lerp (TravelSize, GrowSize, (1 + Mathf.Cos (Mathf.PI * (1 - (2 * transferTimer) / GrowTime))) / 2);
			transform.localScale = new Vector3 (scale.x * x, scale.y * y, transform.localScale.z);
		} else if (transferTimer > GrowTime && transferTimer < TransferTime + GrowTime) {
			// Zero means the start position is not captured yet; OnEnable clears it.
			if (startPos == Vector3.zero) {
				startPos = transform.position;
			}
			x = Mathf.Lerp (startPos.x, target.x, (1 + Mathf.Cos (Mathf.PI * (1 - ((transferTimer - GrowTime) / TransferTime)))) / 2);
			y = Mathf.Lerp (startPos.y, target.y, (1 + Mathf.Cos (Mathf.PI * (1 - ((transferTimer - GrowTime) / TransferTime)))) / 2);
			transform.position = new Vector3 (x, y, transform.position.z);
		}else if(transferTimer < ((GrowTime * 2) + TransferTime)){
			x = Mathf.Lerp (TravelSize, 4, (1 + Mathf.Cos (Mathf.PI * (1 - (2 * (transferTimer - TransferTime - GrowTime)) / GrowTime))) / 2);
			y = Mathf.Lerp (TravelSize, 4, (1 + Mathf.Cos (Mathf.PI * (1 - (2 * (transferTimer - TransferTime - GrowTime)) / GrowTime))) / 2);
			transform.localScale = new Vector3 (scale.x * x, scale.y * y, transform.localScale.z);
			transform.position = target;
		}else{
			if(subTarget){
				subTarget.GetComponent<SpriteRenderer> ().enabled = true;
			}
			gameObject.SetActive (false);
		}
		
	}

	void OnDisable(){
		transferTimer = 0;
	}
}
