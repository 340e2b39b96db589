/*
 * Turns PcDr diagnostic progress messages into saved scan history, per-scan result keys and the
 * final response sent to eSupport. GetDiagsRunningInfo parses a message's header dictionary into a
 * DiagsRunningInformation. SaveHardwareTestResult passes that to GetDiagHistoryList, which maps
 * each completed test to a history row filled in from the enumerated device tree and the
 * diagnostics category list held in DiagnosticsScanManager.ScanningInfo. SaveResultFileInfo merges
 * result files and appends codes to ScanningInfo.BaseInfo.ResultKeyList through GetResultKeyEnum,
 * and SendFinalResponseToESupport later reduces that list to one key. The injected
 * DiagnosticsScanManager is the shared state: the flow type in its TriggerScanInfo selects
 * branches throughout, and HandleError, ProcessDDVFlow and HandleMultipleScriptsExecution decide
 * whether the scan resumes, sends another script or closes the UI.
 */
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DiagnosticDataProvider;
using Torritix.Services.SupportAssist.DiagnosticDataProvider.Generated;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.SupportAssistAgentCore;
using Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager;
using Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.Info;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Unity;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.PcDrHandlers
{
    /// <summary>
    /// Collaborators are set by Unity property injection through [Dependency], not by a
    /// constructor, so an instance built outside the container has null collaborators until they
    /// are assigned.
    /// </summary>
    public class HardwareScanResponseHelper : IHardwareScanResponseHelper
    {
        /// <summary>
        /// Instance for loggging
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(HardwareScanResponseHelper), "");

        /// <summary>
        /// Instance for Data Access
        /// </summary>
        [Dependency]
        public IDataAccess DataAccess { get; set; }

        /// <summary>
        /// Instance for IDiagnosticsManager
        /// </summary>
        [Dependency]
        public IDiagnosticsManager DiagnosticsScanManager { get; set; }

        /// <summary>
        /// Instance for IDiagnosticDataReader
        /// </summary>
        [Dependency]
        public IDiagnosticDataReader DiagnosticDataReader { get; set; }

        /// <summary>
        /// Instance for ISupportAssistAlertProcessor
        /// </summary>
        [Dependency]
        public ISupportAssistAlertProcessor SupportAssistAlertProcessor { get; set; }

        /// <summary>
        /// Instance for IWorkflowEngineManager
        /// </summary>
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        /// <summary>
        /// List of test that are said to be PASSED
        /// </summary>
        private static readonly List<string> PassedList = new List<string>() { "PASS",
            "WARNING",
            "COMPLETED",
            "SKIPPED"
        };

        /// <summary>
        /// List of test that are said to be failed
        /// </summary>
        private static readonly List<string> FailedList = new List<string>()   { "FAIL" };

        /// <summary>
        /// List of test that are said to be cancelled
        /// </summary>
        private static readonly List<string> CancelledList = new List<string> { "USER ABORTED" };

        /// <summary>
        /// List of test that are said to Errors
        /// </summary>
        private static readonly List<string> ErrorList = new List<string>() {
            "LICENSEAUTHENTICATIONFAILED",
            "UNKNOWN ERROR",
            "TEST NOT STARTED",
            "INTERNAL ERROR",
            "DEVICE BUSY",
            "INSUFFICIENT PRIVILEGE",
            "NOT SUPPORTED",
            "CANNOT RUN",
            "BAD PARAMS",
            "NO MEDIA",
            "NO DEVICE",
            "EXEC FAILED",
            "MODULE FAILED TO START",
            "MAX TIME EXCEEDED",
            "EXITED ABNORMALLY",
            "INCORRECT MEDIA",
            "NO CABLE",
            "NO CONNECTION",
            "DEVICE NOT TESTABLE",
            "DEVICE DISABLED",
            "MISCONFIGURED",
            "DEVICE TESTING BLOCKED",
            "NODIALTONE",
            "NO SIGNAL",
            "LOW SIGNAL STRENGTH",
            "INDETERMINATE",
            "TESTINGHALTED",
            "DEVICE ABORTED",
            "TIMED OUT"
        };

        /// <summary>
        /// To get the Progress value if the key exists else return empty or null string
        /// </summary>
        /// <param name="request">Message</param>
        /// <param name="key">Key</param>
        /// <returns>Progress value in string</returns>
        public string GetProgressValue(BaseModel request, string key)
        {
            // Progress must itself be non-null, since ContainsKey is called on it directly. A
            // missing key and a null value both return string.Empty, so callers cannot tell the
            // two apart.
            if (request.MessageHeader.Progress.ContainsKey(key) && request.MessageHeader.Progress[key] != null)
            {
                return request.MessageHeader.Progress[key].ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Check if have any scans Errors
        /// </summary>
        /// <param name="request">Message</param>
        /// <returns>if have any scan error return true,other wise return false</returns>
        public bool HasScanError(BaseModel request)
        {
            // A message counts as an error only when Progress is absent and ErrorDetails is
            // present. A message carrying both progress and error details returns false, as does
            // one carrying neither.
            if (request.MessageHeader.Progress == null && request.MessageHeader.ErrorDetails != null)
            {
                Logger.Error(string.Format("Error occured while processing progress message. Error Details: {0}", request.MessageHeader.ErrorDetails.ToString()));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Save Hardware Test Result
        /// </summary>
        /// <param name="request">Message</param>
        public void SaveHardwareTestResult(BaseModel request)
        {
            try
            {
                // GetDiagsRunningInfo returns the object it created even when parsing throws, so a
                // partly parsed message passes the null check below and is still saved.
                DiagsRunningInformation diagProgressMessage = GetDiagsRunningInfo(request);
                Logger.Info("Saving Hardware Test Results");
                string individualScanType;
                if (diagProgressMessage != null)
                {
                    // The flow type is read once and drives three decisions below: SourceType,
                    // whether IndividualScanType is kept, and whether the last-reported timestamps
                    // are refreshed.
                    DiagnosticFlowType fowType = DiagnosticsScanManager.TriggerScanInfo.DiagnosticFlowType;
                    // GetDiagHistoryList fills individualScanType through its out parameter while
                    // the initializer runs, so the variable is set before IndividualScanType is
                    // computed below.
                    DiagHistory diagHis = new DiagHistory
                    {
                        DiagDetails = GetDiagHistoryList(diagProgressMessage, out individualScanType),
                        SourceType = fowType.ToString()
                    };
                    // Script-level fields are copied only when the message carried a Scripts
                    // entry. ResultKey text is mapped to a category by GetPcdrResultKeyCategory;
                    // for example, "DEVICE BUSY" becomes "Error".
                    if (diagProgressMessage.Scripts != null)
                    {
                        diagHis.ScriptResult = diagProgressMessage.Scripts.Result;
                        diagHis.ScriptResultKey = GetPcdrResultKeyCategory(diagProgressMessage.Scripts.ResultKey).ToString();
                        diagHis.ScriptFullResultsLocation = diagProgressMessage.Scripts.FullResultsLocation;
                        diagHis.ScriptDuration = diagProgressMessage.Scripts.Duration;
                    }
                    // A launch context whose text is "DDV" is stored as "Scheduled". Any other
                    // launch context is stored as its own ToString() text.
                    diagHis.LaunchContext = DiagnosticsScanManager.LaunchContext.ToString().Equals("DDV") ? "Scheduled" : DiagnosticsScanManager.LaunchContext.ToString();
                    // IndividualScanType is kept only for the Alert, SingleDeviceTestRun and
                    // MultipleDeviceTestRun flows, compared by upper-casing both sides; every
                    // other flow stores string.Empty. The kept value is the device description
                    // from the last completed test processed, because GetDeviceDetails overwrites
                    // it for each test.
                    diagHis.IndividualScanType = string.IsNullOrEmpty(diagHis.SourceType)
                        || (!diagHis.SourceType.ToUpper().EqualsAny(DiagnosticFlowType.Alert.ToString().ToUpper(), DiagnosticFlowType.SingleDeviceTestRun.ToString().ToUpper(),
                        DiagnosticFlowType.MultipleDeviceTestRun.ToString().ToUpper())) ? string.Empty : individualScanType;
                    if (diagHis != null)
                    {
                        // Persists the header fields together with one DiagDetails row per
                        // completed test.
                        DataAccess.SaveDiagHistoryDetails(diagHis);
                    }
                    // Only these six flows refresh the connectivity and software-settings
                    // timestamps. Other flows, such as Alert, SingleDeviceTestRun or DDV, leave
                    // them unchanged.
                    if (fowType == DiagnosticFlowType.AlertScan || fowType == DiagnosticFlowType.OnDemand || fowType == DiagnosticFlowType.IndividualScan
                        || fowType == DiagnosticFlowType.SingleDeviceScan || fowType == DiagnosticFlowType.MultipleIndividualScan
                        || fowType == DiagnosticFlowType.ScheduledScan)
                    {
                        // Update the connectivity and software settings last reported time
                        DataAccess.SaveAppSettingValue(EAppSetting.ConnectivityStatusLastReportedTime, ExtensionUtility.ToUnixTimeStamp(DateTime.Now).ToString(), false);
                        // Each call reads DateTime.Now separately, so the two stored Unix
                        // timestamps can differ slightly.
                        DataAccess.SaveAppSettingValue(EAppSetting.SoftwareSettingsLastReportedTime, ExtensionUtility.ToUnixTimeStamp(DateTime.Now).ToString(), false);
                    }
                    Logger.Info("Completed tests saved into DB");
                }

            }
            catch (Exception e)
            {
                // Any failure, including one from the database, is logged by message only and
                // swallowed, so the caller cannot tell whether the history was saved.
                Logger.Error("Exception at SaveHardwareTestResult : " + e.Message);//if any error dont throw dump as string
            }
        }

        /// <summary>
        /// Read Diagnostics Messsage info
        /// </summary>
        /// <param name="response">DiagnosticsMessage</param>
        /// <returns>RunningDiagsInformation object</returns>
        public DiagsRunningInformation GetDiagsRunningInfo(BaseModel response)
        {
            Logger.Debug("Getting running diags result info");
            // The result object is created before parsing, so a parse failure returns the fields
            // set before the exception rather than null.
            DiagsRunningInformation diagProgressMessage = new DiagsRunningInformation();
            try
            {
                // Each field follows the same pattern. A missing key or null value gives
                // string.Empty for text fields and null for list or object fields. Present values
                // are turned into text, and list or object fields are deserialized from that JSON
                // with Newtonsoft. Fields are set in order: if TestsRunning holds malformed JSON,
                // JobID and TestsCompleted are kept and every later field stays at its default.
                diagProgressMessage.JobID = response.MessageHeader.Message.ContainsKey(ERunDiagsProgress.JobID.ToString()) && response.MessageHeader.Message[ERunDiagsProgress.JobID.ToString()] != null ? response.MessageHeader.Message[ERunDiagsProgress.JobID.ToString()].ToString() : string.Empty;
                diagProgressMessage.TestsCompleted = response.MessageHeader.Message.ContainsKey(ERunDiagsProgress.TestsCompleted.ToString()) && response.MessageHeader.Message[ERunDiagsProgress.TestsCompleted.ToString()] != null ? JsonConvert.DeserializeObject<List<TestsCompleted>>(response.MessageHeader.Message[ERunDiagsProgress.TestsCompleted.ToString()].ToString()) : null;
                diagProgressMessage.TestsRunning = response.MessageHeader.Message.ContainsKey(ERunDiagsProgress.TestsRunning.ToString()) && response.MessageHeader.Message[ERunDiagsProgress.TestsRunning.ToString()] != null ? JsonConvert.DeserializeObject<List<TestsRunning>>(response.MessageHeader.Message[ERunDiagsProgress.TestsRunning.ToString()].ToString()) : null;
                diagProgressMessage.TestsQueued = response.MessageHeader.Message.ContainsKey(ERunDiagsProgress.TestsQueued.ToString()) && response.MessageHeader.Message[ERunDiagsProgress.TestsQueued.ToString()] != null ? JsonConvert.DeserializeObject<List<TestsQueued>>(response.MessageHeader.Message[ERunDiagsProgress.TestsQueued.ToString()].ToString()) : null;
                diagProgressMessage.Duration = response.MessageHeader.Message.ContainsKey(ERunDiagsProgress.Duration.ToString()) && response.MessageHeader.Message[ERunDiagsProgress.Duration.ToString()] != null ? response.MessageHeader.Message[ERunDiagsProgress.Duration.ToString()].ToString() : string.Empty;
                diagProgressMessage.ParentPID = response.MessageHeader.Message.ContainsKey(ERunDiagsProgress.ParentPID.ToString()) && response.MessageHeader.Message[ERunDiagsProgress.ParentPID.ToString()] != null ? response.MessageHeader.Message[ERunDiagsProgress.ParentPID.ToString()].ToString() : string.Empty;
                // Status comes from the header itself rather than from the Message dictionary, and
                // it is read without a key check.
                diagProgressMessage.Status = response.MessageHeader.Status.ToString();
                diagProgressMessage.Type = response.MessageHeader.Message.ContainsKey(ERunDiagsProgress.Type.ToString()) && response.MessageHeader.Message[ERunDiagsProgress.Type.ToString()] != null ? response.MessageHeader.Message[ERunDiagsProgress.Type.ToString()].ToString() : string.Empty;
                // Scripts is the only nested object. SaveHardwareTestResult, SaveResultFileInfo
                // and GetResultKeyEnum read its ResultKey and FullResultsLocation.
                diagProgressMessage.Scripts = response.MessageHeader.Message.ContainsKey(ERunDiagsProgress.Scripts.ToString()) && response.MessageHeader.Message[ERunDiagsProgress.Scripts.ToString()] != null ? JsonConvert.DeserializeObject<DiagResultScript>(response.MessageHeader.Message[ERunDiagsProgress.Scripts.ToString()].ToString()) : null;
                diagProgressMessage.FullResultsLocation = response.MessageHeader.Message.ContainsKey(ERunDiagsProgress.FullResultsLocation.ToString()) && response.MessageHeader.Message[ERunDiagsProgress.FullResultsLocation.ToString()] != null ? response.MessageHeader.Message[ERunDiagsProgress.FullResultsLocation.ToString()].ToString() : string.Empty;
                Logger.Info("Got running diags result info");
            }
            catch (Exception ex)
            {
                Logger.Error("Error in GetDiagsRunningInfo", ex);
                Logger.Debug(ex.StackTrace);
            }
            return diagProgressMessage;
        }

        /// <summary>
        ///  Method to get matched device details inside 'Devices'
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="enumeratedDevices"></param>
        /// <returns></returns>
        public Device GetMatchedDeviceDetails(string deviceId, Device enumeratedDevices, out string parentDeviceID)
        {
            // Depth-first search of the device tree for deviceId using an exact, case-sensitive ID
            // comparison. The starting node is checked first, then each child subtree in order.
            Device matchingDevice = null;
            string currentParentDeviceId = string.Empty;
            parentDeviceID = currentParentDeviceId;
            if (enumeratedDevices == null)
                return null;
            // A match on the starting node returns it with parentDeviceID left as string.Empty.
            if (enumeratedDevices.DeviceID == deviceId)
                return enumeratedDevices;
            if (enumeratedDevices.Devices == null)
                return null;
            foreach (Device underlyingDevice in enumeratedDevices.Devices)
            {
                // The stop check runs at the top of the next iteration, so the parent ID is still
                // set from the child that produced the match before the loop exits.
                if (matchingDevice != null)
                    break;
                matchingDevice = GetMatchedDeviceDetails(deviceId, underlyingDevice, out parentDeviceID);
                // The out value ends up as the direct child of the starting node whose subtree
                // held the match, or as the starting node's own ID when that child is the match
                // itself. For a tree R→A→X, searching X from R gives A, and searching A from R
                // gives R. A deeper match such as R→A→B→X still gives A.
                currentParentDeviceId = underlyingDevice.DeviceID;
                if (currentParentDeviceId == deviceId)
                    parentDeviceID = enumeratedDevices.DeviceID;
                else
                    parentDeviceID = currentParentDeviceId;
            }
            return matchingDevice;
        }

        /// <summary>
        /// Get the Current Running device and test info
        /// </summary>
        /// <param name="runningDiagsInformation"></param>
        /// <param name="enumerationData"></param>
        /// <returns></returns>
        public TestRunning GetCurrentRunningDeviceTestInfo(DiagsRunningInformation runningDiagsInformation, SystemInformation enumerationData)
        {
            // Returns null when there is no running-test data or no enumerated device. Returns an
            // empty TestRunning when no test has progress 0, 100 or anything between.
            TestRunning testRunning = null;
            try
            {
                if (runningDiagsInformation == null || runningDiagsInformation.TestsRunning == null || runningDiagsInformation.TestsRunning.Count <= 0)
                {
                    return testRunning;
                }
                if (enumerationData == null || enumerationData.DeviceListMessage == null || enumerationData.DeviceListMessage.Devices == null || enumerationData.DeviceListMessage.Devices.Count <= 0)
                {
                    return testRunning;
                }
                Test orgTestRunning = null;
                String orgTestRunningDeviceId = string.Empty;
                Test orgTestNotRunning = null;
                String orgTestNotRunningDeviceId = string.Empty;
                Test orgTestDone = null;
                String orgTestDoneDeviceId = string.Empty;
                String parentDeviceId = string.Empty;

                // Priority is a test in progress (strictly between 0 and 100), then a test not
                // started (0), then a finished test (100), each taken as the first found in device
                // order. For example, with D1 tests at [100, 0] and D2 at [45], D1 supplies the
                // not-started test, then D2's 45 wins and ends the loop. Progress values outside 0
                // to 100 are never chosen.
                foreach (TestsRunning testsRunning in runningDiagsInformation.TestsRunning)
                {
                    orgTestRunning = testsRunning.Tests.Find(x => (x.Progress.Current > 0 && x.Progress.Current < 100));
                    if (orgTestRunning != null)
                    {
                        orgTestRunningDeviceId = testsRunning.DeviceID;
                        break;
                    }

                    if (orgTestRunning == null && orgTestNotRunning == null)
                    {
                        orgTestNotRunning = testsRunning.Tests.Find(x => (x.Progress.Current == 0));
                        if (orgTestNotRunning != null)
                            orgTestNotRunningDeviceId = testsRunning.DeviceID;
                    }
                    if (orgTestNotRunning == null && orgTestDone == null)
                    {
                        orgTestDone = testsRunning.Tests.Find(x => (x.Progress.Current == 100));
                        if (orgTestDone != null)
                            orgTestDoneDeviceId = testsRunning.DeviceID;
                    }
                }
                testRunning = new TestRunning();
                Device matchingDeviceDetails = null;
                String orgDeviceId = string.Empty;
                if (orgTestRunning != null)
                {
                    testRunning.Test = orgTestRunning;
                    orgDeviceId = orgTestRunningDeviceId;
                }
                else if (orgTestNotRunning != null)
                {
                    testRunning.Test = orgTestNotRunning;
                    orgDeviceId = orgTestNotRunningDeviceId;
                }
                else if (orgTestDone != null)
                {
                    testRunning.Test = orgTestDone;
                    orgDeviceId = orgTestDoneDeviceId;
                }
                else
                {
                    return testRunning;
                }

                // The description is looked up only in the subtree under the first top-level
                // device, and it is empty when no device matches. The parent ID out value is not
                // used here.
                matchingDeviceDetails = this.GetMatchedDeviceDetails(orgDeviceId, enumerationData.DeviceListMessage.Devices[0], out parentDeviceId);
                testRunning.DeviceDescription = matchingDeviceDetails != null ? matchingDeviceDetails.Description : string.Empty;
            }
            catch (Exception e)
            {
                // On an exception the method returns whatever testRunning held at that point: null
                // if the failure came during selection, or a TestRunning with its Test set if the
                // device lookup failed.
                Logger.Error(string.Format("Error occured while getting current running device and test. {0}", e.Message.ToString()));
            }
            return testRunning;
        }

        /// <summary>
        /// Get the PcdrScanResult based on the ResultKey
        /// </summary>
        /// <param name="resultKey"></param>
        /// <returns></returns>
        public PcdrScanResults GetPcdrResultKeyCategory(string resultKey)
        {
            // Lists are checked in the order Pass, Fail, Cancel, Error, each with an exact,
            // case-sensitive match. So "pass", a key with extra spaces, or null falls through to
            // Unknown, while "USER ABORTED" gives Cancel.
            if (PassedList.Contains(resultKey))
                return PcdrScanResults.Pass;
            else if (FailedList.Contains(resultKey))
                return PcdrScanResults.Fail;
            else if (CancelledList.Contains(resultKey))
                return PcdrScanResults.Cancel;
            else if (ErrorList.Contains(resultKey))
                return PcdrScanResults.Error;

            return PcdrScanResults.Unknown;
        }

        /// <summary>
        /// Get ResultKey
        /// </summary>
        /// <param name="diagProgressMessage"></param>
        /// <param name="isFilePath"></param>
        public void GetResultKeyEnum(DiagsRunningInformation diagProgressMessage, bool isFilePath)
        {
            // Each call appends exactly one code to ScanningInfo.BaseInfo.ResultKeyList, whichever
            // branch runs, and SendFinalResponseToESupport reads the list later. The list must be
            // non-null before the call; SaveResultFileInfo creates it in one of its branches.
            if (!isFilePath)
            {
                try
                {
                    if (!string.IsNullOrEmpty(diagProgressMessage.Scripts.ResultKey))
                    {
                        // Spaces are removed before the text is parsed as a PcDrResultKey name, so
                        // "TEST NOT STARTED" parses as TESTNOTSTARTED. Parsing is case-sensitive,
                        // and a name not in the enum throws, which the catch turns into 107.
                        PcDrResultKey resultKeyEnum = (PcDrResultKey)Enum.Parse(typeof(PcDrResultKey), diagProgressMessage.Scripts.ResultKey.Replace(" ", ""));

                        DiagnosticsScanManager.ScanningInfo.BaseInfo.ResultKeyList.Add((int)resultKeyEnum);
                    }
                    else
                        DiagnosticsScanManager.ScanningInfo.BaseInfo.ResultKeyList.Add(107);
                }
                catch (Exception ex)
                {
                    Logger.Error("Error in GetResultKeyEnum method part", ex);
                    DiagnosticsScanManager.ScanningInfo.BaseInfo.ResultKeyList.Add(107);
                }
            }
            else
            {
                try
                {
                    // When a result file exists, only a TESTNOTSTARTED key in a
                    // SingleDeviceTestRun flow is recorded as its own value. Every other case,
                    // including an empty or unparsable key, records 0.
                    if (!string.IsNullOrEmpty(diagProgressMessage.Scripts.ResultKey))
                    {
                        var resultKey = (PcDrResultKey)Enum.Parse(typeof(PcDrResultKey), diagProgressMessage.Scripts.ResultKey.Replace(" ", ""));
                        DiagnosticFlowType flowType = DiagnosticsScanManager.TriggerScanInfo.DiagnosticFlowType;
                        if (resultKey == PcDrResultKey.TESTNOTSTARTED && flowType == DiagnosticFlowType.SingleDeviceTestRun)
                            DiagnosticsScanManager.ScanningInfo.BaseInfo.ResultKeyList.Add((int)resultKey);
                        else
                            DiagnosticsScanManager.ScanningInfo.BaseInfo.ResultKeyList.Add(0);
                    }
                    else
                        DiagnosticsScanManager.ScanningInfo.BaseInfo.ResultKeyList.Add(0);
                }
                catch (Exception ex)
                {
                    Logger.Error("Error in GetResultKeyEnum method else part", ex);
                    DiagnosticsScanManager.ScanningInfo.BaseInfo.ResultKeyList.Add(0);
                }
            }
        }

        /// <summary>
        /// Get BSOD Request Message for Pcdr
        /// </summary>
        /// <returns></returns>
        public BaseModel GetBsodRequestMessageForPcdr()
        {
            // Builds the BSOD analysis request and adds a start time in its DateTime entry.
            BaseModel baseModel = PcDrMessageProducer.GetPcDrEnumerationMessage(CommandTable.PCDrBSODAnalyze.MessageID,
                                                                                 CommandTable.PCDrBSODAnalyze.Command);
            string lastScannedTimeStamp = DataAccess.GetAppSettingValue(EAppSetting.PcDrQsAnalysisLastRunTime);
            // With no stored last-run time, the request uses the moment seven days before now.
            // Otherwise the stored value is read as a Unix timestamp and converted back to a date;
            // a stored value that is not a number makes Convert.ToInt64 throw, and nothing here
            // catches it.
            if (string.IsNullOrEmpty(lastScannedTimeStamp))
            {
                lastScannedTimeStamp = DateTime.Now.Subtract(new TimeSpan(7, 0, 0, 0)).ToString("yyyy-MM-ddTHH:mm:sssz");
            }
            else
            {
                var lastScannedTime = ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(Convert.ToInt64(lastScannedTimeStamp));
                lastScannedTimeStamp = lastScannedTime.ToString("yyyy-MM-ddTHH:mm:sssz");
            }
            baseModel.MessageHeader.Message.Add(EBSODScan.DateTime.ToString(), lastScannedTimeStamp);
            return baseModel;
        }

        /// <summary>
        /// Save Result File Info
        /// </summary>
        /// <param name="diagProgressMessage"></param>
        /// <returns></returns>
        public string SaveResultFileInfo(DiagsRunningInformation diagProgressMessage)
        {
            // Only flows whose type name contains "esupport" (in any case) and the DDV flow act
            // here. For every other flow the method returns string.Empty without touching state.
            string fullResultLocation = string.Empty;
            try
            {
                DiagnosticScanInformation diagScanInfo = DiagnosticsScanManager.TriggerScanInfo;
                if (diagScanInfo.DiagnosticFlowType.ToString().ToLower().Contains("esupport") || diagScanInfo.DiagnosticFlowType == DiagnosticFlowType.DDV)
                {
                    // A missing result file, like an existing empty file, records the key parsed
                    // from the message.
                    if (File.Exists(diagProgressMessage.Scripts.FullResultsLocation) && (new FileInfo(diagProgressMessage.Scripts.FullResultsLocation)).Length > 0)
                    {
                        // A non-null DiagLog holds results from an earlier script, so this file's
                        // DiagInfo entries are appended to it. The combined log is then written to
                        // a fixed report file under the ResultFileLocation setting, and that path
                        // becomes both the return value and the stored final location.
                        if (DiagnosticsScanManager.ScanningInfo.BaseInfo.DiagLog != null)
                        {
                            DiagLog diagLog = new DiagLog();
                            diagLog.DiagInfo = DiagnosticDataReader.ReadDiagnostic(diagProgressMessage.Scripts.FullResultsLocation).DiagInfo;
                            // If the new file yields no DiagInfo, the existing log is still
                            // rewritten and its path returned.
                            if (diagLog.DiagInfo != null)
                            {
                                var finalArrayList = DiagnosticsScanManager.ScanningInfo.BaseInfo.DiagLog.DiagInfo.ToList<DiagInfoType>();
                                finalArrayList.AddRange(diagLog.DiagInfo.ToList<DiagInfoType>());
                                DiagnosticsScanManager.ScanningInfo.BaseInfo.DiagLog.DiagInfo = finalArrayList.ToArray();
                            }
                            fullResultLocation = DataAccess.GetAppSettingValue(EAppSetting.ResultFileLocation) + "\\reports\\MultipleIndividualScanResult.xml";
                            DiagnosticDataReader.WriteDiagnostic(fullResultLocation, DiagnosticsScanManager.ScanningInfo.BaseInfo.DiagLog);
                            DataAccess.SaveAppSettingValue(EAppSetting.ResultFileFinalLocation, fullResultLocation, false);
                            GetResultKeyEnum(diagProgressMessage, true);
                        }
                        else
                        {
                            // For the first result file, the key list is created here if needed,
                            // before GetResultKeyEnum appends to it. The file then becomes both
                            // the returned path and the starting DiagLog for later merges.
                            if (DiagnosticsScanManager.ScanningInfo.BaseInfo.ResultKeyList == null)
                            {
                                DiagnosticsScanManager.ScanningInfo.BaseInfo.ResultKeyList = new List<int>();
                            }
                            fullResultLocation = diagProgressMessage.Scripts.FullResultsLocation;
                            GetResultKeyEnum(diagProgressMessage, true);
                            DiagnosticsScanManager.ScanningInfo.BaseInfo.DiagLog = DiagnosticDataReader.ReadDiagnostic(diagProgressMessage.Scripts.FullResultsLocation);
                        }
                    }
                    else
                    {
                        // The returned path stays empty here. Given to
                        // HandleFinalESupportResponse, an empty path leads
                        // SendFinalResponseToESupport into its no-path branch.
                        GetResultKeyEnum(diagProgressMessage, false);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and the path set so far is returned. For example, if
                // WriteDiagnostic throws, the report path has already been assigned.
                Logger.Error("Error occured in SaveResultFileInfo method", ex);
                Logger.Debug(ex.StackTrace);
            }
            return fullResultLocation;
        }

        /// <summary>
        /// Process DDV Flow
        /// </summary>
        public void ProcessDDVFlow()
        {
            try
            {
                // Acts only for a DDV trigger whose script list exists and is empty. It hands the
                // results paths and the enumeration result file to the alert processor, then
                // resumes the scan.
                IBaseScnFlowInfo scanningInfo = DiagnosticsScanManager.ScanningInfo.BaseInfo;
                DiagnosticScanInformation diagScanInfo = DiagnosticsScanManager.TriggerScanInfo;
                if (diagScanInfo != null && diagScanInfo.DiagnosticFlowType == DiagnosticFlowType.DDV && diagScanInfo.ScriptList != null && diagScanInfo.ScriptList != null && diagScanInfo.ScriptList.Count == 0)
                {
                    string enumerationResultPath = string.Empty;
                    // The enumeration path stays empty when no enumeration device list was
                    // collected.
                    if (scanningInfo != null && scanningInfo.EnumeratedData != null && scanningInfo.EnumeratedData.DeviceListMessage != null)
                    {
                        enumerationResultPath = scanningInfo.EnumeratedData.DeviceListMessage.FullResultsLocation;
                    }
                    SupportAssistAlertProcessor.ProceedDdvFlow(diagScanInfo.ResultsPath, enumerationResultPath);
                    DiagnosticsScanManager.ResumeScan();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured in ProcessDDVFlow method", ex);
                Logger.Debug(ex.StackTrace);
            }
        }

        /// <summary>
        /// Handle Error
        /// </summary>
        /// <param name="isScanCompleted"></param>
        /// <param name="isSAError"></param>
        public void HandleError(bool isScanCompleted, bool isSAError = true)
        {
            // Returns without action only when the scan has not completed and the error is the SA
            // kind. For example, HandleError(false) returns, while HandleError(false, false) and
            // HandleError(true) go on.
            if (!isScanCompleted & isSAError)
                return;
            DiagnosticScanInformation diagScanInfo = DiagnosticsScanManager.TriggerScanInfo;
            if (diagScanInfo != null)
            {
                // Every branch ends by resuming the scan; the branches differ in what they report
                // or show first.
                switch (diagScanInfo.DiagnosticFlowType)
                {
                    case DiagnosticFlowType.OnDemand:
                    case DiagnosticFlowType.ScheduledScan:
                    case DiagnosticFlowType.IndividualScan:
                    case DiagnosticFlowType.MultipleDeviceTestRun:
                    case DiagnosticFlowType.MultipleIndividualScan:
                        // Scan-style flows record optimization status 1002 for the system scan
                        // before resuming.
                        HandlerUtility.SetOptimizationResultStatus(1002, false, EOptimizationType.SystemScan);
                        DiagnosticsScanManager.ResumeScan();
                        break;
                    case DiagnosticFlowType.LaunchTechDirect:
                    case DiagnosticFlowType.SingleDeviceTestRun:
                    case DiagnosticFlowType.ScheduledCollectLog:
                        // These flows report to eSupport with the first results path, or with null
                        // when the list is empty, which takes the no-path branch. The UI is closed
                        // only after the scan resumes.
                        string resultPath = diagScanInfo.ResultsPath.FirstOrDefault();
                        SendFinalResponseToESupport(resultPath);
                        DiagnosticsScanManager.ResumeScan();
                        HandlerUtility.CloseUI(string.Empty);
                        break;
                    case DiagnosticFlowType.Alert:
                        // Alert flows show the error page before resuming.
                        DiagnosticsScanManager.RedirectToErrorPage();
                        DiagnosticsScanManager.ResumeScan();
                        break;
                    default:
                        DiagnosticsScanManager.ResumeScan();
                        break;
                }
            }
        }

        /// <summary>
        /// Handle ESupport Response
        /// </summary>
        /// <param name="fullResultLocation"></param>
        public void HandleFinalESupportResponse(string fullResultLocation)
        {
            // The final response is sent first. The cancel acknowledgment follows only if the user
            // clicked cancel and a cancel-complete model was stored. The UI is closed in every
            // case that gets this far.
            var scanningInfo = DiagnosticsScanManager.ScanningInfo.BaseInfo;
            SendFinalResponseToESupport(fullResultLocation);
            if (scanningInfo != null && scanningInfo.IsCancelClicked && scanningInfo.ESupportCancelCompleteModel != null)
            {
                ResumeCancelCompleteCallbackForESupportCancel();
            }
            HandlerUtility.CloseUI(string.Empty);
        }

        /// <summary>
        /// Handle mutilple scripts execution
        /// </summary>
        public void HandleMultipleScriptsExecution()
        {
            try
            {
                Logger.Info("Running multiple scripts");
                DiagnosticScanInformation diagScanInfo = DiagnosticsScanManager.TriggerScanInfo;
                // The executed-script counter goes up before dispatch, even if building or sending
                // the message then fails.
                diagScanInfo.ScriptExecuted = diagScanInfo.ScriptExecuted + 1;
                // ScriptList.First() throws on an empty list, and the catch logs it. The "bsod"
                // match is case-sensitive and applies only to SingleDeviceTestRun. Only the BSOD
                // branch removes its entry; the hardware branch sends the first script without
                // removing it, so a repeated call with an unchanged list sends the same script
                // again.
                if (diagScanInfo.ScriptList.First() == "bsod" && diagScanInfo.DiagnosticFlowType == DiagnosticFlowType.SingleDeviceTestRun)
                {
                    WorkflowEngineManager.SendResponse(GetBsodRequestMessageForPcdr());
                    diagScanInfo.ScriptList.RemoveAt(0);
                }
                else
                {
                    BaseModel baseModel = GetHardwareTestMessage();
                    // A fresh hardware test message carries the parent PID, the parent window
                    // handle and the script name as Message entries.
                    baseModel.MessageHeader.Message.Add(ERunDiags.ParentPID.ToString(), DiagnosticsScanManager.ScanningInfo.BaseInfo.PID);
                    baseModel.MessageHeader.Message.Add(ERunDiags.ParentWindowHandle.ToString(), DiagnosticsScanManager.ScanningInfo.BaseInfo.ParentWindowHandle);
                    baseModel.MessageHeader.Message.Add(ERunDiags.Script.ToString(), diagScanInfo.ScriptList.First());
                    Logger.Info(string.Format("Running next script {0}", diagScanInfo.ScriptList.First()));
                    WorkflowEngineManager.SendResponse(baseModel);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured in HandleMultipleScriptsExecution method", ex);
                Logger.Debug(ex.StackTrace);
            }
        }

        /// <summary>
        /// To construct Hardware Test message
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public BaseModel GetHardwareTestMessage(BaseModel request = null)
        {

            // When a request with a header is given, its Message value is assigned in place of the
            // produced one. The other header fields still come from the producer.
            BaseModel baseModel = PcDrMessageProducer.GetHardwareGetSysInfoMessage(CommandTable.PcDrHardwareTestRunDiags.MessageID,
                                                                                   CommandTable.PcDrHardwareTestRunDiags.Command);
            if (request != null && request.MessageHeader != null)
                baseModel.MessageHeader.Message = request.MessageHeader.Message;
            return baseModel;
        }

        /// <summary>
        /// Retrieve Diag History List
        /// </summary>
        /// <param name="diagProgressMessage"></param>
        /// <returns></returns>
        private List<DiagHistoryList> GetDiagHistoryList(DiagsRunningInformation diagProgressMessage, out string individualScanTypeDescription)
        {
            // Builds one row per test inside each completed device entry, so a device with three
            // completed tests yields three rows that share the device-level fields. An empty
            // Result text is stored as "Unknown".
            List<DiagHistoryList> diagHistory = new List<DiagHistoryList>();
            individualScanTypeDescription = string.Empty;
            try
            {
                if (diagProgressMessage.TestsCompleted != null)
                {
                    foreach (var testCompleted in diagProgressMessage.TestsCompleted)
                    {
                        foreach (var testComplete in testCompleted.Tests)
                        {
                            DiagHistoryList diagHis = new DiagHistoryList();
                            diagHis.TestResultKey = GetPcdrResultKeyCategory(testComplete.ResultKey).ToString();
                            diagHis.DeviceResultKey = GetPcdrResultKeyCategory(testCompleted.ResultKey).ToString();
                            diagHis.TestResult = string.IsNullOrEmpty(testComplete.Result) ? PcdrScanResults.Unknown.ToString() : testComplete.Result;
                            diagHis.DeviceResult = string.IsNullOrEmpty(testCompleted.Result) ? PcdrScanResults.Unknown.ToString() : testCompleted.Result;
                            diagHis.TestDuration = testComplete.Duration.ToString();
                            // Category and script details come from the enumerated diagnostics
                            // list, and device details from the enumerated device tree. Both rely
                            // on EnumeratedData being present in ScanningInfo.
                            GetCategoryAndScriptDetails(testCompleted.DeviceID, ref diagHis);
                            // This value is overwritten for each test. The caller therefore
                            // receives the description from the last test processed, or
                            // string.Empty when that test's device was not found.
                            individualScanTypeDescription = GetDeviceDetails(testCompleted.DeviceID, diagHis);
                            diagHis.TestName = testComplete.Name;
                            diagHis.DeviceId = testCompleted.DeviceID;
                            diagHis.CustomerErrorCode = testComplete.CustomerErrorCode;
                            diagHis.Duration = testComplete.Duration.ToString();
                            diagHis.Type = diagProgressMessage.Type;
                            diagHis.FullResultsLocation = diagProgressMessage.Scripts == null ? string.Empty : diagProgressMessage.Scripts.FullResultsLocation;
                            diagHistory.Add(diagHis);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure the rows built so far are returned, so the history can be saved with
                // only some of the completed tests.
                Logger.Error("Error occured in GetDiagHistoryList", ex);
                Logger.Debug(ex.StackTrace);
            }
            return diagHistory;
        }

        /// <summary>
        /// Get Device Details
        /// </summary>
        /// <param name="deviceID"></param>
        /// <param name="diagHistList"></param>
        private string GetDeviceDetails(string deviceID, DiagHistoryList diagHistList)
        {
            bool isLogicalDevice = false;
            string parentDeviceID = string.Empty;
            string individualScanType = string.Empty;

            /* Get the the values of Model, ParentPid, ParentDeviceId, ManuFacturer from Enumeration, if any deviceIDs match */
            try
            {
                // Looks first among the children of the first top-level device for an exact ID
                // match. If none is found, it searches each child's subtree in order with
                // GetMatchedDeviceDetails.
                if (diagHistList != null)
                {
                    DeviceListMessage deviceEnumerationMessage = DiagnosticsScanManager.ScanningInfo.BaseInfo.EnumeratedData.DeviceListMessage;

                    List<Device> devices = deviceEnumerationMessage.Devices.FirstOrDefault().Devices;
                    Device deviceByDeviceId = devices.Where(x => x.DeviceID.Equals(deviceID)).FirstOrDefault();
                    if (deviceByDeviceId == null)
                    {
                        // The loop exits before another search once a device is found, so
                        // parentDeviceID keeps the value from the call that found it.
                        // IsLogicalDevice is set to true only on the iteration after a nested
                        // match.
                        foreach (Device device in devices)
                        {
                            if (deviceByDeviceId != null)
                            {
                                isLogicalDevice = true;
                                break;
                            }

                            deviceByDeviceId = GetMatchedDeviceDetails(deviceID, device, out parentDeviceID);
                        }
                    }
                    if (deviceByDeviceId != null)
                    {
                        diagHistList.Description = deviceByDeviceId.Description;
                        individualScanType = deviceByDeviceId.Description;
                        diagHistList.Capabilities = string.Join(",", deviceByDeviceId.Capabilities);
                        diagHistList.Manufacturer = deviceByDeviceId.Manufacturer;
                        diagHistList.Model = deviceByDeviceId.Model;
                        diagHistList.ParentPID = deviceByDeviceId.PPID;
                    }

                    diagHistList.IsLogicalDevice = isLogicalDevice.ToString();

                    // For SubSystems
                    if (!parentDeviceID.Equals(string.Empty))
                        diagHistList.ParentDeviceId = parentDeviceID;
                    else
                        diagHistList.ParentDeviceId = deviceEnumerationMessage.Devices.FirstOrDefault().DeviceID;
                }
            }
            catch (Exception e)
            {
                Logger.Error("Exception at GetDeviceDetails : " + e.Message);
            }
            return individualScanType;
        }


        /// <summary>
        /// Get Category And Script Details
        /// </summary>
        /// <param name="deviceID"></param>
        /// <param name="diagHistList"></param>
        private void GetCategoryAndScriptDetails(string deviceID, ref DiagHistoryList diagHistList)
        {
            try
            {
                // Collects every category that lists a device with this ID and takes the category
                // ID and name from the first of them. The query is deferred, so Count() and each
                // FirstOrDefault() run it again over the category list.
                DiagsListMessage diagsListMessage = DiagnosticsScanManager.ScanningInfo.BaseInfo.EnumeratedData.DiagsListMessage;
                if (diagsListMessage != null && diagHistList != null)
                {
                    var diagCategory = diagsListMessage.DiagCategories.
                        Where(diagCategory => diagCategory.Devices != null).
                        SelectMany(diagCategory => diagCategory.Devices, (diagCategory, device) => new { diagCategory, device }).
                        Where(a => a.device != null && a.device.DeviceID == deviceID).Select(a => a.diagCategory);

                    if (diagCategory != null && diagCategory.Count() > 0)
                    {
                        // Scripts are taken from the first entry among the matching categories'
                        // devices. Names and keys are stored comma-joined in the same order;
                        // scripts A (key k1) and B (key k2) give "A,B" and "k1,k2".
                        var script = diagCategory.SelectMany(itm => itm.Devices).FirstOrDefault().Scripts;
                        diagHistList.CatagoryId = diagCategory.FirstOrDefault().CategoryID;
                        diagHistList.Category = diagCategory.FirstOrDefault().Category;
                        if (script != null)
                        {
                            diagHistList.ScriptName = string.Join(",", script.Select(x => x.Name).ToList());
                            diagHistList.ScriptKey = string.Join(",", script.Select(x => x.Key).ToList());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged with the device ID, and any category or script fields not yet
                // set stay unset on the row.
                Logger.Error(string.Format("Issue for device ID: {0}. Exception at GetCategoryAndScriptDetails : {1}", deviceID, ex.Message));
            }
        }
        
        /// <summary>
        /// Resume the cancel complete call back for ESupport cancel
        /// </summary>
        private void ResumeCancelCompleteCallbackForESupportCancel()
        {
            // Builds a cancel acknowledgment addressed from the UI to the UI, marked as a response
            // that needs no ack, and runs it through WorkflowEngineManager.Execute rather than
            // SendResponse.
            BaseModel cancelMessage = SREMessageProducer.GetCancelScanAckMessage("CancelJob", "ResumeESupportCancel");
            cancelMessage.MetaData.Source = ClientSource.UI;
            cancelMessage.MetaData.Target = ClientSource.UI;
            cancelMessage.MetaData.MessageType = MessageType.Response;
            cancelMessage.MetaData.AckRequired = false;
            WorkflowEngineManager.Execute(cancelMessage);
        }

        /// <summary>
        /// Send final response to ESuport
        /// </summary>
        /// <param name="fullResultLocation"></param>
        private void SendFinalResponseToESupport(string fullResultLocation)
        {
            try
            {
                // Result path got full
                if (!string.IsNullOrEmpty(fullResultLocation))
                {
                    // With a results path, the path is sent with key 0, except in a
                    // SingleDeviceTestRun whose distinct keys include 111 but not 0. In that case
                    // key 111 is sent with an empty path; for example, [111, 111] sends 111, while
                    // [111, 0] sends 0 with the path.
                    if (DiagnosticsScanManager.ScanningInfo.BaseInfo.ResultKeyList != null)
                    {
                        var resultKeys = DiagnosticsScanManager.ScanningInfo.BaseInfo.ResultKeyList.Distinct();
                        DiagnosticFlowType diagFlowType = DiagnosticsScanManager.TriggerScanInfo.DiagnosticFlowType;

                        if (resultKeys.Contains(111) && !resultKeys.Contains(0) && diagFlowType == DiagnosticFlowType.SingleDeviceTestRun)
                        {
                            Logger.Info("Result path found but test run, results Key being passed to ESupport: " + 111);
                            HandlerUtility.ConstructESupportResponse(string.Empty, 111, "Device Not Found to run Test");
                            return;
                        }
                    }
                    Logger.Info("Result path found, results Key being passed to ESupport: " + 0);
                    HandlerUtility.ConstructESupportResponse(fullResultLocation, 0, null);
                    return;
                }
                else
                {
                    // Without a path, zeros are dropped and duplicates merged, and a single
                    // remaining distinct key is sent. For example, [0, 107, 107] sends 107, while
                    // [111, 107], an empty list or an all-zero list falls through to 107.
                    if (DiagnosticsScanManager.ScanningInfo.BaseInfo.ResultKeyList != null && DiagnosticsScanManager.ScanningInfo.BaseInfo.ResultKeyList.Count > 0)
                    {
                        var resultKeyitem = DiagnosticsScanManager.ScanningInfo.BaseInfo.ResultKeyList.Where(x => x != 0).Distinct();
                        if (resultKeyitem.Count() == 1)
                        {
                            Logger.Info("No Result path found, results Key being passed to ESupport: " + resultKeyitem.FirstOrDefault());

                            HandlerUtility.ConstructESupportResponse(null, resultKeyitem.FirstOrDefault(), "No final result path been sent from PcDr");
                            return;
                        }
                    }
                    Logger.Info("No Result path found, results Key being passed to ESupport: " + 107);
                    HandlerUtility.ConstructESupportResponse(null, 107, "No final result path been sent from PcDr and multiple result key is available");
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, and no response is sent to eSupport.
                Logger.Error("Error occured in SendFinalResponseToESupport method", ex);
                Logger.Debug(ex.StackTrace);
            }
        }
    }
}
