using System.Collections.Generic;

namespace Torritix.Services.SupportAssist.DomainModel.CDM
{
    /// <summary>
    /// Report sent from the service to the UI, grouping skipped, copied and backed-up files by root
    /// directory.
    /// </summary>
    public class ReportFolderTreeDetailsCoreToUI
    {
        public List<SkippedFilesDetails> SkippedFilesDetails { get; set; }

        public List<SuccessFilesDetails> SuccessFilesDetails { get; set; }

        public List<BackedUpFilesDetails> BackedUpFilesDetails { get; set; }
    }

    /// <summary>
    /// Skipped files under one root directory, with a size total kept apart from the per-file
    /// sizes.
    /// </summary>
    public class SkippedFilesDetails
    {
        public string RootDirectory { get; set; }

        public long ActualSizeInBytes { get; set; }

        public List<SkippedFiles> SkippedFiles { get; set; }

    }

    public class SuccessFilesDetails
    {
        public string RootDirectory { get; set; }

        public long ActualSizeInBytes { get; set; }

        public List<SuccessFiles> SuccessFiles { get; set; }
    }

    /// <summary>
    /// Backed-up files under one root directory, shaped like the skipped and copied groups.
    /// </summary>
    public class BackedUpFilesDetails
    {
        public string RootDirectory { get; set; }

        public long ActualSizeInBytes { get; set; }

        public List<BackedUpFiles> BackedUpFiles { get; set; }
    }

    public class SkippedFiles
    {
        /// <summary>
        /// Gets or sets full path to skipped file.
        /// </summary>
        public string FullPath { get; set; }

        /// <summary>
        /// Gets or sets name of skipped file.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets flag indicating whether the failed file is actually a file or directory.
        /// </summary>
        public bool IsFile { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether file has hidden attribute or not.
        /// </summary>
        public bool Hidden { get; set; }

        /// <summary>
        /// Gets or sets detailed information about the cause of failure.
        /// </summary>
        public string Details { get; set; }

        /// <summary>
        /// Gets or sets failure code.
        /// </summary>
        public int FailureCode { get; set; }

        /// <summary>
        /// Size of this entry in bytes, held as a long so files above 2 GB do not overflow.
        /// </summary>
        public long ActualSizeInBytes { get; set; }
    }

    /// <summary>
    /// Copied file, carrying the same fields as a skipped file, so FailureCode and Details come
    /// along even when nothing failed.
    /// </summary>
    public class SuccessFiles : SkippedFiles { }

    /// <summary>
    /// Backed-up file, reusing every field of a skipped file.
    /// </summary>
    public class BackedUpFiles : SkippedFiles { }

}
