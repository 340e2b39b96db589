/*
 * Sets the diagnostics manager's current migration id, then gives the migration handler a report
 * with an elapsed time of 3723 seconds. Next it asks the migration UI handler for that migration's
 * dashboard. Each recorded message is described with its TimeElapsed and MigratedFrom values, or
 * "-" when it has no TimeElapsed.
 */
using System.Collections.Generic;
using System.Linq;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.SupportAssistHandlers.CDM;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Torritix.Services.SupportAssist.UtilityFiles;
using Unity;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.Tests
{
    public sealed partial class HandlerProbe
    {
        /// <summary>
        /// The migration tool's overall report of a migration that took 1 h 2 min 3 s, then the UI's
        /// history of it: the time each shows.
        /// </summary>
        public string[] MigrationReport()
        {
            // The dashboard request below names this same id, which ties the report to the
            // history.
            container.Resolve<IDiagnosticsManager>().ScanningInfo.MigrationData.MigrationId = "mig-1";
            engine.Take();
            // The elapsed time is sent as an int, and both settings and files are the string
            // "null".
            container.Resolve<MigrationHandler>().ReportResponse(Request(ClientSource.CDM, "Migration", "ReportResponse", new Dictionary<string, object>
            {
                { "RebootRequired", false },
                { "MigrationOccured", "2025-03-05T14:07:00" },
                { "MigratedFrom", "OLDPC" },
                { "TimeElapsedInSeconds", 3723 },
                { "UserSettings", "null" },
                { "CommonFiles", "null" },
            }, false));
            container.Resolve<MigrationUIHandler>().ViewDashboard(Request(ClientSource.UI, "MigrationUI", "ViewDashboard", new Dictionary<string, object> { { "MigrationId", "mig-1" } }, false));
            // Looking up MigratedFrom assumes that any message carrying TimeElapsed also carries
            // it.
            return engine.Take().Select(m => RecordingEngine.Describe(m) + " " + (m.Value.MessageHeader.Message.ContainsKey("TimeElapsed") ? m.Value.MessageHeader.Message["TimeElapsed"] + " from " + m.Value.MessageHeader.Message["MigratedFrom"] : "-")).ToArray();
        }
    }
}
