/*
 * Builds the boat orders of a farm game and their rewards, working on the shared
 * GameManager.instance.gameState. CheckBoats tops the open boats up to the number bought. For each
 * new boat it takes a fixed cost from boatHardCostConfiguration when rows exist for the next boat
 * number, and otherwise rolls a random cost in GenerateRandomBoat; both paths end in
 * InsertBoatWithCost, which assigns the next id and a free slot and stores the cost in
 * LastBoatCost for the next random roll. GenerateBoatReward later fills a boat's result from fixed
 * reward rows or from GenerateRandomBoatReward, which draws on the shortfall helpers for
 * buildings, extensions and the warehouse. Randomness comes from UnityEngine.Random, whose integer
 * Range excludes its upper bound.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// All members are static and work on GameManager.instance.gameState, so an instance carries
/// nothing and its constructor does nothing.
/// </summary>
public class BoatsGenerator
{
    /// <summary>
    /// Boat layouts chosen in GenerateRandomBoat by box count: the triple has 3 boxes, the Quad
    /// types 4 and the Qint types 5, and each type fixes the difficulty of every box.
    /// </summary>
    private const int BoatTypeTriple = 1;
    private const int BoatTypeQuadT1 = 2;
    private const int BoatTypeQuadT2 = 3;
    private const int BoatTypeQintT1 = 4;
    private const int BoatTypeQintT2 = 5;

    /// <summary>
    /// A box difficulty selects which restriction-level fields of an item are checked, and Easy
    /// also lowers the share of field capacity a seed box asks for.
    /// </summary>
    private const int BoxTypeEasy = 1;
    private const int BoxTypeMedium = 2;
    private const int BoxTypeHard = 3;

    /// <summary>
    /// GenerateRandomBoatReward hands out gloves, sekateors and goggle only once the started
    /// extension count reaches this value, with a guaranteed first set when the count is exactly
    /// equal.
    /// </summary>
    public const int ExtensionsCountWithoutTools = 5;

    public BoatsGenerator()
    {
    }

    /// <summary>
    /// Runs until the holder's list has BoughtBoats entries; each pass calls InsertBoatWithCost
    /// exactly once, so the loop relies on that add growing the list.
    /// </summary>
    public static void CheckBoats()
    {
        // No boats are generated while the player is in the dungeon or on a friend's farm.
        if ((GameManager.instance.atDungeon) || (GameManager.instance.atFriendsFarm))
        {
            return;
        }

        while (GameManager.instance.gameState.boatsHolder.list.Count < GameManager.instance.gameState.BoughtBoats)
        {
            // Fixed cost rows are keyed by the one-based number of the boat about to be made; with
            // LastGeneratedBoatId 4, the rows with boat_count 5 are used, each becoming one cost
            // box.
            List<BoatHardCostConfiguration> filteredCost = GameConfiguration.boatHardCostConfiguration.list.
                Where(boatCost => boatCost.boat_count == GameManager.instance.gameState.LastGeneratedBoatId + 1).ToList();

            if (filteredCost.Count > 0)
            {
                var costItems = new List<UserBoatCost>();

                for (int i = 0; i < filteredCost.Count; i++)
                {
                    costItems.Add(new UserBoatCost()
                    {
                        item_id = filteredCost[i].item_id,
                        need_item_count = filteredCost[i].item_count
                    });
                }

                InsertBoatWithCost(costItems);
            }
            else
            {
                GenerateRandomBoat();
            }

            // The counter advances only after insertion, because InsertBoatWithCost reads
            // LastGeneratedBoatId + 1 as the new id and boat number.
            GameManager.instance.gameState.LastGeneratedBoatId++;
        }
    }

    private static void InsertBoatWithCost(List<UserBoatCost> boatCost)
    {
        // The id and boat_number both equal LastGeneratedBoatId + 1, and index is the zero-based
        // slot from GetFreeBoat, which runs before the add so the new boat does not take up its
        // own slot.
        UserBoat newBoat = new UserBoat()
        {
            id = GameManager.instance.gameState.LastGeneratedBoatId + 1,
            cost = boatCost,
            index = GetFreeBoat() - 1,
            boat_number = GameManager.instance.gameState.LastGeneratedBoatId + 1,
            was_help = 0
        };

        GameManager.instance.gameState.boatsHolder.add(newBoat);

        // Kept so the next GenerateRandomBoat can lower the weight of the items this boat asked
        // for.
        GameManager.instance.gameState.LastBoatCost = newBoat.cost;
    }

    /// <summary>
    /// Rolls a box count and layout, then fills the boxes one group at a time from weighted item
    /// picks, and each pick shrinks the XP budget that filters later picks.
    /// </summary>
    private static void GenerateRandomBoat()
    {
        int currentUserLevel = GameManager.instance.gameState.getUserLevel(-1);

        Dictionary<int, int> boatBySlots = GetBoatsCountBySlots();

        // Random.Range(3, 6) yields 3, 4 or 5, while Range(3, 5) yields only 3 or 4, so a 5-box
        // boat is rolled only while no unfinished 5-box boat is open.
        int itemsCount = boatBySlots[5] <= 0 ? UnityEngine.Random.Range(3, 6) : UnityEngine.Random.Range(3, 5);

        int boatType;
        if (itemsCount == 3)
        {
            boatType = BoatTypeTriple;
        }
        else if (itemsCount == 4)
        {
            // Each 4-box and 5-box layout has two variants chosen by a 50/50 roll; the values 50
            // to 99 select T2.
            boatType = UnityEngine.Random.Range(0, 100) >= 50 ? BoatTypeQuadT2 : BoatTypeQuadT1;
        }
        else
        {
            boatType = UnityEngine.Random.Range(0, 100) >= 50 ? BoatTypeQintT2 : BoatTypeQintT1;
        }

        // The weight fields of these items are overwritten on every pass below and then read by
        // the weighted pick.
        List<GeneratorItem> fittableItems = GeneratorItem.PrepareFittableItems(GeneratorItem.PRIORITY_BOATS);

        int boxesWithSeedsCount = GetBoxesCountWithSeeds();

        // xpPerOrder is the budget that caps item value and shrinks after every pick; xpForBoat is
        // the target XP per box used to size counts and is never below 5. With order_need_xp 90
        // and 3 boxes, xpPerOrder starts at 30 and xpForBoat at 10.
        var xpPerOrder = LevelConfiguration.getCurrentLevelConfiguration().order_need_xp / 3f;
        var xpForBoat = Mathf.Max(LevelConfiguration.getCurrentLevelConfiguration().order_need_xp / itemsCount / 3f, 5f);

        // Distinct item ids of the previous boat's cost.
        var lastCostItemIds = new List<int>();

        foreach (var costItem in GameManager.instance.gameState.LastBoatCost) {
            if (!lastCostItemIds.Contains(costItem.item_id))
            {
                lastCostItemIds.Add(costItem.item_id);
            }
        }

        List<UserBoatCost> costItems = new List<UserBoatCost>();

        // Holds one id per box, duplicates included, so its Count is the number of boxes already
        // filled and decides when the loop ends.
        List<int> addedItemIds = new List<int>();

        // Counts seed picks (plants or trees) made for this boat, not boxes.
        int seedsItemsCount = 0;

        // Each pass adds countType boxes of one item, and the layouts add up exactly: triple 1
        // hard + 2 medium, QuadT1 2 + 2 medium, QuadT2 1 hard + 3 easy, QintT1 3 easy + 2 medium,
        // QintT2 1 hard + 2 medium + 2 easy.
        while (addedItemIds.Count < itemsCount)
        {
            int difficulty, countType;
            if (boatType == BoatTypeTriple)
            {
                if (addedItemIds.Count == 0)
                {
                    difficulty = BoxTypeHard;
                    countType = 1;
                }
                else
                {
                    difficulty = BoxTypeMedium;
                    countType = 2;
                }
            }
            else if (boatType == BoatTypeQuadT1)
            {
                difficulty = BoxTypeMedium;
                countType = 2;
            }
            else if (boatType == BoatTypeQuadT2)
            {
                if (addedItemIds.Count == 0)
                {
                    difficulty = BoxTypeHard;
                    countType = 1;
                }
                else
                {
                    difficulty = BoxTypeEasy;
                    countType = 3;
                }
            }
            else if (boatType == BoatTypeQintT1)
            {
                if (addedItemIds.Count == 0)
                {
                    difficulty = BoxTypeEasy;
                    countType = 3;
                }
                else
                {
                    difficulty = BoxTypeMedium;
                    countType = 2;
                }
            }
            else if (addedItemIds.Count == 0)
            {
                // Only the QintT2 layout reaches this chain.
                difficulty = BoxTypeHard;
                countType = 1;
            }
            else if (addedItemIds.Count == 1)
            {
                difficulty = BoxTypeMedium;
                countType = 2;
            }
            else
            {
                difficulty = BoxTypeEasy;
                countType = 2;
            }

            // Every item's weight is set on each pass, either to 0 or through the chain below, so
            // no weight from an earlier pass carries over.
            for (int j = 0; j < fittableItems.Count; j++)
            {
                bool disabled = false;
                // For an easy box, an item is disabled when any of its nonzero easy restriction
                // levels is above the player's level; a zero level means no restriction.
                if (difficulty == BoxTypeEasy)
                {
                    if (fittableItems[j].itemConfiguration.item_boat_box_easy_restriction_level_1 != 0 && currentUserLevel < fittableItems[j].itemConfiguration.item_boat_box_easy_restriction_level_1)
                    {
                        disabled = true;
                    }
                    else if (fittableItems[j].itemConfiguration.item_boat_box_easy_restriction_level_2 != 0 && currentUserLevel < fittableItems[j].itemConfiguration.item_boat_box_easy_restriction_level_2)
                    {
                        disabled = true;
                    }
                    else if (fittableItems[j].itemConfiguration.item_boat_box_easy_restriction_level_3 != 0 && currentUserLevel < fittableItems[j].itemConfiguration.item_boat_box_easy_restriction_level_3)
                    {
                        disabled = true;
                    }
                }
                else if (difficulty == BoxTypeMedium)
                {
                    if (fittableItems[j].itemConfiguration.item_boat_box_medium_restriction_level_1 != 0 && currentUserLevel < fittableItems[j].itemConfiguration.item_boat_box_medium_restriction_level_1)
                    {
                        disabled = true;
                    }
                    else if (fittableItems[j].itemConfiguration.item_boat_box_medium_restriction_level_2 != 0 && currentUserLevel < fittableItems[j].itemConfiguration.item_boat_box_medium_restriction_level_2)
                    {
                        disabled = true;
                    }
                }
                else
                {
                    // A hard box first applies the two restriction levels, then a nonzero allow
                    // level above the player's level sets the item enabled again, even if a
                    // restriction disabled it.
                    if (fittableItems[j].itemConfiguration.item_boat_box_hard_restriction_level_1 != 0 && currentUserLevel < fittableItems[j].itemConfiguration.item_boat_box_hard_restriction_level_1)
                    {
                        disabled = true;
                    }
                    else if (fittableItems[j].itemConfiguration.item_boat_box_hard_restriction_level_2 != 0 && currentUserLevel < fittableItems[j].itemConfiguration.item_boat_box_hard_restriction_level_2)
                    {
                        disabled = true;
                    }

                    if (fittableItems[j].itemConfiguration.item_boat_box_hard_allow_level_1 != 0 && currentUserLevel < fittableItems[j].itemConfiguration.item_boat_box_hard_allow_level_1)
                    {
                        disabled = false;
                    }
                    else if (fittableItems[j].itemConfiguration.item_boat_box_hard_allow_level_2 != 0 && currentUserLevel < fittableItems[j].itemConfiguration.item_boat_box_hard_allow_level_2)
                    {
                        disabled = false;
                    }
                }

                // Items worth too much XP are disabled whatever their level: with xpPerOrder 30
                // the limit is 45, so any item with orders_exp above 22.5 gets weight 0. Since
                // xpPerOrder shrinks after each pick, later boxes admit only cheaper items.
                if (fittableItems[j].itemConfiguration.orders_exp * 2f > xpPerOrder * 1.5f)
                {
                    disabled = true;
                }

                if (disabled)
                {
                    fittableItems[j].weight = 0f;
                }
                else
                {
                    // Repeats within this boat weigh 0.01, items from the last boat 0.1 and all
                    // others 1.
                    if (addedItemIds.Contains(fittableItems[j].itemConfiguration.id))
                    {
                        fittableItems[j].weight = 0.01f;
                    }
                    else if (lastCostItemIds.Contains(fittableItems[j].itemConfiguration.id))
                    {
                        fittableItems[j].weight = 0.1f;
                    }
                    else
                    {
                        fittableItems[j].weight = 1f;
                    }

                    // Items already used by open boats are divided by ten times that count; an
                    // item in two boats drops from 1 to 0.05.
                    if (fittableItems[j].currentBoatsCountWithItem > 0)
                    {
                        fittableItems[j].weight /= fittableItems[j].currentBoatsCountWithItem * 10;
                    }

                    // Plants and trees lose weight for every seed box across open boats and halve
                    // for every seed pick already made in this boat; with 2 such boxes and 1 pick
                    // the factor is 0.85² × 0.5 ≈ 0.36.
                    if (fittableItems[j].itemConfiguration.item_building_type == ItemConfiguration.ITEM_BUILDING_TYPE_PLANT ||
                        fittableItems[j].itemConfiguration.item_building_type == ItemConfiguration.ITEM_BUILDING_TYPE_TREE)
                    {
                        fittableItems[j].weight *= Mathf.Pow(0.85f, boxesWithSeedsCount) * Mathf.Pow(0.5f, seedsItemsCount);
                    }
                }
            }

            var item = Helpers.GetRandomByWeight(fittableItems);

            // When the weighted pick returns null, a uniform pick over all fittable items is
            // taken, disabled ones included; this needs fittableItems to be non-empty.
            if (item == null)
            {
                item = fittableItems[UnityEngine.Random.Range(0, fittableItems.Count)];
            }

            // The count is the XP target divided by the item's XP, rounded and clamped to 1..5;
            // xpForBoat 10 and orders_exp 3 give 3.
            int orderCount = Mathf.Max(1, Mathf.Min(5, Mathf.RoundToInt(xpForBoat / item.itemConfiguration.orders_exp)));

            if (item.itemConfiguration.item_building_type == ItemConfiguration.ITEM_BUILDING_TYPE_PLANT ||
                item.itemConfiguration.item_building_type == ItemConfiguration.ITEM_BUILDING_TYPE_TREE)
            {
                // This is raised after the current box's count is worked out, so it only enlarges
                // the counts of later boxes.
                xpForBoat *= 2.5f;

                // Seed counts are held to field capacity: easy boxes ask for half, others for
                // three quarters, shrunk by 0.8 per seed box in open boats. At level 10 levelRange
                // is 1, so with seed_f 2, a medium box, no seed boxes and 6 max_beds the limit is
                // round(1 × 2 × 0.75 × 6) = 9.
                var requiredFieldSizePercents = ((difficulty == BoxTypeEasy) ? 0.5f : 0.75f) * Mathf.Pow(0.8f, boxesWithSeedsCount);

                var levelRange = (currentUserLevel - 5) / 5f;
                var fromSeedCount = (0.5f + 0.5f * levelRange) * item.itemConfiguration.seed_f * requiredFieldSizePercents;

                // max_beds is read from GameConfiguration.levels.dict, so the current level needs
                // an entry there.
                orderCount = Mathf.Min(Mathf.RoundToInt(fromSeedCount * GameConfiguration.levels.dict[currentUserLevel].max_beds), orderCount);

                seedsItemsCount++;
            }
            else if (item.itemConfiguration.item_building_type == ItemConfiguration.ITEM_BUILDING_TYPE_ANIMAL)
            {
                // Animal items ask for at most 3.
                orderCount = Math.Min(3, orderCount);
            }
            else if (item.itemConfiguration.item_building_type == ItemConfiguration.ITEM_BUILDING_TYPE_FACTORY &&
                    item.itemConfiguration.item_boat_hard_count > 0)
            {
                // A factory item with a positive item_boat_hard_count uses that count directly,
                // which can take it past the 1..5 clamp.
                orderCount = item.itemConfiguration.item_boat_hard_count;
            }

            // All countType boxes from this pass share one item and count, and need_item_count is
            // at least 1 even when the seed limit rounded to 0 or below.
            for (int j = 0; j < countType; j++)
            {
                costItems.Add(new UserBoatCost()
                {
                    item_id = item.itemConfiguration.id,
                    need_item_count = Mathf.Max(1, orderCount)
                });

                addedItemIds.Add(item.itemConfiguration.id);
            }

            // The budget drops by the XP of one box, not by countType times that.
            xpPerOrder -= orderCount * item.itemConfiguration.orders_exp;
        }

        // All boxes go into one boat, which gets its id and slot in InsertBoatWithCost.
        InsertBoatWithCost(costItems);
    }

    /// <summary>
    /// Returns one reward entry per cost box, plus extra mine-tool entries for boats with fewer
    /// than 5 boxes. Entries are filled in the priority order of the phases below, and each phase
    /// stops once the count reaches costBoxesCount.
    /// </summary>
    public static List<UserBoatReward> GenerateRandomBoatReward(int costBoxesCount)
    {
        List<UserBoatReward> newBoatRewards = new List<UserBoatReward>();

        int currentUserLevel = GameManager.instance.gameState.getUserLevel(-1);

        var leftBuildingItems = GetCurrentBuildingsFinalizeItems();
        var leftNotBuiltBuildingItems = GetNotBuiltBuildingsFinalizeItems();

        var currentExtensionItems = GetCurrentExtensionFinalizeItems(true);
        var leftExtensionItems = GetCurrentExtensionFinalizeItems();

        // Building materials from the first three phases are capped at 2 or 3 entries from level
        // 25 on, and at 1 or 2 below that.
        var maxRewardBoxesCount = currentUserLevel >= 25 ? UnityEngine.Random.Range(2, 4) : UnityEngine.Random.Range(1, 3);

        // финализация постройки
        bool hasLeftFinalizeItems = leftBuildingItems[ItemConfiguration.ITEM_BRICK] + leftBuildingItems[ItemConfiguration.ITEM_ROOF_TILES] + leftBuildingItems[ItemConfiguration.ITEM_BOLT] > 0;

        // Each pass gives one unit of the first key, in the helper's ascending shortfall order,
        // whose remaining count is still positive; the loop ends when none remain or a cap is
        // reached.
        while (hasLeftFinalizeItems && newBoatRewards.Count < maxRewardBoxesCount && newBoatRewards.Count < costBoxesCount)
        {
            hasLeftFinalizeItems = false;

            var leftItems = leftBuildingItems.Keys.ToList();

            foreach (var key in leftItems)
            {
                if (leftBuildingItems[key] > 0)
                {
                    hasLeftFinalizeItems = true;
                    newBoatRewards.Add(new UserBoatReward()
                    {
                        item_id = key,
                        item_count = 1
                    });

                    leftBuildingItems[key]--;
                    break;
                }
            }
        }

        // финализация постройки не поставленной
        hasLeftFinalizeItems = leftNotBuiltBuildingItems[ItemConfiguration.ITEM_BRICK] + leftNotBuiltBuildingItems[ItemConfiguration.ITEM_ROOF_TILES] + leftNotBuiltBuildingItems[ItemConfiguration.ITEM_BOLT] > 0;

        // The same one-unit handout, now for buildings of unlocked groups that have not been
        // placed yet.
        while (hasLeftFinalizeItems && newBoatRewards.Count < maxRewardBoxesCount && newBoatRewards.Count < costBoxesCount)
        {
            hasLeftFinalizeItems = false;

            var leftItems = leftNotBuiltBuildingItems.Keys.ToList();

            foreach (var key in leftItems)
            {
                if (leftNotBuiltBuildingItems[key] > 0)
                {
                    hasLeftFinalizeItems = true;
                    newBoatRewards.Add(new UserBoatReward()
                    {
                        item_id = key,
                        item_count = 1
                    });

                    leftNotBuiltBuildingItems[key]--;
                    break;
                }
            }
        }

        // материалы для ускорения построек
        while (newBoatRewards.Count < maxRewardBoxesCount && newBoatRewards.Count < costBoxesCount)
        {
            // Random building materials top the list up, so after this loop the count is
            // min(maxRewardBoxesCount, costBoxesCount).
            newBoatRewards.Add(new UserBoatReward()
            {
                item_id = new List<int>() { ItemConfiguration.ITEM_BRICK, ItemConfiguration.ITEM_ROOF_TILES, ItemConfiguration.ITEM_BOLT }[UnityEngine.Random.Range(0, 3)],
                item_count = 1
            });
        }

        // улучшения склада
        if (newBoatRewards.Count < costBoxesCount)
        {
            // Reads the first warehouse, so one must exist, and takes its configuration level
            // minus one as the upgrade count. At upgrade count 0, the first of angle iron, nails
            // and paint that the player owns none of is given, and nothing is given if all three
            // are owned.
            int warehouseLevel = GameManager.instance.gameState.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_WAREHOUSE)[0].configuration.level - 1;
            if (warehouseLevel == 0)
            {
                if (GameManager.instance.gameState.getItemCount(ItemConfiguration.ITEM_ANGLE_IRON) == 0)
                {
                    newBoatRewards.Add(new UserBoatReward()
                    {
                        item_id = ItemConfiguration.ITEM_ANGLE_IRON,
                        item_count = 1
                    });
                }
                else if (GameManager.instance.gameState.getItemCount(ItemConfiguration.ITEM_NAILS) == 0)
                {
                    newBoatRewards.Add(new UserBoatReward()
                    {
                        item_id = ItemConfiguration.ITEM_NAILS,
                        item_count = 1
                    });
                }
                else if (GameManager.instance.gameState.getItemCount(ItemConfiguration.ITEM_PAINT) == 0)
                {
                    newBoatRewards.Add(new UserBoatReward()
                    {
                        item_id = ItemConfiguration.ITEM_PAINT,
                        item_count = 1
                    });
                }
            }
            else if (NeedsWarehouseUpgradeItems())
            {
                // A random warehouse item, given only when NeedsWarehouseUpgradeItems rolls true.
                newBoatRewards.Add(new UserBoatReward()
                {
                    item_id = new List<int>() { ItemConfiguration.ITEM_ANGLE_IRON, ItemConfiguration.ITEM_NAILS, ItemConfiguration.ITEM_PAINT }[UnityEngine.Random.Range(0, 3)],
                    item_count = 1
                });
            }
        }

        // расширения фермы
        int startedExtensionsCount = GameManager.instance.gameState.GetStartedExtensionsCount();

        if (newBoatRewards.Count < costBoxesCount)
        {
            // The counter grows on every reward that reaches this phase, and it resets to 0
            // whenever an extension tool is handed out, here or in the final fill.
            ++GameManager.instance.gameState.BoatsWithoutExtensionMaterials;

            // At exactly ExtensionsCountWithoutTools started extensions, the first tool the player
            // owns none of is given outright; once all three are owned, the random branch below
            // applies.
            if (startedExtensionsCount == ExtensionsCountWithoutTools && GameManager.instance.gameState.getItemCount(ItemConfiguration.ITEM_GLOVES) == 0)
            {
                newBoatRewards.Add(new UserBoatReward()
                {
                    item_id = ItemConfiguration.ITEM_GLOVES,
                    item_count = 1
                });

                GameManager.instance.gameState.BoatsWithoutExtensionMaterials = 0;
            }
            else if (startedExtensionsCount == ExtensionsCountWithoutTools && GameManager.instance.gameState.getItemCount(ItemConfiguration.ITEM_SEKATEORS) == 0)
            {
                newBoatRewards.Add(new UserBoatReward()
                {
                    item_id = ItemConfiguration.ITEM_SEKATEORS,
                    item_count = 1
                });

                GameManager.instance.gameState.BoatsWithoutExtensionMaterials = 0;
            }
            else if (startedExtensionsCount == ExtensionsCountWithoutTools && GameManager.instance.gameState.getItemCount(ItemConfiguration.ITEM_GOGGLE) == 0)
            {
                newBoatRewards.Add(new UserBoatReward()
                {
                    item_id = ItemConfiguration.ITEM_GOGGLE,
                    item_count = 1
                });

                GameManager.instance.gameState.BoatsWithoutExtensionMaterials = 0;
            }
            else if (startedExtensionsCount >= ExtensionsCountWithoutTools)
            {
                // The roll succeeds on values 0..randomValue, so 50 means 51 of 100 and 100 always
                // succeeds. More than 5 boats in a row without tools forces success; otherwise a
                // gloves shortfall (stock subtracted) above 5 with a full next-extension cost
                // below 3 gives 40, above 5 alone gives 75, and above 2 gives 65.
                int randomValue = 50;

                if (GameManager.instance.gameState.BoatsWithoutExtensionMaterials > 5)
                {
                    randomValue = 100;
                }
                else if ((currentExtensionItems[ItemConfiguration.ITEM_GLOVES] > 5) &&
                    (leftExtensionItems[ItemConfiguration.ITEM_GLOVES] + leftExtensionItems[ItemConfiguration.ITEM_SEKATEORS] + leftExtensionItems[ItemConfiguration.ITEM_GOGGLE] < 3))
                {
                    randomValue = 40;
                }
                else if (currentExtensionItems[ItemConfiguration.ITEM_GLOVES] > 5)
                {
                    randomValue = 75;
                }
                else if (currentExtensionItems[ItemConfiguration.ITEM_GLOVES] > 2)
                {
                    randomValue = 65;
                }

                if (UnityEngine.Random.Range(0, 100) <= randomValue)
                {
                    // Tools are tried in the order gloves, sekateors, goggle. A tool needs a cost
                    // above 1, or exactly 1 plus a 71% roll, and sekateors and goggle also need a
                    // 91% and an 81% gate roll first, so a successful outer roll can still add
                    // nothing.
                    if ((leftExtensionItems[ItemConfiguration.ITEM_GLOVES] == 1 && UnityEngine.Random.Range(0, 100) <= 70) ||
                        (leftExtensionItems[ItemConfiguration.ITEM_GLOVES] > 1))
                    {
                        newBoatRewards.Add(new UserBoatReward()
                        {
                            item_id = ItemConfiguration.ITEM_GLOVES,
                            item_count = 1
                        });

                        GameManager.instance.gameState.BoatsWithoutExtensionMaterials = 0;
                    }
                    else if (UnityEngine.Random.Range(0, 100) <= 90 &&
                        ((leftExtensionItems[ItemConfiguration.ITEM_SEKATEORS] == 1 && UnityEngine.Random.Range(0, 100) <= 70) ||
                        (leftExtensionItems[ItemConfiguration.ITEM_SEKATEORS] > 1)))
                    {
                        newBoatRewards.Add(new UserBoatReward()
                        {
                            item_id = ItemConfiguration.ITEM_SEKATEORS,
                            item_count = 1
                        });

                        GameManager.instance.gameState.BoatsWithoutExtensionMaterials = 0;
                    }
                    else if (UnityEngine.Random.Range(0, 100) <= 80 &&
                        ((leftExtensionItems[ItemConfiguration.ITEM_GOGGLE] == 1 && UnityEngine.Random.Range(0, 100) <= 70) ||
                        (leftExtensionItems[ItemConfiguration.ITEM_GOGGLE] > 1)))
                    {
                        newBoatRewards.Add(new UserBoatReward()
                        {
                            item_id = ItemConfiguration.ITEM_GOGGLE,
                            item_count = 1
                        });

                        GameManager.instance.gameState.BoatsWithoutExtensionMaterials = 0;
                    }
                }
            }
        }

        // Fills the rest: of 15 values, 9 give a building material, 3 a warehouse item and 3 an
        // extension tool. Below ExtensionsCountWithoutTools those last 3 add nothing and the loop
        // rolls again.
        while (newBoatRewards.Count < costBoxesCount)
        {
            int rand = UnityEngine.Random.Range(0, 15);
            if (rand < 9)
            {
                newBoatRewards.Add(new UserBoatReward()
                {
                    item_id = new List<int>() { ItemConfiguration.ITEM_BRICK, ItemConfiguration.ITEM_ROOF_TILES, ItemConfiguration.ITEM_BOLT }[UnityEngine.Random.Range(0, 3)],
                    item_count = 1
                });
            }
            else if (rand < 12)
            {
                newBoatRewards.Add(new UserBoatReward()
                {
                    item_id = new List<int>() { ItemConfiguration.ITEM_ANGLE_IRON, ItemConfiguration.ITEM_NAILS, ItemConfiguration.ITEM_PAINT }[UnityEngine.Random.Range(0, 3)],
                    item_count = 1
                });
            }
            else if (startedExtensionsCount >= ExtensionsCountWithoutTools)
            {
                newBoatRewards.Add(new UserBoatReward()
                {
                    item_id = new List<int>() { ItemConfiguration.ITEM_GLOVES, ItemConfiguration.ITEM_SEKATEORS, ItemConfiguration.ITEM_GOGGLE }[UnityEngine.Random.Range(0, 3)],
                    item_count = 1
                });

                GameManager.instance.gameState.BoatsWithoutExtensionMaterials = 0;
            }
        }

        // инструменты для добычи руды
        if ((costBoxesCount < 5) && (GameManager.instance.gameState.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_MINE).Count > 0) &&
            (GameManager.instance.gameState.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_MINE)[0].Finalized))
        {
            // Mine tools go only to boats with fewer than 5 boxes once the first mine is
            // finalized. The chance falls as stock grows: with up to 8 tools they are always
            // given, then 71%, 51% and 31% above 8, 15 and 25 tools.
            int currentMineToolCount = GameManager.instance.gameState.getItemCount(ItemConfiguration.ITEM_MINE_PICK) +
                GameManager.instance.gameState.getItemCount(ItemConfiguration.ITEM_MINE_SQUIB) + GameManager.instance.gameState.getItemCount(ItemConfiguration.ITEM_MINE_DYNAMITE);

            var randomValue = 100;
            if (currentMineToolCount > 25)
            {
                randomValue = 30;
            }
            else if (currentMineToolCount > 15)
            {
                randomValue = 50;
            }
            else if (currentMineToolCount > 8)
            {
                randomValue = 70;
            }

            if (UnityEngine.Random.Range(0, 100) <= randomValue)
            {
                AddMineTools(newBoatRewards);
            }
        }

        return newBoatRewards;
    }

    /// <summary>
    /// Appends up to three entries totalling 10 units: squibs (2 or 3) with a 26% chance, dynamite
    /// (1 or 2) with 16%, and picks for the remainder; 3 squibs and 2 dynamite leave 5 picks.
    /// </summary>
    public static void AddMineTools(List<UserBoatReward> newBoatReward)
    {
        int squibCount = 0;
        if (UnityEngine.Random.Range(0, 100) <= 25)
        {
            squibCount = UnityEngine.Random.Range(2, 4);
            newBoatReward.Add(new UserBoatReward()
            {
                item_id = ItemConfiguration.ITEM_MINE_SQUIB,
                item_count = squibCount
            });
        }

        int dynamiteCount = 0;
        if (UnityEngine.Random.Range(0, 100) <= 15)
        {
            dynamiteCount = UnityEngine.Random.Range(1, 3);
            newBoatReward.Add(new UserBoatReward()
            {
                item_id = ItemConfiguration.ITEM_MINE_DYNAMITE,
                item_count = dynamiteCount
            });
        }

        newBoatReward.Add(new UserBoatReward()
        {
            item_id = ItemConfiguration.ITEM_MINE_PICK,
            item_count = (10 - squibCount - dynamiteCount)
        });
    }

    /// <summary>
    /// Sums how many bricks, roof tiles and bolts are needed beyond current stock to finalize the
    /// placed factory and animal buildings that are unlocked at the player's level and not
    /// finalized. Stock is subtracted per building, so two buildings that each need 5 bricks with 3
    /// owned count 4. Other cost items are ignored.
    /// </summary>
    public static Dictionary<int, int> GetCurrentBuildingsFinalizeItems()
    {
        Dictionary<int, int> itemCounts = new Dictionary<int, int>()
        {
            { ItemConfiguration.ITEM_BRICK, 0 },
            { ItemConfiguration.ITEM_ROOF_TILES, 0 },
            { ItemConfiguration.ITEM_BOLT, 0 },
        };

        var currentUserLevel = GameManager.instance.gameState.getUserLevel(-1);

        var currentBuildings = GameManager.instance.gameState.buildingsHolder.list
            .Where(userBuilding => (userBuilding.configuration.type == BuildingConfiguration.BUILDING_TYPE_FACTORY || userBuilding.configuration.type == BuildingConfiguration.BUILDING_TYPE_ANIMALS)
                && userBuilding.configuration.user_level <= currentUserLevel && !userBuilding.Finalized).ToList();

        foreach (var building in currentBuildings)
        {
            List<BuildingFinalizeCostConfiguration> buildingFinalizeCosts = GameConfiguration.GetBuildingFinalizeCost(building.building_id);
            foreach (BuildingFinalizeCostConfiguration currentCost in buildingFinalizeCosts)
            {
                if (itemCounts.ContainsKey(currentCost.item_id))
                {
                    itemCounts[currentCost.item_id] += Mathf.Max(0, currentCost.item_count - GameManager.instance.gameState.getItemCount(currentCost.item_id));
                }
            }
        }

        // The dictionary is rebuilt from the pairs sorted by ascending shortfall, and
        // GenerateRandomBoatReward walks its keys to find the first positive one.
        var keyValPairs = itemCounts.ToList();

        keyValPairs.Sort((pair1, pair2) => pair1.Value.CompareTo(pair2.Value));

        itemCounts = keyValPairs.ToDictionary(pair => pair.Key, pair => pair.Value);

        return itemCounts;
    }

    /// <summary>
    /// The same shortfall sum for buildings not yet placed: level-1 factory and animal
    /// configurations unlocked at the player's level whose group_type matches no placed building of
    /// those types.
    /// </summary>
    public static Dictionary<int, int> GetNotBuiltBuildingsFinalizeItems()
    {
        Dictionary<int, int> itemCounts = new Dictionary<int, int>()
        {
            { ItemConfiguration.ITEM_BRICK, 0 },
            { ItemConfiguration.ITEM_ROOF_TILES, 0 },
            { ItemConfiguration.ITEM_BOLT, 0 },
        };

        var currentUserLevel = GameManager.instance.gameState.getUserLevel(-1);

        var placedBuildingGroupTypes = GameManager.instance.gameState.buildingsHolder.list
            .Where(userBuilding => (userBuilding.configuration.type == BuildingConfiguration.BUILDING_TYPE_FACTORY || userBuilding.configuration.type == BuildingConfiguration.BUILDING_TYPE_ANIMALS) &&
                userBuilding.configuration.user_level <= currentUserLevel).Select(userBuilding => userBuilding.configuration.group_type).ToList();

        var notPlacedBuildings = GameConfiguration.buildings.list.Where(buildingConfiguration => (buildingConfiguration.type == BuildingConfiguration.BUILDING_TYPE_FACTORY ||
            buildingConfiguration.type == BuildingConfiguration.BUILDING_TYPE_ANIMALS) && buildingConfiguration.level == 1 && buildingConfiguration.user_level <= currentUserLevel &&
                !placedBuildingGroupTypes.Contains(buildingConfiguration.group_type)).ToList();

        foreach (var building in notPlacedBuildings)
        {
            List<BuildingFinalizeCostConfiguration> buildingFinalizeCosts = GameConfiguration.GetBuildingFinalizeCost(building.id);
            foreach (BuildingFinalizeCostConfiguration currentCost in buildingFinalizeCosts)
            {
                if (itemCounts.ContainsKey(currentCost.item_id))
                {
                    itemCounts[currentCost.item_id] += Mathf.Max(0, currentCost.item_count - GameManager.instance.gameState.getItemCount(currentCost.item_id));
                }
            }
        }

        var keyValPairs = itemCounts.ToList();

        keyValPairs.Sort((pair1, pair2) => pair1.Value.CompareTo(pair2.Value));

        itemCounts = keyValPairs.ToDictionary(pair => pair.Key, pair => pair.Value);

        return itemCounts;
    }

    /// <summary>
    /// Amounts of gloves, sekateors and goggle that the next extension (started count + 1) costs;
    /// with minusWarehouseCount the owned stock is subtracted and floored at 0. If there is no next
    /// extension, all three stay 0.
    /// </summary>
    public static Dictionary<int, int> GetCurrentExtensionFinalizeItems(bool minusWarehouseCount = false)
    {
        Dictionary<int, int> itemCounts = new Dictionary<int, int>()
        {
            { ItemConfiguration.ITEM_GLOVES, 0 },
            { ItemConfiguration.ITEM_SEKATEORS, 0 },
            { ItemConfiguration.ITEM_GOGGLE, 0 },
        };

        var startedExtensionsCount = GameManager.instance.gameState.GetStartedExtensionsCount();
        var nextExtension = GameConfiguration.GetExtension(startedExtensionsCount + 1);

        if (nextExtension != null)
        {
            var next = GameConfiguration.GetExtensionCost(nextExtension.id);

            foreach (var currentCost in next)
            {
                if (itemCounts.ContainsKey(currentCost.item_id))
                {
                    itemCounts[currentCost.item_id] += Mathf.Max(0, currentCost.item_count - (minusWarehouseCount ? GameManager.instance.gameState.getItemCount(currentCost.item_id) : 0));
                }
            }

            var keyValPairs = itemCounts.ToList();

            keyValPairs.Sort((pair1, pair2) => pair1.Value.CompareTo(pair2.Value));

            itemCounts = keyValPairs.ToDictionary(pair => pair.Key, pair => pair.Value);
        }

        return itemCounts;
    }

    /// <summary>
    /// Walks pairs of player level and required upgrade count (level 7 needs 1, level 10 needs 2,
    /// up to 31 needing 8). Each pair the player has reached while the warehouse is behind gives an
    /// independent roll, so a player who is further behind gets more chances.
    /// </summary>
    public static bool NeedsWarehouseUpgradeItems()
    {
        int currentUserLevel = GameManager.instance.gameState.getUserLevel(-1);

        int warehouseLevel = GameManager.instance.gameState.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_WAREHOUSE)[0].configuration.level - 1;

        List<int> warehouseLevels = new List<int>() { 7, 10, 14, 18, 22, 25, 28, 31 };
        List<int> warehouseUserLevels = new List<int>() { 1, 2, 3, 4, 5, 6, 7, 8 };

        for (int i = 0; i < warehouseLevels.Count; i++)
        {
            if (currentUserLevel >= warehouseLevels[i] && warehouseLevel < warehouseUserLevels[i])
            {
                List<BuildingCostConfiguration> warehouseUpgradeCosts = GameConfiguration.GetBuildingCost(GameManager.instance.gameState.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_WAREHOUSE)[0].building_id + 1);

                // Counts the cost entries of the next warehouse configuration (building_id + 1)
                // that the player's stock does not cover.
                int notEnoughIngridientsCount = 0;

                foreach (BuildingCostConfiguration upgradeCost in warehouseUpgradeCosts)
                {
                    notEnoughIngridientsCount += GameManager.instance.gameState.getItemCount(upgradeCost.item_id) >= upgradeCost.item_count ? 0 : 1;
                }

                // Success needs a roll in 0..randomValue: 3 missing items give 71%, 2 give 61%, 1
                // gives 46%, and any other count, 0 included, gives 86%. At level 15 with upgrade
                // count 1 the pairs (10, 2) and (14, 3) both qualify, so two rolls are made.
                int randomValue = 85;
                if (notEnoughIngridientsCount == 3)
                {
                    randomValue = 70;
                }
                else if (notEnoughIngridientsCount == 2)
                {
                    randomValue = 60;
                }
                else if (notEnoughIngridientsCount == 1)
                {
                    randomValue = 45;
                }

                if (UnityEngine.Random.Range(0, 100) <= randomValue)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Fixed reward rows matching the boat's number take priority; otherwise the random reward is
    /// sized by the number of cost boxes.
    /// </summary>
    public static void GenerateBoatReward(UserBoat userBoat)
    {
        var rewards = GameConfiguration.boatHardRewardConfiguration.list.Where(reward => reward.boat_num == userBoat.boat_number).ToList();

        if (rewards.Count > 0)
        {
            userBoat.result = new List<UserBoatReward>();
            for (int i = 0; i < rewards.Count; i++)
            {
                userBoat.result.Add(new UserBoatReward()
                {
                    item_id = rewards[i].item_id,
                    item_count = rewards[i].item_count
                });
            }
        }
        else
        {
            userBoat.result = GenerateRandomBoatReward(userBoat.cost.Count);
        }
    }

    /// <summary>
    /// Returns the lowest free one-based slot among the bought ones. Slots above BoughtBoats are
    /// dropped first (with 2 bought, slot 3 goes), then the slot of each existing boat. At least
    /// one slot must remain, and each boat's index must point to a remaining slot.
    /// </summary>
    public static int GetFreeBoat()
    {
        List<int> freeBoats = new List<int>() { 1, 2, 3 };

        for (int i = 0; i < (3 - GameManager.instance.gameState.BoughtBoats); i++)
        {
            freeBoats.RemoveAt(freeBoats.IndexOf(3 - i));
        }

        foreach (var item in GameManager.instance.gameState.boatsHolder.list)
        {
            freeBoats.RemoveAt(freeBoats.IndexOf(item.index + 1));
        }

        return freeBoats[0];
    }

    /// <summary>
    /// Holds flags, not counts: each of the keys 3, 4 and 5 is set to 1 when any unfinished boat
    /// (finish_time 0) has that many cost boxes, and the others stay 0.
    /// </summary>
    public static Dictionary<int, int> GetBoatsCountBySlots()
    {
        Dictionary<int, int> boatCountBySlots = new Dictionary<int, int>()
        {
            { 3, 0 },
            { 4, 0 },
            { 5, 0 }
        };

        foreach (var boat in GameManager.instance.gameState.boatsHolder.list)
        {
            if (boat.finish_time == 0)
            {
                // если не завершена
                boatCountBySlots[boat.cost.Count] = 1;
            }
        }

        return boatCountBySlots;
    }

    /// <summary>
    /// Counts cost boxes, not boats, in unfinished boats whose item is a plant or tree;
    /// GenerateRandomBoat uses this to damp seed weights and the field share a seed box asks for.
    /// </summary>
    private static int GetBoxesCountWithSeeds()
    {
        return GameManager.instance.gameState.boatsHolder.list.Where(boat => boat.finish_time == 0).
            Sum(boat => boat.cost.Count(cost => GameConfiguration.GetItem(cost.item_id).item_building_type == ItemConfiguration.ITEM_BUILDING_TYPE_PLANT ||
                GameConfiguration.GetItem(cost.item_id).item_building_type == ItemConfiguration.ITEM_BUILDING_TYPE_TREE));
    }
}
