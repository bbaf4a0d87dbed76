/*
 * Holds the list of free-crystal offer items from settings and records which item IDs have been
 * disabled. The disabled IDs are kept in a UsageHistory object fetched as dynamic data under
 * "DisabledItems". OnCloned builds historyData before calling base.OnCloned, so GetEnabledItems
 * and DisableItem work only on an instance that has been through OnCloned.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

public class FreeCrystalsModel : DataNode
{
    public static readonly string Path = "Settings.FreeCrystals";
    public static readonly string VideoAdURL = "#videoad#";

    protected static readonly string DynamicDataPath = "DisabledItems";

    [JsonProperty]
    public List<ItemModel> Items = new List<ItemModel>();

    /// <summary>
    /// This link is exposed through GetLinks so the player info model can be attached.
    /// </summary>
    protected SimpleModelLink<PlayerInfoModel> playerInfo = new SimpleModelLink<PlayerInfoModel>(PlayerInfoModel.Path);

    protected UsageHistory historyData;


    public FreeCrystalsModel()
    {
    }


    public override List<IModelLink> GetLinks()
    {
        return new List<IModelLink> { playerInfo };
    }

    public override void OnCloned()
    {
        MakeHistoryData();

        base.OnCloned();
    }


    protected void MakeHistoryData()
    {
        // The lambda supplies a new, empty UsageHistory for the case where the helper has to
        // create one.
        historyData = GetSafeDynamicModelData<UsageHistory>(DynamicDataPath, () => { return new UsageHistory(); });
    }

    public List<ItemModel> GetEnabledItems()
    {
        List<ItemModel> enabledItems = new List<ItemModel>();

        for(int i = 0; i < Items.Count; i++)
        {
            // Infinite items stay enabled even after DisableItem. For example, a disabled ID "a"
            // on an Infinite item is still returned.
            if(!historyData.disabledData.Contains(Items[i].ID) || Items[i].Infinite)
            {
                enabledItems.Add(Items[i]);
            }
        }

        return enabledItems;
    }

    public void DisableItem(string id)
    {
        // There is no duplicate check, so one ID may be recorded more than once. GetEnabledItems
        // only uses Contains, so the result is the same.
        historyData.disabledData.Add(id);
    }


    [JsonObject]
    public class ItemModel : ICloneable
    {
        public string ID = string.Empty;
        public string SpriteName = string.Empty;

        public string URL = string.Empty;

        public BonusType ItemType = BonusType.Crystals;

        public int RewardCount = 1;

        public bool Infinite = false;

        public object Clone()
        {
            return new ItemModel
            {
                ID = this.ID,
                SpriteName = this.SpriteName,

                URL = this.URL,

                ItemType = this.ItemType,

                RewardCount = this.RewardCount,
                Infinite = this.Infinite
            };
        }

        [JsonIgnore]
        public string LocalizedID { get { return "ID_Text_FreeCrystalsItem_Description_" + ID; } }
    }

    [JsonObject]
    public class UsageHistory
    {
        public List<string> disabledData = new List<string>();
    }
}
