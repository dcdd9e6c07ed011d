// Stand-in for the SimpleJSON library: JSON.Parse, JSONNode and JSONArray as the game reads them,
// handing the parsing to System.Text.Json.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json.Nodes;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string aJSON)
        {
            return new JSONNode(JsonNode.Parse(aJSON));
        }
    }

    /// <summary>
    /// A missing item or member reads as an empty node: Value "", AsInt 0.
    /// </summary>
    public class JSONNode : IEnumerable<KeyValuePair<string, JSONNode>>
    {
        protected readonly JsonNode node;

        internal JSONNode(JsonNode node)
        {
            this.node = node;
        }

        public JSONNode this[int aIndex] => new JSONNode(node is JsonArray array && aIndex >= 0 && aIndex < array.Count ? array[aIndex] : null);

        public JSONNode this[string aKey] => new JSONNode(node is JsonObject obj && obj.TryGetPropertyValue(aKey, out JsonNode member) ? member : null);

        public string Value
        {
            get
            {
                if (node is JsonValue value)
                {
                    return value.TryGetValue(out string text) ? text : value.ToJsonString();
                }
                return string.Empty;
            }
        }

        public int AsInt => double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double number) ? (int)number : 0;

        public JSONArray AsArray => node is JsonArray ? new JSONArray(node) : null;

        public IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator()
        {
            // Only an array's items are enumerated here, each with an empty key, so an object
            // yields nothing; SimpleJSON enumerates an object's members with their names.
            if (node is JsonArray array)
            {
                foreach (JsonNode item in array)
                {
                    yield return new KeyValuePair<string, JSONNode>(string.Empty, new JSONNode(item));
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// The node as JSON text.
        /// </summary>
        public override string ToString()
        {
            return node?.ToJsonString() ?? "null";
        }
    }

    public class JSONArray : JSONNode
    {
        internal JSONArray(JsonNode node) : base(node)
        {
        }

        public int Count => ((JsonArray)node).Count;
    }
}
