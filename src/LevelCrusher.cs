/*
 * Shrinks the level rect in scheduled steps during battle. Update runs a state machine: it waits
 * Waits[i] seconds, warns for WarningTime, then eases the size from the previous crush fraction
 * down to Crushes[i] over TimeToCrush and moves on to the next entry. Uncrush grows the rect back
 * to full size, and Reset restarts the schedule. The state, level rect and original size are
 * exposed through the static Instance set in Awake.
 */
using UnityEngine;
using UnityEngine.UI;
using fentevo.Blockships.Controllers;

public class LevelCrusher : MonoBehaviour {


    RectTransform level;
    Vector2 originalSize;
    public float TimeToCrush;
    public float TimeToUncrush;
    float timeC;
    public static LevelCrusher Instance;
    bool waiting;
    public float CrushAfter;
    public float CrushMin;
    /// <summary>
    /// Per-step schedule: Waits[i] is seconds of waiting before step i, and Crushes[i] is the
    /// fraction of the original size that step ends at; Crushes needs at least as many entries as
    /// Waits.
    /// </summary>
    public float[] Waits;
    public float[] Crushes;
    int currentWait;
    public float WarningTime;
    AudioSource crusherSound;
    float waited;

    [System.Serializable]
    public enum CrushState
    {
        Waiting,
        Crushing,
        Warning,
        Open
    }

    CrushState crushState;

    Animator[] wallAnimators;
   

    public RectTransform Level
    {
        get { return level; }
    }

    public Vector2 OriginalSize
    {
        get
        {
            return originalSize;
        }

        private set
        {
            originalSize = value;
        }
    }

  

    public int CurrentWait
    {
        get { return currentWait;  }
    }

    public CrushState CrushingState
    {
        get { return crushState; }
    }

	// Use this for initialization
	void Awake () {
        crusherSound = GetComponent<AudioSource>();
        wallAnimators = transform.GetComponentsInChildren<Animator>();
        Instance = this;
        level = GetComponent<RectTransform>();
        OriginalSize = new Vector2(level.sizeDelta.x, level.sizeDelta.y);
        Reset();
    }

    /// <summary>
    /// All wall animators get the same State integer: 1 alongside Waiting and Open, 2 for Warning,
    /// 3 for Crushing.
    /// </summary>
    void SetAnimState(int state)
    {
        foreach(Animator anim in wallAnimators)
        {
            anim.SetInteger("State", state);
        }
    }

    public void Reset()
    {
        SetAnimState(1);
        waited = 0;
        currentWait = 0;
        crushState = CrushState.Waiting;
        timeC = 0;
    }

    // Update is called once per frame
    void Update () {
        // Waiting counts only during battle and stops once every Waits entry has been used.
        if(Singleton<GameController>.Instance.GameState == GameState.Battle && (crushState == CrushState.Waiting || crushState == CrushState.Warning) && currentWait < Waits.Length)
        {
            waited += Time.deltaTime;
            if(waited >= Waits[currentWait])
            {
                crushState = CrushState.Warning;
                SetAnimState(2);
                // With Waits[0] 5 and WarningTime 2, the warning starts after 5 seconds and
                // crushing after 7. Waited is zeroed here and not advanced while crushing, so the
                // next wait counts from the end of this crush.
                if(waited >= Waits[currentWait]+WarningTime)
                {
                    crushState = CrushState.Crushing;
                    SetAnimState(3);
                    waited = 0;
                }
            }
        }
        else if (Singleton<GameController>.Instance.GameState == GameState.Battle && crushState == CrushState.Crushing)
        {
                if(!crusherSound.isPlaying)
                    crusherSound.Play();

                    
                    timeC += Time.deltaTime;
                    // The first step starts from full size, later steps from the previous target.
                    // With Crushes 0.8 then 0.6, TimeToCrush 2 and timeC 1, the size is 0.7 of the
                    // original.
                    float current = currentWait == 0 ? 1 : Crushes[currentWait - 1];

                    ShrinkX(Mathf.Lerp(current, Crushes[currentWait], timeC / TimeToCrush));
               
        }
        else if(crushState == CrushState.Open)
        {
            SetAnimState(1);
            timeC += Time.deltaTime;
            float current = currentWait == 0 ? 1 : Crushes[currentWait - 1];

            // Open runs in any game state and starts from the last completed crush, since
            // currentWait was already advanced past it.
            UncrushMe(Mathf.Lerp(current, 1, timeC / TimeToCrush));
        }

    }   

    void ShrinkX(float fraction)
    {
        // Reaching the target sets that size and ends this crush. The state returns to Waiting for
        // the next entry and the clock is cleared.
        if(fraction <= Crushes[currentWait])
        {
            fraction = Crushes[currentWait];
            level.sizeDelta = new Vector2(originalSize.x * fraction, originalSize.y * fraction);
            crushState = CrushState.Waiting;
            currentWait++;
            SetAnimState(1);
            timeC = 0;
        }
        else
        {
            level.sizeDelta = new Vector2(originalSize.x * fraction, originalSize.y * fraction);
            
        }
    }

    public void Uncrush()
    {
        crushState = CrushState.Open;
        timeC = 0;
    }

    void UncrushMe(float fraction)
    {
        // Once full size is reached, Reset clears the schedule, so crushing begins again from the
        // first Waits entry.
        if(fraction >= 1)
        {
            fraction = 1;
            level.sizeDelta = new Vector2(originalSize.x * fraction, originalSize.y * fraction);
            Reset();
        }
        else
        {
            level.sizeDelta = new Vector2(originalSize.x * fraction, originalSize.y * fraction);

        }
    }
}
