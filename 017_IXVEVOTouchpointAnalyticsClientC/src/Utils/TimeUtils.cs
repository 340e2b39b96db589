using System;
using System.Globalization;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Utils
{
    public static class TimeUtils
    {
        private const string TimestampFormat = "yyyyMMddTHHmmss";

        public static string FormatDateTime(DateTime dateTime) => dateTime.ToString(TimestampFormat, CultureInfo.InvariantCulture);

        public static DateTime ParseDateTime(string text, string[] formats) =>
            DateTime.ParseExact(text, formats, CultureInfo.InvariantCulture, DateTimeStyles.None);

        public static string UtcNowTimestamp() => FormatDateTime(DateTime.UtcNow);

        /// <summary>
        /// A device serial number holds where it was made (3 characters), then the last digit of
        /// the year and the week of the year it was made in (e.g. "ABC1234XYZ": week 23 of the
        /// latest year ending in 1). Returns the first day of that week, null when the serial
        /// number does not hold a date.
        /// </summary>
        public static DateTime? DecodeManufactureDateTimeFromSerialNumber(string serialNumber)
        {
            DateTime now = DateTime.Now;
            if (string.IsNullOrWhiteSpace(serialNumber) || serialNumber.Trim().Length < 6)
                return null;
            string serial = serialNumber.Trim();
            if (!char.IsDigit(serial[3]) || !int.TryParse(serial.Substring(4, 2), NumberStyles.None, CultureInfo.InvariantCulture, out int week) || week < 1 || week > 53)
                return null;

            int year = now.Year - ((now.Year - (serial[3] - '0')) % 10 + 10) % 10;
            DateTime date = new DateTime(year, 1, 1).AddDays((week - 1) * 7);
            return date > now ? date.AddYears(-10) : date;
        }

        /// <summary>
        /// A battery serial number ends with the date the battery was made, "yyyy/MM/dd" after the
        /// last space (e.g. "00123 2021/03/15"). Null when it holds no such date.
        /// </summary>
        public static DateTime? DecodeBatteryManufactureDateTimeFromSerialNumber(string serialNumber)
        {
            if (string.IsNullOrWhiteSpace(serialNumber))
                return null;
            string[] parts = serialNumber.Trim().Split(' ');
            return DateTime.TryParseExact(parts[parts.Length - 1], "yyyy/MM/dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date)
                ? date
                : (DateTime?)null;
        }
    }
}
