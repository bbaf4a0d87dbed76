/*
 * Holds one level's serialized settings: flags, background, blocker name, fail thresholds and a
 * reward table. The first GetLinks call with a non-empty Blocker turns that name into a link to a
 * LevelBlockerModel, and BlockerModel reads through that link. TempRewards has no JsonProperty
 * attribute and is copied explicitly in InitClone.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

public class GameLevelModel : DataNode, IModelLinksProvider
{
    [JsonProperty]
    public bool BallsSwappingDisabled;

    [JsonProperty]
    public bool IsLocked;

    [JsonProperty]
    public string fileName = string.Empty;

    [JsonProperty]
    public string Background = "Tree";

    [JsonProperty]
    public string Blocker = string.Empty;

    [JsonProperty]
    public int ChallengeLevelFailCount = 1;

    [JsonProperty]
    public int MediumLevelFailCount = 1;

    [JsonProperty]
    public bool HelpLevelAvailable = true;

    [JsonProperty]
    public bool BubbleMode;

    [JsonProperty]
    public List<RewardItem> Rewards = new List<RewardItem>();
    public List<RewardItem> TempRewards = new List<RewardItem>();

    protected SimpleModelLink<LevelBlockerModel> blockerModel = null;


    public GameLevelModel(string levelName) : base(levelName)
    {
        // The file name defaults to the node name given to the constructor.
        fileName = levelName;
    }


    /// <summary>
    /// This returns null until GetLinks has created the link.
    /// </summary>
    public LevelBlockerModel BlockerModel { get { return blockerModel == null ? null : blockerModel.Model; } }

    /// <summary>
    /// For example, a level named "L12" gives the timer name "L12_Lock".
    /// </summary>
    public string BlockerTimerName { get { return Name + "_Lock"; } }


    protected override void InitClone(DataNode clone)
    {
        base.InitClone(clone);

        GameLevelModel _clone = clone as GameLevelModel;

        // Each reward is cloned, so changing the clone's temporary rewards does not touch this
        // instance's list.
        _clone.TempRewards = TempRewards.CloneList();
    }

    public override List<IModelLink> GetLinks()
    {
        // The link is returned only on the first call with a non-empty Blocker. Later calls return
        // null because blockerModel is already set, and an empty Blocker also gives null.
        if (blockerModel == null && !string.IsNullOrEmpty(Blocker))
        {
            blockerModel = new SimpleModelLink<LevelBlockerModel>(Blocker);
            return new List<IModelLink> { blockerModel };
        }

        return null;
    }


    [JsonObject]
    public class RewardItem : ICloneable
    {
        public BonusType ItemType = BonusType.Crystals;
        public int Count = 1;
        public float Probability = 1;
        public bool OnlyOnce = false;

        public object Clone()
        {
            return new RewardItem() { ItemType = ItemType, Probability = Probability, Count = Count, OnlyOnce = OnlyOnce };
        }
    }
}
