namespace Torritix.Services.SupportAssist.DomainModel
{
    /// <summary>
    /// Scan success response model.
    /// </summary>
    public class ScanSuccessResponse
    {
        /// <summary>
        /// Gets or sets handler type.
        /// </summary>
        public System.Type HandlerType
        {
            // Records which handler type produced the response.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets scan details.
        /// </summary>
        public ScanResult ScanDetails
        {
            // Scan and DND details may each be null depending on the scan kind.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets DND details.
        /// </summary>
        public DNDHistory DNDDetails
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets success response message.
        /// </summary>
        public string SuccessResponseMessage
        {
            get;
            set;
        }
    }
}
