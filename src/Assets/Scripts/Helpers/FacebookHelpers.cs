/*
 * Links the player's game account to Facebook and reports when the attempt ends. Connect logs in
 * with read permissions if needed, then fetches friends, then GetMyInfo reads the first name, then
 * SetFacebookId registers the Facebook user id with the game server. The server reply decides the
 * next step: either the player chooses in SavingsWindow, or the device's save is picked and the
 * link is marked as set. The FacebookIdIsSet and FacebookIdEverSet flags, UserName and the
 * server's sendSavePaused switch are shared across these asynchronous callbacks.
 */
using System.Collections.Generic;
using System;
using Facebook.Unity;
using UnityEngine;

public static class FacebookHelpers
{
    /// <summary>
    /// Holds the first name from the Graph reply. It stays empty until a reply contains first_name
    /// and is never cleared here.
    /// </summary>
    public static string UserName = string.Empty;

    /// <summary>
    /// With the SDK initialized, this is the exact negation of IsConnected, so being logged in
    /// without a recorded link still allows reconnecting. With the SDK uninitialized, both methods
    /// return false.
    /// </summary>
    public static bool CanConnect()
    {
        return FB.IsInitialized && (!FB.IsLoggedIn || !GameManager.instance.alwaysMyGameState.FacebookIdIsSet);
    }

    public static bool IsConnected()
    {
        return FB.IsInitialized && FB.IsLoggedIn && GameManager.instance.alwaysMyGameState.FacebookIdIsSet;
    }

    /// <summary>
    /// When CanConnect is false nothing happens and neither callback runs. beforeConnect runs
    /// synchronously; afterConnect runs later from an asynchronous callback.
    /// </summary>
    public static void Connect(Action beforeConnect, Action afterConnect)
    {
        if (CanConnect())
        {
            // The flag is cleared before anything else, so IsConnected reports false while linking
            // is under way. Only the PickSave path sets it back to true.
            GameManager.instance.alwaysMyGameState.FacebookIdIsSet = false;
            beforeConnect();

            // Stops the game from sending saves to the server while the account is being switched.
            // Every branch that ends this flow resets the switch before calling afterConnect.
            GameManager.instance.ServerActions.sendSavePaused = true;

            if (!FB.IsLoggedIn)
            {
                var perms = new List<string>() { "public_profile", "email", "user_friends" };
                // The login result object is ignored. Success is judged by re-checking
                // FB.IsLoggedIn after the friend fetch, which also runs when the login was
                // cancelled or failed.
                FB.LogInWithReadPermissions(perms, delegate (ILoginResult result)
                                                   {
                                                       GameManager.instance.GetFriends(delegate
                                                               {
                                                                   if (FB.IsLoggedIn)
                                                                   {
                                                                       GetMyInfo(afterConnect);
                                                                   }
                                                                   else
                                                                   {
                                                                       // The login did not complete, so the pause is lifted
                                                                       // and the caller is told the flow has ended while
                                                                       // FacebookIdIsSet stays false.
                                                                       GameManager.instance.ServerActions.sendSavePaused = false;
                                                                       afterConnect();
                                                                   }
                                                               }, true);
                                                   });
            }
            else
                GetMyInfo(afterConnect);
        }
    }

    public static void GetMyInfo(Action afterConnect)
    {
        // The social login is tracked on each call made while no link has ever succeeded, before
        // the server has confirmed anything.
        if (!GameManager.instance.alwaysMyGameState.FacebookIdEverSet)
        {
            AnalyticsProcessor.TrackSocialLogin("FB");
        }

        // SetFacebookId runs whether or not the reply contains first_name, so a missing name only
        // leaves UserName unchanged.
        FB.API("/me?fields=id,first_name", HttpMethod.GET, delegate(IGraphResult result)
                   {
                       JSONObject _jObject = new JSONObject(result.RawResult);
                       if (_jObject.HasField("first_name"))
                       {
                           UserName = _jObject["first_name"].str;
                       }
                       SetFacebookId(afterConnect);
                   });
    }

    public static void SetFacebookId(Action afterConnect)
    {
        // Any reply text other than "ok" is parsed as JSON and handed to SavingsWindow. The rest
        // of the flow waits until that window invokes its callback.
        GameManager.instance.ServerActions.SetFacebookId(AccessToken.CurrentAccessToken.UserId, delegate(UnityEngine.Networking.DownloadHandler downloadHandler)
                                                         {
                                                             if (downloadHandler.text != "ok")
                                                             {
                                                                 var jObject = new JSONObject(downloadHandler.text);
                                                                 GameManager.instance.GUI.showWindow("SavingsWindow", jObject, delegate ()
                                                                         {
                                                                             GameManager.instance.ServerActions.sendSavePaused = false;
                                                                             // Grants a one-off reward of 5 diamonds if no link
                                                                             // has ever succeeded. This branch leaves
                                                                             // FacebookIdIsSet and FacebookIdEverSet unchanged.
                                                                             if (!GameManager.instance.alwaysMyGameState.FacebookIdEverSet)
                                                                             {
                                                                                 var items = new List<UserOrderResult> { new UserOrderResult { item_id = (int)ItemType.Diamond, item_count = 5 } };
                                                                                 GameManager.instance.alwaysMyGameState.AddItems(items, "Unknown");
                                                                                 FlyingIcon.AnimateIcons(items, GameManager.instance.GUI.normalMode.transform);
                                                                             }
                                                                             afterConnect();
                                                                         });
                                                             }
                                                             else
                                                             {
                                                                 // For an "ok" reply, the server is asked to keep the
                                                                 // save belonging to this device's identifier.
                                                                 GameManager.instance.ServerActions.PickSave(
                                                                     DeviceIdentifier.DeviceId, delegate(UnityEngine.Networking.DownloadHandler handler)
                                                                         {
                                                                             GameManager.instance.alwaysMyGameState.FacebookIdIsSet = true;
                                                                             // The Facebook user id string is stored as a 64-bit
                                                                             // number; for example, "1234" becomes 1234.
                                                                             SaveHolder.instance.UserFBId = Convert.ToInt64(AccessToken.CurrentAccessToken.UserId);
                                                                             GameManager.instance.ServerActions.sendSavePaused = false;
                                                                             if (!GameManager.instance.alwaysMyGameState.FacebookIdEverSet)
                                                                             {
                                                                                 var items = new List<UserOrderResult> { new UserOrderResult { item_id = (int)ItemType.Diamond, item_count = 5 } };
                                                                                 GameManager.instance.alwaysMyGameState.AddItems(items, "Unknown");
                                                                                 FlyingIcon.AnimateIcons(items, GameManager.instance.GUI.normalMode.transform);
                                                                             }
                                                                             // This is set only after the reward check, so the 5
                                                                             // diamonds are granted on the first successful pick
                                                                             // and skipped on later links.
                                                                             GameManager.instance.alwaysMyGameState.FacebookIdEverSet = true;

                                                                             afterConnect();
                                                                         });
                                                             }
                                                         });
    }
}
