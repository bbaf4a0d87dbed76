/*
 * Holds tunable player values loaded from settings: bonus durations, life recovery time, lives
 * cap, chest reward bounds and prompt thresholds. MaxLivesCount is the upper clamp that
 * PlayerInfoModel applies to lives. The nested RewardItem pairs a friend count with a reward
 * amount and a sprite name.
 */
using Newtonsoft.Json;
using System;

public class PlayerSettingsModel : DataNode
{
    [JsonProperty]
    public int FirstFBLogReward;

    [JsonProperty]
    public float LaserDurationTime = 60.0f;

    [JsonProperty]
    public float CarouselDurationTime = 60.0f;

    /// <summary>
    /// The default of 30 * 60 is 1800 seconds.
    /// </summary>
    [JsonProperty]
    public float LifeRecoveryTime = 30 * 60; //in seconds

    [JsonProperty]
    public int NewLevelsCompleteCountToFacebookLoginShow = 5;

    [JsonProperty]
    public int InviteReward = 100;

    /// <summary>
    /// PlayerInfoModel.LivesCount clamps assigned values to the range 0 to this number.
    /// </summary>
    [JsonProperty]
    public int MaxLivesCount = 5;

    [JsonProperty]
    public int MaxFlowerSequence = 5;

    [JsonProperty]
    public int TreasureChestRandomRewardFrom = 30;

    [JsonProperty]
    public int TreasureChestRandomRewardTo = 120;

    [JsonProperty]
    public int FBLoginPromtLevel = 5;

    public PlayerSettingsModel() : base("PlayerSettings") { }


    [JsonObject]
    public class RewardItem : ICloneable
    {
        public int friends;
        public int reward;
        public string rewardSprite;

        public object Clone()
        {
            // The clone copies all three fields.
            return new RewardItem() { friends = friends, reward = reward, rewardSprite = rewardSprite };
        }
    }
}
