// Stand-in for the lightning bolt renderer (DigitalRuby.LightningBolt): nothing is drawn; the bolt
// keeps its mode (manual: fires only when triggered; automatic: keeps firing).
// Not the plugin's code; written from the game's calls.
using UnityEngine;

namespace DigitalRuby.LightningBolt
{
    public class LightningBoltScript : MonoBehaviour
    {
        public bool ManualMode = true;
    }
}
