// The game's system jobs through its own code: notifications on quitting, texts from the language file, the tutorial
// engine, the cheats' gate and the reset, the question before leaving.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.SimpleAndroidNotifications;
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SystemTests
{
    static GameState Boot(string name)
    {
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "superfarm-system-tests", name);
        File.Delete(Path.Combine(Application.persistentDataPath, GameState.SAVE_NAME));
        TestServer.Ask("delete_save");
        return TestGame.Boot();
    }

    // What the map's BackgroundController (a scene object with the building prefabs, which the host lacks) leaves for
    // the quitting jobs: the location with its animal buildings placed, as objects without their start-up.
    static AnimalBuilding PlaceAnimalBuildings(GameState state)
    {
        GameManager.instance.location = new LocationController();
        AnimalBuilding animalBuilding = null;
        foreach (UserBuilding building in state.GetBuildingsByType(5))
        {
            GameObject buildingObject = new GameObject(building.id + " " + building.configuration.image);
            buildingObject.SetActive(false);
            animalBuilding = buildingObject.AddComponent<AnimalBuilding>();
            animalBuilding.userBuilding = building;
            animalBuilding.animals = new List<Animal>();
            GameManager.instance.location.PlacedBuildings.Add(building, animalBuilding);
        }
        return animalBuilding;
    }

    [Fact]
    public void PauseSchedulesATimerInEachWindowAndTheReturnRemindersEveryTime()
    {
        GameState state = Boot("notifications");
        // the game's clock at 10:00, so that the windows' hours (8 to 23) hold at any hour of the run
        Helpers.SetServerTime(Helpers.LocalTimeToUnixTime(DateTime.Today.AddHours(10)));
        int now = Helpers.GetCurrentTime();

        UserBuilding bed = state.GetBuildingsByType(1)[0];
        state.seedsHolder.add(new UserSeed(bed.id, GameConfiguration.GetSeed(100), now) { finishTime = now + 300 }); // too soon
        state.seedsHolder.add(new UserSeed(bed.id, GameConfiguration.GetSeed(100), now) { finishTime = now + 3600 });
        AnimalBuilding cowshed = PlaceAnimalBuildings(state);
        Animal cow = new GameObject("cow").AddComponent<Animal>();
        cow.transform.parent = cowshed.transform;
        cow.userAnimal = new UserAnimal(GameConfiguration.GetAnimal(1), cowshed) { finish_time = now + 4 * 3600 };
        cowshed.animals.Add(cow);

        var expected = new List<string> { "The wheat is ripe!", "The cows have given milk!" };
        for (int day = 1; day <= 5; day++)
            expected.Add(LanguageManager.Instance.GetTextValue("notification_return_day" + day));
        for (int pause = 0; pause < 2; pause++) // to the background, and again later in the session
        {
            EngineLoop.ApplicationPause(true);
            Assert.Equal(expected, NotificationManager.scheduled.Select(notification => notification.message));
        }
        Assert.Equal(new[] { now + 3600, now + 4 * 3600 }, state.userNotifications.list.Take(2).Select(notification => notification.callTime));
        Helpers.SetServerTime(Helpers.LocalTimeToUnixTime(DateTime.Now));
        TestGame.Clear();
    }

    [Fact]
    public void ConfigurationTextsComeFromTheLanguageFile()
    {
        Boot("language");

        foreach (ItemConfiguration item in GameConfiguration.items.list)
        {
            Assert.NotEqual(string.Empty, GameConfiguration.GetTranslation(item.name));
            Assert.NotEqual(string.Empty, GameConfiguration.GetTranslation(item.description));
        }
        foreach (BuildingConfiguration building in GameConfiguration.buildings.list)
            Assert.NotEqual(string.Empty, GameConfiguration.GetTranslation(building.name));
        Assert.Equal("Wheat", GameConfiguration.GetTranslation(GameConfiguration.GetItem(100).name));
        Assert.Equal(string.Empty, GameConfiguration.GetTranslation("no_such_text"));
        TestGame.Clear();
    }

    [Fact]
    public void TutorialsWaitWhileTheGuiIsNotReady()
    {
        GameState state = Boot("tutorial");
        Engine engine = GameManager.instance.TutorialEngine;
        Assert.False(GameManager.instance.GUI.IsReady); // the GUI's windows are the host's prefabs

        engine.Start();
        engine.Process();

        Assert.Empty(state.CompletedTutorials);
        Assert.False(engine.HasWorkingTutorials);
        TestGame.Clear();
    }

    [Fact]
    public void CheatsStayClosedAndResetDeletesBothSaves()
    {
        GameState state = Boot("reset");
        string localSave = Path.Combine(Application.persistentDataPath, GameState.SAVE_NAME);
        Assert.True(TestGame.RunUntil(() => new JSONObject(TestServer.Ask("pick_save"))["save"].str != "" && File.Exists(localSave)));
        Assert.True(string.IsNullOrEmpty(GameManager.Hash)); // the server sends no hash: the cheats' touches are not read

        PlaceAnimalBuildings(state);
        new GameObject("ResetButton").AddComponent<ResetScript>().resetGame();
        Assert.True(TestGame.RunUntil(() => EngineLoop.quitRequested && new JSONObject(TestServer.Ask("pick_save"))["save"].str == ""));
        int frames = 0;
        TestGame.RunUntil(() => ++frames > 30); // the quitting jobs' save would have gone

        Assert.True(GameManager.instance.reset);
        Assert.False(File.Exists(localSave));
        Assert.Equal("", new JSONObject(TestServer.Ask("pick_save"))["save"].str);
        TestGame.Clear();
    }

    [Fact]
    public void ExitWindowRunsItsActionOnlyWhenConfirmed()
    {
        Boot("exit");
        ExitWindow exit = TestGame.JoinWindow<ExitWindow>("ExitWindow", ("Header", typeof(Text)), ("GreenButton/Text", typeof(Text)), ("RedButton/Text", typeof(Text)));
        int confirmed = 0;
        // as GameManager's back key shows it, with an action of the test's in place of Application.Quit
        Action show = () => GameManager.instance.GUI.showWindow("ExitWindow", new List<string>() { LanguageManager.Instance.GetTextValue("exit_window_title"), LanguageManager.Instance.GetTextValue("exit_window_close"), LanguageManager.Instance.GetTextValue("exit_window_dont_close") }, () => confirmed++);

        show();
        Assert.Equal(new[] { "Do you want to leave the game?", "Leave", "Stay" }, exit.GetComponentsInChildren<Text>().Select(text => text.text));
        exit.Cancel();
        Assert.False(exit.gameObject.activeSelf);
        Assert.Equal(0, confirmed);

        show();
        exit.Confirm();
        Assert.False(exit.gameObject.activeSelf);
        Assert.Null(GameManager.instance.GUI.CurrentVisibleWindow);
        Assert.Equal(1, confirmed);
        TestGame.Clear();
    }
}
