/*
 * Newtonsoft.Json converter that writes a System.Version as its dotted text and reads it back. A
 * null, or text that is no version, reads as a null Version instead of throwing.
 */
using System;
using Newtonsoft.Json;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Json
{
    /// <summary>
    /// A Version as its text ("1.2.3.4"); null or text that is no version reads as null.
    /// </summary>
    public class VersionJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(Version);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;
            // TryParse needs two to four parts: "1.2" reads, but "1" or "1.x" gives null.
            return Version.TryParse(Convert.ToString(reader.Value, System.Globalization.CultureInfo.InvariantCulture), out Version version) ? version : null;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Version.ToString writes only the parts that are set, so 1.2 writes "1.2".
            if (value == null)
                writer.WriteNull();
            else
                writer.WriteValue(value.ToString());
        }
    }
}
