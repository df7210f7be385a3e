// Stands in for Unity's UnityEngine.JsonUtility with Unity's serializer rules: public and [SerializeField] fields
// (not static, readonly or [NonSerialized]) of [Serializable] types, lists and arrays of them, no dictionaries,
// no properties, nested lists skipped, a null nested object written as a default one. System.Text.Json does the parsing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        const int MaxDepth = 10;

        public static string ToJson(object obj) { return ToJson(obj, false); }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            using (var stream = new MemoryStream())
            {
                using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = prettyPrint, IndentSize = 4, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                {
                    if (IsPlainValue(obj.GetType()) || IsList(obj.GetType()))
                    {
                        writer.WriteStartObject();
                        writer.WriteEndObject();
                    }
                    else
                        WriteObject(writer, obj, obj.GetType(), 0);
                }
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type == null) throw new ArgumentNullException("type");
            if (IsPlainValue(type) || IsList(type) || type.IsAbstract || typeof(UnityEngine.Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            object obj = NewInstance(type);
            Fill(json, obj);
            return obj;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null) throw new ArgumentNullException("objectToOverwrite");
            if (string.IsNullOrEmpty(json)) return;
            Fill(json, objectToOverwrite);
        }

        static void Fill(string json, object obj)
        {
            JsonDocument doc;
            try
            {
                doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true });
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
            using (doc)
            {
                if (doc.RootElement.ValueKind != JsonValueKind.Object)
                    throw new ArgumentException("JSON must represent an object type.");
                ReadObject(doc.RootElement, obj, 0);
            }
        }

        // ---- which fields and types take part

        static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            var chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                if (t.Assembly == typeof(JsonUtility).Assembly && typeof(UnityEngine.Object).IsAssignableFrom(t)) break;
                chain.Insert(0, t);
            }
            foreach (Type t in chain)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (!IsSerializableType(f.FieldType, true)) continue;
                    yield return f;
                }
            }
        }

        static bool IsPlainValue(Type t)
        {
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal);
        }

        static bool IsList(Type t)
        {
            return t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>));
        }

        static Type ElementType(Type t)
        {
            return t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
        }

        static bool IsSerializableType(Type t, bool allowList)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return t != typeof(IntPtr) && t != typeof(UIntPtr);
            if (IsList(t)) return allowList && (!t.IsArray || t.GetArrayRank() == 1) && IsSerializableType(ElementType(t), false);
            if (typeof(UnityEngine.Object).IsAssignableFrom(t)) return false;
            if (t.IsAbstract || t.IsInterface || t.IsPointer || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.Namespace != null && (t.Namespace == "System" || t.Namespace.StartsWith("System."))) return false;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        static object NewInstance(Type type)
        {
            if (type.IsValueType) return Activator.CreateInstance(type);
            ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
        }

        // ---- writing

        static void WriteObject(Utf8JsonWriter w, object obj, Type type, int depth)
        {
            w.WriteStartObject();
            foreach (FieldInfo f in SerializedFields(type))
            {
                Type ft = f.FieldType;
                if (!IsPlainValue(ft) && !IsList(ft) && depth >= MaxDepth) continue;
                w.WritePropertyName(f.Name);
                WriteValue(w, f.GetValue(obj), ft, depth + 1);
            }
            w.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter w, object value, Type type, int depth)
        {
            if (type == typeof(string)) { w.WriteStringValue((string)value ?? ""); return; }
            if (type == typeof(bool)) { w.WriteBooleanValue((bool)value); return; }
            if (type.IsEnum) { w.WriteNumberValue(Convert.ToInt64(value)); return; }
            if (type == typeof(float) || type == typeof(double))
            {
                double d = Convert.ToDouble(value);
                if (double.IsNaN(d) || double.IsInfinity(d)) w.WriteStringValue(d.ToString(CultureInfo.InvariantCulture));
                else if (type == typeof(float)) w.WriteNumberValue((float)value);
                else w.WriteNumberValue(d);
                return;
            }
            if (type == typeof(ulong)) { w.WriteNumberValue((ulong)value); return; }
            if (type == typeof(char)) { w.WriteNumberValue((char)value); return; }
            if (type.IsPrimitive) { w.WriteNumberValue(Convert.ToInt64(value)); return; }
            if (IsList(type))
            {
                Type et = ElementType(type);
                w.WriteStartArray();
                if (value != null)
                    foreach (object item in (IEnumerable)value)
                    {
                        if (!IsPlainValue(et) && depth >= MaxDepth) break;
                        WriteValue(w, item, et, depth);
                    }
                w.WriteEndArray();
                return;
            }
            WriteObject(w, value ?? NewInstance(type), type, depth);
        }

        // ---- reading

        static void ReadObject(JsonElement element, object obj, int depth)
        {
            foreach (FieldInfo f in SerializedFields(obj.GetType()))
            {
                JsonElement value;
                if (!element.TryGetProperty(f.Name, out value)) continue;
                bool ok;
                object converted = ReadValue(value, f.FieldType, f.GetValue(obj), depth + 1, out ok);
                if (ok) f.SetValue(obj, converted);
            }
        }

        static object ReadValue(JsonElement e, Type type, object existing, int depth, out bool ok)
        {
            ok = true;
            if (type == typeof(string))
            {
                switch (e.ValueKind)
                {
                    case JsonValueKind.String: return e.GetString();
                    case JsonValueKind.Null: return null;
                    case JsonValueKind.Number:
                    case JsonValueKind.True:
                    case JsonValueKind.False: return e.GetRawText();
                }
                ok = false;
                return null;
            }
            if (type == typeof(bool))
            {
                if (e.ValueKind == JsonValueKind.True || e.ValueKind == JsonValueKind.False) return e.GetBoolean();
                double n;
                if (TryNumber(e, out n)) return n != 0;
                ok = false;
                return null;
            }
            if (type.IsPrimitive || type.IsEnum || type == typeof(decimal))
            {
                if (type.IsEnum && e.ValueKind == JsonValueKind.String)
                {
                    object parsed;
                    if (Enum.TryParse(type, e.GetString(), out parsed)) return parsed;
                }
                long l;
                if (e.ValueKind == JsonValueKind.Number && e.TryGetInt64(out l) && type != typeof(float) && type != typeof(double))
                    return type.IsEnum ? Enum.ToObject(type, l) : Convert.ChangeType(l, type, CultureInfo.InvariantCulture);
                double d;
                if (TryNumber(e, out d))
                {
                    if (type.IsEnum) return Enum.ToObject(type, (long)d);
                    if (type == typeof(float)) return (float)d;
                    if (type == typeof(double)) return d;
                    return Convert.ChangeType(Math.Truncate(d), type, CultureInfo.InvariantCulture);
                }
                ok = false;
                return null;
            }
            if (IsList(type))
            {
                if (e.ValueKind != JsonValueKind.Array) { ok = false; return null; }
                Type et = ElementType(type);
                var items = new List<object>();
                foreach (JsonElement item in e.EnumerateArray())
                {
                    bool itemOk;
                    object v = ReadValue(item, et, null, depth, out itemOk);
                    items.Add(itemOk ? v : (et.IsValueType ? Activator.CreateInstance(et) : null));
                }
                if (type.IsArray)
                {
                    Array array = Array.CreateInstance(et, items.Count);
                    for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
                    return array;
                }
                var list = (IList)Activator.CreateInstance(type);
                foreach (object v in items) list.Add(v);
                return list;
            }
            if (e.ValueKind != JsonValueKind.Object || depth > MaxDepth) { ok = false; return null; }
            object target = existing ?? NewInstance(type);
            ReadObject(e, target, depth);
            return target;
        }

        static bool TryNumber(JsonElement e, out double d)
        {
            if (e.ValueKind == JsonValueKind.Number) return e.TryGetDouble(out d);
            if (e.ValueKind == JsonValueKind.String)
                return double.TryParse(e.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out d);
            d = 0;
            return false;
        }
    }
}
