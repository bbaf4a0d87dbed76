/*
 * Per-level result record (best score, stars, rewards, chest and lock-timer states) that also
 * holds a leaderboard of friends for that level. The leaderboard lists are JsonIgnore, so only the
 * personal fields are saved. Clone copies score, stars and both states, while the rewards and
 * lists in the copy start empty.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

[JsonObject]
public class LevelInfo : System.ICloneable
{
    public int score;
    public int starsCount;
    public List<BonusType> acquiredRewards = new List<BonusType>();

    [JsonIgnore]
    public List<TopListItem> topList = new List<TopListItem>();

    [JsonIgnore]
    public List<SocialManager.Friend> maxPositions = new List<SocialManager.Friend>();

    public enum ChestState : int
    {
        NotExists = 0,
        /// <summary>
        /// Empty is an alias of NotExists; both equal 0.
        /// </summary>
        Empty = NotExists,
        Active = 1,
        Cleared = 2
    }
    public ChestState curChestState;
    public ChestState curLockTimerState;

    public static string DataTypeName = "LevelInfo";

    public LevelInfo() { }

    public LevelInfo(int Score, int Stars)
    {
        score = Score;
        starsCount = Stars;
    }

    public void AddFriendToTop(SocialManager.Friend friend, int score, int stars)
    {
        AddFriend(topList, friend, score, stars);
    }

    /// <summary>
    /// Keeps dst in descending score order by inserting before the first strictly lower score, so
    /// ties go after existing equal scores. For example, adding 400 to [500, 300] gives [500, 400,
    /// 300], and adding 300 gives [500, 300, 300].
    /// </summary>
    public void AddFriend(List<TopListItem> dst, SocialManager.Friend friend, int score, int stars)
    {
        for (int i = 0; i < dst.Count; ++i)
        {
            if (dst[i].Score.score < score)
            {
                dst.Insert(i, new TopListItem( friend, score, stars ));
                return;
            }
        }
        dst.Add(new TopListItem(friend, score, stars));
    }

    public void AddFriendToMaxPosition(SocialManager.Friend friend)
    {
        if (!maxPositions.Contains(friend))
        {
            maxPositions.Add(friend);
        }
    }

    /// <summary>
    /// Builds a new list from friends with a positive score, then adds the local player with this
    /// record's score even if it is zero. topList itself is not changed.
    /// </summary>
    public List<TopListItem> GetFullTopList()
    {
        var top = new List<TopListItem>();
        topList.ForEach(i => { if (i.Score.score > 0) top.Add(i); });
        AddFriend(top, InstancesManager.SocialManager.Me, score, starsCount);

        return top;
    }

    public int GetTopScore(SocialManager.Friend friend)
    {
        for (int i = 0; i < topList.Count; i++)
        {
            if (topList[i].Friend.ID == friend.ID)
            {
                return topList[i].Score.score;
            }
        }
        // Returns -1 when the friend is not in the top list; friends are matched by ID.
        return -1;
    }

    public void ClearTopScores()
    {
        topList.Clear();
        maxPositions.Clear();
    }

    public System.Object Clone()
    {
        return new LevelInfo()
        {
            score = this.score,
            starsCount = this.starsCount,
            curChestState = this.curChestState,
            curLockTimerState = this.curLockTimerState
        };
    }
}

public class TopListItem
{
    public SocialManager.Friend Friend;
    public LevelInfo Score;

    public TopListItem() { }

    public TopListItem(SocialManager.Friend friend, int score, int stars)
    {
        Friend = friend;
        // Uses LevelInfo only as a holder for score and stars.
        Score = new LevelInfo(score, stars);
    }
}
