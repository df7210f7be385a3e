// Stand-in for Unity's UnityEngine.Transform: headless; the object tree (parent, children, Find by path) and
// position, rotation and scale in local and world space.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();
        Vector3 m_localPosition = Vector3.zero;
        Quaternion m_localRotation = Quaternion.identity;
        Vector3 m_localScale = Vector3.one;

        protected Transform() { }

        public Transform parent
        {
            get { return m_parent; }
            set { SetParent(value, true); }
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while ((object)t.m_parent != null) t = t.m_parent;
                return t;
            }
        }

        public int childCount { get { return m_children.Count; } }

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= m_children.Count) throw new UnityException("Transform child out of bounds");
            return m_children[index];
        }

        public IEnumerator GetEnumerator()
        {
            return m_children.ToArray().GetEnumerator();
        }

        public void SetParent(Transform p)
        {
            SetParent(p, true);
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            SetParentCore(p, worldPositionStays, true);
        }

        internal void SetParentSilently(Transform p, bool worldPositionStays)
        {
            SetParentCore(p, worldPositionStays, false);
        }

        void SetParentCore(Transform p, bool worldPositionStays, bool notify)
        {
            if ((object)p == (object)m_parent) return;
            for (Transform t = p; (object)t != null; t = t.m_parent)
                if ((object)t == this) return;
            GameObject go = m_gameObject;
            bool was = go.activeInHierarchy;
            Vector3 worldPos = position;
            Quaternion worldRot = rotation;
            Vector3 worldScale = lossyScale;
            if ((object)m_parent != null) m_parent.m_children.Remove(this);
            m_parent = p;
            if ((object)p != null) p.m_children.Add(this);
            if (worldPositionStays)
            {
                position = worldPos;
                rotation = worldRot;
                Vector3 ps = (object)p == null ? Vector3.one : p.lossyScale;
                m_localScale = new Vector3(Div(worldScale.x, ps.x), Div(worldScale.y, ps.y), Div(worldScale.z, ps.z));
            }
            if (notify && was != go.activeInHierarchy) EngineLoop.ActivationChanged(go, !was);
        }

        static float Div(float a, float b) { return b == 0f ? a : a / b; }

        public int GetSiblingIndex()
        {
            // A root always gives 0 here, while Unity gives its index among the scene's root
            // objects.
            return (object)m_parent == null ? 0 : m_parent.m_children.IndexOf(this);
        }

        public void SetSiblingIndex(int index)
        {
            // A root is left where it is here, while Unity reorders it among the scene's root
            // objects.
            if ((object)m_parent == null) return;
            List<Transform> list = m_parent.m_children;
            list.Remove(this);
            list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
        }

        public void SetAsLastSibling()
        {
            if ((object)m_parent != null) SetSiblingIndex(m_parent.m_children.Count);
        }

        public bool IsChildOf(Transform p)
        {
            for (Transform t = this; (object)t != null; t = t.m_parent)
                if ((object)t == (object)p) return true;
            return false;
        }

        // Finds a descendant by name or by path "a/b/c" (each part a direct child of the one before).
        public Transform Find(string n)
        {
            if (n == null) throw new ArgumentNullException("n");
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (Transform c in t.m_children)
                    if (c.m_gameObject.name == part) { next = c; break; }
                if ((object)next == null) return null;
                t = next;
            }
            return t;
        }

        public Vector3 localPosition
        {
            get { return m_localPosition; }
            set { m_localPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return m_localRotation; }
            set { m_localRotation = value; }
        }

        public Vector3 localScale
        {
            get { return m_localScale; }
            set { m_localScale = value; }
        }

        public Vector3 position
        {
            get { return (object)m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
            set { m_localPosition = (object)m_parent == null ? value : m_parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return (object)m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
            set { m_localRotation = (object)m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
        }

        public Vector3 lossyScale
        {
            // Multiplies local scales up the chain and ignores rotation, so under a rotated,
            // non-uniformly scaled parent it can differ from Unity's lossyScale.
            get { return (object)m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale); }
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = m_localPosition + m_localRotation * Vector3.Scale(m_localScale, p);
            return (object)m_parent == null ? local : m_parent.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 inParent = (object)m_parent == null ? p : m_parent.InverseTransformPoint(p);
            Vector3 v = Quaternion.Inverse(m_localRotation) * (inParent - m_localPosition);
            return new Vector3(Div(v.x, m_localScale.x), Div(v.y, m_localScale.y), Div(v.z, m_localScale.z));
        }

        public Vector3 TransformDirection(Vector3 direction)
        {
            return rotation * direction;
        }

        // AddComponent<RectTransform>() turns a plain Transform into a RectTransform, keeping its place in the tree.
        internal void ReplaceWith(Transform t)
        {
            GameObject go = m_gameObject;
            t.m_gameObject = go;
            t.m_parent = m_parent;
            if ((object)m_parent != null) m_parent.m_children[m_parent.m_children.IndexOf(this)] = t;
            foreach (Transform c in m_children) { c.m_parent = t; t.m_children.Add(c); }
            m_children.Clear();
            t.m_localPosition = m_localPosition;
            t.m_localRotation = m_localRotation;
            t.m_localScale = m_localScale;
            go.m_components[go.m_components.IndexOf(this)] = t;
            go.m_transform = t;
            m_destroyed = true;
        }

        internal void CopyFrom(Transform t)
        {
            m_localPosition = t.m_localPosition;
            m_localRotation = t.m_localRotation;
            m_localScale = t.m_localScale;
            RectTransform from = t as RectTransform, to = this as RectTransform;
            if ((object)from != null && (object)to != null)
            {
                to.anchorMin = from.anchorMin;
                to.anchorMax = from.anchorMax;
                to.sizeDelta = from.sizeDelta;
                to.pivot = from.pivot;
            }
        }
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }
}
