// Shared by the tests: the server stand-in in the test process, and a start of the game as the Player does it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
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
    public static TcpListener Listener;

    [ModuleInitializer]
    internal static void Start()
    {
        string dir = Path.Combine(Path.GetTempPath(), "superfarm-tests-" + Environment.ProcessId, "server");
        if (Directory.Exists(dir))
            Directory.Delete(dir, true);
        Data = new GameServer.GameData(dir, Path.Combine(AppContext.BaseDirectory, "Data", "configuration.json"));
        Listener = GameServer.Program.Start(0, Data);
        HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)Listener.LocalEndpoint).Port);
    }

    public static string Ask(string action, string key = null, string value = null)
    {
        var parameters = new Dictionary<string, string> { { "device", DeviceIdentifier.DeviceId }, { "action", action } };
        if (key != null)
            parameters[key] = value;
        return Data.Answer(parameters);
    }
}

public static class TestGame
{
    public static bool RunUntil(Func<bool> done)
    {
        for (int i = 0; i < 1000 && !done(); i++)
        {
            EngineLoop.RunFrame(1f / 30f);
            Thread.Sleep(10);
        }
        return done();
    }

    // The game's objects go (the GameManager and SaveHolder outlive scene loads), as when the program ends.
    public static void Clear()
    {
        if (GameManager.instance != null)
        {
            GameManager.instance.enabled = false;
            UnityEngine.Object.Destroy(GameManager.instance.gameObject);
        }
        foreach (string name in new[] { "SaveHolder", "Loader", "SoundPlayer", "GUI", "Canvas" })
            if (GameObject.Find(name) != null)
                UnityEngine.Object.Destroy(GameObject.Find(name));
        GameManager.instance = null;
        ChartboostSDK.Chartboost.ForgetCacheForTest(); // the ad service's videos go with the program
        EngineLoop.RunFrame(1f / 30f);
    }

    // A fresh start of the program: the Preloader scene, then "UserLocation" as the Player builds it.
    public static GameState Boot()
    {
        Clear();
        Player.Program.RegisterScenes();
        SceneManager.LoadScene("Preloader");
        Assert.True(RunUntil(() => GameManager.instance != null));
        return GameManager.instance.gameState;
    }

    // A window of the Unity host as its prefab gives it: the script on an object with the children it finds by name (each
    // path's objects, a component on the last), where MainGUI keeps its windows; with the scene's GUI objects that showing
    // and closing a window use (the Player's GUI has none).
    public static T JoinWindow<T>(string name, params (string path, Type component)[] children) where T : Window
    {
        MainGUI gui = GameManager.instance.GUI;
        Func<string, GameObject> part = partName => {
            GameObject partObject = new GameObject(partName);
            partObject.SetActive(false);
            partObject.transform.SetParent(gui.transform, false);
            return partObject;
        };
        gui.backgroundOverlay = part("BackgroundOverlay");
        gui.TutorialPopup = part("TutorialPopup");
        gui.DialogPanel = part("DialogPanel");
        gui.AdsChest = part("AdsChest");
        gui.AdsChest.AddComponent<AdsChest>();
        gui.Panels["AdvicePanel"] = part("AdvicePanel");
        gui.Panels["AdvicePanel"].AddComponent<AdvicePanel>();
        GameObject bottomButtons = part("BottomGUI");
        bottomButtons.AddComponent<BottomButtons>();
        typeof(MainGUI).GetField("_bottomGUI", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(gui, bottomButtons);

        GameObject window = part(name);
        foreach ((string path, Type component) in children)
        {
            GameObject child = Part(window, path);
            if (component != null)
                child.AddComponent(component);
        }
        ((Dictionary<string, GameObject>)typeof(MainGUI).GetField("Windows", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(gui))[name] = window;
        return window.AddComponent<T>();
    }

    // The item icons of the GameManager prefab's Sprites (blank).
    public static void ItemIcons()
    {
        var images = (Dictionary<string, Sprite>)typeof(GameManager).GetField("_images", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GameManager.instance);
        foreach (ItemConfiguration item in GameConfiguration.items.list)
            images[item.IconName] = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
    }

    // Scene objects a prefab would hold: each path's objects, created under root (with a component T on the last).
    public static T Part<T>(GameObject root, string path) where T : Component
    {
        return Part(root, path).AddComponent<T>();
    }

    public static GameObject Part(GameObject root, string path)
    {
        Transform parent = root.transform;
        foreach (string name in path.Split('/'))
        {
            Transform child = parent.Find(name);
            if (child == null)
            {
                child = new GameObject(name).transform;
                child.SetParent(parent, false);
            }
            parent = child;
        }
        return parent.gameObject;
    }
}
