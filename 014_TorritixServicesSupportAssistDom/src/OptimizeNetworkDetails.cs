namespace Torritix.Services.SupportAssist.DomainModel
{
    using System;

    /// <summary>
    /// Domain model that holds the application attribute details
    /// </summary>
    [Serializable]
    public class OptimizeNetworkDetails
    {
        /// <summary>
        /// Gets or sets id
        /// </summary>
        public string ID
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets description
        /// </summary>
        public string Description
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets count
        /// </summary>
        public long Count
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets category optimize network
        /// </summary>
        public OptimizeNetwork OptimizeNetwork
        {
            // May be null when no optimization record is linked to this detail.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets modified time
        /// </summary>
        public DateTime ModifiedTime
        {
            // DateTime defaults to DateTime.MinValue when never set.
            get;
            set;
        }
    }
}
