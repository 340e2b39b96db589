using System;

namespace Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities.CDM.DriveDetails
{
    /// <summary>
    /// Readable sizes and names of the files and folders a migration reports.
    /// </summary>
    public static class DriveInformation
    {
        private static readonly string[] Suffixes = { "bytes", "KB", "MB", "GB", "TB", "PB" };

        /// <summary>
        /// A byte count in the largest unit (base 1024) that keeps it at or above 1, rounded to
        /// <paramref name="decimalPlaces"/>: 1536000 gives 1.46 and "MB".
        /// </summary>
        public static SizeWithSuffix SizeSuffix(long value, int decimalPlaces = 1)
        {
            if (value < 0)
            {
                SizeWithSuffix positive = SizeSuffix(-value, decimalPlaces);
                return new SizeWithSuffix { Size = -positive.Size, Suffix = positive.Suffix };
            }

            int magnitude = 0;
            decimal size = value;
            while (size >= 1024 && magnitude < Suffixes.Length - 1)
            {
                size /= 1024;
                magnitude++;
            }

            return new SizeWithSuffix { Size = Math.Round(size, decimalPlaces), Suffix = Suffixes[magnitude] };
        }

        /// <summary>
        /// The name shown for a path: its last file or folder name, or the path itself for a drive root.
        /// </summary>
        public static string DirectoryInfo(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }

            string trimmed = path.TrimEnd('\\', '/');
            int separator = trimmed.LastIndexOfAny(new[] { '\\', '/' });
            string name = separator < 0 ? trimmed : trimmed.Substring(separator + 1);
            return string.IsNullOrEmpty(name) || name.EndsWith(":") ? path : name;
        }
    }

    /// <summary>
    /// A size and its unit.
    /// </summary>
    public class SizeWithSuffix
    {
        public decimal Size { get; set; }

        public string Suffix { get; set; }
    }
}
