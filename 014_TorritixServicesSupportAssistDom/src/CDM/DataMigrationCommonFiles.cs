using System;

namespace Torritix.Services.SupportAssist.DomainModel.CDM
{
    /// <summary>
    /// Binary-serializable. DataTransferredInBytes is an Int64 so totals above 2 GB fit; the file
    /// counts are ints.
    /// </summary>
    [Serializable]
    public class DataMigrationCommonFiles
    {
        /// <summary>
        /// Dta Migration id.
        /// </summary>
        public string DataMigrationId { get; set; }

        /// <summary>
        /// Success File count.
        /// </summary>
        public int SuccessFileCount { get; set; }

        /// <summary>
        /// Skipped File count.
        /// </summary>
        public int SkippedFileCount { get; set; }

        /// <summary>
        /// Complete data restored.
        /// </summary>
        public Int64 DataTransferredInBytes { get; set; }

        /// <summary>
        /// File backed up count.
        /// </summary>
        public int FileBackedUpOrReplacedCount { get; set; }
    }
}
