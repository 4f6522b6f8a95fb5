/*
 * Puts this object's particle system renderer on the Bullets sorting layer at start.
 */
using UnityEngine;

namespace fentevo.Blockships.Entities
{
    public class Particles : MonoBehaviour
    {
        private void Start()
        {
            GetComponent<ParticleSystem>().GetComponent<Renderer>().sortingLayerName = "Bullets";
        }

        private void Update()
        {

        }
    }
}
