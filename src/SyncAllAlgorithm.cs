using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Synchronises the whole game state: the shared data is the complete save of the player. A save synced
/// for the current user records that user as its owner ("PlayerInfo"), so that on another device, whose
/// save has another owner, SyncAlgorithm takes the shared save in its place.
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
            RecordOwner();
            Data = local.SaveToData();
        }

        internal void Attach(CurrentGameState localState)
        {
            local = localState;
        }

        /// <summary>
        /// The newer of the two saves wins: a shared save made after the local one was saved (on another
        /// device) replaces it, otherwise the local save becomes the shared one.
        /// </summary>
        public void Sync()
        {
            JToken sharedTime = string.IsNullOrEmpty(Data) ? null : JObject.Parse(Data)["savedTime"];
            if (sharedTime != null && (long)sharedTime > local.SavedTime)
            {
                ReplaceAllFromShared();
            }
            RecordOwner();
            Data = local.SaveToData();
        }

        /// <summary>
        /// The local save is synced for the current user: it is theirs.
        /// </summary>
        private void RecordOwner()
        {
            local.GenericDataStorage["PlayerInfo"] = InstancesManager.Settings.GetUniqueUserID();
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
