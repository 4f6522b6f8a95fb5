using UnityEngine;
using UnityEngine.UI;

namespace fentevo.Blockships.Controllers
{
    /// <summary>
    /// The texts of one player's post-battle panel.
    /// </summary>
    public class PlayerScore : MonoBehaviour
    {
        public Text Player;
        public Text RoundWins;
        public Text CoreKills;
        public Text Suicides;
        public Text BlocksDestroyed;
    }
}
