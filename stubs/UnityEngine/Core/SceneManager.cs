// Stand-in for Unity's UnityEngine.SceneManagement (SceneManager, Scene, LoadSceneMode): headless; there are no scene
// files, the host registers what each scene's root holds. LoadScene completes at the end of the frame, as in Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        readonly string m_name;
        readonly int m_buildIndex;

        internal Scene(string name, int buildIndex) { m_name = name; m_buildIndex = buildIndex; }

        public string name { get { return m_name; } }

        public int buildIndex { get { return m_buildIndex; } }
    }

    public static class SceneManager
    {
        static readonly List<KeyValuePair<string, Action>> s_scenes = new List<KeyValuePair<string, Action>>();
        static Scene s_active = new Scene("", -1);
        static string s_pending;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        // Host API: what scene `name` holds (build index = order of registration); `build` creates its root objects.
        // As in Unity, Awake and OnEnable come once the whole scene is built.
        public static void RegisterScene(string name, Action build)
        {
            int index = s_scenes.FindIndex(s => s.Key == name);
            if (index >= 0) s_scenes[index] = new KeyValuePair<string, Action>(name, build);
            else s_scenes.Add(new KeyValuePair<string, Action>(name, build));
        }

        public static Scene GetActiveScene() { return s_active; }

        public static void LoadScene(string sceneName)
        {
            if (s_scenes.FindIndex(s => s.Key == sceneName) < 0)
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            s_pending = sceneName;
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= s_scenes.Count)
            {
                Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded");
                return;
            }
            s_pending = s_scenes[sceneBuildIndex].Key;
        }

        // Called by EngineLoop between frames: unloads the scene, builds the next one, raises sceneLoaded.
        internal static void LoadPending()
        {
            while (s_pending != null)
            {
                string name = s_pending;
                s_pending = null;
                int index = s_scenes.FindIndex(s => s.Key == name);
                EngineLoop.UnloadScene();
                s_active = new Scene(name, index);
                Action build = s_scenes[index].Value;
                if (build != null) EngineLoop.BuildScene(build);
                Action<Scene, LoadSceneMode> handlers = sceneLoaded;
                if (handlers != null)
                {
                    try { handlers(s_active, LoadSceneMode.Single); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
        }
    }
}
