/*
 * Tracks a player's ship and a BlockShip snapshot of its largest size so far, and
 * UpdateBiggestShip replaces the snapshot when the live ship has grown.
 */
using System;
using fentevo.Blockships.Entities;
using Assets.Scripts.Data;

namespace fentevo.Blockships.Data
{
    [Serializable]
    public class PlayerShip
    {
        public PlayerShip(Core ship)
        {
            Biggest = new BlockShip(ship);
            OriginalShip = ship;
            Size = 0;
        }
        public Core OriginalShip { get; private set; }
        public Core CloneShip;
        public BlockShip Biggest;
        public int Size { get; set; }
        public void UpdateBiggestShip()
        {
            // Size starts at 0, so the first call snapshots any ship with a positive size.
            if (Size < OriginalShip.Size)
            {
                Biggest = new BlockShip(OriginalShip);
                Size = Biggest.Size;
            }
        }
    }
}
