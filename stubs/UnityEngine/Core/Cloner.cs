// Stand-in for Unity's Instantiate and serialized-field rules (headless). A clone gets what Unity would serialize:
// the public and [SerializeField] fields of the game's scripts (engine components: all their data), with references
// into the cloned tree pointing at the clones, lists and arrays copied. New components get empty serialized
// lists/arrays, as Unity fills them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

#pragma warning disable SYSLIB0050 // IsSerializable / IsNotSerialized: Unity's [Serializable] and [NonSerialized] rules

namespace UnityEngine
{
    internal static class Serialization
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();

        static bool IsEngineType(Type t) { return t.Assembly == typeof(Object).Assembly; }

        static bool IsBase(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
                || t == typeof(Transform) || t == typeof(object) || t == typeof(ValueType);
        }

        static Type ElementType(Type t)
        {
            if (t.IsArray) return t.GetElementType();
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return t.GetGenericArguments()[0];
            return null;
        }

        internal static bool IsSerializableType(Type t, bool allowCollection = true)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            Type element = ElementType(t);
            if (element != null) return allowCollection && IsSerializableType(element, false);
            if (t.IsGenericType || t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t)) return false;
            return IsEngineType(t) ? t.IsValueType || t.IsSerializable : t.IsSerializable;
        }

        // The fields Unity would serialize (engine types: all their data fields), declared below the engine's bases.
        internal static FieldInfo[] Fields(Type type)
        {
            FieldInfo[] result;
            if (s_fields.TryGetValue(type, out result)) return result;
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type t = type; t != null && !IsBase(t); t = t.BaseType)
            {
                bool engine = IsEngineType(t);
                foreach (FieldInfo f in t.GetFields(Flags))
                {
                    if (f.IsLiteral || f.IsNotSerialized) continue;
                    if (engine)
                    {
                        Type ft = f.FieldType;
                        if (ft.IsValueType || ft == typeof(string) || typeof(Object).IsAssignableFrom(ft) || ElementType(ft) != null)
                            if (!(f.IsInitOnly && !ft.IsValueType)) list.Add(f);
                    }
                    else if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsInitOnly && IsSerializableType(f.FieldType))
                        list.Add(f);
                }
            }
            result = list.ToArray();
            s_fields[type] = result;
            return result;
        }

        internal static void FillSerializedCollections(object target)
        {
            foreach (FieldInfo f in Fields(target.GetType()))
            {
                Type element = ElementType(f.FieldType);
                if (element == null || f.GetValue(target) != null) continue;
                f.SetValue(target, f.FieldType.IsArray ? (object)Array.CreateInstance(element, 0) : Activator.CreateInstance(f.FieldType));
            }
        }

        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo f in Fields(from.GetType()))
                f.SetValue(to, CopyValue(f.GetValue(from), f.FieldType, map, depth));
        }

        static object CopyValue(object value, Type type, Dictionary<Object, Object> map, int depth)
        {
            // A null stays null in the clone, even for a field of a serializable plain class;
            // Unity's serializer has no null for such fields and gives the clone a new default
            // instance.
            if (value == null) return null;
            Object o = value as Object;
            if ((object)o != null)
            {
                Object mapped;
                return map.TryGetValue(o, out mapped) ? mapped : o;
            }
            if (value is string || type.IsPrimitive || type.IsEnum) return value;
            Type element = ElementType(value.GetType());
            if (element != null)
            {
                IList source = (IList)value;
                if (value is Array)
                {
                    Array copy = Array.CreateInstance(element, source.Count);
                    for (int i = 0; i < source.Count; i++) copy.SetValue(CopyValue(source[i], element, map, depth), i);
                    return copy;
                }
                IList list = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in source) list.Add(CopyValue(item, element, map, depth));
                return list;
            }
            Type vt = value.GetType();
            if (vt.IsValueType || depth > 7
                || vt.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
                return value;
            // The copy takes the value's runtime type, so a subclass instance stays a subclass
            // with its extra fields; Unity serializes plain-class fields by their declared type
            // (without [SerializeReference]), so its clone holds only the declared class.
            object clone = Activator.CreateInstance(vt, true);
            // An engine object such as a UnityEvent: its runtime listeners are not serialized, the clone starts empty.
            if (!IsEngineType(vt)) CopyFields(value, clone, map, depth + 1);
            return clone;
        }
    }

    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3 position, Quaternion rotation, bool placed)
        {
            if ((object)original == null || !original) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject;
            if ((object)source == null && original is Component) source = ((Component)original).gameObject;
            if ((object)source == null) return original.CloneAsset();

            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject root;
            EngineLoop.s_creatingPrefab = true;
            try { root = CloneTree(source, map); }
            finally { EngineLoop.s_creatingPrefab = false; }
            foreach (KeyValuePair<Object, Object> pair in map)
                if (pair.Key is Component && !(pair.Key is Transform)) Serialization.CopyFields(pair.Key, pair.Value, map, 0);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                GameObject g = pair.Value as GameObject;
                if ((object)g != null)
                {
                    g.m_isPrefab = false;
                    EngineLoop.Register(g);
                }
            }
            root.name = source.name + "(Clone)";

            Transform t = root.m_transform;
            if (placed)
            {
                t.SetParentSilently(parent, false);
                t.position = position;
                t.rotation = rotation;
            }
            else if ((object)parent == null || worldSpace)
            {
                Vector3 p = source.m_transform.position;
                Quaternion r = source.m_transform.rotation;
                t.SetParentSilently(parent, false);
                t.position = p;
                t.rotation = r;
            }
            else t.SetParentSilently(parent, false);
            if (root.activeInHierarchy) EngineLoop.ActivationChanged(root, true);
            return map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject clone = new GameObject(source.name, source.m_transform is RectTransform ? new[] { typeof(RectTransform) } : null);
            clone.m_activeSelf = source.m_activeSelf;
            map[source] = clone;
            clone.m_transform.CopyFrom(source.m_transform);
            map[source.m_transform] = clone.m_transform;
            foreach (Component c in source.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.m_gameObject = clone;
                Behaviour b = c as Behaviour;
                if ((object)b != null) ((Behaviour)copy).SetEnabledSilently(b.enabled);
                clone.m_components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.m_transform.m_children)
            {
                GameObject childClone = CloneTree(child.m_gameObject, map);
                childClone.m_isPrefab = false;
                childClone.m_transform.SetParentSilently(clone.m_transform, false);
            }
            return clone;
        }
    }
}
