using System;
using System.IO;

/// <summary>
/// The start: builds the scene as the engine would load it, then runs an input script from the
/// file named on the command line, or from stdin.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        Scene.Build();
        using (TextReader input = args.Length > 0 ? File.OpenText(args[0]) : Console.In)
        {
            Script.Run(input);
        }
    }
}
