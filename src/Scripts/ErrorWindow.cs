/*
 * A modal error window. Init fills its texts from an optional list of strings and pauses the
 * tutorial. Click runs the caller's callback and may then close the window. Closing resumes the
 * tutorial.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System;
using UnityEngine.SceneManagement;

public class ErrorWindow : Window
{
    private Action _callback;
    private bool shouldClose = true;

    public override void Init(object payload, Action callback)
    {
        base.Init(payload, callback);
        _callback = callback;
        // Entries are read by position: 0 header, 1 message, 2 button caption, 3 a Boolean.Parse
        // flag for whether Click closes. Any missing entry keeps the prefab's text. A payload that
        // is not a list leaves shouldClose as it was.
        if (payload is List<string>)
        {
            var data = payload as List<string>;
            if (data.Count > 0)
            {
                transform.Find("Header").GetComponent<Text>().text = data[0];
            }
            if (data.Count > 1)
            {
                transform.Find("Message").GetComponent<Text>().text = data[1];
            }
            if (data.Count > 2)
            {
                transform.Find("GreenButton/Text").GetComponent<Text>().text = data[2];
            }

            if (data.Count > 3 )
            {
                shouldClose = Boolean.Parse(data[3]);
            }
            else
            {
                shouldClose = true;
            }
        }
        // The caption is rebuilt before the button so the button's layout resizes to fit the new
        // text.
        LayoutRebuilder.ForceRebuildLayoutImmediate(transform.Find("GreenButton/Text") as RectTransform);
        LayoutRebuilder.ForceRebuildLayoutImmediate(transform.Find("GreenButton") as RectTransform);

	    if (GameManager.instance != null)
	    {
		    GameManager.instance.TutorialEngine.TutorialIsPaused = true;
		    TutorialBase.RemoveArrow();
		    GameManager.instance.GUI.HideTutorialPopup();
	    }
    }

    /// <summary>
    /// Left empty, so a tap outside the window does nothing.
    /// </summary>
    public override void emptySpaceTap()
    {

    }

    public void Click()
    {
        _callback();
        if (shouldClose)
        {
            // In the ResourceFetcher scene the window stays open even when shouldClose is true.
            if (SceneManager.GetActiveScene().name != "ResourceFetcher")
            {
                closeWindow(true);
            }
        }
    }

    public override void closeWindow(bool immediately = false)
    {
	    if (GameManager.instance != null)
	    {
		    GameManager.instance.TutorialEngine.TutorialIsPaused = false;
	    }
        // Always passes true, so the argument given to this override has no effect.
        base.closeWindow(true);
    }
}
