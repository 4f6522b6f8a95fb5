/*
 * Swaps this object between two fixed positions forever. After each swap it lets the attached
 * lightning bolt run with ManualMode off for LightningTime, then switches ManualMode back on for
 * the rest of the hold.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using fentevo.Utils;

using DigitalRuby.LightningBolt;

public class BlockSparksTest : MonoBehaviour {

    public Vector3 Position1;
    public Vector3 Position2;
    public float MoveTime;
    public float LightningTime;

    public GameObject Lightning;

    // Use this for initialization
    void Start () {
        StartCoroutine(MoveLeftRight());
	}
	
	// Update is called once per frame
	void Update () {
       
		
	}

    /// <summary>
    /// With MoveTime 2 and LightningTime 0.5, each position is held 2 seconds: ManualMode is off
    /// for the first 0.5 and on for the remaining 1.5, so a full left-right cycle takes 4 seconds.
    /// </summary>
    IEnumerator MoveLeftRight()
    {
        while(true)
        {
            transform.position = Position1;
            Lightning.GetComponent<LightningBoltScript>().ManualMode = false;
            yield return new WaitForSeconds(LightningTime);
            Lightning.GetComponent<LightningBoltScript>().ManualMode = true;
            yield return new WaitForSeconds(MoveTime - LightningTime);
            transform.position = Position2;
            Lightning.GetComponent<LightningBoltScript>().ManualMode = false;
            yield return new WaitForSeconds(LightningTime);
            Lightning.GetComponent<LightningBoltScript>().ManualMode = true;
            yield return new WaitForSeconds(MoveTime - LightningTime);

        }
    }
}
