/*
 * Tests that drive the game's own gameplay code on a new player's world: which items are fittable
 * for orders, boats and UFOs, when the daily bonus can be taken, and how a girl finds and walks a
 * path around a building. Each test starts from NewWorld, which loads the served configuration
 * into the static GameConfiguration tables and then puts a fresh GameManager with a new GameState
 * into the static GameManager.instance, so every test replaces the world the previous one left.
 * SetLevel reaches a level only through the experience item's count.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Gameplay classes through the game's own code: the configuration the server serves, a new player's GameState.
public class GameplayTests
{
    static GameState NewWorld()
    {
        // The configuration is read from the Data folder beside the test binaries.
        string config = File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "Data", "configuration.json"));
        GameConfiguration.LoadConfigurationFromServer(new JSONObject(config));

        GameObject managerObject = new GameObject("GameManager");
        managerObject.SetActive(false); // the scene's GameManager without its start-up
        GameManager.instance = managerObject.AddComponent<GameManager>();
        GameManager.instance.gameState = new GameState();
        GameManager.instance.achievementManager = new SFAchievementManager();
        return GameManager.instance.gameState;
    }

    static void SetLevel(GameState gameState, int level)
    {
        // The experience count is set to exactly the level's exp threshold, and the assert checks
        // that getUserLevel maps that count back to the same level.
        gameState.itemsHolder.dict[ItemConfiguration.ITEM_EXP].item_count = GameConfiguration.levels.dict[level].exp;
        Assert.Equal(level, gameState.getUserLevel());
    }

    [Fact]
    public void FittableItemsFollowLevelPriorityAndFactories()
    {
        GameState gameState = NewWorld();

        // a factory product for orders, with products of higher levels in the configuration
        ItemConfiguration product = GameConfiguration.items.list
            .Where(item => item.item_building_type == ItemConfiguration.ITEM_BUILDING_TYPE_FACTORY && item.for_orders > 0
                && GameConfiguration.GetRecipeCost(item.id).Count > 0
                && GameConfiguration.items.list.Any(other => other.level > item.level && other.for_orders > 0))
            .OrderBy(item => item.level).First();
        SetLevel(gameState, product.level);

        // The array indexed with priority - 1 on the next lines assumes the three priorities run
        // consecutively from orders to boats to UFO, as the loop's range does.
        for (int priority = GeneratorItem.PRIORITY_ORDERS; priority <= GeneratorItem.PRIORITY_UFO; priority++)
        {
            List<GeneratorItem> items = GeneratorItem.PrepareFittableItems(priority);
            List<int> expected = GameConfiguration.items.list
                .Where(item => item.level <= product.level && new[] { item.for_orders, item.for_boats, item.for_ufo }[priority - 1] > 0)
                .Select(item => item.id).ToList();

            // Order counts here: the fittable items must come in configuration list order, keeping
            // every item up to the product's level with a positive count for this priority.
            Assert.Equal(expected, items.Select(item => item.itemConfiguration.id));
            foreach (GeneratorItem item in items)
            {
                // An ingredient that is itself fittable must be the very same GeneratorItem
                // instance as the list's entry, not a separate copy.
                foreach (GeneratorItem ingridient in item.ingridients.Where(ingridient => items.Any(other => other.itemConfiguration.id == ingridient.itemConfiguration.id)))
                {
                    Assert.Same(items.First(other => other.itemConfiguration.id == ingridient.itemConfiguration.id), ingridient);
                }
            }
        }

        // the product's factory and the buildings giving its ingredients stand on the map unfinished, then finalized
        List<UserBuilding> factories = gameState.buildingsHolder.list.Where(building => building.configuration.group_type == product.item_sub_type).ToList();
        // A new player may have no factory for the product's group, so a level-1 building of that
        // group is added to the map.
        if (factories.Count == 0)
        {
            factories.Add(new UserBuilding(GameConfiguration.buildings.list.First(building => building.group_type == product.item_sub_type && building.level == 1)));
            gameState.buildingsHolder.add(factories[0]);
        }
        List<int> ingridientGroups = GameConfiguration.GetRecipeCost(product.id).Select(cost => GameConfiguration.GetItem(cost.item_id).item_sub_type).ToList();
        List<UserBuilding> ingridientFactories = gameState.buildingsHolder.list.Where(building => ingridientGroups.Contains(building.configuration.group_type)).ToList();
        // The ingredients' buildings are not added, so a new player's map must already hold at
        // least one.
        Assert.NotEmpty(ingridientFactories);

        // With every involved building unfinished, the product still lists its factory and all
        // recipe ingredients, but both built flags are false.
        factories.Concat(ingridientFactories).ToList().ForEach(building => building.status = UserBuilding.STATUS_NOT_FINALIZED);
        GeneratorItem notBuilt = GeneratorItem.PrepareFittableItems(GeneratorItem.PRIORITY_ORDERS).First(item => item.itemConfiguration.id == product.id);
        Assert.Same(factories[0], notBuilt.itemFactory);
        Assert.False(notBuilt.factoryWasBuilt);
        Assert.False(notBuilt.factoryForIngridientsWasBuilt);
        Assert.Equal(GameConfiguration.GetRecipeCost(product.id).Select(cost => cost.item_id), notBuilt.ingridients.Select(ingridient => ingridient.itemConfiguration.id));

        factories.Concat(ingridientFactories).ToList().ForEach(building => building.status = UserBuilding.STATUS_FINALIZED);
        // Marking the product as a canceled order item is what makes wasCanceled true below.
        gameState.CanceledOrderItems.Add(product.id);
        GeneratorItem built = GeneratorItem.PrepareFittableItems(GeneratorItem.PRIORITY_ORDERS).First(item => item.itemConfiguration.id == product.id);
        Assert.True(built.factoryWasBuilt);
        Assert.True(built.factoryForIngridientsWasBuilt);
        Assert.True(built.wasCanceled);
    }

    [Fact]
    public void DailyBonusWaitsForNextDailyBonusAt()
    {
        GameState gameState = NewWorld();
        Assert.True(DailyBonusWindow.CanTakeDailyBonus()); // a new player takes the first day's bonus at once

        // A next bonus time 60 seconds ahead blocks the bonus, and one second in the past allows
        // it again.
        gameState.NextDailyBonusAt = Helpers.GetCurrentTime() + 60;
        Assert.False(DailyBonusWindow.CanTakeDailyBonus());

        gameState.NextDailyBonusAt = Helpers.GetCurrentTime() - 1;
        Assert.True(DailyBonusWindow.CanTakeDailyBonus());
    }

    [Fact]
    public void GirlWalksAroundABuilding()
    {
        NewWorld();
        LocationController location = GameManager.instance.location = new LocationController();
        location.occupyMapArea(new Vector2(10, 10), 3, 3, LocationController.CELL_TYPE_BUILDING); // blocks 11..12 x 11..12
        List<Vector2> blocked = new List<Vector2> { new Vector2(11, 11), new Vector2(11, 12), new Vector2(12, 11), new Vector2(12, 12) };

        GameObject girlObject = new GameObject("Girl");
        girlObject.AddComponent<DepthPositioner>();
        Girl girl = girlObject.AddComponent<Girl>();

        // Asking for a free place on a blocked cell puts the girl on a neighbouring free cell, at
        // most one cell away on each axis.
        girl.MoveToFreePlace(new Vector2(11, 11));
        Assert.DoesNotContain(girl.isoPosition, blocked);
        Assert.True(Mathf.Abs(girl.isoPosition.x - 11) <= 1 && Mathf.Abs(girl.isoPosition.y - 11) <= 1);

        girl.MoveToFreePlace(new Vector2(9, 11));
        girl.WalkTo(new Vector2(14, 11));
        List<Vector2> visited = new List<Vector2>();
        // The walk is capped at 1000 frames of 0.1 seconds, so the test ends even if the girl
        // never stops walking.
        for (int frame = 0; frame < 1000 && girl.IsWalking; frame++)
        {
            EngineLoop.RunFrame(0.1f);
            visited.Add(girl.isoPosition);
        }

        Assert.Equal(new Vector2(14, 11), girl.isoPosition);
        // Every position recorded frame by frame must avoid the building's cells, not only the
        // final one.
        Assert.Empty(visited.Intersect(blocked));

        // One more frame runs after Destroy so that the destruction is carried out before the test
        // ends.
        Object.Destroy(girlObject);
        EngineLoop.RunFrame(0.1f);
    }
}
