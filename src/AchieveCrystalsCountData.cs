/// <summary>
/// The most crystals the player has held at once.
/// </summary>
public class AchieveCrystalsCountData : AchieveBaseData
{
    public AchieveCrystalsCountData() : base()
    {
    }

    public AchieveCrystalsCountData(AchievementTypes type) : base(type)
    {
    }

    public override int GetValue()
    {
        int crystals = PlayerController.Instance.PlayerInfo.Crystals;
        if (crystals > Value)
        {
            Value = crystals;
        }
        return Value;
    }

    public override object Clone()
    {
        return InitClone(new AchieveCrystalsCountData());
    }
}
