using Svelto.Communication.SignalChain;
using UnityEngine;

namespace fentevo.Blockships.Behaviors
{
    /// <summary>
    /// On the core: whether its ship takes in free blocks, turned by ToggleAttractors through the
    /// ship's signal chain.
    /// </summary>
    public class HasAttractors : MonoBehaviour, IChainListener
    {
        public bool On { get; private set; }

        public void TurnOn(bool on)
        {
            On = on;
        }

        /// <summary>
        /// Lets go of everything attached to the ship.
        /// </summary>
        public void Release()
        {
            GetComponent<Attractor>().ChainRelease();
        }

        public void Listen<T>(T message)
        {
            if (message is ToggleAttractors toggle)
            {
                TurnOn(toggle.On);
            }
        }
    }
}
