/*
 * At start, spawns 25 unparented, unrotated Brick copies in a 5 by 5 grid at world positions (0,0)
 * through (4,4).
 */
using UnityEngine;

namespace fentevo.Blockships.Entities
{
    public class Wall : MonoBehaviour
    {
        public Transform Brick;
        void Start()
        {
            for (int y = 0; y < 5; ++y)
            {
                for (int x = 0; x < 5; ++x)
                {
                    Instantiate(Brick, new Vector3(x, y, 0), Quaternion.identity);
                }
            }
        }

        // Update is called once per frame
        void Update()
        {

        }
    }
}
