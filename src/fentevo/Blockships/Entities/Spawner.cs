using System;
using System.Collections;
using fentevo.Blockships.Controllers;
using fentevo.Blockships.Utils;
using UnityEngine;

namespace fentevo.Blockships.Entities
{
    /// <summary>
    /// SpawnerDelay seconds after it is spawned, spawns ToSpawn in its place, hands the block to
    /// SpawnComplete and goes back to its pool.
    /// </summary>
    public class Spawner : PooledObject
    {
        public static float SpawnerDelay = 1f;
        public string ToSpawn;
        public Action<GameObject> SpawnComplete;

        public override void OnSpawn()
        {
            base.OnSpawn();
            StartCoroutine(Spawn());
        }

        IEnumerator Spawn()
        {
            // ToSpawn and SpawnComplete are given after OnSpawn, so they are read only now.
            yield return new WaitForSeconds(SpawnerDelay);
            GameObject block = GameController.Instance.SpawnNewBlock(ToSpawn, transform.position, transform.rotation);
            SpawnComplete?.Invoke(block);
            SpawnComplete = null;
            ObjectPoolManager.Instance.DeSpawnObject(gameObject);
        }
    }
}
