namespace Torritix.Services.SupportAssist.DomainModel
{
    using System;

    /// <summary>
    /// Domain model for PCDrScheduleInfo
    /// </summary>
    [Serializable]
    public class PcDrScheduleScanInfo
    {
        /// <summary>
        /// Gets or sets weekly
        /// </summary>
        public Weekly Weekly
        {
            // Each schedule member may be null when that interval is not configured.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets monthly
        /// </summary>
        public Monthly Monthly
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets Quarterly
        /// </summary>
        public Quarterly Quarterly
        {
            get;
            set;
        }
    }
}
