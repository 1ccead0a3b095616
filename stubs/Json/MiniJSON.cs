// Stand-in for MiniJSON: Json.Serialize of dictionaries, lists and primitives, handed on to
// Newtonsoft.Json.
using Newtonsoft.Json;

namespace MiniJSON
{
    public static class Json
    {
        public static string Serialize(object obj) { return JsonConvert.SerializeObject(obj); }
    }
}
