/*
 * A Unity component whose public methods each run one game action: granting experience, coins or
 * diamonds, finishing every tutorial, resetting the typhoon timer, scheduling a notification, or
 * wiping the save. The reset path goes from resetGame to the resetSave coroutine. That coroutine
 * deletes the local save file, sets the GameManager reset flag, sends a delete request to the
 * server and then quits the application. The other methods act directly on the shared GameManager
 * state.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using SmartLocalization;

public class ResetScript : MonoBehaviour
{
    /// <summary>
    /// Set on the first reset and never cleared, so repeated calls (for example, double taps) start
    /// only one coroutine; the application quits at the end anyway.
    /// </summary>
    private bool _isResetting = false;

    public void resetGame()
    {
        if (_isResetting)
        {
            return;
        }

        _isResetting = true;

        // The coroutine is started by its string name, so renaming resetSave without updating this
        // literal breaks the reset.
        this.StartCoroutine("resetSave");
    }

    private IEnumerator resetSave()
    {
        Debug.Log("Reset game");

        // Get save name
        string fullSaveName = Application.persistentDataPath + "/gameState.save";

        // If file with save exists, delete him locally
        if (File.Exists(fullSaveName))
        {
            Debug.Log("Save has been deleted");
            File.Delete(fullSaveName);
        }

        // Request delete save
        GameManager.instance.reset = true;

        List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>
        {
            new KeyValuePair<string, string>("device", DeviceIdentifier.DeviceId),
            new KeyValuePair<string, string>("version", 5.ToString()),
            new KeyValuePair<string, string>("action", "delete_save"),
        };

        string getterString = ServerActions.GetServerMainUrl();

        foreach (KeyValuePair<string, string> item in parameters)
        {
            // Only the first parameter sees the string still equal to the base URL, so it gets "?"
            // and each later one gets "&", giving base?device=…&version=5&action=delete_save.
            string separator = (getterString == ServerActions.GetServerMainUrl()) ? "?" : "&";

            getterString += separator;
            getterString += string.Format("{0}={1}", item.Key, item.Value);
        }

        UnityWebRequest www = UnityWebRequest.Get(getterString);

        // Waits for the request to finish, but the response is never inspected; the quit below
        // runs whether the server call succeeded or not.
        yield return www.Send();

        Application.Quit();
    }

    public void skipTutorial()
    {
        Debug.Log("Skip tutorial");

        GameManager.instance.TutorialEngine.FinishAllTutorials();
    }

    public void Plus1Level()
    {
        int currentLevel = GameManager.instance.gameState.getUserLevel();

        // Grants exactly the experience missing to reach the next level's threshold. For example,
        // at level 3 with a threshold of 500 for level 4 and 320 experience held, it grants 180.
        // This needs an entry for currentLevel + 1.
        int needExp = GameConfiguration.levels.dict[currentLevel + 1].exp - GameManager.instance.gameState.getItemCount(ItemConfiguration.ITEM_EXP);

        List<UserOrderResult> rewards = new List<UserOrderResult>
        {
            new UserOrderResult { item_id = ItemConfiguration.ITEM_EXP, item_count = needExp }
        };

        GameManager.instance.gameState.AddItems(rewards);
        FlyingIcon.AnimateIcons(rewards, GameManager.instance.GUI.normalMode.transform);
    }

    public void Plus5Level()
    {
        int currentLevel = GameManager.instance.gameState.getUserLevel();

        // Same calculation as Plus1Level, but aimed at the threshold five levels up, which must
        // exist in the level table.
        int needExp = GameConfiguration.levels.dict[currentLevel + 5].exp - GameManager.instance.gameState.getItemCount(ItemConfiguration.ITEM_EXP);

        List<UserOrderResult> rewards = new List<UserOrderResult>
        {
            new UserOrderResult { item_id = ItemConfiguration.ITEM_EXP, item_count = needExp }
        };

        GameManager.instance.gameState.AddItems(rewards);
        FlyingIcon.AnimateIcons(rewards, GameManager.instance.GUI.normalMode.transform);
    }

    public void PlusCoins()
    {
        List<UserOrderResult> rewards = new List<UserOrderResult>
        {
            new UserOrderResult { item_id = ItemConfiguration.ITEM_MONEY, item_count = 5000 }
        };

        GameManager.instance.gameState.AddItems(rewards);
        FlyingIcon.AnimateIcons(rewards, GameManager.instance.GUI.normalMode.transform);
    }

    public void PlusDiamonds()
    {
        List<UserOrderResult> rewards = new List<UserOrderResult>
        {
            new UserOrderResult { item_id = ItemConfiguration.ITEM_DIAMONDS, item_count = 100 }
        };

        GameManager.instance.gameState.AddItems(rewards);
        FlyingIcon.AnimateIcons(rewards, GameManager.instance.GUI.normalMode.transform);
    }

    public void SpeedUpTyphoon()
    {
        GameManager.instance.gameState.typhoonTimer = Helpers.GetCurrentTime();
    }

    public void SendNotification()
    {
        NotificationHelper.CreateNotification(LanguageManager.Instance.GetTextValue("notification_title"),
                LanguageManager.Instance.GetTextValue("notification_return_day1"),
                Helpers.GetCurrentTime() + 20
            );
    }
}
