// Stand-in for the Android local notification plug-in (AndroidLocalNotification): keeps the scheduled notifications and logs each call.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Schedules and cancels local notifications.
/// </summary>
public static class AndroidLocalNotification
{
    /// <summary>
    /// A notification the game scheduled.
    /// </summary>
    public class Notification
    {
        public int id;
        public int delay;
        public string title;
        public string message;
        public Color32 bgColor;
        public bool sound;
        public bool vibrate;
        public bool lights;
        public string bigIcon;
    }

    /// <summary>
    /// The notifications scheduled and not cancelled, one per id (the stand-in's own record, for the host and tests).
    /// </summary>
    public static readonly List<Notification> Scheduled = new List<Notification>();

    /// <summary>
    /// Schedules a notification shown after delay seconds; one with the same id is replaced.
    /// </summary>
    public static void SendNotification(int id, int delay, string title, string message, Color32 bgColor, bool sound = true, bool vibrate = true, bool lights = true, string bigIcon = "")
    {
        Scheduled.RemoveAll(n => n.id == id);
        Scheduled.Add(new Notification { id = id, delay = delay, title = title, message = message, bgColor = bgColor,
            sound = sound, vibrate = vibrate, lights = lights, bigIcon = bigIcon });
        Debug.Log("[Android] notification " + id + " in " + delay + " s: " + title + " / " + message);
    }

    /// <summary>
    /// Cancels every scheduled notification.
    /// </summary>
    public static void CancelAll()
    {
        Debug.Log("[Android] cancel all notifications (" + Scheduled.Count + ")");
        Scheduled.Clear();
    }
}
