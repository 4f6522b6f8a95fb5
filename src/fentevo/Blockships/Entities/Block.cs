using fentevo.Blockships.Behaviors;
using fentevo.Blockships.Controllers;
using fentevo.Blockships.Utils;
using UnityEngine;

namespace fentevo.Blockships.Entities
{
    /// <summary>
    /// Every block, the player's Core included. A free block has no Core and a CorePlayer of -1;
    /// an attached one is parented, within its ship, to the block it touched.
    /// </summary>
    public class Block : PooledObject
    {
        /// <summary>
        /// Indexes into GameController.Blocks: a plain block, a gun, a power cell.
        /// </summary>
        public enum Type
        {
            CORE,
            PLUG,
            POWER
        }

        public Core Core;
        public int CorePlayer = -1;
        public GameObject Selected;
        public GameObject Glow;
        public GameObject EngineTrail;
        public AudioClip Moving;
        public float LinearDrag;
        public float PowerReq;
        public float speed;
        public float trailThrustIncrement;
        public float LightningTime = 0.5f;
        public bool isClone;
        public AudioSource AudioSource;
        BlockGlow glow;
        float dieAt = float.MaxValue;
        int killer;

        public virtual void Awake()
        {
            glow = Glow.GetComponent<BlockGlow>();
        }

        public virtual void Start()
        {
            AudioSource = GetComponent<AudioSource>();
        }

        public virtual void Update()
        {
            if (Time.time >= dieAt)
            {
                _Die(killer);
            }
        }

        /// <summary>
        /// A disabled block (EnableBlock) takes no part in collisions.
        /// </summary>
        public virtual void OnEnable()
        {
            GetComponent<Collider2D>().enabled = true;
        }

        public virtual void OnDisable()
        {
            GetComponent<Collider2D>().enabled = false;
        }

        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }

        public override void OnSpawn()
        {
            base.OnSpawn();
            SetFree();
            isClone = false;
            BlockSelected(false);
            dieAt = float.MaxValue;
            GetComponent<Rigidbody2D>().velocity = Vector2.zero;
        }

        public void SetFree()
        {
            Core = null;
            CorePlayer = -1;
            glow.SetColor(PlayerColors.Instance.GetColor(CorePlayer));
        }

        /// <summary>
        /// Runs once the block is parented into its ship.
        /// </summary>
        public virtual void _Attach()
        {
            Core = transform.root.GetComponent<Core>();
            CorePlayer = Core.PlayerId;
            glow.SetColor(PlayerColors.Instance.GetColor(CorePlayer));
            Core._ReqPower(PowerReq);
        }

        /// <summary>
        /// Runs while the block is still in its ship; whoever releases it unparents and frees it
        /// afterwards.
        /// </summary>
        public virtual void _Detatch()
        {
            Core.RemoveChild(this);
            Core._ReqPower(-PowerReq);
        }

        public virtual void _Die(int player)
        {
            if (!Spawned)
            {
                return;
            }
            GameController.Instance.BlockDestroyed(player, this);
            Attractor attractor = GetComponent<Attractor>();
            if (attractor)
            {
                attractor.Release();
            }
            ObjectPoolManager.Instance.DeSpawnObject(gameObject);
        }

        public void _DieAfter(int player, float delay)
        {
            killer = player;
            dieAt = Time.time + delay;
        }

        public void BlockSelected(bool selected)
        {
            Selected.SetActive(selected);
        }

        public void EnableBlock(bool enable)
        {
            enabled = enable;
        }

        public void LightningEffect()
        {
            GameObject lightning = ObjectPoolManager.Instance.SpawnObject(GameController.Instance.PooledLightning.name, transform.position, transform.rotation);
            if (lightning)
            {
                lightning.transform.SetParent(transform);
                ObjectPoolManager.Instance.DeSpawnAfter(lightning, LightningTime);
            }
        }

        /// <summary>
        /// Glows in player's colour while on, in its owner's colour after.
        /// </summary>
        public void HighlightBlock(int player, bool on)
        {
            glow.SetColor(PlayerColors.Instance.GetColor(on ? player : CorePlayer));
        }

        void UpdateTrail(float time)
        {
            EngineTrail.GetComponent<TrailRenderer>().time = time;
        }
    }
}
