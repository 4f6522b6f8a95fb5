/*
 * Runs a step-by-step tutorial for one player's core during player selection. StartTutorial resets
 * all state and shows the first prompt. Each frame, Update checks the current step's goal and,
 * once it is met, starts DelayedNextStep on the GameController, which waits, advances tutorialStep
 * and calls NextStep to spawn that step's training blocks. The blocks sit in numbered slots, and
 * RespawnLostBlocks replaces any that disappear. Reset bumps a counter so that a step change still
 * waiting to run is dropped.
 */
namespace fentevo.Blockships.Controllers
{
    using fentevo.Blockships.Entities;
    using Rewired;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Keeps one tutorial run tied to TutCore, which must be assigned before Update does anything.
    /// The blockHolder and tutBlockTypes arrays only exist after Reset (called by StartTutorial)
    /// has run.
    /// </summary>
    public class TutorialController : MonoBehaviour
    {
        /// <summary>
        /// tutorialStep runs from 0 to 5 and picks the branch in both Update and NextStep. Only
        /// DelayedNextStep increments it, and Reset sets it back to 0.
        /// </summary>
        private int tutorialStep = 0, completedStep = 0;

        public bool TutorialComplete { get; private set; }
        public GameObject LeftStick, Detach;
        private Core playerCore;
        public float StickXOffset;
        /// <summary>
        /// Slots for the tutorial's training blocks, indexed the same way as tutBlockTypes. A slot
        /// holding this controller's own gameObject means a spawn was requested but the block has
        /// not been handed back yet.
        /// </summary>
        private GameObject[] blockHolder;
        /// <summary>
        /// Block type to keep alive in each slot, with -1 meaning the slot is not maintained. Reset
        /// overwrites any values set from outside with an array of the same length as blockHolder,
        /// filled with -1.
        /// </summary>
        public int[] tutBlockTypes;
        public Core TutCore;
        /// <summary>
        /// attached is shared by steps 1, 2 and 4 to record whether that step's block is currently
        /// parented. NextStep clears it when it spawns the blocks for steps 2, 3 and 4.
        /// </summary>
        private bool sticked, attached = false, firedGun = false;
        private int children = 0;
        private Animator gunAnimator;
        /// <summary>
        /// delayedNextStep is true while a step change is waiting, which stops Update from starting
        /// another one. skip stays set until Reset, so every later step advances on its own.
        /// </summary>
        private bool delayedNextStep = false, skip = false;
        private int blocksHit = 0;
        private GameObject tutorialObject;
        public Action<int, string, bool> Ready;
        /// <summary>
        /// reset blocks NextStep and new delayed step changes until StartTutorial clears it. resets
        /// counts Reset calls so that a waiting DelayedNextStep can tell a reset happened during
        /// its wait.
        /// </summary>
        private bool reset = false;
        private int resets = 0;


        public void Start()
        {

        }


        private void Update()
        {

            // Goals are only checked during player selection and never while a step change is
            // waiting.
            if (!delayedNextStep && TutCore && Singleton<GameController>.Instance.GameState == GameState.PlayerSelect)
            {
                // Brings the tutorial player back through the GameController when its core is
                // inactive.
                if (!TutCore.gameObject.activeInHierarchy)
                {
                    Singleton<GameController>.Instance.InstantiatePlayer(TutCore.PlayerId);
                }
                // Replaces lost blocks every frame before the goals are checked, so a step's goal
                // always has a block to act on.
                RespawnLostBlocks(tutorialStep);
                if (!TutorialComplete)
                {

                    switch (tutorialStep)
                    {
                        
                        // Step 0 is done once the core moves faster than 1 unit per second.
                        // sticked makes sure the step change is queued only once.
                        case 0:

                            if (skip)
                            {
                                Singleton<GameController>.Instance.StartCoroutine(DelayedNextStep(0));
                            }

                            else if(!sticked)
                            {

                                if (Mathf.Abs(TutCore.GetComponent<Rigidbody2D>().velocity.magnitude) > 1)
                                {
                                    sticked = true;
                                    Singleton<GameController>.Instance.StartCoroutine(DelayedNextStep(1));
                                }
                            }
                        
                        
                        break;

                        //Pickup a core
                        case 1:

                            if (skip)
                            {
                                // When skipping, the core block's Tutorial marker is hidden so it
                                // does not stay on screen after the step ends.
                                if (blockHolder[0] != null)
                                {
                                    var block = blockHolder[0].GetComponent<Block>();
                                    if (block)
                                    {
                                        block.Selected.transform.FindChild("Tutorial").gameObject.SetActive(false);
                                    }
                                    Singleton<GameController>.Instance.StartCoroutine(DelayedNextStep(1));
                                }
                                Singleton<GameController>.Instance.StartCoroutine(DelayedNextStep(0));
                            }

                            else if (blockHolder[0] != null && blockHolder[0] != this.gameObject )
                            {
                                // Step 1 needs two events in order: the spawned core gains a
                                // parent (attached), then loses it (detached). Only the detach
                                // starts the step change, after 1 second.
                                if (!attached && blockHolder[0].transform.parent)
                                {
                                    attached = true;
                                    blockHolder[0].GetComponent<Block>().Selected.transform.FindChild("Tutorial").gameObject.SetActive(true);

                                    Debug.Log("Attached!");
                                }
                                if (attached)
                                {
                                    if (blockHolder[0].transform.parent == null)
                                    {
                                        attached = false;
                                        Debug.Log("Detached!");
                                        blockHolder[0].GetComponent<Block>().Selected.transform.FindChild("Tutorial").gameObject.SetActive(false);
                                        Singleton<GameController>.Instance.StartCoroutine(DelayedNextStep(1));
                                    }
                                }
                            }

                            break;

                        //ATTACH PLUG
                        case 2:


                            if (skip)
                            {
                                if (blockHolder[1] != null)
                                {
                                    var gun = blockHolder[1].GetComponent<Gun>();
                                    if (gun)
                                    {
                                        gun.transform.FindChild("Tutorial").gameObject.SetActive(false);
                                    }
                                }
                                Singleton<GameController>.Instance.StartCoroutine(DelayedNextStep(0));
                            }

                            else if (blockHolder[1] != null && blockHolder[1] != this.gameObject)
                            {
                                // Step 2 shows the Tutorial marker on the plug's Gun while the
                                // plug is parented.
                                if (!attached && blockHolder[1].transform.parent)
                                {
                                    var gun = blockHolder[1].GetComponent<Gun>();
                                    if (gun)
                                    {
                                        gun.transform.FindChild("Tutorial").gameObject.SetActive(true);
                                    }
                                    attached = true;
                                    Debug.Log("Attached!");
                                }
                                if (attached)
                                {
                                    if (blockHolder[1].transform.parent == null)
                                    {
                                        attached = false;
                                        Debug.Log("Detached!");
                                        var gun = blockHolder[1].GetComponent<Gun>();
                                        if (gun)
                                        {
                                            gun.transform.FindChild("Tutorial").gameObject.SetActive(false);
                                        }
                                    }
                                    // While the plug counts as attached, pressing FIRE once on the
                                    // tutorial player's Rewired input ends step 2. Detaching alone
                                    // only hides the marker. GetButtonDown is true only on the
                                    // frame the button goes down.
                                    if (!firedGun)
                                    {

                                        if (ReInput.players.GetPlayer(TutCore.PlayerId).GetButtonDown("FIRE"))
                                        {
                                            Debug.Log("FIRE");
                                            firedGun = true;
                                            var gun = blockHolder[1].GetComponent<Gun>();
                                            if (gun)
                                            {
                                                gun.transform.FindChild("Tutorial").gameObject.SetActive(false);
                                            }
                                            Singleton<GameController>.Instance.StartCoroutine(DelayedNextStep(1));
                                        }
                                    }
                                }
                            }

                            break;

                        //ATTACH MORE BLOCKS
                        case 3:
                            // Counts Block components anywhere under the tutorial core. This count
                            // is how step 3 measures what has been built.
                            int i = TutCore.gameObject.GetComponentsInChildren<Block>().Length;

                            if (skip)
                            {
                        
                                Singleton<GameController>.Instance.StartCoroutine(DelayedNextStep(0));
                            }

                            
                            else if (children < i)
                            {

                                Debug.Log("Kids" + i);
                                children = i;
                                Debug.Log(i);

                                // children keeps the highest count seen so far, so a frame is only
                                // logged when the count goes up. For example, counts of 2, 3 and
                                // then 4 queue the step change with a 2.5 second delay on reaching
                                // 4.
                                if (children >= 4)
                                {
                                    Debug.Log("Nxt");
                                    Singleton<GameController>.Instance.StartCoroutine(DelayedNextStep(2.5f));
                                }
                            }
                        break;

                        case 4:
                        
                        
                            if (skip)
                            {

                                Singleton<GameController>.Instance.StartCoroutine(DelayedNextStep(0));
                            }


                            else if (blockHolder[4] != null && blockHolder[4] != this.gameObject)
                            {
                                // Step 4 ends after 1 second once the power block is parented and
                                // has at least one child transform of its own. "Attached Power" is
                                // logged on every frame the block stays parented.
                                if (blockHolder[4].transform.parent)
                                {
                                    Debug.Log("Attached Power");
                                    
                                    if (!attached)
                                    {
                                        if (blockHolder[4].transform.childCount > 0)
                                        {
                                            attached = true;
                                            Debug.Log("Power HasChildren!");
                                            Singleton<GameController>.Instance.StartCoroutine(DelayedNextStep(1));
                                        }
                                       
                                       
                                    }
                                    
                                }

                            
                            }
                        break;

                        case 5:
                        break;

                        default:
                        break;

                    }
                }
            }
            
        }

        // If the player accidentally destroys a block put a new one in its place
        private void RespawnLostBlocks(int step)
        {
            // Walks every slot. Slots whose type is -1 are ignored, so only blocks that NextStep
            // registered are kept alive.
            for (int i = 0; i < blockHolder.Length; i++)
            {
                if (tutBlockTypes[i] != -1)
                {
                    // The implicit bool test on a Unity object catches both empty and destroyed
                    // slots. A slot that still holds this controller's own placeholder counts as
                    // present, because this object is active while Update runs, so a block is
                    // never requested twice while the first request is pending.
                    if (blockHolder[i] == false || !blockHolder[i].gameObject.activeInHierarchy)
                    {
                        SpawnBlock(tutBlockTypes[i], i);
                    }
                }
            }
        }

        // Starts the tutorial
        public void StartTutorial()
        {
            // Reset sets reset to true to cancel pending work, so it has to be cleared again here
            // or NextStep would return at once.
            Reset();
            reset = false;
            NextStep();
        }

        // Spawns the blocks and instructions needed for the current step
        private void NextStep()
        {
            // Nothing is spawned while the tutorial is reset and not yet restarted.
            if (reset) { return; }


            if (!TutorialComplete)
            {
                switch (tutorialStep)
                {

                    case 0:
                        // Puts the left-stick prompt 2 units beside the core: to the right for odd
                        // player ids and to the left for even ones. For example, PlayerId 3 gives
                        // an x offset of +2.
                        tutorialObject = (GameObject) Instantiate(Resources.Load("Controls/Left Stick"), TutCore.transform.position + new Vector3(TutCore.PlayerId % 2 > 0 ? 2 : -2, 0, 0), TutCore.transform.rotation);
                        break;

                    //spawn new Core
                    case 1:
                        // Writing the type before spawning makes RespawnLostBlocks keep replacing
                        // this core from now on.
                        tutBlockTypes[0] = (int)Block.Type.CORE;
                        SpawnBlock((int)Block.Type.CORE, 0);
                    break;

                    //Spawn new Plug
                    case 2:
                        // Clearing the slot and attached first means that a plug left over from an
                        // earlier run cannot count as this step's attach.
                        blockHolder[1] = null ;
                        attached = false;
                        tutBlockTypes[1] = (int)Block.Type.PLUG;  
                        SpawnBlock((int)Block.Type.PLUG, 1);
                    break;

                    //Spawn two more blocks
                    case 3:
                        // Step 3 fills slots 2 and 3 with a core and a plug, which gives the
                        // player blocks for reaching the count of 4 under their core.
                        blockHolder[3] = null;
                        blockHolder[2] = null;
                        attached = false;
                        tutBlockTypes[2] = (int)Block.Type.CORE;
                        tutBlockTypes[3] = (int)Block.Type.PLUG;
                        SpawnBlock((int) Block.Type.CORE, 2);
                        SpawnBlock((int)Block.Type.PLUG, 3);
                    break;

                    //Spawn new block
                    case 4:
                        blockHolder[4] = null;
                        tutBlockTypes[4] = (int)Block.Type.POWER;
                        attached = false;
                        SpawnBlock((int)Block.Type.POWER, 4);
                    break;


                    //Tutorial finished, but leave activated so player can still use left shoulder button
                    case 5:
                        // Setting this stops Update from checking goals, but blocks whose slot
                        // types are set are still respawned.
                        TutorialComplete = true;
                        
                    break;
                    default:
                    break;
                }

            }
        }


        // Makes every remaining step advance straight away
        public void Skip()
        {
            // Each step that Update checks next sees skip, starts a step change with no delay and
            // so advances at the end of a frame. The run carries on until step 5 sets
            // TutorialComplete. The on-screen prompt is destroyed right away.
            skip = true;
            Destroy(tutorialObject);
        }


        // for steps where players react to prompts delay before progressing onto the next step
        IEnumerator DelayedNextStep(float delay)
        {
            // A step change requested while the tutorial is reset does nothing at all.
            if(!reset)
            {
                // Remembers the reset count at the start so that a Reset during the wait can be
                // noticed afterwards.
                int run = resets;
                delayedNextStep = true;
                // A delay of 0 still waits until the end of the frame instead of advancing at
                // once.
                if (delay > 0)
                {
                    yield return new WaitForSeconds(delay);
                }
                else
                {
                    yield return new WaitForEndOfFrame();
                }
                // A Reset during the wait drops this step, even when the tutorial has started
                // again.
                if (run != resets) { yield break; }
                // Removes the step 0 prompt before moving on, so it does not stay past its step.
                Destroy(tutorialObject);
                tutorialStep++;
                NextStep();
                

                delayedNextStep = false;
            }

        }


        // Returns all the tutorial variables to their starting values
        public void Reset()
        {
            children = 0;
            // Setting reset and raising resets together both stops new step changes and makes any
            // change already waiting give up.
            reset = true;
            resets++;
            delayedNextStep = false;
            sticked = false;
            blocksHit = 0;
           
            TutorialComplete = false;
            skip = false;
            tutorialStep = 0;
            firedGun = false;
            attached = false;
            // Ten slots are allocated, although the steps in NextStep only use slots 0 to 4.
            // Replacing the arrays also forgets the blocks that were tracked before, so they are
            // no longer respawned.
            blockHolder = new GameObject[10];
            tutBlockTypes = new int[blockHolder.Length];
            Destroy(tutorialObject);
            // Every slot starts at -1 (not maintained) and empty, so RespawnLostBlocks does
            // nothing until NextStep registers a type.
            for (int i = 0; i < tutBlockTypes.Length; i++)
            {
                tutBlockTypes[i] = -1;
            }
            for (int i = 0; i < blockHolder.Length; i++)
            {
                blockHolder[i] = null;
            }

        }


        // wrapper for the game controller instantiate training block
        // sets up the training block so the tut controller tracks it during tutorial steps
        private void SpawnBlock(int type, int holderPosition)
        {
            // Uses this controller's own gameObject as a placeholder until the real block is
            // handed back. The goal checks skip any slot holding it, and RespawnLostBlocks treats
            // it as present.
            blockHolder[holderPosition] = this.gameObject;
            // The callback captures holderPosition, so the training block that comes back is
            // stored in the slot it was requested for, even if other spawns are pending at the
            // same time.
            Singleton<GameController>.Instance.InstantiateTrainingBlock(TutCore.PlayerId, type, act => { blockHolder[holderPosition] = act; }); ;
        }


    }
}
