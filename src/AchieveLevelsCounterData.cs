using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// Counts distinct levels (won without boosters, with every shot used, shared...); a level counts
/// once however often it is played.
/// </summary>
public class AchieveLevelsCounterData : AchieveBaseData
{
    [JsonProperty]
    public List<int> Levels = new List<int>();

    public AchieveLevelsCounterData() : base()
    {
    }

    public AchieveLevelsCounterData(AchievementTypes type) : base(type)
    {
    }

    public AchieveLevelsCounterData AddLevel(int level)
    {
        if (!Levels.Contains(level))
        {
            Levels.Add(level);
        }
        return this;
    }

    public override int GetValue()
    {
        return Levels.Count;
    }

    public override object Clone()
    {
        return InitClone(new AchieveLevelsCounterData() { Levels = new List<int>(Levels) });
    }
}
