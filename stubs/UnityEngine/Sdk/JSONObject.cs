// Stand-in for the JSONObject asset (a JSON value with fields, list and typed accessors).
// Parsing is handed on to System.Text.Json.
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

public class JSONObject
{
    public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL, BAKED }

    public Type type = Type.NULL;
    public List<JSONObject> list = new List<JSONObject>();
    public List<string> keys = new List<string>();
    public string str = string.Empty;
    public float n;
    public bool b;

    public JSONObject() { }

    public JSONObject(Type t)
    {
        type = t;
    }

    public JSONObject(string json) : this(json, -2, false, false) { }

    /// <summary>
    /// maxDepth, storeExcessLevels and strict are ignored here, unlike the asset's parser, and JSON
    /// that System.Text.Json rejects leaves a NULL object.
    /// </summary>
    public JSONObject(string json, int maxDepth, bool storeExcessLevels, bool strict)
    {
        try
        {
            using (JsonDocument doc = JsonDocument.Parse(json))
            {
                Read(doc.RootElement);
            }
        }
        catch (JsonException)
        {
            type = Type.NULL;
        }
    }

    JSONObject(JsonElement e)
    {
        Read(e);
    }

    void Read(JsonElement e)
    {
        switch (e.ValueKind)
        {
            case JsonValueKind.Object:
                type = Type.OBJECT;
                foreach (JsonProperty p in e.EnumerateObject())
                {
                    keys.Add(p.Name);
                    list.Add(new JSONObject(p.Value));
                }
                break;
            case JsonValueKind.Array:
                type = Type.ARRAY;
                foreach (JsonElement item in e.EnumerateArray()) list.Add(new JSONObject(item));
                break;
            case JsonValueKind.String:
                type = Type.STRING;
                str = e.GetString();
                break;
            case JsonValueKind.Number:
                type = Type.NUMBER;
                n = (float)e.GetDouble();
                break;
            case JsonValueKind.True:
            case JsonValueKind.False:
                type = Type.BOOL;
                b = e.GetBoolean();
                break;
            default:
                type = Type.NULL;
                break;
        }
    }

    public int Count { get { return list.Count; } }

    public bool HasField(string name) { return type == Type.OBJECT && keys.Contains(name); }

    public JSONObject GetField(string name)
    {
        int i = keys.IndexOf(name);
        return i >= 0 ? list[i] : null;
    }

    public JSONObject this[string name] { get { return GetField(name); } }

    public JSONObject this[int index] { get { return list[index]; } }

    public void AddField(string name, JSONObject obj)
    {
        if (type != Type.OBJECT)
        {
            type = Type.OBJECT;
            list.Clear();
            keys.Clear();
        }
        keys.Add(name);
        list.Add(obj);
    }

    public void AddField(string name, string value) { AddField(name, new JSONObject(Type.STRING) { str = value }); }
    public void AddField(string name, int value) { AddField(name, new JSONObject(Type.NUMBER) { n = value }); }
    public void AddField(string name, float value) { AddField(name, new JSONObject(Type.NUMBER) { n = value }); }
    public void AddField(string name, bool value) { AddField(name, new JSONObject(Type.BOOL) { b = value }); }

    public void Add(JSONObject obj)
    {
        type = Type.ARRAY;
        list.Add(obj);
    }

    public override string ToString()
    {
        StringBuilder sb = new StringBuilder();
        Write(sb);
        return sb.ToString();
    }

    void Write(StringBuilder sb)
    {
        switch (type)
        {
            case Type.OBJECT:
                sb.Append('{');
                for (int i = 0; i < list.Count; i++)
                {
                    if (i > 0) sb.Append(',');
                    sb.Append(JsonSerializer.Serialize(keys[i])).Append(':');
                    list[i].Write(sb);
                }
                sb.Append('}');
                break;
            case Type.ARRAY:
                sb.Append('[');
                for (int i = 0; i < list.Count; i++)
                {
                    if (i > 0) sb.Append(',');
                    list[i].Write(sb);
                }
                sb.Append(']');
                break;
            case Type.STRING: sb.Append(JsonSerializer.Serialize(str)); break;
            case Type.NUMBER: sb.Append(n.ToString("R", CultureInfo.InvariantCulture)); break;
            case Type.BOOL: sb.Append(b ? "true" : "false"); break;
            // BAKED is written as null here; the asset's JSONObject writes a BAKED object's str
            // unchanged, as raw JSON.
            default: sb.Append("null"); break;
        }
    }
}
