using BitFactory.Logging;
using Newtonsoft.Json;

namespace Agent.Common
{
    /// <summary>
    /// JSON for the browser messages and the HTTP contracts of the wrappers.
    /// </summary>
    public static class MessageBroker
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Include
        };

        /// <summary>
        /// The program's logger, set at start; the behaviors log through it.
        /// </summary>
        public static Logger Logger { get; set; }

        public static string Serialize(object value)
        {
            return JsonConvert.SerializeObject(value, Settings);
        }

        public static T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, Settings);
        }
    }
}
