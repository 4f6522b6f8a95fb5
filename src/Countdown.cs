/*
 * Shows a 3-2-1 countdown each time the object is enabled, setting the text and calling
 * anim.Play(0) once a second.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class Countdown : MonoBehaviour
{
    public Text Number;
    public Animator anim;

    public Countdown() {

    }

    void OnEnable()
    {
        StartCoroutine(Countdown321());
    }

    // Update is called once per frame
    void Update()
    {

    }

    IEnumerator Countdown321()
    {
        Number.text = "3";
        anim.Play(0);

        yield return new WaitForSeconds(1);
        Number.text = "2";
        anim.Play(0);
        yield return new WaitForSeconds(1);
        Number.text = "1";
        anim.Play(0);
    }

    void OnDisable()
    {
        print("Disabling Countdown");
        // Ends a countdown cut short by disabling, so OnEnable restarts it from 3.
        StopAllCoroutines();
    }
}
