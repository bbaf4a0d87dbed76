/*
 * Daily spin settings: how many spins are allowed before a cooldown, the cooldown length, and
 * rewards by level range with a default. The per-player spin count lives in dynamic data, which
 * OnCloned binds. StartTimer counts each spin and starts the cooldown timer once the allowance is
 * used up. GetRewardForLevel picks randomly among the rewards whose range covers the level.
 */
using System;
using System.Collections.Generic;
using ES2;
using Newtonsoft.Json;

public class DailySpinSettingsModel : DataNode
{
    /// <summary>
    /// Float, so the count is compared against it as a float; a fractional value rounds the
    /// threshold up in effect.
    /// </summary>
    [JsonProperty]
    public float DailySpinCount = 1;
    [JsonProperty]
    public float DelayHours;
    [JsonProperty]
    public RewardItem DefaultReward = new RewardItem();
    [JsonProperty]
    public List<RewardItem> Rewards = new List<RewardItem>();

    [JsonObject]
    public class SpinCounter : ICloneable
    {
        public int Count;

        public SpinCounter() : base() { }

        #region ICloneable implementation

        public object Clone()
        {
            return new SpinCounter()
            {
                Count = Count
            };
        }

        #endregion
    }
    /// <summary>
    /// Spins used in the current window; replaced by the stored instance in OnCloned.
    /// </summary>
    protected SpinCounter curDailySpinCount = new SpinCounter();

    [JsonObject]
    public class RewardItem : ICloneable
    {
        public BonusType ItemType;
        public int Count;
        public int LevelFrom;
        public int LevelTill;

        public RewardItem() : base() { }

        #region ICloneable implementation

        public object Clone()
        {
            return new RewardItem()
            {
                ItemType = ItemType,
                Count = Count,
                LevelFrom = LevelFrom,
                LevelTill = LevelTill
            };
        }

        #endregion
    }

    public static readonly string Path = "Settings.DailySpin";
    public static readonly string TimerName = "DailySpin";
    protected static readonly string DynamicDataPath = "DailySpinCount";

    public DailySpinSettingsModel()
        : base("DailySpin")
    {
    }

    public override void OnCloned()
    {
        InitDailySpinCount();
        base.OnCloned();
    }
    /// <summary>
    /// Loads or creates the counter, then zeroes it if a cooldown timer is already linked. This
    /// matches StartTimer, which resets the count whenever it starts a timer.
    /// </summary>
    protected void InitDailySpinCount()
    {
        curDailySpinCount = GetSafeDynamicModelData<SpinCounter>(DynamicDataPath, () => { return new SpinCounter(); });
        Timer linkedTimer = GetLinkedTimer(TimerName);
        if (linkedTimer != null)
        {
            curDailySpinCount.Count = 0;
        }
    }

    /// <summary>
    /// Ranges include both ends; for example, LevelFrom 1 and LevelTill 10 match level 10. When
    /// several rewards match, one is chosen at random, and when none match, DefaultReward is
    /// returned.
    /// </summary>
    public RewardItem GetRewardForLevel(int level)
    {
        List<RewardItem> items = new List<RewardItem>();
        for (int i = 0; i < Rewards.Count; i++)
        {
            RewardItem item = Rewards[i];
            if ((item.LevelFrom <= level) && (level <= item.LevelTill))
            {
                items.Add(item);
            }
        }
 
        if (items.Count == 0)
        {
            return DefaultReward;
        }
        else
        {
            return Randomizer.GetRandomElement<RewardItem>(items);
        }
    }

    /// <summary>
    /// Counts a spin. When the count reaches DailySpinCount, it resets the count, stops any
    /// existing timer and starts a new one.
    /// </summary>
    public void StartTimer()
    {
        curDailySpinCount.Count++;
        if (curDailySpinCount.Count >= DailySpinCount)
        {
            curDailySpinCount.Count = 0;
            Timer linkedTimer = GetLinkedTimer(TimerName);
            if (linkedTimer != null)
            {
                linkedTimer.Stop(false);
            }
            // DelayHours times 60*60; for example, 24 hours gives 86400.
            linkedTimer = new Timer(TimerName, DelayHours * 60 * 60)
            {
                TickInterval = 1000
            };
            TimerLinkData linkData = linkedTimer.Start();
            // The timer is only linked to this model when Start returns link data.
            if (linkData != null)
            {
                AddLinkedTimer(linkData);
            }
        }
    }
}
