using System;
using Newtonsoft.Json;

/// <summary>
/// Synchronises the whole game state: the shared data is the complete save of the player.
/// </summary>
public class SyncAllAlgorithm : SyncAlgorithm
{
    /// <summary>
    /// The complete save as shared data.
    /// </summary>
    public class AllData : ISharedData
    {
        [JsonProperty]
        public string Data = string.Empty;

        [JsonIgnore]
        private CurrentGameState local;

        public void Init(CurrentGameState localState)
        {
            local = localState;
            Data = local.SaveToData();
        }

        internal void Attach(CurrentGameState localState)
        {
            local = localState;
        }

        /// <summary>
        /// The local save is the newest: it becomes the shared one.
        /// </summary>
        public void Sync()
        {
            Data = local.SaveToData();
        }

        public void ReplaceAllFromShared()
        {
            if (!string.IsNullOrEmpty(Data))
                local.LoadFromData(Data, false);
        }
    }

    public SyncAllAlgorithm(Action<bool> onSaved) : base(onSaved)
    {
    }

    /// <summary>
    /// Syncs the shared save of the user given; with onlyLoad it is only loaded and handed to onLoaded (a friend's).
    /// </summary>
    public SyncAllAlgorithm(string userID, bool onlyLoad, Action<string, ISharedData> onLoaded, Action<bool> onSaved)
        : base(userID, onlyLoad, onLoaded, onSaved)
    {
    }

    protected override ISharedData AllocateDefault()
    {
        return new AllData();
    }

    protected override ISharedData Deserialize(string data)
    {
        if (string.IsNullOrEmpty(data))
            return null;
        AllData shared = Serialization.DeSerializeBSONFromData<AllData>(Convert.FromBase64String(data));
        if (shared != null)
            shared.Attach(saveData);
        return shared;
    }
}
