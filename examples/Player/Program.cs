// The host's part of the Unity player, headless: the save folder, the game's scenes (the Preloader scene's Canvas with
// ServerActions and Preloader; "UserLocation": Loader with the GameManager prefab, then the GUI object with MainGUI),
// frames, then quitting.
// Arguments: --data DIR (Application.persistentDataPath), --seconds N (how long to run; default: until Ctrl+C).
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Player;

public static class Program
{
    public static void Main(string[] args)
    {
        int index = Array.IndexOf(args, "--data");
        if (index >= 0)
            Application.persistentDataPath = args[index + 1];
        index = Array.IndexOf(args, "--seconds");
        double seconds = index >= 0 ? double.Parse(args[index + 1], CultureInfo.InvariantCulture) : double.MaxValue;

        RegisterScenes();
        SceneManager.LoadScene("Preloader");

        bool stop = false;
        Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop = true; };
        Stopwatch clock = Stopwatch.StartNew();
        while (!stop && !EngineLoop.quitRequested && clock.Elapsed.TotalSeconds < seconds)
        {
            EngineLoop.RunFrame(1f / 30f);
            Thread.Sleep(33);
        }

        EngineLoop.Quit();
    }

    public static void RegisterScenes()
    {
        SceneManager.RegisterScene("Preloader", () =>
        {
            GameObject canvas = new GameObject("Canvas");
            canvas.AddComponent<ServerActions>();
            canvas.AddComponent<Preloader>();
        });
        SceneManager.RegisterScene("UserLocation", BuildUserLocation);
    }

    // The scene's root objects, with the references Unity's scene file would fill in before Awake.
    static void BuildUserLocation()
    {
        GameObject prefab = EngineLoop.CreatePrefab("GameManager");
        GameManager gameManager = prefab.AddComponent<GameManager>();
        gameManager.ServerActions = prefab.AddComponent<ServerActions>();
        gameManager.userLocationJson = new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "userLocation.json")));

        GameObject loader = new GameObject("Loader");
        loader.SetActive(false);
        loader.AddComponent<Loader>().gameManager = prefab;
        loader.SetActive(true);

        new GameObject("SoundPlayer").AddComponent<SoundPlayer>();
        new GameObject("GUI").AddComponent<MainGUI>();
    }
}
