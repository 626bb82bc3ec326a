// Stand-in for SimpleJSON: only what BeatSaberBot calls; the parsing is handed on to Newtonsoft.Json.
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string text)
        {
            return new JSONNode(JToken.Parse(text));
        }
    }

    public class JSONNode
    {
        private readonly JToken token;

        public JSONNode(JToken token)
        {
            this.token = token;
        }

        public JSONNode this[object key] => new JSONNode(token?[key]);

        public int Count => token is JContainer container ? container.Count : 0;

        public static explicit operator string(JSONNode node) => (string)node.token;
    }
}
