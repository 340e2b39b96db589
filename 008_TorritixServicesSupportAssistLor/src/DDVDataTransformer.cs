/*
 * Turns DDV alert XML, given either as a string or as a file path, into Alert domain objects, and
 * reads summary files into DCSA_Summary_Log. Both GetAlerts overloads pass parsing to the injected
 * alert reader and then share one ToAlert pass. That pass first settles a single service tag for
 * the whole batch, then maps each alert element through the per-alert ToAlert, which fills fixed
 * defaults and refines them from the payload type the alert carries. AppSettings and DataAccess
 * come from Unity property injection and must be set before any GetAlerts call.
 */
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.LormeNo.TorritixDataVault;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.UtilityFiles;
using Unity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torritix.Services.SupportAssist.LormeNo
{
    /// <summary>
    /// Class contains methods to transform information received from different providers
    /// </summary>
    public class DDVDataTransformer : IDDVDataTransformer
    {

        private readonly IDDVAlertReader _ddvAlertReader;
        private IDDVSummaryReader _ddvSummaryReader;

        /// <summary>
        /// Represents this services setting/configuration
        /// </summary>
        [Dependency]
        public IAppSettings AppSettings { get; set; }

        /// <summary>
        /// object that represents the data access layer
        /// </summary>
        [Dependency]
        public IDataAccess DataAccess { get; set; }

        public DDVDataTransformer(IDDVAlertReader ddvAlertReader)
        {
            _ddvAlertReader = ddvAlertReader;
        }

        /// <summary>
        /// Method to transform the alert information to Alert Entity
        /// </summary>
        /// <param name="alertDetails"> serialize string to retrieve alert information</param>
        /// <param name="serviceTag">source which has generated the alert</param>
        /// <returns>alert object</returns>
        public IEnumerable<Alert> GetAlerts(string alertDetails, string serviceTag)
        {
            // With DDVAlertReader, a deserialization failure is logged and rethrown, so it
            // propagates out of GetAlerts instead of producing an empty result.
            var gandalfAlerts = _ddvAlertReader.Read(alertDetails);
            return ToAlert(gandalfAlerts, serviceTag);
        }

        /// <summary>
        /// Method to transform the alert available in file to Alert Entity
        /// </summary>
        /// <param name="fileName"> contains alert information</param>
        /// <returns>alert object</returns>
        public IEnumerable<Alert> GetAlerts(string fileName)
        {
            var gandalfAlerts = _ddvAlertReader.Read(fileName, true);
            // An empty tag makes ToAlert take the service tag from the document's ServiceTag
            // element, unless UseSystemServiceTag overrides it.
            return ToAlert(gandalfAlerts, string.Empty);
        }

        /// <summary>
        /// Method to transform the device/system informatation to DCSASummaryLog Entity
        /// </summary>
        /// <param name="summaryDetails"> serialize string to retrieve device information</param>
        /// <returns>DCSASummaryLog object</returns>
        public DCSA_Summary_Log GetSummary(string summaryDetails)
        {
            // A new DDVSummaryReader is created on every call and kept in the field;
            // summaryDetails is opened as a file path, and a missing file or bad XML propagates as
            // an exception.
            _ddvSummaryReader = new DDVSummaryReader();
            var ddvSummaryDetails = _ddvSummaryReader.Read(summaryDetails, true);
            return ddvSummaryDetails;
        }

        /// <summary>
        /// The tag is resolved once, when this method is called, but the returned sequence is lazy:
        /// each Alert is built only when the caller enumerates it, and enumerating twice builds new
        /// objects.
        /// </summary>
        private IEnumerable<Alert> ToAlert(GandalfAlerts gandalfAlerts, string serviceTag)
        {
            // Priority order: the machine's own tag when UseSystemServiceTag is set (null if
            // GetDeviceDetails returns null), otherwise the caller's tag, otherwise the document's
            // tag.
            if (AppSettings.UseSystemServiceTag)
            {
                serviceTag = DataAccess.GetDeviceDetails()?.ServiceTag;
            }
            else if (string.IsNullOrEmpty(serviceTag))
            {
                // Reached only when neither the setting nor the caller supplies a tag, so a
                // document without ServiceTag is rejected before any alert is mapped.
                if (string.IsNullOrEmpty(gandalfAlerts.ServiceTag))
                    throw new ArgumentException("Service Tag is missing");
                serviceTag = gandalfAlerts.ServiceTag;
            }
            return gandalfAlerts.Items.OfType<GandalfAlertsAlert>().Select(gandalfAlertsAlert => ToAlert(serviceTag, gandalfAlertsAlert));
        }

        private static Alert ToAlert(string serviceTag, GandalfAlertsAlert alert)
        {
            // Every alert starts from these values. TrapId keeps the 36 characters after the first
            // character of RuleGuid, so a braced GUID yields the bare GUID, and a RuleGuid shorter
            // than 37 characters throws during enumeration. DateTime is parsed with the current
            // culture, and an unparsable value falls back to DateTime.MinValue converted to UTC.
            var alertObj = new Alert(serviceTag)
            {
                EventSource = "DDV",
                TrapId = alert.RuleGuid.Substring(1, 36),
                Severity = ESeverity.Normal,
                Message = alert.Message,
                TimeStamp = DateTime.TryParse(alert.DateTime, out DateTime dateTime) ? Convert.ToDateTime(dateTime).ToUniversalTime() : DateTime.MinValue.ToUniversalTime(),
                CaseSeverity = ECaseSeverity.NotDefined,
                IsScheduledOrMonitoredAlert = true,
            };

            // Only the BIOS-log and cable-status payloads set an event code; every other alert
            // ends with an empty EventId.
            var eventCode = string.Empty;
            if (alert.Item != null)
            {
                var periodicDataBiosLog = alert.Item as GandalfAlertsAlertPeriodicDataBiosLog;
                var periodicDataCableStatus = alert.Item as GandalfAlertsAlertPeriodicDataCableStatus;
                var periodicDataBattery = alert.Item as GandalfAlertsAlertPeriodicDataBattery;
                var periodicDataEPSA = alert.Item as GandalfAlertsAlertPeriodicDataEPSA;
                var gandalfAlertsAlertSingleSummary = alert.Item as GandalfAlertsAlertSingleSummary;
                var gandalfAlertsAlertTwoSummaries = alert.Item as GandalfAlertsAlertTwoSummaries;
                var biosEvent = alert.Item as GandalfAlertsAlertPeriodicDataBSOD;

                // Item holds a single payload object and the chain stops at the first type match,
                // so at most one branch runs.
                if (periodicDataBattery != null)
                {
                    alertObj.EPpid = string.IsNullOrEmpty(periodicDataBattery.ePPID) ? string.Empty : periodicDataBattery.ePPID;
                }
                else if (gandalfAlertsAlertSingleSummary?.SummaryData != null && gandalfAlertsAlertSingleSummary.SummaryData.Any())
                {
                    // Only the first SummaryData entry is checked. If its Path contains "ePPID" in
                    // any letter case, its Data becomes EPpid, with null turned into empty;
                    // otherwise EPpid stays unset. The two-summary branch below follows the same
                    // rule.
                    GandalfAlertsAlertSingleSummarySummaryData summarySingleData = gandalfAlertsAlertSingleSummary.SummaryData.FirstOrDefault();
                    if (summarySingleData != null && (summarySingleData.Path.IndexOf("ePPID", StringComparison.OrdinalIgnoreCase) >= 0))
                    {
                        alertObj.EPpid = string.IsNullOrEmpty(summarySingleData.Data) ? string.Empty : summarySingleData.Data;
                    }
                }
                else if (gandalfAlertsAlertTwoSummaries?.SummaryData != null && gandalfAlertsAlertTwoSummaries.SummaryData.Any())
                {
                    GandalfAlertsAlertTwoSummariesSummaryData summaryData = gandalfAlertsAlertTwoSummaries.SummaryData.FirstOrDefault();
                    if (summaryData != null && (summaryData.Path.IndexOf("ePPID", StringComparison.OrdinalIgnoreCase) >= 0))
                    {
                        alertObj.EPpid = string.IsNullOrEmpty(summaryData.Data) ? string.Empty : summaryData.Data;
                    }
                }
                else if (periodicDataBiosLog != null)
                {
                    eventCode = periodicDataBiosLog.EventCode;
                }
                else if (periodicDataCableStatus != null)
                {
                    eventCode = periodicDataCableStatus.CableName;
                }
                else if (periodicDataEPSA != null)
                {
                    // EPSA alerts replace the top-level timestamp and source with the EPSA block's
                    // own values, using the same parse and MinValue fallback.
                    alertObj.TimeStamp = DateTime.TryParse(periodicDataEPSA.Time, out dateTime) ? Convert.ToDateTime(dateTime).ToUniversalTime() : DateTime.MinValue.ToUniversalTime();
                    alertObj.EventSource = "EPSA";
                    alertObj.EpsaValidationCode = periodicDataEPSA.ValidationCode;
                    if (!string.IsNullOrEmpty(periodicDataEPSA.ErrorCode))
                    {
                        // TrapId becomes the part after the colon only when there is exactly one
                        // colon: "AB:1234" gives "1234", while "1234" or "A:B:C" give an empty
                        // TrapId, replacing the RuleGuid value.
                        string[] splittedErrorCode = periodicDataEPSA.ErrorCode.Split(':');
                        alertObj.TrapId = splittedErrorCode.Length == 2 ? splittedErrorCode[1] : string.Empty;
                    }
                    else
                    {
                        alertObj.TrapId = string.Empty;
                    }
                }
                else if (biosEvent != null)
                {
                    // The bug-check string is split at '(' into a code and a parameter list. "X
                    // (1, 2, 3)" gives code "X" and parameters "1", "2" and "3", with Parameter4
                    // empty. Without '(' the whole trimmed string is the code and all four
                    // parameters stay empty.
                    var bugCheckCodeArr = biosEvent.BugCheck_String.Split('(');
                    string bugCheckCode = bugCheckCodeArr != null && bugCheckCodeArr.ElementAtOrDefault(0) != null ? bugCheckCodeArr[0].Trim() : string.Empty;
                    string parameter1 = string.Empty;
                    string parameter2 = string.Empty;
                    string parameter3 = string.Empty;
                    string parameter4 = string.Empty;
                    if (bugCheckCodeArr != null && bugCheckCodeArr.ElementAtOrDefault(1) != null)
                    {
                        // Trim removes only leading or trailing ')' before the split on commas,
                        // each part is trimmed, and entries past the fourth are ignored.
                        var parameterArr = bugCheckCodeArr[1].Trim(')').Split(',');
                        parameter1 = parameterArr != null && parameterArr.ElementAtOrDefault(0) != null ? parameterArr[0].Trim() : string.Empty;
                        parameter2 = parameterArr != null && parameterArr.ElementAtOrDefault(1) != null ? parameterArr[1].Trim() : string.Empty;
                        parameter3 = parameterArr != null && parameterArr.ElementAtOrDefault(2) != null ? parameterArr[2].Trim() : string.Empty;
                        parameter4 = parameterArr != null && parameterArr.ElementAtOrDefault(3) != null ? parameterArr[3].Trim() : string.Empty;
                    }

                    alertObj.BsoDAlert = new BSoDAlert()
                    {
                        BugCheckCode = bugCheckCode,
                        Parameter1 = parameter1,
                        Parameter2 = parameter2,
                        Parameter3 = parameter3,
                        Parameter4 = parameter4,
                        DeviceName = biosEvent.BugCheck_TopDriver_FriendlyName,
                        DriverVersion = biosEvent.BugCheck_TopDriver_Version,
                        DriverPath = biosEvent.BugCheck_TopDriver_ImagePath,
                        ReportId = string.Empty
                    };
                }
            }

            alertObj.EventId = eventCode;
            return alertObj;
        }
    }
}
