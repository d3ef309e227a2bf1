// Stand-in for the SimpleJSON library: the parse, indexing, array and string conversion the plugin uses, handed
// on to System.Text.Json.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace SimpleJSON
{
    public class JSONNode
    {
        protected readonly JsonElement element;

        internal JSONNode(JsonElement element) => this.element = element;

        /// <summary>Throws on text that is not JSON.</summary>
        public static JSONNode Parse(string aJSON)
        {
            using (var document = JsonDocument.Parse(aJSON))
            {
                return new JSONNode(document.RootElement.Clone());
            }
        }

        /// <summary>The member under aKey; an empty node where there is none.</summary>
        public JSONNode this[string aKey] =>
            new JSONNode(element.ValueKind == JsonValueKind.Object && element.TryGetProperty(aKey, out var member) ? member : default);

        public JSONArray AsArray => new JSONArray(element);

        public static implicit operator string(JSONNode d) => d.element.ValueKind == JsonValueKind.String ? d.element.GetString() : null;
    }

    public class JSONArray : JSONNode, IEnumerable<JSONNode>
    {
        internal JSONArray(JsonElement element) : base(element) { }

        /// <summary>The array's elements; none where the node is no array.</summary>
        public IEnumerator<JSONNode> GetEnumerator() =>
            (element.ValueKind == JsonValueKind.Array ? element.EnumerateArray().Select(item => new JSONNode(item)) : Enumerable.Empty<JSONNode>()).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
