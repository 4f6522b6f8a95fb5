/*
 * Tests that drive the player-select lobby through script commands and check joining, readying,
 * the countdown, backing out, and the one-player tutorial that feeds blocks to player 1's core.
 * Small readers inspect lobby state: which numbered button a slot shows, whether a whole log line
 * appeared, and which block is still unattached. Join and Move bring a test to a known point. Join
 * opens the lobby and joins pads. Move passes the tutorial's first step and parks the core. Later
 * steps are then driven by Bring, which places a free block against the core, and checked through
 * log lines.
 */
using System.Linq;
using fentevo.Blockships.Behaviors;
using fentevo.Blockships.Controllers;
using fentevo.Blockships.Entities;
using UnityEngine;
using Xunit;

public class LobbyTests : Play
{
    /// <summary>
    /// The PlayerSelect component on the lobby screen; the tests read its Players slots and its
    /// Countdown object.
    /// </summary>
    static PlayerSelect Lobby
    {
        get { return Game.PlayerSelectScreen.GetComponent<PlayerSelect>(); }
    }

    /// <summary>
    /// Finds the child named "Button " plus the number under that player's slot. Across these
    /// tests, Button 1 shows before joining, Button 2 after joining, and Button 3 once ready.
    /// </summary>
    static bool Shown(int player, int button)
    {
        return Lobby.Players[player].transform.Find("Button " + button).gameObject.activeSelf;
    }

    /// <summary>
    /// Matches whole lines only, so "FIRE" must be a line by itself; the checks that use
    /// Log.Contains also match text inside a longer line.
    /// </summary>
    bool Logged(string line)
    {
        return Log.Split('\n').Contains(line);
    }

    /// <summary>
    /// Opens the lobby and joins the players; their cores take input 2 s later.
    /// </summary>
    static void Join(params int[] players)
    {
        // The two frames let the lobby screen come up before any pad taps START.
        Run("send GameController PlayerSelect", "frames 2");
        foreach (int p in players)
        {
            Run("tap " + p + " START");
        }
        // These 100 frames are the 2 s after which the joined cores take input.
        Run("frames 100");
    }

    static GameObject Free(string name)
    {
        // A CorePlayer below zero marks a block that no core holds. The Unity bool test skips
        // destroyed entries. It returns null when no such block is active, which tests assert on.
        return Game.BlocksInPlay.FirstOrDefault(b => b && b.activeInHierarchy && b.name == name && b.GetComponent<Block>().CorePlayer < 0);
    }

    /// <summary>
    /// Puts the free block of that name against player 1's core at side, as if flown there.
    /// </summary>
    static GameObject Bring(string name, float x, float y)
    {
        // Bring needs a free block of that name, since Free may return null. The core's velocity
        // is zeroed so the offset is measured from a core that stays put.
        Core core = Game.GetPlayer(0);
        core.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
        GameObject block = Free(name);
        // An offset of 0.3 on one axis puts the block at that side of the core; for example (0,
        // -0.3) puts it below.
        block.transform.position = core.transform.position + new Vector3(x, y, 0);
        // Two frames let physics register the contact and the attach.
        Run("frames 2");
        return block;
    }

    /// <summary>
    /// Step 0: moving faster than 1; the first block comes 2 s later. The core then waits below
    /// the ground where the tutorial drops its blocks, so that none lands on the ship.
    /// </summary>
    static void Move()
    {
        // Three frames of full right input take the core past step 0's speed of 1.
        Run("axis 0 Horizontal 1", "frames 3", "axis 0 Horizontal 0");
        Game.GetPlayer(0).transform.position = new Vector3(-5, -2, 0);
        // This covers the 100 frames until the first block comes, plus margin.
        Run("frames 105");
    }

    [Fact]
    public void TheLobbyJoinsPlayersReadiesThemAndStartsTheBattleAfterItsCountdown()
    {
        Run("send GameController PlayerSelect", "frames 2");
        string look = Script.Look();
        Assert.Contains("also seen Grey Block x20", look);
        // Each of the four lobby slots lists a Button 1, since nobody has joined yet.
        Assert.Equal(4, look.Split('\n').Count(l => l.Contains("/Button 1: ")));
        Assert.Contains("Action \"START\" is bound to \"Start", Log);

        Run("tap 0 START");
        look = Script.Look();
        // The joined core appears at once but stays hidden until its 2 s pass.
        Assert.Contains("ship P1 at (-5.00, 2.50, 0.00): Core;", look);
        Assert.Contains(", hidden", look);
        Assert.Contains("Left Stick(Clone) x1", look);
        Assert.False(Shown(0, 1));
        // Pad 1 joins here. A joined player needs two START taps, a few frames apart, before it
        // shows Button 3, so pad 0's tap here leaves it on Button 2.
        Run("frames 100", "tap 1 START", "tap 0 START", "frames 10");
        Assert.DoesNotContain(", hidden", Script.Look().Split('\n').First(l => l.StartsWith("ship P1")));
        Assert.True(Shown(0, 2));
        Run("tap 0 START", "tap 1 START", "frames 10", "tap 1 START");
        Assert.True(Shown(0, 3) && Shown(1, 3));
        Assert.True(Lobby.Countdown.activeSelf);

        // Together with the 20 frames that follow, this brackets the end of the countdown between
        // 194 and 214 frames after the last player readied.
        Run("frames 194");
        Assert.Equal(GameState.PlayerSelect, Game.GameState);
        Run("frames 20");
        Assert.Equal(GameState.Battle, Game.GameState);
        Assert.False(Game.PlayerSelectScreen.activeSelf);
        Assert.DoesNotContain("Grey Block", Script.Look());
    }

    [Fact]
    public void TheTutorialAdvancesAsThePlayerMovesAttachesReleasesFiresAndBuilds()
    {
        Join(0);
        Move();
        // Steps after Move are followed through log lines: Attached!, Detached!, FIRE and Kids4.
        Bring("Block", 0.3f, 0);
        Assert.True(Logged("Attached!"));
        Run("tap 0 RELEASE", "frames 105");
        Assert.True(Logged("Detached!"));
        GameObject gun = Bring("Gun", 0, 0.3f);
        Assert.NotNull(gun.transform.parent);
        Run("tap 0 FIRE", "frames 105");
        Assert.True(Logged("FIRE"));
        Bring("Block", -0.3f, 0);
        Bring("Gun", 0, -0.3f);
        Assert.True(Logged("Kids4"));
        Assert.Null(Free("Power"));
        // The power cell appears only after these 180 frames. It is brought at 0.6 above the core,
        // on top of the gun.
        Run("frames 180");
        Assert.NotNull(Bring("Power", 0, 0.6f).transform.parent);
        // The slot's Button 2 comes back 52 frames after the power cell attaches.
        Assert.False(Shown(0, 2));
        Run("frames 52");
        Assert.True(Shown(0, 2));
        Assert.DoesNotContain("ERROR", Log);
    }

    [Fact]
    public void BlocksTakenTogetherPastFourStillBringThePowerCell()
    {
        Join(0);
        Move();
        // The block attaches and is then moved 3 units down before it is released.
        Bring("Block", 0.3f, 0).transform.position += new Vector3(0, -3, 0);
        Run("tap 0 RELEASE", "frames 105");
        Bring("Gun", 0, 0.3f);
        Run("tap 0 FIRE", "frames 105");
        Vector3 core = Game.GetPlayer(0).transform.position;
        // At least three free blocks must remain. Three are placed at once against the core, which
        // already holds the gun, so the size becomes 5.
        GameObject[] free = Game.BlocksInPlay.Where(b => b.GetComponent<Block>().CorePlayer < 0).ToArray();
        free[0].transform.position = core + new Vector3(0.3f, 0, 0);
        free[1].transform.position = core + new Vector3(-0.3f, 0, 0);
        free[2].transform.position = core + new Vector3(0, -0.3f, 0);
        Run("frames 2");
        Assert.Equal(5, Game.GetPlayer(0).Size);

        Run("frames 180");
        Assert.NotNull(Free("Power"));
    }

    [Fact]
    public void BackUnreadiesAReadyPlayerThenRemovesItAndWithNobodyJoinedGoesBackToTheMenu()
    {
        Join(0, 1);
        Run("tap 0 START", "tap 1 START", "frames 60", "tap 0 START", "tap 1 START");
        Assert.True(Lobby.Countdown.activeSelf);
        // The first BACK only unreadies, which also stops the countdown.
        Run("tap 0 BACK");
        Assert.True(Shown(0, 2));
        Assert.False(Lobby.Countdown.activeSelf);

        Core core = Game.GetPlayer(0);
        Run("tap 0 BACK", "frames 5");
        Assert.False(core.gameObject.activeSelf);
        Assert.True(Shown(0, 1) && !Shown(0, 2));
        // Five blocks are still active in play after the player leaves.
        Assert.Equal(5, Game.BlocksInPlay.Count(b => b && b.activeSelf));
        // Pad 2 never joined. The state stays PlayerSelect until, with nobody left, a BACK after
        // 30 frames returns to the start menu.
        Run("tap 2 BACK", "frames 30", "tap 1 BACK", "tap 1 BACK");
        Assert.Equal(GameState.PlayerSelect, Game.GameState);
        Run("frames 30", "tap 1 BACK");
        Assert.Equal(GameState.StartMenu, Game.GameState);
        Assert.False(Game.PlayerSelectScreen.activeSelf);
    }

    [Fact]
    public void TheCountdownNeedsTwoPlayersAllReadyAndANewJoinCancelsIt()
    {
        Join(0);
        Run("tap 0 START", "frames 10", "tap 0 START");
        Assert.True(Shown(0, 3));
        Assert.False(Lobby.Countdown.activeSelf);
        // Two players joined but only one ready does not start the countdown.
        Run("tap 1 START", "frames 10", "tap 0 START");
        Assert.False(Lobby.Countdown.activeSelf);
        Run("tap 1 START", "frames 10", "tap 1 START");
        Assert.True(Lobby.Countdown.activeSelf);
        // Pad 2 joins 100 frames into the countdown; 150 more frames pass and the game is still in
        // the lobby.
        Run("frames 100", "tap 2 START", "frames 150");
        Assert.False(Lobby.Countdown.activeSelf);
        Assert.Equal(GameState.PlayerSelect, Game.GameState);
    }

    [Fact]
    public void AfterABattleTheLobbyForgetsWhoWasReady()
    {
        StartBattle();
        Run("tap 0 BACK");
        Join(0, 1);
        // Only pad 0 readies. No countdown shows, so pad 1 carries no ready state over from the
        // battle.
        Run("tap 0 START", "frames 50", "tap 0 START", "frames 5");
        Assert.True(Shown(0, 3));
        Assert.False(Lobby.Countdown.activeSelf);
        Core core = Game.GetPlayer(1);
        // A single BACK removes a player that is not ready.
        Run("tap 1 BACK", "frames 5");
        Assert.False(core.gameObject.activeSelf);
    }

    [Fact]
    public void TheStepsWaitForTheirConditionsAndALostBlockComesBack()
    {
        Join(0);
        // An input of 0.03 held for 200 frames stays under step 0's threshold, so no block spawner
        // appears.
        Run("axis 0 Horizontal 0.03", "frames 200", "axis 0 Horizontal 0");
        Assert.DoesNotContain("Spawner", Script.Look());
        Move();
        GameObject first = Free("Block");
        // Losing the tutorial's block brings a Spawner, and a new free Block 50 frames later.
        first.GetComponent<Health>().Die(-1);
        Run("frames 2");
        Assert.Contains("Spawner x1", Script.Look());
        Run("frames 50");
        Assert.NotNull(Free("Block"));

        Bring("Block", 0.3f, 0);
        // FIRE before a gun is attached is not logged.
        Run("tap 0 RELEASE", "frames 105", "tap 0 FIRE", "frames 105");
        Assert.False(Logged("FIRE"));
        Bring("Gun", 0, 0.3f);
        Run("tap 0 FIRE", "frames 60");
        Assert.True(Logged("FIRE"));
    }

    [Fact]
    public void ACoreThatDiesInTheLobbyComesBackAtItsSpawnPoint()
    {
        Join(0);
        Run("axis 0 Horizontal 1", "frames 20", "axis 0 Horizontal 0", "frames 60");
        // The core comes back active at its spawn point and hidden again.
        Game.GetPlayer(0).GetComponent<Health>().Die(1);
        Run("frames 2");
        Core core = Game.GetPlayer(0);
        Assert.True(core.gameObject.activeSelf);
        Assert.Equal(Game.PlayerSpawns[0].transform.position, core.transform.position);
        Assert.Contains(", hidden", Script.Look());
    }

    [Fact]
    public void SkippingBringsTheRemainingBlocksAroundTheSpawnPoint()
    {
        Join(0);
        // START right after joining skips the tutorial. It places the remaining free blocks within
        // 0.5 to 2 units of the spawn horizontally and 0.5 to 1.5 units vertically.
        Run("tap 0 START", "frames 60");
        Assert.Contains("free blocks Block x2 Gun x2 Power x1", Script.Look());
        Vector3 spawn = Game.PlayerSpawns[0].transform.position;
        foreach (GameObject b in Game.BlocksInPlay)
        {
            float x = Mathf.Abs(b.transform.position.x - spawn.x), y = Mathf.Abs(b.transform.position.y - spawn.y);
            Assert.True(x >= 0.5f && x <= 2 && y >= 0.5f && y <= 1.5f, b.name + " at " + b.transform.position);
        }
    }
}
