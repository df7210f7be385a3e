/*
 * Builds the nine rewards for one lottery round, with the prize the player actually receives at
 * index 0 and the other eight shuffled behind it. A single roll picks which kind of reward is the
 * prize. Every kind is still generated: the one matching the roll goes to benefitItem and the rest
 * join chests. Four single rewards (energy, small gems, large gems, money), two distinct building
 * items and three distinct farm products make nine in total, whichever kind wins.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LotteryGenerator
{
    // 2 - 4 гема
    private const int CHEST_CONTENT_GEMS = 1; 

    // 16-19 гемов, с шансом 15% 8-9 гемов
    private const int CHEST_CONTENT_MORE_GEMS = 2;

    private const int CHEST_CONTENT_MONEY = 3;

    // 2 случайных инструмента
    private const int CHEST_CONTENT_MATERIAL = 4;

    // 3 случайных продукта
    private const int CHEST_CONTENT_PRODUCTS = 5;
    
    // 1 - 3 энергии
    private const int CHEST_CONTENT_ENERGY = 6;

    public static List<ItemWithCount> GeneraterateLotteryChests()
    {
        List<ItemWithCount> chests = new List<ItemWithCount>();
        ItemWithCount benefitItem = null;

        int userLevel = GameManager.instance.gameState.getUserLevel();

        int chestContent;
        // Range(0, 100) gives 0..99, so the cut-offs below give energy 2%, gems 9%, more gems 4%,
        // money 10%, building material 35% and products 40%.
        int randomNumber = UnityEngine.Random.Range(0, 100);

        if (randomNumber < 2)
            chestContent = CHEST_CONTENT_ENERGY;
        else if (randomNumber < 11)
            chestContent = CHEST_CONTENT_GEMS;
        else if (randomNumber < 15)
            chestContent = CHEST_CONTENT_MORE_GEMS;
        else if (randomNumber < 25)
            chestContent = CHEST_CONTENT_MONEY;
        else if (randomNumber < 60)
            chestContent = CHEST_CONTENT_MATERIAL;
        else
            chestContent = CHEST_CONTENT_PRODUCTS;

        Debug.Log("Lottery selected chest type: " + chestContent);

        // Integer Range excludes its upper bound, so energy is 1..3 and the small gems below are
        // 2..4.
        ItemWithCount energyItem = new ItemWithCount
        {
            item_id = ItemConfiguration.ITEM_ENERGY,
            item_count = UnityEngine.Random.Range(1, 4)
        };

        if (chestContent == CHEST_CONTENT_ENERGY)
        {
            benefitItem = energyItem;
        }
        else
        {
            chests.Add(energyItem); 
        }

        ItemWithCount gemsItem = new ItemWithCount
        {
            item_id = ItemConfiguration.ITEM_DIAMONDS,
            item_count = UnityEngine.Random.Range(2, 5)
        };

        if (chestContent == CHEST_CONTENT_GEMS)
        {
            benefitItem = gemsItem;
        }
        else
        {
            chests.Add(gemsItem);
        }

        // 85% of the time this is 16..19 gems, otherwise 8..9.
        ItemWithCount moreGemsItem = new ItemWithCount
        {
            item_id = ItemConfiguration.ITEM_DIAMONDS,
            item_count = UnityEngine.Random.Range(0, 100) >= 15
                ? UnityEngine.Random.Range(16, 20)
                : UnityEngine.Random.Range(8, 10)
        };

        if (chestContent == CHEST_CONTENT_MORE_GEMS)
        {
            benefitItem = moreGemsItem;
        }
        else
        {
            chests.Add(moreGemsItem);
        }

        // Scaled from the day-4 daily reward count: a count of 100 gives 200..399, because the
        // upper bound is exclusive.
        ItemWithCount moneyItem = new ItemWithCount
        {
            item_id = ItemConfiguration.ITEM_MONEY,
            item_count = UnityEngine.Random.Range(GameConfiguration.GetDailyReward(4).item_count * 2, GameConfiguration.GetDailyReward(4).item_count * 4)
        };

        if (chestContent == CHEST_CONTENT_MONEY)
        {
            benefitItem = moneyItem;
        }
        else
        {
            chests.Add(moneyItem);
        }

        // Base pool of six building items; tool and mine items are added below once the player has
        // progressed far enough.
        List<int> availableBuildingItems = new List<int>
        {
            ItemConfiguration.ITEM_BRICK,
            ItemConfiguration.ITEM_ROOF_TILES,
            ItemConfiguration.ITEM_BOLT,
            ItemConfiguration.ITEM_ANGLE_IRON,
            ItemConfiguration.ITEM_NAILS,
            ItemConfiguration.ITEM_PAINT
        };
        
        int startedExtensionsCount = GameManager.instance.gameState.GetStartedExtensionsCount();
        if (startedExtensionsCount >= BoatsGenerator.ExtensionsCountWithoutTools)
        {
            availableBuildingItems.AddRange(new List<int>
            {
                ItemConfiguration.ITEM_GLOVES,
                ItemConfiguration.ITEM_SEKATEORS,
                ItemConfiguration.ITEM_GOGGLE,
            });
        }

        if (userLevel >= MineBuilding.MINE_LEVEL)
        {
            availableBuildingItems.AddRange(new List<int>
            {
                ItemConfiguration.ITEM_IRON_INGOT,
                ItemConfiguration.ITEM_BRONZE_INGOT,
                ItemConfiguration.ITEM_SILVER_INGOT,
                ItemConfiguration.ITEM_GOLD_INGOT,
                ItemConfiguration.ITEM_MINE_PICK,
                ItemConfiguration.ITEM_MINE_SQUIB,
                ItemConfiguration.ITEM_MINE_DYNAMITE,
            });
        }

        // Two draws without replacement: each picked id is removed from the pool, so the two
        // building items always differ.
        for (int i = 0; i < 2; i++)
        {
            int randomItemId = availableBuildingItems[UnityEngine.Random.Range(0, availableBuildingItems.Count)];
            availableBuildingItems.Remove(randomItemId);

            // Only the mine pick comes in a stack of 3..5; every other building item is a single
            // piece.
            ItemWithCount randomItem = new ItemWithCount
            {
                item_id = randomItemId,
                item_count = randomItemId != ItemConfiguration.ITEM_MINE_PICK ? 1 : UnityEngine.Random.Range(3, 6)
            };

            // When building material won the roll, only the first draw becomes the prize and the
            // second joins the other chests.
            if (chestContent == CHEST_CONTENT_MATERIAL && benefitItem == null)
                benefitItem = randomItem;
            else
                chests.Add(randomItem);
        }

        List<GeneratorItem> avaliableFarmItems = GeneratorItem.PrepareFittableItems(GeneratorItem.PRIORITY_ORDERS);

        for (int i = 0; i < avaliableFarmItems.Count; i++)
        {
            // Plants and trees get zero weight so the weighted pick skips them.
            if (avaliableFarmItems[i].itemConfiguration.item_building_type == ItemConfiguration.ITEM_BUILDING_TYPE_PLANT || avaliableFarmItems[i].itemConfiguration.item_building_type == ItemConfiguration.ITEM_BUILDING_TYPE_TREE)
                avaliableFarmItems[i].weight = 0;
            else
            {
                // Shortfall against open orders (and, on the next line, against boats) after
                // subtracting what is ready to pick and what is already in stock; a negative value
                // means a surplus.
                int toOrdersCount = avaliableFarmItems[i].currentOrdersCountWithItem - avaliableFarmItems[i].readyToPickCount - GameManager.instance.gameState.getItemCount(avaliableFarmItems[i].itemConfiguration.id);
                int toTradeCount = avaliableFarmItems[i].currentBoatsCountWithItem - avaliableFarmItems[i].readyToPickCount - GameManager.instance.gameState.getItemCount(avaliableFarmItems[i].itemConfiguration.id);
                // Base weight is log2 of the order experience, e.g. orders_exp 8 gives 3. A
                // surplus of 2 then divides it by 4 to 0.75, a shortfall of 3 multiplies it by 6
                // to 18, and a boat shortfall multiplies it again.
                avaliableFarmItems[i].weight = Mathf.Log(avaliableFarmItems[i].itemConfiguration.orders_exp, 2);

                if (toOrdersCount < 0)
                {
                    avaliableFarmItems[i].weight /= (-toOrdersCount * 2);
                }

                if (toOrdersCount > 0)
                {
                    avaliableFarmItems[i].weight *= (toOrdersCount * 2);
                }

                if (toTradeCount > 0)
                {
                    avaliableFarmItems[i].weight *= toTradeCount;
                }
            }
        }

        for (int i = 0; i < 3; i++)
        {
            // Weighted pick, falling back to a uniform index when GetRandomByWeight returns null;
            // the pick is removed so the three products differ.
            GeneratorItem selectedItem = Helpers.GetRandomByWeight(avaliableFarmItems) ?? avaliableFarmItems[UnityEngine.Random.Range(0, avaliableFarmItems.Count)];

            avaliableFarmItems.Remove(selectedItem);

            int toOrdersCount = selectedItem.currentOrdersCountWithItem - selectedItem.readyToPickCount - GameManager.instance.gameState.getItemCount(selectedItem.itemConfiguration.id);
            int toTradeCount = selectedItem.currentBoatsCountWithItem - selectedItem.readyToPickCount - GameManager.instance.gameState.getItemCount(selectedItem.itemConfiguration.id);
            // Larger of the two shortfalls, clamped to 1..8.
            int baseValue = Mathf.Min(8, Mathf.Max(1, Mathf.Max(toOrdersCount, toTradeCount)));

            // Float Range includes both ends, so a base of 5 gives the ceiling of 4..7.5, i.e.
            // 4..8 items, and a base of 1 gives 1 or 2.
            ItemWithCount farmItem = new ItemWithCount
            {
                item_id = selectedItem.itemConfiguration.id,
                item_count = Mathf.CeilToInt(UnityEngine.Random.Range(baseValue * 0.8f, baseValue * 1.5f))
            };

            if (chestContent == CHEST_CONTENT_PRODUCTS && benefitItem == null)
                benefitItem = farmItem;
            else
                chests.Add(farmItem);
        }

        // Only the eight non-prize rewards are shuffled; the prize is inserted at index 0
        // afterwards, which is where LotteryWindow reads the won item from.
        Helpers.Shuffle(chests);
        chests.Insert(0, benefitItem);

        return chests;
    }
}
