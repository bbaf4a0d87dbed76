/*
 * Achievement data that counts how many levels the player has finished with three stars.
 */
using UnityEngine;
using Newtonsoft.Json;

public class AchieveStarCollectorData : AchieveBaseData
{
    public AchieveStarCollectorData() : base()
    {
    }

    public AchieveStarCollectorData(AchievementTypes type) : base(type)
    {
    }

    /// <summary>
    /// Scans level indexes from 0 up to MaxLevelNumber minus one and counts those present in
    /// LevelsProgress with exactly three stars. For example, a MaxLevelNumber of 5 checks keys 0
    /// through 4, and keys that are missing are skipped rather than counted.
    /// </summary>
    public override int GetValue()
    {
        int threeStarLevels = 0;
        var maxLevel = PlayerController.Instance.PlayerInfo.MaxLevelNumber;
        for (int i = 0; i < maxLevel; i++)
        {
            if (PlayerController.Instance.LevelsProgress.Levels.ContainsKey(i) && PlayerController.Instance.LevelsProgress.Levels[i].starsCount == 3)
            {
                threeStarLevels++;
            }
        }
        return threeStarLevels;
    }

    /// <summary>
    /// Hands a fresh instance to InitClone, which fills in the shared base state.
    /// </summary>
    public override object Clone()
    {
        return InitClone(new AchieveStarCollectorData());
    }
}
