// The start: plays the engine's part for the game's scripts. It loads the first scene (the framework's entry,
// GameStartUp, which opens the map), builds each scene the framework asks for, runs frames and reads a player's
// typed commands from standard input, printing what the screen shows.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Console start of the game (stands where the engine's player would load the first scene and run its loop).
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        Start(args.Length > 0 ? Path.GetFullPath(args[0])
            : Path.Combine(Path.GetTempPath(), "bubble-shooter-" + Environment.ProcessId),
            args.Length > 1 ? Path.GetFullPath(args[1]) : null);
        Console.WriteLine("save folder: " + EngineHost.PersistentDataPath);
        return Commands.Run(Console.In, Console.Out);
    }

    /// <summary>
    /// Loads the first scene with the player's save in the folder, as the engine's player starts the game; the
    /// save server is serverFolder (another device's start may name the same), or es2web in the save folder.
    /// </summary>
    public static void Start(string saveFolder, string serverFolder = null)
    {
        EngineHost.PersistentDataPath = saveFolder;
        ES2Web.ServerFolder = serverFolder;
        Directory.CreateDirectory(EngineHost.PersistentDataPath);

        // The game's project has no gravity: shot balls fly straight and bounce.
        Physics2D.gravity = Vector2.zero;
        SceneManager.RegisterSceneBuilder("Start", () => new GameObject("GameStartUp").AddComponent<GameStartUp>());
        SceneManager.RegisterSceneBuilder("Map", MapScene.Build);
        SceneManager.RegisterSceneBuilder("Game", GameScene.Build);
        SceneManager.RegisterSceneBuilder("LevelEditor", EditorScene.Build);
        SceneManager.LoadScene("Start");
        EngineHost.Frame();
    }
}
