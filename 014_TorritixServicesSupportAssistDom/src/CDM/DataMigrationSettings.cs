using System;

namespace Torritix.Services.SupportAssist.DomainModel.CDM
{
    /// <summary>
    /// Binary-serializable counterpart for settings. DataMigrationId matches the one on
    /// DataMigrationCommonFiles, and DataTransferredInBytes is an Int64.
    /// </summary>
    [Serializable]
    public class DataMigrationSettings
    {
        /// <summary>
        /// Data Migration id.
        /// </summary>
        public string DataMigrationId { get; set; }

        /// <summary>
        /// Success Setting count.
        /// </summary>
        public int SuccessSettingsCount { get; set; }

        /// <summary>
        /// Skipped Setting count.
        /// </summary>
        public int SkippedSettingsCount { get; set; }

        /// <summary>
        /// Complete data restored.
        /// </summary>
        public Int64 DataTransferredInBytes { get; set; }
    }
}
