/*
 * Drives three handler paths inside the agent host and returns what they leave behind, as strings
 * the tests compare. The first gives the compatibility errors a migration answer stores in the
 * diagnostics manager. The second gives the anti-virus rows a security fix writes to the database,
 * and the third the schedule settings read back from a partly filled schedule table. Each method
 * resolves its handlers from the container, and where engine messages could be recorded it first
 * empties the recording engine so that only its own call's messages remain.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.SupportAssistHandlers.CDM;
using Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.UtilityFiles;
using Unity;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.Tests
{
    public sealed partial class HandlerProbe
    {
        /// <summary>
        /// The migration tool's compatibility answer with no profile section (null) and a locale
        /// mismatch: the errors stored for the UI, as "category priority code".
        /// </summary>
        public string[] CompatibilityWithoutProfile()
        {
            IDiagnosticsManager manager = container.Resolve<IDiagnosticsManager>();
            // Discards any messages recorded before this call.
            engine.Take();
            // ProfileCompatibility is null while LocaleCompatibility is a JSON string, so the
            // handler meets one missing section and one failing section in the same answer.
            container.Resolve<CompatibilityHandler>().MigrationResponse(Request(ClientSource.CDM, "Compatibility", "MigrationResponse", new Dictionary<string, object>
            {
                { "CompatibilityStatus", false },
                { "NewPC", false },
                { "JobID", "job-2" },
                { "Component", "Compatibility" },
                { "ProfileCompatibility", null },
                { "LocaleCompatibility", JsonConvert.SerializeObject(new LocaleCompatibility { LocaleCompatibilityStatus = false, FailureCode = "201", OldPCLocale = "en-US", NewPCLocale = "fr-FR" }) },
            }, false));
            var details = manager.ScanningInfo.MigrationData.CompatibilityStatusDetails;
            // Builds "job <id>" followed by one "category priority code" entry per stored error,
            // in list order; a null failure code prints as "-", as in "UserProfileMismatch 2 -".
            return new[] { "job " + details.JobID }.Concat(details.CompatibilityErrorList.Select(e => e.ErrorCategory + " " + e.PriorityNo + " " + (e.FailureCode ?? "-"))).ToArray();
        }

        /// <summary>
        /// The security DIY's successful fix as the engine reports it: the status stored with the
        /// fix row.
        /// </summary>
        public string[] SecurityDiyFixStored()
        {
            IDiagnosticsManager manager = container.Resolve<IDiagnosticsManager>();
            // A new scanning ID is set first, so the advisory row saved below, the fix call and
            // the query all use the same ID read on the next lines.
            manager.ScanningInfo.BaseInfo.CurrentScanningID = new ScanningID();
            manager.ScanningInfo.BaseInfo.DIYHandlerName = "DIY6";
            string scanningId = manager.ScanningInfo.BaseInfo.CurrentScanningID.ScanninID;
            // The advisory record the fix record is joined to.
            dataAccess.SaveAntiVirusScanDetails(new AntiVirus { ScanType = UtilityFiles.ScanType.ADVISORY.ToString(), ScanningID = scanningId, Status = "Completed", DIY = "DIY6" },
                new List<AntiVirusDetails> { new AntiVirusDetails { ID = "v1", Description = "virus", Path = "c:/x" } });
            // Clears earlier messages so the fix call starts with an empty log.
            engine.Take();
            // The fixed item carries the same ID, description and path as the advisory detail
            // saved above, with one virus detected and one deleted.
            container.Resolve<DIY6Handler>().FixComplete(Request(ClientSource.SRE, "DIY6", "FixComplete", new Dictionary<string, object>
            {
                { "FixesDone", new JArray(new JObject { ["ID"] = "v1", ["Description"] = "virus", ["Path"] = "c:/x", ["Group"] = "g" }) },
                { "VirusDetected", 1 },
                { "VirusDeleted", 1 },
            }, false));
            // Ordering by ScanType puts the ADVISORY row before the FIX row, so the test can
            // compare a fixed array.
            return Stored("SELECT ScanType, Status FROM AntiVirus WHERE ScanningID = @p0 ORDER BY ScanType", scanningId);
        }

        /// <summary>
        /// The schedule read back when only the driver scan has one stored, then the schedule
        /// details of a settings message without ScheduledScanSettings (consumer, then
        /// commercial edition).
        /// </summary>
        public string[] PartialSchedules()
        {
            // Auto scan is stored as enabled. The test still expects False from the commercial
            // details, which are built from a request that carries no ScheduledScanSettings.
            dataAccess.SaveAppSettingValue(EAppSetting.IsAutoScanEnabled, "True", false);
            // Only the driver scan gets a schedule (monthly, period 2, time 3); no hardware row
            // exists, and its period is expected to read as 0.
            dataAccess.SaveScheduleScanDetails(new List<ScheduleScan> { new ScheduleScan { ScanName = EScheduleScanName.DriverMode, FrequencyType = EScanScheduled.Monthly, FrequencyPeriod = 2, FrequencyTime = 3 } });
            var read = new List<string>();
            ScheduleScan all = container.Resolve<ConsumerScheduleScanHandler>().GetScheduleScanSettings();
            read.Add("driver " + all.DriverFrequencyType + " " + all.DriverFrequencyPeriod + " at " + all.FrequencyTime + ", hardware " + all.HardwareFrequencyPeriod);
            // GetScheduleScanDetails is cast to a list for the consumer handler and to a single
            // ScheduleScan for the commercial one; a result of another type throws
            // InvalidCastException and fails the test.
            var consumer = (List<ScheduleScan>)container.Resolve<ConsumerScheduleScanHandler>().GetScheduleScanDetails(Request(ClientSource.UI, "Settings", "Save"));
            read.Add("consumer " + consumer.Count);
            var commercial = (ScheduleScan)container.Resolve<CommercialScheduleScanHandler>().GetScheduleScanDetails(Request(ClientSource.UI, "Settings", "Save"));
            read.Add("commercial " + commercial.IsAutoScanEnabled + " " + commercial.FrequencyType);
            return read.ToArray();
        }
    }
}
