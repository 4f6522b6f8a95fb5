using UnityEngine;

namespace fentevo.Blockships.Controllers
{
    /// <summary>
    /// Steers a core for one player.
    /// </summary>
    public abstract class CoreController : MonoBehaviour
    {
        public int PlayerID;

        public abstract void SetPlayer(int playerNum);
    }
}
