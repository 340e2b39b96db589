using Newtonsoft.Json;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Utils
{
    /// <summary>
    /// JSON text of objects for the logs.
    /// </summary>
    public static class JsonConverter
    {
        public static string SerializeObject(object value) => JsonConvert.SerializeObject(value);
    }
}
