namespace Torritix.Services.SupportAssist.DomainModel
{
    using System;

    /// <summary>
    /// Domain model that captures the restore point details
    /// </summary>
    [Serializable]
    public class RestorePoint
    {
        /// <summary>
        /// Gets or sets restore point unique id attribute
        /// </summary>
        public long ID
        {
            // Kept as a long here while scan history stores restore ids as int or long.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets restore point name attribute
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets is used flag
        /// </summary>
        public bool IsUsed
        {
            // False by default.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets sequence number
        /// </summary>
        public uint SequenceNumber
        {
            // Unsigned, so it cannot be negative.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets modified time
        /// </summary>
        public DateTime ModifiedTime
        {
            // DateTime.MinValue when never set.
            get;
            set;
        }
    }
}
