using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

/// <summary>
/// Reads and writes the game's data with Newtonsoft.Json: JSON text, or BSON for the web blobs.
/// Where a member holds a subclass of its declared type (level balls and targets, settings nodes,
/// stored data) the type name is written with it; enums are written by name, the engine's vectors by
/// their fields. BSON goes through Newtonsoft's BSON reader and writer.
/// </summary>
public static class Serialization
{
    /// <summary>
    /// Writes the engine's value types (vectors, colours, rotations) by their fields, as the engine
    /// serialises them, not by their computed properties.
    /// </summary>
    private class GameContractResolver : DefaultContractResolver
    {
        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            if (objectType.IsValueType && objectType.Namespace == "UnityEngine")
            {
                return objectType.GetFields(BindingFlags.Public | BindingFlags.Instance).Cast<MemberInfo>().ToList();
            }
            return base.GetSerializableMembers(objectType);
        }
    }

    public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
    {
        ContractResolver = new GameContractResolver(),
        TypeNameHandling = TypeNameHandling.Auto,
        ObjectCreationHandling = ObjectCreationHandling.Replace,
        Converters = { new StringEnumConverter() },
        Formatting = Formatting.Indented
    };

    public static string SerializeToData(object obj)
    {
        return JsonConvert.SerializeObject(obj, Settings);
    }

    /// <summary>
    /// JSON of obj written as a declaredType: the type name goes with it when obj is a subclass.
    /// </summary>
    public static string SerializeToData(object obj, Type declaredType)
    {
        return JsonConvert.SerializeObject(obj, declaredType, Settings);
    }

    public static void Serialize(object obj, string path)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
        File.WriteAllText(path, SerializeToData(obj));
    }

    public static T DeSerializeFromData<T>(string data)
    {
        return JsonConvert.DeserializeObject<T>(data, Settings);
    }

    public static T DeSerialize<T>(string path)
    {
        return DeSerializeFromData<T>(File.ReadAllText(path));
    }

    public static T DeSerialize<T>(Stream stream)
    {
        using (StreamReader reader = new StreamReader(stream))
        using (JsonTextReader jsonReader = new JsonTextReader(reader))
        {
            return JsonSerializer.Create(Settings).Deserialize<T>(jsonReader);
        }
    }

    /// <summary>
    /// BSON of the data, in Base64, with its type name (read back by DeSerializeBSONFromData).
    /// </summary>
    public static string SerializeBSONToString(object data)
    {
        using (MemoryStream stream = new MemoryStream())
        {
            using (BsonDataWriter writer = new BsonDataWriter(stream))
            {
                JsonSerializer.Create(Settings).Serialize(writer, data, typeof(object));
            }
            return Convert.ToBase64String(stream.ToArray());
        }
    }

    public static T DeSerializeBSONFromData<T>(byte[] data)
    {
        using (MemoryStream stream = new MemoryStream(data))
        using (BsonDataReader reader = new BsonDataReader(stream))
        {
            return JsonSerializer.Create(Settings).Deserialize<T>(reader);
        }
    }
}
