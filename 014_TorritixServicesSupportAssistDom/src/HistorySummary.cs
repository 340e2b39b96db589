using System;

namespace Torritix.Services.SupportAssist.DomainModel
{
    /// <summary>
    /// This Class contains Scan history details
    /// </summary>
    public class HistorySummary
    {
        /// <summary>
        /// Contains info on space recovered
        /// </summary>
        public string SpaceRecovered { get; set; }

        /// <summary>
        /// Contains info about Virus deleted count
        /// </summary>
        public Int64 VirusDeletedCount { get; set; }

        /// <summary>
        /// Contains info about updates installed
        /// </summary>
        public Int32 UpdatesInstalledCount { get; set; }

        /// <summary>
        /// Contains info about PC tuned or not.
        /// </summary>
        public Boolean IsOptimized { get; set; }
    }
}
