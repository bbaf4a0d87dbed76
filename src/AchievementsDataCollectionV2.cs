/*
 * Holds per-player achievement data, grouped by achievement type as cloneable lists.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System;

[JsonObject]
public class AchievementsDataCollectionV2 : ICloneable
{
    public Dictionary<AchievementTypes, CloneableList<AchieveBaseData>> AchievementsData =
        new Dictionary<AchievementTypes, CloneableList<AchieveBaseData>>();

    #region ICloneable implementation

    /// <summary>
    /// Builds a new collection whose dictionary comes from CloneDictionary.
    /// </summary>
    public object Clone()
    {
        return new AchievementsDataCollectionV2()
        {
            AchievementsData = AchievementsData.CloneDictionary()
        };
    }

    #endregion
}
