namespace Torritix.Services.SupportAssist.DomainModel
{
    /// <summary>
    /// Class for ActiveTroubleshootSessionStatus
    /// </summary>
    public class ActiveTroubleshootSessionStatus
    {
        /// <summary>
        /// Gets or sets RemoteCommandExecutionStatus
        /// </summary>
        public string RemoteCommandExecutionStatus
        {
            // StatusCode defaults to 0 and IsAcPowerSupplyRequired to false when not set.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets StatusCode
        /// </summary>
        public int StatusCode
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether AC Powers upply is required
        /// </summary>
        public bool IsAcPowerSupplyRequired
        {
            get;
            set;
        }
    }
}
