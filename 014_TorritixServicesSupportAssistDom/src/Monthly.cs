namespace Torritix.Services.SupportAssist.DomainModel
{
    using System;

    /// <summary>
    /// Domain Model holds the monthly scan schedule info
    /// </summary>
    [Serializable]
    public class Monthly
    {
        /// <summary>
        /// Gets or sets day
        /// </summary>
        public byte Day
        {
            // Day and Time are bytes, so each holds only 0 to 255.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets time
        /// </summary>
        public byte Time
        {
            get;
            set;
        }
    }
}
