using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Description of one component of a web item's object: its type and the values of its public
/// fields and properties, as text. Add puts the component on an object, Init gives it the values,
/// Scan reads them from a component.
/// </summary>
[Serializable]
[JsonObject(MemberSerialization.OptIn)]
public class DynamicGUIItemComponent
{
    [JsonProperty]
    public string Type = string.Empty;

    [JsonProperty]
    public Dictionary<string, string> Values = new Dictionary<string, string>();

    public virtual Component Add(GameObject parent)
    {
        Type type = PrefabBuilder.FindType(Type);
        return type != null ? parent.AddComponent(type) : null;
    }

    public virtual Component Init(Component source)
    {
        foreach (var pair in Values)
        {
            PropertyInfo p = source.GetType().GetProperty(pair.Key);
            FieldInfo f = source.GetType().GetField(pair.Key);
            Type type = p != null ? p.PropertyType : f != null ? f.FieldType : null;
            if (type == null)
                continue;
            object value = type.IsEnum ? Enum.Parse(type, pair.Value) : Convert.ChangeType(pair.Value, type);
            if (p != null && p.CanWrite)
                p.SetValue(source, value);
            else if (f != null)
                f.SetValue(source, value);
        }
        return source;
    }

    public virtual bool Scan(Component source)
    {
        Type = source.GetType().Name;
        return true;
    }
}
