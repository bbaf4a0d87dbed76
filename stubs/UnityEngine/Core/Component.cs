// Stand-in for the Unity engine (UnityEngine): Component, attached to a game object, and Behaviour, a component
// that can be enabled and disabled.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Base class for everything attached to a game object.
    /// </summary>
    public class Component : Object
    {
        internal GameObject m_GameObject;
        internal bool m_Awoken, m_EnableSent, m_Started;

        public GameObject gameObject
        {
            get { return m_GameObject; }
        }

        public Transform transform
        {
            get { return m_GameObject.transform; }
        }

        public string tag
        {
            get { return m_GameObject.tag; }
            set { m_GameObject.tag = value; }
        }

        public bool CompareTag(string tag)
        {
            return m_GameObject.tag == tag;
        }

        public T GetComponent<T>()
        {
            return m_GameObject.GetComponent<T>();
        }

        public T[] GetComponents<T>()
        {
            return m_GameObject.GetComponents<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return m_GameObject.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return m_GameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            m_GameObject.SendMessage(methodName, value, options);
        }

        /// <summary>
        /// Enabled for the loop: a Behaviour's own flag, always true for other components.
        /// </summary>
        internal virtual bool EnabledFlag
        {
            get { return true; }
        }
    }

    /// <summary>
    /// A component that can be enabled or disabled.
    /// </summary>
    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        /// <summary>
        /// Enabled behaviours are updated; changing it on an active object sends OnEnable/OnDisable.
        /// </summary>
        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value)
                    return;
                m_Enabled = value;
                if (m_Awoken && !m_Destroyed && m_GameObject.activeInHierarchy)
                {
                    if (value)
                        EngineHost.SendEnable(this);
                    else
                        EngineHost.SendDisable(this);
                }
            }
        }

        public bool isActiveAndEnabled
        {
            get { return m_Enabled && m_GameObject.activeInHierarchy; }
        }

        internal override bool EnabledFlag
        {
            get { return m_Enabled; }
        }
    }
}
