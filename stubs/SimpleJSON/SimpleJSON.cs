/*
 * Replacement of the SimpleJSON library, which no registry serves: the members the scripts call,
 * read-only, over System.Text.Json. A JSON null's Value is "null"; a missing key's Value is "".
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;

namespace SimpleJSON
{
    public class JSONNode : IEnumerable<JSONNode>
    {
        protected readonly JsonElement? element;

        protected JSONNode(JsonElement? element)
        {
            this.element = element;
        }

        public static JSONNode Parse(string json)
        {
            return new JSONNode(JsonDocument.Parse(json).RootElement.Clone());
        }

        public JSONNode this[string key] =>
            new JSONNode(element?.ValueKind == JsonValueKind.Object && element.Value.TryGetProperty(key, out JsonElement v) ? v : (JsonElement?)null);

        public JSONNode this[int index] =>
            new JSONNode(element?.ValueKind == JsonValueKind.Array && index >= 0 && index < element.Value.GetArrayLength() ? element.Value[index] : (JsonElement?)null);

        public string Value
        {
            get
            {
                if (element == null)
                {
                    return "";
                }
                switch (element.Value.ValueKind)
                {
                    case JsonValueKind.String:
                        return element.Value.GetString();
                    case JsonValueKind.Null:
                        return "null";
                    default:
                        return element.Value.GetRawText();
                }
            }
        }

        public int AsInt => (int)AsDouble;

        public double AsDouble => double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : 0;

        /// <summary>
        /// SimpleJSON gives true for any non-empty value other than "true" or "false". Here only a
        /// value that parses as true does.
        /// </summary>
        public bool AsBool => bool.TryParse(Value, out bool b) && b;

        /// <summary>
        /// SimpleJSON's AsArray gives null for a non-array node. Here it gives an empty JSONArray
        /// with Count 0.
        /// </summary>
        public JSONArray AsArray => new JSONArray(element?.ValueKind == JsonValueKind.Array ? element : null);

        public IEnumerator<JSONNode> GetEnumerator()
        {
            IEnumerable<JsonElement> items = element?.ValueKind == JsonValueKind.Array ? element.Value.EnumerateArray() : Enumerable.Empty<JsonElement>();
            return items.Select(e => new JSONNode(e)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class JSONArray : JSONNode
    {
        internal JSONArray(JsonElement? element) : base(element)
        {
        }

        public int Count => element?.GetArrayLength() ?? 0;
    }

    public static class JSON
    {
        public static JSONNode Parse(string json)
        {
            return JSONNode.Parse(json);
        }
    }
}
