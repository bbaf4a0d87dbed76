/*
 * Dictionary of per-level records keyed by level number, with helpers for lookup, progress and
 * clearing leaderboard data.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;

[JsonObject]
public class LevelsInfoStorage : System.ICloneable
{
    public Dictionary<int, LevelInfo> Levels = new Dictionary<int, LevelInfo>();

    public static string DataTypeName = "LevelsInfoStorage";

    public LevelInfo GetLevelInfoRaw(int levelNumber)
    {
        if (Levels.ContainsKey(levelNumber))
        {
            return Levels[levelNumber];
        }
        return null;
    }

    /// <summary>
    /// Unlike GetLevelInfoRaw, this creates and stores an empty record for an unknown level, so it
    /// never returns null.
    /// </summary>
    public LevelInfo GetLevelInfo(int levelNumber)
    {
        if (!Levels.ContainsKey(levelNumber))
        {
            Levels.Add(levelNumber, new LevelInfo());
        }
        return Levels[levelNumber];
    }

    public int GetMaxLevelNumber()
    {
        // Returns the highest level number with a positive score, or -1 when no level has been
        // scored. For example, keys 1, 2 and 5 with level 5 at score 0 give 2.
        int maxNumber = -1;
        foreach (var level in Levels)
        {
            if (level.Key > maxNumber && level.Value.score > 0)
            {
                maxNumber = level.Key;
            }
        }
        return maxNumber;
    }

    public void Replace(LevelsInfoStorage src)
    {
        Levels = src.Levels.CloneDictionary<int, LevelInfo>();
    }

    public void ClearTop()
    {
        foreach(var level in Levels)
        {
            level.Value.ClearTopScores();
        }
    }

    public System.Object Clone()
    {
        return new LevelsInfoStorage()
        {
            Levels = Levels.CloneDictionary<int, LevelInfo>()
        };
    }
}
