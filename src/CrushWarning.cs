/*
 * Plays a pulsing warning over the level while LevelCrusher is in its Warning state. Child images
 * and text fade in, and this rect shrinks from the current crush fraction toward the next one;
 * each pulse restarts every WarningPulseTime with the warning sound. Outside Warning it mirrors
 * the crusher's level size and stays transparent. Its arrays and state come from
 * LevelCrusher.Instance, which that class sets in Awake before this Start runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class CrushWarning : MonoBehaviour {
    bool crushWarning;
    float[] waits;
    float[] crushes;
    public float WarningPulseTime;
    Image[] warningColors;
    RectTransform level;
    Vector2 currentSize;
    public float WarningAlpha;
    Text Warning;
    AudioSource warningSound;

    private float timeC;
    private bool warningStart;
    // Use this for initialization
    void Start () {
        warningSound = GetComponent<AudioSource>();
        Warning = GetComponentInChildren<Text>();
        level = GetComponent<RectTransform>();
        waits = LevelCrusher.Instance.Waits;
        crushes = LevelCrusher.Instance.Crushes;
        warningColors = transform.GetComponentsInChildren<Image>();
        timeC = 0;
        warningStart = false;
    }

    

    void Reset()
    {
        timeC = 0;
        warningStart = false;
    }

    // Update is called once per frame
    void Update () {
        if(LevelCrusher.Instance.CrushingState == LevelCrusher.CrushState.Warning)
        {
            if (timeC == 0)
            {
                warningSound.Play();
            }
            timeC += Time.deltaTime;
            if (timeC >= WarningPulseTime)
            {
                timeC = 0;
                level.sizeDelta = LevelCrusher.Instance.Level.sizeDelta;
                UpdateColour(0);
            }
            else
            {
                float pulse = timeC / WarningPulseTime;
                UpdateColour(pulse * WarningAlpha);
                // The first wait pulses from full size (1), later waits from the previous crush.
                // With WarningPulseTime 1 and timeC 0.5, crushes 0.8 then 0.6 give 0.7 of the
                // original size, and WarningAlpha 0.6 gives alpha 0.3.
                var current = LevelCrusher.Instance.CurrentWait == 0 ? 1 : crushes[LevelCrusher.Instance.CurrentWait-1];
                PulseIn(Mathf.Lerp(current, crushes[LevelCrusher.Instance.CurrentWait], timeC / WarningPulseTime));
            }
        }
        else
        {
            level.sizeDelta = LevelCrusher.Instance.Level.sizeDelta;
            currentSize = level.sizeDelta;
            timeC = 0;
            UpdateColour(0);
            
        }
    }


    void UpdateColour(float fraction)
    {
        for (int i=0; i<warningColors.Length; i++)
        {
            warningColors[i].color = new Color(warningColors[i].color.r, warningColors[i].color.g, warningColors[i].color.b, fraction);
        }

        // Text alpha is 80% of the images' alpha, so image alpha 0.3 shows text at 0.24.
        Warning.color = new Color(Warning.color.r, Warning.color.g, Warning.color.b, 0.8f*fraction);
    }

    void PulseIn(float fraction)
    {

        level.sizeDelta = new Vector2(LevelCrusher.Instance.OriginalSize.x * fraction, LevelCrusher.Instance.OriginalSize.y* fraction);
    }
}
