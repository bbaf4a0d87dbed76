/// <summary>
/// The unlock keys the player holds now; level blockers spend them when they open.
/// </summary>
public class AchieveKeysCounterData : AchieveBaseData
{
    public AchieveKeysCounterData() : base()
    {
    }

    public AchieveKeysCounterData(AchievementTypes type) : base(type)
    {
    }

    public override int GetValue()
    {
        return PlayerController.Instance.PlayerInfo.GetBonusCount(BonusType.UnlockKey);
    }

    public override object Clone()
    {
        return InitClone(new AchieveKeysCounterData());
    }
}
