using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as its first scene does (InstancesManager.Boot, as GameStartUp calls it) on a save folder of
/// the test's own, and restarts it as a new process would: the engine is reset and every static of the game, the
/// plug-in stand-ins and the start goes back to its value at the start of the run. The engine's log is kept.
/// </summary>
public static class GameBoot
{
    private static readonly List<KeyValuePair<FieldInfo, object>> initialStatics = new List<KeyValuePair<FieldInfo, object>>();
    private static readonly List<ICollection> emptyCollections = new List<ICollection>();
    private static readonly string root = Path.Combine(Path.GetTempPath(), "bubble-tests-" + Environment.ProcessId);
    private static StringWriter log = new StringWriter();

    static GameBoot()
    {
        // Save folders of earlier runs whose process has ended are removed; this run's go when it ends.
        foreach (string folder in Directory.GetDirectories(Path.GetTempPath(), "bubble-tests-*"))
        {
            int pid;
            try
            {
                if (int.TryParse(folder.Substring(folder.LastIndexOf('-') + 1), out pid) && !IsRunning(pid))
                    Directory.Delete(folder, true);
            }
            catch (IOException)
            {
            }
        }
        AppDomain.CurrentDomain.ProcessExit += (sender, e) =>
        {
            if (Directory.Exists(root))
                Directory.Delete(root, true);
        };
        const BindingFlags statics = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        foreach (Assembly assembly in new[] { typeof(InstancesManager).Assembly, typeof(EngineHost).Assembly, typeof(Program).Assembly })
            foreach (Type type in assembly.GetTypes())
            {
                // The engine's own state is EngineHost.Reset's; registered scene builders stay.
                if (type.ContainsGenericParameters || type.Namespace == "UnityEngine" || type.Namespace == "UnityEngine.SceneManagement")
                    continue;
                foreach (FieldInfo field in type.GetFields(statics))
                {
                    if (field.IsLiteral)
                        continue;
                    object value = field.GetValue(null);
                    if (!field.IsInitOnly)
                        initialStatics.Add(new KeyValuePair<FieldInfo, object>(field, value));
                    else if (value is ICollection collection && collection.Count == 0 && (value is IList || value is IDictionary))
                        emptyCollections.Add(collection);
                }
            }
    }

    private static bool IsRunning(int pid)
    {
        try
        {
            return !System.Diagnostics.Process.GetProcessById(pid).HasExited;
        }
        catch (ArgumentException)
        {
            return false;
        }
    }

    /// <summary>
    /// What the engine and the game logged since the process started.
    /// </summary>
    public static string Log
    {
        get { return log.ToString(); }
    }

    /// <summary>
    /// A new empty save folder (removed when the test run ends).
    /// </summary>
    public static string NewFolder()
    {
        string folder = Path.Combine(root, Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    /// <summary>
    /// A fresh process on a new empty save folder, booted; returns the folder.
    /// </summary>
    public static string Start()
    {
        string folder = NewFolder();
        Start(folder);
        return folder;
    }

    /// <summary>
    /// A fresh process on the given save folder: boots the framework and runs the first frame.
    /// </summary>
    public static void Start(string folder)
    {
        NewProcess(folder);
        InstancesManager.Boot();
        EngineHost.Frame();
    }

    /// <summary>
    /// Resets the engine and the statics, and points the persistent data path at the folder.
    /// </summary>
    public static void NewProcess(string folder)
    {
        EngineHost.Reset();
        foreach (KeyValuePair<FieldInfo, object> pair in initialStatics)
            pair.Key.SetValue(null, pair.Value);
        foreach (ICollection collection in emptyCollections)
            collection.GetType().GetMethod("Clear", Type.EmptyTypes).Invoke(collection, null);
        EngineHost.ScreenWidth = 720;
        EngineHost.ScreenHeight = 1280;
        EngineHost.PersistentDataPath = folder;
        log = new StringWriter();
        Console.SetOut(log);
    }

    /// <summary>
    /// The application quits (the game saves) and starts again on the same folder.
    /// </summary>
    public static void Restart()
    {
        Quit();
        Start(EngineHost.PersistentDataPath);
    }

    /// <summary>
    /// The application quits, then time passes while it is closed: every saved timestamp (timer ends, life timer
    /// start, last start-up) is moved back by that many seconds, as the next start will see them; then it starts.
    /// </summary>
    public static void RestartAfter(double seconds)
    {
        Quit();
        string path = SavePath;
        JObject save = JObject.Parse(File.ReadAllText(path));
        long shift = (long)(seconds * 1000);
        foreach (JToken token in save.DescendantsAndSelf())
        {
            JProperty property = token as JProperty;
            if (property != null && (property.Name == "EndTime" || property.Name == "PreviousLifeTimerStartTime"
                || property.Name == "PreviousStartupTime") && (long)property.Value != 0)
                property.Value = (long)property.Value - shift;
        }
        File.WriteAllText(path, save.ToString());
        Start(EngineHost.PersistentDataPath);
    }

    public static void Quit()
    {
        EngineHost.Quit();
    }

    /// <summary>
    /// The current player's save file.
    /// </summary>
    public static string SavePath
    {
        get { return InstancesManager.PlayersManager.Players.CurrentPlayer.SavePath; }
    }

    public static PlayerInfoModel Player
    {
        get { return PlayerController.Instance.PlayerInfo; }
    }

    /// <summary>
    /// Opens a window by its starter, as the game does, and shows it.
    /// </summary>
    public static T Open<T>(IWindowStarter starter) where T : ViewController
    {
        T view = InstancesManager.WindowsManager.CreateWindow<T>(starter).View;
        view.Show();
        return view;
    }

    /// <summary>
    /// The open windows of that "Group/Name".
    /// </summary>
    public static int Windows(string fullName)
    {
        return InstancesManager.WindowsManager.GetAllWindows(fullName).Count;
    }

    /// <summary>
    /// Runs frames until the condition holds (at most the given number); true when it held.
    /// </summary>
    public static bool RunUntil(Func<bool> condition, int maxFrames = 2000)
    {
        for (int i = 0; i < maxFrames && !condition(); i++)
            EngineHost.Frame();
        return condition();
    }

    /// <summary>
    /// Asserts that nothing the engine ran threw.
    /// </summary>
    public static void AssertNoExceptions()
    {
        Assert.DoesNotContain("Exception: ", Log);
    }
}
