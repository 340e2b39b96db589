namespace Torritix.Services.SupportAssist.DomainModel
{
    using System.Collections.Generic;

    /// <summary>
    /// Hardware Test history details.
    /// </summary>
    public class HardwareTestHistory : ScanResultBase
    {
        /// <summary>
        /// Gets or sets the StartTime
        /// </summary>
        public string StartTime
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the EndTime
        /// </summary>
        public string EndTime
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the FinalresultKey
        /// </summary>
        public string FinalResultKey
        {
            // FinalResultKey sits beside the inherited FinalResult text.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Trigger type
        /// </summary>
        public string Triggered
        {
            // Trigger type as text.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets hardware test status details
        /// </summary>
        public List<DeviceTestDetails> DeviceTestStatus
        {
            // One entry per tested component; may be null.
            get;
            set;
        }
    }
}
