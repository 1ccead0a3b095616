// Stand-in for SimpleJSON: JSON.Parse to a JSONNode with a by-name indexer and Value, handed on
// to Newtonsoft.Json. A missing member gives an empty node (Value "") as SimpleJSON does.
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
    public class JSONNode
    {
        private readonly JToken token;

        internal JSONNode(JToken token) { this.token = token; }

        public JSONNode this[string name] { get { return new JSONNode((token as JObject)?[name]); } }

        /// <summary>The text of a string, number or bool; "" for anything else.</summary>
        public string Value { get { return token is JValue v && v.Value != null ? v.ToString() : ""; } }

        public override string ToString() { return token?.ToString() ?? ""; }
    }

    public static class JSON
    {
        public static JSONNode Parse(string json) { return new JSONNode(JToken.Parse(json)); }
    }
}
