using System.Collections.Generic;
using fentevo.Blockships.Behaviors;
using fentevo.Blockships.Controllers;
using fentevo.Blockships.Entities;
using UnityEngine;

namespace fentevo.Blockships.Data
{
    /// <summary>
    /// The shape of a ship, from which a copy can be spawned.
    /// </summary>
    public class BlockShip
    {
        struct Part
        {
            public string Prefab;
            public Vector3 Place;
            /// <summary>
            /// Index of the part it hangs from, -1 for the core; parents come first.
            /// </summary>
            public int Parent;
        }

        readonly List<Part> parts = new List<Part>();

        public int Size { get; private set; }

        public BlockShip(Core ship)
        {
            Size = ship.Size;
            Record(ship.transform, -1);
        }

        void Record(Transform parent, int parentPart)
        {
            foreach (Transform child in parent)
            {
                if (child.GetComponent<Block>())
                {
                    parts.Add(new Part { Prefab = child.name, Place = child.localPosition, Parent = parentPart });
                    Record(child, parts.Count - 1);
                }
            }
        }

        /// <summary>
        /// Spawns player's core at position with every recorded block attached, all marked
        /// isClone. They join GameController.BlocksInPlay, so DestroyBlocks clears them.
        /// </summary>
        public GameObject SpawnBlockship(int player, Vector3 position)
        {
            GameController game = GameController.Instance;
            var blocks = new List<Block>();
            Block core = game.SpawnNewBlock(game.PlayerCores[player].name, position, Quaternion.identity).GetComponent<Block>();
            core.isClone = true;
            foreach (Part part in parts)
            {
                Block block = game.SpawnNewBlock(part.Prefab, position, Quaternion.identity).GetComponent<Block>();
                block.isClone = true;
                (part.Parent < 0 ? core : blocks[part.Parent]).GetComponent<Attractor>().Attach(block, part.Place);
                blocks.Add(block);
            }
            return core.gameObject;
        }
    }
}
