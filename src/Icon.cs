/*
 * Gives an icon a wandering motion around its parent's origin. RandomWalk starts a coroutine that
 * steers toward random targets inside a small square, picking a new one after each leg, for about
 * ten seconds of frame time. LateUpdate keeps the icon upright while it is parented.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using fentevo.Blockships.Entities;

public class Icon : MonoBehaviour {

    float time;
    Vector3 lastPos;
    Vector3 nextPos;
    float lerpTime;
    public float MoveSpeed;
    public float TurnSpeed;
    Vector3 direction;
    float angleTime;


    float range = 0.16f;
    float freq = 1;
    float duration = 10;

    // Use this for initialization
    void Start () {
		
	}
    void LateUpdate()
    {
        if (transform.parent)
        {
            transform.rotation = Quaternion.identity;
        }
    }

    public void RandomWalk()
    {
        StartCoroutine(rWalk());
    }

    IEnumerator rWalk()
    {

        time = 0;
        transform.localPosition = Vector3.zero;
        lastPos = Vector3.zero;

        // The first target must lie at least range (0.16) from the origin, so the first leg is
        // never trivially short.
        while(Vector3.Distance(lastPos, nextPos) < range)
        {
            nextPos = new Vector3(Random.Range(-range, range), Random.Range(-range, range), transform.localPosition.z);
        }

        float lastDist = 0;
        while (time < duration)
        {
            lastDist = Vector3.Distance(nextPos, transform.localPosition);
            direction = (nextPos - lastPos).normalized;
            // A leg lasts while the icon is no farther from the target than when the leg began;
            // once turning and overshoot carry it beyond that distance, a new target is chosen.
            while (Vector3.Distance(nextPos, transform.localPosition) <= lastDist)
            {
                MoveToward();
                time += Time.deltaTime;

                yield return new WaitForEndOfFrame();
            }

            lastPos = nextPos;
            // Each new target is more than range from the old one; duration is checked only
            // between legs.
            while (Vector3.Distance(nextPos, lastPos) <= range)
            {
                nextPos = new Vector3(Random.Range(-range, range), Random.Range(-range, range), transform.localPosition.z);
            }
            
        }
    }
    /// <summary>
    /// Kind and smooth interpolation between poistions
    /// 
    /// If this doesnt work random walk does a linear interpolation
    /// </summary>
    bool LerpPosition() {
        // wait without moving through Update
        lerpTime += Time.deltaTime;
        
        if (lerpTime >= freq)
        {
            lerpTime = freq;

        }
            


        // Smootherstep curve 6t^5 - 15t^4 + 10t^3: lerpTime 0.5 gives t 0.5, and lerpTime 1 gives
        // t 1.
        float t = Mathf.Pow(lerpTime, 3) * (lerpTime * (6f * lerpTime - 15f) + 10f);
        float x = Mathf.Lerp(transform.localPosition.x, nextPos.x, t);
        float y = Mathf.Lerp(transform.localPosition.y, nextPos.y, t);
        transform.localPosition = new Vector3(x, y, 0);

        if (lerpTime >= freq)
        {
            lerpTime = 0;
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Less cool interpolation between position, but still looks fine.
    /// </summary>
    void MoveToward() {

        lerpTime += Time.deltaTime;

        // Turns the heading toward the target by at most TurnSpeed times the frame time in
        // radians; a magnitude delta of 0 keeps it unit length.
        direction = Vector3.RotateTowards(direction, nextPos - transform.localPosition, Time.deltaTime*TurnSpeed, 0);

        var step = Time.deltaTime * MoveSpeed;
        transform.localPosition = (transform.localPosition+direction * step);
    }
}
