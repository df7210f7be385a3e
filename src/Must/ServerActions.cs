/*
 * Queues game-server calls and sends them one at a time through coroutines, retrying connection
 * failures and turning other failures into exceptions. Each public action method builds a
 * key/value list and passes a RequestObject to Add, which enqueues it and calls TryToSend.
 * TryToSend dequeues only when no response is pending, remembers the request in lastRequest and
 * starts a GET or POST coroutine. Both coroutines append shared default fields, set
 * waitForResponse and pass the finished UnityWebRequest to HandleResponse. On success
 * HandleResponse runs the caller's callback, clears the pending flag and sends the next queued
 * request, so requests are sent strictly in order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FyberPlugin;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.Networking;

using SmartLocalization;

using System.Globalization;

public class ServerActions : MonoBehaviour
{
    /// <summary>
    /// When true, SendSaveToServer drops the save: nothing is queued and the callback is never
    /// called.
    /// </summary>
    public bool sendSavePaused;
    /// <summary>
    /// True from the moment a coroutine starts its web request until HandleResponse is done with
    /// it. While it is set, TryToSend leaves the queue untouched, and retries keep it set, so
    /// queued requests wait behind a request being retried.
    /// </summary>
    private bool waitForResponse;
    /// <summary>
    /// The request most recently dequeued, which ResendLastOne sends again during connection
    /// retries. Its parameter list already holds the default fields after the first send.
    /// </summary>
    private RequestObject lastRequest;
    /// <summary>
    /// Time of the first failure in the current retry run, from Helpers.GetCurrentTime. Zero means
    /// no run is active; it is reset to zero on success and when retrying stops.
    /// </summary>
    private int firstResendTime;

    /// <summary>
    /// Requests wait here in call order; only TryToSend removes them.
    /// </summary>
    private Queue<RequestObject> requestQueue = new Queue<RequestObject>();

    /// <summary>
    /// One queued call: its HTTP method, the action name sent to the server, its fields and the
    /// callback that gets the response body on success.
    /// </summary>
    public class RequestObject
    {
        /// <summary>
        /// SendRequest starts a coroutine only for GET or POST. Any other requestType starts
        /// nothing and leaves waitForResponse false, so the queue waits for the next Add.
        /// </summary>
        public const int GET = 1;
        public const int POST = 2;
        public int requestType;
        public string name;
        /// <summary>
        /// May be null; the send coroutines then build a default list locally without storing it
        /// here.
        /// </summary>
        public List<KeyValuePair<string, string>> parameters;
        public Action<DownloadHandler> callback;

        public RequestObject(int requestType, string name, List<KeyValuePair<string, string>> parameters, Action<DownloadHandler> callback)
        {
            this.requestType = requestType;
            this.name = name;
            this.parameters = parameters;
            this.callback = callback;
        }
    }

    /// <summary>
    /// Set from Helpers.GetUnityTime by a send that finds it zero; HandleResponse measures
    /// RESPONSE_TIMEOUT against it.
    /// </summary>
    public int sendTime;




    public const string SERVER_1_NAME = "https://game-api.example/mobile_one/";
    public const string SERVER_2_NAME = "https://game-api.example/mobile_two/";

    public const string SERVER_TEST_NAME = "https://game-api.example/mobile_test/";

    public const string SERVER_FAIL_MESSAGE = "fail";

    /// <summary>
    /// Checked against GetUnityTime minus sendTime, and only when the error is a failed connection.
    /// </summary>
    public const int RESPONSE_TIMEOUT = 10; //seconds

    public const float RESEND_INTERVAL = 0.3f; //seconds

    /// <summary>
    /// Window, counted from firstResendTime, in which connection errors are retried every
    /// RESEND_INTERVAL.
    /// </summary>
    public const int TRY_RESEND_DURATION = 5; //seconds


    /// <summary> Determines what server should be used for requests. </summary>
    public static string GetServerMainUrl()
    {
        // A missing preference counts as 1. The value 2 selects the second server, and 3 selects
        // the test server only in a debug build. So 3 in a release build, or any other value such
        // as 0 or 4, falls through to server 1.
        int serverId = PlayerPrefs.GetInt("SuperFarm/Servers/ServerId", 1);

        // server 1
        if (serverId == 1)
            return SERVER_1_NAME;

        // server 2
        if (serverId == 2)
            return SERVER_2_NAME;

        // test server
        if (serverId == 3 && Debug.isDebugBuild)
            return SERVER_TEST_NAME;

        return SERVER_1_NAME;
    }

    public DownloadHandler downloadHandler;

    /// <summary>
    /// Like the other help and friend methods below, this only builds the field list and queues a
    /// GET. The callback runs later, after every earlier queued request has completed, and only if
    /// this request succeeds.
    /// </summary>
    public void AcceptReward(string friend_id, string object_type, string object_id, string object_sub_id, Action<DownloadHandler> callback)
    {
        List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>{
            new KeyValuePair<string, string>("friend_id", friend_id),
            new KeyValuePair<string, string>("object_type", object_type),
            new KeyValuePair<string, string>("object_id", object_id),
            new KeyValuePair<string, string>("object_sub_id", object_sub_id)
        };

        var request = new RequestObject(RequestObject.GET, "take_help_reward", parameters, callback);
        this.Add(request);
    }

    public void RemoveHelp(string friend_id, string object_type, string object_id, string object_sub_id, Action<DownloadHandler> callback)
    {
        var parameters = new List<KeyValuePair<string, string>>{
            new KeyValuePair<string, string>("friend_id", friend_id),
            new KeyValuePair<string, string>("object_type", object_type),
            new KeyValuePair<string, string>("object_id", object_id),
            new KeyValuePair<string, string>("object_sub_id", object_sub_id)
        };

        // remove help user
        var request = new RequestObject(RequestObject.GET, "remove_user_help", parameters, callback);
        this.Add(request);
    }

    public void AcceptHelp(string friend_id, string object_type, string object_id, string object_sub_id, Action<DownloadHandler> callback)
    {
        var parameters = new List<KeyValuePair<string, string>>{
            new KeyValuePair<string, string>("friend_id", friend_id),
            new KeyValuePair<string, string>("object_type", object_type),
            new KeyValuePair<string, string>("object_id", object_id),
            new KeyValuePair<string, string>("object_sub_id", object_sub_id)
        };

        // accept_user_help
        var request = new RequestObject(RequestObject.GET, "accept_user_help", parameters, callback);
        this.Add(request);
    }

    public void HelpUser(string friend_id, string object_type, string object_id, string object_sub_id, Action<DownloadHandler> callback)
    {
        var parameters = new List<KeyValuePair<string, string>>{
            new KeyValuePair<string, string>("friend_id", friend_id),
            new KeyValuePair<string, string>("object_type", object_type),
            new KeyValuePair<string, string>("object_id", object_id),
            new KeyValuePair<string, string>("object_sub_id", object_sub_id)
        };

        // help user
        var request = new RequestObject(RequestObject.GET, "help_user", parameters, callback);
        this.Add(request);
    }

    public void RequestHelp(string object_type, string object_id, string object_sub_id, Action<DownloadHandler> callback)
    {
        var parameters = new List<KeyValuePair<string, string>>{
            new KeyValuePair<string, string>("object_type", object_type),
            new KeyValuePair<string, string>("object_id", object_id),
            new KeyValuePair<string, string>("object_sub_id", object_sub_id)
        };

        // request help
        var request = new RequestObject(RequestObject.GET, "request_help", parameters, callback);
        this.Add(request);
    }

    /// <summary>
    /// userIds goes out as one escaped string, so any separator format inside it is left to the
    /// caller.
    /// </summary>
    public void GetHelpRequests(string userIds, Action<DownloadHandler> callback)
    {
        var parameters = new List<KeyValuePair<string, string>>{
            new KeyValuePair<string, string>("user_ids", userIds)
        };

        var request = new RequestObject(RequestObject.GET, "get_help_requests", parameters, callback);
        this.Add(request);
    }

    public void GetUserLocation(string friendId, Action<DownloadHandler> callback)
    {
        var parameters = new List<KeyValuePair<string, string>>{
            new KeyValuePair<string, string>("friend_id", friendId)
        };

        var request = new RequestObject(RequestObject.GET, "get_user_location", parameters, callback);
        this.Add(request);
    }

    public void AddFriend(string friendId, Action<DownloadHandler> callback)
    {
        var parameters = new List<KeyValuePair<string, string>>{
            new KeyValuePair<string, string>("friend_id", friendId)
        };

        var request = new RequestObject(RequestObject.GET, "add_friend", parameters, callback);
        this.Add(request);
    }

    public void RemoveFriend(string friendId, Action<DownloadHandler> callback)
    {
        var parameters = new List<KeyValuePair<string, string>>{
            new KeyValuePair<string, string>("friend_id", friendId)
        };

        var request = new RequestObject(RequestObject.GET, "remove_friend", parameters, callback);
        this.Add(request);
    }

    public void GetFriendsInformation(string friendsIds, Action<DownloadHandler> callback)
    {
        var parameters = new List<KeyValuePair<string, string>>{
            new KeyValuePair<string, string>("friends_ids", friendsIds)
        };

        var request = new RequestObject(RequestObject.GET, "get_friends", parameters, callback);
        this.Add(request);
    }

    public void SetFacebookId(string facebookId, Action<DownloadHandler> callback)
    {
        var parameters = new List<KeyValuePair<string, string>>{
            new KeyValuePair<string, string>("facebook_id", facebookId)
        };

        var request = new RequestObject(RequestObject.GET, "set_facebook_id", parameters, callback);
        this.Add(request);
    }

    /// <summary>
    /// When Facebook is initialized and logged in, the player's id, name and a 200 by 200 Graph API
    /// picture link are added. The default fields may add facebook_id a second time, and both pairs
    /// then go into the query string.
    /// </summary>
    public void PickSave(string saveName, Action<DownloadHandler> callback)
    {
        var parameters = new List<KeyValuePair<string, string>>{
            new KeyValuePair<string, string>("save_name", saveName)
        };

        if (FB.IsInitialized && FB.IsLoggedIn)
        {
            parameters.Add(new KeyValuePair<string, string>("facebook_id", AccessToken.CurrentAccessToken.UserId));
            parameters.Add(new KeyValuePair<string, string>("username", FacebookHelpers.UserName));
            parameters.Add(new KeyValuePair<string, string>("userpic", "https://graph.facebook.com/" + AccessToken.CurrentAccessToken.UserId + "/picture?width=200&height=200"));
        }

        var request = new RequestObject(RequestObject.GET, "pick_save", parameters, callback);
        this.Add(request);
    }

    public void GetVersions(Action<DownloadHandler> callback)
    {
        // Passes no fields, so the GET coroutine sends only the defaults and the action name.
        var request = new RequestObject(RequestObject.GET, "get_versions", null, callback);
        this.Add(request);
    }

    public void GetStartInformation(Action<DownloadHandler> callback)
    {
        var request = new RequestObject(RequestObject.GET, "get_configuration", null, callback);
        this.Add(request);
    }

    /// <summary>
    /// Uses POST, so the state string and the JSON of the system info go into the form body instead
    /// of the URL. GameManager.instance must be set, since its systemInfo is serialized here.
    /// </summary>
    public void SendSaveToServer(string savedState, Action<DownloadHandler> callback)
    {
        if (sendSavePaused)
            return;

        var parameters = new List<KeyValuePair<string, string>>{
            new KeyValuePair<string, string>("state", savedState),
            new KeyValuePair<string, string>("sys_info", JsonUtility.ToJson(GameManager.instance.gameState.systemInfo))
        };

        var request = new RequestObject(RequestObject.POST, "save_state", parameters, callback);
        this.Add(request);
    }

    /// <summary>
    /// Every public request method ends here. If nothing is pending the request leaves the queue at
    /// once; otherwise it waits until HandleResponse calls TryToSend.
    /// </summary>
    private void Add(RequestObject request)
    {
        requestQueue.Enqueue(request);
        TryToSend();
    }

    /// <summary>
    /// Called by Invoke from HandleResponse after RESEND_INTERVAL. It bypasses the queue and leaves
    /// waitForResponse true from the failed attempt.
    /// </summary>
    public void ResendLastOne()
    {
        if (lastRequest == null) return;

        this.SendRequest(lastRequest, true);
    }

    /// <summary>
    /// After a failure HandleResponse throws without calling this, so queued requests wait until
    /// the next Add or another call here.
    /// </summary>
    public void TryToSend()
    {
        if (requestQueue.Count == 0 || waitForResponse) return;

        var request = requestQueue.Dequeue();

        lastRequest = request;

        this.SendRequest(request);
    }

    private void SendRequest(RequestObject request, bool isResended = false)
    {
        switch (request.requestType)
        {
            case RequestObject.GET:
                StartCoroutine(SendGetRequest(request.name, request.parameters, request.callback, isResended));
                break;
            case RequestObject.POST:
                StartCoroutine(SendPostRequest(request.name, request.parameters, request.callback, isResended));
                break;
        }
    }

    /// <summary>
    /// Builds the URL by appending each pair as key=value. Values are URL-escaped and a null value
    /// becomes empty, while keys are used as given.
    /// </summary>
    protected IEnumerator SendGetRequest(string actionName, List<KeyValuePair<string, string>> parameters, Action<DownloadHandler> callback, bool isResended = false)
    {
        string getterString = GetServerMainUrl();

        // Defaults and the action field are added once per list: on a resend the list already
        // contains device, so nothing is duplicated. When parameters is null only a local list is
        // built, so a resend builds it again.
        if (!HasDefaulParams(parameters))
        {
            if (parameters == null)
                parameters = getDafaultParams();
            else
                parameters.AddRange(getDafaultParams());

            parameters.Add(new KeyValuePair<string, string>("action", actionName));
        }

        foreach (KeyValuePair<string, string> item in parameters)
        {
            // The URL equals the base only before the first pair, so that pair gets ? and the rest
            // get &, as in base?friend_id=7&device=...
            string separator = (getterString == GetServerMainUrl()) ? "?" : "&";

            getterString += separator;
            getterString += string.Format("{0}={1}", item.Key, item.Value != null ? WWW.EscapeURL(item.Value) : item.Value);
        }

        if (sendTime == 0)
        {
            sendTime = Helpers.GetUnityTime();
        }

        UnityWebRequest www = UnityWebRequest.Get(getterString);
        // Set before the yield and held across the frames the request takes.
        waitForResponse = true;

        yield return www.Send();

        this.HandleResponse(www, callback, isResended);
    }

    /// <summary>
    /// Unlike GET, the action name goes straight into the form and is never stored in the list, so
    /// a resend adds it to the new form without duplicating it.
    /// </summary>
    protected IEnumerator SendPostRequest(string actionName, List<KeyValuePair<string, string>> parameters, Action<DownloadHandler> callback, bool isResended = false)
    {
        if (!HasDefaulParams(parameters))
        {
            if (parameters == null)
                parameters = getDafaultParams();
            else
                parameters.AddRange(getDafaultParams());
        }

        WWWForm form = new WWWForm();

        // always add actionName as action
        form.AddField("action", actionName);

        // add incoming parameters
        foreach (KeyValuePair<string, string> keyValue in parameters)
            form.AddField(keyValue.Key, keyValue.Value);

        if (sendTime == 0)
        {
            sendTime = Helpers.GetUnityTime();
        }

        // Posts to the base URL chosen at this moment; the action travels only in the form.
        UnityWebRequest www = UnityWebRequest.Post(GetServerMainUrl(), form);
        waitForResponse = true;

        yield return www.Send();

        this.HandleResponse(www, callback, isResended);
    }

    /// <summary>
    /// A request fails when Unity reports an error or the body is exactly fail. Failures with one
    /// of the three connection messages are retried inside the retry window. Any other failure, and
    /// connection failures after the window, clear the retry state and throw, so the callback never
    /// runs for a failed request.
    /// </summary>
    private void HandleResponse(UnityWebRequest www, Action<DownloadHandler> callback, bool isResended = false)
    {
        if (www.isError || www.downloadHandler.text == SERVER_FAIL_MESSAGE)
        {
            if (firstResendTime == 0)
            {
                firstResendTime = Helpers.GetCurrentTime();
            }

            // With TRY_RESEND_DURATION 5, a first failure recorded at 100 means a failure at 104
            // schedules another attempt, while one at 105 does not. Returning here keeps
            // waitForResponse true so no queued request overtakes the retry.
            if (www.error == "Cannot resolve destination host" || www.error == "Unknown Error" || www.error == "Cannot connect to destination host")
            {
                if (Helpers.GetCurrentTime() - firstResendTime < TRY_RESEND_DURATION)
                {
                    Invoke("ResendLastOne", RESEND_INTERVAL);
                    return;
                }
            }

            // Reached when retrying is over or the error is not retryable. Clearing the flag lets
            // a later TryToSend proceed, but nothing here calls it.
            firstResendTime = 0;
            waitForResponse = false;

            Debug.Log("CRASH");

            if (www.error == "Unknown Error")
            {
                throw new Exception("Unknown Error");
            }

            if (www.error == "Cannot resolve destination host")
            {
                throw new Exception("Cannot resolve destination host");
            }

            // A connection failure counts as a timeout only when more than RESPONSE_TIMEOUT has
            // passed since sendTime. Otherwise it falls through to the last throw.
            if (www.error == "Cannot connect to destination host" && Helpers.GetUnityTime() - sendTime > RESPONSE_TIMEOUT)
            {
                throw new Exception("Response timeout");
            }

            // Reached for a fail body only when no earlier error message matched.
            if (www.downloadHandler.text == SERVER_FAIL_MESSAGE)
            {
                throw new Exception("Server failed");
            }

            if (www.error == "Failed to receive data")
            {
                throw new Exception("Failed to receive data");
            }

            // Any error text not matched above ends here.
            throw new Exception("No such error among processable");
        }

        // Reset before the callback, so a failure after this success starts a fresh retry window.
        firstResendTime = 0;

        // The callback runs while waitForResponse is still true, so requests it adds are only
        // queued. They are sent after it returns, in the order added, starting with the TryToSend
        // below.
        callback(www.downloadHandler);

        waitForResponse = false;

        TryToSend();
    }

    /// <summary>
    /// True as soon as any key is device or version, the first two fields getDafaultParams adds. A
    /// caller-supplied key with either name also makes the coroutines skip the defaults and, for
    /// GET, the action field.
    /// </summary>
    private static bool HasDefaulParams(List<KeyValuePair<string, string>> inputParameters)
    {
        if (inputParameters == null)
            return false;

        foreach (KeyValuePair<string, string> item in inputParameters)
        {
            string key = item.Key;
            if (key == "device" || key == "version")
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Device id, the number 5 as version, and a genuine flag are always added; the flag is 1 or 0,
    /// or -1 when the check is unavailable. The remaining fields are added only when their source
    /// exists, so the set of keys varies between requests.
    /// </summary>
    private static List<KeyValuePair<string, string>> getDafaultParams(List<KeyValuePair<string, string>> inputParameters = null)
    {
        List<KeyValuePair<string, string>> parameters = inputParameters != null ? inputParameters : new List<KeyValuePair<string, string>>();

        parameters.Add(new KeyValuePair<string, string>("device", DeviceIdentifier.DeviceId));
        parameters.Add(new KeyValuePair<string, string>("version", 5.ToString()));

        parameters.Add(new KeyValuePair<string, string>("genuine", Application.genuineCheckAvailable
            ? (Application.genuine ? "1" : "0")
            : "-1"));

        if (AppMetricaPush.Instance.Token != null)
        {
            parameters.Add(new KeyValuePair<string, string>("gcm_id", AppMetricaPush.Instance.Token));
        }

        // facebook_id needs Facebook initialized and logged in, plus an existing game state whose
        // FacebookIdIsSet is true. The null checks let this run before the game manager exists.
        if (FB.IsInitialized && FB.IsLoggedIn && GameManager.instance != null && GameManager.instance.alwaysMyGameState != null && GameManager.instance.alwaysMyGameState.FacebookIdIsSet)
        {
            parameters.Add(new KeyValuePair<string, string>("facebook_id", AccessToken.CurrentAccessToken.UserId));
        }

        // Numbers use the invariant culture, so any decimal point is written as a dot whatever the
        // device locale.
        if (GameManager.instance !=  null && GameManager.instance.alwaysMyGameState != null && GameManager.instance.alwaysMyGameState.isLoaded)
        {
            parameters.Add(new KeyValuePair<string, string>("pay_sum", GameManager.instance.alwaysMyGameState.PaySum.ToString(CultureInfo.InvariantCulture)));
            parameters.Add(new KeyValuePair<string, string>("exp", GameManager.instance.alwaysMyGameState.getItemCount(1).ToString(CultureInfo.InvariantCulture)));
            parameters.Add(new KeyValuePair<string, string>("money", GameManager.instance.alwaysMyGameState.getItemCount(2).ToString(CultureInfo.InvariantCulture)));
            parameters.Add(new KeyValuePair<string, string>("diamonds", GameManager.instance.alwaysMyGameState.getItemCount(3).ToString(CultureInfo.InvariantCulture)));
        }

        return parameters;
    }

}
