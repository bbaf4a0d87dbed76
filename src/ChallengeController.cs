/*
 * Picks a per-level difficulty mode (Challenge, Medium or Help) and reweights flower spawn
 * probabilities from the board layout. InitLevel must run first on each level: it reads the saved
 * challenge flag into wasChallenge, resets it, fills modeAvailable from the level's fail counts
 * and picks the starting mode. During play CheckChallengeMode moves to Help or Challenge from
 * target completion rates. SetChallengeMode passes each request through the GetAvailableMode
 * fallback chain unless CheatMode is on. Per-level data lives in a shared ChallengeData record
 * that the constructor loads or creates.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChallengeController
{
    public enum ChallengeMode
    {
        Challenge,
        Help,
        Medium,
    }

    protected static ChallengeController instance = null;

    /// <summary>
    /// When true, CheckChallengeMode does nothing and SetChallengeMode skips the availability
    /// fallback; CheatOff clears it on every level load.
    /// </summary>
    public bool CheatMode;

    public ChallengeMode challengeMode = ChallengeMode.Medium;
    protected ChallengeSettingsModel settings;
    /// <summary>
    /// Filled only by InitLevel; GetAvailableMode reads it with the indexer, so calling it before
    /// the first InitLevel throws KeyNotFoundException.
    /// </summary>
    protected Dictionary<ChallengeMode, bool> modeAvailable = new Dictionary<ChallengeMode, bool>();
    /// <summary>
    /// Set by Help(true); it makes Help available and forces Help at the next InitLevel, which then
    /// clears it.
    /// </summary>
    protected bool permanentHelp;
    /// <summary>
    /// Snapshot of the saved flag taken by InitLevel before the reset, later handed to
    /// data.CompleteLevel.
    /// </summary>
    protected bool wasChallenge;
    protected ChallengeData data;


    protected ChallengeController()
    {
        settings = CurrentGameState.Instance.GetModel<ChallengeSettingsModel>("Settings.ChallengeSettings");
        // Reuses the stored record when present; a new one is registered so later loads find the
        // same object.
        data = CurrentGameState.Instance.GenericDataStorage.GetData<ChallengeData>(ChallengeData.DataTypeName);
        if (data == null)
        {
            data = new ChallengeData();
            CurrentGameState.Instance.GenericDataStorage.AddData(ChallengeData.DataTypeName, data);
        }

        // The singleton is built once, so this handler is subscribed once.
        LevelsManager.OnLevelLoaded += CheatOff;
    }

    public static ChallengeController Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new ChallengeController();
            }
            return instance;
        }
    }

    protected int curLevel { get { return PlayerController.Instance.PlayerInfo.CurrentLevelNumber; } }
    /// <summary>
    /// Valid after data.InitLevel(curLevel), which InitLevel calls before its first read.
    /// </summary>
    protected ChallengeData.ChallengeLevelInfo curLevelInfo { get { return data.levelsInfo[curLevel]; } }
    private float avgCompleteRate;

    public float AvgCompleteRate {
        get
        {
            return avgCompleteRate;
        }
    }

    public void InitLevel()
    {
        data.InitLevel(curLevel);
        wasChallenge = curLevelInfo.WasChallenge;
        GameLevelModel level = GameController.Instance.GetLevel(curLevel, true);
        if (level != null)
        {
            // Challenge needs the last attempt to have been Challenge and the counter below the
            // limit, e.g. ChallengeLevelFailCount 3 with Counter 2 is available and with Counter 3
            // is not.
            modeAvailable[ChallengeMode.Challenge] = wasChallenge && level.ChallengeLevelFailCount > curLevelInfo.Counter;
            // After a Challenge attempt the counter is ignored and any MediumLevelFailCount above
            // 0 allows Medium; otherwise e.g. limit 2 with Counter 2 closes Medium and InitLevel
            // falls through to Challenge.
            modeAvailable[ChallengeMode.Medium] = level.MediumLevelFailCount > (wasChallenge ? 0 : curLevelInfo.Counter);
            modeAvailable[ChallengeMode.Help] = level.HelpLevelAvailable || permanentHelp;
        }
        else
        {
            // Without a level model every mode is open.
            modeAvailable[ChallengeMode.Challenge] = true;
            modeAvailable[ChallengeMode.Medium] = true;
            modeAvailable[ChallengeMode.Help] = true;
        }
        // The flag was read into wasChallenge above and is now reset. It is set again only when
        // SetChallengeMode picks Challenge.
        data.WasChallenge(curLevel, false);
        // A pending permanent help wins over the normal choice and is used up once.
        if (permanentHelp)
        {
            SetChallengeMode(ChallengeMode.Help);
            permanentHelp = false;
        }
        else if (modeAvailable[ChallengeMode.Medium])
        {
            SetChallengeMode(ChallengeMode.Medium);
        }
        else
        {
            // If Challenge is also closed, GetAvailableMode moves on to Help, and if Help is
            // closed too it still returns Challenge.
            SetChallengeMode(ChallengeMode.Challenge);
        }
    }

    public void CompleteLevel(bool complete)
    {
        data.CompleteLevel(curLevel, complete, wasChallenge);
    }

    public void CheckChallengeMode(List<MPGame.LevelTarget> targets)
    {
        if (CheatMode) return;
        // With the feature disabled the mode is forced back to Medium, still through the fallback.
        if (!settings.Enabled)
        {
            SetChallengeMode(ChallengeMode.Medium);
            return;
        }

        float rate = 0;
        foreach (MPGame.LevelTarget target in targets)
            rate += target.CompleteRate;

        // An empty target list gives 0/0 = NaN; every comparison below is then false and the mode
        // is left unchanged.
        avgCompleteRate = rate / targets.Count; 

        if (avgCompleteRate < settings.HelpTargetCompleteRate)
        {
            // Help needs a low average, at least one shell left and few enough shots, e.g. rate
            // 0.2 under a 0.3 threshold, 5 shells and 2 shots against HelpShotsRest 3.
            if (MPGame.inst.Level.shellsCount > 0 && MPGame.inst.shotsCount <= settings.HelpShotsRest)
                SetChallengeMode(ChallengeMode.Help);
        }

        // Help, whether just set or held before, blocks the switch to Challenge; if the Help
        // request was redirected, the Challenge check still runs.
        if (challengeMode == ChallengeMode.Help)
        {
            return;
        }
        else if (rate/targets.Count >= settings.TargetCompleteRate)
        {
            SetChallengeMode(ChallengeMode.Challenge);
        }
    }

    public bool IsChallengeEnabled()
    {
        // True for both Help and Challenge.
        return challengeMode != ChallengeMode.Medium;
    }

    /// <summary>
    /// Falls back Challenge to Medium to Help; a closed Help returns Medium if open, else Challenge
    /// without checking it, so the recursion always ends in the default branch.
    /// </summary>
    protected ChallengeMode GetAvailableMode(ChallengeMode mode)
    {
        switch (mode)
        {
            case ChallengeMode.Challenge:
                return modeAvailable[ChallengeMode.Challenge] ? mode : GetAvailableMode(ChallengeMode.Medium);
            case ChallengeMode.Medium:
                return modeAvailable[ChallengeMode.Medium] ? mode : GetAvailableMode(ChallengeMode.Help);
            default:
                return modeAvailable[ChallengeMode.Help] ? mode : (modeAvailable[ChallengeMode.Medium] ? ChallengeMode.Medium : ChallengeMode.Challenge);
        }
    }

    public void SetChallengeMode(ChallengeMode mode)
    {
        // Cheat mode skips the availability fallback. Challenge is recorded even when it already is
        // the mode, because InitLevel has just reset the saved flag.
        if(!CheatMode) mode = GetAvailableMode(mode);
        // Repeating a non-Challenge mode is a no-op; Challenge always passes so the saved flag is
        // rewritten after InitLevel's reset.
        if (challengeMode == mode && mode != ChallengeMode.Challenge) return;
        challengeMode = mode;
        if (mode == ChallengeMode.Challenge)
        {
            data.WasChallenge(curLevel, true);
        }
    }

    /// <summary>
    /// Sets Help directly, bypassing availability and cheat checks, and leaves the saved flag
    /// untouched.
    /// </summary>
    public void Help(bool permanent = false)
    {
        challengeMode = ChallengeMode.Help;
        if (permanent)
        {
            permanentHelp = true;
        }
    }

    /// <summary>
    /// Returns the ring distance from the origin on a grid whose odd rows are shifted half a cell,
    /// e.g. (0,2) gives 2, (-1,1) gives 1 and (2,1) gives round(2.5 + 0.5) = 3. Both terms are
    /// whole or both end in .5, so the sum is always an integer.
    /// </summary>
    protected static int GetRadius(int x, int y)
    {
        int absY = Mathf.Abs(y);
        float tempX = x + (absY % 2 == 1 ? 0.5f : 0);
        float absX = Mathf.Abs(tempX);
        if (absX <= absY * 0.5f)
        {
            return absY;
        }
        return Mathf.RoundToInt(absX + absY * 0.5f);
    }

    /// <summary>
    /// Returns new TypeCounters whose probabilities follow how much of each active flower is
    /// exposed on the board, inverted in Challenge mode; it returns the input list itself when
    /// fewer than two types can be rated.
    /// </summary>
    public List<Board.TypeCounter> CalculateChallengeFlowerProbability(List<Board.TypeCounter> activeTypes)
    {
        if (activeTypes.Count < 2)
        {
            return activeTypes;
        }

        int flowerID;
        Dictionary<int, float> flowerOccurrence = new Dictionary<int, float>();
        // Only types with a positive probability are tracked; repeated IDs share one entry.
        for (int i = 0; i < activeTypes.Count; ++i)
        {
            if (activeTypes[i] == null)
            {
                continue;
            }
            if (activeTypes[i].Probability > 0)
            {
                flowerID = activeTypes[i].ID;
                if (!flowerOccurrence.ContainsKey(flowerID))
                {
                    flowerOccurrence.Add(flowerID, 0);
                }
            }
        }

        float totalPower = 0;
        FlowerBall flowerBall;
        for (int i = 1; i < Board.Main.balls.Count; ++i)
        {
            flowerBall = Board.Main.balls[i] as FlowerBall;
            if (flowerBall == null)
            {
                continue;
            }

            flowerID = flowerBall.flowerId;

            if(!flowerOccurrence.ContainsKey(flowerID))
            {
                continue;
            }

            List<Ball> neigbours = flowerBall.next.FindAll(e => e != null);
            // Balls with all six neighbours filled cannot be hit and add nothing.
            if (neigbours.Count == 6)
                continue;
            // Locked balls score 0.3 flat; unlocked ones score 0.5, plus 1/6 per unlocked
            // same-flower neighbour, plus 0.5 if there is any.
            float power = flowerBall.IsLocked ? 0.3f : 0.5f;
            if(!flowerBall.IsLocked)
            {
                bool near = false;
                for (int j = 0; j < neigbours.Count; ++j)
                {
                    if (neigbours[j] != null && neigbours[j] is FlowerBall && (neigbours[j] as FlowerBall).flowerId == flowerBall.flowerId && !neigbours[j].IsLocked)
                    {
                        power += 1f / 6;
                        near = true;
                    }
                }
                if (near)
                {
                    power += 0.5f;
                }
            }
            if(flowerBall.model != null)
            {
                int radius = GetRadius(flowerBall.model.x, flowerBall.model.y);
                // Distance scaling keeps a floor of 0.1, e.g. two matching neighbours at radius 3
                // give (0.5 + 2/6 + 0.5) * 0.6 = 0.8, while radius 0 scales by 1.2.
                power *= Mathf.Max(1 - ((radius - 1) * 0.2f), 0.1f);
            }

            flowerOccurrence[flowerBall.flowerId] += power;
            totalPower += power;
        }
        Ball fixedBall = Board.Main.fixedBall;

        if (fixedBall != null)
        {
            List<Ball> neigbours = fixedBall.next.FindAll(e => e != null);
            int emptyNeigbours = 6 - neigbours.Count;
            // Each open flower touching the fixed ball gains one point per empty slot around it,
            // even if its ID is not active; such IDs still raise totalPower.
            if (emptyNeigbours > 0)
            {
                for (int i = 0; i < neigbours.Count; ++i)
                {
                    if(neigbours[i] is FlowerBall)
                    { 
                        if (neigbours[i].next.FindAll(e => e != null).Count < 6)
                        {
                            flowerID = (neigbours[i] as FlowerBall).flowerId;
                            if (!flowerOccurrence.ContainsKey(flowerID))
                            {
                                flowerOccurrence[flowerID] = 0;
                            }
                            flowerOccurrence[flowerID] += emptyNeigbours;
                            totalPower += emptyNeigbours;
                        }
                    }
                }
            }
        }


        // Start values bracket the possible range: raw powers are non-negative and each share v
        // lies in [0, 1].
        float minX = float.MaxValue;
        float maxX = 0;
        float minY = 1;
        float maxY = 0;

        List<Board.TypeCounter> result = new List<Board.TypeCounter>();
        if (totalPower > 0)
        {

            for (int i = 0; i < activeTypes.Count; ++i)
            {
                if (activeTypes[i] == null)
                {
                    continue;
                }
                flowerID = activeTypes[i].ID;
                if (flowerOccurrence.ContainsKey(flowerID))
                {
                    float v = flowerOccurrence[flowerID] / totalPower;
                    if (challengeMode == ChallengeMode.Challenge)
                    {
                        // In Challenge mode the most exposed flowers get the lowest share.
                        v = 1 - v;
                    }
                    Board.TypeCounter tc = new Board.TypeCounter(flowerID, v);
                    // Count keeps the raw power truncated to an int.
                    tc.Count = (int)flowerOccurrence[flowerID];
                    result.Add(tc);
                    if (flowerOccurrence[flowerID] < minX)
                    {
                        minX = flowerOccurrence[flowerID];
                    }
                    if (flowerOccurrence[flowerID] > maxX)
                    {
                        maxX = flowerOccurrence[flowerID];
                    }
                    if (v < minY)
                    {
                        minY = v;
                    }
                    if (v > maxY)
                    {
                        maxY = v;
                    }
                }
            }
        }


        // Also reached when totalPower is 0, since result stays empty.
        if (result.Count < 2)
        {
            return activeTypes;
        }

        // When all shares are equal (maxY == minY) the raw shares are returned unscaled.
        if (maxX >= minX && maxX > 0 && maxY > minY)
        {
            float kX = minX / maxX;
            if (!float.IsNaN(kX))
            {
                // Maps shares linearly onto [kX, 1], e.g. powers 1 and 3 give shares 0.25 and
                // 0.75, kX 1/3, kY 4/3 and final probabilities 0.33 and 1.0.
                float kY = (1 - kX) / (maxY - minY);
                for (int i = 0; i < result.Count; ++i)
                {
                    if (flowerOccurrence.ContainsKey(result[i].ID))
                    {
                        result[i].Probability = (float)System.Math.Round(kX + (result[i].Probability - minY) * kY, 2);
                    }
                }
            }
        }

        return result;
    }

    public void CheatOff(LevelsManager.Level l)
    {
        CheatMode = false;
    }
}
