/*
 * Saved player state for a limited-time offer: the number of levels played since the last
 * purchase, plus the start time and the count captured when the current offer began. Each mutator
 * saves the current player right after it changes the fields.
 */
using Newtonsoft.Json;
using System;

[JsonObject]
public class HotOfferData : ICloneable
{
    [JsonProperty]
    public int LevelsWithoutBuyingCount;

    [JsonProperty]
    public DateTime StartTime = DateTime.MinValue;

    /// <summary>
    /// The values -1 and DateTime.MinValue together mean that no offer is running; StopOffer
    /// restores both.
    /// </summary>
    [JsonProperty]
    public int CurrentLevelOffer = -1;

    public static string DataTypeName = "HotOfferData";

    public object Clone()
    {
        return new HotOfferData()
        {
            LevelsWithoutBuyingCount = this.LevelsWithoutBuyingCount,
            StartTime = this.StartTime,
            CurrentLevelOffer = CurrentLevelOffer
        };
    }

    public void LevelsWithoutBuyingInit()
    {
        LevelsWithoutBuyingCount = 0;
        InstancesManager.PlayersManager.SaveCurrentPlayer();
    }

    public void LevelsWithoutBuyingIncrement()
    {
        LevelsWithoutBuyingCount++;
        InstancesManager.PlayersManager.SaveCurrentPlayer();
    }

    public void StartOffer()
    {
        StartTime = DateTime.Now;
        CurrentLevelOffer = LevelsWithoutBuyingCount;
        InstancesManager.PlayersManager.SaveCurrentPlayer();
    }

    public void StopOffer()
    {
        CurrentLevelOffer = -1;
        StartTime = DateTime.MinValue;
        InstancesManager.PlayersManager.SaveCurrentPlayer();
    }
}
