/*
 * Holds the settings for one level blocker: unlock cost, unlock time in minutes, an optional
 * achievement path and an optional product SKU. A non-empty AchievePath is turned into a lazily
 * created link to an achievements settings model.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

public class LevelBlockerModel : DataNode, IModelLinksProvider
{
    public static readonly string Group = "Blockers";

    [JsonProperty]
    public int UnlockCost;

    [JsonProperty]
    public int UnlockTime;

    [JsonProperty]
    public string AchievePath = string.Empty;

    [JsonProperty]
    public string UnlockProductSKU = string.Empty;

    protected SimpleModelLink<AchievementsSettingsBaseModel> achieveModel;


    public LevelBlockerModel() { }


    public AchievementsSettingsBaseModel AchieveModel { get { return achieveModel == null ? null : achieveModel.Model; } }

    /// <summary>
    /// This converts minutes to milliseconds. For example, 30 minutes gives 30 * 60 * 1000 =
    /// 1,800,000.
    /// </summary>
    public long UnlockTimeMS { get { return UnlockTime * 60 * 1000; } }

    /// <summary>
    /// Any non-empty SKU marks the blocker as unlocked with real money.
    /// </summary>
    public bool IsRealMoneyUnlock { get { return !string.IsNullOrEmpty(UnlockProductSKU); } }


    public override List<IModelLink> GetLinks()
    {
        // This follows the same one-shot pattern as the level's blocker link: the list comes back
        // on the first call only, and null afterwards or when AchievePath is empty.
        if (achieveModel == null && !string.IsNullOrEmpty(AchievePath))
        {
            achieveModel = new SimpleModelLink<AchievementsSettingsBaseModel>(AchievePath);
            return new List<IModelLink> { achieveModel };
        }

        return null;
    }
}
