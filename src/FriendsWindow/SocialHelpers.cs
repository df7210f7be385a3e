using System.Collections.Generic;
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;

/// <summary> A friend's name and picture, from the server's record and the Facebook info the game fetched. </summary>
public static class SocialHelpers
{
    public const string TUTORIAL_NEIGHBOUR_ID = "-100";

    public static string GetUsername(JSONObject friend)
    {
        string facebookId = GetFacebookId(friend);
        JSONObject facebookInfo;
        if (facebookId != null && GameManager.instance.facebookInfo.TryGetValue(facebookId, out facebookInfo) && facebookInfo.HasField("first_name"))
            return facebookInfo["first_name"].str;

        if (friend.HasField("username") && !friend["username"].IsNull)
            return friend["username"].str;

        if (friend.HasField("id") && friend["id"].i.ToString() == TUTORIAL_NEIGHBOUR_ID)
            return LanguageManager.Instance.GetTextValue("tutorial_neighbour_name");

        return string.Empty;
    }

    // Sets the avatar's picture when it is loaded; else remembers the avatar under the Facebook id, to be filled later.
    public static void SetUserpic(JSONObject friend, GameObject avatar, Dictionary<string, List<GameObject>> unfilledPictures)
    {
        string facebookId = GetFacebookId(friend);
        if (facebookId == null)
            return;

        Sprite picture;
        if (GameManager.instance.facebookPictures.TryGetValue(facebookId, out picture))
        {
            avatar.GetComponent<Image>().sprite = picture;
            return;
        }

        if (!unfilledPictures.ContainsKey(facebookId))
            unfilledPictures.Add(facebookId, new List<GameObject>());
        unfilledPictures[facebookId].Add(avatar);
    }

    private static string GetFacebookId(JSONObject friend)
    {
        if (!friend.HasField("facebook_id") || friend["facebook_id"].IsNull)
            return null;
        return friend["facebook_id"].i.ToString();
    }
}
