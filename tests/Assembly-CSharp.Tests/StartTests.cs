// The start: the Preloader and the Player's scenes against the server stand-in, and ServerActions' "fail" answer path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using UnityEngine;
using Xunit;

public class StartTests
{
    /// <summary>
    /// Item 1's count, which the boot test treats as the experience that decides which of the local
    /// and server saves is newer.
    /// </summary>
    static int Exp(GameState state)
    {
        return state.getItemCount(1);
    }

    [Fact]
    public void BootLoadsConfigurationCreatesNewGameAndLoadsTheNewestSave()
    {
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "superfarm-start-tests", "player");
        // With both the local and the server saves removed, the boot has nothing to load and
        // starts a new game.
        File.Delete(Path.Combine(Application.persistentDataPath, GameState.SAVE_NAME));
        TestServer.Ask("delete_save");

        GameState state = TestGame.Boot();

        JSONObject config = new JSONObject(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "configuration.json")));
        // The loaded item list must match the file's items_10 entry in count, and each
        // start_inventory_10 entry must set the new game's count for its item.
        Assert.Equal(config["items_10"].Count, GameConfiguration.items.list.Count);
        Assert.Equal(LocationController.START_BUILDINGS_COUNT, state.buildingsHolder.list.Count);
        foreach (JSONObject item in config["start_inventory_10"].list)
            Assert.Equal(item["item_count"].i, state.getItemCount((int)item["item_id"].i));

        // The first frame's save reaches the server, over https.
        Assert.Equal("https", new Uri(ServerActions.GetServerMainUrl()).Scheme);
        Assert.True(TestGame.RunUntil(() => new JSONObject(TestServer.Ask("pick_save"))["save"].str != ""));

        // The local save is newer (more experience) than the server's...
        state.itemsHolder.dict[1].item_count = Exp(state) + 50;
        DataSaver.Save(state, GameState.SAVE_NAME, true);
        Assert.Equal(Exp(state), Exp(TestGame.Boot()));

        // ...then the server's is.
        state.itemsHolder.dict[1].item_count = Exp(state) + 50;
        TestServer.Ask("save_state", "state", DataSaver.SerializeData(state));
        Assert.Equal(Exp(state), Exp(TestGame.Boot()));
        TestGame.Clear();
    }

    [Fact]
    public void FailAnswerThrowsWithoutCallbackAndTheQueueGoesOn()
    {
        var exceptions = new List<string>();
        Application.LogCallback log = (condition, stackTrace, type) => {
            // Only exceptions raised while ServerActions.HandleResponse handles an answer count
            // here.
            if (type == LogType.Exception && stackTrace.Contains("ServerActions.HandleResponse"))
                exceptions.Add(condition);
        };
        Application.logMessageReceived += log;

        ServerActions serverActions = new GameObject("ServerActions").AddComponent<ServerActions>();
        bool added = false;
        string versions = null;
        serverActions.AddFriend("-1", handler => added = true); // nobody: the server answers "fail"
        Assert.True(TestGame.RunUntil(() => exceptions.Count > 0));
        // Answering this request shows the failed one did not block the queue.
        serverActions.GetVersions(handler => versions = handler.text);
        Assert.True(TestGame.RunUntil(() => versions != null));

        Application.logMessageReceived -= log;
        UnityEngine.Object.Destroy(serverActions.gameObject);
        Assert.Equal(new List<string> { "Exception: Server failed" }, exceptions);
        Assert.False(added);
        Assert.Contains("serverTime", versions);
    }

    [Fact]
    public void RequestAddedWhileAFailedOneWaitsToBeResentGoesAfterIt()
    {
        ServerActions serverActions = new GameObject("ServerActions").AddComponent<ServerActions>();
        var answered = new List<string>();
        int port = ((IPEndPoint)TestServer.Listener.LocalEndpoint).Port;
        // With the listener stopped, the first request fails; the sleep and two frames let it wait
        // to be resent before the second request is queued.
        TestServer.Listener.Stop(); // the server can't be reached: the request is resent for a while
        serverActions.GetVersions(handler => answered.Add("versions"));
        Thread.Sleep(500);
        EngineLoop.RunFrame(1f / 30f);
        EngineLoop.RunFrame(1f / 30f);
        serverActions.GetUserLocation("-1", handler => answered.Add("location"));
        // Restarting on the same port lets the resent request get through, and the answers must
        // come in the order the requests were queued.
        TestServer.Listener = GameServer.Program.Start(port, TestServer.Data);

        Assert.True(TestGame.RunUntil(() => answered.Count == 2));
        UnityEngine.Object.Destroy(serverActions.gameObject);
        Assert.Equal(new List<string> { "versions", "location" }, answered);
    }
}
