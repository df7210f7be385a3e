/*
 * Builds the level-up popup from the level configuration passed as payload. Init collects what the
 * level unlocks (extra beds, new buildings, animals with their valuable products, items and reward
 * items) into a dictionary keyed by icon name, with a parallel list of configurations in insertion
 * order. It then clones a hidden template once per entry, paired with the list by position, and
 * sizes the strip. Reward items are credited to the game state at the end of Init. WindowOpened
 * turns horizontal scrolling on and closeWindow turns it off.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class LevelUpWindow : Window {
	private GameObject _levelLabel;
	private GameObject _scrollView;
	private GameObject _scrollBar;
	private GameObject _leftArrow;
	private GameObject _rightArrow;
	private GameObject _scrollViewContent;
	private GameObject _scrollPageExample;
	private GameObject _itemExample;
	private bool _scrollEnabled = false;

	// Use this for initialization
	void Awake () {
		_levelLabel = transform.Find ("Level").gameObject;
		_scrollView = transform.Find ("ScrollView").gameObject;
		_scrollBar = transform.Find ("ScrollView/ScrollbarHorizontal").gameObject;
		_leftArrow = transform.Find("ButtonLeft").gameObject;
		_rightArrow = transform.Find("ButtonRight").gameObject;
		_scrollViewContent = transform.Find ("ScrollView/Viewport/Content").gameObject;
		_itemExample = transform.Find ("ScrollView/Viewport/Content/Item").gameObject;
		// The template stays hidden; Init only shows its clones.
		_itemExample.SetActive (false);
	}
	
	public override void Init(object payload, Action callback) {
		base.Init (payload, callback);
		SoundPlayer.instance.PlayFanfar();

		Helpers.RemoveAllInactiveChildren (_scrollViewContent);
		LevelConfiguration level = (LevelConfiguration)payload;
		_levelLabel.GetComponent<Text> ().text = level.id.ToString();

		// Value pair is (show "new" label, "+count" amount). For example, an item that is both
		// unlocked here and rewarded with count 5 ends as (true, 5).
		var itemsToShow = new Dictionary<string, KeyValuePair<bool, int>>();
		// Filled in the same order as keys are first added to itemsToShow, so Init's display loop
		// can index it by position.
		var allItemsConfigurations = new List<object> ();

		// Items
		List<ItemConfiguration> itemList = Helpers.GetAllItemsWithFieldValueFromList(GameConfiguration.items.list, "level", level.id);

		// Buildings
		List<BuildingConfiguration> buildingList = GameConfiguration.buildings.list.Where (building => building.user_level == level.id && building.level == 1).ToList();
		List<LevelRewardConfiguration> levelRewards = Helpers.GetAllItemsWithFieldValueFromList(GameConfiguration.levelRewardConfiguration.list, "level_id", level.id);


		// Needs an entry for id minus one in the levels dictionary, otherwise the lookup throws.
		LevelConfiguration previousLevelConfiguration = GameConfiguration.levels.dict [level.id - 1];
		if (level.max_beds > previousLevelConfiguration.max_beds) {
			BuildingConfiguration bedConfiguration = GameConfiguration.buildings.list.Where (building => building.type == Building.BEDS).ToList()[0];
			// Shows the bed increase, e.g. max_beds 8 after 6 gives "+2" on the first BEDS
			// building's icon.
			itemsToShow[bedConfiguration.IconName] = new KeyValuePair<bool, int>(true, level.max_beds - previousLevelConfiguration.max_beds);
			allItemsConfigurations.Add (bedConfiguration);
			if (!GameManager.instance.gameState.UnwatchedBuildingGroupTypes.Contains (bedConfiguration.group_type))
				GameManager.instance.gameState.UnwatchedBuildingGroupTypes.Add (bedConfiguration.group_type);
		}

		foreach (BuildingConfiguration building in buildingList) {
			// A hero-house unlock at level 3 or later also queues a quest for a randomly picked
			// hero, unshown.
			if (building.type == Building.HERO_HOUSE && level.id >= 3) {
                GameManager.instance.gameState.heroQuests.add(new UserHeroQuest { hero_id = HeroConfiguration.HeroReputationToHeroId (OrdersGenerator.GetRandomHeroItemId ()), building_id = building.id, is_shown = 0 });
            }
			// Marks the group as unwatched unless already listed or it is WALLS_FENCES, PATH or
			// BUILDING_GROUD_TOP.
			if (!GameManager.instance.gameState.UnwatchedBuildingGroupTypes.Contains (building.group_type) 
				&& building.group_type != BuildingGroupType.WALLS_FENCES 
				&& building.group_type != BuildingGroupType.PATH
				&& building.group_type != BuildingGroupType.BUILDING_GROUD_TOP
			)
				GameManager.instance.gameState.UnwatchedBuildingGroupTypes.Add (building.group_type);

			// Keying by icon name means several buildings sharing one icon show once.
			if (!itemsToShow.ContainsKey (building.IconName)) {
				itemsToShow[building.IconName] = new KeyValuePair<bool, int>(true, 0);

				allItemsConfigurations.Add (building);

				if (building.type == Building.SHOP && AnimalConfiguration.buildingAnimal.ContainsKey(building.sub_type)) {
					// Lowest user_level among buildings with this sub_type. If the sub_type first
					// appears at level 4 and this building at level 9, 9 > 4, so its animal and
					// products are shown too; at the first appearance they are not.
					int minLevel = GameConfiguration.buildings.list.Where(buildingConfiguration => buildingConfiguration.sub_type == building.sub_type).Min(buildingConfiguration => buildingConfiguration.user_level);
					if (building.user_level > minLevel) {
						AnimalConfiguration animalConfiguration = GameConfiguration.GetAnimal(AnimalConfiguration.buildingAnimal[building.sub_type]);
						if (!itemsToShow.ContainsKey (animalConfiguration.IconName)) {
							itemsToShow[animalConfiguration.IconName] = new KeyValuePair<bool, int>(true, 0);
							allItemsConfigurations.Add (animalConfiguration);
						}
						List<AnimalRecipeResultConfiguration> animalResults = GameConfiguration.GetAnimalResult (AnimalConfiguration.buildingAnimal[building.sub_type]);
						foreach (AnimalRecipeResultConfiguration animalResult in animalResults) {
							// Only products with ids at or above MINIMUM_VALUABLE_ITEM are listed,
							// each icon once.
							if (animalResult.item_id >= ItemConfiguration.MINIMUM_VALUABLE_ITEM && !itemsToShow.ContainsKey (GameConfiguration.GetItem (animalResult.item_id).IconName)) {
								itemsToShow [GameConfiguration.GetItem (animalResult.item_id).IconName] = new KeyValuePair<bool, int> (true, 0);
								allItemsConfigurations.Add (GameConfiguration.GetItem (animalResult.item_id));
							}
						}
					}
				}
			}
		}
		foreach (ItemConfiguration item in itemList) {
			if (!itemsToShow.ContainsKey (item.IconName)) {
				itemsToShow[item.IconName] = new KeyValuePair<bool, int>(true, 0); // new level, 0 items rewarded
				allItemsConfigurations.Add (item);
			} else {
				// item with i/r rewarded item and new item - giving i and r.
				itemsToShow[item.IconName] = new KeyValuePair<bool, int>(true, itemsToShow[item.IconName].Value);
			}
		}

		foreach (LevelRewardConfiguration levelReward in levelRewards) {
			ItemConfiguration item = GameConfiguration.GetItem (levelReward.item_id);
			if (!itemsToShow.ContainsKey (item.IconName)) {
				// Reward-only items get no "new" label, only the reward count.
				itemsToShow[item.IconName] = new KeyValuePair<bool, int>(false, levelReward.item_count);
				allItemsConfigurations.Add (item);
			} else {
				// item with i/r rewarded item and new item - giving i and r.
				itemsToShow[item.IconName] = new KeyValuePair<bool, int>(itemsToShow[item.IconName].Key, itemsToShow[item.IconName].Value + levelReward.item_count);
			}
		}
		int itemsProcessed = 0;
		foreach (var pair in itemsToShow) {
			GameObject newItem = Instantiate(_itemExample, _scrollViewContent.transform);
			newItem.SetActive(true);
			newItem.GetComponent<Image>().sprite = GameManager.instance.GetImage(pair.Key);
			// allItemsConfigurations is indexed by the running counter, which pairs each
			// dictionary entry with the configuration added alongside it.
			newItem.GetComponent<ItemWithHint>().Init(allItemsConfigurations[itemsProcessed], newItem.GetComponent<RectTransform>());
			if (pair.Value.Key) {
				newItem.transform.Find ("LableNew").gameObject.SetActive (true);
			} else {
				newItem.transform.Find ("LableNew").gameObject.SetActive (false);
			}
			// A zero count hides the amount text.
			if (pair.Value.Value > 0)
				newItem.transform.Find ("Text").GetComponent<Text>().text = "+" + pair.Value.Value;
			else
				newItem.transform.Find ("Text").gameObject.SetActive (false);
			itemsProcessed++;
		}
		// Above five icons the view gets a fixed 600 width with scrollbar and arrows. Otherwise it
		// fits 130 per icon, e.g. three icons give 390.
		if (itemsProcessed > 5) {
			_scrollEnabled = true;
			_scrollView.GetComponent<ScrollRect> ().enabled = true;
			(_scrollView.transform as RectTransform).sizeDelta = new Vector2(600f, (_scrollView.transform as RectTransform).sizeDelta.y);
			_scrollBar.SetActive(true);
			_leftArrow.SetActive(true);
			_rightArrow.SetActive(true);
		} else {
			_scrollEnabled = false;
			_scrollView.GetComponent<ScrollRect> ().enabled = false;
			(_scrollView.transform as RectTransform).sizeDelta = new Vector2(130f * itemsToShow.Count, (_scrollView.transform as RectTransform).sizeDelta.y);
			_scrollBar.SetActive(false);
			_leftArrow.SetActive(false);
			_rightArrow.SetActive(false);
		}
		// Starts the strip at its left edge.
		_scrollView.GetComponent<ScrollRect> ().horizontalNormalizedPosition = 0f;
		// Rewards are credited here with source "Unknown", after the icons are built.
		GameManager.instance.gameState.AddItems (levelRewards, "Unknown");
		AnalyticsProcessor.TrackLevelUp ();
	}

	void Update() {
		// Keeps pinning the strip to the left while the opening animation runs.
		if (IsOpening) {
			_scrollView.GetComponent<ScrollRect> ().horizontalNormalizedPosition = 0f;
		}
	}

	/// <summary>
	/// Detaches the scrollbar and stops inertia before closing. The counter refresh makes the GUI
	/// reflect rewards added in Init.
	/// </summary>
	public override void closeWindow(bool immediately = false) {
		_scrollView.GetComponent<ScrollRect> ().horizontalScrollbar = null;
		_scrollView.GetComponent<ScrollRect> ().horizontal = false;
		_scrollView.GetComponent<ScrollRect> ().inertia = false;
		_scrollView.GetComponent<ScrollRect> ().StopMovement ();
		GameManager.instance.GUI.normalMode.UpdateGUICountersToActual();
		base.closeWindow (immediately);
	}
		
	/// <summary>
	/// Reattaches the scrollbar and re-enables horizontal scrolling with inertia, which
	/// ScrollToLeft and ScrollToRight rely on to glide.
	/// </summary>
	public override void WindowOpened() {
		base.WindowOpened();
		_scrollView.GetComponent<ScrollRect> ().horizontalScrollbar = _scrollBar.GetComponent<Scrollbar> ();
		_scrollView.GetComponent<ScrollRect> ().horizontal = true;
		_scrollView.GetComponent<ScrollRect> ().inertia = true;
		_scrollView.GetComponent<ScrollRect> ().horizontalNormalizedPosition = 0f;
		ScrollToLeft ();

		// Rebuilds from the content outward so the viewport and scroll view use the new items'
		// sizes.
		LayoutRebuilder.ForceRebuildLayoutImmediate(_scrollView.transform.Find("Viewport/Content") as RectTransform);
		LayoutRebuilder.ForceRebuildLayoutImmediate(_scrollView.transform.Find("Viewport") as RectTransform);
		LayoutRebuilder.ForceRebuildLayoutImmediate(_scrollView.transform as RectTransform);
	}

	public void ScrollToRight() {
		// The small nudge moves the position before the velocity is set. With inertia on, a
		// velocity of -2000 then carries the content leftward, revealing the right side.
		_scrollView.GetComponent<ScrollRect> ().horizontalNormalizedPosition = _scrollView.GetComponent<ScrollRect> ().horizontalNormalizedPosition + 0.001f;
		_scrollView.GetComponent<ScrollRect> ().velocity = new Vector2 (-2000f, 0);
	}

	public void ScrollToLeft() {
		// Mirror of ScrollToRight. A velocity of +2000 moves the content right, toward the first
		// icons.
		_scrollView.GetComponent<ScrollRect> ().horizontalNormalizedPosition = _scrollView.GetComponent<ScrollRect> ().horizontalNormalizedPosition - 0.001f;
		_scrollView.GetComponent<ScrollRect> ().velocity = new Vector2 (2000f, 0);
	}
}
