/*
 * Tests of separate game parts inside the running scene: terrain generation from item
 * probabilities, the 3-2-1 countdown, pooled lightning sparks, the power icon, and the bullet
 * sparks layer. LoosePartsTests instead builds single components alone on Host, without the scene.
 * These cover a brick wall, a lightning mover, a micro block's lifetime, and MultiKeyDictionary.
 */
using System.Linq;
using DigitalRuby.LightningBolt;
using fentevo.Blockships.Behaviors;
using fentevo.Blockships.Controllers;
using fentevo.Blockships.Entities;
using UnityEngine;
using Xunit;

public class PartsTests : Play
{
    static Transform[] Terrains()
    {
        // Direct children of Level named Terrain; enumerating a Transform yields its children.
        return GameObject.Find("Level").transform.Cast<Transform>().Where(t => t.name == "Terrain").ToArray();
    }

    [Fact]
    public void CreateRandomLevelReplacesTheTerrainWithAtMostOneItemPerLocation()
    {
        // The second call replaces the first call's terrain, so exactly one Terrain remains.
        Run("send Level CreateRandomLevel", "frames 1", "send Level CreateRandomLevel", "frames 1");

        Transform terrain = Assert.Single(Terrains());
        var locations = GameObject.Find("Level").GetComponent<LevelTerrain>().TerrainLocations;
        Assert.All(terrain.Cast<Transform>(), t => Assert.Contains(t.position, locations));
        // No two items share a location.
        Assert.Equal(terrain.childCount, terrain.Cast<Transform>().Select(t => t.position).Distinct().Count());
        Assert.DoesNotContain("ERROR", Log);
    }

    [Theory]
    [InlineData(1f, 0f, "Rock(Clone)", 4)]
    [InlineData(0f, 1f, "Crate(Clone)", 4)]
    [InlineData(0f, 0f, "", 0)]
    public void EachLocationTakesTheItemWhoseRunningTotalPassesTheRoll(float rock, float crate, string item, int count)
    {
        // The first entry is the rock chance and the second the crate chance. With 1 for rock, the
        // running total reaches 1 at the first item, so every one of the four locations takes a
        // rock; with both at 0, none takes anything.
        GameObject.Find("Level").GetComponent<LevelTerrain>().TerrainProb = new[] { rock, crate };
        Run("send Level CreateRandomLevel", "frames 1");

        Transform terrain = Assert.Single(Terrains());
        Assert.Equal(count, terrain.childCount);
        Assert.All(terrain.Cast<Transform>(), t => Assert.Equal(item, t.name));
    }

    [Theory]
    [InlineData(new[] { 0.5f })]
    [InlineData(new[] { -0.1f, 0.5f })]
    [InlineData(new[] { 0.6f, 0.6f })]
    public void WrongProbabilitiesPlaceNothingAndLogTheError(float[] probs)
    {
        GameObject.Find("Level").GetComponent<LevelTerrain>().TerrainProb = probs;
        Run("send Level CreateRandomLevel", "frames 1");

        Assert.Equal(0, GameObject.Find("Terrain").transform.childCount);
        Assert.Contains("ERROR", Log);
    }

    [Fact]
    public void CountdownShowsThreeTwoOneASecondApartAndRestartsOnEnable()
    {
        GameObject countdown = Game.Countdown;
        var number = countdown.GetComponent<Countdown>().Number;
        countdown.SetActive(true);
        Assert.Equal("3", number.text);
        // Each number lasts 50 frames, which the tests treat as one second.
        Run("frames 50");
        Assert.Equal("2", number.text);
        Run("frames 25");
        countdown.SetActive(false);
        // Re-enabling restarts at 3 and the 50-frame timing starts over, even though 25 frames had
        // already passed on 2.
        countdown.SetActive(true);
        Assert.Equal("3", number.text);
        Run("frames 40");
        Assert.Equal("3", number.text);
        Run("frames 10");
        Assert.Equal("2", number.text);
        Run("frames 50");
        Assert.Equal("1", number.text);
    }

    [Fact]
    public void BlockSparksHopAlongTheEdgeWhileSpawnedAndGoManualWhenDespawned()
    {
        GameObject bolt = ObjectPoolManager.Instance.SpawnObject("Lightning", Vector3.zero, Quaternion.identity);
        var sparks = bolt.GetComponent<BlockSparks>();
        Assert.False(bolt.GetComponent<LightningBoltScript>().ManualMode);
        Vector3 end = sparks.endPoint.transform.localPosition;
        int hops = 0;
        // On each hop, the new start is the previous end. The new end lies at least 0.16 away,
        // with x or y at ±0.16.
        for (int i = 0; i < 30; i++)
        {
            Run("frames 1");
            Vector3 start = sparks.startPoint.transform.localPosition, next = sparks.endPoint.transform.localPosition;
            if (next != end)
            {
                hops++;
                Assert.Equal(end, start);
                Assert.True((next - start).magnitude >= 0.16f);
                Assert.True(Mathf.Abs(Mathf.Abs(next.x) - 0.16f) < 1e-5f || Mathf.Abs(Mathf.Abs(next.y) - 0.16f) < 1e-5f);
                end = next;
            }
        }
        // Eight to ten hops in 30 frames is about one every three frames.
        Assert.InRange(hops, 8, 10);
        ObjectPoolManager.Instance.DeSpawnObject(bolt);
        Assert.True(bolt.GetComponent<LightningBoltScript>().ManualMode);
    }

    [Fact]
    public void IconStaysUprightUnderATurningPowerBlock()
    {
        GameObject power = ObjectPoolManager.Instance.SpawnObject("Power", Vector3.zero, Quaternion.Euler(0, 0, 30));
        power.GetComponent<Power>().FlashPowerIcon(true);
        Transform icon = power.transform.Find("Icon");
        for (int i = 1; i <= 5; i++)
        {
            // The block turns another 40° each frame from its starting 30°, and the icon's
            // rotation z component stays 0 to four places.
            power.transform.rotation = Quaternion.Euler(0, 0, 30 + 40 * i);
            Run("frames 1");
            Assert.Equal(0f, icon.rotation.z, 4);
        }
    }

    [Fact]
    public void BulletSparksDrawOnTheBulletsLayer()
    {
        GameObject sparks = ObjectPoolManager.Instance.SpawnObject("Bullet Sparks", Vector3.zero, Quaternion.identity);
        Run("frames 1");

        Assert.Equal("Bullets", sparks.GetComponent<Renderer>().sortingLayerName);
        Assert.DoesNotContain("ERROR", Log);
    }

    [Fact]
    public void KeepButtonFocusStartsWithAnEmptyObject()
    {
        // "New Game Object" is Unity's name for a GameObject created without one. Holding a single
        // component means it has only its Transform.
        GameObject empty = GameObject.Find("New Game Object");

        Assert.NotNull(empty);
        Assert.Single(empty.GetComponents<Component>());
    }
}

/// <summary>
/// These tests do not use the scene. Each starts with Host.Clear and builds only the objects it
/// needs.
/// </summary>
public class LoosePartsTests
{
    [Fact]
    public void WallLaysTwentyFiveBricksOnTheGrid()
    {
        Host.Clear();
        GameObject brick = Host.Asset(new GameObject("Brick"));
        var wall = new GameObject("Wall", typeof(Wall)).GetComponent<Wall>();
        // The wall sits at (10, 10), yet the bricks land between 0 and 4. Twenty-five distinct
        // whole-number points in that square fill the full 5 by 5 grid.
        wall.transform.position = new Vector3(10, 10, 0);
        wall.Brick = brick.transform;
        Host.Frame();

        var bricks = Object.FindObjectsOfType<Transform>().Where(t => t.name == "Brick(Clone)").Select(t => t.position).ToList();
        Assert.Equal(25, bricks.Distinct().Count());
        Assert.All(bricks, p => Assert.True(p.x >= 0 && p.x <= 4 && p.y >= 0 && p.y <= 4 && p.x == (int)p.x && p.y == (int)p.y));
    }

    [Fact]
    public void BlockSparksTestJumpsWithTheBoltAutomaticForLightningTime()
    {
        Host.Clear();
        var test = new GameObject("Sparks Test", typeof(BlockSparksTest)).GetComponent<BlockSparksTest>();
        test.Lightning = new GameObject("Lightning", typeof(LightningBoltScript));
        var bolt = test.Lightning.GetComponent<LightningBoltScript>();
        test.Position1 = new Vector3(-1, 0, 0);
        test.Position2 = new Vector3(1, 0, 0);
        test.MoveTime = 1;
        test.LightningTime = 0.4f;
        // At the 50 frames a second that these timings assume, LightningTime 0.4 is 20 frames, so
        // the bolt is manual after 21. MoveTime 1 is 50 frames, so after 51 the mover jumps to
        // Position2 and the bolt is automatic again.
        Host.Frame();
        Assert.Equal(new Vector3(-1, 0, 0), test.transform.position);
        Assert.False(bolt.ManualMode);
        Host.Frames(21);
        Assert.True(bolt.ManualMode);
        Host.Frames(30);
        Assert.Equal(new Vector3(1, 0, 0), test.transform.position);
        Assert.False(bolt.ManualMode);
        Host.Frames(50);
        Assert.Equal(new Vector3(-1, 0, 0), test.transform.position);
    }

    [Fact]
    public void MicroBlockBreaksWithinItsLifetimeAndResetBringsItBack()
    {
        Host.Clear();
        var piece = new GameObject("Piece", typeof(SpriteRenderer), typeof(Health), typeof(MicroBlock));
        var micro = piece.GetComponent<MicroBlock>();
        micro.Lifetime = 1;
        piece.transform.localPosition = new Vector3(2, 3, 0);
        // With Lifetime 1, 52 frames are enough for the piece to break.
        Host.Frames(52);
        Assert.False(piece.activeSelf);

        piece.transform.localPosition = Vector3.zero;
        piece.GetComponent<SpriteRenderer>().color = Color.red;
        // Reset reactivates the piece, puts back the local position it had at the start, and turns
        // its color back to white.
        micro.Reset();
        Assert.True(piece.activeSelf);
        Assert.Equal(new Vector3(2, 3, 0), piece.transform.localPosition);
        Assert.Equal(Color.white, piece.GetComponent<SpriteRenderer>().color);
        Host.Frames(52);
        Assert.False(piece.activeSelf);
    }

    [Fact]
    public void MultiKeyDictionaryLooksUpByTwoKeysAndGrowsOnALookupByOne()
    {
        var d = new MultiKeyDictionary<int, string, float>();
        d[1]["a"] = 2;

        Assert.Equal(2, d[1]["a"]);
        Assert.True(d.ContainsKey(1, "a"));
        Assert.False(d.ContainsKey(1, "b"));
        Assert.False(d.ContainsKey(7, "a"));
        Assert.Single(d);
        // Indexing by one key adds an empty inner dictionary for 7, so the count grows from 1 to
        // 2.
        Assert.Empty(d[7]);
        Assert.Equal(2, d.Count);
    }
}
