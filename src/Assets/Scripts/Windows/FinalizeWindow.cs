/*
 * One confirmation window serves several purchases: finishing a factory, mine, animal or lottery
 * building, upgrading the warehouse, opening a map extension, or showing the warehouse-full notice
 * for any other payload. Init stores the payload and callback, then UpdateWindow resets every
 * block, fills the layout for the payload type and keeps the cost list in _callbackCost. DoAction
 * reads that list's runtime type to choose the TryToBuy call and runs the callback once payment
 * succeeds. Ad branches skip the cost and run the callback after a video.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

using SmartLocalization;

public class FinalizeWindow : Window {

	/// <summary>
	/// Warehouse config level at which a video can replace the upgrade cost.
	/// </summary>
	private const int AD_UPGRADE_LEVEL = 2;

	private Image _titleImage;
	private Text _titleLabel;
	private GameObject _warehouseProgress;

	private GameObject _warehouseLabel;
	private GameObject _finalizeHeader;
	private Text _finalizeHeaderText;
	private GameObject _timer;
	private Text _timerLabel;
	private GameObject _itemsContainer;
	private GameObject _exampleItemYes;
	private GameObject _exampleItemNo;
	private GameObject _everythingIsReadyLabel;
	private Text _buttonLabel;
	private GameObject _simpleButton;
	private Button _adButton;
	private Text _adButtonText;
	private GameObject _videoAdBlock;

	/// <summary>
	/// The payload picks the layout. The cost is one of three config list types or null. The
	/// callback runs after payment or the video.
	/// </summary>
	private object _payload;
	private object _callbackCost;
	private System.Action _callback;

	private void Awake()
	{
		_titleImage = transform.Find ("Image").GetComponent<Image> ();
		_titleLabel = transform.Find ("Header").GetComponent<Text> ();
		_warehouseProgress = transform.Find ("StorageProgressBlock").gameObject;
		_warehouseLabel = transform.Find ("StorageUpgradeBlock").gameObject;
		_finalizeHeader = transform.Find ("Subheader").gameObject;
		_finalizeHeaderText = transform.Find ("Subheader/Text").GetComponent<Text>();
		_timer = transform.Find ("Timer").gameObject;
		_timerLabel = transform.Find ("Timer/Text").GetComponent<Text> ();
		_itemsContainer = transform.Find ("ItemsBlock").gameObject;
		// Hidden templates cloned once per cost row: ItemYes when the player owns enough, ItemNo
		// otherwise.
		_exampleItemYes = transform.Find ("ItemsBlock/ItemYes").gameObject;
		_exampleItemYes.SetActive (false);
		_exampleItemNo = transform.Find ("ItemsBlock/ItemNo").gameObject;
		_exampleItemNo.SetActive (false);
		_everythingIsReadyLabel = transform.Find ("TextBlock").gameObject;
		_buttonLabel = transform.Find ("Buttons/GreenButtonBig/Text").GetComponent<Text> ();
		_simpleButton = transform.Find ("Buttons/GreenButtonBig").gameObject;
		_adButton = transform.Find ("Buttons/VideoAdButton").GetComponent<Button>();
		_adButton.gameObject.SetActive (false);
		_adButtonText = transform.Find ("Buttons/VideoAdButton/Text").GetComponent<Text> ();
		_videoAdBlock = transform.Find ("VideoAdBlock").gameObject;

	}

	public override void Init (object payload, System.Action callback) {
		base.Init (payload, callback);
		_payload = payload;
		_callback = callback;
		// Cleared before the layout is rebuilt, so a cost from an earlier payload is not charged.
		_callbackCost = null;
		UpdateWindow ();
	}

	public void UpdateWindow()
	{
		// Everything is hidden first, and each branch turns on only its own blocks.
		ResetAll ();
		if (_payload is UserBuilding) {
			UserBuilding userBuilding = (UserBuilding)_payload;
			// Only these four building types use the finalize cost list; the warehouse gets its
			// own upgrade layout and other types keep the reset view.
			if (userBuilding.configuration.type == BuildingConfiguration.BUILDING_TYPE_FACTORY 
				|| userBuilding.configuration.type == BuildingConfiguration.BUILDING_TYPE_MINE
				|| userBuilding.configuration.type == BuildingConfiguration.BUILDING_TYPE_ANIMALS
				|| userBuilding.configuration.type == BuildingConfiguration.BUILDING_TYPE_LOTTERY
			) {
				_titleImage.sprite = GameManager.instance.GetImage (userBuilding.configuration.IconName);
				_titleLabel.text = GameConfiguration.GetTranslation (userBuilding.configuration.name);
				// Rows are the buildingsFinalizeCost entries whose building_id matches this config
				// id. An empty list means no payment, and the ready label is shown instead.
				List<BuildingFinalizeCostConfiguration> conf = Helpers.GetAllItemsWithFieldValueFromList<BuildingFinalizeCostConfiguration> (GameConfiguration.buildingsFinalizeCost.list, "building_id", userBuilding.configuration.id);
				if (conf.Count > 0) {
					_callbackCost = conf;
					_finalizeHeader.SetActive (true);
					_finalizeHeader.transform.Find ("Text").GetComponent<Text>().text = LanguageManager.Instance.GetTextValue ("finalize_window_resources_needs");
					_itemsContainer.SetActive (true);
					Helpers.RemoveAllInactiveChildren (_itemsContainer);
					foreach (BuildingFinalizeCostConfiguration finalizeCost in conf) {
						GameObject icon;
						// Owned count is compared with the needed count: need 3 and have 5 clones
						// ItemYes, have 2 clones ItemNo. Both counters are filled either way.
						if (GameManager.instance.gameState.getItemCount (finalizeCost.item_id) >= finalizeCost.item_count) {
							//Есть
							icon = Instantiate (_exampleItemYes, _itemsContainer.transform);
						} else {
							//Нету
							icon = Instantiate (_exampleItemNo, _itemsContainer.transform);
						}
						icon.SetActive (true);
						icon.transform.Find ("Image").GetComponent<Image> ().sprite = GameManager.instance.GetImage (GameConfiguration.GetItem (finalizeCost.item_id).IconName);
						icon.transform.Find ("ItemCounter/Need").GetComponent<Text> ().text = finalizeCost.item_count.ToString();
						icon.transform.Find ("ItemCounter/Have").GetComponent<Text> ().text = GameManager.instance.gameState.getItemCount (finalizeCost.item_id).ToString();
						icon.GetComponent<ItemWithHint> ().Init (GameConfiguration.GetItem (finalizeCost.item_id), icon.GetComponent<RectTransform> ());
					}
					_everythingIsReadyLabel.SetActive (false);
				} else {
					_itemsContainer.SetActive (false);
					_everythingIsReadyLabel.SetActive (true);
				}

				_buttonLabel.text = LanguageManager.Instance.GetTextValue ("finalize_window_complete");
			} else if (userBuilding.configuration.type == BuildingConfiguration.BUILDING_TYPE_WAREHOUSE) {
				SetWindowForWarehouse (userBuilding);
			}
		} else if (_payload is ExtensionConfiguration) {
			SetWindowForExtension ((ExtensionConfiguration)_payload);
		} else {
			// Any payload other than a building or an extension, null included, gets the
			// warehouse-full notice with the first warehouse's icon and capacity.
			_titleImage.sprite = GameManager.instance.GetImage (GameConfiguration.GetBuilding (GameManager.instance.gameState.GetBuildingsByType (BuildingConfiguration.BUILDING_TYPE_WAREHOUSE) [0].building_id).IconName);
			_titleLabel.text = LanguageManager.Instance.GetTextValue ("finalize_window_warehouse_is_full");

			_warehouseProgress.SetActive (true);
			int maxCount = GameConfiguration.GetBuilding(GameManager.instance.gameState.GetBuildingsByType (BuildingConfiguration.BUILDING_TYPE_WAREHOUSE) [0].building_id).specific_1;
			int currentItemsCount = GameManager.instance.gameState.GetWarehouseItemsCount();
			// Mask width is bar width × fill ratio: a 400-wide bar at 150/200 items gets a
			// 300-wide mask.
			_warehouseProgress.transform.Find ("StorageProgress/Mask").GetComponent<RectTransform> ()
				.SetInsetAndSizeFromParentEdge (RectTransform.Edge.Left, 0, _warehouseProgress.transform.Find ("StorageProgress").transform.GetComponent<RectTransform> ().rect.width * ((float)currentItemsCount / maxCount));
			_warehouseProgress.transform.Find ("StorageProgress/Label").GetComponent<Text> ().text = currentItemsCount + "/" + maxCount;
			_buttonLabel.text = LanguageManager.Instance.GetTextValue ("finalize_window_extend");
		}
	}

	private void ResetAll()
	{
		_itemsContainer.SetActive (false);
		_everythingIsReadyLabel.SetActive (false);
		_timer.SetActive (false);
		_warehouseProgress.SetActive (false);
		_warehouseLabel.SetActive (false);
		_finalizeHeader.SetActive (false);
		_videoAdBlock.SetActive (false);
		_adButton.gameObject.SetActive(false);
		// Listeners are removed so repeated UpdateWindow calls do not stack several ad handlers on
		// one button.
		_adButton.onClick.RemoveAllListeners ();
		_simpleButton.SetActive (true);
		_finalizeHeaderText.text = LanguageManager.Instance.GetTextValue ("finalize_window_needed");
	}

	private void SetWindowForExtension (ExtensionConfiguration extConf)
	{
		_finalizeHeader.SetActive (true);

		int countOpenedExtensions = GameManager.instance.gameState.GetStartedExtensionsCount ();
		// While a video is available and fewer than 4 extensions have started, the extension opens
		// for a video instead of items. The cost is cleared and only the ad button stays visible.
		if (AdsHelpers.HasVideoToPlay () && countOpenedExtensions < 4) {
			_timer.SetActive(false);
			_videoAdBlock.SetActive (true);
			_adButton.gameObject.SetActive(true);
			_simpleButton.SetActive(false);
			_callbackCost = null;
			_adButtonText.text = SmartLocalization.LanguageManager.Instance.GetTextValue ("extention_window_extend_by_ad");
			_adButton.onClick.AddListener (delegate {
				// Closing the window and running the callback happen inside the delegate given to
				// PlayVideo, not on the click itself.
				AdsHelpers.PlayVideo (delegate {
					closeWindow (true);
					_callback ();
				});
			});
		} else {
			_timer.SetActive(true);
			_simpleButton.SetActive(true);
			// Rows are looked up by the extension's name. If the list is empty, no icons are built
			// and _callbackCost is not set here.
			List<ExtensionCostConfiguration> conf = GameConfiguration.GetExtensionCost (extConf.name);
			if (conf.Count > 0) {
				_timerLabel.text = Helpers.SecondsToHHMMSS (extConf.time);
				_callbackCost = conf;
				_itemsContainer.SetActive (true);
				Helpers.RemoveAllInactiveChildren (_itemsContainer);
				foreach (ExtensionCostConfiguration extensionCost in conf) {
					GameObject icon;
					if (GameManager.instance.gameState.getItemCount (extensionCost.item_id) >= extensionCost.item_count) {
						//Есть
						icon = Instantiate (_exampleItemYes, _itemsContainer.transform);
					} else {
						//Нету
						icon = Instantiate (_exampleItemNo, _itemsContainer.transform);
					}
					icon.SetActive (true);
					icon.transform.Find ("Image").GetComponent<Image> ().sprite = GameManager.instance.GetImage (GameConfiguration.GetItem (extensionCost.item_id).IconName);
					icon.transform.Find ("ItemCounter/Need").GetComponent<Text> ().text = extensionCost.item_count.ToString();
					icon.transform.Find ("ItemCounter/Have").GetComponent<Text> ().text = GameManager.instance.gameState.getItemCount (extensionCost.item_id).ToString();
					icon.GetComponent<ItemWithHint> ().Init (GameConfiguration.GetItem (extensionCost.item_id), icon.GetComponent<RectTransform> ());;
				}
			}
		}
		_titleImage.sprite = GameManager.instance.GetImage ("9x9_i");
		_titleLabel.text = LanguageManager.Instance.GetTextValue ("finalize_window_extension_buy");
		_buttonLabel.text = LanguageManager.Instance.GetTextValue ("finalize_window_open");
	}

	private void SetWindowForWarehouse(UserBuilding building)
	{
		_titleImage.sprite = GameManager.instance.GetImage (building.configuration.IconName);
		_titleLabel.text = LanguageManager.Instance.GetTextValue ("finalize_window_warehouse_extension");
		_warehouseProgress.SetActive (true);
		_warehouseLabel.SetActive (true);
		_finalizeHeader.SetActive (true);
		_timer.SetActive (false);

		// The next capacity comes from the building config with the current warehouse's
		// building_id plus one. The upgrade cost comes from buildingsCost rows for
		// configuration.id plus one.
		int currentMaxCount = GameConfiguration.GetBuilding(GameManager.instance.gameState.GetBuildingsByType (BuildingConfiguration.BUILDING_TYPE_WAREHOUSE) [0].building_id).specific_1;
		int nextMaxCount = GameConfiguration.GetBuilding(GameManager.instance.gameState.GetBuildingsByType (BuildingConfiguration.BUILDING_TYPE_WAREHOUSE) [0].building_id + 1).specific_1;
		int currentItemsCount = GameManager.instance.gameState.GetWarehouseItemsCount();
		_warehouseProgress.transform.Find ("StorageProgress/Mask").GetComponent<RectTransform> ()
			.SetInsetAndSizeFromParentEdge (RectTransform.Edge.Left, 0, _warehouseProgress.transform.Find ("StorageProgress").transform.GetComponent<RectTransform> ().rect.width * ((float)currentItemsCount / currentMaxCount));
		_warehouseProgress.transform.Find ("StorageProgress/Label").GetComponent<Text> ().text = currentItemsCount + "/" + currentMaxCount;

		// The localized format gets the current and next capacity, for example 100 and 150.
		_warehouseLabel.transform.Find ("Text").GetComponent<Text> ().text = string.Format (LanguageManager.Instance.GetTextValue ("finalize_window_kg_to_kg"), currentMaxCount, nextMaxCount);

		int upgradeLevel = building.configuration.level;
		// The upgrade goes through a video only at warehouse level AD_UPGRADE_LEVEL (2) with a
		// video ready. Then the cost is cleared and the green button hidden.
		if (AdsHelpers.HasVideoToPlay () && upgradeLevel == AD_UPGRADE_LEVEL) {
			_finalizeHeaderText.text = LanguageManager.Instance.GetTextValue ("finalize_window_needed_ad");
			_videoAdBlock.SetActive (true);
			_adButton.gameObject.SetActive(true);
			_simpleButton.SetActive(false);
			_callbackCost = null;
			_adButtonText.text = LanguageManager.Instance.GetTextValue ("finalize_window_extend_by_ad");
			_adButton.onClick.AddListener (delegate {
				AdsHelpers.PlayVideo (delegate {
					closeWindow (true);
					_callback ();
				});
			});
			_buttonLabel.text = LanguageManager.Instance.GetTextValue ("finalize_window_extend_by_ad");
		} else {
			_itemsContainer.SetActive (true);
			_simpleButton.SetActive(true);
			Helpers.RemoveAllInactiveChildren (_itemsContainer);
			List<BuildingCostConfiguration> conf = Helpers.GetAllItemsWithFieldValueFromList<BuildingCostConfiguration> (GameConfiguration.buildingsCost.list, "building_id", building.configuration.id + 1);
			_callbackCost = conf;
			foreach (BuildingCostConfiguration upgradeCost in conf) {
				GameObject icon;
				if (GameManager.instance.gameState.getItemCount (upgradeCost.item_id) >= upgradeCost.item_count) {
					//Есть
					icon = Instantiate (_exampleItemYes, _itemsContainer.transform);
				} else {
					//Нету
					icon = Instantiate (_exampleItemNo, _itemsContainer.transform);
				}
				icon.SetActive (true);
				icon.transform.Find ("Image").GetComponent<Image> ().sprite = GameManager.instance.GetImage (GameConfiguration.GetItem (upgradeCost.item_id).IconName);
				icon.transform.Find ("ItemCounter/Need").GetComponent<Text> ().text = upgradeCost.item_count.ToString();
				icon.transform.Find ("ItemCounter/Have").GetComponent<Text> ().text = GameManager.instance.gameState.getItemCount (upgradeCost.item_id).ToString();
				icon.GetComponent<ItemWithHint> ().Init (GameConfiguration.GetItem (upgradeCost.item_id), icon.GetComponent<RectTransform> ());;
			}

			// The button shows the capacity gain: next 150 minus current 100 gives 50.
			_buttonLabel.text = string.Format(LanguageManager.Instance.GetTextValue ("finalize_window_extend_by"), nextMaxCount - currentMaxCount); 
		}

	}

	/// <summary>
	/// Green button handler; it does nothing when no callback was given.
	/// </summary>
	public void DoAction()
	{
		if (_callback != null) {
            if (_callbackCost != null)
            {
                // The list type sets the purchase category and id. Finalize and upgrade lists pass
                // "Building" with the first row's building_id; extension lists pass "Extension"
                // with the first row's extension_id.
                if (_callbackCost is List<BuildingFinalizeCostConfiguration>)
                {
                    GameManager.instance.gameState.TryToBuy<BuildingFinalizeCostConfiguration>((_callbackCost as List<BuildingFinalizeCostConfiguration>), "Building",
                        (_callbackCost as List<BuildingFinalizeCostConfiguration>)[0].building_id.ToString(),
                    delegate
                    {
                        closeWindow(true);
                        _callback();
                        // Only the finalize branch checks hero quests after the callback.
                        CheckUserQuests();
                    });
                }
                else if (_callbackCost is List<BuildingCostConfiguration>) {
                    GameManager.instance.gameState.TryToBuy<BuildingCostConfiguration> ((_callbackCost as List<BuildingCostConfiguration>), "Building", 
                        (_callbackCost as List<BuildingCostConfiguration>)[0].building_id.ToString(),
                        delegate {
							closeWindow (true);
							_callback ();
						});
				} else if (_callbackCost is List<ExtensionCostConfiguration>) {
                    GameManager.instance.gameState.TryToBuy<ExtensionCostConfiguration> ((_callbackCost as List<ExtensionCostConfiguration>), "Extension",
                        (_callbackCost as List<ExtensionCostConfiguration>)[0].extension_id.ToString(),
                        delegate {
							closeWindow (true);
							_callback ();
						});
				}
			} else if (_payload != null) {
				closeWindow (true);
				_callback ();
                CheckUserQuests();
            } else
            {
                // Without a payload, only the callback runs and the window is not closed here.
                _callback();
            }
        }
	}

    /// <summary>
    /// At level 3 or higher after finishing a factory, queues the HeroShare window with a quest for
    /// that factory. It reuses the first matching quest, or builds a new one with a random hero.
    /// </summary>
    private void CheckUserQuests()
    {
        int userLevel = GameManager.instance.gameState.getUserLevel();

        if (userLevel >= 3 && _payload is UserBuilding && ((UserBuilding)_payload).configuration.type == BuildingConfiguration.BUILDING_TYPE_FACTORY)
        {
            List<UserHeroQuest> quests = GameManager.instance.gameState.heroQuests.list.Where(quest => quest.building_id == ((UserBuilding)_payload).configuration.id).ToList();

            UserHeroQuest customerQuest;
            if (quests.Count == 0)
            {
                customerQuest = new UserHeroQuest
                {
                    hero_id = HeroConfiguration.HeroReputationToHeroId(OrdersGenerator.GetRandomHeroItemId()),
                    building_id = ((UserBuilding)_payload).configuration.id,
                    is_shown = 1
                };
            }
            else
            {
                customerQuest = quests[0];
            }

            // Set again so that a reused quest is also marked shown before it is queued.
            customerQuest.is_shown = 1;
            GameManager.instance.GUI.QueueWindow("HeroShare", customerQuest, delegate() {  });
        }
    }
}
