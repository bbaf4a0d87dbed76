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
///   press WINDOW HANDLER [BUTTON]   the open window's button ("Group/Name" or Name): its view's public handler is
///                    called (given the window's object named BUTTON, NAME#N the N-th so named, when the button sends
///                    itself; the button's own handler when the view has none; nothing when the game has disabled
///                    the button); with no such window, the scene
///                    object of that name gets the handler as a message
///   replay           the next level loaded replays its recorded track instead of taking touches
///   back             the device's back button
///   pause / resume   the application goes to the background / comes back (OnApplicationPause)
///   network on|off   the device's network connection comes and goes
///   keys K1 K2 ...   the keys (Unity KeyCode names) are held down together for a frame
///   screen W H       the device's screen is W x H pixels (720 x 1280, a phone): a tablet's squarer one (768 x 1024)
///                    gets the in-app store; given before the map is built, its camera fits the new height
///   type WINDOW FIELD TEXT   types the text into the open window's input field (a path of fields and array
///                    indices, e.g. targets.0.neededCount; a toggle takes true or false)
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
                if (!Do(words, output) || EngineHost.HasQuit)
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
                Press(words[1], words[2], words.Length > 3 ? words[3] : null, output);
                break;
            case "keys":
                Keys(words);
                break;
            case "type":
                TypeText(words[1], words[2], string.Join(" ", words.Skip(3)), output);
                break;
            case "screen":
                EngineHost.ScreenWidth = int.Parse(words[1]);
                EngineHost.ScreenHeight = int.Parse(words[2]);
                break;
            case "replay":
                TrackController.loadReplayMode = true;
                break;
            case "back":
                InstancesManager.WindowsManager.BackButton();
                break;
            case "pause":
            case "resume":
                EngineHost.Pause(words[0] == "pause");
                break;
            case "network":
                EngineHost.Offline = words[1] == "off";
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

    private static ViewController FindView(string window)
    {
        return InstancesManager.WindowsManager.VisibleViews
            .Concat(InstancesManager.WindowsManager.GetAllWindows())
            .FirstOrDefault(v => v != null && (v.name == window || v.name.EndsWith("/" + window)));
    }

    private static void Press(string window, string handler, string sender, TextWriter output)
    {
        ViewController view = FindView(window);
        if (view != null)
        {
            // A button's wiring calls the handler with its parameters' defaults, or with the button itself; a
            // handler the view lacks is the button's own.
            Transform button = sender == null ? null : Child(view, sender);
            // A button the game has disabled (its collider or UIButton off) takes no click.
            Collider collider = button != null ? button.GetComponent<Collider>() : null;
            UIButton uiButton = button != null ? button.GetComponent<UIButton>() : null;
            if ((collider != null && !collider.enabled) || (uiButton != null && !uiButton.isEnabled))
            {
                output.WriteLine(sender + " is disabled");
                return;
            }
            MethodInfo method = view.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => m.Name == handler && (button != null ? m.GetParameters().Length == 1
                    && (m.GetParameters()[0].ParameterType == typeof(GameObject) || typeof(Component).IsAssignableFrom(m.GetParameters()[0].ParameterType))
                    : m.GetParameters().All(p => p.IsOptional)));
            if (method == null && button != null)
            {
                button.gameObject.SendMessage(handler, null, SendMessageOptions.RequireReceiver);
                return;
            }
            if (method == null)
            {
                output.WriteLine(view.name + " has no button " + handler + (sender != null ? " for " + sender : ""));
                return;
            }
            Type type = button != null ? method.GetParameters()[0].ParameterType : null;
            method.Invoke(view, button == null ? method.GetParameters().Select(p => p.DefaultValue).ToArray()
                : new object[] { type == typeof(GameObject) ? button.gameObject : (object)button.gameObject.GetComponent(type) });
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

    /// <summary>
    /// The window's object of that name; "NAME#N" is the N-th (from 0) of several so named.
    /// </summary>
    private static Transform Child(ViewController view, string name)
    {
        int hash = name.LastIndexOf('#');
        string plain = hash > 0 ? name.Substring(0, hash) : name;
        return view.GetComponentsInChildren<Transform>(true).Where(t => t.name == plain)
            .ElementAtOrDefault(hash > 0 ? int.Parse(name.Substring(hash + 1)) : 0);
    }

    private static void TypeText(string window, string path, string text, TextWriter output)
    {
        ViewController view = FindView(window);
        object field = view;
        foreach (string name in path.Split('.'))
        {
            if (field == null)
            {
                break;
            }
            int index;
            field = int.TryParse(name, out index) ? ((System.Collections.IList)field)[index]
                : field.GetType().GetField(name, BindingFlags.Public | BindingFlags.Instance)?.GetValue(field);
        }
        Component widget = field as Component;
        UIInput input = widget != null ? widget as UIInput ?? widget.GetComponent<UIInput>() : null;
        if (input != null)
        {
            input.value = text;
        }
        else if (widget is UIToggle)
        {
            ((UIToggle)widget).value = bool.Parse(text);
        }
        else if (widget is UILabel)
        {
            ((UILabel)widget).text = text;
        }
        else
        {
            output.WriteLine("no input " + path + " in " + (view != null ? view.name : window));
        }
    }
}
