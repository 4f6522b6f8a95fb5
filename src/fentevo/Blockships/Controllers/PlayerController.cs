using UnityEngine;
using System;
using Rewired;
using Svelto.Communication.SignalChain;
using fentevo.Utils;
using fentevo.Blockships.Entities;
using fentevo.Blockships.Behaviors;
using fentevo.Blockships.Utils;

//namespace for controllers, dependencies will go here
namespace fentevo.Blockships.Controllers
{
    /// <summary>
    /// Handles player movement.
    /// </summary>
    public class PlayerController : CoreController {
        // Public Members

        // Private Members
        private float MoveForce;
        private float MaxSpeed;
        // cached core
        private Core _core;

        /// <summary>
        /// Signal chain so we can send messages to a component on this object.
        /// </summary>
        private SignalChain _chain;

        private string _left;
        private string _right;
        private string _up;
        private string _down;
        private string _fire;
        private string _release;
        private string _horizontal;
        private string _vertical;
        private string _start;
        private string _select;

        private float _fixedSpeed;
        private float _fixFactor;
        // Rewired Player
        private Player player;
        public int RWPlayerId = 0; // The Rewired player id of this character
        [NonSerialized]
        private bool initialized;

        // container for current velocity
        private Vector2 currentVel;

        // cached constants
        private static string _fireMessage = "_FIRE";
        private static string _releaseBlockMessage = "_RELEASE_BLOCK";

        /// <summary>
        /// Called when the level is loaded.
        /// </summary>
        public void Awake() {
        }

        private void Initialize() {
        }

        // Use this for initialization
        void Start(){
        }

        /// <summary>
        /// Binds this ship to a player slot. The same number becomes the Core's PlayerId and the
        /// Rewired player id, so slot numbers must match Rewired player ids. A Core must be on this
        /// GameObject.
        /// </summary>
        public override void SetPlayer(int playerNum){
            initialized = true;
            _core = gameObject.GetComponent<Core>();
            _chain = new SignalChain(_core.transform);
            PlayerID = playerNum;
            _core.PlayerId = PlayerID;
            RWPlayerId = playerNum;
            player = ReInput.players.GetPlayer(RWPlayerId);
        }

        // Update is called once per frame
        void Update () {        
            // No input is read until Rewired is ready, because player lookups depend on it.
            if(!ReInput.isReady) return;

            if(!initialized) Initialize();

            // Read input
            if (player.GetButtonDown(3)) {
                // Broadcast from the root so components anywhere in the ship's hierarchy can
                // react; no receiver is required.
                gameObject.transform.root.gameObject.BroadcastMessage(_fireMessage, null, SendMessageOptions.DontRequireReceiver);
            }

            // Holding button 4 keeps attractors off until it is released.
            if (player.GetButtonDown(4)) {
                this._chain.Broadcast<ToggleAttractors>(new ToggleAttractors(false));
            }

            // This is checked before GetButtonUp, so on a short press the release message goes out
            // while attractors are still off.
            if (player.GetButtonShortPressUp(4)) {
                // Reaches only components on the root object, not its children.
                gameObject.transform.root.gameObject.SendMessage(_releaseBlockMessage);
            }

            if (player.GetButtonUp(4)) {
                this._chain.Broadcast<ToggleAttractors>(new ToggleAttractors(true));
            }

	    // Button 6 opens the menu only during a battle.
	    if(player.GetButtonDown(6) && Singleton<GameController>.Instance.GameState == GameState.Battle){
		Singleton<GameController>.Instance.StartMenu();
	    }
	    if(player.GetButtonDown(Controls.Start)){

            }
        }

        void FixedUpdate(){
            float horiz = 0f;
            float vert = 0f;

            // get input from input ---- VERY VERY EXPENSIVE -----
            horiz = player.GetAxis(Controls.Horizontal);
            vert = player.GetAxis(Controls.Vertical);

            // if we have input, move
            if (!horiz.Approximately(0, 0.001f) || !vert.Approximately(0, 0.001f)) // we have input, avoid floating point errors
                this.moveByForce(horiz, vert);

            // Core gets the current speed every physics step, even with no input.
            float speed = GetComponent<Rigidbody2D>().velocity.magnitude;
            GetComponent<Core>().Move(speed);
        }

        /// <summary>
        /// Moves the player by force.
        /// </summary>
        /// <param name="h">Horizontal input</param>
        /// <param name="v">Vertical input</param>
        void moveByForce(float h, float v) {
            MoveForce = _core.Thrust;
            // The cap only stops new force from being added; a ship already above MaxSpeed keeps
            // its speed. With MaxSpeed 5 and speed 5.2, input adds nothing.
            if (GetComponent<Rigidbody2D>().velocity.magnitude < _core.MaxSpeed) // If not maxspeed, allow us to move
                GetComponent<Rigidbody2D>().AddForce(new Vector2(h, v) * MoveForce);
        }

        /// <summary>
        /// Moves the player by directly setting velocity.
        /// </summary>
        /// <param name="h">Horizontal input</param>
        /// <param name="v">Vertical input</param>
        void moveByVelocity(float h, float v) {
            MoveForce = _core.Thrust;
            // Adds thrust as a velocity change with no speed cap. With Thrust 10, h = 1 and a 0.02
            // s step, x speed rises by 0.2 per step.
            currentVel = new Vector2(GetComponent<Rigidbody2D>().velocity.x + h*MoveForce*Time.fixedDeltaTime, GetComponent<Rigidbody2D>().velocity.y + v*MoveForce*Time.fixedDeltaTime);
            GetComponent<Rigidbody2D>().velocity = currentVel;
        }

        /// <summary>
        /// Debug Function, not used in build
        /// </summary>
        /// <param name="go">Game Object</param>
        /// <param name="depth">Depth to traverse</param>
        void PrintKids(GameObject go, string depth) {
            Debug.Log(depth + go.name);
            depth += "--";
            for(int i = 0; i < go.transform.childCount; i++){
                PrintKids(go.transform.GetChild(i).gameObject, depth);
            }
        }

    }
}
