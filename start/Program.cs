// The start: a short example that does the engine's part for the game's scripts. It builds the
// persistent boot object, loads the build index given, then reads input commands from standard
// input, one a line, until its end.
using System;
using System.Globalization;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        int sceneIndex = args.Length > 0 ? int.Parse(args[0]) : 0;
        Debug.output = message => Console.WriteLine($"[{Time()}] {message}");
        Engine.sceneLoaded = index => Console.WriteLine($"[{Time()}] scene {index} loaded"
            + (index < 2 ? " (it holds no code of this project)" : ""));
        Game.Start(sceneIndex);

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string output = Game.Command(line);
            if (output != null) Console.WriteLine(output);
        }
        return 0;
    }

    static string Time() => Engine.now.ToString("0.000", CultureInfo.InvariantCulture);
}
