/*
 * Keeps the UFO event in gameState.userEvents on schedule and builds each UFO's order and rewards.
 * CheckEvents runs only off the dungeon and off a friend's farm, from user level 10. It either
 * starts a new event or catches up the newest event's UFO list through CheckEventUfos. Then
 * CheckOfflineRewards gathers rewards from finished UFOs into the "EventFinishWindow". Each UFO
 * has three tiers (index 0–2) with the same order items and growing rewards. MarkAllRewardsTaken
 * flags finished UFOs so CheckOfflineRewards stops counting them again.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class UFOGenerator
{
	/// <summary>
	/// These are read and converted from the custom variables on every access. They are added
	/// directly to Helpers.GetCurrentTime values, so they share its time unit.
	/// </summary>
	public static float UfoStayTime { get { return System.Convert.ToSingle(GameConfiguration.GetCustomVariable("event_ufo_stay_time")); } }
	public static float UfoFlyTime { get { return System.Convert.ToSingle(GameConfiguration.GetCustomVariable("event_ufo_fly_time")); } }
	public static int UfoCount { get { return System.Convert.ToInt32(GameConfiguration.GetCustomVariable("event_ufo_count")); } }

	public static void CheckEvents()
	{
		if (GameManager.instance.atDungeon || GameManager.instance.atFriendsFarm)
			return;
		if (GameManager.instance.gameState.getUserLevel() < 10)
			return;

		int currentTime = Helpers.GetCurrentTime();
		// Sorted newest first by start_time. Only the newest event, at index 0, is ever checked or
		// extended.
		List<UserEvent> orderedList = GameManager.instance.gameState.userEvents.list.OrderByDescending(userEvent => userEvent.start_time).ToList();

		bool needGenerateUserEvent = false;

		if (orderedList.Count > 0)
		{
			// A new event needs the newest one to be closed (end_time is not -1) and past its end.
			// The cooldown counts from the event's start, not its end. Example: start 1000, end
			// 5000, cooldown 7200 gives the earliest new event at 8200.
			if (orderedList[0].end_time != -1 && currentTime >= orderedList[0].end_time && currentTime >= orderedList[0].start_time + System.Convert.ToInt32(GameConfiguration.GetCustomVariable("event_cooldown_time")))
				needGenerateUserEvent = true;
		}
		else
		{
			needGenerateUserEvent = true;
		}

		if (needGenerateUserEvent)
		{
			var userEvent = GenerateUserEvent();
			GameManager.instance.gameState.userEvents.add(userEvent);
		}
		else if (orderedList.Count > 0 && orderedList[0].ufos.Count < UfoCount)
		{
			// Reached only while the newest event is still short of UfoCount UFOs.
			CheckEventUfos(orderedList[0]);
		}

		// Runs on every call that passes the level gate, whether or not anything was generated.
		CheckOfflineRewards();
	}

	/// <summary>
	/// Needs userEvent.ufos to be non-empty, since it reads orderedList[0]. GenerateUserEvent
	/// always adds one UFO.
	/// </summary>
	private static void CheckEventUfos(UserEvent userEvent)
	{
		int currentTime = Helpers.GetCurrentTime();
		List<UserUfo> orderedList = userEvent.ufos.OrderByDescending(ufo => ufo.start_time).ToList();
		if (currentTime > orderedList[0].cooldown_end_time)
		{
			UserUfo lastUfo = orderedList[0];
			int currentStartTime = orderedList[0].cooldown_end_time;
			// Adds back-to-back UFOs, each starting at the previous one's cooldown end, until one
			// starts after now or the count is reached. Example: stay 3600, fly 600, last cooldown
			// end 10000, now 15000. The first UFO gets start 10000, cooldown end 14200. The second
			// gets start 14200, cooldown end 18400, which is after now, so the loop stops.
			while (currentTime >= currentStartTime)
			{
				// If any tier of the previous UFO has all its costs loaded, it is not counted. If
				// none of the three tiers is loaded, UFOsSkipped goes up by one. A tier with no
				// cost entries counts as loaded, because All is true on an empty set.
				for (int i = 0; i < 3; i++)
				{
					if (lastUfo.cost.Where(cost => cost.index == i).All(cost => cost.item_count == cost.item_count_loaded))
						break;
					if (i == 2)
					{
						GameManager.instance.gameState.UFOsSkipped++;
					}
				}

				// GenerateUFO stamps the current time, so the three times are overwritten with the
				// catch-up schedule.
				UserUfo newUfo = GenerateUFO();

				newUfo.start_time = currentStartTime;
				newUfo.finish_time = currentStartTime + (int)UfoStayTime;
				newUfo.cooldown_end_time = currentStartTime + (int)UfoStayTime + (int)UfoFlyTime;

				userEvent.ufos.Add(newUfo);

				lastUfo = newUfo;
				currentStartTime = newUfo.cooldown_end_time;

				// Setting end_time closes the event, which lets CheckEvents start the next one
				// after the cooldown.
				if (userEvent.ufos.Count >= UfoCount)
				{
					userEvent.end_time = newUfo.finish_time;
					break;
				}
			}
		}
		// Covers a newest UFO that has finished but whose cooldown has not ended. The next UFO is
		// queued ahead, starting at that future cooldown end.
		if (currentTime >= userEvent.ufos.Last().finish_time && userEvent.ufos.Count < UfoCount)
		{
			UserUfo nextUfo = GenerateUFO();

			nextUfo.start_time = userEvent.ufos.Last().cooldown_end_time;
			nextUfo.finish_time = nextUfo.start_time + (int)UfoStayTime;
			nextUfo.cooldown_end_time = nextUfo.finish_time + (int)UfoFlyTime;

			userEvent.ufos.Add(nextUfo);

			if (userEvent.ufos.Count >= UfoCount)
			{
				userEvent.end_time = nextUfo.finish_time;
			}
		}
	}

	public static UserEvent GenerateUserEvent()
	{
		int currentTime = Helpers.GetCurrentTime();
		// An end_time of -1 marks the event as open. CheckEvents and CheckOfflineRewards both skip
		// open events.
		UserEvent userEvent = new UserEvent()
		{
			start_time = currentTime,
			end_time = -1,
			all_rewards_taken = false,
		};

		userEvent.ufos.Add(GenerateUFO());
		return userEvent;
	}

	public static UserUfo GenerateUFO()
	{
		int userLevel = GameManager.instance.gameState.getUserLevel();

		// An order has 3 items only with more than 3 UFOs sent, user level 16 or higher, and a
		// roll of 0–50 out of 0–99. Otherwise it has 2.
		int neededItemsCount = GameManager.instance.gameState.UFOsSent > 3 && userLevel >= 16 && UnityEngine.Random.Range(0, 100) <= 50 ? 3 : 2;

		// Random.Range(1, 4) yields 1–3, so one time in three this is 60 × 40–59. Otherwise it is
		// 60 × 100–149. This local value is separate from the configured UfoStayTime.
		int ufoStayTime = (UnityEngine.Random.Range(1, 4) >= 3) ? 60 * UnityEngine.Random.Range(40, 60) : 60 * UnityEngine.Random.Range(100, 150);		
		// Если накопилось слишком много пропущенных UFO, то устанавливаем время возможности их выполнить.
		if (GameManager.instance.gameState.UFOsSkipped > 5)
			ufoStayTime = 60 * UnityEngine.Random.Range(60, 100);

		// Caps each order item's sum_time. Example: UfoStayTime 14400, ufoStayTime 3000 and a
		// random offset of 0 give max(2880, 4800 − 3000) = 2880.
		float maxAllowedSumTime = Mathf.Max(UfoStayTime/5.0f, UfoStayTime/3.0f - ufoStayTime + 60 * UnityEngine.Random.Range(-20, 20));

		// For new players, or after many skips, one random order slot favours items the player
		// already has in stock.
		bool needChooseMoreItemsToFill = GameManager.instance.gameState.UFOsSent < 2 || GameManager.instance.gameState.UFOsSkipped > 6;
		int helperItemUfoNumber = UnityEngine.Random.Range(0, neededItemsCount);

		bool produceHasBeenSelected = false;
		List<ItemWithCount> orderItems = new List<ItemWithCount>();
		List<int> producedTypes = new List<int>();
		List<GeneratorItem> producedItems = GeneratorItem.PrepareFittableItems(itemsWithPriority: 3);

		for (int i = 0; i < neededItemsCount; i++)
		{
			List<GeneratorItem> chosenItems = new List<GeneratorItem>();
			for (int j = 0; j < producedItems.Count; j++)
			{
				// Factory items whose sub type is already in this order are skipped.
				if (producedItems[j].itemConfiguration.item_building_type == ItemConfiguration.ITEM_BUILDING_TYPE_FACTORY && producedTypes.Contains(producedItems[j].itemConfiguration.item_sub_type))
					continue;

				if (producedItems[j].itemConfiguration.sum_time > maxAllowedSumTime)
					continue;

				// Once an animal or other produce item has been picked, later plant, animal and
				// tree candidates are excluded. So an order holds at most one of these three
				// types.
				if (produceHasBeenSelected && (
					producedItems[j].itemConfiguration.item_building_type == ItemConfiguration.ITEM_BUILDING_TYPE_PLANT || 
					producedItems[j].itemConfiguration.item_building_type == ItemConfiguration.ITEM_BUILDING_TYPE_ANIMAL ||
					producedItems[j].itemConfiguration.item_building_type == ItemConfiguration.ITEM_BUILDING_TYPE_TREE))
					continue;

				// Weights are reset for each slot because the same GeneratorItem objects are
				// reused across slots.
				producedItems[j].weight = 1.0f;
				if (!producedItems[j].factoryWasBuilt) 
					producedItems[j].weight /= 2.0f; 

				for (int k = 0; k < producedItems[j].ingridients.Count; k++)
				{
					if (producedTypes.Contains(producedItems[j].ingridients[k].itemConfiguration.id))
						producedItems[j].weight /= 50.0f;
				}

				// In the helper slot, a non-plant, non-tree item gets weight 5 if stock plus
				// ready-to-pick covers maxAllowedSumTime / sum_time. Example: 2880 / 600 = 4.8, so
				// 5 units are needed. Every other item in that slot is cut by a factor of 50.
				if (needChooseMoreItemsToFill && helperItemUfoNumber == i)
				{
					int itemCount = GameManager.instance.gameState.getItemCount(producedItems[j].itemConfiguration.id) + producedItems[j].readyToPickCount;

					if (producedItems[j].itemConfiguration.item_building_type != ItemConfiguration.ITEM_BUILDING_TYPE_PLANT
						&& producedItems[j].itemConfiguration.item_building_type != ItemConfiguration.ITEM_BUILDING_TYPE_TREE 
						&& itemCount >= maxAllowedSumTime / (producedItems[j].itemConfiguration.sum_time * 1.0f))
					{
						producedItems[j].weight = 5.0f;
					}
					else
					{
						producedItems[j].weight /= 50.0f;
					}
				}

				chosenItems.Add(producedItems[j]);
			}

			// Falls back to an ITEM_WEAT item when every candidate was filtered out.
			GeneratorItem chosenItem = chosenItems.Count > 0 ? Helpers.GetRandomByWeight(chosenItems) : new GeneratorItem(ItemConfiguration.ITEM_WEAT, 3);

			// Each slot gets a third of the level's order_need_xp, split over the slots, and
			// plants and trees get 2.5 times that. Example: 600 XP over 2 slots is 100. A tree
			// gets 250, and at orders_exp 20 that is 12 units. The factory and animal branches
			// replace this count, and the produce branch only caps it.
			float xpPartForChosenItem = LevelConfiguration.getCurrentLevelConfiguration().order_need_xp / 3.0f / (float)neededItemsCount;

			if (chosenItem.itemConfiguration.item_building_type == ItemConfiguration.ITEM_BUILDING_TYPE_PLANT || 
				chosenItem.itemConfiguration.item_building_type == ItemConfiguration.ITEM_BUILDING_TYPE_TREE)
			{
				xpPartForChosenItem *= 2.5f;
			}

			int itemCountRequired = Mathf.FloorToInt(xpPartForChosenItem / chosenItem.itemConfiguration.orders_exp);

			if (chosenItem.itemConfiguration.item_building_type == ItemConfiguration.ITEM_BUILDING_TYPE_FACTORY)
			{
				// Factory items need at least one ingredient, because Max throws on an empty
				// sequence.
				int maxIngridientSumTime = chosenItem.ingridients.Max(ingridient => ingridient.itemConfiguration.sum_time);
				int maxSumTime = Mathf.Max(maxIngridientSumTime, chosenItem.itemConfiguration.sum_time);

				int timeCountMax; // очень приближенное значение, чтобы знать какое кол-во хотим заказать 
				// Example: maxSumTime 600 and the factor 2880 / 14400 × 3 = 0.6 give (−3 + 16.5) ×
				// 0.6 = 8.1, which floors to 8.
				if (maxSumTime <= 1200)
				{
					// меньше 20 минут
					timeCountMax = Mathf.FloorToInt((-0.3f * maxSumTime/60.0f + 16.5f) * (maxAllowedSumTime/UfoStayTime * 3.0f));
				}
				else if (maxSumTime < 3600) // меньше часа
				{
					timeCountMax = Mathf.FloorToInt(0.8f * maxAllowedSumTime / maxSumTime);
				}
				else
				{
					timeCountMax = Mathf.FloorToInt(maxAllowedSumTime / maxSumTime);
				}

				int timeCountMin = timeCountMax > 2 ? Mathf.FloorToInt(0.8f * timeCountMax) : timeCountMax; // минимальное время между заказами == 20% от максимального
				// The integer Random.Range excludes its upper bound, so with max 8 and min 6 the
				// count is 6 or 7. When min equals max, min is returned.
				itemCountRequired = UnityEngine.Random.Range(timeCountMin, timeCountMax);

				if (itemCountRequired > 20) 
				{
					itemCountRequired = Mathf.FloorToInt(UnityEngine.Random.Range(18, 22) * maxAllowedSumTime / UfoStayTime * 3.0f);
				}
				else if (itemCountRequired <= 1) 
				{
					// A count of 0 or 1 becomes 2 when the time cap exceeds the longest step by
					// more than 10%, and 1 otherwise.
					itemCountRequired = maxAllowedSumTime > maxSumTime * 1.1f ? 2 : 1;
				}
			}
			else if (chosenItem.itemConfiguration.item_building_type == ItemConfiguration.ITEM_BUILDING_TYPE_ANIMAL)
			{
				produceHasBeenSelected = true;

				int timeCountMax; // очень приближенное значение, чтобы знать какое кол-во хотим заказать
				// меньше 1 часа
				if (chosenItem.itemConfiguration.sum_time <= 3600)
				{
					// Example: sum_time 1800 and a factor of 0.6 give (−5.4 + 10.5) × 0.6 = 3.06,
					// which floors to 3. The minimum is floor(2.4) = 2, so the count is 2.
					timeCountMax = Mathf.FloorToInt((-0.003f * chosenItem.itemConfiguration.sum_time + 10.5f) * (maxAllowedSumTime/UfoStayTime * 3.0f));
				}
				else
				{
					timeCountMax = Mathf.FloorToInt(7.0f * maxAllowedSumTime / chosenItem.itemConfiguration.sum_time);
				}

				int timeCountMin = Mathf.FloorToInt(0.8f * timeCountMax); // минимальное время между заказами == 20% от максимального
				itemCountRequired = UnityEngine.Random.Range(timeCountMin, timeCountMax);

				if (itemCountRequired > 25)
				{
					itemCountRequired = Mathf.FloorToInt(UnityEngine.Random.Range(20, 25) * maxAllowedSumTime / UfoStayTime * 3.0f);
				}
				else if (itemCountRequired < 1) 
				{
					itemCountRequired = UnityEngine.Random.Range(1, 3);
				}
			}
			else
			{
				produceHasBeenSelected = true;

				float seedF = chosenItem.itemConfiguration.seed_f;
				if (chosenItem.itemConfiguration.sum_time < 3600)
					seedF *= UnityEngine.Random.Range(1.0f, 1.8f); // доп. рандом для растений, т.к. все значения в ъгрядках находятся в одном диапазоне 0,15-0,25, что приводит к постоянному однотипному заказу

				int maxBeds = LevelConfiguration.getCurrentLevelConfiguration().max_beds;
				// Needs at least one warehouse building. Its configuration's specific_1 sets a cap
				// of a fifth of that value below.
				int maxOrderItems = GameConfiguration.GetBuilding(GameManager.instance.gameState.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_WAREHOUSE)[0].building_id).specific_1;

				// The XP-based count is capped first by seed_f × max_beds, then by a fifth of
				// warehouse capacity.
				if (itemCountRequired > Mathf.FloorToInt(seedF * maxBeds))
				{
					itemCountRequired = Mathf.FloorToInt(UnityEngine.Random.Range(seedF - 0.15f, seedF) * maxBeds);
				}
				if (itemCountRequired > maxOrderItems / 5) 
				{
					itemCountRequired = Mathf.FloorToInt(UnityEngine.Random.Range(0.8f, 1.1f) * maxOrderItems/5.0f);
				}
			}

			itemCountRequired = Mathf.Max(1, itemCountRequired);
			orderItems.Add(new ItemWithCount { item_id = chosenItem.itemConfiguration.id, item_count = itemCountRequired });
			// Records the sub type so that later slots skip factory items with the same sub type.
			producedTypes.Add(chosenItem.itemConfiguration.item_sub_type);
		}

		int itemMoney = 0;
		for (int j = 0; j < orderItems.Count; j++)
		{
			itemMoney += GameConfiguration.GetItem(orderItems[j].item_id).orders_money * orderItems[j].item_count;
		}

		// Example: items worth 10 × 5 and 20 × 3 total 110, and 60% of that floors to 66.
		itemMoney = Mathf.FloorToInt(0.6f * itemMoney);

		int currentTime = Helpers.GetCurrentTime();

		UserUfo result = new UserUfo
		{
			start_time = currentTime,
			finish_time = currentTime + (int)UfoStayTime,
			cooldown_end_time = currentTime + (int)UfoStayTime + (int)UfoFlyTime,
			reward_taken = false,
		};

		// All three tiers repeat the same order items. Money is given only in tiers 0 and 1, at 1×
		// and 2× itemMoney. Energy comes from "event_ufo_energy_1" to "_3". Each tier also gets a
		// separate random extra item.
		for (int i = 0; i < 3; i++)
		{
			for (int j = 0; j < orderItems.Count; j++)
			{
				result.cost.Add(new UserUfoCost
				{
					index = i,
					item_id = orderItems[j].item_id,
					item_count = orderItems[j].item_count,
					item_count_loaded = 0,
				});
			}

			if (i < 2)
			{
				result.result.Add(new UserUfoReward
				{
					index = i,
					item_id = ItemConfiguration.ITEM_MONEY,
					item_count = itemMoney * (i+1),
				});
			}

			result.result.Add(new UserUfoReward
			{
				index = i,
				item_id = ItemConfiguration.ITEM_ENERGY,
				item_count = System.Convert.ToInt32(GameConfiguration.GetCustomVariable("event_ufo_energy_" + (i + 1))),
			});

			var thirdItem = GenerateThirdItemForReward();
			result.result.Add(new UserUfoReward
			{
				index = i,
				item_id = thirdItem.item_id,
				item_count = thirdItem.item_count,
			});
		}

		return result;
	}

	public static int GetXpBasedOnLeftTime(int timeLeft)
	{
		// Integer arithmetic gives 5 XP per full 900 units. Example: 1800 gives 10, and 899 gives
		// 0.
		return 5*timeLeft/60/15;
	}

	public static List<UserUfoReward> GenerateRandomReward()
	{
		List<UserUfoReward> result = new List<UserUfoReward>();

		int level = GameManager.instance.gameState.getUserLevel();

		// The roll is 0–99. Below 50 the reward is 1 diamond. From level 15, 50–74 gives 1–2 of
		// one ingot and 75–84 gives 2–3 of one bomb. Any other roll, and every roll of 50 or more
		// below level 15, gives money from daily reward 4 × 1.4–1.7.
		int randVal = UnityEngine.Random.Range(0, 100);
		if (randVal < 50)
		{
			result.Add(new UserUfoReward
			{
				item_id = ItemConfiguration.ITEM_DIAMONDS,
				item_count = 1,
			});
		}
		else if (level >= 15 && randVal < 75)
		{
			List<int> ingotIds = new List<int>(){ItemConfiguration.ITEM_IRON_INGOT, ItemConfiguration.ITEM_BRONZE_INGOT, ItemConfiguration.ITEM_SILVER_INGOT, ItemConfiguration.ITEM_GOLD_INGOT};
			result.Add(new UserUfoReward
			{
				item_id = ingotIds[UnityEngine.Random.Range(0, ingotIds.Count)],
				item_count = UnityEngine.Random.Range(1,3),
			});
		}
		else if (level >= 15 && randVal < 85)
		{
			List<int> bombIds = new List<int>(){ItemConfiguration.ITEM_MINE_SQUIB, ItemConfiguration.ITEM_MINE_DYNAMITE};
			result.Add(new UserUfoReward
			{
				item_id = bombIds[UnityEngine.Random.Range(0, bombIds.Count)],
				item_count = UnityEngine.Random.Range(2,4),
			});
		}
		else
		{
			result.Add(new UserUfoReward
			{
				item_id = ItemConfiguration.ITEM_MONEY,
				item_count = Mathf.FloorToInt(GameConfiguration.GetDailyReward(4).item_count * UnityEngine.Random.Range(1.4f, 1.7f)),
			});
		}

		List<int> items;

		// if ofen - wood items
		if (UnityEngine.Random.Range(0, 100) < 70)
		{
			items = new List<int>(){ItemConfiguration.ITEM_ANGLE_IRON, ItemConfiguration.ITEM_NAILS, ItemConfiguration.ITEM_PAINT, ItemConfiguration.ITEM_GLOVES, ItemConfiguration.ITEM_SEKATEORS, ItemConfiguration.ITEM_GOGGLE};
		}
		else
		{
			items = new List<int>(){ItemConfiguration.ITEM_BRICK, ItemConfiguration.ITEM_ROOF_TILES, ItemConfiguration.ITEM_BOLT};
		}
		result.Add(new UserUfoReward
		{
			item_id = items[UnityEngine.Random.Range(0, items.Count)],
			item_count = UnityEngine.Random.Range(1,3),
		});

		return result;
	}

	private static ItemWithCount GenerateThirdItemForReward()
	{
		List<int> tokenId = new List<int>() {
			ItemConfiguration.ITEM_ANGLE_IRON,
			ItemConfiguration.ITEM_NAILS,
			ItemConfiguration.ITEM_PAINT,
			ItemConfiguration.ITEM_GLOVES,
			ItemConfiguration.ITEM_SEKATEORS,
			ItemConfiguration.ITEM_GOGGLE,
			ItemConfiguration.ITEM_BRICK,
			ItemConfiguration.ITEM_ROOF_TILES,
			ItemConfiguration.ITEM_BOLT,
			ItemConfiguration.ITEM_DIAMONDS
		};	
			
		// Picks one of the ten listed items with equal chance, always 1 unit.
		return new ItemWithCount() { item_id = tokenId[UnityEngine.Random.Range(0,tokenId.Count)], item_count = 1};
	}

	public static void CheckOfflineRewards()
	{
		int currentTime = Helpers.GetCurrentTime();
		List<ItemWithCount> collectedItems = new List<ItemWithCount>();
		UserEvent lastFinishedUserEvent = null;
		for (int i = 0; i < GameManager.instance.gameState.userEvents.list.Count; i++)
		{	
			var userEvent = GameManager.instance.gameState.userEvents.list[i];
			// Ends as the last closed, ended event in list order whose all_rewards_taken is false.
			// The window receives it even when it has no collected items.
			if (userEvent.end_time != -1 && userEvent.end_time <= currentTime && !userEvent.all_rewards_taken) 
			{
				lastFinishedUserEvent = userEvent;
			}
			for (int j = 0; j < userEvent.ufos.Count; j++)
			{
				UserUfo ufo = userEvent.ufos[j];

				// Rewards are not marked taken here, so each call counts them again until
				// MarkAllRewardsTaken runs. Tier 2's GenerateRandomReward is rolled again on each
				// call.
				if (currentTime > ufo.finish_time && !ufo.reward_taken) 
				{
					for (int k = 0; k < 3; k++)
					{
						if(ufo.cost.Where(cost => cost.index == k).All(cost => cost.item_count == cost.item_count_loaded))
						{
							var rewards = ufo.result.Where(r => r.index == k).ToList();
							if (k == 2)
								rewards.AddRange(GenerateRandomReward());
							
							foreach (UserUfoReward reward in rewards)
							{
								bool sameItemFound = false;
								// Merges by item_id. Entries are only added when no match exists,
								// so each id appears at most once.
								for (int l = 0; l < collectedItems.Count; l++)
								{
									if (collectedItems[l].item_id == reward.item_id)
									{
										collectedItems[l].item_count += reward.item_count;
										sameItemFound = true;
									}
								}

								if (!sameItemFound)
								{
									collectedItems.Add(new ItemWithCount{
										item_id = reward.item_id,
										item_count = reward.item_count
									});
								}
							}
						}
					}
				}
			}
		}
		var data = new KeyValuePair<List<ItemWithCount>, UserEvent>(collectedItems, lastFinishedUserEvent);
		
		// Collected items always queue the window. A finished event with nothing collected queues
		// it only if it is not already queued or shown.
		if (collectedItems.Count > 0 || (lastFinishedUserEvent != null && !GameManager.instance.GUI.IsWindowQueuedOrShown("EventFinishWindow")))
		{
			GameManager.instance.GUI.QueueWindow("EventFinishWindow", data, () => { });
		}
	}

	public static void MarkAllRewardsTaken()
	{
		int currentTime = Helpers.GetCurrentTime();
		for (int i = 0; i < GameManager.instance.gameState.userEvents.list.Count; i++)
		{	
			var userEvent = GameManager.instance.gameState.userEvents.list[i];
			for (int j = 0; j < userEvent.ufos.Count; j++)
			{
				UserUfo ufo = userEvent.ufos[j];

				// Flags every finished UFO, whether or not any tier was loaded. all_rewards_taken
				// on events is left unchanged.
				if (currentTime > ufo.finish_time && !ufo.reward_taken) 
				{
					ufo.reward_taken = true;
				}
			}
		}
	}
}
