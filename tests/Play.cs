using System;
using System.IO;
using fentevo.Blockships.Controllers;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A test plays the example's scene through its script commands, and reads the game's log.
/// </summary>
public abstract class Play : IDisposable
{
    readonly StringWriter log = new StringWriter();
    readonly TextWriter console = Console.Out;

    protected Play()
    {
        Console.SetOut(log);
        Scene.Build();
        Host.Frame();
    }

    protected static GameController Game
    {
        get { return GameController.Instance; }
    }

    protected string Log
    {
        get { return log.ToString(); }
    }

    protected static void Run(params string[] lines)
    {
        foreach (string line in lines)
        {
            Script.Execute(line);
        }
    }

    /// <summary>
    /// The example's own script: the lobby, two players ready, into the battle.
    /// </summary>
    protected static void StartBattle()
    {
        using (TextReader script = File.OpenText("battle.txt"))
        {
            Script.Run(script);
        }
    }

    public void Dispose()
    {
        Console.SetOut(console);
    }
}
