using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using System;
using Facebook.Unity;

// The Facebook account being connected is linked to another save on the server (FacebookHelpers.SetFacebookId hands
// over the server's answer): the player keeps this device's farm or the account's, and the account is linked to it.
public class SavingsWindow : Window
{
    private Action _callback;
    private string _accountSave;

    public override void Init(object payload, Action callback)
    {
        base.Init(payload, callback);
        _callback = callback;
        _accountSave = (payload as JSONObject)["save"].str;

        ShowProgress("DeviceSave", GameManager.instance.alwaysMyGameState);
        ShowProgress("AccountSave", new GameState(_accountSave));
    }

    private void ShowProgress(string panel, GameState state)
    {
        transform.Find(panel + "/Level").GetComponent<Text>().text = state.getUserLevel().ToString();
        transform.Find(panel + "/Coins").GetComponent<Text>().text = state.getItemCount(ItemConfiguration.ITEM_MONEY).ToString();
        transform.Find(panel + "/Crystals").GetComponent<Text>().text = state.getItemCount(ItemConfiguration.ITEM_DIAMONDS).ToString();
    }

    public override void emptySpaceTap()
    {

    }

    public void KeepDeviceSave()
    {
        Keep(false);
    }

    // The account's farm is loaded as the game loads a save, and the map is built again from it.
    public void KeepAccountSave()
    {
        Keep(true);
    }

    private void Keep(bool accountSave)
    {
        closeWindow(true);
        if (accountSave)
        {
            GameManager.instance.LoadGameState(_accountSave);
        }

        GameManager.instance.ServerActions.PickSave(DeviceIdentifier.DeviceId, delegate(DownloadHandler handler)
        {
            GameManager.instance.alwaysMyGameState.FacebookIdIsSet = true;
            SaveHolder.instance.UserFBId = Convert.ToInt64(AccessToken.CurrentAccessToken.UserId);
            _callback();
            GameManager.instance.alwaysMyGameState.FacebookIdEverSet = true;
            GameManager.instance.alwaysMyGameState.saveGameState();

            if (accountSave)
            {
                GameManager.instance.InitializationIsDone = false;
                SceneManager.LoadScene("UserLocation");
            }
        });
    }
}
