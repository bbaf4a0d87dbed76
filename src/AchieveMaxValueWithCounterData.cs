using Newtonsoft.Json;

/// <summary>
/// Keeps the best run of a counter: AddValue adds to the running counter, InitValue starts a new
/// run (levels won in a row, minutes played or slept at a stretch).
/// </summary>
public class AchieveMaxValueWithCounterData : AchieveBaseData
{
    [JsonProperty]
    public int Counter;

    public AchieveMaxValueWithCounterData() : base()
    {
    }

    public AchieveMaxValueWithCounterData(AchievementTypes type) : base(type)
    {
    }

    public void InitValue()
    {
        Counter = 0;
    }

    public AchieveMaxValueWithCounterData AddValue(int value)
    {
        Counter += value;
        if (Counter > Value)
        {
            Value = Counter;
        }
        return this;
    }

    public override object Clone()
    {
        return InitClone(new AchieveMaxValueWithCounterData() { Counter = Counter });
    }
}
