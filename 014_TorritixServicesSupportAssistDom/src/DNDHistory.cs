namespace Torritix.Services.SupportAssist.DomainModel
{
    using System.Collections.Generic;

    /// <summary>
    /// DND history details.
    /// </summary>
    public class DNDHistory : ScanResultBase
    {
        /// <summary>
        /// Gets or sets start time.
        /// </summary>
        public string StartTime
        {
            // Start and end times are strings.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets end time.
        /// </summary>
        public string EndTime
        {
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
        /// Gets or sets updates available.
        /// </summary>
        public long UpdatesAvailable
        {
            // A long here while ScanResult uses int.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets restore id.
        /// </summary>
        public long RestoreId
        {
            // Links to a restore point id, which is also a long.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether restore point used.
        /// </summary>
        public bool IsRestorePointUsed
        {
            // False by default.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets drivers details.
        /// </summary>
        public List<AvailableDrivers> DriversDetails
        {
            get;
            set;
        }
    }
}
