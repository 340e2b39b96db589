using System;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Objects
{
    /// <summary>
    /// Reads the fields of a part's CT label: supplier code (5 characters), assembly code (5),
    /// revision level (1), then the last digit of the year and the week the part was made in
    /// (e.g. "SUPPLASSY1A123..."). A label too short or without a date gives empty fields and
    /// DateTime.MinValue.
    /// </summary>
    public sealed class CTLabelSingleton
    {
        public static CTLabelSingleton Instance { get; } = new CTLabelSingleton();

        private CTLabelSingleton()
        {
        }

        public sealed class CTLabelInfo
        {
            public string SupplierCode { get; set; } = string.Empty;

            public string AssemblyCode { get; set; } = string.Empty;

            public string RevisionLevel { get; set; } = string.Empty;

            public DateTime ManufactureWeek { get; set; } = DateTime.MinValue;
        }

        public CTLabelInfo GetCTLabelInfo(string ctLabel)
        {
            var info = new CTLabelInfo();
            string label = ctLabel?.Trim();
            if (string.IsNullOrEmpty(label) || label.Length < 14)
                return info;

            info.SupplierCode = label.Substring(0, 5);
            info.AssemblyCode = label.Substring(5, 5);
            info.RevisionLevel = label.Substring(10, 1);
            // The year digit and week sit where a device serial number has them, 8 characters on.
            info.ManufactureWeek = Utils.TimeUtils.DecodeManufactureDateTimeFromSerialNumber(label.Substring(8)) ?? DateTime.MinValue;
            return info;
        }
    }
}
