// Stand-in for Unity's UnityEngine.Application: headless player facts; persistentDataPath is a folder the host sets.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        static string s_persistentDataPath;

        public static event LogCallback logMessageReceived;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            LogCallback handlers = logMessageReceived;
            if (handlers == null) return;
            try { handlers(condition, stackTrace, type); }
            catch (Exception e) { Console.Error.WriteLine("logMessageReceived handler failed: " + e); }
        }

        // The save folder; the host may set it (default ~/.superfarm). It is created on first use.
        public static string persistentDataPath
        {
            get
            {
                if (s_persistentDataPath == null)
                    s_persistentDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".superfarm");
                Directory.CreateDirectory(s_persistentDataPath);
                return s_persistentDataPath;
            }
            set { s_persistentDataPath = value; }
        }

        /// <summary>
        /// Always a local-network connection, whatever the machine's state; Unity reports the
        /// device's current reachability.
        /// </summary>
        public static NetworkReachability internetReachability
        {
            get { return NetworkReachability.ReachableViaLocalAreaNetwork; }
        }

        public static bool isEditor { get { return false; } }

        public static bool isPlaying { get { return true; } }

        public static string identifier { get { return "com.example.game.free.superfarmers"; } }

        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }

        public static bool genuine { get { return true; } }

        public static bool genuineCheckAvailable { get { return false; } }

        /// <summary>
        /// Only logs the URL, unlike Unity, which opens it.
        /// </summary>
        public static void OpenURL(string url)
        {
            Debug.Log("OpenURL: " + url);
        }

        // Raises OnApplicationQuit; the host sees EngineLoop.quitRequested and stops running frames.
        public static void Quit()
        {
            EngineLoop.Quit();
        }
    }
}
