using System.Linq;
using fentevo.Blockships.Controllers;
using fentevo.Blockships.Entities;
using UnityEngine;

namespace fentevo.Blockships.Behaviors
{
    /// <summary>
    /// On the core and every block: a free block that touches a block of a ship whose attractors
    /// are on is attached at the side it touched.
    /// </summary>
    public class Attractor : MonoBehaviour
    {
        const float BlockWidth = 0.32f;
        int freedFrame;

        void OnCollisionEnter2D(Collision2D collision)
        {
            HasAttractors ship = transform.root.GetComponent<HasAttractors>();
            Block block = collision.gameObject.GetComponent<Block>();
            Attractor other = collision.gameObject.GetComponent<Attractor>();
            // Only free blocks with an Attractor of their own are taken in, so walls never are. A
            // block let go of while touching the ship stays free until it touches anew.
            if (ship && ship.On && other && block.CorePlayer < 0 && other.freedFrame < Time.frameCount - 1)
            {
                Vector3 local = transform.InverseTransformPoint(block.transform.position);
                Vector3 x = new Vector3(local.x > 0 ? 1 : -1, 0, 0), y = new Vector3(0, local.y > 0 ? 1 : -1, 0);
                // The side facing the block, else the other one it touches; one that a block of the
                // ship already holds is not taken.
                Block[] held = ship.GetComponentsInChildren<Block>();
                foreach (Vector3 side in Mathf.Abs(local.x) > Mathf.Abs(local.y) ? new[] { x, y } : new[] { y, x })
                {
                    Vector3 place = transform.TransformPoint(side * BlockWidth);
                    if (!held.Any(b => (b.transform.position - place).magnitude < BlockWidth / 2))
                    {
                        Attach(block, side * BlockWidth);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Makes block part of this block's ship, at place in this block's space.
        /// </summary>
        public void Attach(Block block, Vector3 place)
        {
            block.transform.SetParent(transform, false);
            block.transform.localPosition = place;
            block.transform.localRotation = Quaternion.identity;
            block._Attach();
            block.Core.AddChild(block);
            GameController.Instance.ConnectedBlocks++;
        }

        /// <summary>
        /// Lets go of the blocks attached to this block, each with those attached below it.
        /// </summary>
        public void ChainRelease()
        {
            foreach (Transform child in transform)
            {
                Attractor attached = child.GetComponent<Attractor>();
                if (attached)
                {
                    attached.Release();
                }
            }
        }

        /// <summary>
        /// Lets go of what hangs from this block and then, if attached, of the block itself: the
        /// deepest go first, so each _Detatch still runs within the ship.
        /// </summary>
        public void Release()
        {
            ChainRelease();
            Block block = GetComponent<Block>();
            if (block.Core)
            {
                block._Detatch();
                transform.SetParent(null);
                block.SetFree();
                freedFrame = Time.frameCount;
                GameController.Instance.ConnectedBlocks--;
            }
        }
    }
}
