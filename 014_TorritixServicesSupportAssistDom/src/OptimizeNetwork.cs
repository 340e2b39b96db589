namespace Torritix.Services.SupportAssist.DomainModel
{
    using System;

    /// <summary>
    /// Domain model that holds the network optimization attributes
    /// </summary>
    [Serializable]
    public class OptimizeNetwork
    {
        /// <summary>
        /// Gets or sets elapsed time attribute
        /// </summary>
        public int ElapsedTime
        {
            // Elapsed time is an int with no unit fixed by the model.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets status attribute
        /// </summary>
        public string Status
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets scanId attribute
        /// </summary>
        public string ScanningID
        {
            // Scan id as text.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets scan type attribute
        /// </summary>
        public string ScanType
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets Do-It-Yourself option attribute
        /// </summary>
        public string DIY
        {
            // Do-it-yourself option kept as text.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the launch context attribute
        /// </summary>
        public string LaunchContext
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets modified time attribute
        /// </summary>
        public DateTime ModifiedTime
        {
            // DateTime.MinValue when never set.
            get;
            set;
        }
    }
}
