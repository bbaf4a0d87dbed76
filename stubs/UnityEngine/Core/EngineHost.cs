// Stand-in for the Unity engine (UnityEngine): EngineHost, the stand-in's own frame loop that plays the
// engine's part (not Unity API); Messages finds and calls the scripts' messages by name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Runs the engine's loop: frames of fixed length, the scripts' messages, coroutines, Invoke, Destroy and
    /// scene loads. The host and the tests drive it.
    /// </summary>
    public static class EngineHost
    {
        /// <summary>
        /// Screen size in pixels that Screen.width/height report.
        /// </summary>
        public static int ScreenWidth = 720, ScreenHeight = 1280;

        /// <summary>
        /// Every frame lasts exactly this many seconds of game time and runs exactly one fixed
        /// step. In Unity, frame length follows the real clock and FixedUpdate may run zero or
        /// several times in a frame.
        /// </summary>
        internal const double Step = 0.02;
        internal static double s_Time;
        internal static int s_FrameCount;
        internal static bool s_InFrame, s_FixedDone, s_EndOfFrameStarted;
        internal static string s_PendingScene;
        private static string s_PersistentDataPath;

        internal static readonly List<GameObject> gameObjects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        private static readonly List<Component> pendingStarts = new List<Component>();
        private static readonly List<KeyValuePair<Object, double>> destroyQueue = new List<KeyValuePair<Object, double>>();

        internal enum Wait
        {
            Frame,
            FixedUpdate,
            EndOfFrame,
            Coroutine
        }

        internal sealed class InvokeEntry
        {
            public readonly MonoBehaviour owner;
            public readonly string method;
            public readonly float rate;
            public double due;

            public InvokeEntry(MonoBehaviour owner, string method, double due, float rate)
            {
                this.owner = owner;
                this.method = method;
                this.due = due;
                this.rate = rate;
            }
        }

        /// <summary>
        /// Folder that Application.persistentDataPath reports (created on demand); a temporary one by default.
        /// </summary>
        public static string PersistentDataPath
        {
            get
            {
                if (s_PersistentDataPath == null)
                    s_PersistentDataPath = Path.Combine(Path.GetTempPath(), "unity-standin-" + Environment.ProcessId);
                Directory.CreateDirectory(s_PersistentDataPath);
                return s_PersistentDataPath;
            }
            set { s_PersistentDataPath = value; }
        }

        #region Frames

        /// <summary>
        /// Runs one frame: Start, FixedUpdate and physics, Invoke, Update, coroutines, LateUpdate, rendering
        /// (OnPostRender), end-of-frame coroutines, Destroy and a pending scene load.
        /// </summary>
        public static void Frame()
        {
            s_InFrame = true;
            s_FixedDone = s_EndOfFrameStarted = false;
            s_FrameCount++;
            // Time comes from the frame count alone, so frame 50 reads 50 × 0.02 = 1.0 s whatever
            // the real time.
            s_Time = s_FrameCount * Step;
            RunStarts();
            RunPhase(t => t.FixedUpdate);
            try
            {
                // Physics advances once per frame by the fixed step. Unity steps it as often as
                // its fixed-step loop runs in that frame.
                Physics2D.Simulate(Time.fixedDeltaTime);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            s_FixedDone = true;
            ResumeCoroutines(Wait.FixedUpdate);
            RunInvokes();
            RunPhase(t => t.Update);
            ResumeCoroutines(Wait.Frame);
            RunPhase(t => t.LateUpdate);
            foreach (Component c in components.ToArray())
                if (c is Camera && IsReady(c))
                    foreach (Component other in c.m_GameObject.m_Components.ToArray())
                        if (IsReady(other))
                            Call(other, Table(other.GetType()).OnPostRender, null);
            s_EndOfFrameStarted = true;
            ResumeCoroutines(Wait.EndOfFrame);
            // Objects passed to Destroy are removed here, after rendering and after end-of-frame
            // coroutines. Unity removes them after the current Update loop, before rendering.
            RunDestroys();
            if (s_PendingScene != null)
            {
                string scene = s_PendingScene;
                s_PendingScene = null;
                LoadSceneNow(scene);
            }
            s_InFrame = false;
        }

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++)
                Frame();
        }

        /// <summary>
        /// Runs as many frames as cover s seconds of game time.
        /// </summary>
        public static void RunSeconds(float s)
        {
            RunFrames((int)Math.Ceiling(s / Step - 1e-6));
        }

        /// <summary>
        /// Sends OnApplicationPause(paused) to the active scripts; pausing saves PlayerPrefs as a device would.
        /// </summary>
        public static void Pause(bool paused)
        {
            Broadcast("OnApplicationPause", paused);
            if (paused)
                PlayerPrefs.Save();
        }

        /// <summary>
        /// Sends OnApplicationQuit to the active scripts and saves PlayerPrefs.
        /// </summary>
        public static void Quit()
        {
            if (HasQuit)
                return;
            HasQuit = true;
            Broadcast("OnApplicationQuit", null);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// True once the application has quit; the start ends its run.
        /// </summary>
        public static bool HasQuit { get; private set; }

        /// <summary>
        /// The device has no network connection (Application.internetReachability).
        /// </summary>
        public static bool Offline;

        /// <summary>
        /// Destroys every object at once and sets time, Random, PlayerPrefs' cache, keys and pending work back to
        /// the start. Registered scene builders stay.
        /// </summary>
        public static void Reset()
        {
            foreach (GameObject go in gameObjects.ToArray())
                if ((object)go.transform.m_Parent == null)
                    DestroyNow(go);
            gameObjects.Clear();
            HasQuit = false;
            Offline = false;
            components.Clear();
            coroutines.Clear();
            invokes.Clear();
            pendingStarts.Clear();
            destroyQueue.Clear();
            s_PendingScene = null;
            s_Time = 0;
            s_FrameCount = 0;
            s_InFrame = s_FixedDone = s_EndOfFrameStarted = false;
            // Every Reset seeds Random with 0, so runs repeat exactly. Unity picks its own seed at
            // startup.
            Random.InitState(0);
            PlayerPrefs.Unload();
            Input.s_Keys.Clear();
            RenderTexture.active = null;
            SceneManager.s_ActiveScene = "";
        }

        /// <summary>
        /// Holds a key down or lets it go for Input.GetKey; GetKeyDown is true in the frame it goes down.
        /// </summary>
        public static void SetKey(KeyCode key, bool held)
        {
            if (held)
                Input.s_Keys[key] = s_InFrame ? s_FrameCount : s_FrameCount + 1;
            else
                Input.s_Keys.Remove(key);
        }

        #endregion

        #region Messages

        internal sealed class MessageTable
        {
            public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy, OnPostRender;
        }

        private static readonly Dictionary<Type, MessageTable> tables = new Dictionary<Type, MessageTable>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal static MessageTable Table(Type type)
        {
            if (!tables.TryGetValue(type, out MessageTable t))
            {
                tables[type] = t = new MessageTable
                {
                    Awake = FindMethod(type, "Awake"),
                    OnEnable = FindMethod(type, "OnEnable"),
                    Start = FindMethod(type, "Start"),
                    Update = FindMethod(type, "Update"),
                    LateUpdate = FindMethod(type, "LateUpdate"),
                    FixedUpdate = FindMethod(type, "FixedUpdate"),
                    OnDisable = FindMethod(type, "OnDisable"),
                    OnDestroy = FindMethod(type, "OnDestroy"),
                    OnPostRender = FindMethod(type, "OnPostRender")
                };
            }
            return t;
        }

        /// <summary>
        /// The instance method of that name with no parameter, else with one, public or not, declared by the type or a
        /// base class below the engine's own.
        /// </summary>
        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo found))
                return found;
            const BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(flags))
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1
                        && (found == null || m.GetParameters().Length == 0))
                        found = m;
            methods[(type, name)] = found;
            return found;
        }

        /// <summary>
        /// Calls a message; an exception is logged and the loop goes on, as in the engine.
        /// </summary>
        internal static object Call(Component target, MethodInfo method, object arg)
        {
            if (method == null)
                return null;
            try
            {
                object[] args = method.GetParameters().Length == 0 ? null : new[] { arg };
                return method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }
        }

        private static void Broadcast(string message, object arg)
        {
            foreach (Component c in components.ToArray())
                if (c is MonoBehaviour && IsReady(c))
                    Call(c, FindMethod(c.GetType(), message), arg);
        }

        private static bool IsReady(Component c)
        {
            return !c.m_Destroyed && c.m_EnableSent;
        }

        private static void RunPhase(Func<MessageTable, MethodInfo> pick)
        {
            foreach (Component c in components.ToArray())
                if (c.m_Started && IsReady(c))
                    Call(c, pick(Table(c.GetType())), null);
        }

        private static void RunStarts()
        {
            while (pendingStarts.Count > 0)
            {
                Component[] list = pendingStarts.ToArray();
                pendingStarts.Clear();
                foreach (Component c in list)
                {
                    if (c.m_Started || !IsReady(c))
                        continue;
                    c.m_Started = true;
                    if (Call(c, Table(c.GetType()).Start, null) is IEnumerator routine && c is MonoBehaviour mb)
                        mb.StartCoroutine(routine);
                }
            }
        }

        #endregion

        #region Activation

        internal static void AwakeAndEnable(Component c)
        {
            if (!c.m_Awoken)
            {
                c.m_Awoken = true;
                Call(c, Table(c.GetType()).Awake, null);
            }
            if (!c.m_Destroyed && c.EnabledFlag && c.m_GameObject.activeInHierarchy)
                SendEnable(c);
        }

        internal static void SendEnable(Component c)
        {
            if (c.m_EnableSent)
                return;
            c.m_EnableSent = true;
            if (!c.m_Started)
                pendingStarts.Add(c);
            Call(c, Table(c.GetType()).OnEnable, null);
        }

        internal static void SendDisable(Component c)
        {
            if (!c.m_EnableSent)
                return;
            c.m_EnableSent = false;
            Call(c, Table(c.GetType()).OnDisable, null);
        }

        /// <summary>
        /// After an object's activeSelf or parent changed: wakes or puts to sleep the objects below it whose
        /// state in the hierarchy changed.
        /// </summary>
        internal static void OnHierarchyActiveChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (!wasActive && now)
                Activate(go);
            else if (wasActive && !now)
                Deactivate(go);
        }

        internal static void Activate(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (!go.activeInHierarchy)
                    return;
                if (!c.m_Destroyed)
                    AwakeAndEnable(c);
            }
            foreach (Transform child in go.transform.m_Children.ToArray())
                if (child.m_GameObject.m_ActiveSelf && go.activeInHierarchy)
                    Activate(child.m_GameObject);
        }

        private static void Deactivate(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                SendDisable(c);
                if (c is MonoBehaviour mb)
                    StopCoroutines(mb);
            }
            foreach (Transform child in go.transform.m_Children.ToArray())
                if (child.m_GameObject.m_ActiveSelf)
                    Deactivate(child.m_GameObject);
        }

        #endregion

        #region Coroutines and Invoke

        /// <summary>
        /// Runs a coroutine on to its next wait.
        /// </summary>
        internal static void Advance(Coroutine co)
        {
            while (!co.m_Done)
            {
                IEnumerator top = co.m_Stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop(co);
                    return;
                }
                if (co.m_Done)
                    return;
                if (!more)
                {
                    co.m_Stack.Pop();
                    if (co.m_Stack.Count > 0)
                        continue;
                    Stop(co);
                    foreach (Coroutine waiter in co.m_Waiters.ToArray())
                        Advance(waiter);
                    return;
                }
                object current = top.Current;
                co.m_ResumeTime = 0;
                co.m_ResumeFrame = s_FrameCount + 1;
                co.m_Wait = Wait.Frame;
                if (current is IEnumerator nested)
                {
                    co.m_Stack.Push(nested);
                    continue;
                }
                if (current is WaitForSeconds seconds)
                    co.m_ResumeTime = s_Time + seconds.m_Seconds;
                else if (current is WaitForFixedUpdate)
                {
                    co.m_Wait = Wait.FixedUpdate;
                    co.m_ResumeFrame = s_FixedDone ? s_FrameCount + 1 : s_FrameCount;
                }
                else if (current is WaitForEndOfFrame)
                {
                    co.m_Wait = Wait.EndOfFrame;
                    co.m_ResumeFrame = s_EndOfFrameStarted ? s_FrameCount + 1 : s_FrameCount;
                }
                else if (current is Coroutine other && !other.m_Done)
                {
                    co.m_Wait = Wait.Coroutine;
                    other.m_Waiters.Add(co);
                }
                return;
            }
        }

        internal static void Stop(Coroutine co)
        {
            co.m_Done = true;
            coroutines.Remove(co);
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in coroutines.ToArray())
                if (co.m_Owner == owner)
                    Stop(co);
        }

        private static void ResumeCoroutines(Wait kind)
        {
            foreach (Coroutine co in coroutines.ToArray())
                if (!co.m_Done && co.m_Wait == kind && co.m_ResumeFrame <= s_FrameCount && s_Time + 1e-6 >= co.m_ResumeTime)
                    Advance(co);
        }

        private static void RunInvokes()
        {
            foreach (InvokeEntry e in invokes.ToArray())
            {
                if (s_Time + 1e-6 < e.due || !invokes.Contains(e))
                    continue;
                if (e.rate > 0f)
                    e.due += e.rate;
                else
                    invokes.Remove(e);
                MethodInfo m = FindMethod(e.owner.GetType(), e.method);
                if (m == null)
                    Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.method + " couldn't be called.");
                else
                    Call(e.owner, m, null);
            }
        }

        #endregion

        #region Destroy and scenes

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (Object.IsAlive(obj))
                destroyQueue.Add(new KeyValuePair<Object, double>(obj, s_Time + delay));
        }

        private static void RunDestroys()
        {
            for (int round = 0; round < 10 && destroyQueue.Count > 0; round++)
            {
                List<Object> due = new List<Object>();
                destroyQueue.RemoveAll(p =>
                {
                    if (p.Value > s_Time + 1e-6)
                        return false;
                    due.Add(p.Key);
                    return true;
                });
                if (due.Count == 0)
                    return;
                foreach (Object o in due)
                    DestroyNow(o);
            }
        }

        /// <summary>
        /// Destroys an object at once: a game object with its children and components (OnDisable, OnDestroy).
        /// </summary>
        internal static void DestroyNow(Object obj)
        {
            if (!Object.IsAlive(obj) || obj.m_Dying)
                return;
            if (obj is GameObject go)
            {
                Transform parent = go.transform.m_Parent;
                if ((object)parent != null)
                    parent.m_Children.Remove(go.transform);
                DestroyTree(go);
            }
            else if (obj is Transform)
                Debug.LogError("Destroying the transform component is not permitted. Destroy the game object instead.");
            else if (obj is Component c)
            {
                c.m_GameObject.m_Components.Remove(c);
                DestroyComponent(c);
            }
            else
                obj.m_Destroyed = true;
        }

        private static void DestroyTree(GameObject go)
        {
            go.m_Dying = true;
            foreach (Component c in go.m_Components.ToArray())
                DestroyComponent(c);
            foreach (Transform child in go.transform.m_Children.ToArray())
                DestroyTree(child.m_GameObject);
            go.m_Destroyed = true;
            gameObjects.Remove(go);
        }

        private static void DestroyComponent(Component c)
        {
            if (c.m_Destroyed || c.m_Dying)
                return;
            c.m_Dying = true;
            SendDisable(c);
            if (c is MonoBehaviour mb)
            {
                StopCoroutines(mb);
                invokes.RemoveAll(e => e.owner == mb);
            }
            if (c.m_Awoken)
                Call(c, Table(c.GetType()).OnDestroy, null);
            c.m_Destroyed = true;
            components.Remove(c);
        }

        /// <summary>
        /// Destroys the root objects not kept by DontDestroyOnLoad and builds the named scene.
        /// </summary>
        internal static void LoadSceneNow(string sceneName)
        {
            foreach (GameObject go in gameObjects.ToArray())
                if ((object)go.transform.m_Parent == null && !go.m_DontDestroyOnLoad)
                    DestroyNow(go);
            SceneManager.s_ActiveScene = sceneName;
            // Scenes are built by code registered with SceneManager, not loaded from scene files.
            // An unregistered name logs an error, and the old root objects are already destroyed
            // by then.
            if (SceneManager.s_Builders.TryGetValue(sceneName, out Action build))
                build();
            else
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded: no builder is registered for it.");
        }

        #endregion
    }

    /// <summary>
    /// Messages sent by name to a game object's scripts (SendMessage, and the physics' collision messages).
    /// </summary>
    internal static class Messages
    {
        /// <summary>
        /// Calls the method on every enabled MonoBehaviour of an active object; false when none has it.
        /// </summary>
        internal static bool Send(GameObject go, string method, object arg)
        {
            if (!Object.IsAlive(go) || !go.activeInHierarchy)
                return false;
            bool any = false;
            foreach (Component c in go.m_Components.ToArray())
            {
                // Disabled scripts are skipped here. Unity's SendMessage also reaches disabled
                // MonoBehaviours, as long as their game object is active.
                if (!(c is MonoBehaviour mb) || !mb.m_Enabled || mb.m_Destroyed)
                    continue;
                MethodInfo m = EngineHost.FindMethod(c.GetType(), method);
                if (m != null)
                {
                    any = true;
                    EngineHost.Call(c, m, arg);
                }
            }
            return any;
        }
    }
}
