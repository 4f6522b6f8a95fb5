using UnityEngine;

namespace fentevo.Blockships.Entities
{
    public class GameLevel : MonoBehaviour {
        /// <summary>
        /// Level size as a Vector2. The class has no behaviour of its own.
        /// </summary>
        public Vector2 LevelDimensions;
        // Use this for initialization
        void Start () {

        }

        // Update is called once per frame
        void Update () {

        }
    }
}
