/*
 * Shows a localized message chosen by an integer payload and clears the base window's opening and
 * closing flags itself.
 */
using UnityEngine;
using System;
using SmartLocalization;
using UnityEngine.UI;

public class FriendVisitWindow : Window {
	/// <summary>
	/// Payload values accepted by Init, each selecting one localization key.
	/// </summary>
	public const int TO_FRIEND = 1;
	public const int BACK_HOME = 2;
	public const int LOAD_FROM_SERVER = 3;

	private Text windowText;

	void Awake() {
		// Cached in Awake, so a child named "Text" must exist before Init writes to it.
		windowText = transform.Find("Text").GetComponent<Text>();
	}

	public override void Init(object payload, Action callback) {
		base.Init(payload, callback);

		// The payload must be a boxed int, or this unboxing cast throws.
		int showOption = (int)payload;

		string textKeyToLocalize = string.Empty;
		switch(showOption) {
			case TO_FRIEND:
				textKeyToLocalize = "visit_friend";
				break;
			case BACK_HOME:
				textKeyToLocalize = "comeback_home";
				break;
			case LOAD_FROM_SERVER:
				textKeyToLocalize = "settings_save_loading";
				break;
		}
		windowText.text = LanguageManager.Instance.GetTextValue(textKeyToLocalize);

		// Анимация окна делается анимацией тайминга
		IsOpening = false;
	}

	public override void closeWindow(bool immediately = false) {
		base.closeWindow(immediately);

		// Cleared after the base close, just as Init clears IsOpening.
		IsClosing = false;
	}
}
