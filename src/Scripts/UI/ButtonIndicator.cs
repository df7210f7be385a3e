/*
 * Shows a badge on a button: a red, green or no background plus one content child (alert, check or
 * number). setState switches those children on or off, or hides the whole badge when a number
 * badge would show zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonIndicator : MonoBehaviour {

	public const int STATE_RED = 0;
	public const int STATE_GREEN = 1;
	public const int STATE_DISABLED = 2;

	public const int CONTENT_STATE_ALERT = 0;
	public const int CONTENT_STATE_CHECK = 1;
	public const int CONTENT_STATE_NUMBER = 2;		

	/// <summary>
	/// Enum values reuse the content constants, so DisappearedOnRead and TriggeredOnCount share the
	/// same value.
	/// </summary>
	public enum IndicatorType { Timer = CONTENT_STATE_CHECK, DisappearedOnRead = CONTENT_STATE_NUMBER, TriggeredOnCount = CONTENT_STATE_NUMBER }

	public static class IndicatorState { public const int NEW = CONTENT_STATE_NUMBER; }

	public GameObject backgroundRed;
	public GameObject backgroundGreen;
	public GameObject contentAlert;
	public GameObject contentCheck;
	public GameObject contentNumber;

	public void setState(int colorState, int contentState, int number = 1)
	{		
		// A zero count hides the badge entirely, except in the disabled state, where the badge
		// stays active with every child hidden.
		if(contentState == CONTENT_STATE_NUMBER && number == 0 && colorState != STATE_DISABLED)
		{
			gameObject.SetActive(false);
			return;
		}

		gameObject.SetActive(true);

		if(colorState == STATE_RED)
		{
			backgroundRed.SetActive(true);
			backgroundGreen.SetActive(false);
		}
		else if (colorState == STATE_GREEN)
		{
			backgroundRed.SetActive(false);
			backgroundGreen.SetActive(true);
		}
		else
		{
			// The disabled state also clears the content, and the content block below is skipped.
			backgroundRed.SetActive(false);
			backgroundGreen.SetActive(false);
			contentAlert.SetActive(false);
			contentCheck.SetActive(false);
			contentNumber.SetActive(false);
		}

		if (colorState != STATE_DISABLED) 
		{
			if(contentState == CONTENT_STATE_ALERT)
			{
				contentAlert.SetActive(true);
				contentCheck.SetActive(false);
				contentNumber.SetActive(false);
			}
			else if(contentState == CONTENT_STATE_CHECK)
			{
				contentAlert.SetActive(false);
				contentCheck.SetActive(true);
				contentNumber.SetActive(false);
			}
			else
			{
				// Any content state other than alert or check falls through to the number display.
				contentAlert.SetActive(false);
				contentCheck.SetActive(false);
				contentNumber.SetActive(true);
				contentNumber.GetComponent<Text>().text = number.ToString();
			}
		}
	}
}
