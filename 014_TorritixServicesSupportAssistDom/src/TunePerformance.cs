using System;

namespace Torritix.Services.SupportAssist.DomainModel
{
    /// <summary>
    /// This Class contains Tune Performance details
    /// </summary>
    [Serializable]
    public class TunePerformance
    {
        /// <summary>
        /// Contains info on elapsed time
        /// </summary>
        public int ElapsedTime { get; set; }
        
        /// <summary>
        /// Contains info about Status of the scan
        /// </summary>
        public string Status { get; set; }
        
        /// <summary>
        /// Contains info about scanning id
        /// </summary>
        public string ScanningID { get; set; }
        
        /// <summary>
        /// Contains info about DIY
        /// </summary>
        public string DIY { get; set; }
        
        /// <summary>
        /// Contains info about scaning type
        /// </summary>
        public string ScanType { get; set; }
        
        /// <summary>
        /// Contains info about launch context
        /// </summary>
        public string LaunchContext { get; set; }

        /// <summary>
        /// This property contains info about ModifiedTime.
        /// </summary>
        public DateTime ModifiedTime { get; set; }
    }

    /// <summary>
    /// This Class contains Tune Performance Details
    /// </summary>
    [Serializable]
    public class TunePerformanceDetails
    {
        /// <summary>
        /// Contains info about id..
        /// </summary>
        public string ID { get; set; }
        
        /// <summary>
        /// Contains info about description
        /// </summary>
        public string Description { get; set; }
        
        /// <summary>
        /// Contains info about count
        /// </summary>
        public Int64 Count { get; set; }

        /// <summary>
        /// Contains the tune performance scan these details belong to.
        /// </summary>
        public TunePerformance TunePerformance { get; set; }

        /// <summary>
        /// This property contains info about ModifiedTime.
        /// </summary>
        public DateTime ModifiedTime { get; set; }
    }
    
    /// <summary>
    ///  This Class contains Tune Performance Fixes Done
    /// </summary>
    [Serializable]
    public class TunePerformanceFixesDone
    {
        /// <summary>
        /// Contains info on id 
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// Contains info on description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// This property contains info about ModifiedTime.
        /// </summary>
        public DateTime ModifiedTime { get; set; }
    }
}
