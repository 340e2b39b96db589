// Stand-in for WMI (System.Management): converts CIM datetime text (yyyymmddHHMMSS.mmmmmmsUUU) to DateTime.
using System;
using System.Globalization;

namespace System.Management
{
    public sealed class ManagementDateTimeConverter
    {
        private ManagementDateTimeConverter() { }

        /// <summary>Fields written as '*' take their least value; the result is in local time.</summary>
        public static DateTime ToDateTime(string dmtfDate)
        {
            if (dmtfDate == null || dmtfDate.Length != 25 || dmtfDate[14] != '.' || (dmtfDate[21] != '+' && dmtfDate[21] != '-'))
                throw new ArgumentOutOfRangeException(nameof(dmtfDate));
            int Field(int start, int length, int least)
            {
                string text = dmtfDate.Substring(start, length);
                if (text.Trim('*').Length == 0)
                    return least;
                if (!int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out int value))
                    throw new ArgumentOutOfRangeException(nameof(dmtfDate));
                return value;
            }
            try
            {
                var time = new DateTime(Field(0, 4, 1), Field(4, 2, 1), Field(6, 2, 1), Field(8, 2, 0), Field(10, 2, 0), Field(12, 2, 0))
                    .AddTicks(Field(15, 6, 0) * 10L);
                if (dmtfDate.Substring(22, 3).Trim('*').Length == 0)
                    return DateTime.SpecifyKind(time, DateTimeKind.Local);
                int offset = Field(22, 3, 0) * (dmtfDate[21] == '-' ? -1 : 1);
                return DateTime.SpecifyKind(time.AddMinutes(-offset), DateTimeKind.Utc).ToLocalTime();
            }
            catch (ArgumentException)
            {
                throw new ArgumentOutOfRangeException(nameof(dmtfDate));
            }
        }
    }
}
