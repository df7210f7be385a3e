// Chests, lottery, ads, bank purchases, special offers and actions on a started game, with the ad and billing stand-ins.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ChartboostSDK;
using FyberPlugin;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;
using static TestGame;

public class ShopTests
{
    const int Crystals = 3, Tickets = 5;

    static GameState Start()
    {
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "superfarm-shop-tests", Guid.NewGuid().ToString("N"));
        TestServer.Ask("delete_save");
        return TestGame.Boot();
    }

    // The game again from its local save, as the next start of the program.
    static GameState Restart(GameState state)
    {
        DataSaver.Save(state, GameState.SAVE_NAME, true);
        return TestGame.Boot();
    }

    static void SetLevel(GameState state, int level)
    {
        state.itemsHolder.dict[ItemConfiguration.ITEM_EXP].item_count = GameConfiguration.levels.dict[level].exp;
        Assert.Equal(level, state.getUserLevel());
    }

    // The map's bubble (FlyingChest), with the waypoints it flies along.
    static FlyingChest Bubble()
    {
        GameObject map = new GameObject("Map");
        GameObject bubble = Part(map, "FlyingChest");
        bubble.SetActive(false);
        FlyingChest flyingChest = bubble.AddComponent<FlyingChest>();
        flyingChest.Waypoints = new List<GameObject> { Part(map, "Waypoint1"), Part(map, "Waypoint2") };
        flyingChest.Waypoints[1].transform.localPosition = new Vector3(300, 100, 0);
        bubble.SetActive(true);
        return flyingChest;
    }

    [Fact]
    public void DailyChestComesOnceADay()
    {
        GameState state = Start();

        // A new farm gets its first chest: three crystals, free. The bubble flies with it.
        UserChest first = Assert.Single(state.heroChests.list);
        Assert.Equal(new[] { Crystals, 3 }, new[] { first.item_id, first.item_count });
        Assert.False(first.hard_paid);
        FlyingChest bubble = Bubble();
        Assert.True(TestGame.RunUntil(() => bubble.transform.localPosition.x > 0));

        // Not opened yet: the next start brings no other chest.
        state = Restart(state);
        first = Assert.Single(state.heroChests.list);

        // Opened today (as ChestWindow.TakeChestReward records it): none more today...
        first.is_taken = true;
        state.LastChestDay = Helpers.GetTodayUnixTime();
        state.LastChestTime = Helpers.GetCurrentTime();
        state = Restart(state);
        Assert.Single(state.heroChests.list);
        bubble = Bubble();
        Assert.True(TestGame.RunUntil(() => bubble == null)); // no chest, no bubble

        // ...the next day, the second: five crystals, to be opened for crystals.
        state.LastChestDay -= 86400;
        state.LastChestTime -= 86400;
        state = Restart(state);
        Assert.Equal(2, state.heroChests.list.Count);
        UserChest second = state.heroChests.list[1];
        Assert.Equal(new[] { Crystals, 5 }, new[] { second.item_id, second.item_count });
        Assert.True(second.hard_paid);
        TestGame.Clear();
    }

    [Fact]
    public void LotteryTicketsOpenTheChestsAndThePrizeIsTaken()
    {
        GameState state = Start();
        int tickets = state.getItemCount(Tickets);
        state.AddItems(new List<ItemWithCount> { new ItemWithCount { item_id = Tickets, item_count = LotteryBuilding.SPIN_PRICE } }, "Test");

        // The Lottery window's prefab, as far as LotteryWindow reads it.
        GameObject window = new GameObject("Lottery");
        Part<Animator>(window, "Back/Curtains");
        Part<Text>(window, "Header/LotteryTicketsCounter/Text");
        for (int i = 1; i <= 9; i++)
        {
            Part<Animator>(window, "Back/Chests/LotteryChest" + i).gameObject.AddComponent<Button>();
            Part<SkeletonGraphic>(window, "Back/Chests/LotteryChest" + i + "/SkeletonGraphic (Lottery_chest)");
            Part(window, "Back/Chests/LotteryChest" + i + "/Shining");
            Part(window, "Back/Chests/LotteryChest" + i + "/Icon");
        }
        Part(window, "Back/PlayAgainButton");
        Part<Text>(window, "Back/PlayButton/Count");
        Part(window, "TapCatcher");
        LotteryWindow lottery = window.AddComponent<LotteryWindow>();

        // The play button takes the tickets and fills nine chests: the prize first, then the others.
        lottery.OpenCurtains();
        Assert.Equal(tickets, state.getItemCount(Tickets));
        Assert.True(state.LotteryPayed);
        List<int> contents = state.LotteryChests.Select(chest => chest.item_id).ToList();
        Assert.Equal(9, contents.Count);
        Assert.Equal(new[] { 1, 2, 1 }, new[] { 8, Crystals, 2 }.Select(id => contents.Count(item => item == id)));

        // A tap on a chest takes the prize, once.
        ItemWithCount prize = state.LotteryChests[0];
        int count = state.getItemCount(prize.item_id);
        Button[] chests = window.GetComponentsInChildren<Button>();
        // the prize's icon is the AnimNewIcon prefab, the Unity host's: the step stops there
        Assert.Throws<ArgumentException>(() => chests[4].onClick.Invoke());
        chests[5].onClick.Invoke();
        Assert.Equal(count + prize.item_count, state.getItemCount(prize.item_id));
        Assert.False(state.LotteryPayed);

        UnityEngine.Object.Destroy(window);
        TestGame.Clear();
    }

    [Fact]
    public void ABuildingBoughtInTheShopIsPaidOnceWhenItsPlacingIsConfirmed()
    {
        GameState state = Start();
        GameManager game = GameManager.instance;
        // The Shop window's prefab, as far as ShopWindow reads it: counters, tabs, the example panels it copies for each building.
        var parts = new List<(string, Type)> { ("MoneyCounters/CoinsCounter/Text", typeof(Text)), ("MoneyCounters/CrystalsCounter/Text", typeof(Text)),
            ("ScrollView", typeof(RectTransform)), ("ScrollView", typeof(ScrollRect)), ("ScrollView/ScrollbarHorizontal", null) };
        for (int i = 1; i <= 5; i++)
            parts.AddRange(new[] { ("ShopTab" + i, typeof(Button)), ("ShopTab" + i, typeof(Image)), ("ShopTab" + i + "/Image", typeof(Image)), ("ShopTab" + i + "/Text", null), ("ShopTab" + i + "/Indicator", null) });
        foreach (string panel in new[] { "ItemPanelNormal", "ItemPanelNormalNoMoney", "ItemPanelRestricted", "ItemPanelLocked" })
            foreach ((string path, Type component) in new[] { ("", typeof(Button)), ("/BuildingName", typeof(Text)), ("/Image", typeof(Image)), ("/Image/BuildingCount", typeof(Text)),
                                                              ("/Restriction", typeof(Text)), ("/PricePanel/Price", typeof(Text)), ("/PricePanel/Icon", typeof(Image)) })
                parts.Add(("ScrollView/Viewport/Content/" + panel + path, component));
        ShopWindow shop = JoinWindow<ShopWindow>("ShopWindow", parts.ToArray());
        // The GameManager prefab's AdviceManager and Sprites, the scene's camera.
        game.AdviceManager = game.gameObject.AddComponent<AdviceManager>();
        var images = (Dictionary<string, Sprite>)typeof(GameManager).GetField("_images", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);
        foreach (string icon in GameConfiguration.buildings.list.Select(building => building.IconName).Concat(GameConfiguration.items.list.Select(item => item.IconName)).Concat(new[] { "arrow_move", "ic_gold" }))
            images[icon] = Resources.Load<Sprite>(icon);
        Camera camera = new GameObject("Main Camera").AddComponent<Camera>();

        // The map (not started, with no buildings placed), the bakery's prefab, MainGUI's modes.
        GameObject background = new GameObject("Background");
        background.SetActive(false);
        game.background = background.AddComponent<BackgroundController>();
        game.background.gridLayer = Part<GridController>(background, "Grid").gameObject;
        game.background.girl = Part<Girl>(background, "Girl");
        game.location = new LocationController();
        game.location.fillBlockCells();
        game.buildings["fc_1"] = EngineLoop.CreatePrefab("fc_1");
        game.buildings["fc_1"].AddComponent<Building>();
        Part(game.buildings["fc_1"], "LeftCorner");
        NormalMode();
        game.GUI.editStartMode = Part(game.GUI.gameObject, "EditStartMode");
        EditModeGUI editMode = game.GUI.editMode = Part<EditModeGUI>(game.GUI.gameObject, "EditMode");
        editMode.buttonSave = Part<Button>(editMode.gameObject, "Save");
        editMode.buttonRotate = Part<Button>(editMode.gameObject, "Rotate");
        editMode.buttonHide = Part<Button>(editMode.gameObject, "Hide");
        editMode.buttonCancel = Part<Button>(editMode.gameObject, "Cancel");
        editMode.buttonEnd = Part<Button>(editMode.gameObject, "End");
        editMode.nameLabel = Part<Text>(editMode.gameObject, "Name");
        editMode.selectBuildingText = Part<Text>(editMode.gameObject, "Select");
        editMode.priceImage = Part<Image>(editMode.gameObject, "Price/Image");
        editMode.priceLabel = Part<Text>(editMode.gameObject, "Price/Text");
        editMode.price = Part(editMode.gameObject, "Price");

        // The factories tab's bakery panel (no "new" labels): the price is checked, the placing starts, nothing is taken.
        state.UnwatchedBuildingGroupTypes.Clear();
        game.GUI.showWindow("ShopWindow", ShopWindow.TabIndexFactories);
        int gold = state.getItemCount(ItemConfiguration.ITEM_MONEY);
        shop.transform.Find("ScrollView/Viewport/Content/fc_1").GetComponent<Button>().onClick.Invoke();
        UserBuilding bakery = game.background.currentlySelected.userBuilding;
        Assert.Equal(gold, state.getItemCount(ItemConfiguration.ITEM_MONEY));

        // The placing confirmed (the edit mode's save button, MainGUI.ApplyBuilding): the price is taken, once.
        // the flying price is the DecreasingIcon prefab, the Unity host's: the step stops there
        Assert.Throws<ArgumentException>(() => editMode.buttonSave.onClick.Invoke());
        Assert.Equal(gold - GameConfiguration.GetBuildingCost(bakery.building_id).Single().item_count, state.getItemCount(ItemConfiguration.ITEM_MONEY));
        UnityEngine.Object.Destroy(background);
        UnityEngine.Object.Destroy(camera.gameObject);
        TestGame.Clear();
    }

    // MainGUI's NormalModeGUI, as far as its action badge reads it.
    static NormalModeGUI NormalMode()
    {
        GameObject normalMode = new GameObject("NormalModeGUI");
        Part<Text>(normalMode, "Actions/Cascade/Image/Text");
        Part<Text>(normalMode, "Actions/Cascade/TextProfitCount");
        normalMode.transform.SetParent(GameManager.instance.GUI.transform, false);
        return GameManager.instance.GUI.normalMode = normalMode.AddComponent<NormalModeGUI>();
    }

    [Fact]
    public void BankStartsUnpaidAndGrantsAPaidPackOnceForTheLevel()
    {
        GameState state = Start();
        GameManager game = GameManager.instance;
        NormalMode();
        state.ActivateSubscription(GameConfiguration.subscriptionConfiguration.list[0].stringId); // from an earlier session

        game.InitializePurchasing();
        Assert.True(game.purchaseInitialized);
        Assert.Equal(GameConfiguration.itemPackConfiguration.list.Count + GameConfiguration.subscriptionConfiguration.list.Count, game.StoreController.products.all.Length);
        Assert.All(game.StoreController.products.all, product => Assert.False(product.hasReceipt));
        Assert.False(state.HasActiveSubscriptions()); // no receipt in the store

        // A special offer pack; its results for higher levels are not for this player.
        ItemPackConfiguration pack = GameConfiguration.itemPackConfiguration.list.First(itemPack => itemPack.IsSpecialOffer);
        List<ItemPackResultConfiguration> results = GameConfiguration.itemPackResultConfiguration.list.Where(result => result.item_pack_id == pack.id).ToList();
        ItemPackResultConfiguration higher = new ItemPackResultConfiguration { item_pack_id = pack.id, item_id = 2, item_count = 1000, min_user_level = state.getUserLevel() + 1, max_user_level = 100 };
        GameConfiguration.itemPackResultConfiguration.list.Add(higher);
        Dictionary<int, int> counts = GameConfiguration.items.list.ToDictionary(item => item.id, item => state.getItemCount(item.id));

        // Unpaid, the purchase fails and nothing is granted.
        game.StoreController.InitiatePurchase(pack.id.ToString());
        Assert.All(counts, item => Assert.Equal(item.Value, state.getItemCount(item.Key)));
        Assert.False(pack.IsBought);

        // Paid (the test's own call to the store), its receipt passes the validator and the results come once.
        StoreStandIn.MarkPaidForTest(pack.id.ToString());
        // the flying icons are the FlyingIcon prefab, the Unity host's: the step stops there
        Assert.Throws<ArgumentException>(() => game.StoreController.InitiatePurchase(pack.id.ToString()));
        Assert.True(pack.IsBought);
        Assert.All(counts, item => Assert.Equal(item.Value + results.Where(result => result.item_id == item.Key).Sum(result => result.item_count), state.getItemCount(item.Key)));
        GameConfiguration.itemPackResultConfiguration.list.Remove(higher);
        TestGame.Clear();
    }

    // The map's ads chest, which flies while a video can be watched.
    static AdsChest AdsChestOnTheMap()
    {
        GameObject adsChest = new GameObject("AdsChest");
        adsChest.transform.SetParent(GameManager.instance.GUI.transform, false);
        GameManager.instance.GUI.AdsChest = adsChest;
        return adsChest.AddComponent<AdsChest>();
    }

    [Fact]
    public void NoVideoBeforeTheGameAsksForOneSoNothingIsGranted()
    {
        GameState state = Start();
        SetLevel(state, 8); // past ads_conditions' min_level and the craft speed-up's level
        AdsChest adsChest = AdsChestOnTheMap();

        // The ad services have no video until the game asks for one: the ads chest does not fly, nothing can be watched.
        AdsChest.CheckConditions();
        Assert.False(adsChest.IsFlying);
        Assert.False(AdsHelpers.HasVideoToPlay());
        Assert.False(AdsHelpers.CanAccelerateCraft());

        // A window's "watch" button plays nothing: no reward, no ad counted.
        Dictionary<int, int> counts = GameConfiguration.items.list.ToDictionary(item => item.id, item => state.getItemCount(item.id));
        int videoNumber = state.adVideoNumber;
        bool rewarded = false;
        AdsHelpers.PlayVideo(() => rewarded = true);
        for (int frame = 0; frame < 30; frame++)
            EngineLoop.RunFrame(1f / 30f);
        Assert.False(rewarded);
        Assert.All(counts, item => Assert.Equal(item.Value, state.getItemCount(item.Key)));
        Assert.Equal(new[] { videoNumber, 0, 0 }, new[] { state.adVideoNumber, state.AdsDailyCount, state.AdsHourlyCount });
        TestGame.Clear();
    }

    // The craft panel as the host's prefab holds it (a card for each state of a slot), open on a bakery crafting bread.
    static CraftPanel CraftPanelOnABakery(out UserCraft bread)
    {
        GameObject panel = new GameObject("CraftPanel");
        foreach (string path in new[] { "CraftReady", "CraftPaused", "CraftEmpty", "CraftBuyLocked", "CraftBuy/VideoAd", "CraftActive/ActionsPanel/Divider",
                                        "CraftActive/GreenButton/ButtonTexts/Count" })
            Part(panel, path);
        Part<Text>(panel, "CraftBuy/Buy/Text");
        foreach (string path in new[] { "CraftBuy", "CraftActive", "CraftActive/ActionsPanel/GreenButton", "CraftActive/ActionsPanel/GreenButtonAd", "CraftActive/ActionsPanel/CancelButton" })
            Part<Button>(panel, path);
        Part<Text>(panel, "CraftActive/ActionsPanel/GreenButton/Count");
        Part<Text>(panel, "CraftActive/ActionsPanel/GreenButton/Text").gameObject.AddComponent<SmartLocalization.Editor.LocalizedText>();
        Part<Image>(panel, "CraftActive/ActionsPanel/GreenButton/Image");
        Part<Image>(panel, "CraftActive/Image");
        Part<Text>(panel, "CraftActive/CraftCounter/Text").gameObject.AddComponent<CountdownTimer>();
        Part(panel, "CraftActive").AddComponent<CraftCard>();

        GameObject bakery = new GameObject("bakery");
        bakery.SetActive(false); // the map's building: its objects are the host's prefab
        CraftPanel craftPanel = panel.AddComponent<CraftPanel>();
        craftPanel.Building = bakery.AddComponent<CraftBuilding>();
        craftPanel.Building.userBuilding = new UserBuilding(GameConfiguration.buildings.list.First(building => building.type == BuildingConfiguration.BUILDING_TYPE_FACTORY));
        bread = new UserCraft { recipe_id = GameConfiguration.recipeBuildingConfiguration.list.First(recipe => recipe.building_group_type == craftPanel.Building.userBuilding.configuration.group_type).recipe_id,
                                start_time = Helpers.GetCurrentTime(), finish_time = Helpers.GetCurrentTime() + 3600 };
        craftPanel.Building.userBuilding.crafts.Add(bread);
        string icon = GameConfiguration.GetItem(bread.recipe_id).IconName; // the GameManager prefab's Sprites hold the icons
        ((Dictionary<string, Sprite>)typeof(GameManager).GetField("_images", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GameManager.instance))[icon] = Resources.Load<Sprite>(icon);
        craftPanel.RedrawContents();
        return craftPanel;
    }

    [Fact]
    public void AdWatchedForACraftSpeedUpCountsTowardTheDailyAndHourlyLimitsWhichThenRefuse()
    {
        GameState state = Start();
        Assert.True(TestGame.RunUntil(() => new JSONObject(TestServer.Ask("pick_save"))["save"].str != "")); // the start's save has gone
        SetLevel(state, 8);
        AdsChest adsChest = AdsChestOnTheMap();
        AdsConditionsConfiguration limits = GameConfiguration.adsConditions.list[0];
        int today = Helpers.GetTodayUnixTime(), hour = Helpers.GetCurrentHourUnixTime();
        state.AdsLastDay = today;
        state.AdsLastHour = hour;
        state.AdsDailyCount = limits.daily_count - limits.craft_count_for_period; // earlier videos today and this hour
        state.AdsHourlyCount = limits.hourly_count - limits.craft_count_for_period;

        // The game asks the ad services for videos, as GameManager.OnReady does: then the ads chest flies.
        RewardedVideoRequester.Create().NotifyUserOnCompletion(false).WithVirtualCurrencyRequester(VirtualCurrencyRequester.Create().NotifyUserOnReward(false)).Request();
        Chartboost.cacheRewardedVideo(CBLocation.locationFromName("CrossPromo"));
        Chartboost.cacheRewardedVideo(CBLocation.Default);
        Assert.True(adsChest.IsFlying);

        // Each video (Fyber's, then Chartboost's) plays to its end and takes half the craft's time left off.
        UserCraft bread;
        CraftPanel panel = CraftPanelOnABakery(out bread);
        for (int video = 1; video <= limits.craft_count_for_period; video++)
        {
            Button watch = panel.GetComponentInChildren<CraftCard>().finishForAdButton;
            Assert.True(watch.gameObject.activeSelf);
            int left = bread.finish_time - Helpers.GetCurrentTime();
            watch.onClick.Invoke();
            Assert.InRange(bread.finish_time - Helpers.GetCurrentTime(), left / 2 - 1, left / 2 + 1);
            Assert.Equal(video, state.craftForAdCount);
            EngineLoop.RunFrame(1f / 30f);
        }

        // Counted: no more craft speed-ups for 15 minutes, no more videos this hour or today.
        Assert.False(panel.GetComponentInChildren<CraftCard>().finishForAdButton.gameObject.activeSelf);
        Assert.Equal(new[] { limits.daily_count, limits.hourly_count }, new[] { state.AdsDailyCount, state.AdsHourlyCount });
        Assert.False(AdsHelpers.HasVideoToPlay());

        // The next hour the hourly count starts again, but today's limit still refuses; the next day both start again.
        state.AdsLastHour -= 3600;
        Assert.False(AdsHelpers.HasVideoToPlay());
        Assert.Equal(new[] { limits.daily_count, 0 }, new[] { state.AdsDailyCount, state.AdsHourlyCount });
        state.AdsLastDay -= 86400;
        Assert.True(AdsHelpers.HasVideoToPlay());
        Assert.Equal(new[] { today, hour, 0, 0 }, new[] { state.AdsLastDay, state.AdsLastHour, state.AdsDailyCount, state.AdsHourlyCount });

        // The game cached Chartboost's two locations once: its later turns (the default's, then CrossPromo's again) play too.
        int rewarded = 0;
        for (int turn = 1; turn <= 2; turn++)
        {
            state.adVideoNumber = 2;
            AdsHelpers.PlayVideo(() => rewarded++);
            EngineLoop.RunFrame(1f / 30f);
            Assert.Equal(turn, rewarded);
        }

        // A turn of Fyber's with no Fyber video at hand goes to Chartboost's.
        GameManager.instance.FyberVideo = null;
        state.adVideoNumber = 1;
        AdsHelpers.PlayVideo(() => rewarded++);
        EngineLoop.RunFrame(1f / 30f);
        Assert.Equal(3, rewarded);

        // craft speed-ups for an ad are counted per 15 minutes
        state.craftForAdTime = Helpers.GetCurrentTime() - 901;
        Assert.True(AdsHelpers.CanAccelerateCraft());
        Assert.Equal(0, state.craftForAdCount);
        UnityEngine.Object.Destroy(panel.gameObject);
        TestGame.Clear();
    }

    [Fact]
    public void SpecialOffersComeOncePerTimeSpecialByLevel()
    {
        GameState state = Start();
        GameManager game = GameManager.instance;
        int period = Convert.ToInt32(GameConfiguration.GetCustomVariable("time_special"));

        // The first offer is of type 5, the other two of two of the types 6 to 8.
        game.GenerateSpecialOffers();
        List<ItemPackConfiguration> offers = state.specialOffers;
        Assert.Equal(5, offers[0].action_type);
        Assert.Equal(2, offers.Skip(1).Select(offer => offer.action_type).Where(type => type >= 6 && type <= 8).Distinct().Count());
        Assert.Equal(state.specialOfferGenerateTime + period, game.NextSpecialOffersTime);

        // Within time_special they stay, bought or not...
        state.boughtSpecialOffers.Add(offers[1].id);
        game.GenerateSpecialOffers();
        Assert.Same(offers, state.specialOffers);
        Assert.True(offers[1].IsBought);

        // ...after it, new ones come, none bought.
        state.specialOfferGenerateTime -= period + 1;
        game.GenerateSpecialOffers();
        Assert.NotSame(offers, state.specialOffers);
        Assert.Empty(state.boughtSpecialOffers);

        // The mine offer (type 9) comes from level 15.
        foreach (int level in new[] { 14, 15 })
        {
            SetLevel(state, level);
            HashSet<int> types = new HashSet<int>();
            for (int i = 0; i < 40; i++)
            {
                state.specialOfferGenerateTime -= period + 1;
                game.GenerateSpecialOffers();
                types.UnionWith(state.specialOffers.Select(offer => offer.action_type));
            }
            Assert.Equal(level >= 15, types.Contains(9));
        }
        TestGame.Clear();
    }

    [Fact]
    public void ActionsFollowOneAnotherFromTheirLevel()
    {
        GameState state = Start();
        GameObject badge = NormalMode().transform.Find("Actions/Cascade").gameObject;

        // Below the level of action_restrictions there is none.
        GameManager.instance.GUI.CheckActions();
        Assert.Empty(state.actionsHolder.list);
        Assert.False(badge.activeSelf);

        // From it, a starting action (type 2) runs and shows on the badge, alone while it runs.
        SetLevel(state, GameConfiguration.actionRestrictionConfiguration.list.Max(restriction => restriction.condition_value));
        GameManager.instance.GUI.CheckActions();
        GameManager.instance.GUI.CheckActions();
        UserAction first = Assert.Single(state.actionsHolder.list);
        ItemPackConfiguration firstPack = GameConfiguration.itemPackConfiguration.dict[first.action_id];
        Assert.Equal(2, firstPack.action_type);
        Assert.True(badge.activeSelf);
        Assert.Equal(GameConfiguration.GetItemPackResultForAction(first.action_id).ProfitString, badge.transform.Find("TextProfitCount").GetComponent<Text>().text);

        // Over with its cooldown and not bought: the next one of a lower priority, down to the pop-up action (type 4),
        // which comes again while it is not bought.
        Action<UserAction> over = action => action.finish_time = action.new_finish_time = Helpers.GetCurrentTime() - 1;
        over(first);
        GameManager.instance.GUI.CheckActions();
        UserAction second = state.actionsHolder.list.Last();
        ItemPackConfiguration secondPack = GameConfiguration.itemPackConfiguration.dict[second.action_id];
        Assert.True(secondPack.action_type >= firstPack.action_type && secondPack.priority < firstPack.priority);
        over(second);
        GameManager.instance.GUI.CheckActions();
        UserAction popUp = state.actionsHolder.list.Last();
        Assert.Equal(4, GameConfiguration.itemPackConfiguration.dict[popUp.action_id].action_type);
        Assert.True(badge.activeSelf);
        over(popUp);
        GameManager.instance.GUI.CheckActions();
        Assert.Equal(popUp.action_id, state.actionsHolder.list.Last().action_id);

        // Bought (as ProcessPurchase marks it): a starting action again.
        state.actionsHolder.list.Last().get = 1;
        over(state.actionsHolder.list.Last());
        GameManager.instance.GUI.CheckActions();
        Assert.Equal(first.action_id, state.actionsHolder.list.Last().action_id);
        Assert.Equal(5, state.actionsHolder.list.Count);
        TestGame.Clear();
    }
}
