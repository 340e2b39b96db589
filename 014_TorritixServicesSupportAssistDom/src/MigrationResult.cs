namespace Torritix.Services.SupportAssist.DomainModel
{
    /// <summary>
    /// Migration history details.
    /// </summary>
    public class MigrationResult : ScanResultBase
    {
        /// <summary>
        /// Gets or sets migration id.
        /// </summary>
        public string MigrationId
        {
            // Migration id is text.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets triggered.
        /// </summary>
        public string Triggered
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets files Copied.
        /// </summary>
        public long FilesCopied
        {
            // Counts of files and settings are longs defaulting to 0.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets settings copied.
        /// </summary>
        public long SettingsCopied
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets data transferred.
        /// </summary>
        public string DataTransferred
        {
            // Data transferred and elapsed time arrive preformatted as text.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets time elapsed.
        /// </summary>
        public string TimeElapsed
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets Files backed up.
        /// </summary>
        public long FilesBackedup
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets Files not copied.
        /// </summary>
        public long FilesNotCopied
        {
            // Backed up and not copied counts are tracked separately from copied ones.
            get;
            set;
        }
    }
}
