// The farm's jobs through the game's own code: crops and trees, animals, buildings and crafting, land, the mine, the dungeon.
// The building scripts live on prefabs the Unity host makes; a test puts the script on an object as the prefab would.
// Their taps and swipes open the host's panels and windows and fly icons (FlyingIcon/DecreasingIcon prefabs): a test
// takes the steps that those callbacks take.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static TestGame;

public class FarmTests
{
    // A new game, with the map that the scene's BackgroundController fills from userLocation.json.
    static GameState Start()
    {
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "superfarm-farm-tests", System.Guid.NewGuid().ToString());
        TestServer.Ask("delete_save");
        GameState state = TestGame.Boot();
        GameManager.instance.location = new LocationController();
        GameManager.instance.location.fillBlockCells();
        return state;
    }

    // The script on its object, kept inactive: the test drives it, not the frames.
    static T Place<T>(UserBuilding userBuilding) where T : Building
    {
        GameObject buildingObject = new GameObject(userBuilding.id + " " + userBuilding.configuration.image);
        buildingObject.SetActive(false);
        T building = buildingObject.AddComponent<T>();
        building.userBuilding = userBuilding;
        GameManager.instance.location.PlacedBuildings[userBuilding] = building;
        return building;
    }

    static UserBuilding Add(GameState state, int buildingId)
    {
        UserBuilding userBuilding = new UserBuilding(GameConfiguration.GetBuilding(buildingId));
        state.buildingsHolder.add(userBuilding);
        return userBuilding;
    }

    [Fact]
    public void CropsTreesAndTrashCostGrowAndGiveTheirRewards()
    {
        GameState state = Start();
        state.CompletedTutorials.Add("Tutorial_01");

        // a seed is paid for, grows for its grow_time, then its harvest goes into the warehouse
        BedBuilding bed = Place<BedBuilding>(state.buildingsHolder.list.First(b => b.configuration.type == BuildingConfiguration.BUILDING_TYPE_PLANT));
        SeedConfiguration seed = GameConfiguration.seedConfiguration.list.First();
        int gold = state.getItemCount(ItemConfiguration.ITEM_GOLD);
        state.TryToBuy(GameConfiguration.GetSeedCost(seed.id), "Bed", seed.id.ToString(), () => bed.startGrow(seed.id));
        Assert.Equal(gold - GameConfiguration.GetSeedCost(seed.id).Single().item_count, state.getItemCount(ItemConfiguration.ITEM_GOLD));
        Assert.Same(bed.seed, state.getUserSeed(bed.userBuilding.id));
        Assert.Equal(seed.grow_time, bed.seed.finishTime - bed.seed.startTime);
        Assert.True(bed.IsGrowing);
        bed.seed.finishTime = Helpers.GetCurrentTime();
        Assert.True(bed.IsReady);

        // while the warehouse has room (specific_1 of its level); an upgrade makes room
        List<SeedRewardConfiguration> harvest = GameConfiguration.GetSeedReward(seed.id);
        UserBuilding warehouse = state.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_WAREHOUSE)[0];
        state.itemsHolder.dict[harvest[0].item_id].item_count += warehouse.configuration.specific_1 - state.GetWarehouseItemsCount();
        Assert.False(state.CanCollect(harvest)); // TryToCollect opens the host's FinalizeWindow for the upgrade
        warehouse.building_id++;
        Dictionary<int, int> before = harvest.ToDictionary(r => r.item_id, r => state.getItemCount(r.item_id));
        bool collected = false;
        state.TryToCollect(harvest, "Bed", 0, () => collected = true);
        Assert.True(collected);
        foreach (SeedRewardConfiguration reward in harvest)
            Assert.Equal(before[reward.item_id] + reward.item_count, state.getItemCount(reward.item_id));

        // a tree grows for specific_2 and dies after specific_1 harvests
        TreeBuilding tree = Place<TreeBuilding>(Add(state, 500));
        tree.OnCreateBuilding();
        Assert.Same(tree.userTree, state.GetUserTree(tree.userBuilding.id));
        Assert.Equal(tree.userBuilding.configuration.specific_2, tree.userTree.finishTime - tree.userTree.startTime);
        Assert.True(tree.inProgress);
        tree.userTree.finishTime = Helpers.GetCurrentTime();
        Assert.True(tree.isReady);
        tree.userTree.growCount = tree.userBuilding.configuration.specific_1;
        Assert.True(tree.isDead);

        // trash is cleared with its tool for its reward, and its cells come free
        TrashBuilding trash = Place<TrashBuilding>(state.buildingsHolder.list.First(b => b.configuration.type == BuildingConfiguration.BUILDING_TYPE_TRASH));
        trash.sizeX = trash.sizeY = 2;
        GameManager.instance.location.occupyMapArea(new Vector2(trash.userBuilding.coords_x, trash.userBuilding.coords_y), 2, 2, trash.cellType);
        List<BuildingFinalizeCostConfiguration> tool = GameConfiguration.GetBuildingFinalizeCost(trash.userBuilding.building_id);
        List<BuildingFinalizeRewardConfiguration> clearReward = GameConfiguration.GetBuildingFinalizeReward(trash.userBuilding.building_id);
        int tools = state.getItemCount(tool[0].item_id);
        gold = state.getItemCount(ItemConfiguration.ITEM_GOLD);
        state.TryToBuy(tool, "Trash", trash.userBuilding.building_id.ToString(), () =>
        {
            state.AddItems(clearReward, "Trash", trash.userBuilding.building_id);
            trash.RemoveBuilding();
        });
        Assert.Equal(tools - 1, state.getItemCount(tool[0].item_id));
        Assert.Equal(gold + clearReward.Where(r => r.item_id == ItemConfiguration.ITEM_GOLD).Sum(r => r.item_count), state.getItemCount(ItemConfiguration.ITEM_GOLD));
        Assert.DoesNotContain(trash.userBuilding, state.buildingsHolder.list);
        Assert.True(GameManager.instance.location.areaIsFree(trash.userBuilding.coords_x, trash.userBuilding.coords_y, 2, 2, trash.cellType));
        TestGame.Clear();
    }

    [Fact]
    public void AdviserHasNothingToAdviseWhileEveryBedGrowsThenPointsAtTheReadyCrop()
    {
        GameState state = Start();
        Adviser adviser = new Adviser(state, GameManager.instance); // as AdviceManager makes it

        // every bed the level allows is sown and growing: the first advice asked is none (not an endless search)
        SeedConfiguration seed = GameConfiguration.seedConfiguration.list.First();
        List<BedBuilding> beds = state.GetBuildingsByGroupType(BuildingConfiguration.BUILDING_GROUP_TYPE_BED).Select(Place<BedBuilding>).ToList();
        beds.ForEach(bed => bed.startGrow(seed.id));
        Task<Adviser.AdviceHolder> first = Task.Run(adviser.GetAdvice);
        Assert.True(first.Wait(5000));
        Assert.Null(first.Result);

        // a crop is ready: the advice is to take it
        beds[1].seed.finishTime = Helpers.GetCurrentTime();
        Adviser.AdviceHolder advice = adviser.GetAdvice();
        Assert.Equal(Adviser.AdviceType.GetCrop, advice.adviceType);
        Assert.Same(beds[1], advice.adviceBuilding);
        TestGame.Clear();
    }

    [Fact]
    public void AnimalsCostByCountEatTheirFeedAndGiveTheirProduct()
    {
        GameState state = Start();
        AnimalBuilding cowshed = Place<AnimalBuilding>(state.buildingsHolder.list.First(b => b.configuration.sub_type == BuildingConfiguration.BUILDING_SUBTYPE_COWSHED));
        cowshed.animals = new List<Animal>();
        int cow = AnimalConfiguration.buildingAnimal[cowshed.userBuilding.configuration.sub_type];
        AnimalConfiguration configuration = GameConfiguration.GetAnimal(cow);

        // the n-th animal costs the animals_cost_10 record for n
        Assert.Equal(GameConfiguration.animalCostConfiguration.list.Where(c => c.animal_id == cow && c.animal_count == 1),
            GameConfiguration.GetAnimalCost(cow, cowshed.userBuilding.configuration.sub_type));
        GameObject animalObject = new GameObject("cow");
        animalObject.SetActive(false);
        Animal animal = animalObject.AddComponent<Animal>();
        animal.userAnimal = new UserAnimal(configuration, cowshed);
        state.animalsHolder.add(animal.userAnimal);
        cowshed.animals.Add(animal);
        Assert.Equal(GameConfiguration.animalCostConfiguration.list.Where(c => c.animal_id == cow && c.animal_count == 2),
            GameConfiguration.GetAnimalCost(cow, cowshed.userBuilding.configuration.sub_type));
        Assert.Same(animal.userAnimal, state.getUserAnimals(cowshed.userBuilding.id).Single());

        // a hungry animal eats its eat_item for its time, then gives animals_recipe_result_10
        Assert.True(animal.userAnimal.isHungry);
        int feed = state.getItemCount(configuration.eat_item_id);
        state.TryToBuy(new List<ItemWithCount> { new ItemWithCount { item_id = configuration.eat_item_id, item_count = configuration.eat_item_count } },
            "Animal", cow.ToString(), animal.FeedAnimal);
        Assert.Equal(feed - configuration.eat_item_count, state.getItemCount(configuration.eat_item_id));
        Assert.Equal(configuration.time, animal.userAnimal.finish_time - animal.userAnimal.start_time);
        Assert.Equal(new List<Animal> { animal }, cowshed.GetEatingAnimals());
        animal.userAnimal.finish_time = Helpers.GetCurrentTime();
        Assert.Equal(new List<Animal> { animal }, cowshed.GetFatAnimals());

        List<AnimalRecipeResultConfiguration> product = GameConfiguration.GetAnimalResult(cow);
        int milk = state.getItemCount(product[0].item_id);
        state.TryToCollect(product, "Animal", 0, () => { });
        Assert.Equal(milk + product[0].item_count, state.getItemCount(product[0].item_id));
        TestGame.Clear();
    }

    [Fact]
    public void FactoryIsBoughtFinalizedAndCraftsOneAfterAnother()
    {
        GameState state = Start();
        BuildingConfiguration bakery = GameConfiguration.buildings.list.First(b => b.type == BuildingConfiguration.BUILDING_TYPE_FACTORY && b.need_finalize == 1);

        // bought for its cost, built for its upgrade_time, finalized for its finalize cost
        UserBuilding userBuilding = new UserBuilding(bakery);
        int gold = state.getItemCount(ItemConfiguration.ITEM_GOLD);
        state.TryToBuy(GameConfiguration.GetBuildingCost(bakery.id), "Building", bakery.id.ToString(), () =>
        {
            state.buildingsHolder.add(userBuilding);
            userBuilding.finish_time = Helpers.GetCurrentTime() + bakery.upgrade_time;
        });
        Assert.Equal(gold - GameConfiguration.GetBuildingCost(bakery.id).Sum(c => c.item_count), state.getItemCount(ItemConfiguration.ITEM_GOLD));
        Assert.False(userBuilding.Finalized);
        Assert.False(userBuilding.CanFinalize);
        userBuilding.finish_time = Helpers.GetCurrentTime();
        Assert.True(userBuilding.CanFinalize);
        state.TryToBuy(GameConfiguration.GetBuildingFinalizeCost(bakery.id), "Building", bakery.id.ToString(), () => userBuilding.status = UserBuilding.STATUS_FINALIZED);
        Assert.True(userBuilding.Finalized);
        Assert.False(userBuilding.CanFinalize);

        // its crafts queue one after another; speeding the first up costs crystals for its time left
        GameObject factoryObject = new GameObject("bakery");
        new GameObject("Building").AddComponent<Spine.Unity.SkeletonAnimation>().transform.SetParent(factoryObject.transform);
        CraftBuilding factory = factoryObject.AddComponent<CraftBuilding>(); // its ready-products indicator is the host's prefab
        factoryObject.SetActive(false);
        factory.userBuilding = userBuilding;
        RecipeConfiguration bread = GameConfiguration.recipeConfiguration.list.First(r => GameConfiguration.recipeBuildingConfiguration.list
            .Any(b => b.recipe_id == r.id && b.building_group_type == bakery.group_type));
        int now = Helpers.GetCurrentTime();
        factory.StartCraft(bread);
        factory.StartCraft(bread);
        Assert.Equal(new[] { now, now + bread.time }, userBuilding.crafts.Select(c => c.start_time));
        Assert.Equal(new[] { now + bread.time, now + 2 * bread.time }, userBuilding.crafts.Select(c => c.finish_time));
        Assert.Equal(GameConfiguration.speedUpConfiguration.list.Single(s => s.min_sec <= bread.time && bread.time <= s.max_sec).cost,
            Helpers.GetSpeedUpCost(userBuilding.crafts[0].finish_time - now));
        TestGame.Clear();
    }

    [Fact]
    public void MapKeepsBlockedTakenAndClosedCellsAndFindsPlaces()
    {
        GameState state = Start();
        LocationController location = GameManager.instance.location;

        // userLocation.json blocks the sea (x from 70)
        Assert.False(location.cellIsFree(70, 5, LocationController.CELL_TYPE_BUILDING));
        Assert.True(location.cellIsFree(40, 40, LocationController.CELL_TYPE_BUILDING));
        Assert.False(location.cellIsFree(-1, 5, LocationController.CELL_TYPE_BUILDING));

        location.occupyMapArea(new Vector2(40, 40), 2, 2, LocationController.CELL_TYPE_BUILDING);
        Assert.False(location.cellIsFree(41, 41, LocationController.CELL_TYPE_BUILDING));
        Assert.True(location.cellIsFree(41, 41, LocationController.CELL_TYPE_ROAD));
        Assert.False(location.areaIsFree(39, 39, 2, 2, LocationController.CELL_TYPE_BUILDING));
        location.freeMapArea(new Vector2(40, 40), 2, 2, LocationController.CELL_TYPE_BUILDING);
        Assert.True(location.areaIsFree(40, 40, 2, 2, LocationController.CELL_TYPE_BUILDING));

        // a new bed goes beside the last bed, on the first free side
        UserBuilding lastBed = state.buildingsHolder.list.Last(b => b.configuration.type == BuildingConfiguration.BUILDING_TYPE_PLANT);
        foreach (UserBuilding building in state.buildingsHolder.list)
            location.occupyMapArea(new Vector2(building.coords_x, building.coords_y), building.configuration.width, building.configuration.height, LocationController.CELL_TYPE_BUILDING);
        Vector2 position = location.FindNextBuildingPosition(2, 2, lastBed.configuration.group_type);
        Assert.Equal(new Vector2(lastBed.coords_x, lastBed.coords_y + 2), position); // left of it stands the bed before

        // else in the first free area around a spot, also when the search passes the map's edge
        location.occupyMapArea(new Vector2(1, 1), 10, 10, LocationController.CELL_TYPE_BUILDING);
        Vector2 free = location.GetFreeArea(2, 2, 2, 2, LocationController.CELL_TYPE_BUILDING);
        Assert.True(Grid.cellOnGrid((int)free.x, (int)free.y));
        Assert.True(location.areaIsFree((int)free.x, (int)free.y, 2, 2, LocationController.CELL_TYPE_BUILDING));
        Assert.InRange(Vector2.Distance(free, new Vector2(2, 2)), 9, 12);

        // a new game is the simple start: its START_BUILDINGS_COUNT buildings, every land slot closed (the host's "ext" prefab)
        Assert.Equal(LocationController.START_BUILDINGS_COUNT, state.buildingsHolder.list.Count);
        GameObject slotPrefab = EngineLoop.CreatePrefab("ext");
        slotPrefab.AddComponent<Extension>();
        new GameObject("LeftCorner").transform.parent = slotPrefab.transform;
        GameManager.instance.buildings["ext"] = slotPrefab;
        GameObject background = new GameObject("Background");
        background.SetActive(false);
        GameManager.instance.background = background.AddComponent<BackgroundController>();
        GameManager.instance.background.gridLayer = new GameObject("Grid");
        location.placeExtensions();
        Assert.Equal(location.extensionPositions.Count, location.extensions.Count);
        Assert.Equal(0, state.GetStartedExtensionsCount());

        // a closed land slot takes its cells; beside free land it can be bought, as extension 1, from its level on
        Extension slot = location.extensions[0].GetComponent<Extension>();
        Assert.False(location.cellIsFree(slot.coordX + 3, slot.coordY + 3, LocationController.CELL_TYPE_ROAD));
        location.SetExtensionsAvaliability();
        Assert.True(slot.isAvaliable);
        ExtensionConfiguration next = GameConfiguration.GetExtension(1);
        Assert.Null(Record.Exception(slot.OnClick));
        state.itemsHolder.dict[ItemConfiguration.ITEM_EXP].item_count = GameConfiguration.levels.dict[next.user_level].exp;
        Assert.Contains("MainGUI.showWindow", Record.Exception(slot.OnClick).StackTrace); // FinalizeWindow: its button pays, then starts it
        int gold = state.getItemCount(ItemConfiguration.ITEM_GOLD);
        state.TryToBuy(GameConfiguration.GetExtensionCost(next.name), "Extension", next.id.ToString(), () => slot.userExtension.StartOpenExtension(next.time));
        Assert.Equal(gold - GameConfiguration.GetExtensionCost(next.id).Sum(c => c.item_count), state.getItemCount(ItemConfiguration.ITEM_GOLD));
        Assert.True(slot.userExtension.isBuilding);
        Assert.Equal(GameConfiguration.sortedExtensionList[1], GameConfiguration.GetExtension(state.GetStartedExtensionsCount() + 1));
        slot.userExtension.finishTime = Helpers.GetCurrentTime() - 1;
        Assert.True(slot.userExtension.needFinalize);
        TestGame.Clear();
    }

    [Fact]
    public void MineToolsGiveTheirCountOfRewardsWithTheFixedOnes()
    {
        GameState state = Start();
        // the new game's mine is finalized from level 15 on, which experience from orders reaches
        UserBuilding mine = state.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_MINE)[0];
        GameConfiguration.GetBuildingFinalizeCost(mine.building_id).ForEach(cost => state.addWarehouse(cost.item_id, cost.item_count));
        System.Action<int> earn = exp => state.TryToCollect(new List<ItemWithCount> { new ItemWithCount { item_id = ItemConfiguration.ITEM_EXP, item_count = exp } }, "Order", 1, () => { });
        earn(GameConfiguration.levels.dict[MineBuilding.MINE_LEVEL].exp - state.getItemCount(ItemConfiguration.ITEM_EXP) - 1);
        Assert.False(mine.CanFinalize);
        earn(1);
        Assert.Equal(MineBuilding.MINE_LEVEL, state.getUserLevel());
        Assert.True(mine.CanFinalize);

        foreach (MineCostConfiguration tool in GameConfiguration.mineCostConfiguration.list)
        {
            state.mineRewardHolder.list.Clear();
            state.UseMineTool(GameConfiguration.GetItem(tool.item_id));

            List<MineRewardConfiguration> rewards = GameConfiguration.mineRewardConfiguration.list.Where(r => r.cost_item_id == tool.item_id).ToList();
            List<int> got = state.mineRewardHolder.list.Select(r => r.item_id).ToList();
            Assert.Equal(tool.reward_count, got.Count);
            Assert.All(got, item => Assert.Contains(rewards, r => r.item_id == item && (r.prob > 0 || r.f == 1)));
            foreach (MineRewardConfiguration fixedReward in rewards.Where(r => r.f == 1))
                Assert.Contains(fixedReward.item_id, got);
        }
        TestGame.Clear();
    }

    [Fact]
    public void DungeonRoomsOpenAndCollectionsGiveItemsAndPrizes()
    {
        GameState state = Start();
        RoomConfiguration room = GameConfiguration.roomConfiguration.list.First();
        UserRoom userRoom = state.GetUserRoom(room.id); // added at the start, closed
        Assert.True(userRoom.IsClosed);
        CollectionItemGenerator generator = new CollectionItemGenerator(state, 5);
        Assert.False(generator.ShouldGenerateItem(1, room.Region));

        // unlocked with energy (empty), then decorated with gold (opened)
        int energy = state.getItemCount(ItemConfiguration.ITEM_ENERGY);
        state.TryToBuy(new List<RoomCostConfiguration> { room.ItemCost(ItemConfiguration.ITEM_ENERGY) }, "Unknown", room.id.ToString(), () => userRoom.status = UserRoom.STATUS_EMPTY);
        Assert.True(userRoom.IsEmpty);
        Assert.Equal(energy - room.ItemCost(ItemConfiguration.ITEM_ENERGY).item_count, state.getItemCount(ItemConfiguration.ITEM_ENERGY));
        state.TryToBuy(new List<RoomCostConfiguration> { room.ItemCost(ItemConfiguration.ITEM_GOLD) }, "Unknown", room.id.ToString(), () => userRoom.status = UserRoom.STATUS_OPENED);
        Assert.Equal(new List<UserRoom> { userRoom }, state.GetOpenedRoomsForRegion(room.Region));

        // the first collection item always comes, from an opened room of the region
        Assert.True(generator.ShouldGenerateItem(1, room.Region));
        List<int> roomItems = GameConfiguration.GetRoomItems(room.id).Select(item => item.id).ToList();
        Assert.Contains(generator.GenerateItem(room.Region), roomItems);

        // with a second room of the region opened, both still empty, from the first room
        RoomConfiguration second = new RoomConfiguration { id = room.id + 1, type = room.type, sub_type = room.sub_type };
        GameConfiguration.roomConfiguration.add(second);
        foreach (CollectionRewardConfiguration reward in GameConfiguration.GetRoomRewards(room.id))
            GameConfiguration.collectionRewardConfiguration.add(new CollectionRewardConfiguration { room_id = second.id, reward_number = reward.reward_number });
        for (int id = 2001; id <= 2003; id++)
        {
            GameConfiguration.items.add(new ItemConfiguration { id = id, item_type = ItemConfiguration.ITEM_TYPE_COLLECTION });
            GameConfiguration.roomCollectionItemConfiguration.add(new RoomCollectionItemConfiguration { room_id = second.id, item_id = id, item_count = 1 });
        }
        state.roomsHolder.add(new UserRoom(second.id) { status = UserRoom.STATUS_OPENED });
        Assert.Contains(generator.GenerateItem(room.Region), roomItems);

        // a collection is complete when each of its items is there: each complete one gives the next prize
        Assert.Equal(0, state.GetCollectionCount(room.id));
        roomItems.ForEach(id => state.addWarehouse(id, 2));
        Assert.Equal(2, state.GetCollectionCount(room.id));
        Assert.Equal(2, state.GetCollectionNotTakenRewards());
        CollectionRewardConfiguration first = GameConfiguration.GetRoomRewards(room.id).First(r => r.reward_number == 1);
        state.SetRewardTaken(first.id);
        Assert.True(state.HasCollectionReward(first.id));
        Assert.Equal(1, state.MaxCollectionRewardNumber(room.id));
        Assert.Equal(1, state.GetCollectionNotTakenRewards());

        // the room's card (CollectionProgress) offers each next prize, the fifth the room's statue it shows; with all
        // taken (as its TakePrize marks them, the statue put into storage) it offers to place the statue from storage
        GameObject card = new GameObject("CollectionProgress");
        card.SetActive(false);
        foreach (string path in new[] { "Collection Name", "ContinentName", "PrizeCircle/CrystalsIcon/Text" })
            Part<Text>(card, path);
        foreach (string path in new[] { "PrizeCircle/PrizeIcon", "PrizeCircle/CrystalsIcon" }.Concat(Enumerable.Range(1, CollectionRoom.REWARD_COUNT).Select(i => "Stars/Star" + i)))
            Part<Image>(card, path);
        GameObject take = Part<Button>(card, "PrizeCircle/GreenButtonBig").gameObject;
        CollectionProgress progress = card.AddComponent<CollectionProgress>();
        card.SetActive(true);
        roomItems.ForEach(id => state.addWarehouse(id, CollectionRoom.REWARD_COUNT - 2));
        foreach (CollectionRewardConfiguration prize in GameConfiguration.GetRoomRewards(room.id).Where(r => r.reward_number > 1).OrderBy(r => r.reward_number))
        {
            progress.UpdateProgress(userRoom);
            Assert.True(take.activeSelf);
            Assert.Equal(prize.reward_number == CollectionRoom.REWARD_COUNT, card.transform.Find("PrizeCircle/PrizeIcon").gameObject.activeSelf);
            if (prize.reward_type == 2)
                state.AddBuildingToStorage(prize.reward_id);
            state.SetRewardTaken(prize.id);
        }
        progress.UpdateProgress(userRoom);
        Assert.True(take.activeSelf);
        Assert.Equal(0, state.GetCollectionNotTakenRewards());

        // the first room's collection is all there: the next item comes from the second room
        Assert.InRange(generator.GenerateItem(room.Region), 2001, 2003);
        TestGame.Clear();
    }
}
