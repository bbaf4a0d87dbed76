using System;
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// Saved per-level record of the difficulty choice (see ChallengeController): how often the level
/// was failed since it was last won, and whether its last attempt ran in Challenge mode.
/// </summary>
[JsonObject]
public class ChallengeData : ICloneable
{
    /// <summary>
    /// Key under which this save data is stored.
    /// </summary>
    public static string DataTypeName = "ChallengeData";

    /// <summary>
    /// By level number; editor levels use -1.
    /// </summary>
    public Dictionary<int, ChallengeLevelInfo> levelsInfo = new Dictionary<int, ChallengeLevelInfo>();

    public ChallengeData()
    {
    }

    public void InitLevel(int level)
    {
        if (!levelsInfo.ContainsKey(level))
        {
            levelsInfo[level] = new ChallengeLevelInfo();
        }
    }

    public void WasChallenge(int level, bool wasChallenge)
    {
        InitLevel(level);
        levelsInfo[level].WasChallenge = wasChallenge;
    }

    /// <summary>
    /// A win clears the fail counter; a loss adds one, or restarts it at one when the attempt ran
    /// in another mode than the failures counted so far.
    /// </summary>
    public void CompleteLevel(int level, bool complete, bool wasChallenge)
    {
        InitLevel(level);
        ChallengeLevelInfo info = levelsInfo[level];
        if (complete)
        {
            info.Counter = 0;
        }
        else
        {
            info.Counter = info.CountsChallenge == wasChallenge ? info.Counter + 1 : 1;
        }
        info.CountsChallenge = wasChallenge;
    }

    public object Clone()
    {
        ChallengeData clone = new ChallengeData();
        foreach (KeyValuePair<int, ChallengeLevelInfo> pair in levelsInfo)
        {
            clone.levelsInfo[pair.Key] = (ChallengeLevelInfo)pair.Value.Clone();
        }
        return clone;
    }

    [JsonObject]
    public class ChallengeLevelInfo : ICloneable
    {
        public int Counter;

        /// <summary>
        /// Whether the last attempt ran in Challenge mode; a level not yet tried may start in it.
        /// </summary>
        public bool WasChallenge = true;

        /// <summary>
        /// Mode of the attempts Counter counts: true for attempts started after a Challenge one.
        /// </summary>
        public bool CountsChallenge;

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
