// Stand-in for the Unity engine (UnityEngine): what Instantiate does, cloning an object tree and copying the
// serialised fields of its components the way the engine's serialiser would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Clones objects. Scripts (MonoBehaviours) get their public and [SerializeField] fields copied, not
    /// [NonSerialized], readonly, delegate, dictionary or interface ones; engine components all their fields of
    /// those kinds. References to objects inside the cloned tree point at the copies; arrays, lists and
    /// [Serializable] classes are copied element by element.
    /// </summary>
    internal static class Cloner
    {
        private const int MaxDepth = 7;
        private static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
        private static readonly Dictionary<Type, bool> s_Copyable = new Dictionary<Type, bool>();

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, bool setPose, Vector3 position, Quaternion rotation)
        {
            if (!Object.IsAlive(original))
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.m_GameObject;
            if ((object)source == null)
            {
                Object copy = original.ShallowCopy();
                copy.name = original.name + "(Clone)";
                if (copy is Texture texture)
                    texture.m_Pixels = (Color32[])texture.m_Pixels.Clone();
                return copy;
            }
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root = CopyTree(source, map, pairs);
            root.name = source.name + "(Clone)";
            foreach (KeyValuePair<Component, Component> pair in pairs)
                CopyFields(pair.Key, pair.Value, map, 0);
            Transform t = root.transform, from = source.transform;
            if ((object)parent == null || worldPositionStays)
            {
                t.localPosition = from.position;
                t.localRotation = from.rotation;
                t.localScale = from.lossyScale;
            }
            if ((object)parent != null)
                t.SetParent(parent, worldPositionStays);
            if (setPose)
            {
                t.position = position;
                t.rotation = rotation;
            }
            if (root.activeInHierarchy)
                EngineHost.Activate(root);
            return (Object)map[original];
        }

        /// <summary>
        /// New game objects and components for the tree, linked as the original, none awake yet.
        /// </summary>
        private static GameObject CopyTree(GameObject source, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject copy = new GameObject(source.name);
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.m_ActiveSelf = source.m_ActiveSelf;
            map[source] = copy;
            Transform t = copy.transform, from = source.transform;
            map[from] = t;
            t.localPosition = from.localPosition;
            t.localRotation = from.localRotation;
            t.localScale = from.localScale;
            foreach (Component c in source.m_Components)
            {
                if (c is Transform)
                    continue;
                Component n = copy.AddComponentInternal(c.GetType(), false);
                if (c is Behaviour b)
                    ((Behaviour)n).m_Enabled = b.m_Enabled;
                map[c] = n;
                pairs.Add(new KeyValuePair<Component, Component>(c, n));
            }
            foreach (Transform child in from.m_Children)
            {
                Transform ct = CopyTree(child.m_GameObject, map, pairs).transform;
                ct.m_Parent = t;
                t.m_Children.Add(ct);
            }
            return copy;
        }

        private static void CopyFields(object source, object target, Dictionary<object, object> map, int depth)
        {
            foreach (FieldInfo f in Fields(source.GetType()))
                if (CopyValue(f.FieldType, f.GetValue(source), map, depth, out object value))
                    f.SetValue(target, value);
        }

        /// <summary>
        /// The fields the serialiser would write: of engine types (not scripts) all of them, else the public and
        /// [SerializeField] ones; never [NonSerialized] ones, nor the engine's own bookkeeping.
        /// </summary>
        private static FieldInfo[] Fields(Type type)
        {
            if (s_Fields.TryGetValue(type, out FieldInfo[] fields))
                return fields;
            bool engineType = type.Assembly == typeof(Object).Assembly && !typeof(MonoBehaviour).IsAssignableFrom(type);
            List<FieldInfo> list = new List<FieldInfo>();
            const BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType) && t != typeof(Object) && t != typeof(Component)
                && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(Transform); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(flags))
                    if (!f.IsNotSerialized && (engineType || (!f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)))))
                        list.Add(f);
            return s_Fields[type] = list.ToArray();
        }

        /// <summary>
        /// Whether the serialiser keeps values of this declared type.
        /// </summary>
        private static bool IsCopyable(Type t)
        {
            if (s_Copyable.TryGetValue(t, out bool copyable))
                return copyable;
            s_Copyable[t] = false;
            // An array or List whose element type is itself an array or List passes these checks
            // and is copied in this stub, whereas Unity's serialiser skips nested collections such
            // as int[][] or List<int[]>, so the clone would keep that field's default.
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
                copyable = true;
            else if (t.IsArray)
                copyable = t.GetArrayRank() == 1 && IsCopyable(t.GetElementType());
            else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                copyable = IsCopyable(t.GetGenericArguments()[0]);
            else if (typeof(Delegate).IsAssignableFrom(t) || t.Assembly == typeof(object).Assembly || t.IsInterface || t.IsAbstract)
                copyable = false;
            else
                copyable = (t.IsValueType && t.Assembly == typeof(Object).Assembly) || t.IsDefined(typeof(SerializableAttribute), false);
            return s_Copyable[t] = copyable;
        }

        private static bool CopyValue(Type declared, object value, Dictionary<object, object> map, int depth, out object result)
        {
            result = value;
            if (depth > MaxDepth || !IsCopyable(declared))
                return false;
            // A null in a field declared as a [Serializable] class stays null in the clone in this
            // stub; Unity's serialiser keeps no nulls for such plain classes and gives the clone a
            // new default instance there instead.
            if (value == null || value is string)
                return true;
            Type type = value.GetType();
            if (value is Object o)
            {
                if (map.TryGetValue(o, out object mapped))
                    result = mapped;
                return true;
            }
            if (type.IsPrimitive || type.IsEnum || (type.IsValueType && type.Assembly == typeof(Object).Assembly))
                return true;
            if (type.IsArray)
            {
                Type element = type.GetElementType();
                Array from = (Array)value, to = Array.CreateInstance(element, from.Length);
                for (int i = 0; i < from.Length; i++)
                {
                    if (!CopyValue(element, from.GetValue(i), map, depth + 1, out object item))
                        return false;
                    to.SetValue(item, i);
                }
                result = to;
                return true;
            }
            if (value is IList list)
            {
                Type element = type.GetGenericArguments()[0];
                IList to = (IList)Activator.CreateInstance(type);
                foreach (object entry in list)
                {
                    if (!CopyValue(element, entry, map, depth + 1, out object item))
                        return false;
                    to.Add(item);
                }
                result = to;
                return true;
            }
            if (!IsCopyable(type))
                return false;
            object copy = type.IsValueType ? value : NewInstance(type);
            CopyFields(value, copy, map, depth + 1);
            result = copy;
            return true;
        }

        private static object NewInstance(Type type)
        {
            try
            {
                return Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                return RuntimeHelpers.GetUninitializedObject(type);
            }
        }
    }
}
