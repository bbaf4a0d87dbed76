// The start's typed commands, each a thing a player does, and what the screen shows.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Reads commands one a line (# starts a comment):
///   touch X Y [N]    a finger goes down on the world point (X, Y) of the scene, is held N frames (5), goes up
///   down X Y / move X Y / up X Y   the same touch in its parts
///   tap NAME         a touch on the object of that name (its InputSink gets it)
///   press WINDOW HANDLER   the open window's button ("Group/Name" or Name): its view's public handler is called;
///                    with no such window, the scene object of that name gets the handler as a message
///   back             the device's back button
///   keys K1 K2 ...   the keys (Unity KeyCode names) are held down together for a frame
///   wait N           runs N frames (a frame is 0.02 s of game time)
///   show             prints what the screen shows
///   quit             the application quits (the game saves); prints "bye"
/// </summary>
public static class Commands
{
    private const int Finger = 0;

    public static int Run(TextReader input, TextWriter output)
    {
        string line;
        while ((line = input.ReadLine()) != null)
        {
            string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#"))
            {
                continue;
            }
            output.WriteLine("> " + line.Trim());
            try
            {
                if (!Do(words, output))
                {
                    output.WriteLine("bye");
                    return 0;
                }
            }
            catch (Exception e)
            {
                Exception cause = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                output.WriteLine("error: " + cause.GetType().Name + ": " + cause.Message);
            }
        }
        EngineHost.Quit();
        output.WriteLine("bye");
        return 0;
    }

    /// <summary>
    /// Does one command; false when it was quit.
    /// </summary>
    private static bool Do(string[] words, TextWriter output)
    {
        InputManager input = InstancesManager.InputManager;
        switch (words[0])
        {
            case "touch":
                input.TouchDown(Finger, Screen(words));
                EngineHost.RunFrames(words.Length > 3 ? int.Parse(words[3]) : 5);
                input.TouchUp(Finger, Screen(words));
                break;
            case "down":
                input.TouchDown(Finger, Screen(words));
                break;
            case "move":
                input.TouchMove(Finger, Screen(words));
                break;
            case "up":
                input.TouchUp(Finger, Screen(words));
                break;
            case "tap":
                Tap(words[1], output);
                break;
            case "press":
                Press(words[1], words[2], output);
                break;
            case "keys":
                Keys(words);
                break;
            case "back":
                InstancesManager.WindowsManager.BackButton();
                break;
            case "wait":
                EngineHost.RunFrames(words.Length > 1 ? int.Parse(words[1]) : 1);
                break;
            case "show":
                Screenshot.Show(output);
                break;
            case "quit":
                EngineHost.Quit();
                return false;
            default:
                output.WriteLine("unknown command: " + words[0]);
                break;
        }
        return true;
    }

    /// <summary>
    /// The screen point the scene's camera shows the world point (words 1 and 2) at.
    /// </summary>
    private static Vector2 Screen(string[] words)
    {
        var world = new Vector3(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture), 0f);
        return InstancesManager.SceneLayersManager.SceneLayer.mainCamera.WorldToScreenPoint(world);
    }

    private static void Keys(string[] words)
    {
        KeyCode[] keys = words.Skip(1).Select(k => (KeyCode)Enum.Parse(typeof(KeyCode), k)).ToArray();
        foreach (KeyCode key in keys)
        {
            EngineHost.SetKey(key, true);
        }
        EngineHost.Frame();
        foreach (KeyCode key in keys)
        {
            EngineHost.SetKey(key, false);
        }
    }

    private static void Tap(string name, TextWriter output)
    {
        GameObject go = UnityEngine.Object.FindObjectsOfType<InputSink>().Select(s => s.gameObject).FirstOrDefault(g => g.name == name)
            ?? GameObject.Find(name);
        if (go == null)
        {
            output.WriteLine("nothing named " + name + " to tap");
            return;
        }
        Vector2 point = go.SceneLayer().mainCamera.WorldToScreenPoint(go.transform.position);
        InstancesManager.InputManager.TouchDown(Finger, point);
        EngineHost.Frame();
        InstancesManager.InputManager.TouchUp(Finger, point);
    }

    private static void Press(string window, string handler, TextWriter output)
    {
        ViewController view = InstancesManager.WindowsManager.VisibleViews
            .Concat(InstancesManager.WindowsManager.GetAllWindows())
            .FirstOrDefault(v => v != null && (v.name == window || v.name.EndsWith("/" + window)));
        if (view != null)
        {
            MethodInfo method = view.GetType().GetMethod(handler, BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null);
            if (method == null)
            {
                output.WriteLine(view.name + " has no button " + handler);
                return;
            }
            method.Invoke(view, null);
            return;
        }
        GameObject go = GameObject.Find(window);
        if (go == null)
        {
            output.WriteLine("no window or object " + window);
            return;
        }
        go.SendMessage(handler, null, SendMessageOptions.RequireReceiver);
    }
}
