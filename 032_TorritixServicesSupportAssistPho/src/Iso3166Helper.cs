using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Torritix.Services.SupportAssist.PhoneHomeServer
{
    /// <summary>
    /// ISO 3166-1 country codes, from the table shipped in this assembly (Iso3166.txt).
    /// </summary>
    public static class Iso3166Helper
    {
        private static readonly Lazy<List<string[]>> Countries = new Lazy<List<string[]>>(Load);

        /// <summary>
        /// The numeric code (e.g. "76") of a country given by its alpha-2 or alpha-3 code or its name
        /// (any case); "0" when it is none of these.
        /// </summary>
        public static string NumericIsoCode(string country)
        {
            string value = (country ?? string.Empty).Trim();
            string[] match = Countries.Value.FirstOrDefault(c => c[0].Equals(value, StringComparison.OrdinalIgnoreCase)
                || c[1].Equals(value, StringComparison.OrdinalIgnoreCase) || c[3].Equals(value, StringComparison.OrdinalIgnoreCase));
            return match != null ? match[2] : "0";
        }

        private static List<string[]> Load()
        {
            using (Stream stream = typeof(Iso3166Helper).Assembly.GetManifestResourceStream("Iso3166.txt"))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd().Split('\n').Where(line => line.Length > 0 && !line.StartsWith("#"))
                    .Select(line => line.Split(';')).ToList();
            }
        }
    }
}
