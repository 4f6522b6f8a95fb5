/*
 * Holds one destroyed block's killer and owner player IDs and its type, which PlayerData checks
 * for cores.
 */
using Assets.Scripts.Data;
namespace fentevo.Blockships.Data
{
    public class BlockDestroyed
    {
        public int Killer;
        public int Owner;
        public string Type;
        public BlockDestroyed(int killer, int owner, string type)
        {
            Killer = killer;
            Owner = owner;
            Type = type;
        }
    }
}
