/*
 * Maps a player index to an entry of Colors, which defaults to red, blue, green and yellow; any
 * negative index gives white.
 */
using UnityEngine;

namespace fentevo.Blockships.Controllers
{
    public class PlayerColors : Singleton<PlayerColors>
    {
        public Color[] Colors = { Color.red, Color.blue, Color.green, Color.yellow };

        /// <summary>
        /// White for -1, no player.
        /// </summary>
        public Color GetColor(int player)
        {
            return player < 0 ? Color.white : Colors[player];
        }
    }
}
