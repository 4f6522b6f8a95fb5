/*
 * Shakes the assigned camera by nudging its position along a random axis every 0.01 seconds: a
 * two-second shake when a player dies and a 0.3-second shake when a block dies. Each start call
 * schedules its own stop. Two counters track how many shakes of each kind are running. The game
 * camera's controller is reset only when both counters are at zero or below, so one shake ending
 * does not snap the camera back while another is still active.
 */
using UnityEngine;
using fentevo.Blockships.Controllers;

public class ScreenShake : MonoBehaviour {
	private Vector3 originalCameraPosition;
	public float shakeAmt;
	public Camera mainCamera;
	private int PlayShakes;
	private int BlockShakes;
	// Use this for initialization
	void Start () {
		// Seeds Unity's random generator from the clock; the cast keeps only the low 32 bits of
		// the tick count.
		Random.seed = (int)System.DateTime.Now.Ticks;
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    public void PlayerDies()
    {
        originalCameraPosition = mainCamera.transform.position;
        InvokeRepeating("PlayCameraShake", 0f, 0.01f);
        Invoke("StopPlayShaking", 2f);
        PlayShakes++;
    }

	public void BlockDies()
	{
        originalCameraPosition = mainCamera.transform.position;
        InvokeRepeating("CameraShake", 0f, 0.01f);
        Invoke("StopShaking", 0.3f);
        BlockShakes++;
	}

    void PlayCameraShake(){
        if(shakeAmt>0) 
        {
            // Offsets range from -shakeAmt to 3*shakeAmt; with shakeAmt 0.1, a roll of 0.5 gives
            // 0.1, so the player shake leans toward larger moves than the block shake.
            float quakeAmt = Random.value*shakeAmt*4 - shakeAmt;

            // The offset is added to the current position, so steps accumulate until the camera
            // controller's reset.
            Vector3 pp = mainCamera.transform.position; 
            int direction = Random.Range(0, 4);
            switch(direction){
                case 0:
                    pp.y += quakeAmt; 
                    break;
                case 1:
                    pp.x += quakeAmt; 
                    break;
                case 2:
                    pp.y -= quakeAmt; 
                    break;
                case 3:
                    pp.x -= quakeAmt; 
                    break;
            }

            mainCamera.transform.position = pp;
        }
    }

	void CameraShake()
	{
		if(shakeAmt>0) 
		{
			// This range is symmetric, from -shakeAmt to shakeAmt.
			float quakeAmt = Random.value*shakeAmt*2 - shakeAmt;

			Vector3 pp = mainCamera.transform.position; 
			int direction = Random.Range(0, 4);
			switch(direction){
				case 0:
					pp.y += quakeAmt; 
				    break;
				case 1:
					pp.x += quakeAmt; 
					break;
				case 2:
					pp.y -= quakeAmt; 
					break;
				case 3:
					pp.x -= quakeAmt; 
					break;
			}

			mainCamera.transform.position = pp;
		}
	}

	void StopShaking()
	{
		CancelInvoke("CameraShake");
        BlockShakes--;
        if (PlayShakes <= 0 && BlockShakes <= 0) {
            Singleton<GameController>.Instance.GameCam.GetComponent<CameraController>().Reset();
        }
	}

    void StopPlayShaking()
    {
        CancelInvoke("PlayCameraShake");
        PlayShakes--;
        if (PlayShakes <= 0 && BlockShakes <= 0) {
            Singleton<GameController>.Instance.GameCam.GetComponent<CameraController>().Reset();
        }
    }
}
