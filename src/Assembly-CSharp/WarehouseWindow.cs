/*
 * A window that lists warehouse items by category tab, shows how full the warehouse is, and lets
 * the player sell part of a stack for money. Awake caches children by path and hides the template
 * item and shelf that RedrawItems clones. Init selects the All tab on first open and draws items,
 * capacity and the upgrade indicator. Clicking an item places the sell panel beside it, the plus
 * and minus buttons change _sellingCount, and Sell pays out, removes the items and redraws.
 * IncreaseCapacity opens an upgrade window for the first warehouse building and, once it succeeds,
 * moves that building to the next configuration id.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;
using System;
using DG.Tweening;
using UnityEngine.EventSystems;
using SmartLocalization;

public class WarehouseWindow : Window
{
	/// <summary>
	/// Taken in Awake from tab buttons 1 and 2, so those buttons' initial sprites must be the
	/// selected and deselected looks.
	/// </summary>
	private Sprite _selectedTabSprite;
	private Sprite _deselectedTabSprite;
	private GameObject _scrollRect;
	private GameObject _itemsContainer;
	private GameObject _shelvesContainer;
	private GameObject _exampleItem;
	private GameObject _exampleShelf;
	private GameObject _capacityProgress;
	private GameObject _capacityProgressFiller;
	private GameObject _capacityLabel;
	private GameObject _sellPanel;
	private GameObject _tabName;
	private GameObject _indicator;
	private List<Button> _tabs = new List<Button> ();

	/// <summary>
	/// -1 means no tab chosen yet; Init replaces it with TabIndexAll, so a later Init keeps the
	/// last tab.
	/// </summary>
	private int _currentlySelectedTab = -1;
	private GameObject _currentlySelectedItem;
	private ItemConfiguration _currentlySelectedItemConfiguration;
	/// <summary>
	/// Units to sell; the buttons keep it between 1 and the held count.
	/// </summary>
	private int _sellingCount;
	/// <summary>
	/// Tab indexes are 1-based to match the StorageTabButton1..4 order, and they are passed to
	/// GetWarehouseItems as the category filter.
	/// </summary>
	public const int TabIndexAll = 1;
	public const int TabIndexCrops = 2;
	public const int TabIndexProducts = 3;
	public const int TabIndexMaterials = 4;

	private void Awake ()
	{
		_scrollRect = transform.Find ("ScrollView").gameObject;
		_itemsContainer = transform.Find ("ScrollView/Viewport/Content/IconsGrid").gameObject;
		_shelvesContainer = transform.Find ("ScrollView/Viewport/Content/ShelfsGrid").gameObject;
		_exampleItem = transform.Find ("ScrollView/Viewport/Content/IconsGrid/Item").gameObject;
		// Templates stay inactive; RedrawItems clones them and activates only the copies.
		_exampleItem.SetActive (false);
		_exampleShelf = transform.Find ("ScrollView/Viewport/Content/ShelfsGrid/Image").gameObject;
		_exampleShelf.SetActive (false);
		for (var i = 1; i <= 4; i++) {
			var tabButton = transform.Find ("StorageTabs/StorageTabButton" + i).GetComponent<Button> ();
			_tabs.Add (tabButton);
			if (i == 1)
				_selectedTabSprite = tabButton.image.sprite;
			else if (i == 2)
				_deselectedTabSprite = tabButton.image.sprite;
			// Copies the loop variable so each listener keeps its own tab number instead of the
			// shared i, which ends at 5.
			var index = i;
			tabButton.onClick.AddListener (() => SwitchTab (index));
		}
		_capacityProgress = transform.Find ("StorageProgress").gameObject;
		_capacityProgressFiller = transform.Find ("StorageProgress/Mask").gameObject;
		_capacityLabel = transform.Find ("StorageProgress/Label").gameObject;
		_sellPanel = transform.Find ("SellPanel").gameObject;
		_sellPanel.SetActive (false);
		_tabName = transform.Find ("ScrollView/Viewport/Content/Header").gameObject;
		_indicator = transform.Find ("GreenButtonBig/Indicator").gameObject;

		// Any scroll hides the sell panel, since it was placed at the item's position at click
		// time.
		_scrollRect.GetComponent<ScrollRect> ().onValueChanged.AddListener ((Vector2 value) => {
			_sellPanel.SetActive(false);
		});
	}

	private void Update ()
	{
		// Hides the panel when no item is chosen, nothing is selected, or the selection lies
		// outside both the chosen item (matched by name) and the sell panel.
		if (_currentlySelectedItem == null || EventSystem.current.currentSelectedGameObject == null ||
		    (
		     (EventSystem.current.currentSelectedGameObject != null &&
		      !Helpers.HasParentWithNameWhichContains (EventSystem.current.currentSelectedGameObject, _currentlySelectedItem.name, true) &&
		      !Helpers.HasParentWithNameWhichContains (EventSystem.current.currentSelectedGameObject, "SellPanel", true)))) {
			if (_sellPanel.activeSelf)
				GameManager.instance.GUI.HideTutorialPopup ();
			_sellPanel.SetActive (false);
		}


		// While the window is opening, pins the list to its top every frame.
		if (IsOpening)
			_scrollRect.GetComponent<ScrollRect> ().verticalNormalizedPosition = 1;
	}

	public override void Init (object payload, Action callback)
	{
		base.Init (payload, callback);
		if (_currentlySelectedTab == -1)
			_currentlySelectedTab = TabIndexAll;
		RedrawItems ();
		SetCapacityProgress ();
		UpdateIndicator ();
	}

	public void IncreaseCapacity ()
	{
		// Requires at least one warehouse building; index [0] throws on an empty list.
		GameManager.instance.GUI.showWindow ("FinalizeWindow", GameManager.instance.gameState.GetBuildingsByType (BuildingConfiguration.BUILDING_TYPE_WAREHOUSE) [0], () => {
			// Moving building_id up by one selects the next level, so warehouse levels must use
			// consecutive configuration ids.
			GameManager.instance.gameState.GetBuildingsByType (BuildingConfiguration.BUILDING_TYPE_WAREHOUSE) [0].building_id++;
			RedrawItems ();
			SetCapacityProgress ();
			// Refreshes the building's object on the map so it shows the new level.
			GameManager.instance.location.PlacedBuildings [GameManager.instance.gameState.GetBuildingsByType (BuildingConfiguration.BUILDING_TYPE_WAREHOUSE) [0]].UpdateState ();

			// specific_1 of the new configuration is the capacity, stored as the warehouse
			// achievement count.
			var storageCapacity = GameConfiguration.GetBuilding (GameManager.instance.gameState.GetBuildingsByType (BuildingConfiguration.BUILDING_TYPE_WAREHOUSE) [0].building_id).specific_1;
			GameManager.instance.gameState.achievementCounter.SetCount (AchievementConfiguration.ACHIEVEMENT_TYPE_WAREHOUSE, storageCapacity);
			UpdateIndicator ();
			AnalyticsProcessor.TrackWarehouseCapacityIncrease ();
		});
	}

	private void UpdateIndicator ()
	{
		UserBuilding warehouse = GameManager.instance.gameState.GetBuildingsByType (BuildingConfiguration.BUILDING_TYPE_WAREHOUSE) [0];
		// The next level's cost is looked up at configuration id + 1, the same consecutive-id rule
		// IncreaseCapacity relies on.
		List<BuildingCostConfiguration> nextCapacityCost = GameConfiguration.GetBuildingCost (warehouse.configuration.id + 1);
		_indicator.SetActive (GameManager.instance.gameState.HasItems<BuildingCostConfiguration> (nextCapacityCost, false));
	}

	private void SetCapacityProgress ()
	{
		// Float math keeps the ratio from truncating: 30 items of 50 fills 60% of the bar width
		// and the label reads "30/50".
		float maxCapacity = GameConfiguration.GetBuilding (GameManager.instance.gameState.GetBuildingsByType (BuildingConfiguration.BUILDING_TYPE_WAREHOUSE) [0].building_id).specific_1;
		float currentCapacity = GameManager.instance.gameState.GetWarehouseItemsCount ();

		_capacityProgressFiller.GetComponent<RectTransform> ().SetInsetAndSizeFromParentEdge (RectTransform.Edge.Left, 0, _capacityProgress.transform.GetComponent<RectTransform> ().rect.width * (currentCapacity / maxCapacity));
		_capacityLabel.GetComponent<Text> ().text = (currentCapacity) + "/" + maxCapacity;
	}

	private void SwitchTab (int tabIndex)
	{
		// Clicking the current tab does nothing, not even a redraw.
		if (_currentlySelectedTab == tabIndex)
			return;
		// i follows the 1-based tab numbers; only the newly chosen tab and the previous one are
		// restyled.
		var i = 1;
		foreach (Button tab in _tabs) {
			if (i == tabIndex) {
				var st = tab.spriteState;

				tab.image.sprite = _selectedTabSprite;
				st.pressedSprite = _deselectedTabSprite;
				// The All tab carries a text label and the others an icon; full alpha marks
				// selected and 0.68 marks deselected.
				if (i == TabIndexAll)
					tab.transform.Find ("Text").GetComponent<Text> ().color = new Color (1f, 1f, 1f, 1f);
				else
					tab.transform.Find ("Image").GetComponent<Image> ().color = new Color (1f, 1f, 1f, 1f);
			} else if (_currentlySelectedTab == i) {
				var st = tab.spriteState;

				tab.image.sprite = _deselectedTabSprite;
				st.pressedSprite = _selectedTabSprite;
				if (i == TabIndexAll)
					tab.transform.Find ("Text").GetComponent<Text> ().color = new Color (1f, 1f, 1f, 0.68f);
				else
					tab.transform.Find ("Image").GetComponent<Image> ().color = new Color (1f, 1f, 1f, 0.68f);
			}
			i++;
		}
		_currentlySelectedTab = tabIndex;
		RedrawItems ();
		_scrollRect.GetComponent<ScrollRect> ().verticalNormalizedPosition = 1;
	}

	private void RedrawItems ()
	{
		var tabIndex = _currentlySelectedTab;

		switch (tabIndex) {
		case TabIndexAll:
			_tabName.GetComponent<Text> ().text = LanguageManager.Instance.GetTextValue ("storage_window_types_item_all");
			break;
		case TabIndexCrops:
			_tabName.GetComponent<Text> ().text = LanguageManager.Instance.GetTextValue ("storage_window_types_item_crops");
			break;
		case TabIndexMaterials:
			_tabName.GetComponent<Text> ().text = LanguageManager.Instance.GetTextValue ("storage_window_types_item_materials");
			break;
		case TabIndexProducts:
			_tabName.GetComponent<Text> ().text = LanguageManager.Instance.GetTextValue ("storage_window_types_item_products");
			break;
		}
		var items = GameManager.instance.gameState.GetWarehouseItems (_currentlySelectedTab);
		Helpers.RemoveAllInactiveChildren (_itemsContainer);
		Helpers.RemoveAllInactiveChildren (_shelvesContainer);

		// One icon per item stack; super items get no click listener, so they cannot be sold.
		for (int i = 0, len = items.Count; i < len; i++) {
			var newItem = Instantiate (_exampleItem, _itemsContainer.transform);
			newItem.SetActive (true);
			newItem.GetComponent<Image> ().sprite = GameManager.instance.GetImage (GameConfiguration.GetItem (items [i].item_id).IconName);
			newItem.transform.Find ("Text").GetComponent<Text> ().text = items [i].item_count.ToString ();
			if (items [i].Configuration.item_type != ItemConfiguration.ITEM_TYPE_SUPER_ITEM) { //Не даем продать шарики 
				// Per-iteration copy so each click reads its own stack.
				int index = i;
				newItem.GetComponent<Button> ().onClick.AddListener (() => {
					PositionSellPanel (newItem, GameConfiguration.GetItem (items [index].item_id));
				});
			}

			// Named by the item image so Update's parent-name check recognizes clicks inside this
			// item.
			newItem.name = GameConfiguration.GetItem (items [i].item_id).image;
		}
		// One shelf per five items, rounded up, with at least two: 11 items give ceil(2.2) = 3
		// shelves and 4 items give 2.
		for (int i = Mathf.Max (2, Mathf.CeilToInt (items.Count / 5.0f)); i > 0; i--) {
			var newShelf = Instantiate (_exampleShelf, _shelvesContainer.transform);
			newShelf.SetActive (true);
		}
	}

	public void PositionSellPanel (GameObject item, ItemConfiguration itemConfiguration)
	{
		_sellPanel.SetActive (true);
		// Sibling index divisible by 5 marks the first column of a five-wide grid; the panel then
		// opens to the item's left with pivot x 1 and the right arrow, otherwise to its right with
		// pivot x 0.
		if (item.transform.GetSiblingIndex () % 5 == 0) {
			_sellPanel.transform.Find ("ArrowLeft").gameObject.SetActive (false);
			_sellPanel.transform.Find ("ArrowRight").gameObject.SetActive (true);
			_sellPanel.GetComponent<RectTransform> ().pivot = new Vector2 (1, _sellPanel.GetComponent<RectTransform> ().pivot.y);
			Vector3[] fourCorners = new Vector3[4];
			item.transform.GetComponent<RectTransform> ().GetLocalCorners (fourCorners);
			// GetLocalCorners fills bottom-left, top-left, top-right, bottom-right, so corner 0
			// gives the left edge and the average of corners 2 and 3 gives the vertical middle.
			Vector3 sideMiddle = new Vector3 (fourCorners [0].x, (fourCorners [2].y + fourCorners [3].y) / 2, fourCorners [0].z);
			// Adding localPosition moves the point into the parent's space before converting it
			// into the window's space.
			var localPoint = Helpers.ConvertLocalGUIPointInObjectToOtherObject (item.transform.parent, sideMiddle + item.transform.localPosition, this.gameObject);
			_sellPanel.transform.localPosition = localPoint;
		} else {
			_sellPanel.transform.Find ("ArrowLeft").gameObject.SetActive (true);
			_sellPanel.transform.Find ("ArrowRight").gameObject.SetActive (false);

			_sellPanel.GetComponent<RectTransform> ().pivot = new Vector2 (0, _sellPanel.GetComponent<RectTransform> ().pivot.y);
			Vector3[] fourCorners = new Vector3[4];
			item.transform.GetComponent<RectTransform> ().GetLocalCorners (fourCorners);
			Vector3 sideMiddle = new Vector3 (fourCorners [2].x, (fourCorners [2].y + fourCorners [3].y) / 2, fourCorners [0].z);
			var localPoint = Helpers.ConvertLocalGUIPointInObjectToOtherObject (item.transform.parent, sideMiddle + item.transform.localPosition, this.gameObject);
			_sellPanel.transform.localPosition = localPoint;

		}


		// Defaults to half the held count rounded up, at least 1: 7 held gives 4, 1 gives 1, 0
		// gives 1.
		_sellingCount = Mathf.Max (1, Mathf.CeilToInt (GameManager.instance.gameState.getItemCount (itemConfiguration.id) / 2f));
		_currentlySelectedItemConfiguration = itemConfiguration;
		_currentlySelectedItem = item;
		UpdateSellPanelInfo ();

		// Runs after the panel is filled so the tutorial sees the open panel.
		GameManager.instance.TutorialEngine.Process ();
	}

	public void IncreaseSellCount ()
	{
		// Capped at the held count: holding 4 with 4 chosen stays 4.
		_sellingCount = Mathf.Min (GameManager.instance.gameState.getItemCount (_currentlySelectedItemConfiguration.id), _sellingCount + 1);
		UpdateSellPanelInfo ();
	}

	public void DecreaseSellCount ()
	{
		_sellingCount = Mathf.Max (1, _sellingCount - 1);
		UpdateSellPanelInfo ();
	}

	void UpdateSellPanelInfo ()
	{
		_sellPanel.transform.Find ("CountText").GetComponent<Text> ().text = _sellingCount.ToString ();
		_sellPanel.transform.Find ("HeadingText").GetComponent<Text> ().text = GameConfiguration.GetTranslation (_currentlySelectedItemConfiguration.name);
		// Total price is sell_price times count, e.g. 12 × 4 = 48.
		_sellPanel.transform.Find ("GreenButton/Count").GetComponent<Text> ().text = (_currentlySelectedItemConfiguration.sell_price * _sellingCount).ToString ();
		// Rebuilds the children first and GreenButton last so the button fits the new text width
		// in the same frame.
		LayoutRebuilder.ForceRebuildLayoutImmediate (_sellPanel.transform.Find ("GreenButton/HeadingText") as RectTransform);
		LayoutRebuilder.ForceRebuildLayoutImmediate (_sellPanel.transform.Find ("GreenButton/Image") as RectTransform);
		LayoutRebuilder.ForceRebuildLayoutImmediate (_sellPanel.transform.Find ("GreenButton/Text") as RectTransform);
		LayoutRebuilder.ForceRebuildLayoutImmediate (_sellPanel.transform.Find ("GreenButton/Count") as RectTransform);
		LayoutRebuilder.ForceRebuildLayoutImmediate (_sellPanel.transform.Find ("GreenButton") as RectTransform);
		GameManager.instance.GUI.HideTutorialPopup ();
	}

	public void Sell ()
	{
		// A zero total, such as a price of 0, leaves everything unchanged.
		if (_currentlySelectedItemConfiguration.sell_price * _sellingCount == 0)
			return;
		List<ItemWithCount> earned = new List<ItemWithCount> { new ItemWithCount { item_id = ItemConfiguration.ITEM_MONEY, item_count = _currentlySelectedItemConfiguration.sell_price * _sellingCount } };
		GameManager.instance.gameState.AddItems<ItemWithCount> (earned, "Warehouse", 0, false);
		// The animation starts from the clicked item before RedrawItems rebuilds the grid.
		FlyingIcon.AnimateIcons<ItemWithCount> (earned, _currentlySelectedItem.transform);
		GameManager.instance.gameState.decreaseWarehouse (_currentlySelectedItemConfiguration.id, _sellingCount);
		_sellPanel.SetActive (false);
		// Item counts changed, so the grid and the capacity bar are redrawn.
		RedrawItems ();
		SetCapacityProgress ();
		GameManager.instance.GUI.HideTutorialPopup ();
	}
}
