// Stand-in for the Batch push SDK for Unity (namespace Batch): holds its settings and logs each call as one line.
using System;
using UnityEngine;

namespace Batch
{
    [Flags]
    public enum AndroidNotificationType
    {
        None = 0,
        Sound = 1,
        Vibrate = 2,
        Light = 4,
        Badge = 8
    }

    [Flags]
    public enum IOSNotificationType
    {
        None = 0,
        Sound = 1,
        Alert = 2
    }

    /// <summary>
    /// Start settings of the plug-in.
    /// </summary>
    public class Config
    {
        public string AndroidAPIKey;
    }

    /// <summary>
    /// Push notification settings.
    /// </summary>
    public class PushModule
    {
        private AndroidNotificationType androidTypes = AndroidNotificationType.Sound | AndroidNotificationType.Vibrate | AndroidNotificationType.Light;
        private IOSNotificationType iosTypes = IOSNotificationType.Sound | IOSNotificationType.Alert;

        public string GCMSenderID { get; set; }

        public AndroidNotificationType AndroidNotificationTypes
        {
            get { return androidTypes; }
            set { androidTypes = value; BatchPlugin.Log("push Android notification types = " + value); }
        }

        public IOSNotificationType IOSNotificationTypes
        {
            get { return iosTypes; }
            set { iosTypes = value; BatchPlugin.Log("push iOS notification types = " + value); }
        }

        /// <summary>
        /// Sets push up with the sender id given.
        /// </summary>
        public void Setup()
        {
            BatchPlugin.Log("push setup: GCM sender id = " + GCMSenderID);
        }
    }

    /// <summary>
    /// The user Batch knows.
    /// </summary>
    public class UserProfile
    {
        private string customUserID;

        public string CustomUserID
        {
            get { return customUserID; }
            set { customUserID = value; BatchPlugin.Log("user profile custom user id = " + value); }
        }
    }

    /// <summary>
    /// The plug-in's object.
    /// </summary>
    public class BatchPlugin : MonoBehaviour
    {
        private readonly PushModule push = new PushModule();
        private readonly UserProfile userProfile = new UserProfile();

        public PushModule Push { get { return push; } }

        public UserProfile DefaultUserProfile { get { return userProfile; } }

        public void StartPlugin(Config config)
        {
            Log("start: Android API key = " + config.AndroidAPIKey);
        }

        internal static void Log(string text)
        {
            Debug.Log("[Batch] " + text);
        }
    }
}
