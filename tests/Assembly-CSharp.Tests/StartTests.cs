// The start: the Preloader and the Player's scenes against the server stand-in, and ServerActions' "fail" answer path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// As in a run, a proxy setting sends the game's requests (ServerActions' own URLs) to the server stand-in. Set when the
// test assembly loads, before any request fixes the proxy of the engine's HTTP client.
static class TestServer
{
    public static GameServer.GameData Data;

    [ModuleInitializer]
    internal static void Start()
    {
        string dir = Path.Combine(Path.GetTempPath(), "superfarm-server-" + Guid.NewGuid().ToString("N"));
        Data = new GameServer.GameData(dir, Path.Combine(AppContext.BaseDirectory, "Data", "configuration.json"));
        TcpListener listener = GameServer.Program.Start(0, Data);
        HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
    }

    public static string Ask(string action, string key = null, string value = null)
    {
        var parameters = new Dictionary<string, string> { { "device", DeviceIdentifier.DeviceId }, { "action", action } };
        if (key != null)
            parameters[key] = value;
        return Data.Answer(parameters);
    }
}

public class StartTests
{
    static bool RunUntil(Func<bool> done)
    {
        for (int i = 0; i < 1000 && !done(); i++)
        {
            EngineLoop.RunFrame(1f / 30f);
            Thread.Sleep(10);
        }
        return done();
    }

    // A fresh start of the program: the Preloader scene, then "UserLocation" as the Player builds it.
    static GameState Boot()
    {
        if (GameManager.instance != null)
        {
            GameManager.instance.enabled = false;
            UnityEngine.Object.Destroy(GameManager.instance.gameObject);
        }
        if (GameObject.Find("SaveHolder") != null)
            UnityEngine.Object.Destroy(GameObject.Find("SaveHolder"));
        GameManager.instance = null;
        EngineLoop.RunFrame(1f / 30f);

        Player.Program.RegisterScenes();
        SceneManager.LoadScene("Preloader");
        Assert.True(RunUntil(() => GameManager.instance != null));
        return GameManager.instance.gameState;
    }

    static int Exp(GameState state)
    {
        return state.getItemCount(1);
    }

    [Fact]
    public void BootLoadsConfigurationCreatesNewGameAndLoadsTheNewestSave()
    {
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "superfarm-player-" + Guid.NewGuid().ToString("N"));
        TestServer.Ask("delete_save");

        GameState state = Boot();

        JSONObject config = new JSONObject(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "configuration.json")));
        Assert.Equal(config["items_10"].Count, GameConfiguration.items.list.Count);
        Assert.Equal(config["start_buildings_10"].Count, state.buildingsHolder.list.Count);
        foreach (JSONObject item in config["start_inventory_10"].list)
            Assert.Equal(item["item_count"].i, state.getItemCount((int)item["item_id"].i));

        // The first frame's save reaches the server.
        Assert.True(RunUntil(() => new JSONObject(TestServer.Ask("pick_save"))["save"].str != ""));

        // The local save is newer (more experience) than the server's...
        state.itemsHolder.dict[1].item_count = Exp(state) + 50;
        DataSaver.Save(state, "gameState.save", true);
        Assert.Equal(Exp(state), Exp(Boot()));

        // ...then the server's is.
        state.itemsHolder.dict[1].item_count = Exp(state) + 50;
        TestServer.Ask("save_state", "state", DataSaver.SerializeData(state));
        Assert.Equal(Exp(state), Exp(Boot()));
    }

    [Fact]
    public void FailAnswerThrowsWithoutCallbackAndTheQueueGoesOn()
    {
        var exceptions = new List<string>();
        Application.LogCallback log = (condition, stackTrace, type) => {
            if (type == LogType.Exception && stackTrace.Contains("ServerActions.HandleResponse"))
                exceptions.Add(condition);
        };
        Application.logMessageReceived += log;

        ServerActions serverActions = new GameObject("ServerActions").AddComponent<ServerActions>();
        bool added = false;
        string versions = null;
        serverActions.AddFriend("-1", handler => added = true); // nobody: the server answers "fail"
        Assert.True(RunUntil(() => exceptions.Count > 0));
        serverActions.GetVersions(handler => versions = handler.text);
        Assert.True(RunUntil(() => versions != null));

        Application.logMessageReceived -= log;
        Assert.Equal(new List<string> { "Exception: Server failed" }, exceptions);
        Assert.False(added);
        Assert.Contains("serverTime", versions);
    }
}
