/*
 * Daily bonus settings: a list of rewards, each tied to a day number with item type, count and
 * sprite. GetMaxDay finds the highest day configured, which is the length of the cycle. Named
 * "DailyBonus" through the base constructor.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using ES2;

public class DailyBonusModel : DataNode
{
    [JsonObject]
    public class BonusDescription : ICloneable
    {
        public int Day = 1;
        public int Count = 1;
        public BonusType ItemType = BonusType.Crystals;
        public string SpriteName = string.Empty;

        public BonusDescription() : base() { }
        #region ICloneable implementation

        public object Clone()
        {
            return new BonusDescription()
            {
                Day = Day,
                Count = Count,
                ItemType = ItemType,
                SpriteName = SpriteName
            };
        }
        #endregion
    }

    [JsonProperty]
    public List<BonusDescription> Descriptions = new List<BonusDescription>();

    public DailyBonusModel()
        : base("DailyBonus")
    {
    }

    /// <summary>
    /// Returns the largest Day among the descriptions, in any order. It returns 0 when the list is
    /// empty.
    /// </summary>
    public int GetMaxDay()
    {
        int maxDay = 0;
        for (int i = 0; i < Descriptions.Count; i++)
        {
            if (Descriptions[i].Day > maxDay)
            {
                maxDay = Descriptions[i].Day;
            }
        }
        return maxDay;
    }
}
