using System.Linq;
using fentevo.Blockships.Behaviors;
using fentevo.Blockships.Controllers;
using fentevo.Blockships.Entities;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class LobbyTests : Play
{
    static Core P1
    {
        get { return Game.GetPlayer(0); }
    }

    static bool Shown(int player, int button)
    {
        return Game.PlayerSelectScreen.transform.Find("P" + player + "/Button " + button).gameObject.activeSelf;
    }

    static int Seen(string name)
    {
        return Object.FindObjectsOfType<SpriteRenderer>().Count(r => r.name == name && r.enabled);
    }

    /// <summary>
    /// The newest free block of that prefab, brought to touch P1's core on one side.
    /// </summary>
    static Block Bring(string prefab, float x, float y)
    {
        Block block = Game.BlocksInPlay.Select(b => b.GetComponent<Block>()).Last(b => b.name == prefab && b.CorePlayer < 0);
        block.transform.position = P1.transform.position + new Vector3(x, y, 0);
        Run("frames 2");
        return block;
    }

    static void Join(params int[] players)
    {
        foreach (int p in players)
        {
            Run("tap " + p + " START");
        }
    }

    [Fact]
    public void TheLobbyOpensWithTheGreyCrossFourJoinButtonsAndThePadsLogged()
    {
        Run("send GameController PlayerSelect", "frames 1");

        Assert.Equal(GameState.PlayerSelect, Game.GameState);
        Assert.Equal(20, Seen("Grey Block"));
        Assert.All(Enumerable.Range(1, 4), p => Assert.True(Shown(p, 1) && !Shown(p, 2) && !Shown(p, 3)));
        Assert.Contains("Rewired found 4 joysticks attached.", Log);
        Assert.Contains("Action \"FIRE\" is bound to \"Button A", Log);
    }

    [Fact]
    public void StartJoinsAPlayerWhoseCoreShowsAfterTwoSecondsBesideTheLeftStickPrompt()
    {
        Run("send GameController PlayerSelect", "frames 1");
        Join(1);

        Assert.Equal(new Vector3(5, 2.5f, 0), Game.GetPlayer(1).transform.position);
        Assert.False(Game.GetPlayer(1).GetComponent<Renderer>().enabled);
        Assert.Equal(new Vector3(7, 2.5f, 0), GameObject.Find("Left Stick(Clone)").transform.position);
        Assert.False(Shown(2, 1));
        Assert.True(Shown(1, 1));

        Run("frames 100");

        Assert.True(Game.GetPlayer(1).GetComponent<Renderer>().enabled);
        Assert.True(Game.GetPlayer(1).GetComponent<PlayerController>().enabled);
        Assert.False(Shown(2, 2));
    }

    [Fact]
    public void TheTutorialStepsFollowWhatThePlayerDoesAndALostBlockComesBack()
    {
        Run("send GameController PlayerSelect", "frames 1", "tap 0 START", "frames 100");
        Assert.Null(GameObject.Find("Spawner"));

        Run("axis 0 Horizontal 1", "frames 10", "axis 0 Horizontal 0", "frames 60");
        P1.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
        Assert.Null(GameObject.Find("Left Stick(Clone)"));
        Assert.NotNull(GameObject.Find("Spawner"));
        Run("frames 50");
        Block first = Bring("Block", 0.3f, 0);
        first.GetComponent<Health>().Die(-1);
        Run("frames 60");
        first = Bring("Block", 0.3f, 0);
        Assert.Equal(P1.transform, first.transform.parent);
        Assert.Contains("Attached!", Log);

        Run("tap 0 RELEASE", "frames 110");
        Assert.Contains("Detached!", Log);
        first.transform.position += new Vector3(0, -3, 0);
        Block gun = Bring("Gun", 0.3f, 0);
        Assert.Equal(P1.transform, gun.transform.parent);
        Assert.DoesNotContain(Game.BlocksInPlay, b => b.name == "Gun" && b.GetComponent<Block>().CorePlayer < 0);

        Run("tap 0 FIRE", "frames 110");
        Bring("Block", -0.3f, 0);
        Bring("Gun", 0, 0.3f);
        Assert.Equal(4, P1.Size);
        Assert.DoesNotContain(Game.BlocksInPlay, b => b.name == "Power");

        Run("frames 180");
        Bring("Power", 0, -0.3f);
        Assert.False(Shown(1, 2));
        Run("frames 60");

        Assert.Contains("Power HasChildren!", Log);
        Assert.True(Shown(1, 2));
        Assert.Equal(5, P1.Size);
    }

    [Fact]
    public void StartSkipsTheTutorialThenReadiesAndAllReadyPlayersStartTheBattleUnlessSomeoneJoins()
    {
        Run("send GameController PlayerSelect", "frames 1");
        Join(0, 1);
        Join(0);
        Assert.False(Shown(1, 2) || Shown(1, 3));
        Run("frames 60");
        Assert.True(Shown(1, 2));
        Join(0);
        Assert.True(Shown(1, 3));
        Assert.False(Game.PlayerSelectScreen.GetComponent<PlayerSelect>().Countdown.activeSelf);

        Join(1);
        Run("frames 60");
        Join(1);
        Assert.True(Game.PlayerSelectScreen.GetComponent<PlayerSelect>().Countdown.activeSelf);
        Join(2);
        Run("frames 200");
        Assert.Equal(GameState.PlayerSelect, Game.GameState);
        Assert.False(Game.PlayerSelectScreen.GetComponent<PlayerSelect>().Countdown.activeSelf);

        Run("tap 2 BACK", "frames 30", "tap 1 START", "frames 198");
        Assert.Equal(GameState.PlayerSelect, Game.GameState);
        Run("frames 2");

        Assert.Equal(GameState.Battle, Game.GameState);
        Assert.False(Game.PlayerSelectScreen.activeSelf);
        Run("frames 5");
        Assert.Equal(0, Seen("Grey Block"));
    }

    [Fact]
    public void BackUnreadiesThenRemovesThePlayerAndWithNobodyLeftReturnsToTheMenu()
    {
        Run("send GameController PlayerSelect", "frames 1", "tap 0 START", "tap 0 START", "frames 60", "tap 0 START");
        Core core = P1;
        Assert.True(Shown(1, 3));

        Run("tap 0 BACK");
        Assert.True(Shown(1, 2) && !Shown(1, 3));
        Assert.True(core.gameObject.activeSelf);

        Run("tap 0 BACK");
        Assert.False(core.gameObject.activeSelf);
        Assert.True(Shown(1, 1) && !Shown(1, 2));
        Assert.False(Game.ActivePlayers[0]);
        Assert.DoesNotContain(Game.BlocksInPlay, b => b.activeSelf && b.GetComponent<Block>().CorePlayer < 0);

        Run("tap 0 BACK");
        Assert.Equal(GameState.PlayerSelect, Game.GameState);
        Run("frames 25", "tap 0 BACK");

        Assert.Equal(GameState.StartMenu, Game.GameState);
        Assert.True(Game.MainMenu.activeSelf);
        Assert.False(Game.PlayerSelectScreen.activeSelf);
    }
}
