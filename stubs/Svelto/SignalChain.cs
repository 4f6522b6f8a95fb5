// Stand-in for the Svelto signal chain (Svelto.Communication.SignalChain): delivers a message to
// every listener in an object's hierarchy. Not Svelto's code; written from the game's calls.
using UnityEngine;

namespace Svelto.Communication.SignalChain
{
    public interface IChainListener
    {
        void Listen<T>(T message);
    }

    public class SignalChain
    {
        readonly Transform root;

        public SignalChain(Transform root)
        {
            this.root = root;
        }

        /// <summary>
        /// To every listener on an active object under root, root included.
        /// </summary>
        public void Broadcast<T>(T message)
        {
            foreach (IChainListener listener in root.GetComponentsInChildren<IChainListener>())
            {
                listener.Listen(message);
            }
        }
    }
}
