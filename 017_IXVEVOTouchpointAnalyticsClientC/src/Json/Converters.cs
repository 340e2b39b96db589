/*
 * Newtonsoft.Json converters that give TimeSpan and DateTime, and their nullable forms, a
 * culture-independent text form. WriteJson turns each value into text and ReadJson reads it back.
 * A JSON null reads as null for the nullable type and as the zero value otherwise.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Json
{
    /// <summary>
    /// A TimeSpan written as "d.hh:mm:ss" text; a number is read as milliseconds.
    /// </summary>
    public class TouchpointAnalyticsClientTimeSpanConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(TimeSpan) || objectType == typeof(TimeSpan?);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            switch (reader.TokenType)
            {
                case JsonToken.Null:
                    return objectType == typeof(TimeSpan?) ? (object)null : TimeSpan.Zero;
                case JsonToken.Integer:
                case JsonToken.Float:
                    // A number counts as milliseconds, so 1500 reads as 00:00:01.5.
                    return TimeSpan.FromMilliseconds(Convert.ToDouble(reader.Value, CultureInfo.InvariantCulture));
                default:
                    // Any other token, usually a string, goes through TimeSpan.Parse, so
                    // "1.02:03:04" is 1 day, 2 h, 3 min and 4 s. Text that is no time span throws
                    // FormatException.
                    return TimeSpan.Parse(Convert.ToString(reader.Value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // The "c" format writes [-][d.]hh:mm:ss[.fffffff]; 1 day, 2 h, 3 min and 4 s becomes
            // "1.02:03:04", which the string branch reads back.
            writer.WriteValue(((TimeSpan)value).ToString("c", CultureInfo.InvariantCulture));
        }
    }

    /// <summary>
    /// A DateTime written in a fixed format (invariant culture), by default ISO 8601 round-trip.
    /// </summary>
    public class TouchpointAnalyticsClientDateTimeConverter : JsonConverter
    {
        private readonly string _format;

        /// <summary>
        /// The round-trip format "o" keeps seven fractional digits and the Kind: Z for UTC, or an
        /// offset for Local.
        /// </summary>
        public TouchpointAnalyticsClientDateTimeConverter() : this("o")
        {
        }

        public TouchpointAnalyticsClientDateTimeConverter(string format)
        {
            _format = format;
        }

        public override bool CanConvert(Type objectType) => objectType == typeof(DateTime) || objectType == typeof(DateTime?);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return objectType == typeof(DateTime?) ? (object)null : default(DateTime);
            // The reader may have already turned the text into a DateTime; that value is returned
            // as is, and _format plays no part.
            if (reader.Value is DateTime date)
                return date;
            // Other text must match _format exactly, or FormatException is thrown. RoundtripKind
            // turns a Z or an offset into UTC or Local Kind.
            return DateTime.ParseExact(Convert.ToString(reader.Value, CultureInfo.InvariantCulture), _format, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Writing uses the same _format that ParseExact expects, so the value reads back
            // through any instance built with that format.
            writer.WriteValue(((DateTime)value).ToString(_format, CultureInfo.InvariantCulture));
        }
    }
}
