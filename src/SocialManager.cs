using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// The social network (Facebook): sign-in, the player and friends, gift requests and invites.
/// After Login, the player ("me"), the friends, the invitable friends and the pending requests are
/// loaded from the graph, and the friends' progress from their shared saves; OnLoginSuccessful and
/// OnLoadingCompleted follow.
/// </summary>
public class SocialManager : MonoBehaviour
{
    /// <summary>
    /// A user of the network: the player or a friend.
    /// </summary>
    public class Friend
    {
        public string ID;
        public string Name;
        public string ImageURL;
        public string CurrencyName;
        public float CurrencyExchange = 1f;

        [JsonIgnore]
        public Texture2D Image;

        public event Action<Friend> OnImageLoaded;

        /// <summary>
        /// The user's ID: a save that keeps its owner's profile gives the owner's ID
        /// (GenericDataStorage.GetData&lt;string&gt;).
        /// </summary>
        public override string ToString()
        {
            return ID;
        }

        /// <summary>
        /// Loads the avatar from ImageURL; OnImageLoaded follows (at once when it is loaded).
        /// </summary>
        public void GetImage()
        {
            if (Image != null || string.IsNullOrEmpty(ImageURL))
            {
                if (Image == null)
                    Image = new Texture2D(1, 1);
                RaiseImageLoaded();
                return;
            }
            var www = new WWW(ImageURL);
            Image = string.IsNullOrEmpty(www.error) ? www.texture : new Texture2D(1, 1);
            RaiseImageLoaded();
        }

        public void GetImage(Action<Friend> onLoaded)
        {
            OnImageLoaded += onLoaded;
            GetImage();
        }

        private void RaiseImageLoaded()
        {
            if (OnImageLoaded != null)
                OnImageLoaded(this);
        }

        /// <summary>
        /// The avatar, to be shown by the target object.
        /// </summary>
        public Texture UseImage(GameObject target)
        {
            return Image;
        }

        /// <summary>
        /// Posts a link on the user's feed.
        /// </summary>
        public void Share(string link, string title, string itemUrl, string description, string imageUrl)
        {
            FB.API("me/feed?link=" + Uri.EscapeDataString(link) + "&name=" + Uri.EscapeDataString(title ?? string.Empty), HttpMethod.POST, null,
                new Dictionary<string, string> { { "link", link }, { "name", title }, { "caption", itemUrl }, { "description", description }, { "picture", imageUrl } });
        }
    }

    /// <summary>
    /// The game's data carried by a gift request; a subclass gives its text form.
    /// </summary>
    public class GiftRequestData
    {
        public bool IsAnswer;

        public virtual bool InitFromData(string data)
        {
            return false;
        }

        public virtual object Clone()
        {
            return new GiftRequestData { IsAnswer = IsAnswer };
        }
    }

    /// <summary>
    /// A request received from a friend: asking for an item, or answering (sending) one.
    /// </summary>
    public class GiftRequest
    {
        public string ID;
        public Friend From;
        public GiftRequestData Data;

        public bool IsAnswer
        {
            get { return Data != null && Data.IsAnswer; }
        }
    }

    public static event Action<bool> OnInitialized;
    public static event Action OnLoginSuccessful;
    public static event Action<string> OnLoginFailed;
    public static event Action OnLogout;
    public static event Action<bool> OnLoadingCompleted;

    private static readonly string[] permissions = { "public_profile", "user_friends" };

    private List<Friend> friends = new List<Friend>();
    private List<Friend> invitableFriends = new List<Friend>();
    private readonly List<GiftRequest> requests = new List<GiftRequest>();

    public Friend Me { get; private set; }

    public List<Friend> Friends
    {
        get { return friends; }
    }

    public List<Friend> InvitableFriends
    {
        get { return invitableFriends; }
    }

    public bool Logged
    {
        get { return FB.IsLoggedIn && Me != null; }
    }

    /// <summary>
    /// True when the invitable friends are known, so the game's own invite window can list them.
    /// </summary>
    public bool CanInvite
    {
        get { return Logged && invitableFriends.Count > 0; }
    }

    /// <summary>
    /// Starts the SDK; a user already signed in is loaded.
    /// </summary>
    public void Init()
    {
        FB.Init(() =>
        {
            if (OnInitialized != null)
                OnInitialized(FB.IsInitialized);
            if (FB.IsLoggedIn)
                LoadAll();
        });
    }

    public void Login()
    {
        FB.LogInWithReadPermissions(permissions, result =>
        {
            if (!string.IsNullOrEmpty(result.Error) || result.Cancelled || !FB.IsLoggedIn)
            {
                if (OnLoginFailed != null)
                    OnLoginFailed(result.Error ?? "cancelled");
                return;
            }
            LoadAll();
        });
    }

    public void Logout()
    {
        FB.LogOut();
        Me = null;
        friends = new List<Friend>();
        invitableFriends = new List<Friend>();
        requests.Clear();
        if (OnLogout != null)
            OnLogout();
    }

    /// <summary>
    /// Loads the player, then the friends lists and the requests.
    /// </summary>
    private void LoadAll()
    {
        FB.API("me?fields=id,name,picture,currency", HttpMethod.GET, result =>
        {
            if (!string.IsNullOrEmpty(result.Error))
            {
                if (OnLoginFailed != null)
                    OnLoginFailed(result.Error);
                return;
            }
            Me = ToFriend(result.ResultDictionary);
            if (OnLoginSuccessful != null)
                OnLoginSuccessful();
            friends = LoadList("me/friends");
            invitableFriends = LoadList("me/invitable_friends");
            LoadFriendsProgress();
            LoadRequests();
            if (OnLoadingCompleted != null)
                OnLoadingCompleted(true);
        });
    }

    private List<Friend> LoadList(string query)
    {
        var list = new List<Friend>();
        FB.API(query, HttpMethod.GET, result =>
        {
            foreach (var item in Items(result))
                list.Add(ToFriend(item));
        });
        return list;
    }

    /// <summary>
    /// Loads each friend's shared save from the save server: their level scores and stars go to the levels'
    /// top lists, and they are placed on their furthest level on the map.
    /// </summary>
    private void LoadFriendsProgress()
    {
        if (CurrentGameState.Instance != null)
            PlayerController.Instance.LevelsProgress.ClearTop();
        foreach (Friend friend in friends)
            new SyncAllAlgorithm(friend.ID, true, (id, shared) => AddFriendProgress(friend, shared as SyncAllAlgorithm.AllData), null).Sync();
    }

    private static void AddFriendProgress(Friend friend, SyncAllAlgorithm.AllData shared)
    {
        CurrentGameState save = InstancesManager.Settings.GetCGS();
        if (shared == null || !save.LoadFromData(shared.Data, true))
            return;
        LevelsInfoStorage levels = save.GenericDataStorage.GetData<LevelsInfoStorage>(LevelsInfoStorage.DataTypeName);
        foreach (KeyValuePair<int, LevelInfo> level in levels.Levels)
            if (level.Value.score > 0)
                PlayerController.Instance.GetLevelInfo(level.Key).AddFriendToTop(friend, level.Value.score, level.Value.starsCount);
        PlayerController.Instance.GetLevelInfo(save.GetModel<PlayerInfoModel>(PlayerInfoModel.Path).MaxLevelNumber).AddFriendToMaxPosition(friend);
    }

    private void LoadRequests()
    {
        requests.Clear();
        FB.API("me/apprequests", HttpMethod.GET, result =>
        {
            foreach (var item in Items(result))
            {
                GiftRequestData data = NewData();
                if (data == null || !data.InitFromData(item.ContainsKey("data") ? Convert.ToString(item["data"]) : string.Empty))
                    continue;
                requests.Add(new GiftRequest { ID = Convert.ToString(item["id"]), From = ToFriend(item["from"] as IDictionary<string, object>), Data = data });
            }
        });
    }

    /// <summary>
    /// A new, empty request data of the game's own kind.
    /// </summary>
    private static GiftRequestData NewData()
    {
        Type type = typeof(GiftRequestData).Assembly.GetTypes().FirstOrDefault(t => t.IsSubclassOf(typeof(GiftRequestData)) && !t.IsAbstract);
        return type != null ? (GiftRequestData)Activator.CreateInstance(type) : null;
    }

    private static IEnumerable<IDictionary<string, object>> Items(IResult result)
    {
        object data;
        if (!string.IsNullOrEmpty(result.Error) || result.ResultDictionary == null || !result.ResultDictionary.TryGetValue("data", out data))
            return Enumerable.Empty<IDictionary<string, object>>();
        return ((IEnumerable<object>)data).OfType<IDictionary<string, object>>();
    }

    private static Friend ToFriend(IDictionary<string, object> d)
    {
        if (d == null)
            return null;
        var friend = new Friend { ID = Convert.ToString(d["id"]), Name = d.ContainsKey("name") ? Convert.ToString(d["name"]) : string.Empty };
        object picture, currency;
        if (d.TryGetValue("picture", out picture) && picture is IDictionary<string, object>)
        {
            var pic = (IDictionary<string, object>)((IDictionary<string, object>)picture)["data"];
            friend.ImageURL = Convert.ToString(pic["url"]);
        }
        if (d.TryGetValue("currency", out currency) && currency is IDictionary<string, object>)
        {
            var cur = (IDictionary<string, object>)currency;
            friend.CurrencyName = Convert.ToString(cur["user_currency"]);
            friend.CurrencyExchange = Convert.ToSingle(cur["usd_exchange"]);
        }
        return friend;
    }

    #region Friends and requests

    public Friend GetFriendFromAll(string id)
    {
        if (Me != null && Me.ID == id)
            return Me;
        return friends.Find(f => f.ID == id) ?? invitableFriends.Find(f => f.ID == id);
    }

    public bool HasRequests()
    {
        return requests.Exists(r => !r.IsAnswer);
    }

    public bool HasAnswered()
    {
        return requests.Exists(r => r.IsAnswer);
    }

    /// <summary>
    /// Requests asking the player for an item.
    /// </summary>
    public List<GiftRequest> GetRequests()
    {
        return requests.FindAll(r => !r.IsAnswer);
    }

    /// <summary>
    /// Items friends sent the player.
    /// </summary>
    public List<GiftRequest> GetAnswered()
    {
        return requests.FindAll(r => r.IsAnswer);
    }

    public void DeleteGiftRequestItem(GiftRequest request)
    {
        requests.Remove(request);
        FB.API(request.ID, HttpMethod.DELETE);
    }

    /// <summary>
    /// Asks the friends for the item described by data.
    /// </summary>
    public void AskItem(List<Friend> recipients, GiftRequestData data, string message, string title, Action<List<Friend>, bool> onDone)
    {
        var ask = (GiftRequestData)data.Clone();
        ask.IsAnswer = false;
        SendRequest(recipients, ask.ToString(), message, title, onDone);
    }

    /// <summary>
    /// Sends the asked items back to the friends who asked; the answered requests are removed.
    /// </summary>
    public void Answer(List<GiftRequest> answered, string message, string title, Action<List<Friend>, bool> onDone)
    {
        var byData = answered.GroupBy(r => { var d = (GiftRequestData)r.Data.Clone(); d.IsAnswer = true; return d.ToString(); });
        var all = new List<Friend>();
        bool ok = true;
        foreach (var group in byData)
            SendRequest(group.Select(r => r.From).ToList(), group.Key, message, title, (sent, success) =>
            {
                ok &= success;
                if (success)
                    all.AddRange(sent);
            });
        foreach (var r in answered)
            if (ok)
                DeleteGiftRequestItem(r);
        if (onDone != null)
            onDone(all, ok);
    }

    private void SendRequest(List<Friend> recipients, string data, string message, string title, Action<List<Friend>, bool> onDone)
    {
        FB.AppRequest(message, recipients.Select(f => f.ID), null, null, null, data, title, result =>
        {
            bool success = string.IsNullOrEmpty(result.Error) && !result.Cancelled;
            var sent = success && result is IAppRequestResult ? ((IAppRequestResult)result).To.Select(GetFriendFromAll).Where(f => f != null).ToList() : new List<Friend>();
            if (onDone != null)
                onDone(sent, success);
        });
    }

    /// <summary>
    /// Invites the friends to the game; onDone gets the ids invited (null when nothing was sent).
    /// </summary>
    public void Invite(List<Friend> recipients, string message, Action<List<string>> onDone)
    {
        IEnumerable<string> to = recipients != null && recipients.Count > 0 ? recipients.Select(f => f.ID) : null;
        FB.AppRequest(message, to, to == null ? new List<object> { "app_non_users" } : null, null, null, string.Empty, string.Empty, result =>
        {
            bool success = string.IsNullOrEmpty(result.Error) && !result.Cancelled;
            if (onDone != null)
                onDone(success ? result.To.ToList() : null);
        });
    }

    /// <summary>
    /// Frees the friends' avatars a moment after a friends window is gone.
    /// </summary>
    public void CleanUpDelayed()
    {
        StartCoroutine(CleanUp());
    }

    private IEnumerator CleanUp()
    {
        yield return new WaitForSeconds(1f);
        foreach (Friend f in friends.Concat(invitableFriends))
            f.Image = null;
    }

    #endregion
}
