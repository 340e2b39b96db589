/*
 * Metadata for a toolkit log: log type, version, mode, start and end times as text, service tag,
 * consent, EULA, entitlement and registration.
 */
using System;

namespace Torritix.Services.SupportAssist.DomainModel
{
    /// <summary>
    /// Contains metadata about a toolkit log
    /// </summary>
    public class ToolKitMetaData
    {
        public string LogType { get; set; }

        public string Version { get; set; }

        public string Mode { get; set; }

        public string StartTime { get; set; }

        public string EndTime { get; set; }

        public string ServiceTag { get; set; }

        public bool UserConsent { get; set; }

        public bool EULA { get; set; }

        public string Entitlement { get; set; }

        public bool Registered { get; set; }

        /// <summary>
        /// Details is typed as Object, so it takes any payload and callers must cast it.
        /// </summary>
        public Object Details { get; set; }
    }
}
