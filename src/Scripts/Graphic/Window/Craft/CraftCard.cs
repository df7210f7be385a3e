/*
 * A craft slot card that hands out its finished result on touch and offers finish and cancel
 * actions. Awake wires the optional actions panel and hides it. The pointer handlers run
 * takeCallback, and clear it when canTake allows. SetFree and SetPrice switch the finish button
 * between a free finish and a paid finish.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using SmartLocalization.Editor;
using SmartLocalization;

public class CraftCard : MonoBehaviour, IPointerEnterHandler, IPointerDownHandler {
	public UserCraft craft;
	public GameObject actionsPanel;
	public Button finishButton;
	public Button finishForAdButton;
	public Text speedUpLabel;
	public Image speedUpImage;
	public Text speedUpCost;
	public GameObject divider;
	public Button cancelButton;
	public Button closeActionsButton;
	public Button button;

	public Action takeCallback;
	public bool canTake;
	public CraftPanel panel;

	/// <summary>
	/// The card's picture, hidden once the result is taken.
	/// </summary>
	private GameObject icon;

	private void Awake() {
		Transform actionsTransform = transform.Find("ActionsPanel");
		// The actions panel is optional; without it, the panel fields keep whatever was set on the
		// component.
		if (actionsTransform) {
			actionsPanel = transform.Find("ActionsPanel").gameObject;
			finishButton = actionsPanel.transform.Find("GreenButton").GetComponent<Button>();
			finishForAdButton = actionsPanel.transform.Find("GreenButtonAd").GetComponent<Button>();
			speedUpCost = actionsPanel.transform.Find("GreenButton/Count").GetComponent<Text>();
			speedUpLabel = actionsPanel.transform.Find("GreenButton/Text").GetComponent<Text>();
			// The LocalizedText component is turned off and the label is filled in code, so that
			// SetFree and SetPrice can swap its text.
			speedUpLabel.GetComponent<LocalizedText>().enabled = false;
			speedUpLabel.text = LanguageManager.Instance.GetTextValue("craft_window_complete");
			speedUpImage = actionsPanel.transform.Find("GreenButton/Image").GetComponent<Image>();
			divider = actionsPanel.transform.Find("Divider").gameObject;
			cancelButton = actionsPanel.transform.Find("CancelButton").GetComponent<Button>();

			actionsPanel.SetActive(false);
		}

		icon = transform.Find("Image").gameObject;
		button = GetComponent<Button>();
	}

	public void OnPointerDown(PointerEventData eventData) {
		if (takeCallback != null) {
			takeCallback();
			// canTake is read after the callback runs, so the callback can decide it. When it is
			// true, the icon is hidden and the callback is cleared, and a second touch does
			// nothing.
			if (canTake) {
				icon.gameObject.SetActive(false);
				takeCallback = null;
			}
		}
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		// Entering the card only collects while the owning panel reports the mouse held down, so
		// dragging across several cards takes each of them once.
		if (takeCallback != null && panel != null && panel.mouseDown) {
			takeCallback();
			if (canTake) {
				icon.gameObject.SetActive(false);
				takeCallback = null;
			}
		}
	}

	public void ShowActionsPanel() {
		// The tutorial engine is processed after each toggle so it can react to the panel's new
		// state.
		actionsPanel.SetActive(true);
		GameManager.instance.TutorialEngine.Process();
	}

	public void HideActionsPanel() {
		actionsPanel.SetActive(false);
		GameManager.instance.TutorialEngine.Process();
	}

	public void SetFree() {
		// Hides the cost and currency image and sets the label to the free-finish text.
		speedUpCost.gameObject.SetActive(false);
		speedUpImage.gameObject.SetActive(false);
		speedUpLabel.text = LanguageManager.Instance.GetTextValue("general_finish_free");
	}

	public void SetPrice(int price) {
		// Turns the cost and image back on. The label is restored too, since SetFree may have
		// replaced it.
		speedUpCost.gameObject.SetActive(true);
		speedUpImage.gameObject.SetActive(true);
		speedUpCost.text = price.ToString();
		speedUpLabel.text = LanguageManager.Instance.GetTextValue("craft_window_complete");
	}
}
