/*
 * Tests for the start menu: the music picking tunes from the loaded clips, the options sliders
 * writing mixer values, button focus and highlight, and the idle wait that starts the trailer and
 * the input that ends it. The scene begins in state Empty, where the wait does not run.
 * ToStartMenu therefore reaches the start menu by opening the lobby and backing out with pad 0.
 */
using System.Linq;
using fentevo.Blockships.Controllers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class MenuTests : Play
{
    static AudioSource Music
    {
        get { return Game.MainMenu.GetComponent<StartMenuController>().Music; }
    }

    static Canvas Attract
    {
        // The first Canvas found; tests read its enabled flag as the trailer being on screen.
        get { return Object.FindObjectOfType<Canvas>(); }
    }

    static void ToStartMenu()
    {
        Run("send GameController PlayerSelect", "frames 2", "tap 0 BACK");
        Assert.Equal(GameState.StartMenu, Game.GameState);
    }

    static bool Highlighted(string button)
    {
        // Reads the enabled flag of the button's SelectedHighlight highlight.
        return GameObject.Find(button).GetComponent<SelectedHighlight>().highlight.enabled;
    }

    [Fact]
    public void MenuMusicPlaysALoadedTuneAndPicksAnotherWhenItEnds()
    {
        Object[] tunes = Resources.LoadAll("Music/Alex Orig", typeof(AudioClip));
        Assert.Contains("Loaded " + tunes.Length + " bangin tunes", Log);
        AudioClip first = Music.Sounding.Single();
        Assert.Contains(first, tunes);

        // Frames equal to the clip's length over the frame time, plus 2. For example, a 100 s clip
        // at 0.02 s a frame gives 5002 frames, so the first tune has ended.
        Script.Execute("frames " + (int)(first.length / Time.deltaTime + 2));

        Assert.True(Music.isPlaying);
        Assert.Contains(Music.Sounding.Single(), tunes);
    }

    [Fact]
    public void SlidersSetTheMixerThroughTheirRangesAndOptionsTakesTheFocus()
    {
        // The slider values map onto the mixer: 0.25 gives -60.0 on SFXVolume and 1 gives 20.0 on
        // MusicVolume.
        Run("send Options SFXUpdateVolume 0.25", "send Options MusicUpdateVolume 1", "send Options GetButonFocus");

        Assert.Contains("mixer SFXVolume -60.0, MusicVolume 20.0", Script.Look());
        Assert.Equal("SFX Slider", EventSystem.current.currentSelectedGameObject.name);
    }

    [Fact]
    public void CreditsTakesTheFocusAndItsHighlightShowsUntilAnotherButtonIsSelected()
    {
        Run("send Credits GetButtonFocus");

        string look = Script.Look();
        Assert.Contains("selected Main Menu/Credits", look);
        Assert.Contains("highlight Main Menu/Credits", look);

        Run("send Options GetButonFocus");

        Assert.False(Highlighted("Credits"));
        Assert.True(Highlighted("SFX Slider"));
    }

    [Fact]
    public void IdleOnTheStartMenuStartsTheTrailerAndStartSkipsItWithARumbleOnThatPad()
    {
        // A fixed seed keeps any random choice repeatable between runs.
        Random.seed = 1;
        ToStartMenu();
        // 260 idle frames on the start menu are enough to start the trailer.
        Run("frames 260");

        Assert.Equal(GameState.Trailer, Game.GameState);
        Assert.True(Attract.enabled);
        Assert.False(Game.MainMenu.activeSelf);
        Assert.Contains("Start Trailer", Log);

        Run("tap 2 START");

        Assert.Single(Log.Split('\n'), l => l == "End Trailer");
        Assert.Equal(GameState.StartMenu, Game.GameState);
        Assert.False(Attract.enabled);
        Assert.True(Game.MainMenu.activeSelf);
        string look = Script.Look();
        // Pad index 2 is labelled Pad 3, so only the pad that pressed START rumbles, and the
        // rumble is gone within 10 frames.
        Assert.Contains("rumble Pad 3", look);
        Assert.DoesNotContain("rumble Pad 1", look);
        Run("frames 10");
        Assert.DoesNotContain("rumble", Script.Look());
    }

    [Fact]
    public void SteamNameIsLogged()
    {
        Assert.Contains(System.Environment.UserName + System.Environment.NewLine, Log);
    }

    [Fact]
    public void TheWaitRunsOnlyOnTheStartMenuAndAnyInputRestartsIt()
    {
        Run("frames 300");
        Assert.Equal(GameState.Empty, Game.GameState);

        ToStartMenu();
        // Each input here restarts the wait: a short axis move, and FIRE held down, which keeps
        // the trailer from starting for as long as it is held.
        Run("frames 200", "axis 1 Vertical -0.5", "frames 1", "axis 1 Vertical 0", "frames 200", "press 3 FIRE", "frames 200");
        Assert.Equal(GameState.StartMenu, Game.GameState);

        // After the last input, the trailer starts between 240 and 260 frames later.
        Run("release 3 FIRE", "frames 240");
        Assert.Equal(GameState.StartMenu, Game.GameState);
        Run("frames 20");
        Assert.Equal(GameState.Trailer, Game.GameState);
        Assert.DoesNotContain("ERROR", Log);
    }

    [Fact]
    public void ATrailerPlayedToItsEndReturnsToTheMenuAndTheNextWaitIsAFullTimeout()
    {
        ToStartMenu();
        // The trailer starts after 255 frames and is still playing 140 frames later; it ends
        // within the next 10.
        Run("frames 255", "frames 140");
        Assert.Equal(GameState.Trailer, Game.GameState);

        Run("frames 10");

        Assert.Equal(GameState.StartMenu, Game.GameState);
        Assert.False(Attract.enabled);
        Assert.True(Game.MainMenu.activeSelf);
        Run("frames 240");
        Assert.Equal(GameState.StartMenu, Game.GameState);
        Run("frames 20");
        Assert.Equal(GameState.Trailer, Game.GameState);
    }
}
