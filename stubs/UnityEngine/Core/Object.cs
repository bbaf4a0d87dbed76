// Stand-in for the Unity engine (UnityEngine): Object, the base of everything the engine owns; a destroyed
// object compares equal to null. Instantiate clones through Cloner, Destroy goes through EngineHost.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Base class for all objects the engine can reference.
    /// </summary>
    public class Object
    {
        private string m_Name = "";
        internal bool m_Destroyed, m_Dying;

        /// <summary>
        /// The name of the object; a component shares its game object's name.
        /// </summary>
        public string name
        {
            get { return this is Component c && (object)c.m_GameObject != null ? c.m_GameObject.name : m_Name; }
            set
            {
                if (this is Component c && (object)c.m_GameObject != null)
                    c.m_GameObject.name = value;
                else
                    m_Name = value;
            }
        }

        internal static bool IsAlive(Object o)
        {
            return (object)o != null && !o.m_Destroyed;
        }

        public static implicit operator bool(Object exists)
        {
            return IsAlive(exists);
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xAlive = IsAlive(x), yAlive = IsAlive(y);
            if (!xAlive || !yAlive)
                return xAlive == yAlive;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public override bool Equals(object other)
        {
            if (other == null)
                return !IsAlive(this);
            return other is Object o && this == o;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        internal Object ShallowCopy()
        {
            return (Object)MemberwiseClone();
        }

        #region Instantiate

        /// <summary>
        /// Clones the object; a game object or component is cloned with its whole tree.
        /// </summary>
        public static Object Instantiate(Object original)
        {
            return Cloner.Clone(original, null, true, false, Vector3.zero, Quaternion.identity);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Cloner.Clone(original, null, true, true, position, rotation);
        }

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            return Cloner.Clone(original, parent, instantiateInWorldSpace, false, Vector3.zero, Quaternion.identity);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Instantiate((Object)original);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Instantiate((Object)original, parent, false);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Instantiate((Object)original, parent, worldPositionStays);
        }

        #endregion

        #region Destroy and find

        /// <summary>
        /// Destroys the object at the end of the frame, or t seconds later.
        /// </summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            EngineHost.ScheduleDestroy(obj, t);
        }

        /// <summary>
        /// Destroys the object at once.
        /// </summary>
        public static void DestroyImmediate(Object obj)
        {
            EngineHost.DestroyNow(obj);
        }

        /// <summary>
        /// Keeps the object's tree when another scene is loaded.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.m_GameObject;
            if (IsAlive(go))
                go.m_DontDestroyOnLoad = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object FindObjectOfType(Type type)
        {
            Object[] all = FindObjectsOfType(type);
            return all.Length > 0 ? all[0] : null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Array.ConvertAll(FindObjectsOfType(typeof(T)), o => (T)o);
        }

        /// <summary>
        /// The active, not destroyed game objects or components of the type.
        /// </summary>
        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> found = new List<Object>();
            if (type == typeof(GameObject))
            {
                foreach (GameObject go in EngineHost.gameObjects)
                    if (go.activeInHierarchy)
                        found.Add(go);
            }
            else
            {
                foreach (Component c in EngineHost.components)
                    if (type.IsInstanceOfType(c) && !c.m_Destroyed && c.m_GameObject.activeInHierarchy)
                        found.Add(c);
            }
            return found.ToArray();
        }

        #endregion
    }
}
