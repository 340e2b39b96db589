using FluentNHibernate.Mapping;
using System;
using System.Linq;

namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    /// <summary>
    /// One row per diagnostic run. Device-level rows in DiagHistoryDetails point back to it.
    /// </summary>
    [Serializable]
    public class DiagHistories : ISupportAssistIoTEntity
    {
        /// <summary>
        /// DiagHistories ID
        /// </summary>
        public virtual long ID { get; protected set; }


        /// <summary>
        /// This field represent the test result of different diag types.
        /// For Individual DIag, this field will be test run result, 
        /// For preboot & others, this field indicates overall script result
        /// </summary>
        public virtual string ScriptResult { get; set; }

        /// <summary>
        /// Key of the script result
        /// </summary>
        public virtual string ScriptResultKey { get; set; }

        /// <summary>
        /// This fields represents the time taken for script run
        /// </summary>
        public virtual string ScriptDuration { get; set; }

        /// <summary>
        /// This field represent the diag results location
        /// </summary>
        public virtual string ScriptFullResultsLocation { get; set; }

        /// <summary>
        /// This field represent the diag run type
        /// For Preboot diag, this field will have value preboot
        /// In other cases this field will have null
        /// </summary>
        public virtual string SourceType { get; set; }

        /// <summary>
        /// This field will have value as customer if the diag run came from SA application
        /// If diag run happened from BIOS preboot, this field have BIOS as value
        /// </summary>
        public virtual string LaunchContext { get; set; }

        /// <summary>
        /// Diag time to set when data saved into Local DB
        /// </summary>
        public virtual DateTime ModifiedTime { get; set; }

        /// <summary>
        /// Diag time to set when data saved into Local DB in Unix format
        /// </summary>
        public virtual long ModifiedTimeUnixFormat { get; set; }

        /// <summary>
        /// This fields indicates for which type diag run happened(MTM, System, Storage and Server) for preboot diag
        /// for rest of the diagtype, this fields will have null
        /// </summary>
        public virtual string IndividualScanType { get; set; }

    }

    /// <summary>
    /// Mapping class to map the fields in entity to the database schema
    /// </summary>
    public class DiagHistoriesMap : ClassMap<DiagHistories>
    {
        /// <summary>
        /// There is no collection back to DiagHistoryDetails. Detail rows must be found by querying
        /// on their reference.
        /// </summary>
        public DiagHistoriesMap()
        {
            this.Id(x => x.ID);
            this.Map(x => x.ScriptResult);
            this.Map(x => x.ScriptResultKey);
            this.Map(x => x.ScriptDuration);
            this.Map(x => x.ScriptFullResultsLocation);
            this.Map(x => x.SourceType);
            this.Map(x => x.LaunchContext);
            // Both ModifiedTime and ModifiedTimeUnixFormat are stored. Writers must set both,
            // because neither is derived from the other here.
            this.Map(x => x.ModifiedTime);
            this.Map(x => x.ModifiedTimeUnixFormat);
            this.Map(x => x.IndividualScanType);
        }
    }
}
