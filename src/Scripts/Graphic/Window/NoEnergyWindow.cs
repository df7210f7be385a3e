/*
 * Tells the player they lack energy, showing the amount held next to the amount needed. Both
 * numbers come from a list payload read in Init.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using SmartLocalization;

public class NoEnergyWindow : Window {
	private Text _haveCount;
	private Text _needCount;
	private Button _okButton;

	private void Awake() {
		_haveCount = transform.Find("F-energy/TextHave").GetComponent<Text>();
		_needCount = transform.Find("F-energy/TextNeed").GetComponent<Text>();
		_okButton = transform.Find("GreenButton").GetComponent<Button>();
	}

	public override void Init(object payload, System.Action callback) {
		base.Init(payload, callback);
		// The payload must be a List<int> of at least two entries, [have, need]; for example [3,
		// 10] shows 3 and 10. A shorter list makes the indexing throw.
		List<int> pair = (List<int>)payload;
		_haveCount.text = pair[0].ToString();
		_needCount.text = pair[1].ToString();
	}
}
