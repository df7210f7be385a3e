/*
 * Shows a prize building's localized name and icon. Awake caches both widgets, and Init fills them
 * from the building whose id is passed as payload.
 */
using UnityEngine;
using UnityEngine.UI;

public class CollectionPrizeWindow : Window {
	private Text _prizeName;
	private Image _prizeImage;

	private void Awake() {
		_prizeName = transform.Find("PrizeName").GetComponent<Text>();
		_prizeImage = transform.Find("PrizeCircle/PrizeIcon").GetComponent<Image>();
	}

	public override void Init(object payload, System.Action callback)
	{
		base.Init(payload, callback);
		// The payload must be a boxed int building id; any other type makes the cast throw.
		int buildingId = (int)payload;
		BuildingConfiguration building = GameConfiguration.GetBuilding(buildingId);
		_prizeName.text = SmartLocalization.LanguageManager.Instance.GetTextValue(building.name);
		_prizeImage.sprite = GameManager.instance.GetImage(building.IconName);
	}
}
