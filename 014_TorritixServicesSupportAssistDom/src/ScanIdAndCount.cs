namespace Torritix.Services.SupportAssist.DomainModel
{
    /// <summary>
    /// Id and Count class
    /// </summary>
    public class ScanIdAndCount
    {
        /// <summary>
        /// Gets or sets Id.
        /// </summary>
        public string Id
        {
            // Plain pair shared by scan result lists and remote command details.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets Count.
        /// </summary>
        public long Count
        {
            // Count is a long and defaults to 0.
            get;
            set;
        }
    }
}
