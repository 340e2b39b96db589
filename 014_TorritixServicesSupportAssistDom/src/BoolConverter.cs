namespace Torritix.Services.SupportAssist.DomainModel
{
    using Newtonsoft.Json;
    using System;

    /// <summary>
    /// Custom bool converter extending Newtonsoft Json.Net infrastructure
    /// </summary>
    public class BoolConverter : JsonConverter
    {
        /// <summary>
        /// Function that implements Write function of Json.Net to write the bool value
        /// </summary>
        /// <param name="writer">Json writer used in serialization</param>
        /// <param name="value">Value to be serialized</param>
        /// <param name="serializer">Json serializer used in serialization</param>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // The cast throws if value is not a bool, so this converter only fits bool members.
            writer.WriteValue((bool)value);
        }

        /// <summary>
        /// Function that implements Read function of Json.Net to return bool equivalent
        /// of "true" or "false"
        /// </summary>
        /// <param name="reader">Json reader used in deserialization</param>
        /// <param name="objectType">Type of object to deserialized into</param>
        /// <param name="existingValue">Existing object into which to deserialize</param>
        /// <param name="serializer">Json serializer used in deserialization</param>
        /// <returns>bool equivalent of "true" or "false"</returns>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A JSON null or the text "false" in any letter case gives false; any other token,
            // including 0, "no" or an empty string, gives true.
            if (reader.Value == null || reader.Value.ToString().ToLower() == "false")
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Function that indicates if current converter can convert the given type of object
        /// </summary>
        /// <param name="objectType">Type of the object</param>
        /// <returns>true if can be converted; false otherwise</returns>
        public override bool CanConvert(Type objectType)
        {
            // Only plain bool qualifies; a nullable bool member is not handled by this converter.
            return objectType == typeof(bool);
        }
    }
}
