// The economy, heroes and achievements through GameState on a game started as the Player starts it. The BuyWindow is
// joined as its prefab gives it; the other windows on these paths (Bank, FinalizeWindow, WarehouseWindow, DiaryWindow,
// AchievementCard) are the host's UI: the tests make the GameState calls those windows make, and stop where one would open.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class EconomyTests
{
    static GameState Boot()
    {
        Application.persistentDataPath = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "superfarm-econ-tests")).FullName;
        File.Delete(Path.Combine(Application.persistentDataPath, GameState.SAVE_NAME));
        TestServer.Ask("delete_save");
        GameState state = TestGame.Boot();
        return state;
    }

    // the step opens a window: the host's UI, not here (MainGUI has no window objects headless)
    static void StopsAtWindow(Action step)
    {
        Assert.Contains("MainGUI.showWindow", Record.Exception(step)?.StackTrace ?? "");
    }

    static List<ItemWithCount> Items(int itemId, int count)
    {
        return new List<ItemWithCount> { new ItemWithCount { item_id = itemId, item_count = count } };
    }

    [Fact]
    public void BuyTakesTheCostAndCollectStopsAtTheWarehouseCapacity()
    {
        GameState state = Boot();
        int gold = state.getItemCount(ItemConfiguration.ITEM_MONEY);
        List<BuildingCostConfiguration> cowshed = GameConfiguration.GetBuildingCost(100);
        bool done = false;

        state.TryToBuy(cowshed, "Building", "100", () => done = true);
        Assert.True(done);
        Assert.Equal(gold - cowshed[0].item_count, state.getItemCount(ItemConfiguration.ITEM_MONEY));

        // too little gold: nothing is taken, the callback waits for the BuyWindow, which sells the missing gold for crystals
        BuyWindow buyWindow = TestGame.JoinWindow<BuyWindow>("BuyWindow", ("ItemContainer/Item", typeof(Image)), ("ItemContainer/Item", typeof(ItemWithHint)),
            ("ItemContainer/Item/Text", typeof(Text)),
            ("Buttons/GreenButton", typeof(RectTransform)), ("Buttons/GreenButton/Count", typeof(Text)), ("Buttons/VideoAdButton", null));
        TestGame.ItemIcons();
        done = false;
        gold = state.getItemCount(ItemConfiguration.ITEM_MONEY);
        int crystals = state.getItemCount(ItemConfiguration.ITEM_DIAMONDS);
        state.TryToBuy(Items(ItemConfiguration.ITEM_MONEY, gold + 30), "Building", "110", () => done = true);
        Assert.False(done);
        Assert.Equal(gold, state.getItemCount(ItemConfiguration.ITEM_MONEY));
        int price = int.Parse(buyWindow.transform.Find("Buttons/GreenButton/Count").GetComponent<Text>().text);
        Assert.InRange(price, 1, crystals);
        buyWindow.onAction(true);
        Assert.True(done);
        Assert.Equal(crystals - price, state.getItemCount(ItemConfiguration.ITEM_DIAMONDS));
        Assert.Equal(0, state.getItemCount(ItemConfiguration.ITEM_MONEY)); // the 30 bought, then the whole cost taken

        // with too few crystals the bank opens and no gold is added
        done = false;
        state.TryToBuy(Items(ItemConfiguration.ITEM_MONEY, 100 * (crystals + 1)), "Building", "110", () => done = true);
        StopsAtWindow(() => buyWindow.onAction(true));
        Assert.False(done);
        Assert.Equal(0, state.getItemCount(ItemConfiguration.ITEM_MONEY));
        Assert.Equal(crystals - price, state.getItemCount(ItemConfiguration.ITEM_DIAMONDS));

        // the warehouse holds the type-6 building's specific_1 of warehouse items
        int capacity = GameConfiguration.GetBuilding(state.GetBuildingsByType(6)[0].building_id).specific_1;
        int room = capacity - state.GetWarehouseItemsCount();
        state.TryToCollect(Items(100, room), "Seed", 100, () => done = true);
        Assert.True(done);
        Assert.Equal(capacity, state.GetWarehouseItemsCount());

        done = false;
        StopsAtWindow(() => state.TryToCollect(Items(100, 1), "Seed", 100, () => done = true)); // FinalizeWindow
        Assert.False(done);
        Assert.Equal(capacity, state.GetWarehouseItemsCount());
        Assert.True(state.CanCollect(Items(ItemConfiguration.ITEM_EXP, 40))); // experience is no warehouse item

        // the level follows levels_10's experience
        state.TryToCollect(Items(ItemConfiguration.ITEM_EXP, GameConfiguration.levels.dict[3].exp - 1), "Order", 1, () => { });
        Assert.Equal(2, state.getUserLevel());
        state.AddItems(Items(ItemConfiguration.ITEM_EXP, 1), "Order", 1);
        Assert.Equal(3, state.getUserLevel());
        TestGame.Clear();
    }

    [Fact]
    public void WarehouseSellsForGoldAndBuysTheNextCapacity()
    {
        GameState state = Boot();
        int gold = state.getItemCount(ItemConfiguration.ITEM_MONEY);
        ItemConfiguration feed = GameConfiguration.GetItem(300);
        int count = state.getItemCount(feed.id);

        // WarehouseWindow.Sell with the sell panel's count (half the stock, rounded up)
        int selling = Mathf.Max(1, Mathf.CeilToInt(count / 2f));
        state.AddItems(Items(ItemConfiguration.ITEM_MONEY, feed.sell_price * selling), "Warehouse", 0);
        state.decreaseWarehouse(feed.id, selling);
        Assert.Equal(gold + feed.sell_price * selling, state.getItemCount(ItemConfiguration.ITEM_MONEY));
        Assert.Equal(count - selling, state.getItemCount(feed.id));

        // WarehouseWindow.IncreaseCapacity through FinalizeWindow: the next level's cost, then building_id + 1
        UserBuilding warehouse = state.GetBuildingsByType(6)[0];
        List<BuildingCostConfiguration> cost = Helpers.GetAllItemsWithFieldValueFromList<BuildingCostConfiguration>(GameConfiguration.buildingsCost.list, "building_id", warehouse.configuration.id + 1);
        Assert.NotEmpty(cost);
        state.AddItems(cost, "Chest", 0);
        state.TryToBuy(cost, "Building", cost[0].building_id.ToString(), () => warehouse.building_id++);
        state.achievementCounter.SetCount(AchievementConfiguration.ACHIEVEMENT_TYPE_WAREHOUSE, state.WarehouseMaxCapacity);

        Assert.Equal(cost[0].building_id, warehouse.building_id);
        Assert.Equal(GameConfiguration.GetBuilding(cost[0].building_id).specific_1, state.WarehouseMaxCapacity);
        Assert.True(state.CanCollect(Items(100, state.WarehouseMaxCapacity - state.GetWarehouseItemsCount())));
        Assert.All(cost, item => Assert.Equal(0, state.getItemCount(item.item_id)));
        Assert.NotNull(state.GetAchievement(GameConfiguration.GetAchievement(AchievementConfiguration.ACHIEVEMENT_TYPE_WAREHOUSE, 1).id));
        TestGame.Clear();
    }

    [Fact]
    public void HeroReputationGivesLettersThenPresentsAndQuestsGoToTheLeastAskedHero()
    {
        GameState state = Boot();
        int steel = HeroConfiguration.HeroIdToHeroReputation(1);

        state.addWarehouse(steel, 60); // the hero's first reputation
        Assert.Empty(state.heroRewards.list);
        state.addWarehouse(steel, 60); // its first hundred: the first letter, the reputation stops at the hundred
        Assert.Equal(100, state.getItemCount(steel));
        UserHeroRewards first = Assert.Single(state.heroRewards.list);
        Assert.Equal(new[] { 1, UserHeroRewards.REWARD_TYPE_LETTER, 0 }, new[] { first.hero_id, first.hero_reward_type, first.is_taken });

        // each next hundred: a letter or a present while the hero has letters left, then presents only
        for (int i = 0; i < 60 && !state.AllLettersTaken(1); i++)
            state.addWarehouse(steel, 100);
        Assert.Equal(GameConfiguration.GetRewardStingsCount(1), state.GetLettersCount(1));
        int rewards = state.heroRewards.list.Count;
        for (int i = 0; i < 5; i++)
            state.addWarehouse(steel, 100);
        List<UserHeroRewards> presents = state.heroRewards.list.Skip(rewards).ToList();
        Assert.Equal(5, presents.Count);
        Assert.All(presents, present => Assert.True(present.hero_reward_type == UserHeroRewards.REWARD_TYPE_ITEM && present.item_count > 0));

        // DiaryWindow.GetPresent: the present's items
        UserHeroRewards taken = presents[0];
        int before = state.getItemCount(taken.item_id);
        state.AddItems(new List<UserHeroRewards> { taken });
        state.heroRewards.dict[taken.id].is_taken = 1;
        Assert.Equal(before + taken.item_count, state.getItemCount(taken.item_id));

        // a quest (LevelUpWindow, FinalizeWindow) goes to the hero with the fewest orders, for a building_quest_10 text
        int typhoon = HeroConfiguration.HeroIdToHeroReputation(2);
        state.addWarehouse(typhoon, 10);
        state.ordersHolder.add(new UserOrder { pattern = UserOrder.PATTERN_NORMAL, result = new List<UserOrderResult> { new UserOrderResult { item_id = steel, item_count = 5 } } });
        Assert.Equal(typhoon, OrdersGenerator.GetRandomHeroItemId());
        BuildingConfiguration dairy = GameConfiguration.buildings.list.First(building => building.type == (int)Building.HERO_HOUSE && building.user_level == 3);
        Assert.Contains(GameConfiguration.buildingQuestConfiguration.list, quest => quest.sub_type == dairy.sub_type);
        TestGame.Clear();
    }

    [Fact]
    public void EarnedCoinsCompleteTheMoneyAchievementLevelByLevelEachRewardTakenOnce()
    {
        GameState state = Boot();
        SFAchievementManager manager = GameManager.instance.achievementManager;
        int type = AchievementConfiguration.ACHIEVEMENT_TYPE_MONEY;
        AchievementConfiguration last = GameConfiguration.GetAchievement(type, AchievementConfiguration.MAX_ACHIEVEMENT_LEVEL);
        state.AddItems(Items(ItemConfiguration.ITEM_MONEY, last.requirement), "Bank", 0); // bought coins count for nothing

        for (int level = 1; level <= AchievementConfiguration.MAX_ACHIEVEMENT_LEVEL; level++)
        {
            AchievementConfiguration achievement = GameConfiguration.GetAchievement(type, level);
            state.AddItems(Items(ItemConfiguration.ITEM_MONEY, achievement.requirement - state.achievementCounter.GetCount(type) - 1), "Order", 1);
            Assert.Null(state.GetAchievement(achievement.id));
            Assert.Equal(-1, manager.NotTakenAchievementType);
            state.AddItems(Items(ItemConfiguration.ITEM_MONEY, 1), "Warehouse", 0);
            Assert.False(state.GetAchievement(achievement.id).rewardTaken);
            Assert.Equal(type, manager.NotTakenAchievementType);
            Assert.Same(achievement, manager.GetNextAchievement(type));

            // AchievementCard.OnTakeButton: the next achievement's reward, then it is taken and the card offers no more
            int crystals = state.getItemCount(ItemConfiguration.ITEM_DIAMONDS);
            state.AddItems(achievement.Reward, "Unknown", 0);
            manager.TakeAchievement(achievement);
            Assert.Equal(crystals + Helpers.GetItemWithCount(achievement.Reward, ItemConfiguration.ITEM_DIAMONDS).item_count, state.getItemCount(ItemConfiguration.ITEM_DIAMONDS));
            Assert.Same(achievement, manager.GetMaxTakenAchievement(type).Configuration);
            Assert.False(manager.CanTake(type, state.achievementCounter.GetCount(type)));
        }
        Assert.Null(manager.GetNextAchievement(type)); // the fourth is the last (AchievementCard.IsMaxLevel)

        // more coins complete nothing again, and the taken rewards stay taken after a restart
        state.AddItems(Items(ItemConfiguration.ITEM_MONEY, last.requirement), "Order", 1);
        Assert.Equal(AchievementConfiguration.MAX_ACHIEVEMENT_LEVEL, state.userAchievements.list.Count);
        DataSaver.Save(state, GameState.SAVE_NAME, true);
        GameState loaded = TestGame.Boot();
        Assert.True(loaded.GetAchievement(last.id).rewardTaken);
        Assert.Equal(2 * last.requirement, loaded.achievementCounter.GetCount(type));
        Assert.Equal(-1, GameManager.instance.achievementManager.NotTakenAchievementType);
        TestGame.Clear();
    }
}
