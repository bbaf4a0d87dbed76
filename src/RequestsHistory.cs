using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// When each friend was last asked for a gift; a friend can be asked again a day later. Kept in the
/// generic data storage.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class RequestsHistory
{
    public static string DataTypeName = "RequestsHistory.Gifts";

    /// <summary>
    /// Milliseconds before a friend can be asked again.
    /// </summary>
    public static long RequestInterval = 24L * 60 * 60 * 1000;

    /// <summary>
    /// System time (ms) of the last request by user ID.
    /// </summary>
    [JsonProperty]
    protected Dictionary<string, long> requests = new Dictionary<string, long>();

    public RequestsHistory() { }

    public bool IsUserRequestable(string userId)
    {
        long time;
        return !requests.TryGetValue(userId, out time) || Timer.CurSystemTime - time >= RequestInterval;
    }

    public void AddUsers(List<SocialManager.Friend> users)
    {
        foreach (SocialManager.Friend user in users)
        {
            requests[user.ID] = Timer.CurSystemTime;
        }
    }
}
