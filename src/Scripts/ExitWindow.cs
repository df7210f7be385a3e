using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System;

// A question with the action to confirm: leaving the game (GameManager, the back key), sending a UFO not full (EventWindow)
public class ExitWindow : Window
{
    private Action _callback;

    public override void Init(object payload, Action callback)
    {
        base.Init(payload, callback);
        _callback = callback;
        var data = payload as List<string>;
        transform.Find("Header").GetComponent<Text>().text = data[0];
        transform.Find("GreenButton/Text").GetComponent<Text>().text = data[1];
        transform.Find("RedButton/Text").GetComponent<Text>().text = data[2];
    }

    // the green button
    public void Confirm()
    {
        closeWindow(true);
        _callback();
    }

    // the red button
    public void Cancel()
    {
        closeWindow(true);
    }
}
