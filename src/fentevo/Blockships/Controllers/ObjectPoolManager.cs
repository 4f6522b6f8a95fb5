using System.Collections;
using System.Collections.Generic;
using System.Linq;
using fentevo.Blockships.Utils;
using UnityEngine;

namespace fentevo.Blockships.Controllers
{
    /// <summary>
    /// Pools of inactive copies, keyed by prefab name; the copies carry the prefab's name.
    /// </summary>
    public class ObjectPoolManager : Singleton<ObjectPoolManager>
    {
        class Pool
        {
            public GameObject Prefab;
            public int Max;
            public bool AutoDespawn;
            public readonly List<GameObject> Copies = new List<GameObject>();
        }

        readonly Dictionary<string, Pool> pools = new Dictionary<string, Pool>();
        readonly HashSet<GameObject> spawned = new HashSet<GameObject>();

        /// <summary>
        /// An autoDespawn pool takes each object back by itself after its ParticleSystem's
        /// startLifetime.
        /// </summary>
        public void CreatePool(GameObject prefab, int initial, int max, bool autoDespawn = false)
        {
            var pool = new Pool { Prefab = prefab, Max = max, AutoDespawn = autoDespawn };
            pools[prefab.name] = pool;
            for (int i = 0; i < initial; i++)
            {
                AddCopy(pool);
            }
        }

        GameObject AddCopy(Pool pool)
        {
            GameObject copy = Instantiate(pool.Prefab);
            copy.name = pool.Prefab.name;
            copy.SetActive(false);
            pool.Copies.Add(copy);
            return copy;
        }

        /// <summary>
        /// Null when all max copies are out.
        /// </summary>
        public GameObject SpawnObject(string prefabName, Vector3 position, Quaternion rotation)
        {
            Pool pool = pools[prefabName];
            GameObject obj = pool.Copies.FirstOrDefault(c => !spawned.Contains(c));
            if (obj == null)
            {
                if (pool.Copies.Count >= pool.Max)
                {
                    return null;
                }
                obj = AddCopy(pool);
            }
            obj.transform.position = position;
            obj.transform.rotation = rotation;
            obj.SetActive(true);
            spawned.Add(obj);
            foreach (PooledObject pooled in obj.GetComponents<PooledObject>())
            {
                pooled.OnSpawn();
            }
            if (pool.AutoDespawn)
            {
                DeSpawnAfter(obj, obj.GetComponent<ParticleSystem>().startLifetime);
            }
            return obj;
        }

        /// <summary>
        /// Does nothing for an object that is not out of its pool.
        /// </summary>
        public void DeSpawnObject(GameObject obj)
        {
            if (!spawned.Remove(obj))
            {
                return;
            }
            foreach (PooledObject pooled in obj.GetComponents<PooledObject>())
            {
                pooled.OnDespawn();
            }
            obj.transform.SetParent(null);
            obj.SetActive(false);
        }

        /// <summary>
        /// Timed here, so the object goes back even if whatever asked for it is gone by then.
        /// </summary>
        public void DeSpawnAfter(GameObject obj, float delay)
        {
            StartCoroutine(DeSpawnLater(obj, delay));
        }

        IEnumerator DeSpawnLater(GameObject obj, float delay)
        {
            yield return new WaitForSeconds(delay);
            DeSpawnObject(obj);
        }
    }
}
