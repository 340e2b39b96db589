using System.Collections.Generic;

namespace Torritix.Services.SupportAssist.DomainModel.CDM.MigrationReportSummary
{
    /// <summary>
    /// Summary of the migrated user settings in a migration report.
    /// </summary>
    public class UserSettings
    {
        public long SuccessSettingsCount { get; set; }

        public long SkippedSettingsCount { get; set; }

        public long DataTransferredInBytes { get; set; }
    }

    /// <summary>
    /// Summary of the migrated common folder files in a migration report.
    /// </summary>
    public class CommonFolder
    {
        public long SuccessFileCount { get; set; }

        public long SkippedFileCount { get; set; }

        public long FileBackedUpOrReplacedCount { get; set; }

        public long DataTransferredInBytes { get; set; }
    }

    /// <summary>
    /// Folder tree of one root directory as the migration tool reports it.
    /// </summary>
    public class ReportFolderTreeDetails
    {
        public string RootDirectory { get; set; }

        public List<ReportFolderTreeEntry> SkippedFiles { get; set; }

        public List<ReportFolderTreeEntry> SuccessFiles { get; set; }

        public List<ReportFolderTreeEntry> BackedUpFiles { get; set; }
    }

    /// <summary>
    /// A file (File set) or a folder (File null, Folder set) of the folder tree.
    /// </summary>
    public class ReportFolderTreeEntry
    {
        public string File { get; set; }

        public string Folder { get; set; }

        public bool Hidden { get; set; }

        public string Details { get; set; }

        public int FailureCode { get; set; }

        public long SizeInBytes { get; set; }
    }

    /// <summary>
    /// Request to the migration tool for the folder tree of the given roots and categories.
    /// </summary>
    public class ReportFolderTreeDetailsToCdm
    {
        public List<string> RootDirectory { get; set; }

        public List<string> Category { get; set; }
    }
}
