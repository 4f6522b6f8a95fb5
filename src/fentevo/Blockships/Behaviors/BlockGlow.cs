/*
 * Tints the sprite renderer on its own object with a given colour.
 */
using UnityEngine;

namespace fentevo.Blockships.Behaviors
{
    public class BlockGlow : MonoBehaviour
    {
        public void SetColor(Color color)
        {
            GetComponent<SpriteRenderer>().color = color;
        }
    }
}
