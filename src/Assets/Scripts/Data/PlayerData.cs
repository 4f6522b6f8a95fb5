/*
 * Tallies one player's match stats: every destroyed block goes into a list, core blocks also raise
 * either a kill or a suicide count, and round wins are raised separately.
 */
using System;
using System.Collections.Generic;
using fentevo.Blockships.Data;
namespace Assets.Scripts.Data
{
    public class PlayerData
    {
        public PlayerData(int player)
        {
            PlayerID = player;
            BlocksDestroyed = new List<BlockDestroyed>();
        }

        public int PlayerID { get; private set; }
        public int CoreKills{ get; private set; }
        public int Suicides { get; private set; }
        public int RoundWins { get; private set; }
        public List<BlockDestroyed> BlocksDestroyed { get; private set; }

        /// <summary>
        /// Adds a block to this player's destroyed stats. Need to update the playerwins elsewhere
        /// </summary>
        /// <param name="block"></param>
        public void AddKill(BlockDestroyed block)
        {
            BlocksDestroyed.Add(block);
            // Only an exact "Core" type counts; e.g. player 2 destroying a core owned by 2 is a
            // suicide, while one owned by 3 is a core kill.
            if (block.Type == "Core")
            {
                if (block.Owner == PlayerID)
                {
                    Suicides++;
                }
                else
                {
                    CoreKills++;
                }
            }
        }
        internal void AddRound()
        {
            RoundWins++;
        }
    }
}
