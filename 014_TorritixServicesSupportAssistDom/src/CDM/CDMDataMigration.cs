using System;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.DomainModel.CDM
{
    /// <summary>
    /// Record of one data migration session: which component moved, from which source PC, when it
    /// ran and its workflow status. Both dates are DateTime values with no stated time zone, so
    /// writers and readers should agree on one.
    /// </summary>
    public class CDMDataMigration
    {
        /// <summary>
        /// Gets or sets unique identifier for the data migration session.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets component which is being migrated.
        /// </summary>
        public ECDMComponentType ComponentType { get; set; }

        /// <summary>
        /// Gets or sets name of source PC.
        /// </summary>
        public string SourcePC { get; set; }

        /// <summary>
        /// Gets or sets start date of data migration session.
        /// </summary>
        /// <value>
        /// The start date.
        /// </value>
        public DateTime StartDate { get; set; }

        /// <summary>
        /// Gets or sets end date of data migration session.
        /// </summary>
        /// <value>
        /// The end date.
        /// </value>
        public DateTime EndDate { get; set; }

        /// <summary>
        /// Gets or sets the cdm migration status to indicate various states in CDM migration workflow.
        /// </summary>
        public ECDMMigrationStatus MigrationStatus { get; set; }

        /// <summary>
        /// Gets or sets time elapse in seconds for CDM ( Client Data Migration) process.
        /// </summary>
        public Int64 TimeElapsedInSeconds { get; set; }
    }
}
