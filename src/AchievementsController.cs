using System;
using System.Collections.Generic;

/// <summary>
/// Gives access to the achievements: the settings nodes of the "Achievements" group and their
/// progress data.
/// </summary>
public class AchievementsController
{
    public static readonly string Group = "Achievements";

    protected static AchievementsController instance;

    /// <summary>
    /// Raised with the achievement and the index of the star that has just been completed.
    /// </summary>
    public Action<AchievementTypes, int> onAchievementStarComplete;

    public static AchievementsController Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new AchievementsController();
            }
            return instance;
        }
    }

    /// <summary>
    /// The enabled achievements shown in the window, in the order of the settings group.
    /// </summary>
    public List<AchievementsSettingsBaseModel> GetAllSettings()
    {
        List<AchievementsSettingsBaseModel> result = new List<AchievementsSettingsBaseModel>();
        DataNode group = CurrentGameState.Instance.GetModel(Group);
        if (group != null)
        {
            foreach (DataNode node in group.Nodes.Values)
            {
                AchievementsSettingsBaseModel settings = node as AchievementsSettingsBaseModel;
                if (settings != null && settings.Enabled)
                {
                    result.Add(settings);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Data of the first enabled achievement of this type, or null when there is none.
    /// </summary>
    public AchieveBaseData GetAchieveData(AchievementTypes type)
    {
        List<AchievementsSettingsBaseModel> settings = GetAllSettings();
        for (int i = 0; i < settings.Count; i++)
        {
            if (settings[i].Type == type)
            {
                return settings[i].GetData(true);
            }
        }
        return null;
    }

    /// <summary>
    /// Runs action on the data of every achievement of this type: those of the window and the
    /// conditions of level blockers, whose progress counts the same way.
    /// </summary>
    public void DoForAllAchieves<T>(AchievementTypes type, Action<T> action) where T : AchieveBaseData
    {
        List<AchievementsSettingsBaseModel> settings = GetAllSettings();
        DataNode blockers = CurrentGameState.Instance.GetModel(LevelBlockerModel.Group);
        if (blockers != null)
        {
            foreach (DataNode node in blockers.Nodes.Values)
            {
                LevelBlockerModel blocker = node as LevelBlockerModel;
                if (blocker != null && blocker.AchieveModel != null && !settings.Contains(blocker.AchieveModel))
                {
                    settings.Add(blocker.AchieveModel);
                }
            }
        }
        for (int i = 0; i < settings.Count; i++)
        {
            if (settings[i].Type == type)
            {
                T data = settings[i].GetData(true) as T;
                if (data != null)
                {
                    action(data);
                }
            }
        }
    }

    /// <summary>
    /// Called by AchieveBaseData.TryShowNextAchieve when a star is done.
    /// </summary>
    public void OnStarComplete(AchieveBaseData data)
    {
        if (onAchievementStarComplete != null)
        {
            onAchievementStarComplete(data.Type, data.Star);
        }
    }
}
