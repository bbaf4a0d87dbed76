using Newtonsoft.Json;

/// <summary>
/// Progress of one achievement, kept as dynamic data of its settings node under AchieveDataPath
/// (see AchievementsSettingsBaseModel.GetData). Star is the index of the next star to claim: the
/// star is done when GetValue() reaches its AchieveValue, and claiming it moves Star on.
/// </summary>
public class AchieveBaseData : DataNode
{
    public static string AchieveDataPath = "AchieveData";

    [JsonProperty]
    public AchievementTypes Type;

    [JsonProperty]
    public int Star;

    /// <summary>
    /// Progress measured against the stars; subclasses that compute it override GetValue.
    /// </summary>
    [JsonProperty]
    public int Value;

    /// <summary>
    /// Highest star whose completion was already announced, -1 for none; keeps each star's banner
    /// from showing twice.
    /// </summary>
    [JsonProperty]
    public int ShownStar = -1;

    /// <summary>
    /// Back-link to the settings node, set by AchievementsSettingsBaseModel.GetData; not saved.
    /// </summary>
    [JsonIgnore]
    public AchievementsSettingsBaseModel Settings;

    public AchieveBaseData() : base(AchieveDataPath)
    {
    }

    public AchieveBaseData(AchievementTypes type) : this()
    {
        Type = type;
    }

    public virtual int GetValue()
    {
        return Value;
    }

    /// <summary>
    /// The AchieveValue of the current star (of the last one once all are claimed), 0 without stars.
    /// </summary>
    public object GetSettingsValue()
    {
        if (Settings == null || Settings.AchieveStars.Count == 0)
        {
            return 0;
        }
        return Settings.AchieveStars[System.Math.Min(Star, Settings.AchieveStars.Count - 1)].AchieveValue;
    }

    public bool IsCurrentStarDone()
    {
        return Settings != null && Star < Settings.AchieveStars.Count && GetValue() >= Settings.AchieveStars[Star].AchieveValue;
    }

    /// <summary>
    /// Announces the current star once it is done: shows the banner and raises
    /// AchievementsController.onAchievementStarComplete.
    /// </summary>
    public void TryShowNextAchieve()
    {
        if (Settings == null || !Settings.Enabled || ShownStar >= Star || !IsCurrentStarDone())
        {
            return;
        }
        ShownStar = Star;
        AchievementBannerController.ShowAchieve(this);
        AchievementsController.Instance.OnStarComplete(this);
    }

    public virtual object Clone()
    {
        return InitClone(new AchieveBaseData());
    }

    /// <summary>
    /// Copies this data into clone and returns it.
    /// </summary>
    protected object InitClone(AchieveBaseData clone)
    {
        base.InitClone(clone);
        clone.Type = Type;
        clone.Star = Star;
        clone.Value = Value;
        clone.ShownStar = ShownStar;
        clone.Settings = Settings;
        return clone;
    }
}
