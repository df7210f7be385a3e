// Stands in for the SimpleJSON library: JSON.Parse gives a JSONNode tree read through indexers and
// As* conversions (the map file in LocationController). Parsing is handed to System.Text.Json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;

namespace SimpleJSON
{
    enum JSONNodeType { Array, Object, String, Number, NullValue, Boolean }

    public static class JSON
    {
        public static JSONNode Parse(string json)
        {
            using (JsonDocument document = JsonDocument.Parse(json))
            {
                return JSONNode.From(document.RootElement);
            }
        }
    }

    public class JSONNode
    {
        readonly List<JSONNode> items = new List<JSONNode>();
        readonly List<string> names = new List<string>();
        readonly JSONNodeType tag;
        readonly string value;

        JSONNode(JSONNodeType tag, string value)
        {
            this.tag = tag;
            this.value = value;
        }

        internal static JSONNode From(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    JSONNode obj = new JSONNode(JSONNodeType.Object, null);
                    foreach (JsonProperty property in element.EnumerateObject())
                    {
                        obj.names.Add(property.Name);
                        obj.items.Add(From(property.Value));
                    }
                    return obj;
                case JsonValueKind.Array:
                    JSONNode array = new JSONNode(JSONNodeType.Array, null);
                    foreach (JsonElement item in element.EnumerateArray()) array.items.Add(From(item));
                    return array;
                case JsonValueKind.String:
                    return new JSONNode(JSONNodeType.String, element.GetString());
                case JsonValueKind.Number:
                    return new JSONNode(JSONNodeType.Number, element.GetRawText());
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return new JSONNode(JSONNodeType.Boolean, element.GetBoolean() ? "true" : "false");
                default:
                    return new JSONNode(JSONNodeType.NullValue, null);
            }
        }

        public int Count { get { return items.Count; } }

        // The element at the index, null when there is none.
        public JSONNode this[int index]
        {
            get { return index >= 0 && index < items.Count ? items[index] : null; }
        }

        // The named field, null when there is none.
        public JSONNode this[string name]
        {
            // A missing name gives null here, so reading Value or AsInt from it throws
            // NullReferenceException, while SimpleJSON gives a placeholder node whose Value is
            // empty and whose numbers are 0.
            get
            {
                int index = names.IndexOf(name);
                return index < 0 ? null : items[index];
            }
        }

        public IEnumerable<JSONNode> Children { get { return items; } }

        // The text of a string, number or boolean; empty for arrays, objects and null.
        public string Value { get { return value ?? string.Empty; } }

        public int AsInt { get { return (int)AsDouble; } }
        public float AsFloat { get { return (float)AsDouble; } }

        double AsDouble
        {
            get
            {
                double result;
                return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : 0;
            }
        }

        public bool AsBool
        {
            get
            {
                bool result;
                if (bool.TryParse(value, out result)) return result;
                // Text that is not a boolean counts as true only when it reads as a non-zero
                // number, so "yes" gives false, while SimpleJSON counts any non-empty text as
                // true.
                return AsDouble != 0;
            }
        }

        public JSONNode AsArray { get { return tag == JSONNodeType.Array ? this : null; } }
        public JSONNode AsObject { get { return tag == JSONNodeType.Object ? this : null; } }

        public static implicit operator string(JSONNode node)
        {
            return node == null ? null : node.Value;
        }

        public override string ToString()
        {
            switch (tag)
            {
                case JSONNodeType.Array:
                    return "[" + string.Join(",", items.ConvertAll(item => item.ToString())) + "]";
                case JSONNodeType.Object:
                    List<string> fields = new List<string>();
                    for (int k = 0; k < names.Count; k++) fields.Add(JsonSerializer.Serialize(names[k]) + ":" + items[k]);
                    return "{" + string.Join(",", fields) + "}";
                case JSONNodeType.String:
                    return JsonSerializer.Serialize(value);
                case JSONNodeType.NullValue:
                    return "null";
                default:
                    return value;
            }
        }
    }
}
