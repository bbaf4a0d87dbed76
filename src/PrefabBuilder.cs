using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Builds the plainest working form of a prefab: a new object with the wanted components, whose linked
/// fields (public or [SerializeField] fields of engine and plug-in component types, GameObject,
/// Transform, and arrays of them) are filled with blank placeholder objects of their types.
/// A spec (JSON) can add to this:
///   node:  { "name": "...", "active": false, "components": [ "Type" | component ], "children": [ node ] }
///   component: { "type": "Type", "values": { field: value }, "fields": { field: fieldSpec } }
///   fieldSpec: a number (array length) or a node, built for that field; for arrays and lists
///              "length", or "items" (a spec per element); "under": the name of a container object
///              the placeholder goes into (made when missing).
/// </summary>
public static class PrefabBuilder
{
    private const int MaxDepth = 4;

    private static readonly Dictionary<string, Type> typesByName = new Dictionary<string, Type>();

    /// <summary>
    /// Finds a type of the game or of the engine and plug-in stand-ins by its name or full name.
    /// </summary>
    public static Type FindType(string name)
    {
        Type t;
        if (typesByName.TryGetValue(name, out t))
            return t;
        foreach (var asm in new[] { typeof(PrefabBuilder).Assembly, typeof(GameObject).Assembly, typeof(UIWidget).Assembly }.Distinct())
        {
            t = asm.GetType(name) ?? asm.GetTypes().FirstOrDefault(x => x.Name == name || x.FullName == name);
            if (t != null)
                break;
        }
        typesByName[name] = t;
        return t;
    }

    /// <summary>
    /// Builds a node: a new object (under parent when given) with its components, their linked
    /// fields and its children.
    /// </summary>
    public static GameObject BuildNode(JObject node, string defaultName, Transform parent)
    {
        var go = new GameObject(node != null && node["name"] != null ? (string)node["name"] : defaultName);
        if (parent != null)
            go.transform.parent = parent;
        if (node == null)
            return go;
        var comps = node["components"] as JArray;
        if (comps != null)
            foreach (var c in comps)
            {
                JObject spec = c as JObject;
                Type type = FindType(spec != null ? (string)spec["type"] : (string)c);
                if (type != null)
                    AddComponent(go, type, spec, 1);
            }
        var children = node["children"] as JArray;
        if (children != null)
            foreach (JObject child in children)
                BuildNode(child, "child", go.transform);
        if (node["active"] != null && !(bool)node["active"])
            go.SetActive(false);
        return go;
    }

    /// <summary>
    /// Adds a component of the type and fills it from the spec.
    /// </summary>
    public static Component AddComponent(GameObject go, Type type, JObject spec, int depth)
    {
        Component comp = go.GetComponent(type) ?? go.AddComponent(type);
        Fill(comp, spec, depth);
        return comp;
    }

    /// <summary>
    /// Fills the component's empty linked fields with placeholders and sets the spec's values.
    /// Only fields declared by the game's own classes are touched.
    /// </summary>
    public static void Fill(Component comp, JObject spec, int depth)
    {
        FillObject(comp, comp.transform, spec, depth);
    }

    /// <summary>
    /// Fills an object of the game (a component, or a plain serializable part of one whose objects
    /// go under owner). Arrays and lists get the spec's length ("items" gives each element a spec).
    /// </summary>
    private static void FillObject(object target, Transform owner, JObject spec, int depth)
    {
        JObject values = spec != null ? spec["values"] as JObject : null;
        JObject fieldSpecs = spec != null ? spec["fields"] as JObject : null;
        for (Type t = target.GetType(); t != null && t.Assembly == typeof(PrefabBuilder).Assembly; t = t.BaseType)
        {
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (values != null && values[f.Name] != null)
                {
                    f.SetValue(target, values[f.Name].ToObject(f.FieldType));
                    continue;
                }
                if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)
                    continue;
                if (f.IsNotSerialized || f.IsInitOnly || f.GetCustomAttribute<HideInInspector>() != null)
                    continue;
                JToken fs = fieldSpecs != null ? fieldSpecs[f.Name] : null;
                object cur = f.GetValue(target);
                bool isList = f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>);
                if (f.FieldType.IsArray || isList)
                {
                    Type el = isList ? f.FieldType.GetGenericArguments()[0] : f.FieldType.GetElementType();
                    JArray items = fs is JObject ? fs["items"] as JArray : null;
                    int n = fs == null ? 0 : fs.Type == JTokenType.Integer ? (int)fs : items != null ? items.Count : (int?)fs["length"] ?? 1;
                    if (n == 0 || (cur != null && ((IList)cur).Count > 0) || (!IsLinkType(el) && !IsPart(el)))
                        continue;
                    IList list = isList ? (IList)Activator.CreateInstance(f.FieldType) : Array.CreateInstance(el, n);
                    for (int i = 0; i < n; i++)
                    {
                        JObject itemSpec = items != null ? items[i] as JObject : fs as JObject;
                        object item = Element(el, f.Name + i, itemSpec, owner, depth);
                        if (isList)
                            list.Add(item);
                        else
                            list[i] = item;
                    }
                    f.SetValue(target, list);
                }
                else if (IsLinkType(f.FieldType) && (cur == null || (cur is UnityEngine.Object && (UnityEngine.Object)cur == null)))
                {
                    if (depth > MaxDepth && fs == null)
                        continue;
                    f.SetValue(target, Placeholder(f.FieldType, f.Name, fs as JObject, owner, depth));
                }
            }
        }
    }

    /// <summary>
    /// A plain serializable class of the game (an element of a list of settings in a component).
    /// </summary>
    private static bool IsPart(Type t)
    {
        return t.IsClass && t.Assembly == typeof(PrefabBuilder).Assembly && !typeof(UnityEngine.Object).IsAssignableFrom(t)
            && t.GetConstructor(Type.EmptyTypes) != null;
    }

    private static object Element(Type el, string name, JObject spec, Transform owner, int depth)
    {
        if (IsLinkType(el))
            return Placeholder(el, name, spec, owner, depth);
        object part = Activator.CreateInstance(el);
        FillObject(part, owner, spec, depth + 1);
        return part;
    }

    private static bool IsLinkType(Type t)
    {
        if (t == typeof(GameObject) || t == typeof(Transform))
            return true;
        if (!typeof(Component).IsAssignableFrom(t) || typeof(ViewController).IsAssignableFrom(t))
            return false;
        return Concrete(t) != null;
    }

    /// <summary>
    /// The concrete type used for a field of an abstract component type.
    /// </summary>
    private static Type Concrete(Type t)
    {
        if (!t.IsAbstract)
            return t;
        if (t == typeof(Collider))
            return typeof(BoxCollider);
        if (t == typeof(Collider2D))
            return typeof(BoxCollider2D);
        return t.Assembly.GetTypes().FirstOrDefault(x => t.IsAssignableFrom(x) && !x.IsAbstract && !x.IsGenericType);
    }

    private static object Placeholder(Type type, string name, JObject node, Transform parent, int depth)
    {
        string under = node != null ? (string)node["under"] : null;
        if (under != null)
        {
            Transform container = parent.Find(under);
            if (container == null)
            {
                container = new GameObject(under).transform;
                container.parent = parent;
            }
            parent = container;
        }
        GameObject go = BuildNode(node, name, parent);
        if (type == typeof(GameObject))
            return go;
        if (type == typeof(Transform))
            return go.transform;
        Type concrete = Concrete(type);
        Component c = go.GetComponent(concrete);
        if (c != null)
            return c;
        return AddComponent(go, concrete, null, depth + 1);
    }
}
