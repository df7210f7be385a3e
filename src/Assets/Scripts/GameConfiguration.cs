/*
 * Holds the game's configuration tables, loaded from one server JSON object, and answers lookups
 * against them. LoadConfigurationFromServer turns each named JSON array into a list of typed
 * records with Unity's JsonUtility and wraps each list in a StateHolder kept in a static field. It
 * then runs the Fill methods, which attach cost, reward and result lists to building, seed, animal
 * and room records and build the level-sorted achievement and extension lists. The getters either
 * look up an id in a holder's dict or scan its list, returning all matches, the first match, or a
 * null, zero or empty default. A few helpers also read live player state through
 * GameManager.instance, and the daily and mine reward helpers make weighted random picks with
 * UnityEngine.Random.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using SmartLocalization;


/// <summary>
/// Purely static: every table lives in a static field, so one load serves the whole game. All
/// getters assume LoadConfigurationFromServer has already run.
/// </summary>
public class GameConfiguration
{
    public const int CANCEL_CRAFT_COST = 1;
    /// <summary>
    /// 3600 * 24 evaluates to 86400.
    /// </summary>
    public const int SECONDS_IN_DAY = 3600 * 24;

    public const int FOR_AD_CHEST_COUNT = 3;

    public const int OPEN_CHEST_COST = 3;
    /// <summary>
    /// 15 * 60 evaluates to 900.
    /// </summary>
    public const int CRAFT_SPEEDUP_AD_COOLDOWN = 15 * 60;

    /// <summary>
    /// Each StateHolder wraps one server table and exposes its records both as list and, for id
    /// lookups, as an int-keyed dict. These fields stay null until LoadConfigurationFromServer
    /// assigns them. A reload replaces each holder outright rather than merging into it.
    /// </summary>
    public static StateHolder<BuildingConfiguration> buildings;
    public static StateHolder<ItemConfiguration> items;
    public static StateHolder<LevelConfiguration> levels;
    public static StateHolder<StartBuildingConfiguration> startBuildings;
    public static StateHolder<BuildingCostConfiguration> buildingsCost;
    public static StateHolder<BuildingFinalizeCostConfiguration> buildingsFinalizeCost;
    public static StateHolder<BuildingFinalizeRewardConfiguration> buildingFinalizeReward;

    public static StateHolder<FriendsOrderConfiguration> friendsOrderConfiguration;
    public static StateHolder<JewelryOrderConfiguration> jewelryOrderConfiguration;
    public static StateHolder<JewelryOrderCostConfiguration> jewelryOrderCostConfiguration;
    public static StateHolder<JewelryOrderRewardConfiguration> jewelryOrderRewardConfiguration;
    public static StateHolder<NewOrderProbsConfiguration> newOrderProbsConfiguration;
    public static StateHolder<OrderCostConfiguration> orderCostConfiguration;
    public static StateHolder<OrderRandomRewardConfiguration> orderRandomRewardConfiguration;
    public static StateHolder<OrderResultConfiguration> orderResultConfiguration;
    public static StateHolder<OrderSlotsProbConfiguration> orderSlotsProbConfiguration;
    public static StateHolder<SpecialOrderConfiguration> specialOrderConfiguration;
    public static StateHolder<SpecialOrderCostConfiguration> specialOrderCostConfiguration;
    public static StateHolder<SpecialOrderLinkConfiguration> specialOrderLinkConfiguration;
    public static StateHolder<SpecialOrderRewardConfiguration> specialOrderRewardConfiguration;

    public static StateHolder<ExtensionConfiguration> extensionConfiguration;
    /// <summary>
    /// Derived copy of extensionConfiguration.list, ordered by user_level and then time.
    /// FillExtensionsList rebuilds it, and GetExtension indexes into it by 1-based position, so the
    /// sort order defines what each extension number means.
    /// </summary>
    public static List<ExtensionConfiguration> sortedExtensionList;
    public static StateHolder<ExtensionCostConfiguration> extensionCostConfiguration;
    public static StateHolder<ExtensionFinalizeCostConfiguration> extensionFinalizeCostConfiguration;
    public static StateHolder<ExtensionFinalizeRewardConfiguration> extensionFinalizeRewardConfiguration;

    public static StateHolder<HeroConfiguration> heroConfiguration;
    public static StateHolder<StartInventoryConfiguration> startInventoryConfiguration;

    public static StateHolder<RecipeConfiguration> recipeConfiguration;
    public static StateHolder<RecipeBuildingConfiguration> recipeBuildingConfiguration;
    public static StateHolder<RecipeIngredientConfiguration> recipeIngredientConfiguration;
    public static StateHolder<RecipeResultConfiguration> recipeResultConfiguration;

    public static StateHolder<SeedConfiguration> seedConfiguration;
    public static StateHolder<SeedCostConfiguration> seedCostConfiguration;
    public static StateHolder<SeedRewardConfiguration> seedRewardConfiguration;
    public static StateHolder<SpeedUpConfiguration> speedUpConfiguration;

    public static StateHolder<AnimalConfiguration>animalConfiguration;
    public static StateHolder<AnimalCostConfiguration> animalCostConfiguration;
    public static StateHolder<AnimalRecipeResultConfiguration> animalRecipeResultConfiguration;
    public static StateHolder<AnimalBuildingConfiguration> animalBuildingConfiguration;
    public static StateHolder<LevelRewardConfiguration> levelRewardConfiguration;
    public static StateHolder<BoatHardCostConfiguration> boatHardCostConfiguration;
    public static StateHolder<BoatHardRewardConfiguration> boatHardRewardConfiguration;
    public static StateHolder<TranslateStringConfiguration> translateStringConfiguration;
    public static StateHolder<TreeRewardConfiguration> treeRewardConfiguration;
    public static StateHolder<DailyConfiguration> dailyConfiguration;
    public static StateHolder<DailyRewardConfiguration> dailyRewardConfiguration;

    public static StateHolder<NewBoatCostConfiguration> newBoatCostConfiguration;

    public static StateHolder<ItemPackConfiguration> itemPackConfiguration;
    public static StateHolder<ItemPackCostConfiguration> itemPackCostConfiguration;
    public static StateHolder<ItemPackResultConfiguration> itemPackResultConfiguration;

    public static StateHolder<MineCostConfiguration> mineCostConfiguration;
    public static StateHolder<MineRewardConfiguration> mineRewardConfiguration;
    public static StateHolder<ActionRestrictionConfiguration> actionRestrictionConfiguration;

    public static StateHolder<HeroOrderTextConfiguration> heroOrderTextConfiguration;
    public static StateHolder<BuildingQuestConfiguration> buildingQuestConfiguration;
    public static StateHolder<HeroRewardStringConfiguration> heroRewardStringConfiguration;

    public static StateHolder<CustomVariables> customVariables;
    /// <summary>
    /// Starts as an empty dictionary rather than null, unlike the table fields, and
    /// LoadConfigurationFromServer does not reset it.
    /// </summary>
    public static Dictionary<int, int> itemsForAdLevelCount = new Dictionary<int, int>();
    public static StateHolder<OrderCollectionProbabilityConfiguration> orderCollectionProbabilityConfiguration;

    public static StateHolder<RoomConfiguration> roomConfiguration;
    public static StateHolder<RoomCostConfiguration> roomCostConfiguration;
    public static StateHolder<RoomCollectionItemConfiguration> roomCollectionItemConfiguration;
    public static StateHolder<CollectionRewardConfiguration> collectionRewardConfiguration;


    public static StateHolder<AdsConditionsConfiguration> adsConditions;
    public static StateHolder<AdsRewardsConfiguration> adsRewards;


    public static StateHolder<RegionsConfiguration> regionsConfiguration;


    public static StateHolder<AchievementConfiguration> achievementConfiguration;
    /// <summary>
    /// Derived copy of achievementConfiguration.list ordered by level. FillAchievementList rebuilds
    /// it, and GetAchievement and GetNextAchievement scan it in this order, so the first match they
    /// return is the lowest-level one.
    /// </summary>
    public static List<AchievementConfiguration> sortedAchievementList;

    public static StateHolder<AchievementRewardConfiguration> achievementRewardConfiguration;

    public static StateHolder<SubscriptionConfiguration> subscriptionConfiguration;

    /// <summary>
    /// Reads every table first and only then runs the Fill methods. The order matters because the
    /// Fill methods read the cost, reward, result and achievement tables, which must already be
    /// assigned; calling a Fill method before its source tables are loaded would dereference a null
    /// holder.
    /// </summary>
    public static void LoadConfigurationFromServer(JSONObject config)
    {
        // load configuration records
        items = new StateHolder<ItemConfiguration>(LoadRecordsFromString<ItemConfiguration>("items_10", config));
        buildings = new StateHolder<BuildingConfiguration>(LoadRecordsFromString<BuildingConfiguration>("building_10", config));
        // The list is replaced by a copy sorted on user_level; OrderBy is stable, so buildings
        // with equal user_level keep their server order. GetNextLevelBuilding scans this sorted
        // list and returns the first hit.
        buildings.list = buildings.list.OrderBy(building => building.user_level).ToList();
        levels = new StateHolder<LevelConfiguration>(LoadRecordsFromString<LevelConfiguration>("levels_10", config));
        startBuildings = new StateHolder<StartBuildingConfiguration>(LoadRecordsFromString<StartBuildingConfiguration>("start_buildings_10", config));
        buildingsCost = new StateHolder<BuildingCostConfiguration>(LoadRecordsFromString<BuildingCostConfiguration>("building_cost_10", config));
        buildingsFinalizeCost = new StateHolder<BuildingFinalizeCostConfiguration>(LoadRecordsFromString<BuildingFinalizeCostConfiguration>("building_finalize_cost_10", config));
        buildingFinalizeReward = new StateHolder<BuildingFinalizeRewardConfiguration>(LoadRecordsFromString<BuildingFinalizeRewardConfiguration>("building_finalize_reward_10", config));

        friendsOrderConfiguration = new StateHolder<FriendsOrderConfiguration>(LoadRecordsFromString<FriendsOrderConfiguration>("friends_orders_10", config));
        jewelryOrderConfiguration = new StateHolder<JewelryOrderConfiguration>(LoadRecordsFromString<JewelryOrderConfiguration>("jewelry_orders_10", config));
        jewelryOrderCostConfiguration = new StateHolder<JewelryOrderCostConfiguration>(LoadRecordsFromString<JewelryOrderCostConfiguration>("jewelry_orders_cost_10", config));
        jewelryOrderRewardConfiguration = new StateHolder<JewelryOrderRewardConfiguration>(LoadRecordsFromString<JewelryOrderRewardConfiguration>("jewelry_orders_reward_10", config));
        newOrderProbsConfiguration = new StateHolder<NewOrderProbsConfiguration>(LoadRecordsFromString<NewOrderProbsConfiguration>("new_orders_probs_10", config));
        orderCostConfiguration = new StateHolder<OrderCostConfiguration>(LoadRecordsFromString<OrderCostConfiguration>("orders_cost_10", config));
        orderRandomRewardConfiguration = new StateHolder<OrderRandomRewardConfiguration>(LoadRecordsFromString<OrderRandomRewardConfiguration>("orders_random_reward_10", config));
        orderResultConfiguration = new StateHolder<OrderResultConfiguration>(LoadRecordsFromString<OrderResultConfiguration>("orders_result_10", config));
        orderSlotsProbConfiguration = new StateHolder<OrderSlotsProbConfiguration>(LoadRecordsFromString<OrderSlotsProbConfiguration>("orders_slots_prob_10", config));
        specialOrderConfiguration = new StateHolder<SpecialOrderConfiguration>(LoadRecordsFromString<SpecialOrderConfiguration>("special_orders_10", config));
        specialOrderCostConfiguration = new StateHolder<SpecialOrderCostConfiguration>(LoadRecordsFromString<SpecialOrderCostConfiguration>("special_orders_cost_10", config));
        specialOrderLinkConfiguration = new StateHolder<SpecialOrderLinkConfiguration>(LoadRecordsFromString<SpecialOrderLinkConfiguration>("special_orders_links_10", config));
        specialOrderRewardConfiguration = new StateHolder<SpecialOrderRewardConfiguration>(LoadRecordsFromString<SpecialOrderRewardConfiguration>("special_orders_reward_10", config));

        extensionConfiguration = new StateHolder<ExtensionConfiguration>(LoadRecordsFromString<ExtensionConfiguration>("extensions_10", config));
        extensionCostConfiguration = new StateHolder<ExtensionCostConfiguration>(LoadRecordsFromString<ExtensionCostConfiguration>("extensions_cost_10", config));
        extensionFinalizeCostConfiguration = new StateHolder<ExtensionFinalizeCostConfiguration>(LoadRecordsFromString<ExtensionFinalizeCostConfiguration>("extensions_finalize_cost_10", config));
        extensionFinalizeRewardConfiguration = new StateHolder<ExtensionFinalizeRewardConfiguration>(LoadRecordsFromString<ExtensionFinalizeRewardConfiguration>("extensions_finalize_reward_10", config));

        heroConfiguration = new StateHolder<HeroConfiguration>(LoadRecordsFromString<HeroConfiguration>("heroes_10", config));
        startInventoryConfiguration = new StateHolder<StartInventoryConfiguration>(LoadRecordsFromString<StartInventoryConfiguration>("start_inventory_10", config));

        recipeConfiguration = new StateHolder<RecipeConfiguration>(LoadRecordsFromString<RecipeConfiguration>("recipe_10", config));
        recipeBuildingConfiguration = new StateHolder<RecipeBuildingConfiguration>(LoadRecordsFromString<RecipeBuildingConfiguration>("recipe_buildings_10", config));
        recipeIngredientConfiguration = new StateHolder<RecipeIngredientConfiguration>(LoadRecordsFromString<RecipeIngredientConfiguration>("recipe_ingridients_10", config));
        recipeResultConfiguration = new StateHolder<RecipeResultConfiguration>(LoadRecordsFromString<RecipeResultConfiguration>("recipe_results_10", config));

        seedConfiguration = new StateHolder<SeedConfiguration>(LoadRecordsFromString<SeedConfiguration>("seeds_10", config));
        seedCostConfiguration = new StateHolder<SeedCostConfiguration>(LoadRecordsFromString<SeedCostConfiguration>("seeds_cost_10", config));
        seedRewardConfiguration = new StateHolder<SeedRewardConfiguration>(LoadRecordsFromString<SeedRewardConfiguration>("seeds_reward_10", config));
        speedUpConfiguration = new StateHolder<SpeedUpConfiguration>(LoadRecordsFromString<SpeedUpConfiguration>("speed_ups_10", config));

        animalConfiguration = new StateHolder<AnimalConfiguration>(LoadRecordsFromString<AnimalConfiguration>("animals_10", config));
        animalCostConfiguration = new StateHolder<AnimalCostConfiguration>(LoadRecordsFromString<AnimalCostConfiguration>("animals_cost_10", config));
        animalRecipeResultConfiguration = new StateHolder<AnimalRecipeResultConfiguration>(LoadRecordsFromString<AnimalRecipeResultConfiguration>("animals_recipe_result_10", config));
        levelRewardConfiguration = new StateHolder<LevelRewardConfiguration>(LoadRecordsFromString<LevelRewardConfiguration>("levels_rewards_10", config));
        animalBuildingConfiguration = new StateHolder<AnimalBuildingConfiguration>(LoadRecordsFromString<AnimalBuildingConfiguration>("animals_buildings_10", config));

        boatHardCostConfiguration = new StateHolder<BoatHardCostConfiguration>(LoadRecordsFromString<BoatHardCostConfiguration>("boat_hard_cost_10", config));
        boatHardRewardConfiguration = new StateHolder<BoatHardRewardConfiguration>(LoadRecordsFromString<BoatHardRewardConfiguration>("boat_hard_reward_10", config));
        // Unlike most tables, these keys carry no numeric suffix; each string must match the key
        // in the server JSON exactly.
        translateStringConfiguration = new StateHolder<TranslateStringConfiguration>(LoadRecordsFromString<TranslateStringConfiguration>("translate_strings", config));
        treeRewardConfiguration = new StateHolder<TreeRewardConfiguration>(LoadRecordsFromString<TreeRewardConfiguration>("trees_reward_10", config));
        dailyConfiguration = new StateHolder<DailyConfiguration>(LoadRecordsFromString<DailyConfiguration>("daily_10", config));
        dailyRewardConfiguration = new StateHolder<DailyRewardConfiguration>(LoadRecordsFromString<DailyRewardConfiguration>("daily_reward_10", config));

        newBoatCostConfiguration = new StateHolder<NewBoatCostConfiguration>(LoadRecordsFromString<NewBoatCostConfiguration>("new_boat_cost_10", config));

        itemPackConfiguration = new StateHolder<ItemPackConfiguration>(LoadRecordsFromString<ItemPackConfiguration>("item_pack_10", config));
        itemPackCostConfiguration = new StateHolder<ItemPackCostConfiguration>(LoadRecordsFromString<ItemPackCostConfiguration>("item_pack_cost_10", config));
        itemPackResultConfiguration = new StateHolder<ItemPackResultConfiguration>(LoadRecordsFromString<ItemPackResultConfiguration>("item_pack_result_10", config));

        mineCostConfiguration = new StateHolder<MineCostConfiguration>(LoadRecordsFromString<MineCostConfiguration>("mine_cost_10", config));
        mineRewardConfiguration = new StateHolder<MineRewardConfiguration>(LoadRecordsFromString<MineRewardConfiguration>("mine_reward_10", config));
        actionRestrictionConfiguration = new StateHolder<ActionRestrictionConfiguration>(LoadRecordsFromString<ActionRestrictionConfiguration>("action_restrictions_10", config));

        heroOrderTextConfiguration = new StateHolder<HeroOrderTextConfiguration>(LoadRecordsFromString<HeroOrderTextConfiguration>("hero_order_texts_10", config));
        buildingQuestConfiguration = new StateHolder<BuildingQuestConfiguration>(LoadRecordsFromString<BuildingQuestConfiguration>("building_quest_10", config));
        heroRewardStringConfiguration = new StateHolder<HeroRewardStringConfiguration>(LoadRecordsFromString<HeroRewardStringConfiguration>("hero_reward_strings_10", config));

        customVariables = new StateHolder<CustomVariables>(LoadRecordsFromString<CustomVariables>("custom_variables", config));
        orderCollectionProbabilityConfiguration = new StateHolder<OrderCollectionProbabilityConfiguration>(LoadRecordsFromString<OrderCollectionProbabilityConfiguration>("order_collection_probability", config));
        roomConfiguration = new StateHolder<RoomConfiguration>(LoadRecordsFromString<RoomConfiguration>("rooms", config));
        roomCostConfiguration = new StateHolder<RoomCostConfiguration>(LoadRecordsFromString<RoomCostConfiguration>("rooms_cost", config));
        roomCollectionItemConfiguration = new StateHolder<RoomCollectionItemConfiguration>(LoadRecordsFromString<RoomCollectionItemConfiguration>("rooms_collection_items", config));
        adsConditions = new StateHolder<AdsConditionsConfiguration>(LoadRecordsFromString<AdsConditionsConfiguration>("ads_conditions", config));
        adsRewards = new StateHolder<AdsRewardsConfiguration>(LoadRecordsFromString<AdsRewardsConfiguration>("ads_rewards", config));
        collectionRewardConfiguration = new StateHolder<CollectionRewardConfiguration>(LoadRecordsFromString<CollectionRewardConfiguration>("collections_reward", config));

        regionsConfiguration = new StateHolder<RegionsConfiguration>(LoadRecordsFromString<RegionsConfiguration>("regions_10", config));

        achievementConfiguration = new StateHolder<AchievementConfiguration>(LoadRecordsFromString<AchievementConfiguration>("achievements_10", config));
        achievementRewardConfiguration = new StateHolder<AchievementRewardConfiguration>(LoadRecordsFromString<AchievementRewardConfiguration>("achievements_reward_10", config));

        subscriptionConfiguration = new StateHolder<SubscriptionConfiguration>(LoadRecordsFromString<SubscriptionConfiguration>("subscriptions",config));

        // The Fill steps run after all tables are assigned. Each attaches data derived from other
        // tables so later code can read it straight off the record.
        FillBuildings();
        FillSeeds();
        FillAnimals();
        FillRooms();
        FillAchievementList();
        FillExtensionsList();

    }

    /// <summary>
    /// For each building, gathers its cost, finalize-cost and finalize-reward rows by building id
    /// and stores them on the record. Each getter scans its whole table, so the work grows with
    /// buildings times rows; it runs once per load so that reads later are direct.
    /// </summary>
    private static void FillBuildings()
    {
        foreach (BuildingConfiguration building in buildings.list)
        {
            building.cost = GetBuildingCost(building.id);
            building.finalizeCost = GetBuildingFinalizeCost(building.id);
            building.finalizeReward = GetBuildingFinalizeReward(building.id);
        }
    }

    /// <summary>
    /// Public so the attached lists can be rebuilt, but it must follow loading of
    /// seedConfiguration, seedCostConfiguration and seedRewardConfiguration. A seed with no
    /// matching rows gets an empty list, not null.
    /// </summary>
    public static void FillSeeds()
    {
        foreach (SeedConfiguration seedConfig in seedConfiguration.list)
        {
            seedConfig.cost = GetSeedCost(seedConfig.id);
            seedConfig.reward = GetSeedReward(seedConfig.id);
        }
    }

    /// <summary>
    /// Stores each animal's recipe-result rows on its record; reads
    /// animalRecipeResultConfiguration, which must already be loaded.
    /// </summary>
    public static void FillAnimals()
    {
        foreach (AnimalConfiguration item in animalConfiguration.list)
        {
            item.result = GetAnimalResult(item.id);
        }
    }

    /// <summary>
    /// Stores each room's cost rows on its record; needs roomConfiguration and
    /// roomCostConfiguration loaded first.
    /// </summary>
    public static void FillRooms()
    {
        foreach (RoomConfiguration item in roomConfiguration.list)
        {
            item.cost = GetRoomCost(item.id);
        }
    }

    public static void FillAchievementList()
    {
        // Rebuilds the sorted achievement list from the current table; rerun it after any change
        // to achievementConfiguration, or the lookups see stale data.
        sortedAchievementList = achievementConfiguration.list.OrderBy(a => a.level).ToList();
    }

    public static void FillExtensionsList()
    {
        // Sorts by user_level, then by time within equal levels. For example, rows (level 2, time
        // 50), (level 1, time 90) and (level 1, time 30) end up as level 1/30, level 1/90, level
        // 2/50, which GetExtension returns as numbers 1, 2 and 3.
        sortedExtensionList = extensionConfiguration.list.OrderBy(e => e.user_level).ThenBy(e => e.time).ToList();
    }

    /// <summary>
    /// Generic loader: picks the JSON array stored under tableName and deserializes each element
    /// into T. Records keep the array's order.
    /// </summary>
    public static List<T> LoadRecordsFromString<T>(string tableName, JSONObject config)
    {
        List<T> records = new List<T>();
        List<JSONObject> allRecords = config[tableName].list;
        foreach (JSONObject record in allRecords)
        {
            // Each element is serialized back to text and parsed by JsonUtility, which fills
            // public fields whose names match JSON keys. Keys with no matching field are ignored,
            // and fields with no key keep their default values, so a renamed column silently
            // becomes a default.
            records.Add(JsonUtility.FromJson<T>(record.ToString()));
        }

        return records;
    }

    /// <summary>
    /// Id lookup through the holder's dict; an unknown id yields the default value from TryGetValue
    /// instead of throwing.
    /// </summary>
    public static ItemConfiguration GetItem(int itemId)
    {
        ItemConfiguration item;
        items.dict.TryGetValue(itemId, out item);

        return item;
    }

    /// <summary>
    /// Returns null when the id is absent, since TryGetValue writes the default for the class.
    /// </summary>
    public static BuildingConfiguration GetBuilding(int buildingId)
    {
        BuildingConfiguration building;
        buildings.dict.TryGetValue(buildingId, out building);

        return building;
    }


    /// <summary>
    /// Linear scan returning every cost row for the building, in table order. A building with no
    /// rows gets an empty list, never null.
    /// </summary>
    public static List<BuildingCostConfiguration> GetBuildingCost(int buildingId)
    {
        List<BuildingCostConfiguration> costs = new List<BuildingCostConfiguration>();
        foreach (BuildingCostConfiguration buildingCost in buildingsCost.list)
        {
            if (buildingCost.building_id == buildingId)
            {
                costs.Add(buildingCost);
            }
        }

        return costs;
    }

    /// <summary>
    /// Same filtering pattern as GetBuildingCost, applied to the finalize-cost table.
    /// </summary>
    public static List<BuildingFinalizeCostConfiguration> GetBuildingFinalizeCost(int buildingId)
    {
        List<BuildingFinalizeCostConfiguration> costs = new List<BuildingFinalizeCostConfiguration>();
        foreach (BuildingFinalizeCostConfiguration buildingFinalizeCost in buildingsFinalizeCost.list)
        {
            if (buildingFinalizeCost.building_id == buildingId)
            {
                costs.Add(buildingFinalizeCost);
            }
        }

        return costs;
    }

    /// <summary>
    /// Collects every finalize-reward row for the building. The loop variable shadows the static
    /// field of the same name; inside the loop the name refers to the single row.
    /// </summary>
    public static List<BuildingFinalizeRewardConfiguration> GetBuildingFinalizeReward(int buildingId)
    {
        List<BuildingFinalizeRewardConfiguration> reward = new List<BuildingFinalizeRewardConfiguration>();
        foreach (BuildingFinalizeRewardConfiguration buildingFinalizeReward in buildingFinalizeReward.list)
        {
            if (buildingFinalizeReward.building_id == buildingId)
            {
                reward.Add(buildingFinalizeReward);
            }
        }

        return reward;
    }

    /// <summary>
    /// Returns null when the seed id is absent from the dict.
    /// </summary>
    public static SeedConfiguration GetSeed(int seedId)
    {
        SeedConfiguration seed;
        seedConfiguration.dict.TryGetValue(seedId, out seed);

        return seed;
    }

    /// <summary>
    /// Every cost row whose seed_id matches, in table order; empty when none match.
    /// </summary>
    public static List<SeedCostConfiguration> GetSeedCost(int seedId)
    {
        List<SeedCostConfiguration> costConfigurations = new List<SeedCostConfiguration>();
        foreach (SeedCostConfiguration config in seedCostConfiguration.list)
        {
            if (config.seed_id == seedId)
            {
                costConfigurations.Add(config);
            }
        }

        return costConfigurations;
    }

    /// <summary>
    /// Every reward row whose seed_id matches; FillSeeds stores this list on each seed.
    /// </summary>
    public static List<SeedRewardConfiguration> GetSeedReward(int seedId)
    {
        List<SeedRewardConfiguration> rewardConfigurations = new List<SeedRewardConfiguration>();
        foreach (SeedRewardConfiguration config in seedRewardConfiguration.list)
        {
            if (config.seed_id == seedId)
            {
                rewardConfigurations.Add(config);
            }
        }

        return rewardConfigurations;
    }

    /// <summary>
    /// Despite its name, this returns the recipe's ingredient rows, which serve as its cost; an
    /// unknown recipe gives an empty list.
    /// </summary>
    public static List<RecipeIngredientConfiguration> GetRecipeCost(int recipeId)
    {
        List<RecipeIngredientConfiguration> costConfigurations = new List<RecipeIngredientConfiguration>();
        foreach (RecipeIngredientConfiguration config in recipeIngredientConfiguration.list)
        {
            if (config.recipe_id == recipeId)
            {
                costConfigurations.Add(config);
            }
        }

        return costConfigurations;
    }

    /// <summary>
    /// All result rows for the recipe; a recipe with several results yields several rows.
    /// </summary>
    public static List<RecipeResultConfiguration> GetRecipeResult(int recipeId)
    {
        List<RecipeResultConfiguration> resultConfigurations = new List<RecipeResultConfiguration>();
        foreach (RecipeResultConfiguration config in recipeResultConfiguration.list)
        {
            if (config.recipe_id == recipeId)
            {
                resultConfigurations.Add(config);
            }
        }

        return resultConfigurations;
    }

    /// <summary>
    /// Returns the building group types that can run the recipe. Repeated rows for the same group
    /// give repeated values, because nothing removes duplicates.
    /// </summary>
    public static List<int> GetRecipeBuildingGroupTypes(int recipeId)
    {
        List<int> buildings = new List<int>();

        foreach (RecipeBuildingConfiguration configuration in recipeBuildingConfiguration.list)
        {
            if (configuration.recipe_id == recipeId)
            {
                buildings.Add(configuration.building_group_type);
            }
        }

        return buildings;
    }

    /// <summary>
    /// Two steps: find the first animal-building row whose building_group_type equals the item's
    /// item_sub_type and take its animal_id, then return every group type listed for that animal.
    /// For example, an item with sub type 7 that matches a row for animal 3, which is also linked
    /// to groups 7 and 9, yields [7, 9]. The item must exist and at least one row must match;
    /// otherwise the null item or the [0] index throws.
    /// </summary>
    public static List<int> GetAnimalBuildingGroupTypes(int itemId)
    {
        // GetItem is called again for every row the Where clause tests, since the lambda evaluates
        // it on each check.
        int animalId =
            animalBuildingConfiguration.list.Where(animalBuilding => animalBuilding.building_group_type == GetItem(itemId).item_sub_type).ToList()[0].
                animal_id;

        return animalBuildingConfiguration.list.Where(
            animalBuilding => animalBuilding.animal_id == animalId).Select(
            animalBuilding => animalBuilding.building_group_type).ToList();
    }

    /// <summary>
    /// The next level is the building with the same group_type and level exactly one higher. For
    /// example, group 4 level 2 finds group 4 level 3. A null result means no higher level is
    /// configured.
    /// </summary>
    public static BuildingConfiguration GetNextLevelBuilding(BuildingConfiguration building)
    {    
        for (int index = 0; index < buildings.list.Count; index++)
        {
            if (buildings.list[index].group_type == building.group_type && buildings.list[index].level-1 == building.level)
            {
                return buildings.list[index];
            }

        }

        return null;
    }

    /// <summary>
    /// Database strings are stored in SmartLocalization under the "z_database_" prefix. A missing
    /// key returns an empty string rather than throwing, so callers get blank text instead of an
    /// error.
    /// </summary>
    public static string GetTranslation(string stringId)
    {
        if (LanguageManager.Instance.HasKey("z_database_" + stringId))
        {
            return LanguageManager.Instance.GetTextValue("z_database_" + stringId);
        }

        return string.Empty;
    }

    /// <summary>
    /// Dict lookup; a missing animal id yields null.
    /// </summary>
    public static AnimalConfiguration GetAnimal(int animalId)
    {
        AnimalConfiguration animal;
        animalConfiguration.dict.TryGetValue(animalId, out animal);

        return animal;
    }

    /// <summary>
    /// All recipe-result rows for the animal, which FillAnimals stores on each animal record.
    /// </summary>
    public static List<AnimalRecipeResultConfiguration> GetAnimalResult(int animalId)
    {
        List<AnimalRecipeResultConfiguration> costConfigurations = new List<AnimalRecipeResultConfiguration>();
        foreach (AnimalRecipeResultConfiguration config in animalRecipeResultConfiguration.list)
        {
            if (config.animal_id == animalId)
            {
                costConfigurations.Add(config);
            }
        }

        return costConfigurations;
    }

    /// <summary>
    /// Counts live animals: takes the player's buildings of the given sub type, maps each to its
    /// placed scene object, and sums the sizes of their animals collections. It expects every such
    /// placed object to be an AnimalBuilding, because the `as` cast yields null otherwise and Sum
    /// would then dereference it.
    /// </summary>
    public static int GetAnimalsCount(int aminalId, int buildingSubType)
    {
        List<UserBuilding> animalBuildings = GameManager.instance.gameState.GetBuildingsBySubType(buildingSubType);
        List<AnimalBuilding> userAnimalBuildings =
            animalBuildings.Select(
                userAnimalBuilding => GameManager.instance.location.PlacedBuildings[userAnimalBuilding] as AnimalBuilding).ToList();
        return userAnimalBuildings.Sum(animalBuilding => animalBuilding.animals.Count);
    }

    /// <summary>
    /// Same mapping as GetAnimalsCount, but sums the hungry-animal lists reported by each building.
    /// </summary>
    public static int GetHungryAnimalsCount(int aminalId, int buildingSubType)
    {
        List<UserBuilding> animalBuildings = GameManager.instance.gameState.GetBuildingsBySubType(buildingSubType);
        List<AnimalBuilding> userAnimalBuildings =
            animalBuildings.Select(
                userAnimalBuilding => GameManager.instance.location.PlacedBuildings[userAnimalBuilding] as AnimalBuilding).ToList();
        return userAnimalBuildings.Sum(animalBuilding => animalBuilding.GetHungryAnimals().Count);
    }

    /// <summary>
    /// Same mapping again, summing each building's eating animals.
    /// </summary>
    public static int GetEatingAnimalsCount(int aminalId, int buildingSubType)
    {
        List<UserBuilding> animalBuildings = GameManager.instance.gameState.GetBuildingsBySubType(buildingSubType);
        List<AnimalBuilding> userAnimalBuildings =
            animalBuildings.Select(
                userAnimalBuilding => GameManager.instance.location.PlacedBuildings[userAnimalBuilding] as AnimalBuilding).ToList();
        return userAnimalBuildings.Sum(animalBuilding => animalBuilding.GetEatingAnimals().Count);
    }

    /// <summary>
    /// Same mapping, summing each building's fat animals.
    /// </summary>
    public static int GetFatAnimalsCount(int aminalId, int buildingSubType)
    {
        List<UserBuilding> animalBuildings = GameManager.instance.gameState.GetBuildingsBySubType(buildingSubType);
        List<AnimalBuilding> userAnimalBuildings =
            animalBuildings.Select(
                userAnimalBuilding => GameManager.instance.location.PlacedBuildings[userAnimalBuilding] as AnimalBuilding).ToList();
        return userAnimalBuildings.Sum(animalBuilding => animalBuilding.GetFatAnimals().Count);
    }

    /// <summary>
    /// The price depends on how many animals the player will own after buying: with 2 animals
    /// already placed, totalAnimalsCount is 3 and only rows with animal_count 3 for this animal_id
    /// are returned. With no row for that count, the result is empty.
    /// </summary>
    public static List<AnimalCostConfiguration> GetAnimalCost(int animalId, int buildingSubType)
    {
        int totalAnimalsCount = GetAnimalsCount(animalId, buildingSubType) + 1;
        return animalCostConfiguration.list.Where(animalCostItem => animalCostItem.animal_count == totalAnimalsCount && animalId == animalCostItem.animal_id).ToList();
    }

    /// <summary>
    /// Rows with item_count of zero or less are dropped, so a cost table can list placeholder rows
    /// without showing them as required items.
    /// </summary>
    public static List<ExtensionCostConfiguration> GetExtensionCost(int extensionId)
    {
        List<ExtensionCostConfiguration> costConfigurations = new List<ExtensionCostConfiguration>();
        foreach (ExtensionCostConfiguration config in extensionCostConfiguration.list)
        {
            if (config.extension_id == extensionId && config.item_count > 0)
            {
                costConfigurations.Add(config);
            }
        }

        return costConfigurations;
    }

    /// <summary>
    /// All finalize-reward rows for the extension, in table order.
    /// </summary>
    public static List<ExtensionFinalizeRewardConfiguration> GetExtensionReward(int extensionId)
    {
        List<ExtensionFinalizeRewardConfiguration> rewardConfigurations = new List<ExtensionFinalizeRewardConfiguration>();
        foreach (ExtensionFinalizeRewardConfiguration config in extensionFinalizeRewardConfiguration.list)
        {
            if (config.extension_id == extensionId)
            {
                rewardConfigurations.Add(config);
            }
        }

        return rewardConfigurations;
    }

    /// <summary>
    /// All finalize-cost rows for the extension; unlike GetExtensionCost, there is no item_count
    /// filter here.
    /// </summary>
    public static List<ExtensionFinalizeCostConfiguration> GetExtesionFinalizeCost(int extensionId)
    {
        List<ExtensionFinalizeCostConfiguration> finalizeConfigurations = new List<ExtensionFinalizeCostConfiguration>();
        foreach (ExtensionFinalizeCostConfiguration config in extensionFinalizeCostConfiguration.list)
        {
            if (config.extension_id == extensionId)
            {
                finalizeConfigurations.Add(config);
            }
        }

        return finalizeConfigurations;
    }


    /// <summary>
    /// Rows must match both the tree and the growth step, so each step can have its own reward set.
    /// </summary>
    public static List<TreeRewardConfiguration> GetTreeReward(int treeId, int step)
    {
        List<TreeRewardConfiguration> rewardConfigurations = new List<TreeRewardConfiguration>();
        foreach (TreeRewardConfiguration config in treeRewardConfiguration.list)
        {
            if (config.tree_id == treeId && config.step == step)
            {
                rewardConfigurations.Add(config);
            }
        }

        return rewardConfigurations;
    }

    /// <summary>
    /// First finds the daily group whose inclusive level range holds the player's level; the first
    /// such row in table order wins. If no group matches, dailyId stays 0 and only rows with
    /// group_id 0 are considered. It then picks a reward for the day from that group. At least one
    /// row must match, or the final rewards[0] throws.
    /// </summary>
    public static DailyRewardConfiguration GetDailyReward(int day)
    {
        int userLevel = GameManager.instance.gameState.getUserLevel();
        int dailyId = 0;

        foreach (DailyConfiguration dailyConfig in dailyConfiguration.list)
        {
            if (dailyConfig.min_level <= userLevel && userLevel <= dailyConfig.max_level)
            {
                dailyId = dailyConfig.id;
                break;
            }
        }

        List<DailyRewardConfiguration> rewards =
            dailyRewardConfiguration.list.Where(dailyReward => dailyReward.daily_id == day && dailyReward.group_id == dailyId)
                .ToList();

        // A single candidate is returned without rolling.
        if (rewards.Count == 1)
        {
            return rewards[0];
        }

        int dropCount = 0;
        for (int index = 0; index < rewards.Count; index++)
        {
            dropCount += rewards[index].prob;
        }

        // Random.Range with int arguments excludes the upper bound, so dropValue runs from 0 to
        // dropCount inclusive. For example, with probs 30 and 70, dropCount is 100: values 0–30
        // (31 values) pick the first row and 31–100 (70 values) pick the second.
        int dropValue = UnityEngine.Random.Range(0, dropCount+1);
        int cumulativeProb = 0;
        for (int index = 0; index < rewards.Count; index++)
        {
            cumulativeProb += rewards[index].prob;
            if (cumulativeProb >= dropValue)
            {
                return rewards[index];
            }
        }

        // Reached only when no cumulative sum reaches dropValue, which the inclusive range above
        // rules out when rewards is not empty.
        return rewards[0];
    }

    /// <summary>
    /// Builds the list of item ids awarded for using the given tool. reward_count comes from the
    /// first mine-cost row for the tool, and such a row must exist or the [0] index throws. Rows
    /// with f == 1 are always granted and use up part of that count; the remaining slots are filled
    /// by weighted random draws over the other rows, so the same item can appear more than once.
    /// </summary>
    public static List<int> GenerateMineRewards(ItemConfiguration toolConfiguration)
    {
        List<int> rewards = new List<int>();
        int itemCount = mineCostConfiguration.list.Where(mineCost => mineCost.item_id == toolConfiguration.id).ToList()[0].reward_count;
        List<MineRewardConfiguration> rewardConfigurations = mineRewardConfiguration.list.Where(mineReward => mineReward.cost_item_id == toolConfiguration.id).ToList();
        
        int totalProbability = 0;
        foreach (MineRewardConfiguration rewardConfiguration in rewardConfigurations)
        {
            // Fixed rows are added once each and reduce itemCount, so with reward_count 3 and one
            // fixed row, two random draws follow. If the fixed rows reach or exceed reward_count,
            // the draw loop below does not run.
            if (rewardConfiguration.f == 1)
            {
                rewards.Add(rewardConfiguration.item_id);
                itemCount--;
            }
            else
            {
                totalProbability += rewardConfiguration.prob;
            }
        }


        for (int index = 1; index <= itemCount; index++)
        {
            // The draw runs from 1 to totalProbability inclusive. For example, with probs 20 and
            // 80, values 1–20 pick the first row and 21–100 the second.
            int randomProbValue = UnityEngine.Random.Range(1, totalProbability + 1);
            int cumulativeProb = 0;
            foreach (MineRewardConfiguration rewardConfiguration in rewardConfigurations)
            {
                // Fixed rows were already granted above and carry no weight in totalProbability,
                // so they are skipped in the cumulative sum.
                if (rewardConfiguration.f == 1)
                {
                    continue;
                }

                cumulativeProb += rewardConfiguration.prob;
                if (cumulativeProb >= randomProbValue)
                {
                    rewards.Add(rewardConfiguration.item_id);
                    break;
                }
            }
            
        }

        return rewards;
    }

    /// <summary>
    /// Checks every restriction row whose action_id equals the pack id and returns false if any one
    /// fails; with no rows, the pack is allowed. Type 1 requires a minimum user level, type 2 a
    /// minimum PaySum, and type 5 a maximum PaySum. Any other condition_type matches no branch and
    /// never blocks.
    /// </summary>
    public static bool CheckActionRestrictions(ItemPackConfiguration itemPackConfiguration)
    {
        List<ActionRestrictionConfiguration> actionRestrictionConfigurations = actionRestrictionConfiguration.list.Where(actionRestriction => actionRestriction.action_id == itemPackConfiguration.id).ToList();
        bool conditionOk = true;
        foreach (ActionRestrictionConfiguration actionRestrictionConfiguration in actionRestrictionConfigurations)
        {
            if (actionRestrictionConfiguration.condition_type == 1 &&
                GameManager.instance.gameState.getUserLevel() < actionRestrictionConfiguration.condition_value)
            {
                // The loop does not stop on a failure; later rows cannot turn conditionOk back to
                // true.
                conditionOk = false;
            }
            else if (actionRestrictionConfiguration.condition_type == 2 &&
                GameManager.instance.gameState.PaySum < actionRestrictionConfiguration.condition_value)
            {
                conditionOk = false;
            }
            else if (actionRestrictionConfiguration.condition_type == 5 &&
                GameManager.instance.gameState.PaySum > actionRestrictionConfiguration.condition_value)
            {
                conditionOk = false;
            }
        }

        return conditionOk;
    }

    /// <summary>
    /// Returns the value of the first variable with this exact name, or null when none exists.
    /// </summary>
    public static string GetCustomVariable(string name)
    {
        List<CustomVariables> configValues = customVariables.list.Where(variable => variable.name == name).ToList();

        return configValues.Count > 0 ? configValues[0].value : null;
    }

    /// <summary>
    /// Maps the player's level to a custom-variable name holding the ad item count. Levels 1–5 and
    /// any level outside 1–100 give 0. For example, level 12 reads "items_ad_reward_lvl_11_15". If
    /// that variable is missing, GetCustomVariable returns null and Convert.ToInt32 turns null into
    /// 0; a non-numeric value throws FormatException.
    /// </summary>
    public static int GetItemForAdCount(int userLevel)
    {
        string name = String.Empty;


        if (userLevel >= 1 && userLevel <= 5)
        {
            name = String.Empty;
        }
        else if (userLevel >= 6 && userLevel <= 10)
        {
            name = "items_ad_reward_lvl_6_10";
        }

        else if (userLevel >= 11 && userLevel <= 15)
        {
            name = "items_ad_reward_lvl_11_15";
        }
        else if (userLevel >= 16 && userLevel <= 20)
        {
            name = "items_ad_reward_lvl_16_20";
        }
        else if (userLevel >= 21 && userLevel <= 30)
        {
            name = "items_ad_reward_lvl_21_30";
        }
        else if (userLevel >= 31 && userLevel <= 40)
        {
            name = "items_ad_reward_lvl_31_40";
        }
        else if (userLevel >= 41 && userLevel <= 50)
        {
            name = "items_ad_reward_lvl_41_50";
        }
        else if (userLevel >= 51 && userLevel <= 100)
        {
            name = "items_ad_reward_lvl_51_100";
        }

        return name != String.Empty ? Convert.ToInt32(GetCustomVariable(name)) : 0;
    }

    /// <summary>
    /// Dict lookup; an unknown room id yields null.
    /// </summary>
    public static RoomConfiguration GetRoom(int roomId)
    {
        RoomConfiguration room;
        roomConfiguration.dict.TryGetValue(roomId, out room);

        return room;
    }

    /// <summary>
    /// All rooms whose Region equals regionId, in table order; an empty list when the region has
    /// none.
    /// </summary>
    public static List<RoomConfiguration> GetRegionRooms(int regionId)
    {
        List<RoomConfiguration> regionRooms = new List<RoomConfiguration>();
        foreach (RoomConfiguration room in roomConfiguration.list)
        {
            if (room.Region == regionId )
            {
                regionRooms.Add(room);
            }
        }

        return regionRooms;
    }

    /// <summary>
    /// Cost rows for the room, which FillRooms attaches to each room record.
    /// </summary>
    public static List<RoomCostConfiguration> GetRoomCost(int roomId)
    {
        List<RoomCostConfiguration> costConfigurations = new List<RoomCostConfiguration>();
        foreach (RoomCostConfiguration config in roomCostConfiguration.list)
        {
            if (config.room_id == roomId)
            {
                costConfigurations.Add(config);
            }
        }

        return costConfigurations;
    }

    /// <summary>
    /// Resolves each collection row's item id through GetItem, so an item id missing from the items
    /// table adds GetItem's default result to the list.
    /// </summary>
    public static List<ItemConfiguration> GetRoomItems(int roomId)
    {
        List<ItemConfiguration> collectionsItems = new List<ItemConfiguration>();
        foreach (RoomCollectionItemConfiguration config in roomCollectionItemConfiguration.list)
        {
            if (config.room_id == roomId)
            {
                collectionsItems.Add(GetItem(config.item_id));
            }
        }

        return collectionsItems;
    }

    /// <summary>
    /// Returns the room of the first collection row holding the item, or 0 when the item belongs to
    /// no room; an item listed in several rooms reports only the first.
    /// </summary>
    public static int GetRoomForItem(int itemId)
    {
        foreach (RoomCollectionItemConfiguration config in roomCollectionItemConfiguration.list)
        {
            if (config.item_id == itemId)
            {
                return config.room_id;
            }
        }

        return 0;
    }

    /// <summary>
    /// The first row for the region wins; a region with no row gets probability 0.
    /// </summary>
    public static float GetOrderCollectionProbability(int regionId)
    {
        foreach (OrderCollectionProbabilityConfiguration config in orderCollectionProbabilityConfiguration.list)
        {
            if (config.region_id == regionId)
            {
                return config.probability;
            }
        }

        return 0;
    }

    /// <summary>
    /// All collection reward rows for the room, in table order.
    /// </summary>
    public static List<CollectionRewardConfiguration> GetRoomRewards(int roomId)
    {
        List<CollectionRewardConfiguration> roomRewards = new List<CollectionRewardConfiguration>();
        foreach (CollectionRewardConfiguration config in collectionRewardConfiguration.list)
        {
            if (config.room_id == roomId)
            {
                roomRewards.Add(config);
            }
        }

        return roomRewards;
    }

    /// <summary>
    /// Returns only the first result row for the pack, or null when none exists; use
    /// GetItemPackResultConfigurations when a pack has several results.
    /// </summary>
    public static ItemPackResultConfiguration GetItemPackResultForAction(int actionId)
    {
        foreach (ItemPackResultConfiguration config in itemPackResultConfiguration.list)
        {
            if (config.item_pack_id == actionId)
            {
                return config;
            }
        }

        return null;
    }

    /// <summary>
    /// Every result row for the pack, in table order; empty when none match.
    /// </summary>
    public static List<ItemPackResultConfiguration> GetItemPackResultConfigurations(int packId)
    {
        List<ItemPackResultConfiguration> configurations = new List<ItemPackResultConfiguration>();
        foreach (ItemPackResultConfiguration config in itemPackResultConfiguration.list)
        {
            if (config.item_pack_id == packId)
            {
                configurations.Add(config);
            }
        }
        return configurations;
    }

    /// <summary>
    /// Filters packs on their action_type field, keeping table order.
    /// </summary>
    public static List<ItemPackConfiguration> GetItemPacksWithActionTypes(int actionType)
    {
        List<ItemPackConfiguration> configurations = new List<ItemPackConfiguration>();
        foreach (ItemPackConfiguration config in itemPackConfiguration.list)
        {
            if (config.action_type == actionType)
            {
                configurations.Add(config);
            }
        }
        return configurations;
    }

    /// <summary>
    /// The first cost row for the pack, or null if the pack has no cost row.
    /// </summary>
    public static ItemPackCostConfiguration GetItemPackCostConfiguration(int packId)
    {
        foreach (ItemPackCostConfiguration config in itemPackCostConfiguration.list)
        {
            if (config.item_pack_id == packId)
            {
                return config;
            }
        }

        return null;
    }

    /// <summary>
    /// True only when a start-building row matches the id and both coordinates exactly; a building
    /// of the same id placed elsewhere does not count.
    /// </summary>
    public static bool IsStartBuilding(int buildingId, int x, int y)
    {
        foreach (StartBuildingConfiguration startBuilding in startBuildings.list)
        {
            if ((startBuilding.building_id == buildingId) && (startBuilding.x == x) && (startBuilding.y == y))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Scans the level-sorted list, so FillAchievementList must have run first; returns null when
    /// no row has both the type and the level.
    /// </summary>
    public static AchievementConfiguration GetAchievement(int achievementType,int level)
    {
        foreach (AchievementConfiguration config in sortedAchievementList)
        {
            if(config.achievement_type == achievementType&&config.level==level)
            {
                return config;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the lowest-level achievement of the type whose requirement is still above
    /// currentCount. For example, with requirements 10 at level 1 and 50 at level 2, a count of 10
    /// returns the level-2 row. Null means every level is already reached.
    /// </summary>
    public static AchievementConfiguration GetNextAchievement(int achievementType, int currentCount)
    {
        foreach (AchievementConfiguration config in sortedAchievementList)
        {
            if (config.achievement_type == achievementType && config.requirement > currentCount)
            {
                return config;
            }
        }

        return null;
    }

    /// <summary>
    /// All reward rows for the achievement type and level, read from the unsorted table.
    /// </summary>
    public static List<AchievementRewardConfiguration> GetAchievementReward(int achievementType, int level)
    {
        List<AchievementRewardConfiguration> rewards = new List<AchievementRewardConfiguration>();
        foreach (AchievementRewardConfiguration reward in achievementRewardConfiguration.list)
        {
            if (reward.achievement_type == achievementType && reward.level == level)
            {
                rewards.Add(reward);
            }
        }

        return rewards;
    }

    /// <summary>
    /// Extension numbers are 1-based positions in sortedExtensionList: with 5 entries, number 5
    /// reads index 4 and number 6 returns null. Numbers below 1 are not checked, and index -1 or
    /// lower throws.
    /// </summary>
    public static ExtensionConfiguration GetExtension(int extensionNumber)
    {
        if (extensionNumber > sortedExtensionList.Count)
        {
            return null;
        }
        return sortedExtensionList[extensionNumber-1];
    }

    /// <summary>
    /// Dict lookup; an unknown recipe id yields null.
    /// </summary>
    public static RecipeConfiguration GetRecipe(int recipeId)
    {
        RecipeConfiguration configuration;
        recipeConfiguration.dict.TryGetValue(recipeId, out configuration);

        return configuration; 
    }

    /// <summary>
    /// String comparison with == is ordinal and case-sensitive; the first match wins, and null
    /// means no subscription has that stringId.
    /// </summary>
    public static SubscriptionConfiguration GetSubscriptionByName(string subscriptionName)
    {
        foreach (SubscriptionConfiguration config in subscriptionConfiguration.list)
        {
            if (config.stringId == subscriptionName)
            {
                return config;
            }
        }
        return null;
    }

    /// <summary>
    /// Matches on google_id with an exact, case-sensitive comparison; returns null when no row
    /// matches.
    /// </summary>
    public static SubscriptionConfiguration GetSubscriptionByGoogleId(string subscriptionGoogleId)
    {
        foreach (SubscriptionConfiguration config in subscriptionConfiguration.list)
        {
            if (config.google_id== subscriptionGoogleId)
            {
                return config;
            }
        }
        return null;
    }
    /// <summary>
    /// The first subscription row of the given type, or null.
    /// </summary>
    public static SubscriptionConfiguration GetSubscriptionByType(int subscriptionType)
    {
        foreach (SubscriptionConfiguration config in subscriptionConfiguration.list)
        {
            if (config.type == subscriptionType)
            {
                return config;
            }
        }
        return null;
    }

    /// <summary>
    /// Counts the reward-string rows configured for the hero; 0 when the hero has none.
    /// </summary>
    public static int GetRewardStingsCount(int heroId)
    {
        int result = 0;
        foreach (HeroRewardStringConfiguration config in heroRewardStringConfiguration.list)
        {
            if (config.hero_id == heroId)
            {
                result++;
            }
        }

        return result;
    }
}
