/*
 * Achievement data for the quick-shooter type, reusing the max-value behaviour unchanged.
 */
using Newtonsoft.Json;

public class AchieveQuickShooterData : AchieveMaxValueData
{
    public AchieveQuickShooterData() : base() { }

    public AchieveQuickShooterData(AchievementTypes type) : base(type) { }
}
