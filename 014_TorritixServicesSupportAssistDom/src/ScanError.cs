namespace Torritix.Services.SupportAssist.DomainModel
{
    using Torritix.Services.SupportAssist.UtilityFiles;

    /// <summary>
    /// Class to hold the scan error
    /// </summary>
    public class ScanError
    {
        /// <summary>
        /// Gets or sets handler type
        /// </summary>
        public System.Type HandlerType
        {
            // Records which handler type reported the error.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets error types
        /// </summary>
        public ScanErrorTypes ErrorTypes
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets error reason
        /// </summary>
        public string ErrorReason
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether terminate scan required
        /// </summary>
        public bool IsTerminateScanRequired
        {
            // False by default, so a scan continues unless this is set.
            get;
            set;
        }
    }
}
