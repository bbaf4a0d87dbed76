/// <summary>
/// Counts events (balls unfrozen, flowers bounced, gifts sent...).
/// </summary>
public class AchieveCounterData : AchieveBaseData
{
    public AchieveCounterData() : base()
    {
    }

    public AchieveCounterData(AchievementTypes type) : base(type)
    {
    }

    public AchieveCounterData AddValue(int value)
    {
        Value += value;
        return this;
    }

    public override object Clone()
    {
        return InitClone(new AchieveCounterData());
    }
}
