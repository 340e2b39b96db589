using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IXVEVO.TouchpointAnalyticsClient.Commons.Enums;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IXVEVO.TouchpointAnalyticsClient.Commons
{
    /// <summary>
    /// JSON and collection helpers shared by the IXVEVO parts. None of them throws: a value that
    /// can't be converted gives null (or default).
    /// </summary>
    public static class LinqFuncUtils
    {
        private static readonly log4net.ILog LOG = log4net.LogManager.GetLogger(typeof(LinqFuncUtils));

        /// <summary>
        /// A JSON string is parsed, a JObject is returned as is, any other object is converted.
        /// </summary>
        public static JObject ConvertToJObject(this object input)
        {
            try
            {
                switch (input)
                {
                    case null:
                        return null;
                    case JObject jObject:
                        return jObject;
                    case string text:
                        return string.IsNullOrWhiteSpace(text) ? null : JObject.Parse(text);
                    case JToken token:
                        return token.Type == JTokenType.Object ? (JObject)token : null;
                    default:
                        return JObject.FromObject(input);
                }
            }
            catch (Exception ex)
            {
                LOG.Debug($"Unable to convert to JObject :: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Converts a JToken, a JSON string or any object to T. With ignoreError a failure gives
        /// default(T), without it the failure is thrown.
        /// </summary>
        public static T ConvertFromObject<T>(this object input, bool ignoreError = false)
        {
            try
            {
                switch (input)
                {
                    case null:
                        return default(T);
                    case T typed:
                        return typed;
                    case JToken token:
                        return token.ToObject<T>();
                    case string text:
                        return JsonConvert.DeserializeObject<T>(text);
                    default:
                        return JToken.FromObject(input).ToObject<T>();
                }
            }
            catch (Exception ex)
            {
                if (!ignoreError)
                    throw;
                LOG.Debug($"Unable to convert to {typeof(T).Name} :: {ex.Message}");
                return default(T);
            }
        }

        /// <summary>
        /// The value at the JSON path converted to T, or default(T) when it is missing or of
        /// another type.
        /// </summary>
        public static T SelectJToken<T>(this JToken token, string path)
        {
            try
            {
                JToken selected = token?.SelectToken(path);
                return selected == null || selected.Type == JTokenType.Null ? default(T) : selected.ToObject<T>();
            }
            catch (Exception ex)
            {
                LOG.Debug($"Unable to read '{path}' as {typeof(T).Name} :: {ex.Message}");
                return default(T);
            }
        }

        /// <summary>
        /// Compact JSON of the object.
        /// </summary>
        public static string ConvertToString(this object input)
        {
            try
            {
                return JsonConvert.SerializeObject(input, Formatting.None);
            }
            catch (Exception)
            {
                return input?.ToString();
            }
        }

        public static string ToString(this object input, JsonSerializerSettings settings)
        {
            return JsonConvert.SerializeObject(input, settings);
        }

        public static string ToString(this object input, Formatting formatting)
        {
            return JsonConvert.SerializeObject(input, formatting);
        }

        public static string ConvertToStringValueCase(this string value, StringValueCaseTypeEnum convertValueTo)
        {
            switch (convertValueTo)
            {
                case StringValueCaseTypeEnum.ToLower:
                    return value?.ToLower();
                case StringValueCaseTypeEnum.ToUpper:
                    return value?.ToUpper();
                default:
                    return value;
            }
        }

        /// <summary>
        /// The values case-converted and sorted (ordinal).
        /// </summary>
        public static IEnumerable<string> SortItems(this IEnumerable<string> items, StringValueCaseTypeEnum valueType, bool isDescending)
        {
            var converted = (items ?? Enumerable.Empty<string>()).Select(item => item.ConvertToStringValueCase(valueType));
            return isDescending
                ? converted.OrderByDescending(item => item, StringComparer.Ordinal).ToList()
                : converted.OrderBy(item => item, StringComparer.Ordinal).ToList();
        }

        /// <summary>
        /// Splits the text and returns the trimmed, lower-cased, non-blank parts.
        /// </summary>
        public static IEnumerable<string> AsEnumerableToLower(this string value, char[] separators)
        {
            return (value ?? string.Empty).Split(separators, StringSplitOptions.RemoveEmptyEntries)
                .Select(item => item.Trim().ToLower())
                .Where(item => item.Length > 0)
                .ToList();
        }

        /// <summary>
        /// Entitlement names trimmed, blank ones dropped and duplicates (ignoring case) removed.
        /// </summary>
        public static IEnumerable<string> ConvertToValidEntitlementName(this IEnumerable<string> names)
        {
            return (names ?? Enumerable.Empty<string>())
                .Where(name => !string.IsNullOrWhiteSpace(name))
                .Select(name => name.Trim())
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        /// <summary>
        /// The sequence without the first occurrence of item.
        /// </summary>
        public static IEnumerable<T> Remove<T>(this IEnumerable<T> items, T item)
        {
            var list = (items ?? Enumerable.Empty<T>()).ToList();
            list.Remove(item);
            return list;
        }

        /// <summary>
        /// The sequence with item put in at index (at the end when index is past it).
        /// </summary>
        public static IEnumerable<T> Insert<T>(this IEnumerable<T> items, T item, int index)
        {
            var list = (items ?? Enumerable.Empty<T>()).ToList();
            list.Insert(Math.Max(0, Math.Min(index, list.Count)), item);
            return list;
        }

        /// <summary>
        /// The enum values named in a comma-separated text ("Registry, CoreExe"), in order; null
        /// when a name is not one of T's.
        /// </summary>
        public static IEnumerable<T> ConvertToEnumCollection<T>(this string value) where T : struct
        {
            var result = new List<T>();
            foreach (string name in (value ?? string.Empty).Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (string.IsNullOrWhiteSpace(name))
                    continue;
                if (!Enum.TryParse(name.Trim(), true, out T item))
                    return null;
                result.Add(item);
            }
            return result;
        }

        public static string DecryptString(this string value)
        {
            return CryptoUtils.DecryptString(value);
        }

        /// <summary>
        /// Deletes the file if it is there; false when it could not be deleted.
        /// </summary>
        public static bool DeleteFile(this FileInfo fileInfo)
        {
            try
            {
                fileInfo?.Refresh();
                if (fileInfo != null && fileInfo.Exists)
                {
                    fileInfo.Delete();
                }
                return true;
            }
            catch (Exception ex)
            {
                LOG.Debug($"Unable to delete '{fileInfo?.FullName}' :: {ex.Message}");
                return false;
            }
        }
    }
}
