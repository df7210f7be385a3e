// Orders, boats and UFO events on a started game: OrdersGenerator, BoatsGenerator and UFOGenerator with the GameState
// calls the Orders, Docks and Event windows make. The windows are prefabs of the Unity host: where a step needs one, the
// test adds what the host's prefab holds (the Orders window's regions and pins) or stops there.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class OrdersBoatsUfoTests
{
    static GameState NewGame(int level)
    {
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "superfarm-orders-tests", Guid.NewGuid().ToString("N"));
        TestServer.Ask("delete_save");
        GameState state = TestGame.Boot();
        state.itemsHolder.dict[ItemConfiguration.ITEM_EXP].item_count = GameConfiguration.levels.dict[level].exp;
        Assert.Equal(level, state.getUserLevel());
        return state;
    }

    static object GuiField(string name)
    {
        return typeof(MainGUI).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GameManager.instance.GUI);
    }

    // The host's Orders window as MainGUI.Awake instantiates it: its prefab holds the map's regions and their pins.
    static GameObject JoinOrdersWindow()
    {
        GameObject window = EngineLoop.CreatePrefab("Orders");
        window.AddComponent<OrdersWindow>().regions = GameConfiguration.regionsConfiguration.list.Select(region => new OrdersWindow.RegionInfo {
            pins = Enumerable.Range(0, region.max_pins).Select(pin => new OrdersWindow.PinInfo()).ToList()
        }).ToList();
        window.SetActive(false);
        ((Dictionary<string, GameObject>)GuiField("Windows"))["Orders"] = window;
        return window;
    }

    [Fact]
    public void StartOrdersComeFromConfigurationAndASentOrderPays()
    {
        GameState state = NewGame(1);
        JoinOrdersWindow();
        state.addWarehouse(11, 0); // the player has met hero 2 (no reputation yet)

        OrdersGenerator.CheckCount();

        Assert.Equal(new[] { 1, 2, 3 }, state.ordersHolder.list.Select(order => order.start_order_id));
        Assert.Equal(3, state.lastStartOrderId);
        Assert.All(state.ordersHolder.list, order => Assert.Equal(0, order.region));
        Assert.Equal(3, state.ordersHolder.list.Select(order => order.pin).Distinct().Count());
        foreach (UserOrder order in state.ordersHolder.list)
        {
            Assert.Equal(GameConfiguration.orderCostConfiguration.list.Where(cost => cost.order_id == order.start_order_id).Select(cost => cost.item_id + "x" + cost.item_count),
                order.cost.Select(cost => cost.item_id + "x" + cost.item_count));
        }
        // From the third start order on, the reputation paid is that of the met hero with the fewest orders.
        List<UserOrderResult> firstResults = state.ordersHolder.list[0].result;
        Assert.Equal(GameConfiguration.orderResultConfiguration.list.Where(result => result.order_id == 1).Select(result => result.item_id + "x" + result.item_count),
            firstResults.Select(result => result.item_id + "x" + result.item_count));
        UserOrderResult thirdReputation = state.ordersHolder.list[2].result.Single(result => ItemConfiguration.IsHeroReputation(result.item_id));
        Assert.Equal(11, thirdReputation.item_id);
        Assert.Equal(OrdersGenerator.GetHeroReputation(), thirdReputation.item_count);

        // The Orders window sends the first order: its cost leaves, the hero's reputation comes at once.
        UserOrder first = state.ordersHolder.list[0];
        int wheat = state.getItemCount(100), gold = state.getItemCount(2), exp = state.getItemCount(1);
        bool sent = false;
        state.SendOrder(first, () => sent = true);
        Assert.True(sent);
        Assert.Equal(wheat - 2, state.getItemCount(100));
        Assert.Equal(10, state.getItemCount(10));
        Assert.Equal(-1, first.finish);
        Assert.Equal(1, state.OrdersCompleteCount);

        // The truck comes back: gold and experience are added, then the reward's icons need the host's FlyingIcon prefab.
        Transform truck = new GameObject("Truck").transform;
        truck.SetParent(new GameObject("Map").transform);
        Assert.Contains("FlyingIcon", Assert.Throws<ArgumentException>(() => state.GetOrderReward(first, truck)).StackTrace);
        Assert.Equal(gold + 30, state.getItemCount(2));
        Assert.Equal(exp + 10, state.getItemCount(1));
        Assert.Equal(10, state.getItemCount(10));
        TestGame.Clear();
    }

    [Fact]
    public void CanceledOrderLeavesAfterCancelTimeAndARandomOrderTakesItsPin()
    {
        GameState state = NewGame(1);
        JoinOrdersWindow();
        OrdersGenerator.CheckCount();
        UserOrder canceled = state.ordersHolder.list[1];

        state.CancelOrder(canceled);
        Assert.Equal(GameConfiguration.levels.dict[1].orders_cancel_time * 60, canceled.cancel_finish_time - canceled.cancel_start_time);
        Assert.Equal(canceled.cost.Select(cost => cost.item_id), state.CanceledOrderItems);
        Assert.Equal(1, state.OrdersCanceledCount);

        int checks = 0;
        state.CheckCanceledOrders(() => checks++);
        Assert.Equal(0, checks);
        Assert.Equal(3, state.ordersHolder.list.Count);

        canceled.cancel_finish_time = Helpers.GetCurrentTime(); // as the window's speed-up does
        state.CheckCanceledOrders(() => checks++);
        Assert.Equal(1, checks);
        Assert.False(state.ordersHolder.dict.ContainsKey(canceled.id));

        // The start orders are used up: the next is random, from the items fittable for orders.
        UserOrder next = state.ordersHolder.list.Last();
        Assert.Equal(4, next.id);
        Assert.Equal(0, next.pattern);
        Assert.Equal(3, state.ordersHolder.list.Select(order => order.pin).Distinct().Count());
        List<int> fittable = GeneratorItem.PrepareFittableItems(GeneratorItem.PRIORITY_ORDERS).Select(item => item.itemConfiguration.id).ToList();
        Assert.NotEmpty(next.cost);
        Assert.All(next.cost, cost => Assert.Contains(cost.item_id, fittable));
        Assert.All(next.cost, cost => Assert.True(cost.item_count > 0));
        Assert.True(next.result.Single(result => result.item_id == 2).item_count >= 14);
        Assert.True(next.result.Single(result => result.item_id == 1).item_count >= 14);
        Assert.Single(next.result, result => ItemConfiguration.IsHeroReputation(result.item_id));
        Assert.Empty(state.CanceledOrderItems);
        TestGame.Clear();
    }

    [Fact]
    public void SpecialAndSuperOrdersComeByLevelAndCompletedOrders()
    {
        GameState state = NewGame(5);
        JoinOrdersWindow();
        Assert.Equal(0, OrdersGenerator.GetSpecialOrderModifications().pattern);

        state.itemsHolder.dict[ItemConfiguration.ITEM_EXP].item_count = GameConfiguration.levels.dict[7].exp;
        OrdersGenerator.CheckCount();
        Assert.Equal(new[] { 1, 0, 0, 0, 2 }, state.ordersHolder.list.Select(order => order.pattern));
        UserOrder special = state.getOrdersByPattern(1).Single();
        Assert.Equal(2, special.start_order_id); // order 3 needs order 2 done first
        Assert.Equal(new[] { "101x4", "300x2" }, special.cost.Select(cost => cost.item_id + "x" + cost.item_count));
        Assert.Equal(new[] { "2x120", "1x30", "11x34" }, special.result.Select(result => result.item_id + "x" + result.item_count));
        Assert.Equal(0, OrdersGenerator.GetSpecialOrderModifications().pattern); // one at a time

        state.ordersHolder.delete(special);
        state.completedHeroOrders.Add(2);
        Assert.Equal(3, OrdersGenerator.GetSpecialOrderModifications().start_order_id);
        state.completedHeroOrders.Add(3);
        Assert.Equal(0, OrdersGenerator.GetSpecialOrderModifications().pattern);

        // The super order stands at its own region and pin, once.
        OrdersGenerator.CheckSuperOrders();
        UserOrder super = state.getOrdersByPattern(2).Single();
        Assert.Equal(1, super.start_order_id);
        Assert.Equal(new[] { 1, 0 }, new[] { super.region, super.pin });
        Assert.Equal(new[] { "400x5", "200x5" }, super.cost.Select(cost => cost.item_id + "x" + cost.item_count));
        Assert.Equal(new[] { "2x300", "1x60", "10x50" }, super.result.Select(result => result.item_id + "x" + result.item_count));
        Assert.Equal(new List<int> { 0 }, OrdersGenerator.GetUnlockedRegions());
        Assert.Equal(new List<int> { 0, 1 }, OrdersGenerator.GetUnlockedRegions(true));

        // Its reward opens its region for orders (then the reward's icons need the host's FlyingIcon prefab).
        Transform truck = new GameObject("Truck").transform;
        truck.SetParent(new GameObject("Map").transform);
        Assert.Throws<ArgumentException>(() => state.GetOrderReward(super, truck));
        Assert.Contains(1, state.completedHeroOrders);
        Assert.Equal(new List<int> { 0, 1 }, OrdersGenerator.GetUnlockedRegions());
        TestGame.Clear();
    }

    static string Boxes(UserBoat boat)
    {
        return string.Join(",", boat.cost.Select(box => box.item_id + "x" + box.need_item_count));
    }

    [Fact]
    public void BoatIsLoadedSentUnloadedThenRandomAndABoughtBoatJoins()
    {
        GameState state = NewGame(1);
        BoatsGenerator.CheckBoats();
        UserBoat boat = state.boatsHolder.list.Single();
        Assert.Equal(string.Join(",", GameConfiguration.boatHardCostConfiguration.list.Where(cost => cost.boat_count == 1).Select(cost => cost.item_id + "x" + cost.item_count)), Boxes(boat));
        Assert.Equal(new[] { 1, 0, 1 }, new[] { boat.boat_number, boat.index, state.LastGeneratedBoatId });

        // The Docks window loads each box (its items leave), then sends the boat away.
        state.addWarehouse(400, 1);
        int wheat = state.getItemCount(100);
        foreach (UserBoatCost box in boat.cost)
        {
            bool loaded = false;
            state.TryToBuy(new List<UserBoatCost> { new UserBoatCost { item_id = box.item_id, item_count = box.need_item_count } }, "Boat", boat.id.ToString(), () => loaded = true);
            Assert.True(loaded);
            box.item_count = box.need_item_count;
        }
        Assert.Equal(wheat - 4, state.getItemCount(100));
        Assert.Equal(0, state.getItemCount(400));
        boat.start_time = Helpers.GetCurrentTime() - GameConfiguration.levels.dict[1].boat_send_time;
        boat.finish_time = Helpers.GetCurrentTime();
        Assert.Equal(0, BoatsGenerator.GetBoatsCountBySlots()[3]);

        // It arrives with the first boat's reward; unloading it brings a random boat to the same pier.
        BoatsGenerator.GenerateBoatReward(boat);
        Assert.Equal(string.Join(",", GameConfiguration.boatHardRewardConfiguration.list.Where(reward => reward.boat_num == 1).Select(reward => reward.item_id + "x" + reward.item_count)),
            string.Join(",", boat.result.Select(reward => reward.item_id + "x" + reward.item_count)));
        int gold = state.getItemCount(2);
        state.TryToCollect(boat.result, "Boat", boat.id, () => {
            state.AddItems(boat.result, "Boat", boat.id);
            state.boatsHolder.delete(boat);
            BoatsGenerator.CheckBoats();
        }, false);
        Assert.Equal(gold + 50, state.getItemCount(2));

        UserBoat random = state.boatsHolder.list.Single();
        Assert.Equal(new[] { 2, 0, 2 }, new[] { random.boat_number, random.index, state.LastGeneratedBoatId });
        Assert.InRange(random.cost.Count, 3, 5);
        List<int> fittable = GeneratorItem.PrepareFittableItems(GeneratorItem.PRIORITY_BOATS).Select(item => item.itemConfiguration.id).ToList();
        Assert.All(random.cost, box => Assert.Contains(box.item_id, fittable));
        Assert.All(random.cost, box => Assert.True(box.need_item_count >= 1 && box.item_count == 0));
        Assert.Same(random.cost, state.LastBoatCost);

        // A random boat's reward: a box of building materials for each box loaded.
        BoatsGenerator.GenerateBoatReward(random);
        Assert.Equal(random.cost.Count, random.result.Count);
        Assert.All(random.result, reward => Assert.Equal(ItemConfiguration.ITEM_TYPE_FOR_BUILD, GameConfiguration.GetItem(reward.item_id).item_type));

        // Buying the second pier (new_boat_cost_10) brings a boat there.
        NewBoatCostConfiguration price = GameConfiguration.newBoatCostConfiguration.dict[2];
        state.addWarehouse(price.item_id, price.item_count - state.getItemCount(price.item_id));
        state.TryToBuy(new List<ItemWithCount> { new ItemWithCount { item_id = price.item_id, item_count = price.item_count } }, "Boat", "-1", () => {
            state.BoughtBoats++;
            BoatsGenerator.CheckBoats();
        });
        Assert.Equal(0, state.getItemCount(price.item_id));
        Assert.Equal(new[] { 0, 1 }, state.boatsHolder.list.Select(b => b.index));
        TestGame.Clear();
    }

    [Fact]
    public void SeedBoxesOfAWaitingBoatMakeANewBoatAskFewerSeeds()
    {
        int level = 11;
        GameState state = NewGame(level);
        BoatsGenerator.CheckBoats(); // the first boat waits at its pier with two boxes of wheat
        Assert.Equal(2, state.boatsHolder.list[0].cost.Count(box => box.item_id == 100));
        state.BoughtBoats = 2;

        for (int i = 0; i < 40; i++)
        {
            BoatsGenerator.CheckBoats();
            UserBoat boat = state.boatsHolder.list.Last();
            foreach (UserBoatCost box in boat.cost)
            {
                ItemConfiguration item = GameConfiguration.GetItem(box.item_id);
                if (item.item_building_type == ItemConfiguration.ITEM_BUILDING_TYPE_PLANT)
                {
                    // at most the share of the fields a medium box takes, less a fifth for each waiting seed box
                    float fields = (0.5f + 0.5f * (level - 5) / 5f) * item.seed_f * 0.75f * Mathf.Pow(0.8f, 2);
                    Assert.True(box.need_item_count <= Mathf.RoundToInt(fields * GameConfiguration.levels.dict[level].max_beds), Boxes(boat));
                }
            }
            state.boatsHolder.delete(boat);
        }
        TestGame.Clear();
    }

    [Fact]
    public void FriendsHelpWithABoatBoxGoesThroughTheServer()
    {
        GameState state = NewGame(7);
        BoatsGenerator.CheckBoats();
        UserBoat boat = state.boatsHolder.list[0];
        string me = GameManager.instance.saveHolder.UserDBId.ToString();
        Func<string, string, string, string> asFriend = (action, key, value) => TestServer.Data.Answer(new Dictionary<string, string> {
            { "device", "orders-tests-friend" }, { "action", action }, { key, value }, { "object_type", "boat" }, { "object_id", boat.id.ToString() }, { "object_sub_id", "1" } });
        string friend = new JSONObject(asFriend("pick_save", "user", "")).GetField("id").i.ToString();

        // The Docks window asks help for box 2; the friend loads it on their visit.
        bool asked = false;
        GameManager.instance.ServerActions.RequestHelp("boat", boat.id.ToString(), "1", handler => asked = true);
        Assert.True(TestGame.RunUntil(() => asked));
        Assert.Contains("\"in_user_id\":" + me, asFriend("get_help_requests", "user_ids", me));
        asFriend("help_user", "friend_id", me);

        // The owner's game finds the help, and the box's tap accepts it.
        Func<JSONObject, bool> box = request => request["help_type"].str == "boat" && request["help_id"].i == boat.id && request["help_sub_id"].i == 1;
        GameManager.instance.GetHelpRequests();
        Assert.True(TestGame.RunUntil(() => GameManager.instance.helpsToMe.Any(box)));
        JSONObject help = GameManager.instance.helpsToMe.Single(box);
        Assert.Equal(friend, help["out_user_id"].i.ToString());
        bool accepted = false;
        GameManager.instance.ServerActions.AcceptHelp(help["id"].i.ToString(), "boat", boat.id.ToString(), "1", handler => accepted = true);
        Assert.True(TestGame.RunUntil(() => accepted));
        Assert.Equal(1, new JSONObject(asFriend("get_help_requests", "user_ids", "")).GetField("help_rewards").list.Single(box)["accepted"].i);
        TestGame.Clear();
    }

    [Fact]
    public void UfoIsGeneratedLoadedAndPaysEachFullyLoadedLaneOffline()
    {
        GameState state = NewGame(10);
        UFOGenerator.CheckEvents();
        UserUfo ufo = state.userEvents.list.Single().ufos.Single();
        Assert.Equal((int)UFOGenerator.UfoStayTime, ufo.finish_time - ufo.start_time);

        // Three lanes asking the same items, fittable for UFOs; gold, energy and a token per lane (no gold on the third).
        List<int> fittable = GeneratorItem.PrepareFittableItems(GeneratorItem.PRIORITY_UFO).Select(item => item.itemConfiguration.id).ToList();
        List<UserUfoCost> lane = ufo.cost.Where(box => box.index == 0).ToList();
        Assert.Equal(2, lane.Count);
        Assert.All(lane, box => Assert.Contains(box.item_id, fittable));
        for (int i = 1; i < 3; i++)
            Assert.Equal(lane.Select(box => box.item_id + "x" + box.item_count), ufo.cost.Where(box => box.index == i).Select(box => box.item_id + "x" + box.item_count));
        int money = Mathf.FloorToInt(0.6f * lane.Sum(box => GameConfiguration.GetItem(box.item_id).orders_money * box.item_count));
        Assert.Equal(new[] { money, money * 2 }, ufo.result.Where(reward => reward.item_id == 2).Select(reward => reward.item_count));
        for (int i = 0; i < 3; i++)
            Assert.Equal(Convert.ToInt32(GameConfiguration.GetCustomVariable("event_ufo_energy_" + (i + 1))), ufo.result.Single(reward => reward.index == i && reward.item_id == 8).item_count);

        // The Event window loads the first and the third lane.
        foreach (UserUfoCost box in ufo.cost.Where(box => box.index != 1))
        {
            state.addWarehouse(box.item_id, box.item_count);
            bool loaded = false;
            state.TryToBuy(new List<UserUfoCost> { box }, "EventWindow", "0", () => loaded = true);
            Assert.True(loaded);
            box.item_count_loaded = box.item_count;
        }

        // The UFO leaves while the game is away: the next one comes, and the loaded lanes pay (the third with a random extra).
        ufo.finish_time = ufo.cooldown_end_time = Helpers.GetCurrentTime() - 1;
        GameObject orders = JoinOrdersWindow();
        orders.SetActive(true); // a window is open: the rewards' window waits in the queue
        UFOGenerator.CheckEvents();
        Assert.Equal(2, state.userEvents.list.Single().ufos.Count);
        Assert.Equal(0, state.UFOsSkipped); // it was loaded, not missed
        object queued = ((IList)GuiField("_windowsQueue")).Cast<object>().Single();
        Assert.Equal("EventFinishWindow", queued.GetType().GetField("Name").GetValue(queued));
        var payload = (KeyValuePair<List<ItemWithCount>, UserEvent>)queued.GetType().GetField("Payload").GetValue(queued);
        Dictionary<int, int> paid = payload.Key.ToDictionary(item => item.item_id, item => item.item_count);
        Dictionary<int, int> lanes = ufo.result.Where(reward => reward.index != 1).GroupBy(reward => reward.item_id).ToDictionary(group => group.Key, group => group.Sum(reward => reward.item_count));
        Assert.All(lanes, reward => Assert.True(paid[reward.Key] >= reward.Value, reward.Key + "x" + paid[reward.Key]));
        Assert.Equal(lanes[8], paid[8]); // no energy of the second lane

        // The Orders window closes, the rewards' window shows them; taken, they are paid once and not queued again.
        EventFinishWindow finish = TestGame.JoinWindow<EventFinishWindow>("EventFinishWindow",
            ("Items/Item/Icon", typeof(Image)), ("Items/Item/Count", typeof(Text)));
        TestGame.ItemIcons();
        Dictionary<int, int> counts = paid.ToDictionary(item => item.Key, item => state.getItemCount(item.Key));
        orders.GetComponent<Window>().closeWindow(true);
        Assert.True(finish.gameObject.activeSelf);
        Assert.Equal(paid.Select(item => item.Value.ToString()), finish.GetComponentsInChildren<Text>().Select(text => text.text));
        finish.TakeRewards();
        UFOGenerator.CheckOfflineRewards();
        Assert.All(paid, item => Assert.Equal(counts[item.Key] + item.Value, state.getItemCount(item.Key)));
        Assert.False(GameManager.instance.GUI.IsWindowQueuedOrShown("EventFinishWindow"));

        // The event ends: its window comes with nothing more to pay, once.
        UserEvent userEvent = state.userEvents.list.Single();
        userEvent.end_time = Helpers.GetCurrentTime();
        UFOGenerator.CheckOfflineRewards();
        Assert.True(finish.gameObject.activeSelf);
        finish.TakeRewards();
        UFOGenerator.CheckOfflineRewards();
        Assert.True(userEvent.all_rewards_taken);
        Assert.False(GameManager.instance.GUI.IsWindowQueuedOrShown("EventFinishWindow"));
        Assert.All(paid, item => Assert.Equal(counts[item.Key] + item.Value, state.getItemCount(item.Key)));
        TestGame.Clear();
    }
}
