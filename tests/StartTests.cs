/*
 * Smoke tests of the script runner: the example start script reaches a two-ship battle without
 * errors, and unreadable lines are logged one per line and then skipped.
 */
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
        // Only the cores with an enabled PlayerController are counted as battle ships.
        Assert.Equal(2, Object.FindObjectsOfType<Core>().Count(c => c.GetComponent<PlayerController>().enabled));
        Assert.Contains("state Battle", Script.Look());
        Assert.DoesNotContain("ERROR", Log);
    }

    [Fact]
    public void ALineTheScriptCannotReadIsReportedInOneLineAndTheScriptGoesOn()
    {
        Run("frames x", "tap 9 START", "tap 0 JUMP", "axis 0 Horizontal", "send Options SFXUpdateVolume abc", "frames 3");

        string[] lines = Log.Split('\n', System.StringSplitOptions.RemoveEmptyEntries);
        // Each of the five faulty lines yields exactly one log line, either "bad line: " or the
        // failed send.
        Assert.Equal(5, lines.Count(l => l.StartsWith("bad line: ") || l.StartsWith("ERROR: Failed to call function SFXUpdateVolume")));
        // The faulty "frames x" must not advance time, so only the final "frames 3" adds frames.
        Assert.Equal(4, Time.frameCount);
    }
}
