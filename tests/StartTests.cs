using System.Linq;
using fentevo.Blockships.Controllers;
using fentevo.Blockships.Entities;
using UnityEngine;
using Xunit;

public class StartTests : Play
{
    [Fact]
    public void TheExampleScriptRunsFromTheMenuIntoABattleOfTwoShips()
    {
        StartBattle();

        Assert.Equal(GameState.Battle, Game.GameState);
        Assert.Equal(2, Object.FindObjectsOfType<Core>().Count(c => c.GetComponent<PlayerController>().enabled));
        Assert.Contains("state Battle", Script.Look());
        Assert.DoesNotContain("ERROR", Log);
    }
}
