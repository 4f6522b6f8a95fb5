using System.Collections.Generic;
using UnityEngine;

//namespace for controllers, dependencies will go here
namespace fentevo.Blockships.Controllers
{
    /// <summary>
    /// Holds a list of input axis names; Update does no work each frame.
    /// </summary>
    public class InputController : MonoBehaviour {
        public List<string> InputAxes;

        // Update is called once per frame
        void Update() {
        }
    }
}
