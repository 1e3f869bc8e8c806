/*
 * Parses JSON text into a new object of type T with Newtonsoft.Json.
 */
using Newtonsoft.Json;

namespace TELNERIO.Domain.Helpers
{
    public static class JsonHelper
    {
        public static T JsonDeserializeByObj<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
