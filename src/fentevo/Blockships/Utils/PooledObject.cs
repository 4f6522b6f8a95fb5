using UnityEngine;

namespace fentevo.Blockships.Utils
{
    /// <summary>
    /// A script on an ObjectPoolManager copy: told when the copy is taken from its pool and when
    /// it goes back. Overrides call the base, which keeps Spawned.
    /// </summary>
    public class PooledObject : MonoBehaviour
    {
        public bool Spawned { get; private set; }

        public virtual void OnSpawn()
        {
            Spawned = true;
        }

        public virtual void OnDespawn()
        {
            Spawned = false;
        }
    }
}
