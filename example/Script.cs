/*
 * Drives the game from a text script, one command per line. Each line is stripped of its '#'
 * comment, split into words and sent to a command: advance frames, change a player's button or
 * axis, send a message to an active object, or print Look's report. The helpers Word, Count, Pad,
 * Action and Number throw BadLine on bad input. Execute catches it and prints the line with the
 * reason, and the next line still runs. Output is flushed after every line.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using DigitalRuby.LightningBolt;
using fentevo.Blockships.Controllers;
using fentevo.Blockships.Entities;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Runs input scripts, one command a line, '#' starts a comment:
/// frames N · press P ACTION · release P ACTION · tap P ACTION · axis P ACTION VALUE ·
/// send OBJECT METHOD [ARG] · look. P is a player 0-3; ACTION an action name or id.
/// </summary>
public static class Script
{
    public static void Run(TextReader input)
    {
        string line;
        while ((line = input.ReadLine()) != null)
        {
            Execute(line);
            Console.Out.Flush();
        }
    }

    public static void Execute(string line)
    {
        // Splitting on '#' comes first, so "press 0 FIRE # shoot" gives the words press, 0 and
        // FIRE. A null separator array splits on any whitespace.
        string[] words = line.Split('#')[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return;
        }
        try
        {
            // Only BadLine is caught here. Any other exception leaves Execute and Run.
            Execute(words, line);
        }
        catch (BadLine bad)
        {
            Console.WriteLine("bad line: " + line.Trim() + " (" + bad.Message + ")");
        }
    }

    static void Execute(string[] words, string line)
    {
        switch (words[0])
        {
            case "frames":
                Host.Frames(Count(Word(words, 1)));
                break;
            case "press":
            case "release":
                // press and release share one path; the boolean is true only for press.
                Pad(Word(words, 1)).SetButton(Action(Word(words, 2)), words[0] == "press");
                break;
            case "tap":
                Pad(Word(words, 1)).SetButton(Action(Word(words, 2)), true);
                Host.Frame();
                // words[1] and words[2] were already checked by Word in the line above, so they
                // are indexed directly here.
                Pad(words[1]).SetButton(Action(words[2]), false);
                // Each tap lasts two frames: one with the button down and one after it is
                // released.
                Host.Frame();
                break;
            case "axis":
                Pad(Word(words, 1)).SetAxis(Action(Word(words, 2)), Number(Word(words, 3)));
                break;
            case "send":
                // The argument is optional, and any words after the fourth are ignored.
                Send(Word(words, 1), Word(words, 2), words.Length > 3 ? words[3] : null);
                break;
            case "look":
                Console.Write(Look());
                break;
            default:
                Console.WriteLine("unknown command: " + line);
                break;
        }
    }

    /// <summary>
    /// A line the script can't read; it is reported and the script goes on.
    /// </summary>
    class BadLine : Exception
    {
        public BadLine(string message) : base(message)
        {
        }
    }

    static string Word(string[] words, int index)
    {
        if (index >= words.Length)
        {
            throw new BadLine("too few words");
        }
        return words[index];
    }

    static int Count(string text)
    {
        // Parsing uses the invariant culture. NumberStyles.Integer allows a leading sign and
        // surrounding spaces but no decimal point, so "2.5" is a bad line.
        if (!int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int count))
        {
            throw new BadLine("not a whole number: " + text);
        }
        return count;
    }

    static Player Pad(string player)
    {
        // Pad uses Count, so a player that is not a number is reported as "not a whole number".
        Player pad = ReInput.players.GetPlayer(Count(player));
        if (pad == null)
        {
            throw new BadLine("no player " + player);
        }
        return pad;
    }

    static int Action(string action)
    {
        // Text that parses as a number is looked up as an action id, anything else as a name. With
        // the actions built in Scene, both "3" and "FIRE" give id 3.
        InputAction found = int.TryParse(action, out int id) ? ReInput.mapping.GetAction(id) : ReInput.mapping.GetAction(action);
        if (found == null)
        {
            throw new BadLine("no action " + action);
        }
        return found.id;
    }

    static float Number(string text)
    {
        if (!float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float number))
        {
            throw new BadLine("not a number: " + text);
        }
        return number;
    }

    /// <summary>
    /// What a UI button or slider wired in the scene does: a message to the active object.
    /// </summary>
    static void Send(string objectName, string method, string argument)
    {
        GameObject target = GameObject.Find(objectName);
        if (target == null)
        {
            Console.WriteLine("no active object " + objectName);
            return;
        }
        float number;
        // A null argument fails TryParse and is sent as null. A numeric argument is sent as a
        // float, for example "0.5" becomes 0.5f, and any other text is sent as a string.
        bool isNumber = float.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
        target.SendMessage(method, argument == null ? null : isNumber ? (object)number : argument);
    }

    /// <summary>
    /// What a player would see and hear now.
    /// </summary>
    public static string Look()
    {
        var s = new StringBuilder();
        GameController game = GameController.Instance;
        s.AppendLine("frame " + Time.frameCount + ", time " + Time.time.ToString("F2") + ", state " + game.GameState);
        // A text is listed only if it is active and enabled, not empty, and has an alpha above
        // zero.
        foreach (Text text in Object.FindObjectsOfType<Text>().Where(t => t.isActiveAndEnabled && t.text != "" && t.color.a > 0))
        {
            s.AppendLine("text " + Path(text.transform) + ": " + text.text);
        }
        var level = LevelCrusher.Instance;
        s.AppendLine("level " + level.Level.sizeDelta + ", crusher " + level.CrushingState + " " + level.CurrentWait);
        // Only direct children of the level named "Terrain" are listed, each with the positions of
        // its own children.
        foreach (Transform terrain in level.transform.Cast<Transform>().Where(t => t.name == "Terrain"))
        {
            s.AppendLine("terrain: " + string.Join(", ", terrain.Cast<Transform>().Select(t => t.name + " at " + t.position)));
        }
        foreach (BlockSparks bolt in Object.FindObjectsOfType<BlockSparks>())
        {
            s.AppendLine("lightning " + Path(bolt.transform) + (bolt.GetComponent<LightningBoltScript>().ManualMode ? ": manual, " : ": automatic, ")
                + bolt.startPoint.transform.localPosition + " to " + bolt.endPoint.transform.localPosition);
        }
        Camera main = game.MainCamera;
        s.AppendLine("camera " + main.transform.position + ", size " + main.orthographicSize.ToString("F2"));
        // Only cores at the root are listed as ships. Each ship lists the type names of all its
        // blocks.
        foreach (Core core in Object.FindObjectsOfType<Core>().Where(c => c.transform.parent == null))
        {
            s.AppendLine(string.Format("ship P{0} at {1}: {2}; thrust {3:F1}, speed {4:F2}/{5:F1}, power {6:F1}/{7:F1}{8}",
                core.PlayerId + 1, core.transform.position,
                string.Join(" ", core.GetComponentsInChildren<Block>().Select(b => b.GetType().Name)),
                core.Thrust, core.speed, core.MaxSpeed, core.PowerDemand, core.TotalPower,
                (core.isClone ? ", clone" : "") + (core.GetComponent<Renderer>().enabled ? "" : ", hidden")));
        }
        var hud = Object.FindObjectOfType<GameHUD>();
        // For each score row, this counts the enabled sprite renderers under it.
        s.AppendLine("hud markers shown " + string.Join(" ", hud.ScoreRows.Select(r => r.GetComponentsInChildren<SpriteRenderer>().Count(m => m.enabled)))
            + (hud.Point.gameObject.activeSelf ? ", point at " + hud.Point.transform.position : ""));
        // Free blocks are those whose CorePlayer is below zero. The "b &&" check skips entries
        // that are null or destroyed. Blocks are grouped by name, as in "Gun x2".
        s.AppendLine("free blocks " + string.Join(" ", game.BlocksInPlay.Where(b => b && b.GetComponent<Block>().CorePlayer < 0)
            .GroupBy(b => b.name).Select(g => g.Key + " x" + g.Count())));
        // This lists enabled root sprites that are neither cores nor blocks in play, grouped by
        // name like the free blocks.
        s.AppendLine("also seen " + string.Join(" ", Object.FindObjectsOfType<SpriteRenderer>()
            .Where(r => r.enabled && r.transform.parent == null && !r.GetComponent<Core>() && !game.BlocksInPlay.Contains(r.gameObject))
            .GroupBy(r => r.name).Select(g => g.Key + " x" + g.Count())));
        for (int i = 0; i < 4; i++)
        {
            var data = game.PlayerData[i];
            s.AppendLine(string.Format("player {0}: {1}, wins {2}, core kills {3}, suicides {4}, blocks destroyed {5}",
                i + 1, game.ActivePlayers[i] ? "in" : "out", data.RoundWins, data.CoreKills, data.Suicides, data.BlocksDestroyed.Count));
        }
        foreach (AudioSource source in Object.FindObjectsOfType<AudioSource>().Where(a => a.isPlaying))
        {
            s.AppendLine("sound " + Path(source.transform) + ": " + string.Join(", ", source.Sounding.Select(c => c.name))
                + " at " + source.volume.ToString("F2"));
        }
        s.AppendLine("mixer " + string.Join(", ", game.MainMixer.floats.Select(f => f.Key + " " + f.Value.ToString("F1"))));
        // Only pads with a motor above zero are listed.
        foreach (Joystick pad in ReInput.controllers.Joysticks.Where(j => j.leftMotor > 0 || j.rightMotor > 0))
        {
            s.AppendLine("rumble " + pad.name + ": " + pad.leftMotor.ToString("F2") + " " + pad.rightMotor.ToString("F2"));
        }
        GameObject selected = EventSystem.current.currentSelectedGameObject;
        if (selected)
        {
            s.AppendLine("selected " + Path(selected.transform));
        }
        foreach (SelectedHighlight button in Object.FindObjectsOfType<SelectedHighlight>().Where(b => b.highlight.enabled))
        {
            s.AppendLine("highlight " + Path(button.transform));
        }
        foreach (Canvas canvas in Object.FindObjectsOfType<Canvas>().Where(c => c.enabled))
        {
            s.AppendLine("canvas " + Path(canvas.transform));
        }
        return s.ToString();
    }

    static string Path(Transform t)
    {
        // The path joins names from the root down with '/', for example "Main Menu/Options/SFX
        // Slider".
        return t.parent == null ? t.name : Path(t.parent) + "/" + t.name;
    }
}
