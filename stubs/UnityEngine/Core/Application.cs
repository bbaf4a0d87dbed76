// Stand-in for the Unity engine (UnityEngine): Application, Screen and Input as a device with a network, a fixed
// screen size and no keys held would report them.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2
    }

    /// <summary>
    /// The running application: a player build (not the editor) with a network connection unless
    /// EngineHost.Offline.
    /// </summary>
    public static class Application
    {
        public static NetworkReachability internetReachability
        {
            get { return EngineHost.Offline ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork; }
        }

        public static bool isEditor
        {
            get { return false; }
        }

        public static bool isPlaying
        {
            get { return true; }
        }

        /// <summary>
        /// The bundle identifier; Unity's default one, as no player settings exist here.
        /// </summary>
        public static string identifier
        {
            get { return "com.Company.ProductName"; }
        }

        /// <summary>
        /// EngineHost.PersistentDataPath.
        /// </summary>
        public static string persistentDataPath
        {
            get { return EngineHost.PersistentDataPath; }
        }

        /// <summary>
        /// No browser here: the url is logged.
        /// </summary>
        public static void OpenURL(string url)
        {
            Debug.Log("Application.OpenURL: " + url);
        }

        /// <summary>
        /// Ends the player: the scripts get OnApplicationQuit and the start stops its loop (EngineHost.HasQuit).
        /// </summary>
        public static void Quit()
        {
            EngineHost.Quit();
        }
    }

    /// <summary>
    /// The screen, as large as EngineHost.ScreenWidth/ScreenHeight.
    /// </summary>
    public static class Screen
    {
        public static int width
        {
            get { return EngineHost.ScreenWidth; }
        }

        public static int height
        {
            get { return EngineHost.ScreenHeight; }
        }
    }

    public enum KeyCode
    {
        None = 0,
        E = 101,
        LeftShift = 304,
        LeftControl = 306
    }

    /// <summary>
    /// Keys: none is held unless EngineHost.SetKey holds it.
    /// </summary>
    public static class Input
    {
        internal static readonly Dictionary<KeyCode, int> s_Keys = new Dictionary<KeyCode, int>();

        public static bool GetKey(KeyCode key)
        {
            return s_Keys.TryGetValue(key, out int frame) && frame <= EngineHost.s_FrameCount;
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return s_Keys.TryGetValue(key, out int frame) && frame == EngineHost.s_FrameCount;
        }
    }
}
