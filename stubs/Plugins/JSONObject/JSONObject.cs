// Stands in for the JSONObject asset-store library (global namespace): a JSON value tree the game
// reads and builds. Parsing is handed to System.Text.Json; printing writes real JSON.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

public class JSONObject
{
    public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

    public Type type = Type.NULL;
    public List<JSONObject> list = new List<JSONObject>();
    public List<string> keys = new List<string>();
    public string str;
    public float n;
    public long i;
    public bool b;

    // the number as written or parsed, printed without float rounding
    double number;
    bool isInteger;

    public JSONObject() { }

    public JSONObject(Type t)
    {
        type = t;
    }

    JSONObject(bool value)
    {
        type = Type.BOOL;
        b = value;
    }

    JSONObject(long value)
    {
        SetNumber(value, true);
    }

    JSONObject(double value)
    {
        SetNumber(value, Math.Floor(value) == value && Math.Abs(value) < 9e15);
    }

    // Parses JSON text; text that is not JSON gives a NULL object.
    public JSONObject(string json)
    {
        if (string.IsNullOrWhiteSpace(json)) return;
        try
        {
            using (JsonDocument document = JsonDocument.Parse(json))
            {
                CopyFrom(document.RootElement);
            }
        }
        catch (JsonException)
        {
            type = Type.NULL;
            list.Clear();
            keys.Clear();
        }
    }

    static JSONObject StringObject(string value) { return new JSONObject { type = Type.STRING, str = value }; }

    public bool IsNull { get { return type == Type.NULL; } }
    public bool IsString { get { return type == Type.STRING; } }
    public bool IsNumber { get { return type == Type.NUMBER; } }
    public bool IsObject { get { return type == Type.OBJECT; } }
    public bool IsArray { get { return type == Type.ARRAY; } }

    public int Count { get { return list.Count; } }

    public JSONObject this[int index]
    {
        get { return index >= 0 && index < list.Count ? list[index] : null; }
    }

    // The field's value, null when the object has no such field.
    public JSONObject this[string name]
    {
        get { return GetField(name); }
    }

    public bool HasField(string name)
    {
        return type == Type.OBJECT && keys.IndexOf(name) >= 0;
    }

    public JSONObject GetField(string name)
    {
        if (type != Type.OBJECT) return null;
        int index = keys.IndexOf(name);
        return index < 0 ? null : list[index];
    }

    // Adds the field, or replaces its value when the object has it; a NULL value becomes an object.
    public void AddField(string name, JSONObject value)
    {
        if (type == Type.NULL) type = Type.OBJECT;
        if (type != Type.OBJECT) throw new InvalidOperationException("JSONObject: AddField on a " + type + " value");
        if (value == null) value = new JSONObject();
        int index = keys.IndexOf(name);
        if (index >= 0)
        {
            list[index] = value;
        }
        else
        {
            keys.Add(name);
            list.Add(value);
        }
    }

    public void AddField(string name, string value) { AddField(name, value == null ? new JSONObject() : StringObject(value)); }
    public void AddField(string name, bool value) { AddField(name, new JSONObject(value)); }
    public void AddField(string name, int value) { AddField(name, new JSONObject((long)value)); }
    public void AddField(string name, long value) { AddField(name, new JSONObject(value)); }
    public void AddField(string name, float value) { AddField(name, new JSONObject(double.Parse(value.ToString("R", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture))); }

    /// <summary>
    /// In the library, SetField removes an existing field and appends it again, which moves it to
    /// the end. Here it keeps its place.
    /// </summary>
    public void SetField(string name, JSONObject value) { AddField(name, value); }
    public void SetField(string name, string value) { AddField(name, value); }
    public void SetField(string name, bool value) { AddField(name, value); }
    public void SetField(string name, int value) { AddField(name, value); }
    public void SetField(string name, long value) { AddField(name, value); }
    public void SetField(string name, float value) { AddField(name, value); }

    public override string ToString()
    {
        return Print(false);
    }

    public string Print(bool pretty = false)
    {
        JsonWriterOptions options = new JsonWriterOptions { Indented = pretty, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        using (MemoryStream stream = new MemoryStream())
        {
            using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, options))
            {
                Write(writer);
            }
            return Encoding.UTF8.GetString(stream.ToArray());
        }
    }

    void SetNumber(double value, bool integer)
    {
        type = Type.NUMBER;
        number = value;
        isInteger = integer;
        n = (float)value;
        i = (long)value;
    }

    void CopyFrom(JsonElement element)
    {
        switch (element.ValueKind)
        {
            case JsonValueKind.Object:
                type = Type.OBJECT;
                foreach (JsonProperty property in element.EnumerateObject())
                {
                    JSONObject value = new JSONObject();
                    value.CopyFrom(property.Value);
                    AddField(property.Name, value);
                }
                break;
            case JsonValueKind.Array:
                type = Type.ARRAY;
                foreach (JsonElement item in element.EnumerateArray())
                {
                    JSONObject value = new JSONObject();
                    value.CopyFrom(item);
                    list.Add(value);
                }
                break;
            case JsonValueKind.String:
                type = Type.STRING;
                str = element.GetString();
                break;
            case JsonValueKind.Number:
                long whole;
                if (element.TryGetInt64(out whole)) SetNumber(whole, true);
                else SetNumber(element.GetDouble(), false);
                break;
            case JsonValueKind.True:
            case JsonValueKind.False:
                type = Type.BOOL;
                b = element.GetBoolean();
                break;
            default:
                type = Type.NULL;
                break;
        }
    }

    void Write(Utf8JsonWriter writer)
    {
        switch (type)
        {
            case Type.OBJECT:
                writer.WriteStartObject();
                for (int k = 0; k < keys.Count; k++)
                {
                    writer.WritePropertyName(keys[k]);
                    list[k].Write(writer);
                }
                writer.WriteEndObject();
                break;
            case Type.ARRAY:
                writer.WriteStartArray();
                foreach (JSONObject item in list) item.Write(writer);
                writer.WriteEndArray();
                break;
            case Type.STRING:
                if (str == null) writer.WriteNullValue();
                else writer.WriteStringValue(str);
                break;
            case Type.NUMBER:
                if (isInteger) writer.WriteNumberValue((long)number);
                else if (double.IsNaN(number) || double.IsInfinity(number)) writer.WriteNullValue();
                else writer.WriteRawValue(number.ToString("R", CultureInfo.InvariantCulture));
                break;
            case Type.BOOL:
                writer.WriteBooleanValue(b);
                break;
            default:
                writer.WriteNullValue();
                break;
        }
    }
}
