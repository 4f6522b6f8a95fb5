/*
 * The ship's central block. It keeps the list of attached blocks, sums power supply from attached
 * Power cells against the demand that blocks request, and plays power-up or power-down glow,
 * animation and sound when the surplus flips. Engines raise and lower Thrust and MaxSpeed through
 * _AddThrust and _RemoveThrust. OnSpawn resets all per-life state and hides the core for two
 * seconds. Each Update rebuilds ShipBounds from every child collider, then carries out a pending
 * power failure, which releases the attractors holding blocks.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using fentevo.Blockships.Behaviors;
using fentevo.Blockships.Controllers;
using fentevo.Blockships.Data;
using UnityEngine;
using UnityEngine.UI;
using UtilsConstants = fentevo.Blockships.Utils.Constants;

namespace fentevo.Blockships.Entities
{
    public class Core : Block
    {
        /// <summary>
        /// Created lazily in Start or AddChild, and handed to GameController when the ship despawns
        /// or the core dies.
        /// </summary>
        public PlayerShip BiggestShip { get; private set; }

        public float TotalPower = 0.0f;
        public float PowerDemand = 0.0f;
        public GameObject PowerFailure;
        public GameObject Explosion;
        public GameObject CoreSpawn;

        public AnimationClip[] CoreAnimations;
        AnimatorOverrideController coreAnimator;
        public AudioClip PowerUpAudio;
        public AudioClip PowerDownAudio;
        public AudioSource MovingAudioSource;
        public AudioSource PowerAudioSource;
        /// <summary>
        /// Set by _RemovePower when taking out a cell leaves supply below demand. Update consumes
        /// it once through PowerFail.
        /// </summary>
        private bool _powerFail = false;
        public int PlayerId;
        public Bounds ShipBounds;

        [field: SerializeField]
        public float ThrustVelocity { get; private set; }

        public float Thrust = 30.0f;
        public float MaxSpeed = 3.0f;
        public float Power = 4.0f;
        //True is Power, False is power Fail.
        private bool _powerState = true;

        #region init
        public float FixedSpeed = 2.0f;
        public float FixFactor = 2.0f;

        /// <summary>
        /// Attached blocks with the newest at index 0, and only that block is marked selected. The
        /// list is created in OnSpawn, so AddChild, RemoveChild and EnableShip need a spawn first.
        /// </summary>
        private List<Block> _blocks;
        private List<Power> powerCells;
        public int Size
        {
            // Counts the core itself, so three attached blocks give 4.
            get { return _blocks.Count + 1; }
        }
        public override void Awake()
        {
            base.Awake();
        }

        public override bool IsActive()
        {
            return isActiveAndEnabled;
        }

        public Text ThrustVal;
        RuntimeAnimatorController ra;

        void SetupAnimations()
        {
            ra = GetComponent<Animator>().runtimeAnimatorController;
            coreAnimator = new AnimatorOverrideController();
            ra = coreAnimator;

            // Clips are replaced by position, so CoreAnimations must follow the controller's clip
            // order. If the counts differ, an error is logged and nothing is replaced.
            if (coreAnimator.animationClips.Length != CoreAnimations.Length)
            {
                Debug.LogError("Incorrect Number of animations " + coreAnimator.animationClips.Length + " - " + CoreAnimations.Length);
                return;
            }
            else
            {
                for (int c = 0; c < coreAnimator.animationClips.Length; c++)
                {
                    coreAnimator.animationClips[c] = CoreAnimations[c];
                }
                return;
            }
        }

        public override void Start()
        {
            base.Start();
            GetComponent<Health>().Explosion = Explosion;
            MovingAudioSource.clip = Moving;
            CorePlayer = PlayerId;
            Glow.GetComponent<BlockGlow>().SetColor(PlayerColors.Instance.GetColor(CorePlayer));
            TotalPower = this.Power;
            // No cells are attached yet, so the starting state compares only the core's own Power
            // with the current demand.
            _powerState = SurplusPower();

            if (BiggestShip == null)
            {
                BiggestShip = new PlayerShip(this);
            }
            BiggestShip.UpdateBiggestShip();
        }

        public override void _Attach()
        {
            base._Attach();
        }

        #endregion
        public override void OnSpawn()
        {
            base.OnSpawn();
            Debug.Log("Core OnSpawn");
            CoreSpawn.SetActive(true);
            // StartCoroutine runs _delaySpawn up to its first yield right away, so the hiding
            // happens before the resets below.
            StartCoroutine(_delaySpawn());
            EngineTrail.SetActive(true);
            // Fresh lists and totals, so a core reused from the pool keeps no blocks, cells or
            // demand from its previous life. Supply starts at the core's own Power.
            powerCells = new List<Power>();
            _blocks = new List<Block>();
            PowerDemand = 0.0f;
            TotalPower = this.Power;
            _powerState = SurplusPower();
            PowerReq = 0;
            CorePlayer = PlayerId;
            Glow.GetComponent<BlockGlow>().SetColor(PlayerColors.Instance.GetColor(CorePlayer));

            GetComponent<HasAttractors>().TurnOn(true); // such a sloppy hack :'(
        }

        IEnumerator _delaySpawn()
        {
            Glow.SetActive(false);
            // Runs within the StartCoroutine call, so OnSpawn's later assignment of PlayerId
            // replaces this 0 in the same frame.
            CorePlayer = 0;
            GetComponent<Renderer>().enabled = false;
            // For two seconds the core is invisible and its PlayerController is off, so the player
            // can't steer during the spawn effect.
            GetComponent<PlayerController>().enabled = false;

            yield return new WaitForSeconds(2f);

            Glow.SetActive(true);
            GetComponent<Renderer>().enabled = true;
            GetComponent<PlayerController>().enabled = true;
        }

        public override void OnDespawn()
        {
            base.OnDespawn();
        }

        public override void OnDisable()
        {
            base.OnDisable();
        }

        public override void OnEnable()
        {
            base.OnEnable();
        }

        public override void Update()
        {
            GetComponent<Rigidbody2D>().WakeUp();
            speed = GetComponent<Rigidbody2D>().velocity.magnitude;
            // Passing true includes colliders on inactive children. Index 0 seeds the bounds, so
            // the ship needs at least one collider.
            var colliders = GetComponentsInChildren<Collider2D>(true);
            ShipBounds = colliders[0].bounds;
            for (int c = 1; c < colliders.Length; c++)
            {
                ShipBounds.Encapsulate(colliders[c].bounds);
            }
            base.Update();

            // A shortfall flagged by _RemovePower is acted on here, after base.Update, and at most
            // once per flag.
            if (_powerFail)
                PowerFail();
        }

        public void CloneShip()
        {
        }

        /// <returns>True is surplus power, false is power failure.</returns>
        public bool SurplusPower()
        {
            // A strict comparison, so equal supply and demand count as failure: 14 against 14
            // returns false.
            return (TotalPower > PowerDemand);
        }

        public void _AddPower(Power power)
        {
            powerCells.Add(power);
            TotalPower += power.power;
            CheckPower();
        }

        public void AddChild(Block block)
        {
            // The previous newest block loses its selection, and the new block goes to the front
            // selected. Clones don't update BiggestShip.
            if (_blocks.Count > 0)
            {
                _blocks[0].BlockSelected(false);
            }
            _blocks.Insert(0, block);
            block.BlockSelected(true);
            if (!isClone)
            {
                if (BiggestShip == null)
                {
                    BiggestShip = new PlayerShip(this);
                }
                BiggestShip.UpdateBiggestShip();
            }
        }

        public void EnableShip(bool enable)
        {
            foreach (Block block in _blocks)
                block.EnableBlock(enable);
        }

        public void DespawnShip()
        {
            GameController.Instance.UpdateBiggestShip(CorePlayer, BiggestShip);
            // Records the ship for GameController first, then returns each non-null block and
            // finally the core itself to the pool.
            for (int c = 0; c < _blocks.Count; c++)
            {
                if (_blocks[c] != null)
                {
                    ObjectPoolManager.Instance.DeSpawnObject(_blocks[c].gameObject);
                }
            }
            ObjectPoolManager.Instance.DeSpawnObject(gameObject);
        }
        public void RemoveChild(Block block)
        {
            // Blocks not in the list are ignored. When the removed block was selected at the
            // front, selection passes to the next newest.
            if (_blocks.Contains(block))
            {
                block.BlockSelected(false);

                _blocks.Remove(block);
                if (_blocks.Count > 0)
                {
                    _blocks[0].BlockSelected(true);
                }
            }
        }

        public void _RELEASE_BLOCK()
        {
            if (_blocks.Count > 0)
            {
                // Asks the Attractor on the parent of the newest block to run ChainRelease.
                _blocks[0].transform.parent.GetComponent<Attractor>().ChainRelease();
            }
        }

        //Remove power from the Core when unlinking power pod.
        public void _RemovePower(Power power)
        {
            TotalPower -= power.power;
            powerCells.Remove(power);
            CheckPower();

            //Check if pulling off the pod power will cause a power failure.
            if (!_powerFail)
            {
                // CheckPower has already switched the visuals. Only a strict shortfall here
                // schedules the release of blocks, so supply exactly equal to demand dims the ship
                // without releasing anything.
                if (TotalPower < PowerDemand)
                    _powerFail = true;
            }
        }

        //Used to create a power failure for the ship.
        public void PowerFail()
        {
            if (GameController.Instance.DebugLogging)
            {
                Debug.Log("Power Failure!");
            }
            PowerFailEffect();
            // Shows lightning on every block, then releases what the attractors hold. It throws if
            // the core has no HasAttractors.
            var hasAttractors = gameObject.GetComponent<HasAttractors>();
            if (hasAttractors == null)
            {
                throw new System.Exception("GetComponent Expected Attractable but none found");
            }
            hasAttractors.Release();
            // Clearing the flag means one shortfall causes one release.
            _powerFail = false;
        }

        //Update each power cell based on ((totalPower - Core.power) - (powerdemand - Core.power)) / cell power
        //To find total amount of power to take out of the cell.
        //if this is 97%, the power cell(s) should only display 3% and take 3% of the power.
        public void UpdatePowerCells()
        {
            if (powerCells.Count > 0)
            {
                // The core's own Power is left out on both sides, and the surplus is divided by
                // the cells' power. Example: Power 4, two cells of 10 and demand 17 give (20 - 13)
                // / 20 = 0.35, so each cell shows 0.65 used.
                float totalUtilized = Mathf.Clamp((TotalPower - Power), 0, Mathf.Infinity);
                float demand = Mathf.Clamp((PowerDemand - Power), 0, Mathf.Infinity);
                // When demand exceeds what the cells give, the difference is negative and clamps
                // to 0, so every cell shows 1, fully used.
                float powerDiff = Mathf.Clamp(((totalUtilized - demand) / totalUtilized), 0.0f, 1.0f);

                foreach (Power cell in powerCells)
                {
                    cell.PowerUsed(1.0f - powerDiff);
                }
            }
        }

        public void CheckPower()
        {
            UpdatePowerCells();
            // Cell bars update on every call, but the glow animators on all child blocks and the
            // core, and the sound, change only when the surplus state flips. Power-down also adds
            // lightning to each block.
            if (_powerState != SurplusPower())
            {
                _powerState = SurplusPower();

                if (_powerState)
                {
                    foreach (Block block in GetComponentsInChildren<Block>())
                    {
                        block.Glow.GetComponent<Animator>().SetBool("Power", true);
                    }

                    GetComponent<Animator>().SetBool("Power", true);
                    PowerAudioSource.PlayOneShot(PowerUpAudio);
                }
                else
                {
                    foreach (Block block in GetComponentsInChildren<Block>())
                    {
                        block.Glow.GetComponent<Animator>().SetBool("Power", false);
                        block.LightningEffect();
                    }

                    GetComponent<Animator>().SetBool("Power", false);
                    LightningEffect();
                    PowerAudioSource.PlayOneShot(PowerDownAudio);
                }
            }
        }

        void PowerFailEffect ()
        {
            foreach (Block block in GetComponentsInChildren<Block>())
            {
                block.LightningEffect();
            }
        }

        IEnumerator CheckPowerNextFrame()
        {
            // Each request starts its own wait, so every block requesting within the same 0.1
            // seconds adds its demand before the checks run.
            yield return new WaitForSeconds(0.1f);
            CheckPower();
        }

        /// <summary>
        /// Requests power from the core. Blocks should request power to the core via this method.
        /// </summary>
        public void _ReqPower(float powerReq)
        {
            PowerDemand += powerReq;
            //Waiting a moment prevents lag spikes with multiple blocks.
            StartCoroutine(CheckPowerNextFrame());
        }

        /// <summary>
        /// Adds thrust to core when engine or speeder is added.
        /// </summary>
        /// <param name="args">Args.</param>
        public void _AddThrust(float[] args)
        {
            // args[0] adds to Thrust and args[1] to MaxSpeed, matching Engine's {Thrust, Speedup}.
            // Every object under the root gets UpdateTrail with the trail time lengthened by
            // trailThrustIncrement.
            transform.root.gameObject.BroadcastMessage(UtilsConstants.UpdateTrail, EngineTrail.GetComponent<TrailRenderer>().time + trailThrustIncrement, SendMessageOptions.DontRequireReceiver);
            Thrust += args[0];
            MaxSpeed += args[1];
        }

        /// <summary>
        /// Removes thrust from core when engine or speeder is removed.
        /// </summary>
        /// <param name="args">Args.</param>
        public void _RemoveThrust(float[] args)
        {
            // Mirrors _AddThrust, shortening the trail by the same increment and subtracting the
            // same two values.
            transform.root.gameObject.BroadcastMessage(UtilsConstants.UpdateTrail, EngineTrail.GetComponent<TrailRenderer>().time - trailThrustIncrement, SendMessageOptions.DontRequireReceiver);

            Thrust -= args[0];
            MaxSpeed -= args[1];
        }

        public override void _Die(int player)
        {
            // Records the ship, shakes the camera and gives a long vibration to the controller of
            // PlayerId before the base death runs.
            GameController.Instance.UpdateBiggestShip(CorePlayer, BiggestShip);
            GameController.Instance.MainCamera.GetComponent<ScreenShake>().PlayerDies();
            GameController.Instance.GetComponent<JoystickVibrationHelper>()
                .VibrateForABit(Rewired.ReInput.players.GetPlayer(PlayerId), JoystickVibrationHelper.Long);
            base._Die(player);
        }


        public IEnumerator FadeOut()
        {
            // Lowers volume by 0.01 per frame, so a source at full volume 1 goes silent after
            // about 100 frames.
            while (MovingAudioSource.volume > 0)
            {
                MovingAudioSource.volume -= 0.01f;
                yield return null;
            }
        }

        public void Move(float speed)
        {
            // Volume follows speed as a share of MaxSpeed: 1.5 at MaxSpeed 3 gives 0.5.
            MovingAudioSource.volume = speed / MaxSpeed;
            MovingAudioSource.loop = true;
            MovingAudioSource.playOnAwake = true;
        }
    }
}
