// Stand-in for the Unity engine (UnityEngine): GameObject, a named node of the scene tree holding components,
// with active state, tag and layer; SendMessageOptions.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    /// <summary>
    /// Base class for all entities in scenes.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal bool m_DontDestroyOnLoad;
        private Transform m_Transform;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            EngineHost.gameObjects.Add(this);
            m_Transform = (Transform)AddComponentInternal(typeof(Transform), false);
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public Transform transform
        {
            get { return m_Transform; }
        }

        /// <summary>
        /// The tag; "Untagged" unless set.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public int layer { get; set; }

        public bool activeSelf
        {
            get { return m_ActiveSelf; }
        }

        /// <summary>
        /// Active itself and all its parents are active.
        /// </summary>
        public bool activeInHierarchy
        {
            get
            {
                Transform p = m_Transform.m_Parent;
                return m_ActiveSelf && ((object)p == null || p.m_GameObject.activeInHierarchy);
            }
        }

        /// <summary>
        /// Activates or deactivates the object; Awake/OnEnable or OnDisable run on the objects whose state in the
        /// hierarchy changes.
        /// </summary>
        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed)
                return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            EngineHost.OnHierarchyActiveChanged(this, was);
        }

        #region Components

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            return AddComponentInternal(componentType, true);
        }

        internal Component AddComponentInternal(Type componentType, bool activate)
        {
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.m_GameObject = this;
            m_Components.Add(c);
            EngineHost.components.Add(c);
            if (activate && activeInHierarchy)
                EngineHost.AwakeAndEnable(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components)
                if (c is T t)
                    return t;
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
                if (type.IsInstanceOfType(c))
                    return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (Component c in m_Components)
                if (c is T t)
                    list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        /// <summary>
        /// Components of type T on this object and its descendants, depth first; inactive objects only when asked.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> list = new List<T>();
            CollectInChildren(list, includeInactive);
            return list.ToArray();
        }

        private void CollectInChildren<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
                return;
            foreach (Component c in m_Components)
                if (c is T t)
                    list.Add(t);
            foreach (Transform child in m_Transform.m_Children)
                child.m_GameObject.CollectInChildren(list, includeInactive);
        }

        #endregion

        /// <summary>
        /// Calls the named method on every enabled MonoBehaviour of this object.
        /// </summary>
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            if (!Messages.Send(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        /// <summary>
        /// Finds an active game object by name, or by path from a root when the name has a '/'.
        /// </summary>
        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                string path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string rootName = slash < 0 ? path : path.Substring(0, slash);
                foreach (GameObject go in EngineHost.gameObjects)
                {
                    if (go.m_Transform.m_Parent != null || go.name != rootName || !go.activeInHierarchy)
                        continue;
                    Transform t = slash < 0 ? go.m_Transform : go.m_Transform.Find(path.Substring(slash + 1));
                    if (t != null && t.m_GameObject.activeInHierarchy)
                        return t.m_GameObject;
                }
                return null;
            }
            foreach (GameObject go in EngineHost.gameObjects)
                if (go.name == name && go.activeInHierarchy)
                    return go;
            return null;
        }
    }
}
