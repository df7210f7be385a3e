/*
 * Creates the player's delivery orders and keeps their number topped up. CheckCount fills the gap
 * up to the cap. GenerateAndInsertOrder chooses between a special order, the next scripted start
 * order and a random one, and CheckSuperOrders adds at most one super order. Random orders get
 * their item slots from weighted draws that favour items seldom ordered, then rewards in money,
 * experience and hero reputation scaled from the current level's configuration. InsertOrder places
 * every order in an unlocked region with a free pin, gives it the next sequential id and raises
 * EventManager.OrdersUpdated. Game state lives on GameManager.instance.gameState and tables on
 * GameConfiguration, where region indexes in the state are zero-based but configuration ids are
 * one-based.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.SceneManagement;

	public class OrdersGenerator
	{
    

		/// <summary>
		/// проверить кол-во заказов
		/// </summary>
	    public static void CheckCount()
		{
            // Nothing is generated while the player is in a dungeon or on a friend's farm, so
            // those scenes never change the player's own order list.
            if (GameManager.instance.atDungeon || GameManager.instance.atFriendsFarm)
            {
                return;
            }

		    int userLevel = GameManager.instance.gameState.getUserLevel ();
            
            // Super orders are left out of both the count and the cap. Example: cap 7 with 6 open
            // orders, one of them super, counts 5 and generates 2. When the count already meets or
            // exceeds the cap, the loop does not run.
            for (
                int missingOrders = OrdersGenerator.GetMaxOrdersCount() - GameManager.instance.gameState.ordersHolder.list.Count(order => order.pattern != UserOrder.PATTERN_SUPER); 
                missingOrders > 0; 
                missingOrders--
            ) 
            {
                OrdersGenerator.GenerateAndInsertOrder();
            }

            // Super orders start at level 6 and are checked after the normal fill, since they are
            // not limited by the cap.
            if (userLevel >= 6)
            {
			    OrdersGenerator.CheckSuperOrders();
			}
		}
    
        /// <summary>
        /// Генерация заказа, вставка в модель, сохранение и оповещение вьюхи
        /// </summary>
        public static void GenerateAndInsertOrder()
        {
            int userLevel = GameManager.instance.gameState.getUserLevel();
            // The highest order_id in the start order cost table tells when the scripted start
            // orders have run out.
            int maxConfigOrderId = Helpers.GetMaxFieldValueFromList<OrderCostConfiguration>(GameConfiguration.orderCostConfiguration.list, "order_id");

			// Special orders take precedence; when none is eligible this returns a plain order
			// with the normal pattern and empty lists.
			UserOrder specialOrder = OrdersGenerator.GetSpecialOrderModifications();
			
            if (specialOrder.pattern == UserOrder.PATTERN_SPECIAL) 
            {
				Debug.Log("GENERATING SPECIAL");
				// Passing the prefilled special order means GenerateRandomOrder adds only the
				// slots, money and experience, or reputation that its configured lists lack.
				OrdersGenerator.InsertOrder(OrdersGenerator.GenerateRandomOrder(specialOrder));
			}
            else if (
                userLevel < 8
                && maxConfigOrderId > GameManager.instance.gameState.lastStartOrderId
            )
            {
				// lastStartOrderId holds the last scripted order issued, so the next one is
				// requested.
				UserOrder startOrder = OrdersGenerator.GenerateNextStartOrder(GameManager.instance.gameState.lastStartOrderId + 1);

                if (startOrder != null)
                {
					Debug.Log("GENERATING START " + GameManager.instance.gameState.lastStartOrderId);
					OrdersGenerator.InsertOrder(startOrder);
					// The counter advances only after a start order was built; a null result
					// leaves it unchanged, so the next call asks for the same id again.
					GameManager.instance.gameState.lastStartOrderId += 1;
	            }
                else
                {
					Debug.Log("GENERATING SIMPLE");
					OrdersGenerator.InsertOrder(OrdersGenerator.GenerateRandomOrder());
				}
			}
            else 
            {
				Debug.Log("GENERATING SIMPLE");
				OrdersGenerator.InsertOrder(OrdersGenerator.GenerateRandomOrder());
			}
		}
        
        /// <summary>
        /// Adds one super order when none is open: it picks the first eligible super configuration,
        /// copies its costs, rewards and fixed map position, and adds a hero reputation reward
        /// before inserting.
        /// </summary>
        public static void CheckSuperOrders() {
		    List<UserOrder> superOrders = GameManager.instance.gameState.getOrdersByPattern(UserOrder.PATTERN_SUPER);

			// At most one super order is open at a time.
			if (superOrders.Count > 0) {
				return;
			}

			int userLevel = GameManager.instance.gameState.getUserLevel();

			List<SpecialOrderConfiguration> superOrdersConfigurations = new List<SpecialOrderConfiguration>();

			// A candidate must not be completed yet, must be marked super, and must need no higher
			// level than the player has.
			for (int k = 0; k < GameConfiguration.specialOrderConfiguration.list.Count; k++)
			{
				if (
					!GameManager.instance.gameState.completedHeroOrders.Contains(GameConfiguration.specialOrderConfiguration.list[k].id) 
					&& GameConfiguration.specialOrderConfiguration.list [k].super == 1 
					&& GameConfiguration.specialOrderConfiguration.list [k].user_level <= userLevel
				)
				{
					superOrdersConfigurations.Add(GameConfiguration.specialOrderConfiguration.list[k]);
				}
			}

			int startOrderId = -1;

			// Candidates are tried in table order. One with no link rows is taken at once; one
			// with link rows is taken when any of its need_order_id values is completed. Example:
			// candidate A links to needs 3 and 4 and only 4 is completed, so A is chosen.
			for (int k = 0; k < superOrdersConfigurations.Count; k++)
			{
				bool haveNeed = false;
				
				for (int l = 0; l < GameConfiguration.specialOrderLinkConfiguration.list.Count; l++)
				{
					if (GameConfiguration.specialOrderLinkConfiguration.list [l].order_id == superOrdersConfigurations [k].id)
					{
						haveNeed = true;
						// A single completed prerequisite is enough; the others are not checked.
						if (GameManager.instance.gameState.completedHeroOrders.Contains(GameConfiguration.specialOrderLinkConfiguration.list[l].need_order_id))
						{
							startOrderId = GameConfiguration.specialOrderLinkConfiguration.list[l].order_id;
							break;
						}
					}
				}

				// No link rows means the order has no prerequisites.
				if (!haveNeed) 
				{
					startOrderId = superOrdersConfigurations [k].id;
					break;
				}

				if (startOrderId != -1) {
					break;
				}
			}

			// With no eligible candidate, no super order is created on this call.
			if (startOrderId == -1) {
				return;
			}

			// The row with id startOrderId exists because the id was taken from this same table,
			// so specialOrders[0] below is present.
			List<SpecialOrderConfiguration> specialOrders = Helpers.GetAllItemsWithFieldValueFromList<SpecialOrderConfiguration> (GameConfiguration.specialOrderConfiguration.list, "id", startOrderId);
			List<SpecialOrderCostConfiguration> specialOrderCosts = Helpers.GetAllItemsWithFieldValueFromList<SpecialOrderCostConfiguration> (GameConfiguration.specialOrderCostConfiguration.list, "special_order_id", startOrderId);
			List<SpecialOrderRewardConfiguration> specialOrderResults = Helpers.GetAllItemsWithFieldValueFromList<SpecialOrderRewardConfiguration> (GameConfiguration.specialOrderRewardConfiguration.list, "special_order_id", startOrderId);

			// Region and pin come from configuration, converted from one-based to zero-based;
			// InsertOrder keeps them for super orders.
			UserOrder order = new UserOrder {
				pattern = UserOrder.PATTERN_SUPER, 
				start_order_id = startOrderId,
				region = specialOrders [0].region - 1, 
				pin = specialOrders [0].pin - 1
			};

			for (int k = 0; k < specialOrderCosts.Count; k++) {
				UserOrderCost cost = new UserOrderCost {
					item_id = specialOrderCosts [k].item_id,
					item_count = specialOrderCosts [k].item_count
				};

				order.cost.Add (cost);
			}

			for (int k = 0; k < specialOrderResults.Count; k++) {
			
				UserOrderResult result = new UserOrderResult {
					item_id = specialOrderResults [k].item_id,
					item_count = specialOrderResults [k].item_count
				};

				order.result.Add (result);
			}

            var currentSpecialOrderConfig = specialOrders[0];

            // The reputation reward goes to this order's hero: 50 points when the configuration id
            // is 1, otherwise 34.
            var heroReputationResult = new UserOrderResult
            {
                item_id = HeroConfiguration.HeroIdToHeroReputation(currentSpecialOrderConfig.hero_id),
                item_count = GetHeroReputation(currentSpecialOrderConfig.id == 1),
            };

            order.result.Add(heroReputationResult);

			OrdersGenerator.InsertOrder (order);
		}

		/// <summary>
		/// Places an order on the map, gives it an id and stores it. Non-super orders go to a
		/// random unlocked region with the fewest orders and to a pin not yet taken there, while
		/// super orders keep the position they already carry.
		/// </summary>
		public static void InsertOrder(UserOrder order)
		{
		    List<int> unlockedRegions = GetUnlockedRegions(false);
		    Dictionary<int, int> regionOrdersCount = new Dictionary<int, int>();
		    Dictionary<int, List<int>> regionPins = new Dictionary<int, List<int>> ();

            for (int k = 0; k < unlockedRegions.Count; k++)
            {
                // Every unlocked region starts with count 0 and an empty pin list, so regions
                // without orders still take part.
                regionOrdersCount[unlockedRegions[k]] = 0;
                regionPins[unlockedRegions[k]] = new List<int>();
            }

            for (int k = 0; k < GameManager.instance.gameState.ordersHolder.list.Count; k++)
            {
                // Orders whose region is not unlocked are not counted.
                if (regionOrdersCount.ContainsKey(GameManager.instance.gameState.ordersHolder.list[k].region))
                {
                    regionOrdersCount[GameManager.instance.gameState.ordersHolder.list[k].region]++;
                    regionPins[GameManager.instance.gameState.ordersHolder.list[k].region].Add(GameManager.instance.gameState.ordersHolder.list[k].pin);
                }
            }

            List<int> availableRegions = new List<int>();

            for (int k = 0; k < unlockedRegions.Count; k++)
            {
                // regionsConfiguration.dict is keyed by the one-based region id, hence the + 1.
                if (regionOrdersCount[unlockedRegions[k]] < GameConfiguration.regionsConfiguration.dict[unlockedRegions[k] + 1].max_pins)
                {
                    availableRegions.Add(unlockedRegions[k]);
                }
            }

            // When every unlocked region is at max_pins, all of them are considered again.
            if (availableRegions.Count == 0)
            {
                availableRegions.AddRange(unlockedRegions);
            }

		    // Starts at 100 so that the first real count replaces it. Example: counts {0:2, 1:1,
		    // 2:1} give a minimum of 1.
		    int minValue = 100;
            for (int k = 0; k < availableRegions.Count; k++) {
                if (regionOrdersCount.ContainsKey(availableRegions[k])){
                    minValue = Mathf.Min (minValue, regionOrdersCount[availableRegions[k]]);
                }
            }

            // Only regions holding exactly the minimum count remain; with the counts above and
            // room in each, regions 1 and 2 are candidates.
            List<int> candidatesAvailableRegions = new List<int>();
            for (int k = 0; k < availableRegions.Count; k++)
            {
                if (regionPins.ContainsKey(availableRegions[k]) && regionOrdersCount[availableRegions[k]] == minValue)
                {
                    candidatesAvailableRegions.Add(availableRegions[k]);
                }
                else if (!regionPins.ContainsKey(availableRegions[k]))
                {
                    candidatesAvailableRegions.Add(availableRegions[k]);
                }
            }

            // Super orders skip region and pin selection.
            if (order.pattern != UserOrder.PATTERN_SUPER) {
                int randomSelectedRegion = candidatesAvailableRegions [UnityEngine.Random.Range (0, candidatesAvailableRegions.Count)];
                order.region = randomSelectedRegion;

                var ordersWindow = GameManager.instance.GUI.GetWindow("Orders").GetComponent<OrdersWindow>();

                List<int> pinsToSelect = new List<int>();

                // Pin indexes come from the Orders window's region, so that window must exist;
                // pins already used in the region are left out.
                for (int k = 0; k < ordersWindow.regions[randomSelectedRegion].pins.Count; k++)
                {
                    if (
                        !regionPins.ContainsKey(order.region)
                        || (
                            regionPins.ContainsKey(order.region)
                            && !regionPins[order.region].Contains(k)
                        )
                    ) {
                        pinsToSelect.Add(k);
                    }
                }

                order.pin = pinsToSelect [UnityEngine.Random.Range (0, pinsToSelect.Count)];
            }

			Debug.Log("INSERTING " + order.pattern + " " + order.start_order_id);
			
			// The id is set before the order is stored and the counter raised afterwards, so ids
			// run 1, 2, 3 with no gaps.
			order.id = GameManager.instance.gameState.lastGeneratedOrderId + 1;
			GameManager.instance.gameState.ordersHolder.add (order);
			GameManager.instance.gameState.lastGeneratedOrderId += 1;
			
			// Each required item is stamped with this order's id; an item the player lacks first
			// gets a warehouse entry with count 0, so the record exists to stamp.
			for (int i = 0; i < order.cost.Count; i++) 
            {

                if (GameManager.instance.gameState.itemsHolder.dict.ContainsKey(order.cost [i].item_id))
                {
					GameManager.instance.gameState.itemsHolder.dict [order.cost [i].item_id].lastOrderIdWithItem = GameManager.instance.gameState.lastGeneratedOrderId;
				} 
                else 
                {
                    GameManager.instance.gameState.addWarehouse(order.cost [i].item_id, 0, false);
                    GameManager.instance.gameState.itemsHolder.dict[order.cost[i].item_id].lastOrderIdWithItem = GameManager.instance.gameState.lastGeneratedOrderId;
                }
			}

            // The canceled items list is reset after every insert.
            GameManager.instance.gameState.CanceledOrderItems = new List<int>();

			// Listeners of this event refresh the order display.
			EventManager.TriggerEvent("EventManager.OrdersUpdated");
		}
		
		/// <summary>
		/// Builds the scripted start order with the given id from the order cost and result tables,
		/// or returns null when either table has no rows for it.
		/// </summary>
		public static UserOrder GenerateNextStartOrder(int nextStartOrderId)
		{
			List<OrderCostConfiguration> nextOrderCosts = 
				Helpers.GetAllItemsWithFieldValueFromList<OrderCostConfiguration> (GameConfiguration.orderCostConfiguration.list, "order_id", nextStartOrderId);

			List<OrderResultConfiguration> nextOrderResults = 
				Helpers.GetAllItemsWithFieldValueFromList<OrderResultConfiguration> (GameConfiguration.orderResultConfiguration.list, "order_id", nextStartOrderId);
			
			// Both costs and results are required; a null result makes the caller fall back to a
			// random order.
			if (nextOrderCosts.Count > 0 && nextOrderResults.Count > 0)
			{
				UserOrder order = new UserOrder {
					start_order_id = nextStartOrderId
				};
						
				for (int k = 0; k < nextOrderCosts.Count; k++)
				{
					UserOrderCost cost = new UserOrderCost {
						item_id = nextOrderCosts [k].item_id,
						item_count = nextOrderCosts [k].item_count
					};
							
					order.cost.Add (cost);
				}
					
				for (int k = 0; k < nextOrderResults.Count; k++)
				{
                    // From id 3 onward, a reputation reward in the table is replaced by 34 points
                    // for the hero chosen by GetRandomHeroItemId; ids 1 and 2 keep their
                    // configured values.
                    if (nextStartOrderId > 2 && ItemConfiguration.IsHeroReputation(nextOrderResults[k].item_id))
                    {
                        order.result.Add(
                            new UserOrderResult
                            {
                                item_id = GetRandomHeroItemId(),
                                item_count = GetHeroReputation(),
                            }
                        );
                    }
                    else
                    {
                        UserOrderResult result = new UserOrderResult
                        {
                            item_id = nextOrderResults[k].item_id,
                            item_count = nextOrderResults[k].item_count
                        };
						
					    order.result.Add (result);
                    }
				}
						
				return order;
			}
			
			return null;
		}

		/// <summary>
		/// Returns the base for a new order: a normal empty order, or from level 6 a special order
		/// prefilled with configured costs, rewards and hero reputation. Only one special order is
		/// open at a time.
		/// </summary>
		public static UserOrder GetSpecialOrderModifications()
		{
			int userLevel = GameManager.instance.gameState.getUserLevel();
			
			UserOrder defaultOrder = new UserOrder {
				pattern = UserOrder.PATTERN_NORMAL
			};
			
			// Below level 6 only normal orders are made.
			if (userLevel < 6) {
				return defaultOrder;
			}
			
			List<UserOrder> specialOrders = GameManager.instance.gameState.getOrdersByPattern(UserOrder.PATTERN_SPECIAL);

			if (specialOrders.Count > 0) {
				return defaultOrder;
			}

			List<SpecialOrderConfiguration> specialOrdersConfigurations = new List<SpecialOrderConfiguration>();

			for (int k = 0; k < GameConfiguration.specialOrderConfiguration.list.Count; k++)
			{
				// Same filter as for super orders, but limited to rows with super == 0.
				if (
					!GameManager.instance.gameState.completedHeroOrders.Contains(GameConfiguration.specialOrderConfiguration.list[k].id) 
					&& GameConfiguration.specialOrderConfiguration.list [k].super == 0 
					&& GameConfiguration.specialOrderConfiguration.list [k].user_level <= userLevel
				)
				{
					specialOrdersConfigurations.Add(GameConfiguration.specialOrderConfiguration.list[k]);
				}
			}
			
			int startOrderId = -1;
			
			// Same choice rule as in CheckSuperOrders: the first candidate in table order with no
			// link rows or with any completed prerequisite.
			for (int k = 0; k < specialOrdersConfigurations.Count; k++)
			{
				bool haveNeed = false;
					
				for (int l = 0; l < GameConfiguration.specialOrderLinkConfiguration.list.Count; l++)
				{
					if (GameConfiguration.specialOrderLinkConfiguration.list [l].order_id == specialOrdersConfigurations [k].id)
					{
						haveNeed = true;
						if (GameManager.instance.gameState.completedHeroOrders.Contains(GameConfiguration.specialOrderLinkConfiguration.list[l].need_order_id))
						{
							startOrderId = GameConfiguration.specialOrderLinkConfiguration.list[l].order_id;
							break;
						}
					}
				}

				if (!haveNeed) 
				{
					startOrderId = specialOrdersConfigurations [k].id;
					break;
				}

				if (startOrderId != -1) {
					break;
				}
			}
			
			if (startOrderId == -1) {
				return defaultOrder;
			}

			// The pattern becomes special only once a configuration was found, so the early
			// returns give back a normal order.
			defaultOrder.pattern = UserOrder.PATTERN_SPECIAL;
			defaultOrder.start_order_id = startOrderId;
			
			List<SpecialOrderConfiguration> startOrderConfigurations = Helpers.GetAllItemsWithFieldValueFromList<SpecialOrderConfiguration> (GameConfiguration.specialOrderConfiguration.list, "id", startOrderId);
			List<SpecialOrderCostConfiguration> specialOrderCosts = Helpers.GetAllItemsWithFieldValueFromList<SpecialOrderCostConfiguration> (GameConfiguration.specialOrderCostConfiguration.list, "special_order_id", startOrderId);
			List<SpecialOrderRewardConfiguration> specialOrderResults = Helpers.GetAllItemsWithFieldValueFromList<SpecialOrderRewardConfiguration> (GameConfiguration.specialOrderRewardConfiguration.list, "special_order_id", startOrderId);
			
			for (int k = 0; k < specialOrderCosts.Count; k++)
			{
				UserOrderCost cost = new UserOrderCost {
					item_id = specialOrderCosts [k].item_id,
					item_count = specialOrderCosts [k].item_count
				};
				
				defaultOrder.cost.Add (cost);
			}
			
			for (int k = 0; k < specialOrderResults.Count; k++)
			{
				
				UserOrderResult result = new UserOrderResult {
					item_id = specialOrderResults[k].item_id,
					item_count = specialOrderResults[k].item_count
				};
				
				defaultOrder.result.Add (result);
			}

            // The row exists because startOrderId came from this table.
            var specialOrder = startOrderConfigurations[0];

            var heroReputationResult = new UserOrderResult
            {
                item_id = HeroConfiguration.HeroIdToHeroReputation(specialOrder.hero_id),
                item_count = GetHeroReputation(specialOrder.id == 1),
            };

            defaultOrder.result.Add(heroReputationResult);
            
			return defaultOrder;
		}

        /// <summary>
        /// Reputation points per order: 50 for the first super order, 34 for all others.
        /// </summary>
        public static int GetHeroReputation(bool isFirstSuperOrder = false)
        {
            if (isFirstSuperOrder)
            {
                return 50;
            }

            return 34;
        }

        /// <summary>
        /// Picks the hero reputation item held by the fewest open non-super orders, spreading
        /// reputation rewards across heroes.
        /// </summary>
        public static int GetRandomHeroItemId()
        {
            var reputations = GameManager.instance.gameState.itemsHolder.list
                    .Where(item => ItemConfiguration.IsHeroReputation(item.item_id))
                    .Select(item => item.item_id)
                    .ToList();

            var result = new Dictionary<int, int>();

            foreach (var order in GameManager.instance.gameState.ordersHolder.list)
            {
                if (order.pattern == UserOrder.PATTERN_SUPER)
                {
                    // исключаем супер-заказы
                    continue;
                }

                // Each non-super order is counted under its first reputation result.
                var reputationItemId = order.result.Where(item => ItemConfiguration.IsHeroReputation(item.item_id)).ToList()[0].item_id;

                if (!result.ContainsKey(reputationItemId))
                {
                    result.Add(reputationItemId, 1);
                }
                else
                {
                    result[reputationItemId]++;
                }
            }

            // Reputation items in the warehouse with no open order get count 0, so they come first
            // in the ordering.
            foreach (var reputation in reputations)
            {
                if (!result.ContainsKey(reputation))
                {
                    result.Add(reputation, 0);
                }
            }

            // герои упорядочиваются по кол-ву очков репутации в итемах
            return result.OrderBy(hero => hero.Value).First().Key;
        }

		/// <summary>
		/// Completes an order: fills item slots when it has no valuable cost item, adds money and
		/// experience when it has neither, and adds hero reputation when it has none.
		/// </summary>
		public static UserOrder GenerateRandomOrder(UserOrder specialOrderModifications = null) 
		{
            UserOrder resultOrder = specialOrderModifications != null ? specialOrderModifications : GetSpecialOrderModifications();

            // A cost item at or above MINIMUM_VALUABLE_ITEM marks the costs as already filled, as
            // with a special order.
            bool firstProductItemWasAdded = resultOrder.cost.Any(cost => cost.item_id >= ItemConfiguration.MINIMUM_VALUABLE_ITEM);

			if (!firstProductItemWasAdded)
			{
				int changedOrderSlotsCount = ChooseOrderSlotsCount();
			
				List<UserOrderCost> itemsToFill = FillSlotsWithRandomItems(changedOrderSlotsCount);

				for (int k = 0; k < itemsToFill.Count; k++)
				{
					resultOrder.cost.Add (itemsToFill[k]);
				}

				// Each slot still has count 1 here, so Key is the experience of one of each item.
				KeyValuePair<int, int> sumOfItems = CalculateSumOfItems(resultOrder.cost);
				
				int beds = LevelConfiguration.getCurrentLevelConfiguration().max_beds;
				
				// Example: 10 beds, getXPK 150 and a per-set experience of 40 give floor(150/40) =
				// 3, min(8, 3) = 3, so every slot asks for 3; the count is at least 1 and at most
				// 80% of beds.
				int itemCount = Mathf.Max(1, 
					Mathf.Min(Mathf.RoundToInt(0.8f*beds), 
						Mathf.FloorToInt(getXPK() / sumOfItems.Key)));
				
				for (int k = 0; k < resultOrder.cost.Count; k++)
				{
					resultOrder.cost[k].item_count = itemCount;
				}
			}
			
			// Either money or experience present counts as both present.
			bool moneyAndExpItemWasAdded = resultOrder.result.Any(result => result.item_id == ItemConfiguration.ITEM_MONEY || result.item_id == ItemConfiguration.ITEM_EXP);

			if (!moneyAndExpItemWasAdded) 
			{
				KeyValuePair<int, int> orderValue = CalculateOrderValue(resultOrder.cost);

				UserOrderResult result = new UserOrderResult {
					item_id = ItemConfiguration.ITEM_MONEY,
					item_count = orderValue.Value
				};
					
				resultOrder.result.Add (result);
					
				result = new UserOrderResult {
					item_id = ItemConfiguration.ITEM_EXP,
					item_count = orderValue.Key
				};
					
				resultOrder.result.Add (result);
			}
			
			// Looks for any reputation reward already in the results, such as one from a special
			// order.
			int heroReputationItemId = -1;

			for (int k = 0; k < resultOrder.result.Count; k++) 
			{
                if (ItemConfiguration.IsHeroReputation(resultOrder.result[k].item_id))
                {
					heroReputationItemId = resultOrder.result[k].item_id;
					break;
				}
			}

            if (heroReputationItemId == -1)
            {
                var heroReputationResult = new UserOrderResult
                {
                    item_id = GetRandomHeroItemId(),
                    item_count = GetHeroReputation()
                };

                resultOrder.result.Add(heroReputationResult);
            }

			return resultOrder;
		}

		/// <summary>
		/// Picks how many different items an order needs, from 1 to 6. Counts above 1 unlock at
		/// levels 2, 4, 10, 15 and 19. Counts already present in open orders are made less likely
		/// and absent ones more likely. Example at level 5 with open orders of 1 and 3 slots:
		/// weights are 0.1, 3.125, 0.5, 0, 0, 0.
		/// </summary>
		public static int ChooseOrderSlotsCount()
		{
		    int userLevel = GameManager.instance.gameState.getUserLevel();
			
			Dictionary<int, int> ordersCountBySlots = getOrdersCountBySlots();
            Dictionary<int, float> orderSlotsProbabilities = new Dictionary<int, float>
            {
                {1, 1},
                {2, userLevel <= 1 ? 0 : 1},
                {3, userLevel <= 3 ? 0 : 1},
                {4, userLevel <= 9 ? 0 : 1},
                {5, userLevel <= 14 ? 0 : 1},
                {6, userLevel <= 18? 0 : 1}
            };

			if (ordersCountBySlots[1] > 0)
			{
				// The value is 0 or 1, so the weight is divided by 2.5 from level 6 and by 10
				// below.
				orderSlotsProbabilities[1] /= (userLevel >= 6 ? 1.25f : 5f) * (ordersCountBySlots [1] + 1);
			}

			foreach (KeyValuePair<int, int> ordersCount in ordersCountBySlots)
			{
                if (ordersCount.Key == 1) {
					continue;
				}

                if (ordersCount.Value > 0)
                {
                    // A present count has value 1, so its weight is halved.
                    orderSlotsProbabilities[ordersCount.Key] /= 2 * ordersCountBySlots[ordersCount.Key];
				} 
                else 
                {
                    // Locked counts stay at 0, since 0 times 3.125 is 0.
                    orderSlotsProbabilities[ordersCount.Key] *= 3.125f;
                }
			}
			
			return Helpers.GetRandomByWeight (orderSlotsProbabilities);
		}

        // поведение заказа может напрямую влиять на поведение юзера (сколько он проведет в игре), по этому в заказах важно ввести элемент непредсказуемости и сделать его сложнее для вычисления пользователем 

		public static KeyValuePair<int, int> CalculateOrderValue(List<UserOrderCost> items)
		{
		    int userLevel = GameManager.instance.gameState.getUserLevel();

            // Turns the required items into rewards and returns experience as Key and money as
            // Value. Both have a floor of 14 and of 30–50% of the level's order_need_xp, so cheap
            // orders still pay.
            KeyValuePair<int, int> itemsSum = CalculateSumOfItems(items);
			
            float xpPrize = itemsSum.Key;
            float moneyPrize = itemsSum.Value;
			
			float orderNeedXp = LevelConfiguration.getCurrentLevelConfiguration().order_need_xp;
			
			float xp_mp = LevelConfiguration.getCurrentLevelConfiguration().order_xp_mp;

			// Money bonus for levels 1 to 7; from level 8 on the factor is 1.
			Dictionary<int, float> userLevelXpPrizeMultiplier = new Dictionary<int, float>
            {
                {1, 1.5f},
                {2, 1.5f},
                {3, 1.4f},
                {4, 1.4f},
                {5, 1.3f},
                {6, 1.2f},
                {7, 1.1f}
            };

            float moneyPrizeMultiplier = UnityEngine.Random.Range(1f, 1.8f);

            // A higher money roll lowers the experience factor: 4.4 at multiplier 1, 3.5 at 1.3,
            // 2.0 at 1.8.
            float maxXpPrize = 3.5f - (moneyPrizeMultiplier - 1.3f) * 3;

            // Example: money sum 30 at level 3 with multiplier 1.3 gives 1.3 * 30 * 1.4 = 54.6,
            // which beats 14 and the 30–50 floor when order_need_xp is 100.
            moneyPrize = Mathf.Max(new float[] { 14, UnityEngine.Random.Range(orderNeedXp * 0.3f, orderNeedXp * 0.5f), moneyPrizeMultiplier * moneyPrize * (!userLevelXpPrizeMultiplier.ContainsKey(userLevel) ? 1f : userLevelXpPrizeMultiplier[userLevel])});

            // Experience is capped at 2.5–3 times order_need_xp. Example: sum 20, xp_mp 1, factor
            // 3.5 gives 70, under the cap of 250 or more and above the floor, so 70.
            xpPrize = Mathf.Max(new float[] { 14, UnityEngine.Random.Range(orderNeedXp * 0.3f, orderNeedXp * 0.5f), Mathf.Min(new float[] { UnityEngine.Random.Range(orderNeedXp * 2.5f, orderNeedXp * 3), maxXpPrize * xpPrize * xp_mp })});

			return new KeyValuePair<int, int>(Mathf.RoundToInt (xpPrize), Mathf.RoundToInt (moneyPrize));
		}

		/// <summary>
		/// Sums orders_exp and orders_money times count over all items, returning experience as Key
		/// and money as Value, each rounded once after summing.
		/// </summary>
		public static KeyValuePair<int, int> CalculateSumOfItems(List<UserOrderCost> items)
		{
			float xp = 0;
			float coins = 0;
			
			for (int k = 0; k < items.Count; k++)
			{
				xp += GameConfiguration.GetItem (items [k].item_id).orders_exp * items [k].item_count;
				coins += GameConfiguration.GetItem (items [k].item_id).orders_money * items [k].item_count;
			}
			
			return new KeyValuePair<int, int>(Mathf.RoundToInt(xp), Mathf.RoundToInt(coins));
		}
		
		/// <summary>
		/// Picks one item per slot. About half the time the first one to four slots are seeds from
		/// plant, tree or trash buildings, the rest products. Each pick first skips canceled items,
		/// then retries including them.
		/// </summary>
		public static List<UserOrderCost> FillSlotsWithRandomItems(int slotsCount)
		{
			List<UserOrderCost> result = new List<UserOrderCost>();

            List<GeneratorItem> fittableItems = GeneratorItem.PrepareFittableItems(GeneratorItem.PRIORITY_ORDERS);

			float xpNeed = LevelConfiguration.getCurrentLevelConfiguration().order_need_xp;

			// Target experience per item is 30–60% of order_need_xp; PickRandomProduct drops items
			// below a ninth of it.
			var xpByItem = UnityEngine.Random.Range(0.3f, 0.6f) * xpNeed;

			// Integer Random.Range excludes its upper bound, so seedCount is 0 or 1 to 4.
			var seedCount = UnityEngine.Random.Range(0f, 99f) < 50f ? UnityEngine.Random.Range(1, 5) : 0;

			var seedCursor = 0;
			
			for (int k = 0; k < slotsCount; k++)
            {
				GeneratorItem selected;

				if (seedCursor < seedCount)
				{
					selected = PickRandomSeed(fittableItems) ?? PickRandomSeed(fittableItems, true);

                    seedCursor++;
                }
                else
                {
				    selected = PickRandomProduct(fittableItems, false, xpByItem) ?? PickRandomProduct(fittableItems, true, xpByItem);
                }

				// When no weighted pick is possible, any fittable item is taken at random, and
				// this one may already be in the order.
				if (selected == null)
                {
					selected = fittableItems [UnityEngine.Random.Range (0, fittableItems.Count)];
				}
				

				UserOrderCost cost = new UserOrderCost {
					item_id = selected.itemConfiguration.id,
					item_count = 1
				};
				
				result.Add (cost);

                // The raised count makes both pickers skip this item for the rest of the order and
                // feeds CorrectItemsWeights.
                selected.currentGeneratedCount++;
			}
			
			return result;
		}

		/// <summary>
		/// Weighted pick among seed items not yet in this order; returns null when none qualify.
		/// </summary>
		public static GeneratorItem PickRandomSeed(List<GeneratorItem> items, bool ignoreCanceled = false)
		{
			List<GeneratorItem> filteredItems = new List<GeneratorItem>();

			for (int k = 0; k < items.Count; k++)
			{
                if (
                    items[k].itemConfiguration.item_building_type != ItemConfiguration.ITEM_BUILDING_TYPE_PLANT
                    && items[k].itemConfiguration.item_building_type != ItemConfiguration.ITEM_BUILDING_TYPE_TREE
                    && items[k].itemConfiguration.item_building_type != ItemConfiguration.ITEM_BUILDING_TYPE_TRASH
                )
				{
					continue;
				}

                if (items[k].currentGeneratedCount > 0)
                {
                    continue;
                }

                if (!ignoreCanceled && items[k].wasCanceled)
                {
                    continue;
                }

                // Items already in many open orders get lower weight: 1 for none, 0.5 for one,
                // 0.33 for two.
                items[k].weight = 1f / (items[k].currentOrdersCountWithItem + 1);

                filteredItems.Add(items[k]);
			}

            // Adjusts the same objects held in filteredItems, so the corrections apply to this
            // draw.
            CorrectItemsWeights(items);

            return filteredItems.Count > 0 ? Helpers.GetRandomByWeight(filteredItems) : null;
		}

		/// <summary>
		/// Weighted pick among product items not yet in this order, with filters and weight boosts.
		/// Two cases skip the draw: a new current-level product after more than two level-up
		/// orders, and the product long absent from orders.
		/// </summary>
		public static GeneratorItem PickRandomProduct(List<GeneratorItem> items, bool ignoreCanceled, float xpPerItem)
		{
		    int userLevel = GameManager.instance.gameState.getUserLevel();

			List<GeneratorItem> filteredItems = new List<GeneratorItem>();

            int maxOrdersWithoutProduct = 0;
            int productWithMaxOrdersWithoutProduct = -1;

            for (int k = 0; k < items.Count; k++)
			{
                if (
                    items[k].itemConfiguration.item_building_type == ItemConfiguration.ITEM_BUILDING_TYPE_PLANT
                    || items[k].itemConfiguration.item_building_type == ItemConfiguration.ITEM_BUILDING_TYPE_TREE
                    || items[k].itemConfiguration.item_building_type == ItemConfiguration.ITEM_BUILDING_TYPE_TRASH
                )
				{
					continue;
				}
			
                if (items[k].currentGeneratedCount > 0)
                {
                    continue;
                }

                if (!ignoreCanceled && items[k].wasCanceled)
                {
                    continue;
                }
				
                // Items worth less than a ninth of the target experience per item are dropped.
                if (items[k].itemConfiguration.orders_exp < xpPerItem / 9)
                {
                    continue;
                }
				
                // A current-level product that is the first of its factory and already ordered is
                // not ordered again.
                if (
                    items[k].itemConfiguration.level == userLevel 
                    && items[k].isFirstProductInFactory
                    && items[k].currentOrdersCountWithItem > 0
                )
                {
                    continue;
                }

                // A product whose factory is not built is skipped while another order already uses
                // that factory's products.
                if (
                    !items[k].factoryWasBuilt 
                    && items[k].hasOrderWithProductFromThisFactory
                )
                {
                    continue;
                }
				
                // Products are offered only once the factories for their ingredients are built.
                if (
                    !items[k].factoryForIngridientsWasBuilt
                )
                {
                    continue;
                }

                // Returned at once: such a product is introduced after more than two orders since
                // the last level-up.
                if (
                    items[k].itemConfiguration.level == userLevel 
                    && items[k].isFirstProductInFactory
                    && items[k].currentOrdersCountWithItem == 0
                    && GameManager.instance.gameState.OrdersFromLevelUp > 2
                )
                {
                    return items[k];
                }

				// log10(userLevel * 16) exceeds 10 only beyond level 600 million, so the threshold
				// is 10 for any real level.
				int maxOrderCount = Mathf.CeilToInt( Mathf.Max(10, Mathf.Log(userLevel * 16, 10)) );

                // Keeps the product missing from the most orders above the threshold; it wins over
                // the weighted draw after the loop unless an earlier item returns first.
                if (items[k].ordersWithoutProduct > maxOrderCount && maxOrdersWithoutProduct < items[k].ordersWithoutProduct)
                {
                    productWithMaxOrdersWithoutProduct = k;
                    maxOrdersWithoutProduct = items[k].ordersWithoutProduct;
                }

                items[k].weight = 1f / (items[k].currentOrdersCountWithItem + 1);

                // мы хотим дать завершить сразу несколько заказов, чтобы разгрузить склады 
                if (
                    items[k].itemFactory != null 
                    && items[k].itemFactory.Finalized
                    && items[k].itemFactory.finalize_level + 5 >= userLevel
                    && !items[k].hasOrderWithProductFromThisFactory
                    && items[k].ordersWithoutProductsFromThisFactory > 1
                )
                {
                    // Boosts products of factories finalized within the last five levels that have
                    // gone more than one order without being used.
                    items[k].weight *= 50;
                }

                // обрабатываем редкий случай, когда фабрики слишком долго накапливают ресурсы
                int maxOrderForFactoryProducts = Mathf.Min(GetMaxOrdersCount(), GameManager.instance.gameState.buildingsHolder.list.Where(
                                (userBuilding) => userBuilding.configuration.type == BuildingConfiguration.BUILDING_TYPE_FACTORY && userBuilding.Finalized
                            ).Count());
                // Here the threshold is the smaller of the order cap and the number of finalized
                // factories.
                if (items[k].ordersWithoutProductsFromThisFactory >= maxOrderForFactoryProducts)
                {
                    items[k].weight *= 50;
                }

                // Products of the player's current level get twice the weight.
                if (items[k].itemConfiguration.level == userLevel && items[k].currentGeneratedCount == 0)
				{
					items[k].weight *= 2f;
				}

                filteredItems.Add(items[k]);
			}

            if (productWithMaxOrdersWithoutProduct != -1)
            {
                return items[productWithMaxOrdersWithoutProduct];
            }

			CorrectItemsWeights(items);

			return filteredItems.Count > 0 ? Helpers.GetRandomByWeight(filteredItems) : null;
		}

        /// <summary>
        /// Lowers weights after picks: for each item already in this order, its ingredients are
        /// halved and it is halved once per ingredient also in the order; for each item in open
        /// orders, other products of its factory are divided by 1.5.
        /// </summary>
        public static void CorrectItemsWeights(List<GeneratorItem> items)
        {
            for (int k = 0; k < items.Count; k++)
            {
                if (items[k].currentGeneratedCount > 0)
                {
                    for (int l = 0; l < items[k].ingridients.Count; l++)
                    {
                        items[k].ingridients[l].weight /= 2;
                        if (items[k].ingridients[l].currentGeneratedCount > 0)
                        {
                            items[k].weight /= 2;
                        }
                    }
                }

                if (items[k].currentOrdersCountWithItem > 0)
                {
                    for (int l = 0; l < items[k].sameFactoryProducts.Count; l++)
                    {
                        items[k].sameFactoryProducts[l].weight /= 1.5f;
                    }
                }
            }
        }
		
		/// <summary>
		/// Experience budget for slot counts: order_need_xp divided by 1.5 to 3, so between a third
		/// and two thirds of it.
		/// </summary>
		public static float getXPK()
		{
			return LevelConfiguration.getCurrentLevelConfiguration().order_need_xp / UnityEngine.Random.Range(1.5f, 3f);
		}
		
		/// <summary>
		/// Marks which slot counts, 1 to 6, occur among all open orders, super and special
		/// included.
		/// </summary>
		public static Dictionary<int, int> getOrdersCountBySlots()
		{
			Dictionary<int, int> result = new Dictionary<int, int> {
				{1, 0},
				{2, 0},
				{3, 0},
				{4, 0},
				{5, 0},
				{6, 0}
			};

			for (int k = 0; k < GameManager.instance.gameState.ordersHolder.list.Count; k++)
			{
				// A present count is set to 1, not summed, so values are only 0 or 1.
				result[GameManager.instance.gameState.ordersHolder.list[k].cost.Count] = 1;
			}
			
			return result;
		}

		/// <summary>
		/// Lists zero-based indexes of regions that need no order, whose unlocking hero order is
		/// completed, or, when forWindowPurposes is true, that have an open super order with that
		/// start id.
		/// </summary>
		public static List<int> GetUnlockedRegions(bool forWindowPurposes = false)
		{
            List<int> regions = new List<int>();

            foreach (var region in GameConfiguration.regionsConfiguration.list)
            {
                if (
                    region.order_id == -1
                    || GameManager.instance.gameState.completedHeroOrders.Contains(region.order_id)
                    || (
                        forWindowPurposes
                        &&
                        (
                            from order 
                            in GameManager.instance.gameState.ordersHolder.list 
                            where 
                                   order.start_order_id == region.order_id 
                                   && order.pattern == UserOrder.PATTERN_SUPER
                            select order
                        ).Count() > 0
                    )
                )
                {
                    regions.Add(region.id - 1);
                }
            }

            return regions;
		}

		/// <summary>
		/// Sums max_pins over unlocked regions and caps it at the level's orders_max. Example:
		/// regions with 4 and 3 pins and orders_max 5 give 5.
		/// </summary>
		public static int GetMaxOrdersCount() {
		    List<int> unlockedRegions = GetUnlockedRegions ();

		    int maxOrdersCount = 0;
            for (int k = 0; k < unlockedRegions.Count; k++)
            {
                maxOrdersCount += GameConfiguration.regionsConfiguration.dict[unlockedRegions[k] + 1].max_pins;
            }

            return Mathf.Min(LevelConfiguration.getCurrentLevelConfiguration().orders_max, maxOrdersCount);
		}
	}
