/// <summary>
/// Keeps the best value reached (shots left, longest series...).
/// </summary>
public class AchieveMaxValueData : AchieveBaseData
{
    public AchieveMaxValueData() : base()
    {
    }

    public AchieveMaxValueData(AchievementTypes type) : base(type)
    {
    }

    public AchieveMaxValueData SetMaxValue(int value)
    {
        if (value > Value)
        {
            Value = value;
        }
        return this;
    }

    public override object Clone()
    {
        return InitClone(new AchieveMaxValueData());
    }
}
