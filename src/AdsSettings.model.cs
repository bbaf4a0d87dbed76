/*
 * Advertising settings: crystal reward, click counts, the level threshold for automatic ads, store
 * review links and rate-me levels. It also tracks free bonus items, each unlocked by watching an
 * ad at a given level. The configured FreeItems are compared against a per-player completed list,
 * which OnCloned loads from dynamic data.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using ES2;
using UnityEngine;

public class AdsSettingsModel: DataNode
{
    [JsonProperty]
    public int BankCrystalsReward = 10;
    [JsonProperty]
    public int PlayClickCount = 7;
    [JsonProperty]
    public int NextClickCount = 10;
    [JsonProperty]
    public int MinLevelExitAutoAds = 20;

    [JsonProperty]
    public string AppStoreReviewLink = string.Empty;
    /// <summary>
    /// Built from the app's bundle ID at runtime, not from serialized data.
    /// </summary>
    public string GooglePlayReviewLink
    {
        get
        {
            return "market://details?id=" + AndroidNativeAPI.getBundleID();
        }
    }
    public string AmazonReviewLink
    {
        get
        {
            return "http://www.amazon.com/gp/mas/dl/android?p=" + AndroidNativeAPI.getBundleID();
        }
    }
    [JsonProperty]
    public List<int> RateMeLevels = new List<int>();

    [JsonObject]
    public class FreeItem : ICloneable
    {
        public BonusType ItemType;
        public int Level;

        public FreeItem() : base() { }

        #region ICloneable implementation

        public object Clone()
        {
            return new FreeItem()
            {
                ItemType = ItemType,
                Level = Level
            };
        }

        #endregion
    }
    [JsonProperty]
    public List<FreeItem> FreeItems = new List<FreeItem>();

    /// <summary>
    /// Holds the type and level pairs already claimed. It starts as an empty list and is replaced
    /// in OnCloned.
    /// </summary>
    protected List<FreeItem> freeItemsCompleted = new List<FreeItem>();

    protected static readonly string DynamicDataPath = "FreeItemsCompleted";

    public AdsSettingsModel()
        : base("AdsSettings")
    {
    }

    /// <summary>
    /// Binds the completed list before the base clone handling runs. Until this runs, the
    /// availability checks see only the initial empty list.
    /// </summary>
    public override void OnCloned()
    {
        MakeFreeItemsCompleted();
        base.OnCloned();
    }

    protected void MakeFreeItemsCompleted()
    {
        // Reuses the stored list at DynamicDataPath, or supplies an empty one when none exists.
        freeItemsCompleted = GetSafeDynamicModelData<List<FreeItem>>(DynamicDataPath, () => { return new List<FreeItem>(); });
    }

    /// <summary>
    /// True only when FreeItems has an entry for this exact type and level, and no completed entry
    /// matches both.
    /// </summary>
    public bool IsAvailableFreeItemForLevel(BonusType type, int level)
    {
        return FreeItems.Exists(e => e.ItemType == type && e.Level == level)
            && !freeItemsCompleted.Exists(e => e.ItemType == type && e.Level == level);
    }

    /// <summary>
    /// Appends without checking for duplicates. Repeated entries do not change
    /// IsAvailableFreeItemForLevel, since it only tests for existence.
    /// </summary>
    public void AdsCompleted(BonusType type, int level)
    {
        freeItemsCompleted.Add(new FreeItem()
        {
            ItemType = type,
            Level = level
        });
    }
}
