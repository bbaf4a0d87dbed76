/*
 * Describes one achievement: its type, sprite, star thresholds with rewards, and display flags.
 * Each model lazily attaches a per-player AchieveBaseData under AchieveBaseData.AchieveDataPath,
 * created through the subclass's MakeData. GetData links that data back to its settings, and the
 * description helpers use it to fill in the localized text. The quick-shooter subclass adds a
 * seconds value to the description. The simple subclass picks one of several data classes by
 * achievement type.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using ES2;

public abstract class AchievementsSettingsBaseModel : DataNode
{
    [JsonProperty]
    public AchievementTypes Type;

    /// <summary>
    /// Subclasses decide which AchieveBaseData subtype tracks progress for the given type; GetData
    /// is the only caller shown.
    /// </summary>
    protected abstract AchieveBaseData MakeData(AchievementTypes type);

    [JsonProperty]
    public string SpriteName = string.Empty;

    [JsonProperty]
    public List<AchievementsSettingsBaseModel.AchieveStarSettingsItem> AchieveStars =
        new List<AchievementsSettingsBaseModel.AchieveStarSettingsItem>();

    [JsonProperty]
    public bool ShowValue = true;

    [JsonProperty]
    public bool Enabled = true;

    protected AchievementsSettingsBaseModel()
        : base()
    {
    }

    #region helpers

    /// <summary>
    /// Localization key built from the enum name, so every type needs a matching string entry.
    /// </summary>
    public string DescriptionID
    {
        get
        {
            return "ID_Text_Achieve_Description_" + Type.ToString();
        }
    }

    #endregion

    #region DynamicData 

    /// <summary>
    /// When nothing is stored and create is true, it builds data via MakeData and attaches it, then
    /// reads it back from AttachedDynamicData. It also sets Settings to this model if it is unset,
    /// so the data can reach its thresholds. With create false and no stored data it returns null.
    /// </summary>
    public AchieveBaseData GetData(bool create = true)
    {
        AchieveBaseData output = null;
        if (GetDynamicModelData<AchieveBaseData>(AchieveBaseData.AchieveDataPath) == null && create)
        {
            output = MakeData(Type);
            AddDynamicModel(AchieveBaseData.AchieveDataPath, output);
        }
        if (GetDynamicModelData<AchieveBaseData>(AchieveBaseData.AchieveDataPath) != null)
        {
            output = AttachedDynamicData[AchieveBaseData.AchieveDataPath] as AchieveBaseData;
            if (output.Settings == null)
            {
                output.Settings = this;
            }
        }
        return output;
    }

    public void RemoveData()
    {
        RemoveDynamicModelData(AchieveBaseData.AchieveDataPath);
    }

    #endregion

    public virtual string GetAchieveDescription()
    {
        return GetDescription();
    }

    /// <summary>
    /// Passes the data's settings value as format argument {0}, with the caller's parameters after
    /// it. For example, the quick-shooter model's Seconds becomes {1}. It calls GetData with create
    /// left true, so asking for a description attaches data if none exists yet.
    /// </summary>
    protected string GetDescription(params object[] parameters)
    {
        var data = GetData();
        List<object> p = new List<object>(parameters);
        p.Insert(0, data.GetSettingsValue());
        var format = LocalizationManager.GetLocalizedString(DescriptionID, true);
        return string.Format(format, p.ToArray());
    }

    /// <summary>
    /// Star IDs are marked JsonIgnore, so they come back empty after loading and are rebuilt from
    /// the model name and 1-based position. For example, the third star of a model named X becomes
    /// X_3. Non-empty IDs are kept.
    /// </summary>
    public override void Deserialized()
    {
        for (var i = 0; i < AchieveStars.Count; i++)
        {
            if (string.IsNullOrEmpty(AchieveStars[i].ID))
            {
                AchieveStars[i].ID = Name + "_" + (i + 1);
            }
        }
        base.Deserialized();
    }

    [JsonObject]
    public class AchieveStarSettingsItem : ICloneable
    {
        public int AchieveValue;
        public int Reward;

        /// <summary>
        /// Excluded from JSON, so it is empty after load until Deserialized fills it; Clone copies
        /// it.
        /// </summary>
        [JsonIgnore]
        public string ID = string.Empty;

        public AchieveStarSettingsItem() : base() { }

        #region ICloneable implementation

        public object Clone()
        {
            return new AchieveStarSettingsItem()
            {
                AchieveValue = AchieveValue,
                Reward = Reward,
                ID = ID
            };
        }

        #endregion
    }
}



/// <summary>
/// Achievement settings whose description also shows a number of seconds.
/// </summary>
public class AchievementsSettingsQuickShooterModel : AchievementsSettingsBaseModel
{
    [JsonProperty]
    public int Seconds;

    public AchievementsSettingsQuickShooterModel() : base() {}

    protected override AchieveBaseData MakeData(AchievementTypes type)
    {
        return new AchieveQuickShooterData(type);
    }

    public override string GetAchieveDescription()
    {
        // Seconds fills placeholder {1}, because GetDescription reserves {0} for the settings
        // value.
        return GetDescription(Seconds);
    }
}

/// <summary>
/// Achievement settings that choose their progress-data class by achievement type.
/// </summary>
public class AchievementsSettingsSimpleModel : AchievementsSettingsBaseModel
{
    public AchievementsSettingsSimpleModel() : base() {}

    /// <summary>
    /// Switches on the model's own Type field rather than the parameter; GetData passes Type in, so
    /// the two agree there. Any type not listed falls through to AchieveCounterData.
    /// </summary>
    protected override AchieveBaseData MakeData(AchievementTypes type)
    {
        switch (Type)
        {
            case AchievementTypes.ManOfPrinciple:
            case AchievementTypes.Precise:
            case AchievementTypes.Champion:
            case AchievementTypes.SharpEye:
            case AchievementTypes.ShareMaker:
            return new AchieveLevelsCounterData(type);
            
            case AchievementTypes.Dexterous:
            case AchievementTypes.SuperSniper:
            return new AchieveMaxValueData(type);
            
            case AchievementTypes.Invicible:
            case AchievementTypes.Seal:
            case AchievementTypes.Diligent:
            return new AchieveMaxValueWithCounterData(type);
            
            case AchievementTypes.Collector:
            return new AchieveCrystalsCountData(type);
            
            case AchievementTypes.KeysCollector:
            return new AchieveKeysCounterData(type);
            
            case AchievementTypes.StarCollector:
            return new AchieveStarCollectorData(type);

            default:
            return new AchieveCounterData(type);
        }
    }
}
