/*
 * A pooled projectile that a Gun spawns and then sets up with Initialize, passing the owning
 * player, the firing gun and the friendly-fire flag. Enabling the bullet starts a Lifetime timer.
 * A trigger contact either destroys it harmlessly or damages an enemy block. Die spawns sparks,
 * hides and stops the bullet, and later returns it to the pool. The dead and despawning flags keep
 * a hit and the timer from both running the shutdown, and OnSpawn makes the bullet visible and
 * collidable again.
 */
using System.Collections;
using fentevo.Blockships.Behaviors;
using fentevo.Blockships.Controllers;
using fentevo.Blockships.Utils;
using UnityEngine;

namespace fentevo.Blockships.Entities
{
    public class Bullet : PooledObject
    {
        private Gun Gun;
        private bool despawning;
        public float Lifetime = 2.0f;
        public int Damage = 1;
        /// <summary>
        /// Starts true, so Die ignores calls until OnEnable clears it, and after the first Die any
        /// further hit or timer call is ignored.
        /// </summary>
        private bool dead = true;
        public bool FriendlyFire { get; private set; }
        public int Player { get; private set; }

        public void Initialize(int player, GameObject gun, bool friendlyFire)
        {
            Player = player;
            Gun = gun.GetComponent<Gun>();
            FriendlyFire = friendlyFire;
        }

        void OnEnable()
        {
            // Each enable starts a new timer, so a bullet reused from the pool gets its full
            // Lifetime again.
            StartCoroutine(DieAfter(Lifetime));
            dead = false;
        }

        void Update()
        {
        }


        void OnTriggerEnter2D(Collider2D col)
        {
            // Any collider without a Block ends the bullet and deals no damage.
            if (col.GetComponent<Block>() == null || col.GetComponent<Block>().gameObject == null)
            {
                Die();
            }
            else if (Gun == null || Gun.gameObject == null || Gun.gameObject != col.gameObject)
            {
                // With friendly fire on, any block is hit. Otherwise only blocks of another player
                // are hit: a bullet with Player 1 passes through blocks whose CorePlayer is 1.
                if (FriendlyFire || (!FriendlyFire && Player != col.GetComponent<Block>().CorePlayer))
                {
                    if (GameController.Instance.DebugLogging)
                    {
                        Debug.Log(string.Format("Gun {0}, collider {1}, ff {2}, bullet player {3}, block player {4}",
                            Gun == null ? null : Gun.gameObject, col.gameObject, FriendlyFire, Player, col.GetComponent<Block>().CorePlayer));
                    }
                    var health = col.gameObject.GetComponent<Health>();
                    if (health != null)
                    {
                        health.Damage(Damage, Player);
                    }
                    Die();
                }
            }
        }

        void Die()
        {
            if (!dead)
            {
                dead = true;
                ObjectPoolManager.Instance.SpawnObject(
                    GameController.Instance.PooledBulletSparks.name,
                    transform.position,
                    transform.rotation
                );
                GetComponent<SpriteRenderer>().enabled = false;
                GetComponent<Collider2D>().enabled = false;
                // Waits for the start lifetime of the bullet's own particle system before
                // returning it to the pool. Velocity is zeroed so the hidden object stays where it
                // hit.
                StartCoroutine(DespawnAfter(GetComponent<ParticleSystem>().startLifetime));
                GetComponent<Rigidbody2D>().velocity = Vector2.zero;
            }
        }

        public override void OnSpawn()
        {
            base.OnSpawn();
            // Cleared so DespawnAfter can run again once this pooled bullet is reused.
            despawning = false;
            GetComponent<SpriteRenderer>().enabled = true;
            GetComponent<Collider2D>().enabled = true;
        }
        IEnumerator DieAfter(float _lifetime)
        {
            yield return new WaitForSeconds(_lifetime);
            Die();
        }

        IEnumerator DespawnAfter(float time)
        {
            if (!despawning)
            {
                despawning = true;
                yield return new WaitForSeconds(time);
                ObjectPoolManager.Instance.DeSpawnObject(gameObject);
            }
        }
    }
}
