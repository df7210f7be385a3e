/*
 * A notice shown when entering or leaving the dungeon. Init picks the text from a boolean payload,
 * and clears the opening and closing flags right after the base calls.
 */
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

public class DungeonVisitWindow : Window {

	Text windowText;

	private void Awake() {
		windowText = transform.Find("Text").GetComponent<Text>();
	}

	public override void Init(object payload, System.Action callback)
	{
		base.Init(payload, callback);
		bool visitDungeon = (bool)payload;
		// true selects the "to_dungeon" text; false selects "from_dungeon".
		windowText.text = LanguageManager.Instance.GetTextValue(visitDungeon ? "to_dungeon" : "from_dungeon");

		// Cleared after base.Init so the window is not treated as still opening.
		IsOpening = false;
	}

	public override void closeWindow(bool immediately = false) {
		base.closeWindow(immediately);

		// Cleared after the base close, so the window does not count as closing.
		IsClosing = false;
	}
}
