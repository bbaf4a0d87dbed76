// Stand-in for the Android native bridge (AndroidNativeAPI, a Java plug-in): records what it is asked and logs a line.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Native Android calls: the bundle id and image sharing.
/// </summary>
public static class AndroidNativeAPI
{
    /// <summary>
    /// An image share the game asked for.
    /// </summary>
    public class Share
    {
        public string path;
        public string title;
        public string message;
    }

    /// <summary>
    /// Every share asked for, in order (the stand-in's own record, for the host and tests).
    /// </summary>
    public static readonly List<Share> Shares = new List<Share>();

    /// <summary>
    /// The application's bundle id.
    /// </summary>
    public static string getBundleID()
    {
        return Application.identifier;
    }

    /// <summary>
    /// Opens the system share sheet for an image; the stand-in records it.
    /// </summary>
    public static void shareImage(string path, string title, string message)
    {
        Shares.Add(new Share { path = path, title = title, message = message });
        Debug.Log("[Android] share image " + path + ": " + title + " / " + message);
    }
}
