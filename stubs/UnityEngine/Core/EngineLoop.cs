// Stand-in for Unity's player loop: headless; the host (the Player, tests) runs frames here. Each frame: scene load,
// Start, Update, Invoke, coroutines, LateUpdate, end-of-frame coroutines, then Destroy takes effect.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        static readonly List<GameObject> s_objects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        static readonly List<KeyValuePair<Object, float>> s_destroyQueue = new List<KeyValuePair<Object, float>>();
        internal static bool s_creatingPrefab;
        static bool s_buildingScene;

        // Set by Application.Quit (after OnApplicationQuit): the host stops running frames.
        public static bool quitRequested { get; private set; }

        public static void RunFrames(int count, float deltaTime = 1f / 30f)
        {
            for (int i = 0; i < count; i++) RunFrame(deltaTime);
        }

        public static void RunFrame(float deltaTime)
        {
            // No FixedUpdate step runs in a frame, unlike Unity's loop, which calls FixedUpdate on
            // a fixed timestep.
            SceneManager.LoadPending();
            Time.Advance(deltaTime);

            MonoBehaviour[] all = s_behaviours.ToArray();
            foreach (MonoBehaviour b in all)
            {
                if (!b.m_started && Runs(b))
                {
                    b.m_started = true;
                    Messages.Send(b, "Start");
                }
            }
            foreach (MonoBehaviour b in all)
                if (b.m_started && Runs(b)) Messages.Send(b, "Update");
            Invokes.Run();
            Coroutines.Resume(false);
            foreach (MonoBehaviour b in s_behaviours.ToArray())
                if (b.m_started && Runs(b)) Messages.Send(b, "LateUpdate");
            Coroutines.Resume(true);
            // Pending destroys take effect only here, after end-of-frame coroutines; in Unity an
            // object destroyed during Update is gone before rendering, so end-of-frame coroutines
            // no longer find it.
            ProcessDestroyQueue();
            SceneManager.LoadPending();
        }

        static bool Runs(MonoBehaviour b)
        {
            return !b.m_destroyed && b.enabled && b.m_gameObject.activeInHierarchy;
        }

        // Host API: a prefab (an asset outside the scene). Its objects get no messages and are not found by
        // GameObject.Find; Instantiate makes live copies. Parent children to it before adding their components.
        public static GameObject CreatePrefab(string name)
        {
            s_creatingPrefab = true;
            try { return new GameObject(name); }
            finally { s_creatingPrefab = false; }
        }

        // Raises OnApplicationQuit on every live script; quitRequested turns true.
        public static void Quit()
        {
            if (quitRequested) return;
            SendToAll("OnApplicationQuit", null);
            quitRequested = true;
        }

        public static void ApplicationPause(bool pauseStatus) { SendToAll("OnApplicationPause", pauseStatus); }

        public static void ApplicationFocus(bool hasFocus) { SendToAll("OnApplicationFocus", hasFocus); }

        static void SendToAll(string message, object arg)
        {
            foreach (MonoBehaviour b in s_behaviours.ToArray())
                if (!b.m_destroyed && b.m_gameObject.activeInHierarchy) Messages.Send(b, message, arg);
        }

        internal static void Register(GameObject go) { s_objects.Add(go); }

        // Live objects of the loaded scenes (prefab assets left out).
        internal static IEnumerable<GameObject> SceneObjects()
        {
            foreach (GameObject go in s_objects.ToArray())
                if (!go.m_destroyed && !go.m_transform.root.m_gameObject.m_isPrefab) yield return go;
        }

        internal static void ActivationChanged(GameObject go, bool active)
        {
            if (active) ActivateTree(go);
            else DeactivateTree(go);
        }

        static void ActivateTree(GameObject go)
        {
            foreach (Component c in go.m_components.ToArray())
                if (go.activeInHierarchy) Activate(c);
            foreach (Transform child in go.m_transform.m_children.ToArray())
                if (child.m_gameObject.m_activeSelf && go.activeInHierarchy) ActivateTree(child.m_gameObject);
        }

        static void DeactivateTree(GameObject go)
        {
            foreach (Component c in go.m_components.ToArray())
                if (c is MonoBehaviour) Deactivate((MonoBehaviour)c);
            foreach (Transform child in go.m_transform.m_children.ToArray())
                if (child.m_gameObject.m_activeSelf) DeactivateTree(child.m_gameObject);
        }

        // Awake once, then OnEnable, for a script whose object is active.
        internal static void Activate(Component c)
        {
            MonoBehaviour b = c as MonoBehaviour;
            if ((object)b == null || b.m_destroyed || !b.m_gameObject.activeInHierarchy || s_buildingScene) return;
            if (!b.m_awoken)
            {
                b.m_awoken = true;
                s_behaviours.Add(b);
                Messages.Send(b, "Awake");
            }
            if (b.enabled && !b.m_onEnabled && !b.m_destroyed && b.m_gameObject.activeInHierarchy)
            {
                b.m_onEnabled = true;
                Messages.Send(b, "OnEnable");
            }
        }

        static void Deactivate(MonoBehaviour b)
        {
            Coroutines.Stop(b, c => true);
            if (!b.m_onEnabled) return;
            b.m_onEnabled = false;
            Messages.Send(b, "OnDisable");
        }

        internal static void EnabledChanged(Behaviour behaviour)
        {
            MonoBehaviour b = behaviour as MonoBehaviour;
            if ((object)b == null || b.m_destroyed || (object)b.m_gameObject == null || !b.m_gameObject.activeInHierarchy) return;
            if (b.enabled) Activate(b);
            else if (b.m_onEnabled)
            {
                b.m_onEnabled = false;
                Messages.Send(b, "OnDisable");
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            s_destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        static void ProcessDestroyQueue()
        {
            for (int pass = 0; pass < 10 && s_destroyQueue.Count > 0; pass++)
            {
                List<KeyValuePair<Object, float>> due = s_destroyQueue.FindAll(e => e.Value <= Time.time);
                if (due.Count == 0) return;
                s_destroyQueue.RemoveAll(e => e.Value <= Time.time);
                foreach (KeyValuePair<Object, float> e in due)
                    if (e.Key) DestroyNow(e.Key);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            GameObject go = obj as GameObject;
            if ((object)go != null)
            {
                DestroyGameObject(go);
                return;
            }
            Component c = obj as Component;
            if ((object)c == null)
            {
                obj.m_destroyed = true;
                return;
            }
            if (c is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed.");
                return;
            }
            MonoBehaviour b = c as MonoBehaviour;
            if ((object)b != null)
            {
                Deactivate(b);
                Invokes.Cancel(b);
                if (b.m_awoken) Messages.Send(b, "OnDestroy");
                s_behaviours.Remove(b);
            }
            c.m_gameObject.m_components.Remove(c);
            c.m_destroyed = true;
        }

        static void DestroyGameObject(GameObject go)
        {
            List<GameObject> tree = new List<GameObject>();
            CollectTree(go, tree);
            foreach (GameObject g in tree)
                foreach (Component c in g.m_components.ToArray())
                    if (c is MonoBehaviour)
                    {
                        Deactivate((MonoBehaviour)c);
                        Invokes.Cancel((MonoBehaviour)c);
                    }
            foreach (GameObject g in tree)
                foreach (Component c in g.m_components.ToArray())
                    if (c is MonoBehaviour && ((MonoBehaviour)c).m_awoken) Messages.Send((MonoBehaviour)c, "OnDestroy");
            Transform p = go.m_transform.m_parent;
            if ((object)p != null) p.m_children.Remove(go.m_transform);
            foreach (GameObject g in tree)
            {
                foreach (Component c in g.m_components)
                {
                    c.m_destroyed = true;
                    if (c is MonoBehaviour) s_behaviours.Remove((MonoBehaviour)c);
                }
                g.m_destroyed = true;
                s_objects.Remove(g);
            }
        }

        static void CollectTree(GameObject go, List<GameObject> tree)
        {
            tree.Add(go);
            foreach (Transform child in go.m_transform.m_children.ToArray()) CollectTree(child.m_gameObject, tree);
        }

        // Scene change: every root object not marked DontDestroyOnLoad goes.
        internal static void UnloadScene()
        {
            foreach (GameObject go in SceneObjects())
                if (!go.m_destroyed && (object)go.m_transform.m_parent == null && !go.m_dontDestroyOnLoad) DestroyGameObject(go);
        }

        // Builds a scene as Unity loads one: every object and field is in place before the first Awake/OnEnable.
        internal static void BuildScene(Action build)
        {
            s_buildingScene = true;
            try { build(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { s_buildingScene = false; }
            foreach (GameObject go in SceneObjects())
                if ((object)go.m_transform.m_parent == null && go.activeInHierarchy) ActivateTree(go);
        }
    }
}
