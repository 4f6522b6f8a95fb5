/*
 * Round, post-battle and crusher tests that drive the game through script lines passed to Run
 * ("frames n" advances time, "tap", "axis" and "send" feed input) and then assert on the game
 * controller, HUD and level crusher. The helpers index players from 0 for Ship and Kill, but Score
 * reads the post-battle panel by a 1-based path, so Score(1, ...) shows the player that Ship(0)
 * returns. Kill calls Health.Die on a core, passing the killer's index, with -1 for none.
 * LevelSize is the crusher level rect's sizeDelta, which the crusher tests shrink and reopen.
 */
using System.Linq;
using fentevo.Blockships.Behaviors;
using fentevo.Blockships.Controllers;
using fentevo.Blockships.Entities;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class RoundsTests : Play
{
    static Core Ship(int player)
    {
        return Game.GetPlayer(player);
    }

    static void Kill(int player, int killer)
    {
        Ship(player).GetComponent<Health>().Die(killer);
    }

    static Vector2 LevelSize
    {
        get { return LevelCrusher.Instance.Level.sizeDelta; }
    }

    /// <summary>
    /// Compares within ±0.01, because the crusher moves the width in float steps and it never lands
    /// exactly on a whole number.
    /// </summary>
    static void AssertWidth(float width)
    {
        Assert.InRange(LevelSize.x, width - 0.01f, width + 0.01f);
    }

    /// <summary>
    /// Builds a child path such as "P2/Round Wins" under the post-battle panel and returns that
    /// label's Text.
    /// </summary>
    static Text Score(int player, string text)
    {
        return Game.postBattle.transform.Find("P" + player + "/" + text).GetComponent<Text>();
    }

    [Fact]
    public void TheLastCoreLeftWinsTheRoundThePointFliesAndTheNextRoundStarts()
    {
        StartBattle();
        Kill(0, 1);
        // After a kill, the round stays in Battle for a settling window: still Battle at 45
        // frames, BattleReset by 55.
        Run("frames 45");
        Assert.Equal(GameState.Battle, Game.GameState);
        Run("frames 10");
        Assert.Equal(GameState.BattleReset, Game.GameState);
        Assert.Equal(1, Game.PlayerData[1].RoundWins);
        // Every surviving block now counts player 1's core as its owner.
        Assert.All(Game.BlocksInPlay, b => Assert.Equal(1, b.GetComponent<Block>().CorePlayer));

        // BACK is for battles only; 3 s on, the point sets off from the winner's ship.
        Run("tap 1 BACK", "frames 148");
        Assert.Equal(GameState.BattleReset, Game.GameState);
        Assert.True(Game.HUD.Point.gameObject.activeSelf);
        // The point starts at this fixed position from the winner's ship.
        Assert.Equal(new Vector3(5, 2.5f, 0), Game.HUD.Point.transform.position);
        // The winner's score-row marker stays hidden until the point lands.
        Assert.False(Game.HUD.ScoreRows[1].GetComponentInChildren<SpriteRenderer>().enabled);
        Assert.False(Ship(1).gameObject.activeSelf);

        Run("frames 100");
        // The landed point shows one marker in the second of four slots, for player index 1.
        Assert.Contains("hud markers shown 0 1 0 0\n", Script.Look());
        Assert.Equal(GameState.Battle, Game.GameState);
        Assert.True(Game.Countdown.activeSelf);
        // The field is rebuilt with a fresh set of 9 blocks, and the level is back at its full
        // 16×9.
        Assert.Equal(9, Game.BlocksInPlay.Count);
        Assert.Equal(new Vector2(16, 9), LevelSize);
        for (int p = 0; p < 2; p++)
        {
            Assert.True(Ship(p).gameObject.activeSelf);
            // Both ships are back at their spawns, with control disabled while the countdown runs.
            Assert.False(Ship(p).GetComponent<PlayerController>().enabled);
            Assert.Equal(Game.PlayerSpawns[p].transform.position, Ship(p).transform.position);
        }
    }

    [Fact]
    public void CoresThatDieWithinTheSettlingSecondLeaveTheRoundWithoutAWinner()
    {
        StartBattle();
        Kill(0, 1);
        Run("frames 25");
        // The second core dies 25 frames after the first, inside the settling window, so neither
        // player is credited.
        Kill(1, -1);
        Run("frames 30");
        Assert.Equal(GameState.BattleReset, Game.GameState);
        Assert.All(Game.PlayerData, d => Assert.Equal(0, d.RoundWins));
        Run("frames 200");
        Assert.False(Game.HUD.Point.gameObject.activeSelf);
        Assert.Contains("hud markers shown 0 0 0 0\n", Script.Look());
    }

    [Fact]
    public void OfThreeShipsTheRoundGoesOnUntilOneIsLeft()
    {
        Run("frames 5", "send GameController PlayerSelect", "frames 5");
        for (int step = 0; step < 3; step++)
        {
            // Each of three steps taps START for three players; the first step waits 110 frames
            // and the later ones 50.
            Run("tap 0 START", "tap 1 START", "tap 2 START", step == 0 ? "frames 110" : "frames 50");
        }
        Run("frames 300");
        Assert.Equal(GameState.Battle, Game.GameState);
        Kill(0, 2);
        Run("frames 60");
        // A single kill among three ships must not end the round.
        Assert.Equal(GameState.Battle, Game.GameState);
        Kill(1, 2);
        Run("frames 55");
        Assert.Equal(GameState.BattleReset, Game.GameState);
        // PlayerData always has four slots, so the unused fourth one shows 0.
        Assert.Equal(new[] { 0, 0, 1, 0 }, Game.PlayerData.Select(d => d.RoundWins));
        Assert.Equal(2, Game.PlayerData[2].CoreKills);
    }

    [Fact]
    public void AtTheWinConditionPostBattleShowsEachActivePlayersScoresAndShipsUntilSelect()
    {
        StartBattle();
        // Round one ends in a suicide, yet player 1 still gets the round win; the second kill then
        // reaches the win condition.
        Kill(0, 0);
        Run("frames 300");
        Kill(0, 1);
        Run("frames 260");

        Assert.Equal(GameState.PostBattle, Game.GameState);
        string[] texts = { "Player", "Round Wins", "Core Kills", "Suicides", "Blocks Destroyed" };
        // Player index 0 appears in panel "P1": one suicide and no wins.
        Assert.Equal(new[] { "Player 1", "0", "0", "1", "1" }, texts.Select(t => Score(1, t).text));
        Assert.Equal(new[] { "Player 2", "2", "1", "0", "1" }, texts.Select(t => Score(2, t).text));
        // Panels 3 and 4 have no active player, so their texts stay fully transparent.
        Assert.All(texts, t => Assert.Equal(0, Score(3, t).color.a));
        Assert.All(texts, t => Assert.Equal(0, Score(4, t).color.a));
        Core[] clones = Object.FindObjectsOfType<Core>().Where(c => c.isClone).OrderBy(c => c.PlayerId).ToArray();
        Assert.Equal(new[] { 0, 1 }, clones.Select(c => c.PlayerId));
        Assert.Equal(Game.PlayerSpawns[0].transform.position, clones[0].transform.position);

        Run("axis 1 Horizontal -1", "frames 20", "axis 1 Horizontal 0");
        // Clones still take input: player 1's clone moves left after 20 frames of held axis.
        Assert.True(clones[1].transform.position.x < 4);

        Run("tap 0 SELECT");
        Assert.Equal(GameState.StartMenu, Game.GameState);
        Assert.False(Game.postBattle.activeSelf);
        Assert.Empty(Game.BlocksInPlay);
        Assert.Empty(Object.FindObjectsOfType<Core>());
    }

    [Fact]
    public void PostBattleRespawnsTheBiggestShipAsBuiltAndStartLeavesIt()
    {
        StartBattle();
        // With the win condition at 1, a single kill ends the match and goes to PostBattle.
        Game.RoundWinCondition = 1;
        Block gun = Game.SpawnNewBlock("Gun", Vector3.zero, Quaternion.identity).GetComponent<Block>();
        Block block = Game.SpawnNewBlock("Block", Vector3.zero, Quaternion.identity).GetComponent<Block>();
        // The gun sits 0.32 above the core, and the block 0.32 right of the gun.
        Ship(1).GetComponent<Attractor>().Attach(gun, new Vector3(0, 0.32f, 0));
        gun.GetComponent<Attractor>().Attach(block, new Vector3(0.32f, 0, 0));
        // The ship shrinks again before the end; the biggest one is kept.
        block.GetComponent<Attractor>().Release();
        Kill(0, 1);
        Run("frames 260");

        Assert.Equal(GameState.PostBattle, Game.GameState);
        Core clone = Object.FindObjectsOfType<Core>().Single(c => c.isClone && c.PlayerId == 1);
        // The clone rebuilds the same offsets, so the released block is still found on it.
        Transform cloneGun = clone.transform.Cast<Transform>().First(t => t.GetComponent<Gun>() && t.localPosition == new Vector3(0, 0.32f, 0));
        Block cloneBlock = cloneGun.GetComponentsInChildren<Block>().First(b => b.transform.localPosition == new Vector3(0.32f, 0, 0));
        Assert.True(cloneGun.GetComponent<Block>().isClone && cloneBlock.isClone);
        Assert.Equal(1, cloneBlock.CorePlayer);

        Run("tap 1 START");
        Assert.Equal(GameState.StartMenu, Game.GameState);
        Assert.Empty(Game.BlocksInPlay);
    }

    [Fact]
    public void BackInBattleReturnsToTheMenuClearsTheFieldAndTheCrusherOpens()
    {
        StartBattle();
        Run("frames 570");
        AssertWidth(12);
        // Adds a score marker so the test can check that BACK clears the score rows.
        Game.HUD.UpdateScore(1, 1, Ship(1).gameObject);

        Run("tap 0 BACK");
        Assert.Equal(GameState.StartMenu, Game.GameState);
        Assert.True(Game.MainMenu.activeSelf);
        Assert.False(Game.GetComponent<AudioSource>().isPlaying);
        Assert.Empty(Game.BlocksInPlay);
        Assert.Empty(Object.FindObjectsOfType<Core>());
        Assert.False(Game.HUD.Point.gameObject.activeSelf);
        Assert.All(Game.HUD.ScoreRows, r => Assert.Equal(0, r.transform.childCount));
        Assert.Equal(LevelCrusher.CrushState.Open, LevelCrusher.Instance.CrushingState);
        // While it reopens, the level never narrows below the width it had reached.
        for (int f = 0; f < 100; f++)
        {
            Assert.True(LevelSize.x >= 12);
            Run("frames 1");
        }
        Assert.Equal(new Vector2(16, 9), LevelSize);
        Assert.Equal(LevelCrusher.CrushState.Waiting, LevelCrusher.Instance.CrushingState);
        // The left wall sits at half the reopened width, at -8.
        Assert.Equal(-8, GameObject.Find("Left Wall").transform.position.x, 0.01f);
    }

    [Fact]
    public void ARoundThatEndsMidPulseLeavesTheNextWarningItsSiren()
    {
        StartBattle();
        Run("frames 385");
        Assert.Equal(LevelCrusher.CrushState.Warning, LevelCrusher.Instance.CrushingState);
        Kill(0, 1);
        // After these 755 frames the next warning is underway, and its siren must be playing.
        Run("frames 755");
        Assert.Equal(LevelCrusher.CrushState.Warning, LevelCrusher.Instance.CrushingState);
        Assert.True(GameObject.Find("Crush Warning").GetComponent<AudioSource>().isPlaying);
    }

    [Fact]
    public void TheCrusherWarnsThenCrushesStepByStepAndItsWallsKillOnlyWhatTheyNewlyTouchWhileCrushing()
    {
        StartBattle();
        // The ships keep clear of the walls; one block touches the right wall while it waits, one
        // is in its way.
        Ship(0).transform.position = new Vector3(-1, 0, 0);
        Ship(1).transform.position = new Vector3(1, 0, 0);
        GameObject touching = Game.SpawnNewBlock("Block", new Vector3(8.3f, 0, 0), Quaternion.identity);
        GameObject inTheWay = Game.SpawnNewBlock("Block", new Vector3(7, 0, 0), Quaternion.identity);
        Animator edge = GameObject.Find("Right Edge").GetComponent<Animator>();
        Run("frames 360");
        Assert.Equal(LevelCrusher.CrushState.Warning, LevelCrusher.Instance.CrushingState);
        Assert.Equal(2, edge.GetInteger("State"));
        Assert.True(GameObject.Find("Crush Warning").GetComponent<AudioSource>().isPlaying);
        Assert.True(GameObject.Find("Warning").GetComponent<Text>().color.a > 0);
        // The warning outline is drawn narrower than the level but wider than the next crushed
        // width.
        float outline = ((RectTransform)GameObject.Find("Crush Warning").transform).sizeDelta.x;
        Assert.InRange(outline, 12, 15.9f);
        Assert.Equal(new Vector2(16, 9), LevelSize);

        Run("frames 100");
        Assert.Equal(LevelCrusher.CrushState.Crushing, LevelCrusher.Instance.CrushingState);
        Assert.Equal(3, edge.GetInteger("State"));
        Assert.True(LevelCrusher.Instance.GetComponent<AudioSource>().isPlaying);
        Assert.InRange(LevelSize.x, 12.1f, 15.9f);
        // The right wall follows the shrinking level edge within 0.1.
        Assert.InRange(GameObject.Find("Right Wall").transform.position.x - LevelSize.x / 2, -0.01f, 0.1f);

        Run("frames 100");
        AssertWidth(12);
        Assert.Equal(1, LevelCrusher.Instance.CurrentWait);
        // The first crush kills the block the wall newly reaches and spares the one it was already
        // touching.
        Assert.False(inTheWay.activeSelf);
        Assert.True(touching.activeSelf);
        // Blocks killed by walls count toward no player's BlocksDestroyed.
        Assert.All(Game.PlayerData, d => Assert.Empty(d.BlocksDestroyed));

        Run("frames 600");
        AssertWidth(8);
        // The width stops at 8; after that the crusher only waits.
        Run("frames 500");
        Assert.Equal(LevelCrusher.CrushState.Waiting, LevelCrusher.Instance.CrushingState);
        AssertWidth(8);
    }
}
