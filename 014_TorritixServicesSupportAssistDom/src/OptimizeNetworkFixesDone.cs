namespace Torritix.Services.SupportAssist.DomainModel
{
    using System;

    /// <summary>
    /// Domain model that holds the network optimization fixes done
    /// </summary>
    [Serializable]
    public class OptimizeNetworkFixesDone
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
        /// Gets or sets modified time
        /// </summary>
        public DateTime ModifiedTime
        {
            get;
            set;
        }
    }
}
