/*
 * Shows one collected item: its name, description and icon, plus a caption of the item's region
 * and room. Awake caches the child widgets by path. Init then fills them from the
 * ItemConfiguration passed as payload, looking up the room that holds the item.
 */
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

public class CollectionItemWindow : Window {
	private Text _continentCollectionName;
	private Text _itemName;
	private Text _itemDescription;
	private Text _date;
	private Image _itemImage;

	private void Awake() {
		_continentCollectionName = transform.Find("ContinentCollectionName").GetComponent<Text>();
		_itemName = transform.Find("ItemName").GetComponent<Text>();
		_itemDescription = transform.Find("ItemDescription").GetComponent<Text>();
		_itemImage = transform.Find("Image").GetComponent<Image>();
		_date = transform.Find("Image/Date").GetComponent<Text>();
		// The date label is hidden once here, and Init leaves it as it is.
		_date.gameObject.SetActive(false);
	}

	public override void Init(object payload, System.Action callback)
	{
		base.Init(payload, callback);
		ItemConfiguration item = (ItemConfiguration)payload;
		// The item id picks its room id, and that id picks the room config, whose Region and name
		// build the caption.
		int roomId = GameConfiguration.GetRoomForItem(item.id);
		RoomConfiguration room = GameConfiguration.GetRoom(roomId);

		_itemName.text = GameConfiguration.GetTranslation(item.name);
		_itemDescription.text = GameConfiguration.GetTranslation(item.description);
		_itemImage.sprite = GameManager.instance.GetImage(item.IconName);

		// Gives "Region, Room": the region's localization key comes from Region.regionsNameKeys
		// indexed by room.Region, and the room name goes through GetTranslation.
		_continentCollectionName.text = string.Format("{0}, {1}", 
			LanguageManager.Instance.GetTextValue(Region.regionsNameKeys[room.Region]),
			GameConfiguration.GetTranslation(room.name));
	}
}
