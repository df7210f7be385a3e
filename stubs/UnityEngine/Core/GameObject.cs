// Stand-in for Unity's UnityEngine.GameObject: headless, no rendering; components, activation and lookups as in Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal Transform m_transform;
        internal bool m_activeSelf = true;
        internal bool m_isPrefab;
        internal bool m_dontDestroyOnLoad;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, null) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Type transformType = typeof(Transform);
            if (components != null)
                foreach (Type t in components)
                    if (typeof(RectTransform).IsAssignableFrom(t)) transformType = typeof(RectTransform);
            m_transform = (Transform)Activator.CreateInstance(transformType, true);
            m_transform.m_gameObject = this;
            m_components.Add(m_transform);
            if (!EngineLoop.s_creatingPrefab) EngineLoop.Register(this);
            else m_isPrefab = true;
            if (components != null)
                foreach (Type t in components)
                    if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public Transform transform { get { return m_transform; } }

        public GameObject gameObject { get { return this; } }

        public bool activeSelf { get { return m_activeSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                if (m_destroyed || !m_activeSelf) return false;
                Transform p = m_transform.m_parent;
                if ((object)p == null) return !m_isPrefab;
                return p.m_gameObject.activeInHierarchy;
            }
        }

        public bool active
        {
            get { return activeInHierarchy; }
            set { SetActive(value); }
        }

        public void SetActive(bool value)
        {
            if (m_destroyed || m_activeSelf == value) return;
            bool was = activeInHierarchy;
            m_activeSelf = value;
            if (was != activeInHierarchy) EngineLoop.ActivationChanged(this, !was);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        /// <summary>
        /// Nothing here checks for [DisallowMultipleComponent] or for a destroyed object. So this
        /// stub adds a second such component, or a component on a destroyed object. Unity refuses
        /// the first with an error and a null result, and throws MissingReferenceException for the
        /// second.
        /// </summary>
        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && !(m_transform is RectTransform))
                    m_transform.ReplaceWith(new RectTransform());
                return m_transform;
            }
            foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type req in new[] { r.type0, r.type1, r.type2 })
                    if (req != null && (object)GetComponent(req) == null) AddComponent(req);
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.m_gameObject = this;
            Serialization.FillSerializedCollections(c);
            m_components.Add(c);
            if (activeInHierarchy) EngineLoop.Activate(c);
            return c;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_components)
                if (!c.m_destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            Collect(this, typeof(T), list);
            return list.ToArray();
        }

        // Depth first, on active objects only (in a prefab: as if it were in the scene).
        public T GetComponentInChildren<T>()
        {
            T[] found = GetComponentsInChildren<T>();
            return found.Length > 0 ? found[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            List<T> list = new List<T>();
            if (ActiveInTree) CollectInChildren(this, typeof(T), list);
            return list.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = m_transform; (object)t != null; t = t.m_parent)
            {
                if (!t.m_gameObject.ActiveInTree) continue;
                Component c = t.m_gameObject.GetComponent(typeof(T));
                if ((object)c != null) return (T)(object)c;
            }
            return default(T);
        }

        internal bool ActiveInTree
        {
            get { return m_activeSelf && ((object)m_transform.m_parent == null || m_transform.m_parent.m_gameObject.ActiveInTree); }
        }

        static void Collect<T>(GameObject go, Type type, List<T> list)
        {
            foreach (Component c in go.m_components)
                if (!c.m_destroyed && type.IsInstanceOfType(c)) list.Add((T)(object)c);
        }

        static void CollectInChildren<T>(GameObject go, Type type, List<T> list)
        {
            Collect(go, type, list);
            foreach (Transform child in go.m_transform.m_children.ToArray())
                if (child.m_gameObject.m_activeSelf) CollectInChildren(child.m_gameObject, type, list);
        }

        // Finds an active object by name, or by path "a/b" ("/a/b" starts at a root object).
        public static GameObject Find(string name)
        {
            if (name == null) return null;
            bool fromRoot = name.StartsWith("/");
            string[] parts = name.Trim('/').Split(new[] { '/' }, 2);
            foreach (GameObject go in EngineLoop.SceneObjects())
            {
                if (go.name != parts[0] || !go.activeInHierarchy) continue;
                if (fromRoot && (object)go.m_transform.m_parent != null) continue;
                if (parts.Length == 1) return go;
                Transform t = go.m_transform.Find(parts[1]);
                if ((object)t != null && t.m_gameObject.activeInHierarchy) return t.m_gameObject;
            }
            return null;
        }
    }
}
