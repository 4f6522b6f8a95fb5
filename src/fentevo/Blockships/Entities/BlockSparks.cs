/*
 * Animates a pooled spark that crawls around a block's outline. Every Frequency seconds the bolt's
 * start jumps to its old end, and the end moves to a new random point on the edge of a 0.32-unit
 * square. Spawning and despawning from the pool switch the lightning between automatic and manual
 * mode.
 */
using UnityEngine;
using fentevo.Utils;

using DigitalRuby.LightningBolt;
using fentevo.Blockships.Utils;

namespace fentevo.Blockships.Entities
{
    [RequireComponent(typeof(LightningBoltScript))]
    public class BlockSparks : PooledObject
    {

        public GameObject startPoint;
        public GameObject endPoint;
        public float Frequency;
        private float HalfBlock;

        private float elapsedTime;
        private bool sparking = true;

        // Use this for initialization
        void Start()
        {
            HalfBlock = 0.16f;
        }

        // Update is called once per frame
        void Update()
        {
            if (sparking)
            {
                elapsedTime += Time.deltaTime;
                if (elapsedTime > Frequency)
                {
                    startPoint.transform.localPosition = endPoint.transform.localPosition;
                    // The new end must be at least HalfBlock (0.16) from the start, so each hop
                    // spans a visible distance; the loop redraws until it is.
                    while ((startPoint.transform.localPosition - endPoint.transform.localPosition).magnitude < HalfBlock)
                    {
                        endPoint.transform.localPosition = RandomPointOnBlockEdge();
                    }

                    elapsedTime = 0;
                }
            }
        }

        private Vector3 RandomPointOnBlock()
        {
            return new Vector3(Random.Range(-0.16f, 0.16f), Random.Range(-0.16f, 0.16f), 0);
        }

        private Vector3 RandomPointOnBlockEdge()
        {
            float a = 0;
            float b = 0;

            a = Random.Range(-HalfBlock, +HalfBlock);
            b = Random.Range(-HalfBlock, +HalfBlock);

            // Random.Range with ints excludes the maximum, so one of the four cases pins a
            // coordinate to an edge; roll 2 with a at 0.05 gives (0.05, -0.16, 0).
            switch (Random.Range(0, 4))
            {
                case 0:
                    a = -HalfBlock;
                    break;
                case 1:
                    a = HalfBlock;
                    break;
                case 2:
                    b = -HalfBlock;
                    break;
                case 3:
                    b = HalfBlock;
                    break;
                default:
                    break;
            }

            return new Vector3(a, b, 0);
        }

        public override void OnSpawn()
        {
            GetComponent<LightningBoltScript>().ManualMode = false;
        }

        public override void OnDespawn()
        {
            GetComponent<LightningBoltScript>().ManualMode = true;
        }
    }

}
