using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// Typed data of the game state by key (progress, transactions, drops...), saved with the state.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class GenericDataStorage
{
    /// <summary>
    /// The stored data by key.
    /// </summary>
    public class DataStorage : Dictionary<string, object>
    {
        public bool ContainsDataType(string dataTypeName)
        {
            return ContainsKey(dataTypeName);
        }
    }

    [JsonProperty]
    public DataStorage Storage = new DataStorage();

    /// <summary>
    /// The data under the key, or null when there is none.
    /// </summary>
    public object this[string key]
    {
        get
        {
            object data;
            return Storage.TryGetValue(key, out data) ? data : null;
        }
        set
        {
            Storage[key] = value;
        }
    }

    /// <summary>
    /// The data under the key if it is a T, otherwise the default of T. Asked for a string, data of
    /// another type gives its text form: the save's owner ID under "PlayerInfo" is read from the
    /// player's profile (SocialManager.Friend) kept there too.
    /// </summary>
    public T GetData<T>(string dataTypeName)
    {
        object data = this[dataTypeName];
        if (data != null && typeof(T) == typeof(string))
        {
            data = data.ToString();
        }
        return data is T ? (T)data : default(T);
    }

    public void AddData(string dataTypeName, object data)
    {
        Storage[dataTypeName] = data;
    }
}
