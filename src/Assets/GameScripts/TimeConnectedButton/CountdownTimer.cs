/*
 * Drives a Text countdown toward an absolute finalTime compared with Helpers.GetCurrentTime. Each
 * frame it redraws the remaining time, and the speed-up cost when a price label exists, but only
 * when the current time value has changed; it then forces layout rebuilds and calls
 * updateCallback. Once the time is reached it invokes callback and sets finalTime back to -1.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using SmartLocalization;

public class CountdownTimer : MonoBehaviour
{
    /// <summary>
    /// The value -1 means idle; Update does nothing until a caller assigns an end time.
    /// </summary>
    [HideInInspector]
    public int finalTime = -1;

    public List<GameObject> contentSizeFitters;
    public GameObject speedUpPrice;

    public UnityEvent callback;
    public Action updateCallback;

    private Text _timeLabel;
    private Text _priceLabel;
    private int _previousTime;

    /// <summary>
    /// The time label must be a Text on this same GameObject; the price label exists only when
    /// speedUpPrice is assigned.
    /// </summary>
    void Awake ()
    {
        this._timeLabel = this.GetComponent<Text>();
        this._priceLabel = this.speedUpPrice == null ? null : this.speedUpPrice.GetComponent<Text>();
    }

    void Update ()
    {
        if (this.finalTime == -1) {
            return;
        }

		int currentTime = Helpers.GetCurrentTime ();

		// finalTime is reset to -1 only when callback is non-null; with no callback this branch
		// runs again on each frame.
		if (currentTime >= this.finalTime)
		{
			if (this.callback != null)
			{
				this.callback.Invoke ();

				this.finalTime = -1;
			}
		}
		else if (currentTime != this._previousTime)
        {
            // Tracking the last time value limits redraws to once per change; with finalTime 100
            // and a current time of 40, the label and the price both use 60 seconds.
            this._previousTime = currentTime;
            this._timeLabel.text = Helpers.SecondsToHHMMSS(this.finalTime - currentTime);

            if(this._priceLabel != null)
            {
                this._priceLabel.text = Helpers.GetSpeedUpCost(this.finalTime - currentTime).ToString();
            }

            // Each listed object is rebuilt at once, so size-fitted layouts match the new text in
            // the same frame.
            for (int i = 0; i < contentSizeFitters.Count; i++)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(contentSizeFitters[i].transform as RectTransform);
            }

            if(this.updateCallback != null)
            {
                this.updateCallback();
            }
        }
    }
}
