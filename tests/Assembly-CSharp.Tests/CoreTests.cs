/*
 * Checks the game's core against the real configuration in Data/configuration.json. NewWorld
 * rebuilds the static state that the save, configuration and weight tests then work through:
 * Application.persistentDataPath, GameConfiguration, and GameManager.instance with its
 * ServerActions and a new GameState. The facts cover a save written and loaded back, refused
 * saves, StateHolder ids, weighted random choice, speed-up prices and server-corrected time. The
 * time fact puts GameManager.ServerTime and UnityTimeCorrection back to 0 in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Core data and services: the save through GameState and DataSaver, StateHolder, and the Helpers rules the jobs use.
public class CoreTests
{
    /// <summary>
    /// The save file is deleted before anything loads, so a test never starts from a save left by
    /// an earlier run.
    /// </summary>
    static GameState NewWorld()
    {
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "superfarm-core-tests");
        File.Delete(Path.Combine(Application.persistentDataPath, GameState.SAVE_NAME));

        // The configuration is read from the Data folder beside the test assembly, so it has to be
        // in the build output.
        string config = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "configuration.json"));
        GameConfiguration.LoadConfigurationFromServer(new JSONObject(config));

        GameObject managerObject = new GameObject("GameManager");
        managerObject.SetActive(false); // the scene's GameManager without its start-up
        GameManager.instance = managerObject.AddComponent<GameManager>();
        GameManager.instance.ServerActions = managerObject.AddComponent<ServerActions>();
        GameManager.instance.ServerActions.sendSavePaused = true; // no server here
        GameManager.instance.gameState = new GameState();
        return GameManager.instance.gameState;
    }

    [Fact]
    public void SaveRoundTripsThroughTheLocalFile()
    {
        GameState gameState = NewWorld();
        gameState.itemsHolder.dict[ItemConfiguration.ITEM_DIAMONDS].item_count = 1234;
        UserBuilding building = new UserBuilding(GameConfiguration.buildings.list.First(b => b.type == BuildingConfiguration.BUILDING_TYPE_FACTORY));
        gameState.buildingsHolder.add(building);
        gameState.CompletedTutorials.Add("Tutorial_00");
        // Writes the local save that LoadGameState below reads back against an empty server save.
        gameState.saveGameState();

        // the start: the local save against an empty server save
        GameManager.instance.LoadGameState(string.Empty, true);
        GameState loaded = GameManager.instance.gameState;

        // LoadGameState puts a new GameState on GameManager.instance; NotSame shows that the
        // values below come from the load, not from the object that was saved.
        Assert.NotSame(gameState, loaded);
        Assert.True(loaded.IsNormal);
        Assert.Equal(1234, loaded.getItemCount(ItemConfiguration.ITEM_DIAMONDS));
        // The building is looked up by its holder id, so the id given at add has to survive the
        // save.
        Assert.Equal(building.building_id, loaded.buildingsHolder.dict[building.id].building_id);
        Assert.Equal(gameState.buildingsHolder.list.Count, loaded.buildingsHolder.list.Count);
        Assert.Contains("Tutorial_00", loaded.CompletedTutorials);
    }

    [Fact]
    public void BadOrMissingSavesAreRejected()
    {
        NewWorld();

        // A missing file gives an empty string, not an exception.
        Assert.Equal(string.Empty, DataSaver.LoadLocalSaveString("absent.save"));
        Assert.ThrowsAny<Exception>(() => DataSaver.DeserializeData<GameState>("not a save!"));
        Assert.ThrowsAny<Exception>(() => DataSaver.DeserializeData<GameState>(StringCompressor.CompressString("{broken")));

        // The constructor from a save string does not throw on the same bad input; it marks the
        // state corrupted instead.
        GameState corrupted = new GameState(StringCompressor.CompressString("{broken"));
        Assert.True(corrupted.isCorrupted);
        Assert.False(corrupted.IsNormal);
    }

    [Fact]
    public void StateHolderGivesFreshIdsAndKeepsListAndDictInStep()
    {
        ItemWithCount first = new ItemWithCount { id = 1 };
        ItemWithCount fifth = new ItemWithCount { id = 5 };
        StateHolder<ItemWithCount> holder = new StateHolder<ItemWithCount>(new List<ItemWithCount> { first, fifth });

        ItemWithCount added = new ItemWithCount();
        // Ids 1 and 5 are held, so an item added with no id is expected to get 6, one above 5.
        holder.add(added);
        Assert.Equal(6, added.id);
        Assert.Same(added, holder.dict[6]);

        ItemWithCount withId = new ItemWithCount { id = 10 };
        holder.add(withId);
        Assert.Same(withId, holder.dict[10]);

        holder.delete(first);
        holder.deleteById(5);
        // Deleting an id that is not held (99) has to pass without error.
        holder.deleteById(99);
        Assert.Equal(new[] { 6, 10 }, holder.list.Select(item => item.id));
        Assert.Equal(new[] { 6, 10 }, holder.dict.Keys.OrderBy(id => id));

        // a replaced list (reordered, loaded) is what the dictionary shows
        holder.list = new List<ItemWithCount> { first };
        // After the assignment the dictionary holds only the new list's item 1; ids 6 and 10 are
        // gone from it.
        Assert.Same(first, holder.dict[1]);
        Assert.Single(holder.dict);
    }

    [Fact]
    public void RandomByWeightChoosesOnlyPositiveWeights()
    {
        NewWorld();
        List<int> itemIds = GameConfiguration.items.list.Select(item => item.id).Take(3).ToList();
        List<GeneratorItem> items = itemIds.Select(id => new GeneratorItem(id, GeneratorItem.PRIORITY_ORDERS)).ToList();
        items[0].weight = 0;
        items[1].weight = 1;
        items[2].weight = 3;

        Dictionary<int, float> weights = new Dictionary<int, float> { { 7, 0 }, { 8, 0.5f }, { 9, 2.5f } };
        HashSet<GeneratorItem> chosenItems = new HashSet<GeneratorItem>();
        HashSet<int> chosenKeys = new HashSet<int>();
        // Over 500 draws, items[1] (weight 1 of 4) is missed with chance (3/4)^500 and key 8 (0.5
        // of 3) with chance (5/6)^500, both negligible; zero weights must never appear.
        for (int i = 0; i < 500; i++)
        {
            chosenItems.Add(Helpers.GetRandomByWeight(items));
            chosenKeys.Add(Helpers.GetRandomByWeight(weights));
        }
        Assert.Equal(new HashSet<GeneratorItem> { items[1], items[2] }, chosenItems);
        Assert.Equal(new HashSet<int> { 8, 9 }, chosenKeys);

        items.ForEach(item => item.weight = 0);
        // With every weight 0, or with no items, the list version gives null; an empty dictionary
        // gives -1.
        Assert.Null(Helpers.GetRandomByWeight(items));
        Assert.Null(Helpers.GetRandomByWeight(new List<GeneratorItem>()));
        Assert.Equal(-1, Helpers.GetRandomByWeight(new Dictionary<int, float>()));
    }

    [Fact]
    public void SpeedUpCostFollowsTheConfiguredRanges()
    {
        NewWorld();
        foreach (SpeedUpConfiguration speedUp in GameConfiguration.speedUpConfiguration.list)
        {
            // Both ends of each range cost that range's price; min_sec is raised to 1 because 0
            // seconds costs nothing.
            Assert.Equal(speedUp.cost, Helpers.GetSpeedUpCost(Math.Max(speedUp.min_sec, 1)));
            Assert.Equal(speedUp.cost, Helpers.GetSpeedUpCost(speedUp.max_sec));
        }

        SpeedUpConfiguration longest = GameConfiguration.speedUpConfiguration.list.OrderBy(speedUp => speedUp.max_sec).Last();
        // Times past the longest range keep its price, here max_sec + 1000.
        Assert.Equal(longest.cost, Helpers.GetSpeedUpCost(longest.max_sec + 1000));
        Assert.Equal(0, Helpers.GetSpeedUpCost(0));
        Assert.Equal(0, Helpers.GetSpeedUpCost(-30));
    }

    [Fact]
    public void TimesAreUnixSecondsCorrectedByTheServer()
    {
        int deviceNow = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        // A one-second tolerance covers the clock passing a second boundary between the two reads.
        Assert.InRange(Helpers.GetCurrentTime() - deviceNow, -1, 1);

        try
        {
            // With the server an hour (3600 s) behind the device, the current time follows the
            // server.
            Helpers.SetServerTime(deviceNow - 3600);
            Assert.InRange(Helpers.GetCurrentTime() - (deviceNow - 3600), -1, 1);
            Assert.InRange(Helpers.GetCurrentTimeInMilliseconds() / 1000 - (deviceNow - 3600), -1, 1);

            int today = Helpers.GetTodayUnixTime();
            DateTime midnight = Helpers.UnixTimeStampToDateTime(today);
            // GetTodayUnixTime is that day's midnight: its time of day is zero, and now lies
            // within the next 86400 seconds.
            Assert.Equal(TimeSpan.Zero, midnight.TimeOfDay);
            Assert.InRange(Helpers.GetCurrentTime() - today, 0, 86400);
            Assert.Equal(Helpers.GetServerDateTime().Hour, Helpers.UnixTimeStampToDateTime(Helpers.GetCurrentHourUnixTime()).Hour);

            DateTime evening = Helpers.SetDateHours(20, midnight.AddDays(1));
            // SetDateHours(20, tomorrow's midnight) gives 20:00 that day, which survives the trip
            // to Unix time and back.
            Assert.Equal(midnight.AddDays(1).AddHours(20), Helpers.UnixTimeStampToDateTime(Helpers.LocalTimeToUnixTime(evening)));
        }
        finally
        {
            // Resets the static time shift so the server offset does not reach other tests.
            GameManager.ServerTime = 0;
            GameManager.UnityTimeCorrection = 0;
        }

        // 3725 s is 1 h, 2 min and 5 s; a negative count shows as zeros.
        Assert.Equal("01:02:05", Helpers.SecondsToHHMMSS(3725));
        Assert.Equal("00:00:00", Helpers.SecondsToHHMMSS(-5));
    }
}
