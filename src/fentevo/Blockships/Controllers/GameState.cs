/*
 * Names each phase of the game, from the start menu through battle to the trailer.
 */
namespace fentevo.Blockships.Controllers
{
    public enum GameState
    {
        Empty,
        StartMenu,
        PlayerSelect,
        Battle,
        BattleReset,
        PostBattle,
        Trailer
    }
}
