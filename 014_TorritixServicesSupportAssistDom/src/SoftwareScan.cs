using System;
using System.Collections.Generic;

namespace Torritix.Services.SupportAssist.DomainModel
{
    /// <summary>
    /// Contains information about software scan
    /// </summary>
    [Serializable]
    public class SoftwareScan
    {
        /// <summary>
        /// Logtype
        /// </summary>
        public string LogType { get; set; }

        /// <summary>
        /// Software version
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Software mode
        /// </summary>
        public string Mode { get; set; }

        /// <summary>
        /// Software scan start time
        /// </summary>
        public string StartTime { get; set; }

        /// <summary>
        /// Software scan end time
        /// </summary>
        public string EndTime { get; set; }

        /// <summary>
        /// ServiceTag
        /// </summary>
        public string ServiceTag { get; set; }

        /// <summary>
        /// User Consent
        /// </summary>
        public bool UserConsent { get; set; }

        /// <summary>
        /// EULA
        /// </summary>
        public bool EULA { get; set; }

        /// <summary>
        /// Entitelment data
        /// </summary>
        public string Entitlement { get; set; }

        /// <summary>
        /// Registration status
        /// </summary>
        public bool Registered { get; set; }

        /// <summary>
        /// Result Key Value Pair
        /// </summary>
        public Dictionary<string, object> Result { get; set; }

        /// <summary>
        /// Crated for Hardware Scan.
        /// </summary>
        public List<Object> Details { get; set; }

        /// <summary>
        /// SM activitylog details
        /// </summary>
        public List<SoftwareScanActivityLogs> ActivityLogs { get; set; } 
    }

    /// <summary>
    /// Entity to handle clean files details while deserializing the softwarescan json.
    /// </summary>
    public class SoftwareScanCleanFilesDetails
    {
        /// <summary>
        /// Clean File id.
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// Remediation available count.
        /// </summary>
        public Int64 AvailableCount { get; set; }

        /// <summary>
        /// Cleaned remedation count.
        /// </summary>
        public Int64 SuccessCount { get; set; }

        /// <summary>
        /// Total reclaimed space.
        /// </summary>
        public Int64 ReclaimedInMB { get; set; }

        /// <summary>
        /// Eligible for cleanfiles space.
        /// </summary>
        public Int64 PotentialRecoveryInMB { get; set; }

        /// <summary>
        /// Cleanfiles description.
        /// </summary>
        public string Description { get; set; }
    }

    /// <summary>
    /// Entity to handle software scan ID and its description.
    /// </summary>
    public class SoftwareScanDetails
    {
        /// <summary>
        /// To string ID.
        /// </summary>
        public string ID { get; set; }
        
        /// <summary>
        /// To string Description.
        /// </summary>
        public string Description { get; set; }
    }

    /// <summary>
    /// Entity to handle Antivirus details while deserializing the softwarescan json.
    /// </summary>
    public class SoftwareScanAntiVirusDetails
    {
        /// <summary>
        /// Antivirus ID.
        /// </summary>
        public string ID { get; set; }
        
        /// <summary>
        /// Antivirus description.
        /// </summary>
        public string Description { get; set; }
        
        /// <summary>
        /// Antivirus file/key path.
        /// </summary>
        public string Path { get; set; }
        
        /// <summary>
        /// Antivirus grouping by Type FILE or REGISTRY.
        /// </summary>
        public string Group { get; set; }
    }

    /// <summary>
    /// SM activity logs details
    /// </summary>
    public class SoftwareScanActivityLogs
    {
        /// <summary>
        /// The line number where the log entry.
        /// </summary>
        public string LineNo { get; set; }

        /// <summary>
        /// Datetime when the log entry has been occurred.
        /// </summary>
        public string DateTime { get; set; }

        /// <summary>
        /// Details about the log entry.
        /// </summary>
        public string LogEntry { get; set; }

        /// <summary>
        /// Level of the log entry like TRACE, INF, DBG, WRN and etc.
        /// </summary>
        public string Level { get; set; }    
    }
}
