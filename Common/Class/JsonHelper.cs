/*
 * Turns JSON text into a typed object through Newtonsoft's JsonConvert.
 */
using Newtonsoft.Json;

namespace Common.Class
{
    public static class JsonHelper
    {
        public static T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
