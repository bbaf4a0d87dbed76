// Stand-in for the Unity engine (UnityEngine.SceneManagement, .Events, .Assertions): SceneManager and Scene, a
// scene being built by the builder the host registers for its name; UnityAction; Assert.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// A loaded scene, known by its name.
    /// </summary>
    public struct Scene
    {
        internal Scene(string name)
        {
            this.name = name;
        }

        public string name { get; }
    }

    /// <summary>
    /// Loads scenes: the objects not kept by DontDestroyOnLoad are destroyed and the scene's builder runs.
    /// </summary>
    public static class SceneManager
    {
        internal static readonly Dictionary<string, Action> s_Builders = new Dictionary<string, Action>();
        internal static string s_ActiveScene = "";

        /// <summary>
        /// Stand-in's own: the code that creates the named scene's objects.
        /// </summary>
        public static void RegisterSceneBuilder(string sceneName, Action build)
        {
            s_Builders[sceneName] = build;
        }

        /// <summary>
        /// Loads the scene at the end of the current frame, or at once when called between frames.
        /// </summary>
        public static void LoadScene(string sceneName)
        {
            if (EngineHost.s_InFrame)
                EngineHost.s_PendingScene = sceneName;
            else
                EngineHost.LoadSceneNow(sceneName);
        }

        public static Scene GetActiveScene()
        {
            return new Scene(s_ActiveScene);
        }
    }
}

namespace UnityEngine.Events
{
    /// <summary>
    /// A parameterless callback.
    /// </summary>
    public delegate void UnityAction();
}

namespace UnityEngine.Assertions
{
    /// <summary>
    /// Checks that log a failed assertion.
    /// </summary>
    public static class Assert
    {
        public static void IsTrue(bool condition, string message = null)
        {
            if (!condition)
                Debug.LogError("Assertion failed. " + message);
        }
    }
}
