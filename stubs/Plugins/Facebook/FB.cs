// Stands in for the Facebook SDK (Facebook.Unity), a sign-in service: FB.Init initialises, nobody is
// logged in, a login attempt and an app request come back cancelled, and the Graph API answers an
// error because no user is logged in.
using System;
using System.Collections.Generic;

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

    public class AccessToken
    {
        public string UserId { get; private set; }

        // Nobody is logged in.
        public static AccessToken CurrentAccessToken { get; private set; }
    }

    class Result : ILoginResult, IGraphResult, IAppRequestResult
    {
        public string Error { get; set; }
        public bool Cancelled { get; set; }
        public string RawResult { get; set; }
        public AccessToken AccessToken { get { return null; } }

        public static Result MakeCancelled()
        {
            return new Result { Cancelled = true, RawResult = "{\"cancelled\":true}" };
        }

        public static Result MakeError(string message)
        {
            string json = System.Text.Json.JsonSerializer.Serialize(message);
            return new Result { Error = message, RawResult = "{\"error\":{\"message\":" + json + ",\"type\":\"OAuthException\",\"code\":190}}" };
        }
    }

    public static class FB
    {
        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            if (onInitComplete != null) onInitComplete();
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            if (callback != null) callback(Result.MakeCancelled());
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            if (callback != null) callback(Result.MakeError("An active access token must be used to query information about the current user."));
        }

        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null,
            IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "",
            FacebookDelegate<IAppRequestResult> callback = null)
        {
            if (callback != null) callback(Result.MakeCancelled());
        }
    }
}
