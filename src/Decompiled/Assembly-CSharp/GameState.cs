/*
 * Holds a player's whole saved farm state and the operations that read and change it: item,
 * building, order, boat, hero, room, event, achievement and subscription records kept in
 * StateHolder containers, plus counters, timers and settings. The constructor deserializes an
 * encoded save through DataSaver. When the string is empty or fails to parse, it builds a fresh
 * state from the starting configuration instead; FillGameState handles both cases, and
 * DoAfterCreate must run afterwards to queue a daily chest, add missing rooms and set isLoaded.
 * Item changes go through addWarehouse and decreaseWarehouse, which fire EventManager events. The
 * generic helpers read item_id and item_count by reflection and add price checks, warehouse
 * capacity checks, purchase windows and analytics on top. Order methods pay costs, grant rewards
 * in two stages and retire orders through OrdersGenerator, and most methods reach the global
 * GameManager instance for configuration, GUI and tutorial processing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

[Serializable]
public class GameState
{
	/// <summary>
	/// File name handed to DataSaver.Save by saveGameState.
	/// </summary>
	public const string SAVE_NAME = "gameState.save";

	/// <summary>
	/// Set only by DoAfterCreate. FillGameState never copies it from a save, so a freshly
	/// constructed state reads false until that call.
	/// </summary>
	public bool isLoaded;

	/// <summary>
	/// Not serialized. The constructor sets it when parsing the encoded save throws; that path then
	/// continues as a new game, so isEmpty is also true.
	/// </summary>
	[NonSerialized]
	public bool isCorrupted;

	/// <summary>
	/// Not serialized. True whenever the constructor started from starting data, whether no save
	/// string was given or the given one failed to parse.
	/// </summary>
	[NonSerialized]
	public bool isEmpty;

	/// <summary>
	/// Looked up by item id through dict (getItemCount, addWarehouse) and iterated through list for
	/// totals; addWarehouse creates missing entries on first gain.
	/// </summary>
	public StateHolder<UserItem> itemsHolder;

	public StateHolder<UserBuilding> buildingsHolder;

	public StateHolder<UserOrder> ordersHolder;

	public StateHolder<UserOrderCost> orderCostsHolder;

	public StateHolder<UserOrderResult> orderResultsHolder;

	public StateHolder<UserSeed> seedsHolder;

	public StateHolder<UserAnimal> animalsHolder;

	public StateHolder<UserBoat> boatsHolder;

	public StateHolder<UserBoatCost> boatCostsHolder;

	public StateHolder<UserBoatReward> boatRewardsHolder;

	public StateHolder<UserExtension> extensionsHolder;

	public StateHolder<UserTree> treesHolder;

	public StateHolder<UserMineReward> mineRewardHolder;

	public StateHolder<UserAction> actionsHolder;

	public StateHolder<UserHeroQuest> heroQuests;

	/// <summary>
	/// Letter and item rewards queued by addWarehouse each time a hero reputation count crosses a
	/// multiple of 100; each is created with is_taken = 0.
	/// </summary>
	public StateHolder<UserHeroRewards> heroRewards;

	public StateHolder<UserChest> heroChests;

	public StateHolder<UserRoom> roomsHolder;

	public StateHolder<UserEvent> userEvents;

	public StateHolder<UserCollectionReward> collectionRewards;

	public StateHolder<UserAchievement> userAchievements;

	/// <summary>
	/// Backing store wrapped by the AchievementCounter that FillGameState builds at its very end,
	/// so counter updates land in this holder and are saved with it.
	/// </summary>
	public StateHolder<AchievementCount> achievementsCounts;

	public StateHolder<UserSubscription> userSubscriptions;

	public StateHolder<UserNotification> userNotifications;

	public SystemInfoContainer systemInfo;

	public int startTime;

	public int lastGeneratedOrderId;

	public int lastStartOrderId;

	public int CurrentDailyDay;

	public int DaysInGame;

	public int LastGeneratedBoatId;

	public int BoatsWithoutExtensionMaterials;

	public float PaySum;

	public int PayCount;

	public bool FacebookIdIsSet;

	public bool FacebookIdEverSet;

	public bool LotteryPayed;

	public int RateMeCanceledTimes;

	public bool RateMeDontShow;

	public int AdsDailyCount;

	public int AdsHourlyCount;

	public int OrdersCompleteCount;

	public int OrdersCanceledCount;

	public int BoatsSendCount;

	public int OrdersFromLevelUp;

	public bool TutorialNeighbourHelped;

	public bool TutorialNeighbourRewardTaken;

	public int UFOsSent;

	public int UFOsSkipped;

	public int SessionNum;

	/// <summary>
	/// For new players, the local date packed into one number of the form YYYYMMDD (see
	/// FillGameState).
	/// </summary>
	public int FirstSession;

	public int buyForAdCount;

	public long firstBuyForAdTime;

	public int chestsForAdCount;

	public int specialOfferGenerateTime;

	public List<ItemPackConfiguration> specialOffers;

	public List<int> boughtSpecialOffers;

	public int craftForAdCount;

	public long craftForAdTime;

	public AchievementCounter achievementCounter;

	public bool specialOfferShown;

	/// <summary>
	/// Starts at -1 for a new game and is otherwise copied from the save.
	/// </summary>
	public int typhoonTimer = -1;

	/// <summary>
	/// start_order_id values of special and super orders whose rewards were collected in
	/// GetOrderReward.
	/// </summary>
	public List<int> completedHeroOrders = new List<int>();

	public List<UserBoatCost> LastBoatCost = new List<UserBoatCost>();

	public List<string> CompletedTutorials = new List<string>();

	public List<string> RememberedTutorialsSteps = new List<string>();

	/// <summary>
	/// -1 only until FillGameState sets it to the current time for a new game.
	/// </summary>
	public int LastSessionStart = -1;

	public int NextDailyBonusAt = -1;

	public bool SoundsEnabled = true;

	public bool MusicEnabled = true;

	public int BoughtBoats = 1;

	public List<int> UnwatchedBuildingGroupTypes = new List<int>();

	/// <summary>
	/// Compared with today's unix day in DoAfterCreate; the initial -1 never matches, so the first
	/// check after a fresh start can queue a chest.
	/// </summary>
	public int LastChestDay = -1;

	public int LastOpenedChestDay = -1;

	/// <summary>
	/// DoAfterCreate also allows a new chest on the same day once a full day's seconds have passed
	/// since this time.
	/// </summary>
	public int LastChestTime = -1;

	public List<ItemWithCount> LotteryChests = new List<ItemWithCount>();

	public int RateMeLastTime = -1;

	public int AdsLastDay = -1;

	public int AdsLastHour = -1;

	/// <summary>
	/// Cost item ids of the most recently canceled order only, because CancelOrder replaces the
	/// list rather than appending to it.
	/// </summary>
	public List<int> CanceledOrderItems = new List<int>();

	public int adVideoNumber = 1;

	[NonSerialized]
	public StateHolder<UserItem> myItemsHolder;

	/// <summary>
	/// Static, so it is shared by every GameState instance: each FillGameState call overwrites it,
	/// and the last state built decides its value.
	/// </summary>
	public static bool newGame = true;

	/// <summary>
	/// Capacity is specific_1 of the configuration for the first warehouse building's building_id;
	/// at least one warehouse must exist or the [0] index throws. CanCollect computes the same
	/// value inline.
	/// </summary>
	public int WarehouseMaxCapacity
	{
		get
		{
			return GameConfiguration.GetBuilding(GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_WAREHOUSE)[0].building_id).specific_1;
		}
	}

	/// <summary>
	/// An empty string means no save; any other string is treated as an encoded save to parse.
	/// </summary>
	public GameState(string encodedState = "")
	{
		if (encodedState != string.Empty)
		{
			isEmpty = false;
			try
			{
				// On success both flags end up false, and the early return skips the fresh-state
				// path below.
				GameState savedState = DataSaver.DeserializeData<GameState>(encodedState);
				FillGameState(savedState);
				isCorrupted = false;
				return;
			}
			catch
			{
				isCorrupted = true;
				Debug.Log("SAVE CORRUPTED");
			}
		}
		isEmpty = true;
		FillGameState(null);
	}

	/// <summary>
	/// A userExp of -1 means "use the stored experience item", so -1 itself can't be passed as a
	/// real experience value.
	/// </summary>
	public int getUserLevel(int userExp = -1, bool meVisitingFriend = false)
	{
		int exp = ((userExp != -1) ? userExp : getItemCount(ItemConfiguration.ITEM_EXP, meVisitingFriend));
		int level = 1;
		// Walks level thresholds from index 1 upwards and keeps the last one reached, stopping at
		// the first unmet threshold. For example, with thresholds 0, 100 and 250 at indexes 1 to
		// 3, an experience of 180 passes 1 and 2, fails 3 and returns 2. If the list has fewer
		// than two entries, the result stays 1.
		for (int i = 1; i < GameConfiguration.levels.dict.Count; i++)
		{
			if (exp >= GameConfiguration.levels.dict[i].exp)
			{
				level = i;
				continue;
			}
			break;
		}
		return level;
	}

	/// <summary>
	/// With meVisitingFriend set, the count comes from GameManager.instance.myGameStateAtFriend
	/// instead of this instance. Ids with no entry count as 0.
	/// </summary>
	public int getItemCount(int itemId, bool meVisitingFriend = false)
	{
		UserItem userItem;
		if (meVisitingFriend)
		{
			GameManager.instance.myGameStateAtFriend.itemsHolder.dict.TryGetValue(itemId, out userItem);
		}
		else
		{
			itemsHolder.dict.TryGetValue(itemId, out userItem);
		}
		return (userItem != null) ? userItem.item_count : 0;
	}

	/// <summary>
	/// Sums counts over every held item whose configured item_type matches; 0 when none match.
	/// </summary>
	public int GetItemCountWithType(int itemType)
	{
		int count = 0;
		foreach (UserItem userItem in itemsHolder.list)
		{
			if (userItem.Configuration.item_type == itemType)
			{
				count += userItem.item_count;
			}
		}
		return count;
	}

	/// <summary>
	/// True as soon as an entry exists for the id, even if its count has dropped to 0.
	/// </summary>
	public bool heroExists(int itemId)
	{
		UserItem userItem;
		itemsHolder.dict.TryGetValue(itemId, out userItem);
		return !(userItem == null);
	}

	/// <summary>
	/// Sums items with an id above 100, which is a different filter from the
	/// IsWarehouseItem/IsWarehouseType test that GetWarehouseItemsCount and CanCollect use.
	/// </summary>
	public int getWarehouseCount()
	{
		int count = 0;
		foreach (UserItem userItem in itemsHolder.list)
		{
			if (userItem.item_id > 100)
			{
				count += userItem.item_count;
			}
		}
		return count;
	}

	/// <summary>
	/// Adds count to an item, creating the entry if needed, then fires change events and runs the
	/// tutorial engine. With meVisitingFriend, the item entry lives in myGameStateAtFriend, but any
	/// hero rewards still go to this instance's heroRewards.
	/// </summary>
	public void addWarehouse(int itemId, int count = 1, bool meVisitingFriend = false)
	{
		UserItem userItem;
		if (meVisitingFriend)
		{
			GameManager.instance.myGameStateAtFriend.itemsHolder.dict.TryGetValue(itemId, out userItem);
		}
		else
		{
			itemsHolder.dict.TryGetValue(itemId, out userItem);
		}
		if (userItem != null)
		{
			// Hero reputation levels are blocks of 100. For example, 180 plus 50 gives level 1
			// before and level 2 after; the count is then set to 200, not 230, and one reward is
			// queued. Only one reward is queued per call even when several levels are crossed: 50
			// plus 250 yields 300 and a single reward.
			if (ItemConfiguration.IsHeroReputation(itemId))
			{
				int heroLevelBefore = Mathf.FloorToInt(userItem.item_count / 100f);
				int heroLevelAfter = Mathf.FloorToInt((userItem.item_count + count) / 100f);
				if (heroLevelAfter > heroLevelBefore)
				{
					userItem.item_count = heroLevelAfter * 100;
					int heroId = HeroConfiguration.HeroReputationToHeroId(itemId);
					// The first level-up of the steel hero always yields a letter; every other
					// level-up asks HeroRewardGenerator, telling it whether this hero already has
					// all configured letters.
					if (heroId == HeroConfiguration.HERO_STEEL && heroLevelBefore == 0)
					{
						heroRewards.add(new UserHeroRewards
						{
							hero_id = heroId,
							hero_reward_type = UserHeroRewards.REWARD_TYPE_LETTER,
							is_taken = 0
						});
					}
					else
					{
						UserHeroRewards generatedReward = HeroRewardGenerator.GenerateReward(AllLettersTaken(heroId), false);
						// The generator's reward is copied into a new record. Letters carry only
						// hero and type, while item rewards also carry the generated item id and
						// count.
						if (generatedReward.hero_reward_type == UserHeroRewards.REWARD_TYPE_LETTER)
						{
							heroRewards.add(new UserHeroRewards
							{
								hero_id = heroId,
								hero_reward_type = UserHeroRewards.REWARD_TYPE_LETTER,
								is_taken = 0
							});
						}
						else
						{
							heroRewards.add(new UserHeroRewards
							{
								hero_id = heroId,
								hero_reward_type = UserHeroRewards.REWARD_TYPE_ITEM,
								item_id = generatedReward.item_id,
								item_count = generatedReward.item_count,
								is_taken = 0
							});
						}
					}
					// Reports the level reached after clamping, which is the same heroLevelAfter
					// used above.
					AnalyticsProcessor.TrackHeroLevelUp(HeroConfiguration.HeroReputationToHeroId(itemId), heroLevelAfter);
				}
				else
				{
					userItem.item_count += count;
				}
			}
			else
			{
				userItem.item_count += count;
			}
		}
		else
		{
			// A first gain creates the entry with exactly count; the hero reputation clamping
			// above doesn't apply to new entries.
			UserItem newItem = new UserItem(itemId, count);
			if (meVisitingFriend)
			{
				GameManager.instance.myGameStateAtFriend.itemsHolder.add(newItem);
			}
			else
			{
				itemsHolder.add(newItem);
			}
		}
		if (itemId == ItemConfiguration.ITEM_GOLD)
		{
			SoundPlayer.instance.PlayMoney();
		}
		// Three granularities are fired in order: per item id, any item, and per item type. The
		// type lookup needs a configuration for every added id.
		EventManager.TriggerEvent("EventManager.ItemCountChanged." + itemId);
		EventManager.TriggerEvent("EventManager.ItemCountChanged");
		ItemConfiguration itemConfiguration = GameConfiguration.GetItem(itemId);
		EventManager.TriggerEvent("EventManager.ItemCountChangedtype" + itemConfiguration.item_type);
		GameManager.instance.TutorialEngine.Process();
	}

	private void AddAllLetters(int heroId, int itemId)
	{
		int lettersCount = GetLettersCount(heroId);
		int rewardStingsCount = GameConfiguration.GetRewardStingsCount(heroId);
		int missingLettersCount = Math.Abs(GetLettersCount(heroId) - GameConfiguration.GetRewardStingsCount(heroId));
		for (int i = 0; i < missingLettersCount - 1; i++)
		{
			heroRewards.add(new UserHeroRewards
			{
				hero_id = HeroConfiguration.HeroReputationToHeroId(itemId),
				hero_reward_type = UserHeroRewards.REWARD_TYPE_LETTER,
				is_taken = 0
			});
		}
	}

	/// <summary>
	/// Only subtracts when the held count covers the request; otherwise nothing changes and no
	/// event fires. The entry must already exist, because the found item is read without a null
	/// check.
	/// </summary>
	public void decreaseWarehouse(int itemId, int count, bool meVisitingFriend = false)
	{
		UserItem userItem;
		if (meVisitingFriend)
		{
			GameManager.instance.myGameStateAtFriend.itemsHolder.dict.TryGetValue(itemId, out userItem);
		}
		else
		{
			itemsHolder.dict.TryGetValue(itemId, out userItem);
		}
		if (userItem.item_id == itemId && userItem.item_count >= count)
		{
			userItem.item_count -= count;
			// Decreased events fire before Changed events. Unlike addWarehouse, no per-type event
			// is fired and the tutorial engine is not processed.
			EventManager.TriggerEvent("EventManager.ItemCountDecreased." + itemId);
			EventManager.TriggerEvent("EventManager.ItemCountDecreased");
			EventManager.TriggerEvent("EventManager.ItemCountChanged." + itemId);
			EventManager.TriggerEvent("EventManager.ItemCountChanged");
		}
	}

	/// <summary>
	/// Stops at the first shortfall. An empty dictionary returns true.
	/// </summary>
	public bool HasItems(Dictionary<int, int> items, bool meVisitingFriend = false)
	{
		foreach (KeyValuePair<int, int> requiredItem in items)
		{
			if (getItemCount(requiredItem.Key, meVisitingFriend) < requiredItem.Value)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Reads the public fields item_id and item_count from each element's runtime type by
	/// reflection, so any element type with those two fields works. Properties aren't found by
	/// GetField, and an empty list returns true.
	/// </summary>
	public bool HasItems<T>(List<T> items, bool meVisitingFriend = false)
	{
		for (int i = 0; i < items.Count; i++)
		{
			Type type = items[i].GetType();
			FieldInfo itemIdField = type.GetField("item_id");
			FieldInfo itemCountField = type.GetField("item_count");
			int itemId = Convert.ToInt32(itemIdField.GetValue(items[i]));
			int itemCount = Convert.ToInt32(itemCountField.GetValue(items[i]));
			if (getItemCount(itemId, meVisitingFriend) < itemCount)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Grants each element through addWarehouse, then updates achievements on the global game state
	/// and reports the gain to analytics with its source.
	/// </summary>
	public void AddItems<T>(List<T> items, string source = "Unknown", int sourceId = 0, bool meVisitingFriend = false)
	{
		for (int i = 0; i < items.Count; i++)
		{
			Type type = items[i].GetType();
			FieldInfo itemIdField = type.GetField("item_id");
			FieldInfo itemCountField = type.GetField("item_count");
			int itemId = Convert.ToInt32(itemIdField.GetValue(items[i]));
			int itemCount = Convert.ToInt32(itemCountField.GetValue(items[i]));
			addWarehouse(itemId, itemCount, meVisitingFriend);
			// Gold counts toward the money achievement unless it came from the "Bank" or
			// "BuyWindow" sources.
			if (source != "Bank" && source != "BuyWindow" && itemId == ItemConfiguration.ITEM_GOLD)
			{
				GameManager.instance.gameState.achievementCounter.IncrementAchievement(AchievementConfiguration.ACHIEVEMENT_TYPE_MONEY, itemCount);
			}
			ItemConfiguration itemConfiguration = GameConfiguration.GetItem(itemId);
			// Every collection-type item adds its count to the collections achievement, whatever
			// the source.
			if (itemConfiguration.item_type == ItemConfiguration.ITEM_TYPE_COLLECTION)
			{
				GameManager.instance.gameState.achievementCounter.IncrementAchievement(AchievementConfiguration.ACHIEVEMENT_TYPE_COLLECTIONS, itemCount);
			}
			AnalyticsProcessor.TrackResourceIncrease(itemId, itemCount, source, sourceId);
		}
	}

	/// <summary>
	/// Does not check stock itself. decreaseWarehouse skips any item that is short, so callers such
	/// as TryToBuy check HasItems first.
	/// </summary>
	public void DecreaseItems<T>(List<T> items, string source, string sourceId, bool meVisitingFriend = false)
	{
		for (int i = 0; i < items.Count; i++)
		{
			Type type = items[i].GetType();
			FieldInfo itemIdField = type.GetField("item_id");
			FieldInfo itemCountField = type.GetField("item_count");
			int itemId = Convert.ToInt32(itemIdField.GetValue(items[i]));
			int itemCount = Convert.ToInt32(itemCountField.GetValue(items[i]));
			decreaseWarehouse(itemId, itemCount, meVisitingFriend);
			AnalyticsProcessor.TrackResourceDecrease(itemId, itemCount, source, sourceId);
		}
	}

	/// <summary>
	/// Only items passing IsWarehouseItem add to the incoming total. For example, with capacity 50,
	/// 45 stored and 6 incoming, 51 exceeds 50 and the method returns false; exactly 50 is allowed.
	/// </summary>
	public bool CanCollect<T>(List<T> items, bool meVisitingFriend = false)
	{
		int warehouseCountToCollect = 0;
		for (int i = 0; i < items.Count; i++)
		{
			Type type = items[i].GetType();
			FieldInfo itemIdField = type.GetField("item_id");
			FieldInfo itemCountField = type.GetField("item_count");
			int itemId = Convert.ToInt32(itemIdField.GetValue(items[i]));
			int itemCount = Convert.ToInt32(itemCountField.GetValue(items[i]));
			if (ItemConfiguration.IsWarehouseItem(itemId))
			{
				warehouseCountToCollect += itemCount;
			}
		}
		float warehouseCapacity = GameConfiguration.GetBuilding(GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_WAREHOUSE)[0].building_id).specific_1;
		return warehouseCountToCollect + GetWarehouseItemsCount() <= warehouseCapacity;
	}

	/// <summary>
	/// On success it optionally grants the items and then calls onCollect. On failure onCollect is
	/// never called; instead the warehouse upgrade window opens for the first warehouse building.
	/// </summary>
	public void TryToCollect<T>(List<T> items, string source, int sourceId, Action onCollect, bool addAfterCollect = true, bool meVisitingFriend = false)
	{
		if (CanCollect(items, meVisitingFriend))
		{
			if (addAfterCollect)
			{
				AddItems(items, source, sourceId, meVisitingFriend);
			}
			onCollect();
			return;
		}
		AnalyticsProcessor.TrackWarehouseFull();
		GameManager.instance.GUI.showWindow("FinalizeWindow", null, delegate
		{
			GameManager.instance.GUI.GetWindow("FinalizeWindow").GetComponent<FinalizeWindow>().Init(GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_WAREHOUSE)[0], delegate
			{
				// Incrementing building_id moves the warehouse to the next building configuration,
				// which is where the capacity value is read from. The placed building is then
				// refreshed so its view matches.
				GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_WAREHOUSE)[0].building_id++;
				GameManager.instance.location.PlacedBuildings[GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_WAREHOUSE)[0]].UpdateState();
			});
		});
	}

	/// <summary>
	/// Pays and calls back immediately when everything is in stock. Otherwise the first missing
	/// item decides the outcome: the bank for diamonds, the energy window for energy, or the buy
	/// window for anything else.
	/// </summary>
	public void TryToBuy<T>(List<T> items, string source, string sourceId, Action callback, bool decreaseAfterBuy = true, bool meVisitingFriend = false)
	{
		if (HasItems(items, meVisitingFriend))
		{
			if (decreaseAfterBuy)
			{
				DecreaseItems(items, source, sourceId, meVisitingFriend);
			}
			callback();
			return;
		}
		List<UserItem> absentItems = GetAbsentItems(items, meVisitingFriend);
		// If nothing is reported missing, the method returns without paying and without calling
		// back.
		if (absentItems.Count <= 0)
		{
			return;
		}
		if (absentItems[0].item_id == ItemConfiguration.ITEM_DIAMONDS)
		{
			GameManager.instance.GUI.ShowBankWithCrystals();
			return;
		}
		if (absentItems[0].item_id == ItemConfiguration.ITEM_ENERGY)
		{
			// The energy window gets two values: the current energy and the energy needed after
			// the shortfall is covered. For example, holding 3 and missing 7 passes [3, 10].
			int itemCount = getItemCount(ItemConfiguration.ITEM_ENERGY);
			List<int> levels = new List<int>
			{
				itemCount,
				itemCount + absentItems[0].item_count
			};
			GameManager.instance.GUI.ShowEnergyWindow(levels);
			return;
		}
		// The buy window receives a freshly computed absent list. Its completion callback repeats
		// the same payment and callback as the success path.
		GameManager.instance.GUI.showWindow("BuyWindow", GetAbsentItems(items, meVisitingFriend), delegate
		{
			if (decreaseAfterBuy)
			{
				DecreaseItems(items, source, sourceId, meVisitingFriend);
			}
			callback();
		});
		// The gold shortage is reported with sourceId whenever gold appears among the requested
		// items, after the window has been requested.
		if (Helpers.GetItemWithCount(items, ItemConfiguration.ITEM_GOLD) != null)
		{
			AnalyticsProcessor.TrackNotEnoughGold(sourceId);
		}
	}

	/// <summary>
	/// Shortfalls are rounded up to whole packs when an item comes in packs. For example, missing 7
	/// of an item with pack_count 5 gives ceil(7 / 5) = 2 packs, so 10 is reported. Items in stock
	/// don't appear in the result.
	/// </summary>
	public List<UserItem> GetAbsentItems<T>(List<T> items, bool meVisitingFriend = false)
	{
		List<UserItem> absentItems = new List<UserItem>();
		for (int i = 0; i < items.Count; i++)
		{
			Type type = items[i].GetType();
			FieldInfo itemIdField = type.GetField("item_id");
			FieldInfo itemCountField = type.GetField("item_count");
			int itemId = Convert.ToInt32(itemIdField.GetValue(items[i]));
			int itemCount = Convert.ToInt32(itemCountField.GetValue(items[i]));
			int missingCount = itemCount - getItemCount(itemId, meVisitingFriend);
			if (missingCount > 0)
			{
				ItemConfiguration itemConfiguration = GameConfiguration.GetItem(itemId);
				if (itemConfiguration.pack_count > 1)
				{
					missingCount = Mathf.CeilToInt((float)missingCount / itemConfiguration.pack_count) * itemConfiguration.pack_count;
				}
				absentItems.Add(new UserItem(itemId, missingCount));
			}
		}
		return absentItems;
	}

	public void PickAnyStartingAction()
	{
		// Keeps item packs with a positive priority and an action_type of 2, in configuration list
		// order. Only the first one that passes CheckActionRestrictions is started.
		List<ItemPackConfiguration> startingActions = GameConfiguration.itemPackConfiguration.list.Where((ItemPackConfiguration itemPack) => itemPack.priority > 0 && itemPack.action_type > 0 && itemPack.action_type == 2).ToList();
		foreach (ItemPackConfiguration itemPack in startingActions)
		{
			if (GameConfiguration.CheckActionRestrictions(itemPack))
			{
				AddAction(itemPack);
				break;
			}
		}
	}

	/// <summary>
	/// The action runs for the pack's duration and becomes available again after a further
	/// cooldown. For example, with the current time T, duration 3600 and cooldown 600, finish_time
	/// is T+3600 and new_finish_time is T+4200. The player's level at start is stored with it.
	/// </summary>
	public void AddAction(ItemPackConfiguration itemPackConfiguration)
	{
		int currentTime = Helpers.GetCurrentTime();
		actionsHolder.add(new UserAction
		{
			action_id = itemPackConfiguration.id,
			start_time = currentTime,
			finish_time = currentTime + itemPackConfiguration.duration,
			get = 0,
			new_finish_time = currentTime + itemPackConfiguration.duration + itemPackConfiguration.cooldown,
			user_level = getUserLevel()
		});
	}

	/// <summary>
	/// Sending pays the order cost through TryToBuy, which may open purchase windows first. Only
	/// hero reputation results are granted now; the remaining results are granted later by
	/// GetOrderReward.
	/// </summary>
	public void SendOrder(UserOrder order, Action onSend)
	{
		TryToBuy(order.cost, "Order", order.pattern.ToString(), delegate
		{
			List<UserOrderResult> reputationResults = order.result.Where((UserOrderResult result) => ItemConfiguration.IsHeroReputation(result.item_id)).ToList();
			AddItems(reputationResults, "Order", order.pattern);
			if (GameManager.instance.TutorialEngine.IsQuestCompleted("Tutorial_09"))
			{
				// The icon animation is skipped until tutorial quest Tutorial_09 is completed, but
				// the items are granted either way.
				FlyingIcon.AnimateIcons(reputationResults, GameManager.instance.GUI.normalMode.transform);
			}
			// finish = -1 marks the order as sent, which excludes it from GetReadyOrdersCount.
			// onSend runs before the completion counter and analytics.
			order.finish = -1;
			onSend();
			OrdersCompleteCount++;
			AnalyticsProcessor.TrackOrderSend(order.pattern, order.index);
		});
	}

	public void GetOrderReward(UserOrder order, Transform transform)
	{
		// Normal orders raise lastStartOrderId to the highest start id seen. Special and super
		// orders are recorded in completedHeroOrders instead.
		if (order.IsNormal && order.start_order_id > lastStartOrderId)
		{
			lastStartOrderId = order.start_order_id;
		}
		else if (order.IsSpecial || order.IsSuper)
		{
			completedHeroOrders.Add(order.start_order_id);
		}
		if (order.IsNormal)
		{
			// A normal order may gain one extra collection item for its region. The decision and
			// the item come from CollectionItemGenerator, using the current level and the order's
			// region.
			CollectionItemGenerator collectionItemGenerator = new CollectionItemGenerator(this, 5);
			if (collectionItemGenerator.ShouldGenerateItem(getUserLevel(), order.RegionId))
			{
				int collectionItemId = collectionItemGenerator.GenerateItem(order.RegionId);
				UserOrderResult collectionItemResult = new UserOrderResult
				{
					item_id = collectionItemId,
					item_count = 1
				};
				order.result.Add(collectionItemResult);
			}
		}
		// With any active subscription, gold results are rewritten in place on order.result before
		// granting, so the order object keeps the boosted amounts.
		if (HasActiveSubscriptions())
		{
			foreach (UserOrderResult orderResult in order.result)
			{
				if (orderResult.item_id == ItemConfiguration.ITEM_GOLD)
				{
					orderResult.item_count = SubscriptionConfiguration.IncreaseRewardCount(orderResult.item_count);
				}
			}
		}
		// This grants everything SendOrder held back: all non-reputation results, including any
		// added collection item.
		List<UserOrderResult> nonReputationResults = order.result.Where((UserOrderResult result) => !ItemConfiguration.IsHeroReputation(result.item_id)).ToList();
		AddItems(nonReputationResults, "Order", order.pattern);
		FlyingIcon.AnimateIcons(nonReputationResults, transform);
		// Counting super orders before the deletion and after OrdersGenerator.CheckCount detects
		// whether a new super order was generated. If one was, the entrance animation shows the
		// hero of the first super order's reputation result.
		int superOrdersBefore = ordersHolder.list.Count((UserOrder userOrder) => userOrder.IsSuper);
		ordersHolder.delete(order);
		OrdersGenerator.CheckCount();
		if (ordersHolder.list.Count((UserOrder userOrder) => userOrder.IsSuper) > superOrdersBefore)
		{
			UserOrder superOrder = ordersHolder.list.Where((UserOrder userOrder) => userOrder.IsSuper).ToList().First();
			UserOrderResult heroReputationResult = superOrder.result.Where((UserOrderResult resultItem) => ItemConfiguration.IsHeroReputation(resultItem.item_id)).ToList().First();
			int heroId = HeroConfiguration.HeroReputationToHeroId(heroReputationResult.item_id);
			GameManager.instance.GUI.normalMode.superHeroIndicator.AnimateEntrance(heroId, order.result.Count);
		}
		// The world map achievement is set to the current number of unlocked regions rather than
		// incremented.
		GameManager.instance.gameState.achievementCounter.SetCount(AchievementConfiguration.ACHIEVEMENT_TYPE_WORLD_MAP, OrdersGenerator.GetUnlockedRegions(false).Count);
		GameManager.instance.TutorialEngine.Process();
	}

	public void CancelOrder(UserOrder order)
	{
		// The order stays in the holder during the cancel period; CheckCanceledOrders removes it
		// once cancel_finish_time has passed.
		int currentTime = Helpers.GetCurrentTime();
		order.cancel_start_time = currentTime;
		// The level's orders_cancel_time is multiplied by 60 before being added to the current
		// time. For example, 5 gives a finish 300 later.
		order.cancel_finish_time = currentTime + LevelConfiguration.getCurrentLevelConfiguration().orders_cancel_time * 60;
		CanceledOrderItems = new List<int>();
		foreach (UserOrderCost orderCost in order.cost)
		{
			CanceledOrderItems.Add(orderCost.item_id);
		}
		OrdersCanceledCount++;
		AnalyticsProcessor.TrackOrderCanceled(order.pattern, order.index);
		EventManager.TriggerEvent("EventManager.OrdersUpdated");
	}

	/// <summary>
	/// Removes at most one expired canceled order per call, then refills orders and runs
	/// additionalAction. The break also stops iteration over a list that deleteById has just
	/// changed. A cancel_finish_time of 0 or less means the order was never canceled.
	/// </summary>
	public void CheckCanceledOrders(Action additionalAction)
	{
		int currentTime = Helpers.GetCurrentTime();
		for (int i = 0; i < ordersHolder.list.Count; i++)
		{
			UserOrder userOrder = ordersHolder.list[i];
			if (userOrder.cancel_finish_time > 0 && currentTime >= userOrder.cancel_finish_time)
			{
				ordersHolder.deleteById(userOrder.id);
				OrdersGenerator.CheckCount();
				additionalAction();
				break;
			}
		}
	}

	public List<UserOrder> getOrdersByPattern(int pattern)
	{
		List<UserOrder> orders = new List<UserOrder>();
		for (int i = 0; i < ordersHolder.list.Count; i++)
		{
			if (ordersHolder.list[i].pattern == pattern)
			{
				orders.Add(ordersHolder.list[i]);
			}
		}
		return orders;
	}

	/// <summary>
	/// Skips items that fail the warehouse id or type test and items with a count of 0 or less,
	/// then filters by tab.
	/// </summary>
	public List<UserItem> GetWarehouseItems(int warehouseTabIndex = WarehouseWindow.TabIndexAll)
	{
		List<UserItem> warehouseItems = new List<UserItem>();
		for (int i = 0; i < itemsHolder.list.Count; i++)
		{
			ItemConfiguration itemConfiguration = GameConfiguration.GetItem(itemsHolder.list[i].item_id);
			if (!ItemConfiguration.IsWarehouseItem(itemConfiguration.id) || !ItemConfiguration.IsWarehouseType(itemConfiguration.item_type) || itemsHolder.list[i].item_count <= 0)
			{
				continue;
			}
			switch (warehouseTabIndex)
			{
			// The default branch covers TabIndexAll and any index not matched by the cases below.
			default:
				warehouseItems.Add(itemsHolder.list[i]);
				break;
			case WarehouseWindow.TabIndexCrops:
				if (itemConfiguration.item_building_type == ItemConfiguration.ITEM_BUILDING_TYPE_PLANT || itemConfiguration.item_building_type == ItemConfiguration.ITEM_BUILDING_TYPE_TREE)
				{
					warehouseItems.Add(itemsHolder.list[i]);
				}
				break;
			case WarehouseWindow.TabIndexMaterials:
				// Materials are exactly the items that are neither crops (plant, tree) nor
				// products (factory, animal, trash).
				if (itemConfiguration.item_building_type != ItemConfiguration.ITEM_BUILDING_TYPE_PLANT && itemConfiguration.item_building_type != ItemConfiguration.ITEM_BUILDING_TYPE_TREE && itemConfiguration.item_building_type != ItemConfiguration.ITEM_BUILDING_TYPE_FACTORY && itemConfiguration.item_building_type != ItemConfiguration.ITEM_BUILDING_TYPE_ANIMAL && itemConfiguration.item_building_type != ItemConfiguration.ITEM_BUILDING_TYPE_TRASH)
				{
					warehouseItems.Add(itemsHolder.list[i]);
				}
				break;
			case WarehouseWindow.TabIndexProducts:
				if (itemConfiguration.item_building_type == ItemConfiguration.ITEM_BUILDING_TYPE_FACTORY || itemConfiguration.item_building_type == ItemConfiguration.ITEM_BUILDING_TYPE_ANIMAL || itemConfiguration.item_building_type == ItemConfiguration.ITEM_BUILDING_TYPE_TRASH)
				{
					warehouseItems.Add(itemsHolder.list[i]);
				}
				break;
			}
		}
		return warehouseItems;
	}

	public void UseMineTool(ItemConfiguration toolConfiguration)
	{
		// Adds one reward record with count 1 for each id returned by GenerateMineRewards, so
		// repeated ids become separate records.
		List<int> rewardItemIds = GameConfiguration.GenerateMineRewards(toolConfiguration);
		foreach (int itemId in rewardItemIds)
		{
			mineRewardHolder.add(new UserMineReward
			{
				item_id = itemId,
				item_count = 1
			});
		}
	}

	public int GetWarehouseItemsCount()
	{
		// Total count of items passing both the warehouse id and type tests; CanCollect compares
		// this against capacity.
		return itemsHolder.list.Sum((UserItem userItem) => (!ItemConfiguration.IsWarehouseItem(userItem.item_id) || !ItemConfiguration.IsWarehouseType(userItem.Configuration.item_type)) ? 0 : userItem.item_count);
	}

	/// <summary>
	/// Returns the first seed attached to the building, or null if none is.
	/// </summary>
	public UserSeed getUserSeed(int buildingId)
	{
		foreach (UserSeed seed in seedsHolder.list)
		{
			if (seed.userBuildingId == buildingId)
			{
				return seed;
			}
		}
		return null;
	}

	public List<UserAnimal> getUserAnimals(int buildingId)
	{
		List<UserAnimal> animals = new List<UserAnimal>();
		foreach (UserAnimal animal in animalsHolder.list)
		{
			if (animal.city_building_id == buildingId)
			{
				animals.Add(animal);
			}
		}
		return animals;
	}

	public List<UserAnimal> getUserAnimalsByType(int animalId)
	{
		List<UserAnimal> animals = new List<UserAnimal>();
		foreach (UserAnimal animal in animalsHolder.list)
		{
			if (animal.animal_id == animalId)
			{
				animals.Add(animal);
			}
		}
		return animals;
	}

	/// <summary>
	/// Keeps the order of buildingsHolder.list. Callers treat element [0] of the warehouse type as
	/// the warehouse.
	/// </summary>
	public List<UserBuilding> GetBuildingsByType(int type)
	{
		List<UserBuilding> buildings = new List<UserBuilding>();
		foreach (UserBuilding building in buildingsHolder.list)
		{
			if (building.configuration.type == type)
			{
				buildings.Add(building);
			}
		}
		return buildings;
	}

	public int GetBuildingCountWithType(int buildingType)
	{
		int count = 0;
		foreach (UserBuilding building in buildingsHolder.list)
		{
			if (building.configuration.type == buildingType)
			{
				count++;
			}
		}
		return count;
	}

	public List<UserBuilding> GetBuildingsByGroupType(int groupType)
	{
		List<UserBuilding> buildings = new List<UserBuilding>();
		foreach (UserBuilding building in buildingsHolder.list)
		{
			if (building.configuration.group_type == groupType)
			{
				buildings.Add(building);
			}
		}
		return buildings;
	}

	public List<UserBuilding> GetBuildingsBySubType(int subType)
	{
		List<UserBuilding> buildings = new List<UserBuilding>();
		foreach (UserBuilding building in buildingsHolder.list)
		{
			if (building.configuration.sub_type == subType)
			{
				buildings.Add(building);
			}
		}
		return buildings;
	}

	/// <summary>
	/// Counts buildings of the group that are currently in storage rather than placed.
	/// </summary>
	public int GetBuildingStorageCount(int groupType)
	{
		int count = 0;
		foreach (UserBuilding building in buildingsHolder.list)
		{
			if (building.configuration.group_type == groupType && building.InStorage)
			{
				count++;
			}
		}
		return count;
	}

	public UserBuilding GetStorageBuilding(int groupType)
	{
		foreach (UserBuilding building in buildingsHolder.list)
		{
			if (building.configuration.group_type == groupType && building.InStorage)
			{
				return building;
			}
		}
		return null;
	}

	public UserExtension GetUserExtension(int extensionId)
	{
		foreach (UserExtension extension in extensionsHolder.list)
		{
			if (extension.extensionId == extensionId)
			{
				return extension;
			}
		}
		return null;
	}

	/// <summary>
	/// An extension counts as started when it is ready, building or waiting to be finalized.
	/// </summary>
	public int GetStartedExtensionsCount()
	{
		int count = 0;
		foreach (UserExtension extension in extensionsHolder.list)
		{
			if (extension.isReady || extension.isBuilding || extension.needFinalize)
			{
				count++;
			}
		}
		return count;
	}

	public int GetUserExtensionsReadyCount()
	{
		int count = 0;
		foreach (UserExtension extension in extensionsHolder.list)
		{
			count += (extension.isReady ? 1 : 0);
		}
		return count;
	}

	public UserTree GetUserTree(int buildignId)
	{
		foreach (UserTree tree in treesHolder.list)
		{
			if (tree.userBuildingId == buildignId)
			{
				return tree;
			}
		}
		return null;
	}

	/// <summary>
	/// Returns null when the room has no record; AddAbsentRooms in DoAfterCreate fills in records
	/// for every configured room.
	/// </summary>
	public UserRoom GetUserRoom(int roomId)
	{
		UserRoom userRoom;
		roomsHolder.dict.TryGetValue(roomId, out userRoom);
		return userRoom;
	}

	/// <summary>
	/// Returns one new UserItem per configured room item, with the held count or 0, so changing the
	/// result doesn't change the player's items.
	/// </summary>
	public List<UserItem> GetRoomItems(int roomId)
	{
		List<UserItem> roomItems = new List<UserItem>();
		List<ItemConfiguration> roomItemConfigurations = GameConfiguration.GetRoomItems(roomId);
		foreach (ItemConfiguration itemConfiguration in roomItemConfigurations)
		{
			int itemCount = getItemCount(itemConfiguration.id);
			roomItems.Add(new UserItem(itemConfiguration.id, itemCount));
		}
		return roomItems;
	}

	/// <summary>
	/// Creates a record for every configured room missing from roomsHolder, so newly configured
	/// rooms appear in old saves.
	/// </summary>
	private void AddAbsentRooms()
	{
		foreach (RoomConfiguration roomConfiguration in GameConfiguration.roomConfiguration.list)
		{
			if (!roomsHolder.dict.ContainsKey(roomConfiguration.id))
			{
				roomsHolder.add(new UserRoom(roomConfiguration.id));
			}
		}
	}

	public List<UserRoom> GetOpenedRoomsForRegion(int regionId)
	{
		List<UserRoom> rooms = new List<UserRoom>();
		foreach (UserRoom room in roomsHolder.list)
		{
			if (room.Configuration.Region == regionId && room.IsOpened)
			{
				rooms.Add(room);
			}
		}
		return rooms;
	}

	public bool HasOpenedRoomsWithRegion(int regionId)
	{
		foreach (UserRoom room in roomsHolder.list)
		{
			if (room.Configuration.Region == regionId && room.IsOpened)
			{
				return true;
			}
		}
		return false;
	}

	public bool HasActiveEvent
	{
		get
		{
			return GetCurrentEvent() != null;
		}
	}

	/// <summary>
	/// Picks the event with the largest positive start_time, keeping the earlier one on ties. If
	/// that latest event has ended, null is returned even when an older event is still running.
	/// </summary>
	public UserEvent GetCurrentEvent()
	{
		UserEvent latestEvent = null;
		int latestStartTime = 0;
		foreach (UserEvent userEvent in userEvents.list)
		{
			if (userEvent.start_time > latestStartTime)
			{
				latestEvent = userEvent;
				latestStartTime = userEvent.start_time;
			}
		}
		if (latestEvent != null)
		{
			int currentTime = Helpers.GetCurrentTime();
			// An end_time of -1 means the event has no end.
			if (latestEvent.end_time == -1 || (latestEvent.end_time != -1 && currentTime <= latestEvent.end_time))
			{
				return latestEvent;
			}
		}
		return null;
	}

	/// <summary>
	/// Among UFOs whose window from start_time to cooldown_end_time contains the current time,
	/// returns the one whose cooldown ends last, or null if none qualifies.
	/// </summary>
	public UserUfo GetCurrentUfo(UserEvent userEvent)
	{
		int currentTime = Helpers.GetCurrentTime();
		UserUfo currentUfo = null;
		int latestCooldownEndTime = 0;
		foreach (UserUfo ufo in userEvent.ufos)
		{
			if (currentTime >= ufo.start_time && currentTime <= ufo.cooldown_end_time && ufo.cooldown_end_time > latestCooldownEndTime)
			{
				currentUfo = ufo;
				latestCooldownEndTime = ufo.cooldown_end_time;
			}
		}
		return currentUfo;
	}

	public bool HasCollectionReward(int rewardId)
	{
		foreach (UserCollectionReward collectionReward in collectionRewards.list)
		{
			if (collectionReward.rewardId == rewardId)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Highest reward_number already taken for the room; 0 when none has been taken.
	/// </summary>
	public int MaxCollectionRewardNumber(int roomId)
	{
		int maxRewardNumber = 0;
		foreach (UserCollectionReward collectionReward in collectionRewards.list)
		{
			if (collectionReward.Configuration.room_id == roomId && collectionReward.Configuration.reward_number > maxRewardNumber)
			{
				maxRewardNumber = collectionReward.Configuration.reward_number;
			}
		}
		return maxRewardNumber;
	}

	/// <summary>
	/// Records the reward as taken; this method does no duplicate check.
	/// </summary>
	public void SetRewardTaken(int rewardId)
	{
		collectionRewards.add(new UserCollectionReward(rewardId));
	}

	/// <summary>
	/// The building is created at position 0,0 and then marked finalized and placed in storage, so
	/// it counts in GetBuildingStorageCount.
	/// </summary>
	public UserBuilding AddBuildingToStorage(int buildingId)
	{
		BuildingConfiguration building = GameConfiguration.GetBuilding(buildingId);
		UserBuilding userBuilding = new UserBuilding(building, 0, 0);
		userBuilding.status = UserBuilding.STATUS_FINALIZED;
		userBuilding.position = UserBuilding.POSITION_IN_STORAGE;
		buildingsHolder.add(userBuilding);
		return userBuilding;
	}

	public UserRoom GetOpenedRoom()
	{
		foreach (UserRoom room in roomsHolder.list)
		{
			if (room.IsOpened)
			{
				return room;
			}
		}
		return null;
	}

	/// <summary>
	/// Counts rooms that are opened or empty.
	/// </summary>
	public int GetOpenRoomCount()
	{
		int count = 0;
		foreach (UserRoom room in roomsHolder.list)
		{
			if (room.IsOpened || room.IsEmpty)
			{
				count++;
			}
		}
		return count;
	}

	public UserRoom GetEmptyRoom()
	{
		foreach (UserRoom room in roomsHolder.list)
		{
			if (room.IsEmpty)
			{
				return room;
			}
		}
		return null;
	}

	public UserOrder GetSuperOrder()
	{
		foreach (UserOrder order in ordersHolder.list)
		{
			if (order.IsSuper)
			{
				return order;
			}
		}
		return null;
	}

	/// <summary>
	/// An ignorePattern of 0 ignores no pattern. A ready order is affordable with the global game
	/// state's items, has not been sent (finish != -1) and is not being canceled.
	/// </summary>
	public int GetReadyOrdersCount(int ignorePattern = 0)
	{
		int count = 0;
		foreach (UserOrder order in ordersHolder.list)
		{
			if ((ignorePattern == 0 || order.pattern != ignorePattern) && GameManager.instance.gameState.HasItems(order.cost) && order.finish != -1 && order.cancel_finish_time <= 0)
			{
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// Returns the first action still running and not yet collected (get == 0), or null.
	/// </summary>
	public UserAction GetActiveUserAction()
	{
		int currentTime = Helpers.GetCurrentTime();
		foreach (UserAction action in actionsHolder.list)
		{
			if (currentTime < action.finish_time && action.get == 0)
			{
				return action;
			}
		}
		return null;
	}

	/// <summary>
	/// Sums, over every configured room, the number of complete sets held minus the highest reward
	/// number already taken. For example, 2 complete sets with reward 1 taken adds 1.
	/// </summary>
	public int GetCollectionNotTakenRewards()
	{
		int notTakenCount = 0;
		foreach (RoomConfiguration roomConfiguration in GameConfiguration.roomConfiguration.list)
		{
			int maxRewardNumber = MaxCollectionRewardNumber(roomConfiguration.id);
			int collectionCount = GetCollectionCount(roomConfiguration.id);
			notTakenCount += collectionCount - maxRewardNumber;
		}
		return notTakenCount;
	}

	/// <summary>
	/// The number of complete sets is the smallest held count among the room's items. For example,
	/// counts 3, 1 and 2 give 1. A room with no configured items gives 0, and 999 is the starting
	/// value for the minimum, so it is also the largest possible result.
	/// </summary>
	public int GetCollectionCount(int roomId)
	{
		int collectionCount = 999;
		List<UserItem> roomItems = GetRoomItems(roomId);
		if (roomItems.Count == 0)
		{
			return 0;
		}
		foreach (UserItem userItem in roomItems)
		{
			if (userItem.item_count < collectionCount)
			{
				collectionCount = userItem.item_count;
			}
		}
		return collectionCount;
	}

	/// <summary>
	/// True only when a save was given and it loaded without error.
	/// </summary>
	public bool IsNormal
	{
		get
		{
			return !isEmpty && !isCorrupted;
		}
	}

	public UserSubscription GetSubscription(string subscriptionName)
	{
		foreach (UserSubscription subscription in userSubscriptions.list)
		{
			if (subscription.configuration.stringId == subscriptionName)
			{
				return subscription;
			}
		}
		return null;
	}

	public UserSubscription GetSubscriptionByGoogleId(string subscriptionGoogleId)
	{
		foreach (UserSubscription subscription in userSubscriptions.list)
		{
			if (subscription.configuration.google_id == subscriptionGoogleId)
			{
				return subscription;
			}
		}
		return null;
	}

	public UserSubscription GetSubscriptionByAppleId(string subscriptionAppleId)
	{
		foreach (UserSubscription subscription in userSubscriptions.list)
		{
			if (subscription.configuration.apple_id == subscriptionAppleId)
			{
				return subscription;
			}
		}
		return null;
	}

	/// <summary>
	/// True only when a record with this id exists and is active.
	/// </summary>
	public bool SubscriptionIsActive(int subscriptionId)
	{
		foreach (UserSubscription subscription in userSubscriptions.list)
		{
			if (subscription.subscriptionId == subscriptionId && subscription.isAcitve)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Maps the store id to a configuration and activates it by its string id. Ids with no
	/// configuration are ignored.
	/// </summary>
	public void ActivateSubscriptionByGoogleId(string subscriptionGoogleId)
	{
		Debug.Log("Activate subscription by googleId " + subscriptionGoogleId);
		SubscriptionConfiguration subscriptionByGoogleId = GameConfiguration.GetSubscriptionByGoogleId(subscriptionGoogleId);
		if (subscriptionByGoogleId != null)
		{
			ActivateSubscription(subscriptionByGoogleId.stringId);
		}
	}

	public void ActivateSubscriptionByAppleId(string subscriptionAppleId)
	{
		Debug.Log("Activate subscription by appleId " + subscriptionAppleId);
		SubscriptionConfiguration subscriptionByGoogleId = GameConfiguration.GetSubscriptionByGoogleId(subscriptionAppleId);
		if (subscriptionByGoogleId != null)
		{
			ActivateSubscription(subscriptionByGoogleId.stringId);
		}
	}

	/// <summary>
	/// Deactivates every record whose configuration has the given store id. Records are never
	/// removed.
	/// </summary>
	public void DeactivateSubscriptionByGoogleId(string subscriptionGoogleId)
	{
		foreach (UserSubscription subscription in userSubscriptions.list)
		{
			if (subscription.configuration.google_id == subscriptionGoogleId)
			{
				subscription.isAcitve = false;
			}
		}
	}

	public void DeactivateSubscriptionByAppleId(string subscriptionAppleId)
	{
		foreach (UserSubscription subscription in userSubscriptions.list)
		{
			if (subscription.configuration.apple_id == subscriptionAppleId)
			{
				subscription.isAcitve = false;
			}
		}
	}

	public void DeactivateAllSubscriptions()
	{
		foreach (UserSubscription subscription in userSubscriptions.list)
		{
			subscription.isAcitve = false;
		}
	}

	/// <summary>
	/// The name must resolve to a configuration, because its id is read without a null check.
	/// </summary>
	public void ActivateSubscription(string subscriptionName)
	{
		Debug.Log("Activate subscription " + subscriptionName);
		SubscriptionConfiguration subscriptionByName = GameConfiguration.GetSubscriptionByName(subscriptionName);
		// Does nothing when a record with this id is already active. Otherwise every stored record
		// with a matching name is switched on, and a new record starting now is added only when
		// none exists.
		if (!SubscriptionIsActive(subscriptionByName.id))
		{
			bool subscriptionFound = false;
			foreach (UserSubscription subscription in userSubscriptions.list)
			{
				if (subscription.configuration.stringId == subscriptionName)
				{
					subscriptionFound = true;
					subscription.isAcitve = true;
				}
			}
			if (!subscriptionFound)
			{
				UserSubscription newSubscription = new UserSubscription
				{
					subscriptionId = subscriptionByName.id,
					isAcitve = true,
					startDate = Helpers.GetCurrentTime()
				};
				userSubscriptions.add(newSubscription);
			}
		}
	}

	public bool HasActiveSubscriptions()
	{
		foreach (UserSubscription subscription in userSubscriptions.list)
		{
			if (subscription.isAcitve)
			{
				return true;
			}
		}
		return false;
	}

	public UserSubscription GetActiveSubscription()
	{
		foreach (UserSubscription subscription in userSubscriptions.list)
		{
			if (subscription.isAcitve)
			{
				return subscription;
			}
		}
		return null;
	}

	/// <summary>
	/// Counts letter rewards for the hero whether or not they have been taken.
	/// </summary>
	public int GetLettersCount(int heroId)
	{
		int count = 0;
		foreach (UserHeroRewards heroReward in heroRewards.list)
		{
			if (heroReward.hero_id == heroId && heroReward.hero_reward_type == UserHeroRewards.REWARD_TYPE_LETTER)
			{
				count++;
			}
		}
		return count;
	}

	public UserAchievement GetAchievement(int achievementId)
	{
		foreach (UserAchievement achievement in userAchievements.list)
		{
			if (achievement.achievementId == achievementId)
			{
				return achievement;
			}
		}
		return null;
	}

	/// <summary>
	/// Compares the letters queued so far with the number of configured reward strings for the
	/// hero; addWarehouse passes the result to HeroRewardGenerator.
	/// </summary>
	public bool AllLettersTaken(int heroId)
	{
		return GetLettersCount(heroId) >= GameConfiguration.GetRewardStingsCount(heroId);
	}

	/// <summary>
	/// With a save, each holder comes from the save, with a fallback when it is missing. Items and
	/// buildings fall back to the starting configuration and every other holder to an empty one.
	/// Without a save, everything is built fresh. Both paths end by wrapping achievementsCounts in
	/// a new AchievementCounter.
	/// </summary>
	private void FillGameState(GameState savedState)
	{
		if (savedState != null)
		{
			Debug.Log("Load from save");
			newGame = false;
			itemsHolder = savedState.itemsHolder ?? new StateHolder<UserItem>(getStartItems());
			buildingsHolder = savedState.buildingsHolder ?? new StateHolder<UserBuilding>(getStartBuildings());
			ordersHolder = savedState.ordersHolder ?? new StateHolder<UserOrder>(new List<UserOrder>());
			seedsHolder = savedState.seedsHolder ?? new StateHolder<UserSeed>(new List<UserSeed>());
			animalsHolder = savedState.animalsHolder ?? new StateHolder<UserAnimal>(new List<UserAnimal>());
			boatsHolder = savedState.boatsHolder ?? new StateHolder<UserBoat>(new List<UserBoat>());
			boatCostsHolder = savedState.boatCostsHolder ?? new StateHolder<UserBoatCost>(new List<UserBoatCost>());
			boatRewardsHolder = savedState.boatRewardsHolder ?? new StateHolder<UserBoatReward>(new List<UserBoatReward>());
			extensionsHolder = savedState.extensionsHolder ?? new StateHolder<UserExtension>(new List<UserExtension>());
			treesHolder = savedState.treesHolder ?? new StateHolder<UserTree>(new List<UserTree>());
			mineRewardHolder = savedState.mineRewardHolder ?? new StateHolder<UserMineReward>(new List<UserMineReward>());
			actionsHolder = savedState.actionsHolder ?? new StateHolder<UserAction>(new List<UserAction>());
			heroQuests = savedState.heroQuests ?? new StateHolder<UserHeroQuest>(new List<UserHeroQuest>());
			heroRewards = savedState.heroRewards ?? new StateHolder<UserHeroRewards>(new List<UserHeroRewards>());
			heroChests = savedState.heroChests ?? new StateHolder<UserChest>(new List<UserChest>());
			roomsHolder = savedState.roomsHolder ?? new StateHolder<UserRoom>(new List<UserRoom>());
			userEvents = savedState.userEvents ?? new StateHolder<UserEvent>(new List<UserEvent>());
			collectionRewards = savedState.collectionRewards ?? new StateHolder<UserCollectionReward>(new List<UserCollectionReward>());
			userAchievements = savedState.userAchievements ?? new StateHolder<UserAchievement>(new List<UserAchievement>());
			achievementsCounts = savedState.achievementsCounts ?? new StateHolder<AchievementCount>(new List<AchievementCount>());
			userSubscriptions = savedState.userSubscriptions ?? new StateHolder<UserSubscription>(new List<UserSubscription>());
			userNotifications = savedState.userNotifications ?? new StateHolder<UserNotification>(new List<UserNotification>());
			// Scalar and list fields are copied straight from the save; only specialOffers and
			// boughtSpecialOffers get empty-list fallbacks below.
			lastGeneratedOrderId = savedState.lastGeneratedOrderId;
			typhoonTimer = savedState.typhoonTimer;
			lastStartOrderId = savedState.lastStartOrderId;
			completedHeroOrders = savedState.completedHeroOrders;
			LastBoatCost = savedState.LastBoatCost;
			CompletedTutorials = savedState.CompletedTutorials;
			RememberedTutorialsSteps = savedState.RememberedTutorialsSteps;
			LastSessionStart = savedState.LastSessionStart;
			NextDailyBonusAt = savedState.NextDailyBonusAt;
			CurrentDailyDay = savedState.CurrentDailyDay;
			DaysInGame = savedState.DaysInGame;
			MusicEnabled = savedState.MusicEnabled;
			SoundsEnabled = savedState.SoundsEnabled;
			BoughtBoats = savedState.BoughtBoats;
			LastGeneratedBoatId = savedState.LastGeneratedBoatId;
			PaySum = savedState.PaySum;
			PayCount = savedState.PayCount;
			UnwatchedBuildingGroupTypes = savedState.UnwatchedBuildingGroupTypes;
			LastChestDay = savedState.LastChestDay;
			LastOpenedChestDay = savedState.LastOpenedChestDay;
			LastChestTime = savedState.LastChestTime;
			FacebookIdIsSet = savedState.FacebookIdIsSet;
			FacebookIdEverSet = savedState.FacebookIdEverSet;
			LotteryPayed = savedState.LotteryPayed;
			LotteryChests = savedState.LotteryChests;
			RateMeCanceledTimes = savedState.RateMeCanceledTimes;
			RateMeDontShow = savedState.RateMeDontShow;
			RateMeLastTime = savedState.RateMeLastTime;
			AdsLastDay = savedState.AdsLastDay;
			AdsDailyCount = savedState.AdsDailyCount;
			AdsLastHour = savedState.AdsLastHour;
			AdsHourlyCount = savedState.AdsHourlyCount;
			OrdersCompleteCount = savedState.OrdersCompleteCount;
			OrdersCanceledCount = savedState.OrdersCanceledCount;
			BoatsSendCount = savedState.BoatsSendCount;
			OrdersFromLevelUp = savedState.OrdersFromLevelUp;
			CanceledOrderItems = savedState.CanceledOrderItems;
			TutorialNeighbourHelped = savedState.TutorialNeighbourHelped;
			TutorialNeighbourRewardTaken = savedState.TutorialNeighbourRewardTaken;
			UFOsSent = savedState.UFOsSent;
			UFOsSkipped = savedState.UFOsSkipped;
			SessionNum = savedState.SessionNum;
			startTime = savedState.startTime;
			FirstSession = savedState.FirstSession;
			buyForAdCount = savedState.buyForAdCount;
			firstBuyForAdTime = savedState.firstBuyForAdTime;
			chestsForAdCount = savedState.chestsForAdCount;
			specialOfferGenerateTime = savedState.specialOfferGenerateTime;
			specialOffers = savedState.specialOffers ?? new List<ItemPackConfiguration>();
			boughtSpecialOffers = savedState.boughtSpecialOffers ?? new List<int>();
			craftForAdCount = savedState.craftForAdCount;
			craftForAdTime = savedState.craftForAdTime;
			specialOfferShown = savedState.specialOfferShown;
		}
		else
		{
			Debug.Log("New user");
			newGame = true;
			itemsHolder = new StateHolder<UserItem>(getStartItems());
			buildingsHolder = new StateHolder<UserBuilding>(getStartBuildings());
			ordersHolder = new StateHolder<UserOrder>(new List<UserOrder>());
			seedsHolder = new StateHolder<UserSeed>(new List<UserSeed>());
			animalsHolder = new StateHolder<UserAnimal>(new List<UserAnimal>());
			boatsHolder = new StateHolder<UserBoat>(new List<UserBoat>());
			boatCostsHolder = new StateHolder<UserBoatCost>(new List<UserBoatCost>());
			boatRewardsHolder = new StateHolder<UserBoatReward>(new List<UserBoatReward>());
			extensionsHolder = new StateHolder<UserExtension>(new List<UserExtension>());
			treesHolder = new StateHolder<UserTree>(new List<UserTree>());
			mineRewardHolder = new StateHolder<UserMineReward>(new List<UserMineReward>());
			actionsHolder = new StateHolder<UserAction>(new List<UserAction>());
			heroQuests = new StateHolder<UserHeroQuest>(new List<UserHeroQuest>());
			heroRewards = new StateHolder<UserHeroRewards>(new List<UserHeroRewards>());
			heroChests = new StateHolder<UserChest>(new List<UserChest>());
			roomsHolder = new StateHolder<UserRoom>(new List<UserRoom>());
			userEvents = new StateHolder<UserEvent>(new List<UserEvent>());
			collectionRewards = new StateHolder<UserCollectionReward>(new List<UserCollectionReward>());
			userAchievements = new StateHolder<UserAchievement>(new List<UserAchievement>());
			achievementsCounts = new StateHolder<AchievementCount>(new List<AchievementCount>());
			userSubscriptions = new StateHolder<UserSubscription>(new List<UserSubscription>());
			userNotifications = new StateHolder<UserNotification>(new List<UserNotification>());
			// New players start with the bed building group marked as unwatched.
			UnwatchedBuildingGroupTypes = new List<int>
			{
				BuildingConfiguration.BUILDING_GROUP_TYPE_BED
			};
			LastSessionStart = Helpers.GetCurrentTime();
			NextDailyBonusAt = Helpers.GetCurrentTime();
			// Packs the local year, month and day into one decimal number, YYYYMMDD.
			FirstSession = DateTime.Now.Year * 10000 + DateTime.Now.Month * 100 + DateTime.Now.Day;
			boughtSpecialOffers = new List<int>();
		}
		// Must come after the holders are assigned, because the counter is built over
		// achievementsCounts.
		achievementCounter = new AchievementCounter(achievementsCounts);
	}

	/// <summary>
	/// Call after construction. It queues a hero chest when the player is on their own farm, no
	/// chest is pending, and either the stored chest day differs from today or a full day has
	/// passed since LastChestTime. It then adds missing rooms and marks the state loaded.
	/// </summary>
	public void DoAfterCreate()
	{
		List<UserChest> pendingChests = heroChests.list.Where((UserChest chest) => !chest.is_taken && !chest.is_skipped).ToList();
		int todayUnixTime = Helpers.GetTodayUnixTime();
		int currentTime = Helpers.GetCurrentTime();
		if (!GameManager.instance.atFriendsFarm && pendingChests.Count == 0 && (todayUnixTime != LastChestDay || (todayUnixTime == LastChestDay && currentTime >= LastChestTime + GameConfiguration.SECONDS_IN_DAY)))
		{
			heroChests.add(FlyingChest.Generate());
		}
		AddAbsentRooms();
		isLoaded = true;
	}

	/// <summary>
	/// One building per starting building configuration entry, in list order.
	/// </summary>
	private List<UserBuilding> getStartBuildings()
	{
		List<UserBuilding> buildings = new List<UserBuilding>();
		foreach (StartBuildingConfiguration startBuilding in GameConfiguration.startBuildings.list)
		{
			buildings.Add(new UserBuilding(startBuilding));
		}
		return buildings;
	}

	/// <summary>
	/// One item per starting inventory entry, using its configured id and count.
	/// </summary>
	private List<UserItem> getStartItems()
	{
		List<UserItem> items = new List<UserItem>();
		foreach (StartInventoryConfiguration startItem in GameConfiguration.startInventoryConfiguration.list)
		{
			items.Add(new UserItem(startItem.item_id, startItem.item_count));
		}
		return items;
	}

	/// <summary>
	/// Writes this instance through DataSaver under SAVE_NAME.
	/// </summary>
	public void saveGameState()
	{
		DataSaver.Save(this, SAVE_NAME, false);
	}

	/// <summary>
	/// Builds JSON text by hand: a RECORDS array of the current buildings, each turned into a
	/// starting building configuration with ids renumbered from 1 in list order. It is then passed
	/// to DataSaver.saveStartLocation.
	/// </summary>
	public void saveToStartBuildings()
	{
		List<StartBuildingConfiguration> startBuildings = new List<StartBuildingConfiguration>();
		string json = "{\n\"RECORDS\":[\n";
		for (int i = 0; i < buildingsHolder.list.Count; i++)
		{
			StartBuildingConfiguration startBuilding = new StartBuildingConfiguration(buildingsHolder.list[i])
			{
				id = i + 1
			};
			startBuildings.Add(startBuilding);
			json += JsonUtility.ToJson(startBuilding, true);
			// A comma follows every record except the last, so the array stays valid JSON.
			json += ((i != buildingsHolder.list.Count - 1) ? ",\n" : "\n");
		}
		json += "\n]\n}";
		DataSaver.saveStartLocation(json);
	}

	/// <summary>
	/// Serializes this whole instance through DataSaver and returns the resulting string.
	/// </summary>
	public string GetSerialized()
	{
		return DataSaver.SerializeData(this);
	}
}
