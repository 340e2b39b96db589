namespace Torritix.Services.SupportAssist.DomainModel
{
    /// <summary>
    /// Available drivers details.
    /// </summary>
    public class AvailableDrivers
    {
        /// <summary>
        /// Gets or sets driver id.
        /// </summary>
        public long DriverId
        {
            // A long here while the remote scan contract keeps driver ids as strings.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets driver name.
        /// </summary>
        public string DriverName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets version.
        /// </summary>
        public string Version
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets size.
        /// </summary>
        public double Size
        {
            // Size is a double, with no unit fixed by the model.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets importance level.
        /// </summary>
        public string ImportanceLevel
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets status.
        /// </summary>
        public string Status
        {
            // Status is free text.
            get;
            set;
        }
    }
}
