/*
 * Runs the join-and-ready lobby for up to four players. A Rewired player presses Start to join,
 * which spawns their ship and starts a per-player tutorial, then presses Start again to skip the
 * tutorial and get ready. Button 6 steps back from ready or leaves. Each slot panel's "Button 1",
 * "Button 2" and "Button 3" children are toggled to show its state. When every active player is
 * ready and at least two are active, a four-second countdown hands over to the game controller;
 * OnEnable builds a cross of pooled grey blocks and OnDisable tears it down.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using fentevo.Blockships.Entities;
using fentevo.Utils;
using fentevo.Blockships.Controllers;
using Rewired;


namespace fentevo.Blockships.Controllers
{
    public class PlayerSelect : MonoBehaviour
    {
        public GameObject Countdown = null;
        List<Block> HwallList;
        List<Block> VwallList;
        public GameObject[] Players;
        [System.NonSerialized]
        private bool initialized;
        private IList<Player> RWPlayers;
        public int NumberOfPlayers = 4;
        /// <summary>
        /// Per-slot debounce flag, set for half a second after a player leaves so button 6 cannot
        /// act on that slot again at once.
        /// </summary>
        private bool[] inputWait = new bool[4];
        /// <summary>
        /// Marks that a slot's finished tutorial has already been turned into the not-ready state,
        /// so ReadyPlayer(i, false) runs once per completion rather than every frame.
        /// </summary>
        private bool[] once = new bool[4];
        public int Height;
        public int Width;
        /// <summary>
        /// Handle of the running countdown coroutine; null means none is running, and Update checks
        /// this before starting another.
        /// </summary>
        IEnumerator countDown = null;
        private bool stop;

        public int TutorialSteps; //Number of steps we need to take to complete the tutorial
        private bool[] PlayersReady = new bool[4];
        public GameObject[] TrainingBlocks;
        TutorialController[] TutorialControllers;

        private void Initialize()
        {
            // Deferred to the first Update after Rewired reports ready, since the player list
            // comes from ReInput.
            RWPlayers = ReInput.players.GetPlayers(false);
            initialized = true;
        }

        public void Awake()
        {
            Players = new GameObject[NumberOfPlayers];
            for (int i = 0; i < NumberOfPlayers; i++)
            {
                // Slot panels are looked up by name, "P1" through "P4" for zero-based index 0 to
                // 3.
                Players[i] = GameObject.Find("P" + PlayerNumber(i));
            }
            TutorialControllers = new TutorialController[NumberOfPlayers];

            for (int i = 0; i < TutorialControllers.Length; i++) {
                // Adds one tutorial component per slot, then rereads every attached one, so array
                // index matches slot only if none was already on this object.
                this.gameObject.AddComponent<TutorialController>();
            }

            TutorialControllers = this.GetComponents<TutorialController>();
        }

        public void OnEnable()
        {
            // Print all attached Joysticks and if they are assigned to Rewired
            Debug.Log("Rewired found " + ReInput.controllers.joystickCount + " joysticks attached.");
            for (int i = 0; i < ReInput.controllers.joystickCount; i++)
            {
                Joystick j = ReInput.controllers.Joysticks[i];
                Debug.Log("[" + i + "] Joystick: " + j.name + "\nHardware Name: " + j.hardwareName + "\nIs Recognized: " + (j.hardwareTypeGuid != System.Guid.Empty ? "Yes" : "No") + "\nIs Assigned: " + (ReInput.controllers.IsControllerAssigned(j.type, j) ? "Yes" : "No"));
            }

            // print player maps
            foreach (Player player in ReInput.players.Players)
            {
                Debug.Log("PlayerId = " + player.id + " is assigned " + player.controllers.joystickCount + " joysticks.");
                foreach (Joystick j in player.controllers.Joysticks)
                {
                    Debug.Log("Joystick: " + j.name + "\nIs Recognized: " + (j.hardwareTypeGuid != System.Guid.Empty ? "Yes" : "No"));
                    foreach (ControllerMap map in player.controllers.maps.GetMaps(j.type, j.id))
                    {
                        Debug.Log("Controller Map:\n" + "Category = " + ReInput.mapping.GetMapCategory(map.categoryId).name + "\nLayout = " + ReInput.mapping.GetJoystickLayout(map.layoutId).name + "\nenabled = " + map.enabled);
                        foreach (ActionElementMap aem in map.GetElementMaps())
                        {
                            InputAction action = ReInput.mapping.GetAction(aem.actionId);
                            if (action == null) continue;
                            Debug.Log("Action \"" + action.name + "\" is bound to \"" + aem.elementIdentifierName);
                        }
                    }
                }
            }

            // Each re-enable returns all tutorials to a disabled, reset state and every slot to
            // unjoined, so a second visit to the lobby starts from scratch.
            foreach (TutorialController tutor in TutorialControllers) {
                tutor.enabled = false;
                tutor.Reset();
            }

            for (int i = 0; i < NumberOfPlayers; i++)
            {
                Players[i].transform.Find("Button 1").gameObject.SetActive(true);
                Players[i].transform.Find("Button 2").gameObject.SetActive(false);
                Players[i].transform.Find("Button 3").gameObject.SetActive(false);
                once[i] = false;
                inputWait[i] = false;
                PlayersReady[i] = false;
            }
            CreateWalls();
        }

        private void OnDisable()
        {
            DestroyWalls();
            foreach (TutorialController tutor in TutorialControllers) {
                tutor.enabled = false;
                tutor.Reset();
            }
        }

        public void CreateWalls()
        {
            HwallList = new List<Block>();
            VwallList = new List<Block>();
            // Lays blocks 0.32 apart along y = 0 for i from -Width to Width - 1; with Width 3 that
            // is six blocks at x = -0.96 to 0.64.
            for (int i = -Width; i < Width; i++)
            {
                GameObject g = Singleton<ObjectPoolManager>.Instance.SpawnObject(Singleton<GameController>.Instance.PooledGreyBlock.name, new Vector3(i * 0.32f, 0, 0), this.transform.rotation);
                HwallList.Add(g.GetComponent<Block>());
            }
            for (int i = -Height; i < Height; i++)
            {
                // The vertical arm runs along x = 0 the same way, so the two lines cross at the
                // origin and each list holds a block there.
                GameObject g = Singleton<ObjectPoolManager>.Instance.SpawnObject(Singleton<GameController>.Instance.PooledGreyBlock.name, new Vector3(0, i * 0.32f, 0), this.transform.rotation);
                VwallList.Add(g.GetComponent<Block>());
            }
        }

        private int PlayerNumber(int player)
        {
            return player + 1;
        }

        // Update is called once per frame
        void Update()
        {
            if (!ReInput.isReady) return;

            if (!initialized) Initialize();

            // Assumes at least four Rewired players and four tutorial controllers, since both are
            // indexed up to 3 whatever NumberOfPlayers is.
            for (int i = 0; i < 4; i++)
            {

                // A tutorial that finishes on its own moves the slot to the not-ready state;
                // getting ready still needs another Start press.
                if (!once[i] && TutorialControllers[i].TutorialComplete) {
                    once[i] = true;
                    ReadyPlayer(i, false);
                }
                if (RWPlayers[i].GetButtonDown(Controls.Start) == true)
                {
                    // The game controller's status decides what this press does: -1 and 0 do
                    // nothing here, 1 joins the player, and 2 skips the tutorial and tries to
                    // ready them.
                    int status = Singleton<GameController>.Instance.AddPlayer(i);
                    if(Singleton<GameController>.Instance.DebugLogging)
                        Debug.Log("FF "+this.PlayerNumber(i)+" Status "+status);
                    switch (status)
                    {
                        case -1:
                            break;
                        case 0:
                            break;
                        case 1:
                            AddPlayer(i);
                            // A newly joined player is not ready, so any running countdown is
                            // cancelled.
                            StopCountdown();
                            break;
                        case 2:
                            TutorialControllers[i].Skip();
                            if (TutorialControllers[i].TutorialComplete) {
                                ReadyPlayer(i, true);
                                bool start = true;
                                int count = 0;

                                // Counts active slots and stops at the first active one that is
                                // not ready; with slots 0 and 2 active and both ready, start stays
                                // true and count is 2, so the countdown begins.
                                for (int j = 0; j < PlayersReady.Length; j++) {
                                    if (Singleton<GameController>.Instance.ActivePlayers[j]) {
                                        count++;
                                        if (!PlayersReady[j]) {
                                            start = false;
                                            StopCountdown();
                                            break;
                                        }
                                    }
                                }

                                // At least two active players are needed, and the null check keeps
                                // a repeated press from starting a second countdown.
                                if (start && count > 1 && countDown == null) {
                                    countDown = StartGameCountdown();
                                    StartCoroutine(countDown);
                                }
                            }
			    break;
                    }
                }
                // Select on a ready player only takes back the ready state; on one who is not
                // ready it removes them from the lobby.
                if (RWPlayers[i].GetButtonDown(6) == true && inputWait[i] == false)
                {            
                    if (PlayersReady[i]) {
                        StopCountdown();
                        ReadyPlayer(i, false);
                    } else {
                        RemovePlayer(i);
                        TutorialControllers[i].Reset();
                        if(Singleton<GameController>.Instance.DebugLogging)
                            Debug.Log("Remove P" + PlayerNumber(i));
                        StartCoroutine(InputWait(i));
                        Singleton<GameController>.Instance.DestroyTrainingBlocks(i);
						StopCountdown();
                        // When GameController.RemovePlayer returns false, control goes back to the
                        // start menu.
                        if (!Singleton<GameController>.Instance.RemovePlayer(i)) {
                            Singleton<GameController>.Instance.StartMenu();
                        }
                    }

                }
            }
        }

        IEnumerator InputWait(int i)
        {
            inputWait[i] = true;
            yield return new WaitForSeconds(0.5f);
            inputWait[i] = false;
        }

        /// <summary>
        /// After four seconds, unless stop is set, hides the countdown and deactivates the whole
        /// lobby hierarchy, which fires OnDisable and removes the walls, then starts the game.
        /// </summary>
        IEnumerator StartGameCountdown()
        {
            stop = false;
            Countdown.SetActive(true);
            yield return new WaitForSeconds(4);
            if (!stop)
            {
                Countdown.SetActive(false);
                this.transform.root.gameObject.SetActive(false);
                stop = false;
                Singleton<GameController>.Instance.StartGame();
            }
        }

        /// <summary>
        /// Does nothing when no countdown is running, so every state change can call it.
        /// </summary>
        void StopCountdown()
        {
            if (countDown != null)
            {
                StopCoroutine(countDown);
                Countdown.SetActive(false);
                countDown = null;
            }
        }

        /// <summary>
        /// Button 1 is left untouched; only the not-ready and ready markers swap.
        /// </summary>
        void ReadyPlayer(int playerNum, bool ready)
        {
            PlayersReady[playerNum] = ready;
            Players[playerNum].transform.Find("Button 2").gameObject.SetActive(!ready);
            Players[playerNum].transform.Find("Button 3").gameObject.SetActive(ready);
        }

        void RemovePlayer(int playerNum)
        {
            TutorialControllers[playerNum].enabled = false;
            Players[playerNum].transform.Find("Button 1").gameObject.SetActive(true);
            Players[playerNum].transform.Find("Button 2").gameObject.SetActive(false);
            Players[playerNum].transform.Find("Button 3").gameObject.SetActive(false);
        }
        void AddPlayer(int playerNum)
        {
            // Spawns the ship and its training blocks first, then gives the tutorial the player's
            // Core and starts it.
            Singleton<GameController>.Instance.InstantiatePlayer(playerNum);
            Singleton<GameController>.Instance.InitTrainingBlocks(playerNum);
            Core player = Singleton<GameController>.Instance.GetPlayer(playerNum);
            TutorialControllers[playerNum].TutCore = player;
            TutorialControllers[playerNum].enabled = true;
            TutorialControllers[playerNum].StartTutorial();

            if(Singleton<GameController>.Instance.DebugLogging)
                Debug.Log(Players[playerNum]);
            Players[playerNum].transform.Find("Button 1").gameObject.SetActive(false);
        }

        public void Dest(List<Block> ToKill)
        {
            // Kills pairs from both ends inward with 0.01 s more delay per step; six blocks die as
            // pairs (0,5), (1,4), (2,3) at 0, 0.01 and 0.02 s, so the line collapses toward its
            // centre.
            for (int i = 0; i < ToKill.Count / 2; i++)
            {
                ToKill[i]._DieAfter(-1, 0.01f * i);
                ToKill[ToKill.Count - (i + 1)]._DieAfter(-1, 0.01f * i);
            }
        }

        public void DestroyWalls()
        {
            Dest(VwallList);
            Dest(HwallList);
        }

        void TutorialStep(int playerNum) { 
        
        }
    }
}
