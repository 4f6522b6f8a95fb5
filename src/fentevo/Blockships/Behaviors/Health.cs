using fentevo.Blockships.Controllers;
using fentevo.Blockships.Entities;
using UnityEngine;

namespace fentevo.Blockships.Behaviors
{
    public class Health : MonoBehaviour
    {
        public int HitPoints = 1;
        public GameObject Explosion;
        int hitPoints;

        /// <summary>
        /// Pooled objects come back with full hit points.
        /// </summary>
        void OnEnable()
        {
            hitPoints = HitPoints;
        }

        public void Damage(int amount, int player)
        {
            hitPoints -= amount;
            if (hitPoints <= 0)
            {
                Die(player);
            }
        }

        /// <summary>
        /// player is the killer, -1 for none. Dying leaves the object inactive, so it dies once
        /// per life.
        /// </summary>
        public void Die(int player)
        {
            if (!gameObject.activeInHierarchy)
            {
                return;
            }
            if (Explosion)
            {
                ObjectPoolManager.Instance.SpawnObject(Explosion.name, transform.position, transform.rotation);
            }
            Block block = GetComponent<Block>();
            if (block)
            {
                block._Die(player);
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
    }
}
