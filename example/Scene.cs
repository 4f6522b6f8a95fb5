/*
 * Builds, in code, the scene the game's scripts expect, with the names they look up, and the
 * Rewired players and pads, so the input script has a world to drive. Build first empties Host and
 * the input manager. It then makes the prefabs: blocks, cores, bullet and effects. The camera,
 * level, HUD and GameController follow, and the prefabs are handed to GameController's pooled and
 * block fields. Last come the menus, lobby and score screens. Every object comes from Make, which
 * attaches the components, sets the parent and sets the active flag. Prefab sends Make's result
 * through Host.Asset, and BlockPrefab gives every block kind the same body, health and child
 * objects.
 */
using System;
using System.Linq;
using DigitalRuby.LightningBolt;
using fentevo.Blockships.Behaviors;
using fentevo.Blockships.Controllers;
using fentevo.Blockships.Entities;
using Rewired;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

/// <summary>
/// What Unity would load from the game's scene: the objects with the names the scripts look up,
/// the prefabs and Resources (blank placeholders for art and sound), and the input manager's
/// players and pads. The values are the example's own: small ones, so each job shows quickly.
/// </summary>
public static class Scene
{
    /// <summary>
    /// Actions and Elements line up by index. In SetUpInput, index k becomes action id k+1 and is
    /// bound to Elements[k]; for example, FIRE at index 2 gets id 3 and is bound to "Button A".
    /// Both arrays must keep the same length and order.
    /// </summary>
    static readonly string[] Actions = { "Horizontal", "Vertical", "FIRE", "RELEASE", "START", "BACK", "SELECT" };
    static readonly string[] Elements = { "Left Stick X", "Left Stick Y", "Button A", "Right Shoulder", "Start", "Button B", "Back" };

    public static void Build()
    {
        // Host and the input manager are emptied before any object, resource or player is added.
        Host.Clear();
        SetUpInput();
        var mixer = new AudioMixer { name = "Main Mixer" };
        // Both volume parameters start at 0, and the lobby's AudioControl later works on the same
        // mixer.
        mixer.floats["SFXVolume"] = 0;
        mixer.floats["MusicVolume"] = 0;
        foreach (string group in new[] { "Master", "Music", "SFX", "Guns" })
        {
            mixer.groups.Add(new AudioMixerGroup { name = group });
        }
        // The resource is stored under a path, so code that loads it asks for that path and not
        // for the object's name.
        Host.AddResource("Controls/Left Stick", Make("Left Stick", null, true, typeof(SpriteRenderer)));
        for (int i = 1; i <= 3; i++)
        {
            // Clip lengths are 2 + i, so Track 1, 2 and 3 last 3, 4 and 5 seconds.
            Host.AddResource("Music/Alex Orig/Track " + i, Clip("Track " + i, 2 + i));
        }

        GameObject explosion = Prefab("Explosion", typeof(ParticleSystem));
        // Block deaths spawn this explosion through the pool by its name, "Explosion" (see
        // Health.Die), and it lasts half a second.
        explosion.GetComponent<ParticleSystem>().startLifetime = 0.5f;
        GameObject playerExplosion = Prefab("Player Explosion", typeof(ParticleSystem));
        // The BlockPrefab arguments are the name, the power requirement, the hit points, the
        // explosion and whether an Attractor is added. The plain block needs 1 power and takes 2
        // hits.
        Block plain = BlockPrefab<Block>("Block", 1, 2, explosion, true);
        Gun gun = BlockPrefab<Gun>("Gun", 2, 2, explosion, true);
        // The spawn point sits 0.25 along the gun's local x, inside the 0.32-wide block.
        Make("bulletSpawn", gun.transform, true).transform.localPosition = new Vector3(0.25f, 0, 0);
        Make("Tutorial", gun.transform, false);
        gun.PewPew = Clip("Pew", 0.2f);
        Power power = BlockPrefab<Power>("Power", 0, 2, explosion, true);
        power.UsedPower = Make("UsedPower", power.transform, true, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
        // The icon starts inactive as a child of the power block, with its own move speed.
        Make("Icon", power.transform, false, typeof(SpriteRenderer), typeof(Icon)).GetComponent<Icon>().MoveSpeed = 0.3f;
        var engine = BlockPrefab<fentevo.Blockships.Entities.Engine>("Engine", 2, 2, explosion, true);
        engine.Thrust = 10;
        engine.LinearDrag = 0.5f;
        engine.trailThrustIncrement = 0.2f;
        engine.Moving = Clip("Engine Roar", 1);
        // The grey block gets no Attractor. Attractor only takes in blocks that carry one, so grey
        // blocks are never attached by touching a ship.
        Block grey = BlockPrefab<Block>("Grey Block", 0, 1, explosion, false);
        grey.GetComponent<SpriteRenderer>().color = Color.grey;
        // CorePrefab numbers the cores 0 to 3, which gives one core per Rewired player set up in
        // SetUpInput, named "Core 1" to "Core 4".
        var cores = Enumerable.Range(0, 4).Select(i => CorePrefab(i, playerExplosion)).ToArray();

        GameObject bullet = Prefab("Bullet", typeof(Bullet), typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(Rigidbody2D), typeof(ParticleSystem));
        bullet.GetComponent<BoxCollider2D>().size = new Vector2(0.08f, 0.08f);
        // The bullet's collider is a trigger, so hits reach trigger callbacks and bullets do not
        // push blocks about.
        bullet.GetComponent<BoxCollider2D>().isTrigger = true;
        bullet.GetComponent<Rigidbody2D>().mass = 0.2f;
        bullet.GetComponent<ParticleSystem>().startLifetime = 0.1f;
        GameObject sparks = Prefab("Bullet Sparks", typeof(ParticleSystem), typeof(Renderer), typeof(Particles));
        GameObject spawner = Prefab("Spawner", typeof(Spawner), typeof(SpriteRenderer));
        GameObject lightning = Prefab("Lightning", typeof(BlockSparks), typeof(LightningBoltScript));
        var bolt = lightning.GetComponent<BlockSparks>();
        bolt.startPoint = Make("Start", lightning.transform, true);
        bolt.endPoint = Make("End", lightning.transform, true);
        bolt.Frequency = 0.05f;

        var mainCamera = Make("Main Camera", null, true, typeof(Camera), typeof(CameraController), typeof(ScreenShake)).GetComponent<Camera>();
        // The camera stands at z = -20, behind the z = 0 plane where everything else is placed.
        mainCamera.transform.position = new Vector3(0, 0, -20);
        mainCamera.GetComponent<ScreenShake>().mainCamera = mainCamera;
        mainCamera.GetComponent<ScreenShake>().shakeAmt = 0.1f;
        // The background camera is given the main camera to copy its depth from.
        Make("Background Camera", null, true, typeof(Camera), typeof(CopyCameraDepth)).GetComponent<CopyCameraDepth>().CameraToCopy = mainCamera;

        BuildLevel();
        var hud = Make("Player HUD", null, true, typeof(GameHUD)).GetComponent<GameHUD>();
        hud.ScoreRows = Enumerable.Range(1, 4).Select(i => Make("Score " + i, hud.transform, true)).ToArray();
        for (int i = 0; i < 4; i++)
        {
            // x = -6 + 4i spaces the four rows 4 apart: -6, -2, 2 and 6, all at height 4.
            hud.ScoreRows[i].transform.localPosition = new Vector3(-6 + 4 * i, 4, 0);
        }
        hud.WinMarker = Prefab("Win Marker", typeof(SpriteRenderer));
        hud.MarkerStep = new Vector3(0.4f, 0, 0);
        // The score point starts inactive under the HUD. Look reports its position only while it
        // is active.
        hud.Point = Make("Point", hud.transform, false, typeof(SpriteRenderer), typeof(MoveToScore)).GetComponent<MoveToScore>();
        hud.Point.TransferTime = 1;
        hud.Point.GrowTime = 0.5f;
        hud.Point.GrowSize = 1.5f;
        hud.Point.TravelSize = 1;

        // Look reads the GameController through GameController.Instance, so this object must exist
        // before a script runs.
        var game = Make("GameController", null, true, typeof(GameController), typeof(AudioSource), typeof(JoystickVibrationHelper)).GetComponent<GameController>();
        var music = game.GetComponent<AudioSource>();
        music.clip = Clip("Battle Theme", 60);
        music.loop = true;
        music.playOnAwake = false;
        game.GetComponent<JoystickVibrationHelper>().VibrationMagnitude = 0.8f;
        // Passing a null parent puts the countdown at the root, inactive.
        game.Countdown = CountdownObject("Countdown", null);
        game.PooledExplosion = explosion;
        game.PooledPlayerExplosion = playerExplosion;
        game.PooledGreyBlock = grey.gameObject;
        game.PooledBullet = bullet;
        game.PooledBulletSparks = sparks;
        game.PooledSpawner = spawner;
        game.PooledLightning = lightning;
        game.MainMixer = mixer;
        game.MainCamera = mainCamera;
        // MainCamera and GameCam are given the same camera.
        game.GameCam = mainCamera;
        game.PlayerCores = cores;
        game.PlayerSpawns = Enumerable.Range(0, 4).Select(i => Make("Spawn " + (i + 1), null, true)).ToArray();
        for (int i = 0; i < 4; i++)
        {
            // i % 2 picks the column and i < 2 the row. Spawns 1 to 4 go to (-5, 2.5), (5, 2.5),
            // (-5, -2.5) and (5, -2.5), the four quadrants of the 16 x 9 arena.
            game.PlayerSpawns[i].transform.position = new Vector3(i % 2 == 0 ? -5 : 5, i < 2 ? 2.5f : -2.5f, 0);
        }
        game.RoundWinCondition = 2;
        game.BlockSpawnRate = 3;
        game.BlockSpawnMax = 22;
        // Blocks, TrainingBlocks and NumberOfBlocks line up by index. For example, index 3 is the
        // engine, with 0 and 2.
        game.Blocks = new[] { plain.gameObject, gun.gameObject, power.gameObject, engine.gameObject };
        game.TrainingBlocks = new[] { 1, 1, 1, 0 };
        game.NumberOfBlocks = new[] { 3, 2, 2, 2 };
        game.Margin = 1;

        game.MainMenu = Make("Main Menu", null, true, typeof(StartMenuController), typeof(AudioSource), typeof(KeepButtonFocus));
        var menuMusic = game.MainMenu.GetComponent<AudioSource>();
        menuMusic.playOnAwake = false;
        game.MainMenu.GetComponent<StartMenuController>().Music = menuMusic;
        MenuButton("Play", game.MainMenu.transform);
        // The options object holds the AudioControl, with its limits in the mixer's units: -80 to
        // 20 for music and a minimum of -80 for SFX.
        var options = Make("Options", game.MainMenu.transform, true, typeof(AudioControl)).GetComponent<AudioControl>();
        options.MasterMixer = mixer;
        options.MinSFX = -80;
        options.MinMusic = -80;
        options.MaxMusic = 20;
        MenuButton("SFX Slider", options.transform);
        // The Credits component goes onto the Credits button itself, which is a child of the main
        // menu.
        MenuButton("Credits", game.MainMenu.transform).AddComponent<Credits>();

        var canvas = Make("Attract Canvas", null, true, typeof(Canvas));
        // The attract canvas exists but starts disabled. Look lists only enabled canvases.
        canvas.GetComponent<Canvas>().enabled = false;
        var attract = Make("Trailer", canvas.transform, true, typeof(AttractScreen), typeof(RawImage), typeof(AudioSource)).GetComponent<AttractScreen>();
        // The trailer runs 3 seconds and the attract timeout is 5.
        attract.Trailer = new MovieTexture { name = "Trailer", duration = 3 };
        attract.Timeout = 5;

        // The lobby starts inactive, so GameObject.Find in Script.Send cannot reach it until it is
        // shown.
        game.PlayerSelectScreen = Make("Player Select", null, false, typeof(PlayerSelect));
        var lobby = game.PlayerSelectScreen.GetComponent<PlayerSelect>();
        lobby.Countdown = CountdownObject("Lobby Countdown", lobby.transform);
        lobby.Width = 6;
        lobby.Height = 4;
        for (int i = 1; i <= 4; i++)
        {
            // Each panel P1 to P4 has three prompts, and only "Button 1" starts active.
            Transform panel = Make("P" + i, lobby.transform, true).transform;
            Label(Make("Button 1", panel, true), "P" + i + " press START");
            Label(Make("Button 2", panel, false), "P" + i + " press START when ready");
            Label(Make("Button 3", panel, false), "P" + i + " ready");
        }

        game.postBattle = Make("Post Battle Canvas", null, false, typeof(PostBattle));
        for (int i = 1; i <= 4; i++)
        {
            // Each player's score panel gets five empty labels for PlayerScore to fill in.
            var score = Make("P" + i, game.postBattle.transform, true, typeof(PlayerScore)).GetComponent<PlayerScore>();
            score.Player = Label(Make("Player", score.transform, true), "");
            score.RoundWins = Label(Make("Round Wins", score.transform, true), "");
            score.CoreKills = Label(Make("Core Kills", score.transform, true), "");
            score.Suicides = Label(Make("Suicides", score.transform, true), "");
            score.BlocksDestroyed = Label(Make("Blocks Destroyed", score.transform, true), "");
        }

        Make("Steam", null, true, typeof(SteamManager), typeof(SteamScript));
    }

    /// <summary>
    /// Sets up actions, one map category, one joystick layout, four players with a pad each, and a
    /// system player, then marks the input manager ready.
    /// </summary>
    static void SetUpInput()
    {
        ReInput.Clear();
        for (int a = 0; a < Actions.Length; a++)
        {
            // Action ids start at 1, not 0.
            ReInput.mapping.AddAction(a + 1, Actions[a]);
        }
        // Category 0 and layout 0 are the two ids passed to each ControllerMap below.
        ReInput.mapping.AddMapCategory(0, "Default");
        ReInput.mapping.AddJoystickLayout(0, "Gamepad");
        for (int i = 0; i < 4; i++)
        {
            Player player = ReInput.players.AddPlayer(i, "Player" + (i + 1));
            // All four pads share the "Gamepad" layout and the same Guid, and they differ only by
            // name.
            Joystick pad = ReInput.controllers.AddJoystick("Pad " + (i + 1), "Gamepad", new Guid("6bde7f2a-5c61-4b4a-9a3e-0c7d2f1e8a10"), true);
            // Each ControllerMap binds every action to the element at the same index in Elements.
            player.controllers.AddJoystick(pad, new ControllerMap(0, 0, Actions.Select((a, k) => new ActionElementMap { actionId = k + 1, elementIdentifierName = Elements[k] })));
        }
        // The system player gets id 4, after the four game players 0 to 3.
        ReInput.players.AddPlayer(4, "System", true);
        ReInput.isReady = true;
    }

    /// <summary>
    /// The arena: a 16 x 9 rect with its crusher, terrain and the anchors at its edges that the
    /// crusher's walls follow, and the warning outline.
    /// </summary>
    static void BuildLevel()
    {
        // The level's RectTransform is 16 x 9, and its edge anchors are placed relative to that
        // rect.
        var level = Make("Level", null, true, typeof(RectTransform), typeof(LevelCrusher), typeof(AudioSource), typeof(LevelTerrain));
        ((RectTransform)level.transform).sizeDelta = new Vector2(16, 9);
        var crusher = level.GetComponent<LevelCrusher>();
        // Waits and Crushes each have two entries.
        crusher.Waits = new[] { 10f, 8f };
        crusher.Crushes = new[] { 0.75f, 0.5f };
        crusher.WarningTime = 2;
        crusher.TimeToCrush = 2;
        var grind = level.GetComponent<AudioSource>();
        grind.clip = Clip("Crusher Grind", 1);
        grind.playOnAwake = false;
        var terrain = level.GetComponent<LevelTerrain>();
        terrain.TerrainItems = new[] { Prefab("Rock", typeof(SpriteRenderer)), Prefab("Crate", typeof(SpriteRenderer)) };
        // There are four spots for terrain and two item kinds, each with its own chance in
        // TerrainProb.
        terrain.TerrainLocations = new[] { new Vector3(-4, 0, 0), new Vector3(4, 0, 0), new Vector3(0, 2.5f, 0), new Vector3(0, -2.5f, 0) };
        terrain.TerrainProb = new[] { 0.4f, 0.3f };
        // Each tuple holds the side, the anchor point on the level rect, the wall collider's size
        // and its offset. The offset moves the collider half its thickness outward; for example,
        // Left's 1 x 40 box centred at -0.5 spans x -1 to 0 from the edge.
        var edges = new[] { ("Left", new Vector2(0, 0.5f), new Vector2(1, 40), new Vector2(-0.5f, 0)), ("Right", new Vector2(1, 0.5f), new Vector2(1, 40), new Vector2(0.5f, 0)),
            ("Bottom", new Vector2(0.5f, 0), new Vector2(40, 1), new Vector2(0, -0.5f)), ("Top", new Vector2(0.5f, 1), new Vector2(40, 1), new Vector2(0, 0.5f)) };
        foreach (var (side, anchor, size, offset) in edges)
        {
            var edge = (RectTransform)Make(side + " Edge", level.transform, true, typeof(RectTransform), typeof(Animator)).transform;
            // Setting anchorMin equal to anchorMax pins each edge to one point of the level rect:
            // the middle of that side.
            edge.anchorMin = edge.anchorMax = anchor;
            // The wall is a root object, not a child of the level. FollowCrush carries it along
            // with its edge.
            var wall = Make(side + " Wall", null, true, typeof(FollowCrush), typeof(Rigidbody2D), typeof(BoxCollider2D));
            wall.GetComponent<FollowCrush>().ToFollow = edge;
            // The wall is kinematic, so it moves with its edge and is not pushed by what hits it.
            wall.GetComponent<Rigidbody2D>().isKinematic = true;
            wall.GetComponent<BoxCollider2D>().size = size;
            wall.GetComponent<BoxCollider2D>().offset = offset;
        }
        var warning = Make("Crush Warning", null, true, typeof(RectTransform), typeof(CrushWarning), typeof(AudioSource));
        ((RectTransform)warning.transform).sizeDelta = new Vector2(16, 9);
        warning.GetComponent<CrushWarning>().WarningPulseTime = 1;
        warning.GetComponent<CrushWarning>().WarningAlpha = 0.8f;
        warning.GetComponent<AudioSource>().clip = Clip("Warning Siren", 0.5f);
        warning.GetComponent<AudioSource>().playOnAwake = false;
        Make("Outline", warning.transform, true, typeof(Image));
        Label(Make("Warning", warning.transform, true), "WARNING: THE ARENA SHRINKS");
    }

    /// <summary>
    /// Every block kind goes through here, the cores included.
    /// </summary>
    static T BlockPrefab<T>(string name, float powerReq, int hitPoints, GameObject explosion, bool attractor) where T : Block
    {
        GameObject go = Prefab(name, typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(Rigidbody2D), typeof(AudioSource), typeof(Animator), typeof(Health));
        // Only blocks that have an Attractor can be taken in by a ship; see
        // Attractor.OnCollisionEnter2D.
        if (attractor)
        {
            go.AddComponent<Attractor>();
        }
        var block = go.AddComponent<T>();
        // The collider is 0.32 square, the same as Attractor's BlockWidth, so attached neighbours
        // meet edge to edge.
        go.GetComponent<BoxCollider2D>().size = new Vector2(0.32f, 0.32f);
        go.GetComponent<Rigidbody2D>().drag = 1;
        go.GetComponent<Health>().HitPoints = hitPoints;
        go.GetComponent<Health>().Explosion = explosion;
        // The Selected marker and the Tutorial object under it both start inactive.
        block.Selected = Make("Selected", go.transform, false, typeof(SpriteRenderer));
        Make("Tutorial", block.Selected.transform, false);
        block.Glow = Make("Glow", go.transform, true, typeof(SpriteRenderer), typeof(BlockGlow), typeof(Animator));
        block.EngineTrail = Make("EngineTrail", go.transform, true, typeof(TrailRenderer));
        block.PowerReq = powerReq;
        return block;
    }

    static Core CorePrefab(int player, GameObject explosion)
    {
        // A core is a block that needs no power, takes 3 hits and always has an Attractor.
        Core core = BlockPrefab<Core>("Core " + (player + 1), 0, 3, explosion, true);
        core.gameObject.AddComponent<PlayerController>();
        // HasAttractors on the core is what Attractor finds through transform.root, so blocks
        // attached under this core answer to it.
        core.gameObject.AddComponent<HasAttractors>();
        core.PlayerId = player;
        core.Explosion = explosion;
        core.CoreAnimations = new AnimationClip[0];
        core.CoreSpawn = Make("CoreSpawn", core.transform, false);
        core.Moving = Clip("Core Hum", 1);
        core.MovingAudioSource = Make("MovingAudio", core.transform, true, typeof(AudioSource)).GetComponent<AudioSource>();
        core.MovingAudioSource.clip = core.Moving;
        core.MovingAudioSource.loop = true;
        // The hum loops at volume 0 on its own child source, apart from the power sounds' source.
        core.MovingAudioSource.volume = 0;
        core.PowerAudioSource = Make("PowerAudio", core.transform, true, typeof(AudioSource)).GetComponent<AudioSource>();
        core.PowerAudioSource.playOnAwake = false;
        core.PowerUpAudio = Clip("Power Up", 0.5f);
        core.PowerDownAudio = Clip("Power Down", 0.5f);
        return core;
    }

    static GameObject CountdownObject(string name, Transform parent)
    {
        var countdown = Make(name, parent, false, typeof(Countdown), typeof(Animator)).GetComponent<Countdown>();
        // anim is set to the Animator on the same object.
        countdown.anim = countdown.GetComponent<Animator>();
        countdown.Number = Label(Make("Number", countdown.transform, true), "");
        return countdown.gameObject;
    }

    static GameObject MenuButton(string name, Transform parent)
    {
        var button = Make(name, parent, true, typeof(Button), typeof(SelectedHighlight));
        Label(button, name);
        // Every button gets a child Image as its highlight. It starts disabled, and Look reports
        // only enabled highlights.
        button.GetComponent<SelectedHighlight>().highlight = Make("Highlight", button.transform, true, typeof(Image)).GetComponent<Image>();
        button.GetComponent<SelectedHighlight>().highlight.enabled = false;
        return button;
    }

    static Text Label(GameObject go, string text)
    {
        // The Text goes onto the given object itself; no child is made.
        var label = go.AddComponent<Text>();
        label.text = text;
        return label;
    }

    static AudioClip Clip(string name, float length)
    {
        return new AudioClip { name = name, length = length };
    }

    static GameObject Prefab(string name, params Type[] components)
    {
        // The object is made active at the root, then handed to Host.Asset, and Host.Asset's
        // result is returned.
        return Host.Asset(Make(name, null, true, components));
    }

    static GameObject Make(string name, Transform parent, bool active, params Type[] components)
    {
        var go = new GameObject(name, components);
        // SetParent with false keeps the local transform values. A null parent leaves the object
        // at the root.
        go.transform.SetParent(parent, false);
        // The active flag is set only after all components are attached.
        go.SetActive(active);
        return go;
    }
}
