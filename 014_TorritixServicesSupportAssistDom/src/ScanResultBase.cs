namespace Torritix.Services.SupportAssist.DomainModel
{
    using System;

    /// <summary>
    /// Domain model that holds the scan history representation
    /// </summary>
    [Serializable]
    public class ScanResultBase
    {
        /// <summary>
        /// Gets or sets scan name
        /// </summary>
        public string ScanName
        {
            // Base for scan, driver, hardware test and migration history records.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets final result
        /// </summary>
        public string FinalResult
        {
            // Text result rather than a typed status.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets type
        /// </summary>
        public string Type
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets time
        /// </summary>
        public DateTime Time
        {
            // DateTime.MinValue when never set.
            get;
            set;
        }
    }
}
