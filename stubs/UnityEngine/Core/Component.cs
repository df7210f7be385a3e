// Stand-in for Unity's UnityEngine.Component: headless; a part attached to a GameObject.

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject { get { return m_gameObject; } }

        public Transform transform { get { return (object)m_gameObject == null ? null : m_gameObject.m_transform; } }

        public override string name
        {
            get { return (object)m_gameObject == null ? base.name : m_gameObject.name; }
            set { if ((object)m_gameObject == null) base.name = value; else m_gameObject.name = value; }
        }

        internal override bool IsAlive()
        {
            return base.IsAlive() && ((object)m_gameObject == null || !m_gameObject.m_destroyed);
        }

        public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }

        public T[] GetComponents<T>() { return m_gameObject.GetComponents<T>(); }

        public T GetComponentInChildren<T>() { return m_gameObject.GetComponentInChildren<T>(); }

        public T[] GetComponentsInChildren<T>() { return m_gameObject.GetComponentsInChildren<T>(); }

        public T GetComponentInParent<T>() { return m_gameObject.GetComponentInParent<T>(); }
    }

    // Stand-in for Unity's UnityEngine.Behaviour: a component that can be enabled and disabled.
    public class Behaviour : Component
    {
        bool m_enabled = true;

        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                EngineLoop.EnabledChanged(this);
            }
        }

        internal void SetEnabledSilently(bool value) { m_enabled = value; }

        public bool isActiveAndEnabled
        {
            get { return m_enabled && (object)m_gameObject != null && m_gameObject.activeInHierarchy; }
        }
    }
}
