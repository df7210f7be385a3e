// Stands in for the Facebook SDK (Facebook.Unity), a sign-in service. FB.Init starts a session with nobody logged in.
// A login signs in the local profile (LocalProfile); with none set it comes back cancelled. Logged in, the Graph
// queries the game makes answer from the profile: /me (id, first_name), /me/friends (the friends' ids),
// /?ids=...&fields=... (per id: id, first_name when the profile knows it, picture); an app request answers a request
// id and its recipients (the profile's friends unless the game names them). Other queries answer an error.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET, POST, DELETE }

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
        string RawResult { get; }
    }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public interface IGraphResult : IResult { }

    public interface IAppRequestResult : IResult { }

    /// <summary>
    /// Holds only the user id, while the SDK's token also carries the token string, its permissions
    /// and its expiry.
    /// </summary>
    public class AccessToken
    {
        public string UserId { get; private set; }

        // Null while nobody is logged in.
        public static AccessToken CurrentAccessToken { get; internal set; }

        internal AccessToken(string userId) { UserId = userId; }
    }

    // The Facebook user of this device, from the settings FACEBOOK_USER_ID (numeric), FACEBOOK_USER_NAME (first name)
    // and FACEBOOK_FRIENDS (friends who play, "id:name" pairs separated by commas). No user id: no profile.
    public static class LocalProfile
    {
        public static string UserId;
        public static string FirstName;
        public static Dictionary<string, string> Friends; // id -> first name

        static LocalProfile()
        {
            Set(Environment.GetEnvironmentVariable("FACEBOOK_USER_ID"), Environment.GetEnvironmentVariable("FACEBOOK_USER_NAME"),
                Environment.GetEnvironmentVariable("FACEBOOK_FRIENDS"));
        }

        public static void Set(string userId, string firstName, string friends)
        {
            UserId = string.IsNullOrEmpty(userId) ? null : userId;
            FirstName = firstName;
            Friends = new Dictionary<string, string>();
            foreach (string pair in (friends ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                string[] idAndName = pair.Split(':', 2, StringSplitOptions.TrimEntries);
                Friends[idAndName[0]] = idAndName.Length > 1 ? idAndName[1] : null;
            }
        }

        internal static string NameOf(string id)
        {
            string name;
            return id == UserId ? FirstName : Friends.TryGetValue(id, out name) ? name : null;
        }
    }

    class Result : ILoginResult, IGraphResult, IAppRequestResult
    {
        public string Error { get; set; }
        public bool Cancelled { get; set; }
        public string RawResult { get; set; }
        public AccessToken AccessToken { get; set; }

        public static Result MakeCancelled()
        {
            return new Result { Cancelled = true, RawResult = "{\"cancelled\":true}" };
        }

        public static Result MakeError(string message)
        {
            string json = JsonSerializer.Serialize(message);
            return new Result { Error = message, RawResult = "{\"error\":{\"message\":" + json + ",\"type\":\"OAuthException\",\"code\":190}}" };
        }
    }

    public static class FB
    {
        static readonly JsonSerializerOptions Options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        static int lastRequestId;

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

        /// <summary>
        /// Runs onInitComplete at once and ignores onHideUnity and authResponse. The SDK
        /// initializes asynchronously, calls back later and can restore a cached login, while here
        /// every Init leaves nobody logged in.
        /// </summary>
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            AccessToken.CurrentAccessToken = null;
            if (onInitComplete != null) onInitComplete();
        }

        /// <summary>
        /// permissions are ignored and no dialog shows. The SDK opens a login dialog and calls back
        /// once it closes, while here the callback runs before this method returns.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            Result result = Result.MakeCancelled();
            if (LocalProfile.UserId != null)
            {
                AccessToken.CurrentAccessToken = new AccessToken(LocalProfile.UserId);
                result = new Result { AccessToken = AccessToken.CurrentAccessToken };
            }
            if (callback != null) callback(result);
        }

        /// <summary>
        /// method and formData are ignored, so POST and DELETE answer as GET would. With no
        /// callback nothing happens, while the SDK still sends the request. The SDK also answers
        /// asynchronously, while here the callback runs at once.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            if (callback == null)
                return;
            if (!IsLoggedIn)
            {
                callback(Result.MakeError("An active access token must be used to query information about the current user."));
                return;
            }

            string[] pathAndQuery = query.Split('?', 2);
            var parameters = new Dictionary<string, string>();
            foreach (string pair in pathAndQuery.Length > 1 ? pathAndQuery[1].Split('&') : new string[0])
            {
                string[] keyAndValue = pair.Split('=', 2);
                parameters[Uri.UnescapeDataString(keyAndValue[0])] = keyAndValue.Length > 1 ? Uri.UnescapeDataString(keyAndValue[1]) : string.Empty;
            }
            string fields;
            string[] asked = parameters.TryGetValue("fields", out fields) ? fields.Split(',') : new[] { "id", "first_name" };

            JsonObject answer;
            string ids;
            if (pathAndQuery[0] == "/me")
                answer = User(AccessToken.CurrentAccessToken.UserId, asked);
            else if (pathAndQuery[0] == "/me/friends")
                answer = new JsonObject { ["data"] = new JsonArray(LocalProfile.Friends.Keys.Select(id => (JsonNode)new JsonObject { ["id"] = id }).ToArray()) };
            else if (pathAndQuery[0] == "/" && parameters.TryGetValue("ids", out ids))
            {
                answer = new JsonObject();
                foreach (string id in ids.Split(',', StringSplitOptions.RemoveEmptyEntries).Distinct())
                    answer[id] = User(id, asked);
            }
            else
            {
                callback(Result.MakeError("Unknown path components: " + pathAndQuery[0]));
                return;
            }
            callback(new Result { RawResult = answer.ToJsonString(Options) });
        }

        // The asked fields of a user: id, first_name (when known), picture (its size as asked, e.g. picture.width(200)).
        static JsonObject User(string id, string[] fields)
        {
            var user = new JsonObject { ["id"] = id };
            string name = LocalProfile.NameOf(id);
            if (fields.Contains("first_name") && name != null)
                user["first_name"] = name;
            string picture = fields.FirstOrDefault(field => field.StartsWith("picture"));
            if (picture != null)
            {
                string size = string.Join("&", Regex.Matches(picture, @"\.(\w+)\((\w+)\)").Select(match => match.Groups[1].Value + "=" + match.Groups[2].Value));
                user["picture"] = new JsonObject { ["data"] = new JsonObject { ["url"] = "https://graph.facebook.com/" + id + "/picture?" + size } };
            }
            return user;
        }

        /// <summary>
        /// message, filters, excludeIds, maxRecipients, data and title are ignored and no dialog
        /// shows, while the SDK lets the user pick and confirm recipients in a dialog before it
        /// answers.
        /// </summary>
        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null,
            IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "",
            FacebookDelegate<IAppRequestResult> callback = null)
        {
            Result result = Result.MakeCancelled();
            if (IsLoggedIn)
            {
                var recipients = (to ?? LocalProfile.Friends.Keys).Select(id => (JsonNode)id).ToArray();
                var answer = new JsonObject { ["request"] = (++lastRequestId).ToString(), ["to"] = new JsonArray(recipients) };
                result = new Result { RawResult = answer.ToJsonString(Options) };
            }
            if (callback != null) callback(result);
        }
    }
}
