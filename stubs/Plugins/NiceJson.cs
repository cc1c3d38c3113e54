// Stand-in for the NiceJson plug-in (JSON nodes, as DocumentManager and GoogleSpreadsheet read the spreadsheet
// sheets): parsing is handed on to Newtonsoft.Json; a node casts leniently to text and numbers, a number giving
// invariant text and numeric text giving a number.
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NiceJson
{
    public class JsonNode
    {
        internal readonly JToken Token;

        internal JsonNode(JToken token) { Token = token; }

        internal static JsonNode Wrap(JToken token)
        {
            if (token == null)
                return null;
            if (token is JArray)
                return new JsonArray(token);
            if (token is JObject)
                return new JsonObject(token);
            return new JsonNode(token);
        }

        /// <summary>Parses as JToken.Parse does, but text that looks like a date stays text.</summary>
        public static JsonNode ParseJsonString(string json)
        {
            using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
            {
                JToken token = JToken.ReadFrom(reader);
                while (reader.Read())
                {
                    // anything but a comment after the value throws, as in JToken.Parse
                }
                return Wrap(token);
            }
        }

        public string ToJsonString() { return Token.ToString(Newtonsoft.Json.Formatting.None); }

        public static explicit operator string(JsonNode node)
        {
            if (node == null || node.Token.Type == JTokenType.Null)
                return null;
            var value = node.Token as JValue;
            if (value == null)
                return node.ToJsonString();
            return System.Convert.ToString(value.Value, CultureInfo.InvariantCulture);
        }

        public static explicit operator int(JsonNode node)
        {
            return System.Convert.ToInt32(((JValue)node.Token).Value, CultureInfo.InvariantCulture);
        }
    }

    public class JsonObject : JsonNode
    {
        internal JsonObject(JToken token) : base(token) { }

        public JsonNode this[string key] { get { return Wrap(((JObject)Token)[key]); } }
    }

    public class JsonArray : JsonNode
    {
        internal JsonArray(JToken token) : base(token) { }

        public int Count { get { return ((JArray)Token).Count; } }

        public JsonNode this[int index] { get { return Wrap(((JArray)Token)[index]); } }
    }
}
