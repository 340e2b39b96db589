using System;
using System.Globalization;
using System.IO;

namespace Torritix.Services.SupportAssist.UtilityFiles
{
    /// <summary>
    /// Unix time stamps (seconds since 1970-01-01 UTC) as the database stores them.
    /// </summary>
    public static class ExtensionUtility
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// A local or unspecified time is converted to UTC first.
        /// </summary>
        public static long ToUnixTimeStamp(this DateTime dateTime)
        {
            return (long)Math.Floor((dateTime.ToUniversalTime() - Epoch).TotalSeconds);
        }

        /// <summary>
        /// Gives the local (system) time of a Unix time stamp.
        /// </summary>
        public static DateTime ConvertToSystemDateTimeFromUnixTimeStamp(this long unixTimeStamp)
        {
            return Epoch.AddSeconds(unixTimeStamp).ToLocalTime();
        }

        /// <summary>
        /// True when the value equals one of the given values.
        /// </summary>
        public static bool EqualsAny<T>(this T value, params T[] values)
        {
            return System.Array.IndexOf(values, value) >= 0;
        }

        /// <summary>
        /// The same time to the whole second (the fraction of a second dropped).
        /// </summary>
        public static DateTime TrimMilliseconds(this DateTime dateTime)
        {
            return new DateTime(dateTime.Ticks - dateTime.Ticks % TimeSpan.TicksPerSecond, dateTime.Kind);
        }

        public static string ToUtcDateTimeString(this DateTime dateTime)
        {
            return dateTime.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The local time a date text (as the data layer gives it) stands for; null when it is no date.
        /// </summary>
        public static DateTime? ToSystemDateTime(this string dateTime)
        {
            return DateTime.TryParse(dateTime, out DateTime value) ? value : (DateTime?)null;
        }

        /// <summary>
        /// Replaces the characters a file name may not hold in the last segment of a path with '_'; the
        /// folder part stays as it is.
        /// </summary>
        public static string ToSafeFileName(this string path)
        {
            string name = Path.GetFileName(path);
            string safeName = name;
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                safeName = safeName.Replace(c, '_');
            }
            return path.Substring(0, path.Length - name.Length) + safeName;
        }
    }
}
