// Stand-in for the Facebook SDK for Unity (Facebook.Unity): one local user, friends and requests from facebook-user.json, sent requests and feed posts recorded; pays nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod
    {
        GET,
        POST,
        DELETE
    }

    public enum OGActionType
    {
        SEND,
        ASKFOR,
        TURN
    }

    public interface IResult
    {
        /// <summary>
        /// The error message, or null on success.
        /// </summary>
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
        string RawResult { get; }
        bool Cancelled { get; }
    }

    public interface IGraphResult : IResult
    {
    }

    public interface IPayResult : IResult
    {
    }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public interface IAppRequestResult : IResult
    {
        string RequestID { get; }
        IEnumerable<string> To { get; }
    }

    /// <summary>
    /// The signed-in user's token.
    /// </summary>
    public class AccessToken
    {
        /// <summary>
        /// The token of the signed-in user, or null.
        /// </summary>
        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; private set; }
        public string UserId { get; private set; }
        public IEnumerable<string> Permissions { get; private set; }

        internal AccessToken(string tokenString, string userId, IEnumerable<string> permissions)
        {
            TokenString = tokenString;
            UserId = userId;
            Permissions = permissions;
        }
    }

    internal class Result : IGraphResult, IPayResult, ILoginResult, IAppRequestResult
    {
        public string Error { get; private set; }
        public IDictionary<string, object> ResultDictionary { get; private set; }
        public string RawResult { get; private set; }
        public bool Cancelled { get; private set; }
        public AccessToken AccessToken { get; set; }
        public string RequestID { get; set; }
        public IEnumerable<string> To { get; set; }

        public Result(JObject raw, string error, bool cancelled = false)
        {
            RawResult = raw.ToString(Formatting.None);
            ResultDictionary = (IDictionary<string, object>)MiniJSON.Json.ToPlain(raw);
            Error = error;
            Cancelled = cancelled;
        }

        public static Result Fail(string message, int code)
        {
            return new Result(new JObject { { "error", new JObject { { "message", message }, { "code", code } } } }, message);
        }
    }

    /// <summary>
    /// Facebook calls. The user, friends, invitable friends and incoming requests come from facebook-user.json:
    /// the copy under EngineHost.PersistentDataPath when there is one, else Facebook/facebook-user.json in the
    /// program's folder. Sent requests, posts to the feed and deleted incoming requests are written to the copy
    /// under EngineHost.PersistentDataPath (made on the first change).
    /// </summary>
    public static class FB
    {
        private const string DataFile = "facebook-user.json";

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

        /// <summary>
        /// The SDK keeps the signed-in user's token on the device between runs: a file under EngineHost.PersistentDataPath.
        /// </summary>
        private const string TokenFile = "facebook-token";

        /// <summary>
        /// onHideUnity and authResponse are ignored here. In the Facebook SDK, onHideUnity is
        /// called when its dialogs hide or show the game; in this stub it is never called, and
        /// onInitComplete runs before Init returns.
        /// </summary>
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            string token = Path.Combine(EngineHost.PersistentDataPath, TokenFile);
            if (File.Exists(token))
            {
                string userId = File.ReadAllText(token).Trim();
                AccessToken.CurrentAccessToken = new AccessToken("local-token-" + userId, userId, new List<string> { "public_profile" });
            }
            Debug.Log("[Facebook] init" + (IsLoggedIn ? ": user " + AccessToken.CurrentAccessToken.UserId + " signed in" : ""));
            if (onInitComplete != null)
                onInitComplete();
        }

        /// <summary>
        /// Signs the local user in with the permissions asked.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            // No login dialog appears, and every permission asked for is granted. In the SDK the
            // user can cancel or decline permissions. Here the signed-in user is always the "me"
            // entry of facebook-user.json.
            var data = IsInitialized ? Load() : null;
            Result result;
            if (data == null)
                result = Result.Fail(IsInitialized ? "No local Facebook user: " + DataFile + " not found" : "FB.Init() has not been called", 190);
            else
            {
                string userId = (string)data["me"]["id"];
                var granted = permissions != null ? permissions.ToList() : new List<string> { "public_profile" };
                AccessToken.CurrentAccessToken = new AccessToken("local-token-" + userId, userId, granted);
                Directory.CreateDirectory(EngineHost.PersistentDataPath);
                File.WriteAllText(Path.Combine(EngineHost.PersistentDataPath, TokenFile), userId);
                result = new Result(new JObject { { "user_id", userId }, { "access_token", AccessToken.CurrentAccessToken.TokenString },
                    { "granted_permissions", new JArray(granted) } }, null) { AccessToken = AccessToken.CurrentAccessToken };
            }
            Debug.Log("[Facebook] log in: " + (result.Error ?? "user " + AccessToken.CurrentAccessToken.UserId));
            if (callback != null)
                callback(result);
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
            File.Delete(Path.Combine(EngineHost.PersistentDataPath, TokenFile));
            Debug.Log("[Facebook] log out");
        }

        /// <summary>
        /// Sends a request to the friends given, or, with none given, to those the filters pick ("app_users": friends,
        /// "app_non_users": invitable friends, none: both) less excludeIds, at most maxRecipients.
        /// </summary>
        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null,
            int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            SendRequest(message, null, null, to, filters, excludeIds, maxRecipients, data, title, callback);
        }

        public static void AppRequest(string message, OGActionType actionType, string objectId, IEnumerable<string> to, string data = "", string title = "",
            FacebookDelegate<IAppRequestResult> callback = null)
        {
            SendRequest(message, actionType, objectId, to, null, null, null, data, title, callback);
        }

        /// <summary>
        /// Answers GET "me", "me/friends", "me/invitable_friends", "me/apprequests", "me/feed", POST "me/feed" (the post is
        /// recorded with its form data) and GET/DELETE of an object by its id.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            var result = Graph(query ?? string.Empty, method, formData);
            Debug.Log("[Facebook] graph " + method + " " + query + ": " + (result.Error ?? "ok"));
            if (callback != null)
                callback(result);
        }

        public static class Canvas
        {
            /// <summary>
            /// Payment dialog: the stand-in has no payment service, so nothing is paid.
            /// </summary>
            public static void Pay(string product, string action = "purchaseitem", int quantity = 1, int? quantityMin = null, int? quantityMax = null,
                string requestId = null, string pricepointId = null, string testCurrency = null, FacebookDelegate<IPayResult> callback = null)
            {
                var result = Result.Fail("Payment for " + quantity + " x " + product + " (" + action + ") not made: no payment service", 1383010);
                Debug.Log("[Facebook] pay: " + result.Error);
                if (callback != null)
                    callback(result);
            }
        }

        private static Result Graph(string query, HttpMethod method, IDictionary<string, string> formData)
        {
            string path = query.Split('?')[0].Trim('/');
            if (path.StartsWith("v") && path.IndexOf('/') > 0 && char.IsDigit(path[1]))
                path = path.Substring(path.IndexOf('/') + 1);
            var data = Load();
            if (data == null)
                return Result.Fail(DataFile + " not found", 2);
            if (path == "me" || path.StartsWith("me/"))
            {
                if (!IsLoggedIn)
                    return Result.Fail("An active access token must be used to query information about the current user.", 2500);
                if (method == HttpMethod.POST && path == "me/feed")
                    return PostToFeed(data, formData);
                if (method != HttpMethod.GET)
                    return Result.Fail("Unsupported " + method + " request: " + path, 100);
                if (path == "me")
                    return new Result((JObject)data["me"], null);
                var list = data[path.Substring(3)] as JArray;
                if (list == null || path.Substring(3) == "sent_requests")
                    return Result.Fail("Unknown path components: /" + path.Substring(3), 2500);
                return new Result(new JObject { { "data", list }, { "summary", new JObject { { "total_count", list.Count } } } }, null);
            }
            var requests = data["apprequests"];
            var found = new[] { "friends", "invitable_friends", "apprequests" }.SelectMany(key => List(data, key))
                .Concat(new[] { data["me"] }).FirstOrDefault(item => item != null && (string)item["id"] == path);
            if (found == null)
                return Result.Fail("(#803) Some of the aliases you requested do not exist: " + path, 803);
            if (method == HttpMethod.GET)
                return new Result((JObject)found, null);
            if (method != HttpMethod.DELETE || found.Parent != requests)
                return Result.Fail("Unsupported " + method + " request: " + path, 100);
            found.Remove();
            Save(data);
            return new Result(new JObject { { "success", true } }, null);
        }

        /// <summary>
        /// Adds the post to the user's "feed" in the copy under EngineHost.PersistentDataPath; answers its id.
        /// </summary>
        private static Result PostToFeed(JObject user, IDictionary<string, string> formData)
        {
            var feed = (JArray)user["feed"];
            if (feed == null)
                user["feed"] = feed = new JArray();
            string postId = AccessToken.CurrentAccessToken.UserId + "_" + (feed.Count + 1);
            var post = formData != null ? JObject.FromObject(formData) : new JObject();
            post["id"] = postId;
            feed.Add(post);
            Save(user);
            return new Result(new JObject { { "id", postId } }, null);
        }

        private static void SendRequest(string message, OGActionType? actionType, string objectId, IEnumerable<string> to, IEnumerable<object> filters,
            IEnumerable<string> excludeIds, int? maxRecipients, string data, string title, FacebookDelegate<IAppRequestResult> callback)
        {
            var user = IsLoggedIn ? Load() : null;
            Result result;
            if (user == null)
                result = Result.Fail("Not logged in", 2500);
            else
            {
                // The SDK shows a request dialog where the user chooses recipients and sends or
                // cancels. This stub sends at once instead: to the given ids as they are, or to
                // the ids PickRecipients chooses. An empty list is answered as a cancel.
                var recipients = to != null ? to.ToList() : PickRecipients(user, filters, excludeIds, maxRecipients);
                if (recipients.Count == 0)
                    result = new Result(new JObject { { "cancelled", true } }, null, true);
                else
                {
                    var sent = (JArray)user["sent_requests"];
                    if (sent == null)
                        user["sent_requests"] = sent = new JArray();
                    string requestId = (sent.Count + 1) + "_" + AccessToken.CurrentAccessToken.UserId;
                    sent.Add(new JObject { { "request", requestId }, { "to", new JArray(recipients) }, { "message", message }, { "title", title },
                        { "data", data }, { "action_type", actionType.HasValue ? actionType.Value.ToString().ToLowerInvariant() : null }, { "object_id", objectId } });
                    Save(user);
                    result = new Result(new JObject { { "request", requestId }, { "to", new JArray(recipients) } }, null) { RequestID = requestId, To = recipients };
                }
            }
            Debug.Log("[Facebook] app request \"" + message + "\": " + (result.Error ?? (result.Cancelled ? "no recipients" : string.Join(",", result.To))));
            if (callback != null)
                callback(result);
        }

        private static List<string> PickRecipients(JObject user, IEnumerable<object> filters, IEnumerable<string> excludeIds, int? maxRecipients)
        {
            var names = filters != null ? filters.OfType<string>().ToList() : new List<string>();
            var pool = new List<JToken>();
            if (names.Count == 0 || names.Contains("app_users"))
                pool.AddRange(List(user, "friends"));
            if (names.Count == 0 || names.Contains("app_non_users"))
                pool.AddRange(List(user, "invitable_friends"));
            var excluded = excludeIds != null ? new HashSet<string>(excludeIds) : new HashSet<string>();
            var ids = pool.Select(friend => (string)friend["id"]).Where(id => !excluded.Contains(id));
            return (maxRecipients.HasValue ? ids.Take(maxRecipients.Value) : ids).ToList();
        }

        private static JArray List(JObject data, string key)
        {
            return data[key] as JArray ?? new JArray();
        }

        private static JObject Load()
        {
            string path = Path.Combine(EngineHost.PersistentDataPath, DataFile);
            if (!File.Exists(path))
                path = Path.Combine(AppContext.BaseDirectory, "Facebook", DataFile);
            if (!File.Exists(path))
                return null;
            using (var reader = new JsonTextReader(new StringReader(File.ReadAllText(path))) { DateParseHandling = DateParseHandling.None })
                return JObject.Load(reader);
        }

        private static void Save(JObject data)
        {
            Directory.CreateDirectory(EngineHost.PersistentDataPath);
            File.WriteAllText(Path.Combine(EngineHost.PersistentDataPath, DataFile), data.ToString(Formatting.Indented));
        }
    }
}
