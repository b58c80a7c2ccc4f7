// Stand-in for the SimpleJSON library (SimpleJSON.JSON, JSONNode, JSONArray): read-only nodes over
// System.Text.Json's parse; a missing key or index reads as an empty node that equals null.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;
            using (JsonDocument doc = JsonDocument.Parse(text))
                return JSONNode.Wrap(doc.RootElement.Clone());
        }
    }

    public class JSONNode
    {
        static readonly JSONNode missing = new JSONNode(default(JsonElement));

        // default(JsonElement) (kind Undefined) stands for a missing node.
        protected readonly JsonElement element;

        protected JSONNode(JsonElement element)
        {
            this.element = element;
        }

        internal static JSONNode Wrap(JsonElement element)
        {
            return element.ValueKind == JsonValueKind.Array ? new JSONArray(element) : new JSONNode(element);
        }

        bool IsNull => element.ValueKind == JsonValueKind.Undefined || element.ValueKind == JsonValueKind.Null;

        public virtual JSONNode this[int index] => missing;

        public JSONNode this[string key] =>
            element.ValueKind == JsonValueKind.Object && element.TryGetProperty(key, out JsonElement value) ? Wrap(value) : missing;

        public virtual int Count => element.ValueKind == JsonValueKind.Object ? element.EnumerateObject().Count() : 0;

        public string Value
        {
            get
            {
                switch (element.ValueKind)
                {
                    case JsonValueKind.String: return element.GetString();
                    case JsonValueKind.Number: return element.GetRawText();
                    case JsonValueKind.True: return "true";
                    case JsonValueKind.False: return "false";
                    default: return "";
                }
            }
        }

        public double AsDouble => double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : 0.0;
        public float AsFloat => (float)AsDouble;
        public int AsInt => int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : (int)AsDouble;

        public bool AsBool
        {
            get
            {
                string v = Value;
                // Text that is not true or false counts as true here only when it reads as a
                // non-zero number, so "yes" gives false; SimpleJSON counts any non-empty text as
                // true.
                return bool.TryParse(v, out bool b) ? b : AsDouble != 0.0;
            }
        }

        /// <summary>
        /// A node that is not an array gives an empty array here, where SimpleJSON returns null.
        /// </summary>
        public JSONArray AsArray => this as JSONArray ?? new JSONArray(default(JsonElement));

        public static implicit operator string(JSONNode node)
        {
            return node is null ? null : node.Value;
        }

        public static bool operator ==(JSONNode a, object b)
        {
            bool aNull = a is null || a.IsNull;
            if (b is null || b is JSONNode n && n.IsNull)
                return aNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(JSONNode a, object b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return this == obj;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return element.ValueKind == JsonValueKind.Undefined ? "" : element.GetRawText();
        }
    }

    public class JSONArray : JSONNode
    {
        readonly List<JSONNode> items;

        internal JSONArray(JsonElement element) : base(element)
        {
            items = element.ValueKind == JsonValueKind.Array ? element.EnumerateArray().Select(Wrap).ToList() : new List<JSONNode>();
        }

        public override JSONNode this[int index] => index >= 0 && index < items.Count ? items[index] : base[index];

        public override int Count => items.Count;
    }
}
