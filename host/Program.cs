// The start: plays the engine's part for the game's scripts. It boots the engine stand-in, runs frames and reads a
// player's typed commands from standard input, printing what the screen shows.
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Console start of the game (stands where the engine's player would load the first scene and run its loop).
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        EngineHost.PersistentDataPath = args.Length > 0 ? Path.GetFullPath(args[0])
            : Path.Combine(Path.GetTempPath(), "bubble-shooter-" + Environment.ProcessId);
        Directory.CreateDirectory(EngineHost.PersistentDataPath);
        Console.WriteLine("save folder: " + EngineHost.PersistentDataPath);
        EngineHost.Frame();
        return Commands.Run(Console.In, Console.Out);
    }
}
