using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// One object of a web item's look: its name, position, components and child objects.
/// Build makes the object (GeneratedObj) and its children under a parent.
/// </summary>
[Serializable]
public class DynamicGUIItemDescription
{
    public string name = "item";

    public float x;
    public float y;

    [JsonProperty(ItemTypeNameHandling = TypeNameHandling.Auto)]
    public List<DynamicGUIItemComponent> components = new List<DynamicGUIItemComponent>();

    public List<DynamicGUIItemDescription> childs = new List<DynamicGUIItemDescription>();

    /// <summary>
    /// The object made for this description.
    /// </summary>
    [JsonIgnore]
    public GameObject GeneratedObj;

    /// <summary>
    /// Makes the object, its components (each added, then given its data) and its children.
    /// </summary>
    public GameObject Build(Transform parent)
    {
        GeneratedObj = new GameObject(name);
        GeneratedObj.transform.parent = parent;
        GeneratedObj.transform.localPosition = new Vector3(x, y, 0f);
        foreach (DynamicGUIItemComponent component in components)
        {
            Component added = component.Add(GeneratedObj);
            if (added != null)
                component.Init(added);
        }
        foreach (DynamicGUIItemDescription child in childs)
            child.Build(GeneratedObj.transform);
        return GeneratedObj;
    }
}
