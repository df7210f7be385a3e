/*
 * A window asking the player to rate the app. The static CheckRateMeWindow schedules it through a
 * MainGUI coroutine only outside the tutorial, when the player has not opted out, when at least
 * one hero chest is taken and when a day has passed since the last postponement. "Yes" opens the
 * store and stops all later prompts. "No" postpones the prompt by a day and counts the cancel;
 * once the count reaches the "reteme_cancel_times" setting, the button reads "never" and the next
 * press stops all prompts.
 */
using UnityEngine;
using System;
using System.Linq;
using SmartLocalization;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class RateMeWindow : Window
{
    private GameObject _buttonYes;
    private GameObject _buttonNo;

    void Awake()
    {
        _buttonYes = transform.Find("Bubble/GreenYes").gameObject;
        _buttonNo = transform.Find("Bubble/GreenNo").gameObject;
    }

    public override void Init(object payload, System.Action callback) {
        base.Init(payload, callback);
        // The threshold is a configuration string converted to int. With a value of 2, the "No"
        // label becomes "never" after two cancels.
        if (GameManager.instance.gameState.RateMeCanceledTimes >= Convert.ToInt32(GameConfiguration.GetCustomVariable("reteme_cancel_times")))
        {
             _buttonNo.transform.Find("TextShow").GetComponent<Text>().text = LanguageManager.Instance.GetTextValue("rate_me_never");
        }
    }

    public static void CheckRateMeWindow()
    {
        //На время проходжения туториала не показываем
        if (GameManager.instance.TutorialIsActive)
        {    
            return;
        }
        //Если не нужно показывать
        if (GameManager.instance.gameState.RateMeDontShow)
        {
            return;
        }
        // Обычная инициализация
        int curTime = Helpers.GetCurrentTime();
        // For example, a RateMeLastTime of 1000 makes the window eligible again from 1000 +
        // SECONDS_IN_DAY onward, provided at least one chest has is_taken set.
        if (GameManager.instance.gameState.heroChests.list.Count(chest => chest.is_taken) > 0 && curTime >= GameManager.instance.gameState.RateMeLastTime + GameConfiguration.SECONDS_IN_DAY)
        {
            // The coroutine is started by name, so the string must match a coroutine method on
            // MainGUI.
            GameManager.instance.GUI.GetComponent<MainGUI>().StartCoroutine("ScheduleRateMeWindow");
        }
    }

    public void RateMeYes()
    {
        OpenMarketHelper.OpenApp();
        GameManager.instance.gameState.RateMeDontShow = true;
        closeWindow(false);
    }


    public void RateMeNever()
    {
        //первый клик просто закрывает окно
        if (GameManager.instance.gameState.RateMeCanceledTimes >= Convert.ToInt32(GameConfiguration.GetCustomVariable("reteme_cancel_times")))
        {
            GameManager.instance.gameState.RateMeDontShow = true;
            closeWindow(false);
        }
        else
        {
            // Storing the current time here postpones the next prompt by a day through the check
            // in CheckRateMeWindow.
            GameManager.instance.gameState.RateMeLastTime = Helpers.GetCurrentTime();
            GameManager.instance.gameState.RateMeCanceledTimes = GameManager.instance.gameState.RateMeCanceledTimes + 1;
            closeWindow(false);
        }



    }
}
