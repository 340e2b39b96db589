/*
 * Converts objects to and from JSON text with the data contract serializer, using one fixed
 * date-time pattern in both directions so text written by GetJson can be read back by GetObject.
 */
namespace IXVEVO.TouchpointAnalyticsClient.Commons.Helper
{
    using System;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Json;
    using System.Text;
    using log4net;

    /// <summary>
    /// The json helper class
    /// </summary>
    public class JsonHelper
    {
        /// <summary>
        /// The logger
        /// </summary>
        private static readonly ILog LOG = LogManager.GetLogger(typeof(JsonHelper));

        /// <summary>
        /// Gets the json.
        /// </summary>
        /// <typeparam name="T">Input type.</typeparam>
        /// <param name="input">The input.</param>
        /// <returns>Json string.</returns>
        public static string GetJson<T>(T input)
        {
            // The pattern writes dates as compact year, month, day, a literal T, then hours,
            // minutes and seconds, ending in a literal Z.
            var serializer = new DataContractJsonSerializer(typeof(T), new DataContractJsonSerializerSettings { DateTimeFormat = new DateTimeFormat(@"yyyyMMddTHHmmssZ") });
            string json;
            using (var memoryStream = new MemoryStream())
            {
                serializer.WriteObject(memoryStream, input);
                // The serializer leaves the position at the end of the written data, so it is
                // rewound before reading or ReadToEnd would return nothing.
                memoryStream.Position = 0;
                using (StreamReader reader = new StreamReader(memoryStream))
                {
                    // The serializer escapes forward slashes as backslash-slash, so this turns
                    // them back into plain slashes.
                    json = reader.ReadToEnd().Replace("\\/", "/");
                }
            }

            return json;
        }

        /// <summary>
        /// Gets the object.
        /// </summary>
        /// <typeparam name="T">Input type.</typeparam>
        /// <param name="input">The input.</param>
        /// <returns>Attribute of json.</returns>
        public static T GetObject<T>(string input) where T : class
        {
            var serializer = new DataContractJsonSerializer(typeof(T), new DataContractJsonSerializerSettings { DateTimeFormat = new DateTimeFormat(@"yyyyMMddTHHmmssZ") });
            object obj = null;
            // A null input fails here, outside the try, so that exception reaches the caller.
            using (MemoryStream memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(input)))
            {
                try
                {
                    obj = serializer.ReadObject(memoryStream);
                }
                catch (Exception ex)
                {
                    // Malformed or mismatched JSON is only logged, and the method then returns
                    // null.
                    LOG.Error($"Unable to read {typeof(T)} object from stream - Error: {ex.Message}");
                }
            }

            // A result that is not a T also comes back as null rather than throwing.
            return obj as T;
        }
    }
}
