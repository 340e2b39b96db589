/*
 * Runs the system-history exchange with the PcDr diagnostics side. It builds requests for app
 * crash, hardware scan and system change data covering the last seven days, and it handles the
 * replies: acknowledge, deserialize, save through DataAccess and, for crashes and changes, write a
 * JSON activity log. ConnectToPCDR passes the request from GetAppCrashInfo into connection setup.
 * AppCrashDetails saves the crash reply and only then sends the system-changes request through
 * GetSystemChangesInfo, whose reply SystemChangesDetails handles. GetHardwareScansInfo and
 * HardwareScansDetails form a separate request/reply pair. Every public method catches and logs
 * its own exceptions instead of rethrowing.
 */
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Torritix.Services.SupportAssist.SupportAssistUtilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using System;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager;
using Newtonsoft.Json;
using Unity;
using System.Collections.Generic;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using System.IO;
using Torritix.Services.SupportAssist.Persistence;
using Torritix.Services.SupportAssist.SupportAssistAgentCore;
using System.Globalization;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    public class SystemHistoryHandler : BaseHandler, IRequestHandler
    {
        /// <summary>
        /// One logger shared by all instances of the handler.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(SystemHistoryHandler));
        /// <summary>
        /// Set by Unity property injection, so it stays null until the container builds up the
        /// handler; it supplies the folder that activity logs are written to.
        /// </summary>
        [Dependency]
        public IHandlerUtilityHelper HandlerUtilityHelper { get; set; }

        #region Dependency Injection

        /// <summary>
        /// Injected like the helper above; its PcDr connection manager starts the connection and
        /// has its callback model reset by AppCrashDetails.
        /// </summary>
        [Dependency]
        public IDiagnosticsManager PcDrScanManager { get; set; }
        #endregion

        /// <summary>
        ///     Handler to handle connection with PcDr
        /// </summary>
        /// <param name="baseModel">Model to hold the request</param>
        public void ConnectToPCDR(BaseModel baseModel)
        {
            try
            {
                Logger.Info(@"Handshaking message send to PcDr for SystemHistory.");
                // The app crash request is built first and handed over with the connection call.
                // If building it failed, GetAppCrashInfo has already logged the error and null is
                // passed on.
                PcDrScanManager.PcDrConnManager.InitializePcDrConnectionAndEnumeration(EnumerationRequestingPoint.OnScheduleScan, GetAppCrashInfo(), false);
            }
            catch (Exception ex)
            {
                Logger.Error(@"Exception occurred while processing ConnectToPCDR request in SystemHistory", ex);
            }
        }

        /// <summary>
        /// Get the AppCrash info.
        /// </summary>
        public BaseModel GetAppCrashInfo()
        {
            try
            {
                // Marked AckRequired, which is the same flag the reply handlers below check before
                // they send an acknowledgement.
                BaseModel response = new BaseModel()
                {
                    MetaData = new MetaData()
                    {
                        Source = ClientSource.UI_CLIENT,
                        Target = ClientSource.SUPPORTASSIST_CLIENT,
                        AckRequired = true,
                        MessageType = MessageType.SYSTEM_HISTORY_COMMAND
                    },
                    MessageHeader = new MessageHeader()
                    {
                        MessageID = SupportAssistUtilities.Utilities.CommandTable.SystemHistoryGetAppCrash.MessageID,
                        Command = SupportAssistUtilities.Utilities.CommandTable.SystemHistoryGetAppCrash.Command,
                        Message = new Dictionary<string, object>()
                    }
                };
                response.MetaData.Version = "1.0.0.0";
                // The cutoff is seven days before local now. The "sss" token yields two-digit
                // seconds and "z" appends the hour offset with sign but no minutes, for example
                // "+2".
                response.MessageHeader.Message.Add("DateTime", DateTime.Now.AddDays(-7).ToString("yyyy-MM-ddTHH:mm:sssz"));
                Logger.Info(string.Format("Request sent for  MessageID-{0} and Command-{1}", response.MessageHeader.MessageID, response.MessageHeader.Command));
                return response;
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred in while processing GetAppCrashInfo request", ex);
                // Returning null rather than throwing means ConnectToPCDR still makes its
                // connection call.
                return null;
            }
        }
        /// <summary>
        /// AppCrashDetails
        /// </summary>
        public void AppCrashDetails(BaseModel request)
        {
            try
            {
                // The acknowledgement goes out before any parsing, so the sender is answered even
                // when the payload turns out empty or invalid.
                if (request.MetaData.AckRequired)
                {
                    WFEManager.SendAcknowledgementAsync(request);
                    Logger.Info(string.Format(@"Acknowledge send for Message: {0} and Command: {1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
                }
                // Reset before the early returns below, so even a reply with no crash data clears
                // it.
                PcDrScanManager.PcDrConnManager.CallBackModel = null;
                // A missing SystemEvents key, or a null value under it, becomes an empty string
                // and ends the method without saving anything.
                string appCrashData = ((Dictionary<string, object>)request.MessageHeader.Message).ContainsKey(ESystemScan.SystemEvents.ToString()) ? Convert.ToString(((Dictionary<string, object>)request.MessageHeader.Message)[ESystemScan.SystemEvents.ToString()]) : string.Empty;
                if (string.IsNullOrEmpty(appCrashData))
                {
                    return;
                }
                // Strips the outer brackets so a one-element JSON array deserializes as a single
                // AppCrash: "[{...}]" becomes "{...}". An array with several elements would not
                // parse and would be logged by the catch.
                appCrashData = appCrashData.TrimStart('[').TrimEnd(']').ToString();
                AppCrash appCrash = JsonConvert.DeserializeObject<AppCrash>(appCrashData);
                // With no events, nothing is saved, no log is written and the system-changes
                // request is never sent.
                if (appCrash.Events == null)
                {
                    return;
                }
                // The order matters: save, serialize the message, write the activity log, and only
                // then request system changes. A failure at any step stops the chain there.
                DataAccess.SaveAppCrash(appCrash);
                Logger.Info(string.Format(@"Data saved for SaveAppCrashDetails"));
                HandlerUtility.SerializeHarwareMessageDetails(request);
                CreateSystemHistoryActivityLogs(request, ESystemScan.SystemEvents.ToString(), "AppCrashDetails", "AppCrash_");
                GetSystemChangesInfo();
            }
            catch (Exception ex)
            {
                Logger.Error(@"Exception occurred in while processing AppCrashDetails request", ex);
            }
        }
        /// <summary>
        /// GetHardwareScansInfo
        /// </summary>
        public void GetHardwareScansInfo(BaseModel request)
        {
            try
            {
                // Guards the property accesses below. A missing part ends the call silently, with
                // no acknowledgement.
                if (request.MetaData == null || request.MessageHeader == null)
                {
                    return;
                }
                if (request.MetaData.AckRequired)
                {
                    WFEManager.SendAcknowledgementAsync(request);
                    Logger.Info(string.Format(@"Acknowledge send for Message: {0} and Command: {1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
                }
                BaseModel response = new BaseModel()
                {
                    MetaData = new MetaData()
                    {
                        Source = ClientSource.UI_CLIENT,
                        Target = ClientSource.SUPPORTASSIST_CLIENT,
                        AckRequired = true,
                        MessageType = MessageType.SYSTEM_HISTORY_COMMAND,
                        Version = request.MetaData.Version
                    },
                    MessageHeader = new MessageHeader()
                    {
                        MessageID = SupportAssistUtilities.Utilities.CommandTable.SystemHistoryHardwareScan.MessageID,
                        Command = SupportAssistUtilities.Utilities.CommandTable.SystemHistoryHardwareScan.Command,
                        Message = new Dictionary<string, object>()
                    }
                };
                // Same seven-day cutoff and format as the other requests.
                response.MessageHeader.Message.Add("DateTime", DateTime.Now.AddDays(-7).ToString("yyyy-MM-ddTHH:mm:sssz"));
                // Sent immediately, whereas GetAppCrashInfo only returns its model to the caller.
                WFEManager.SendResponse(response);
                Logger.Info(string.Format(@"Request sent for  MessageID-{0} and Command-{1}", response.MessageHeader.MessageID, response.MessageHeader.Command));
            }
            catch (Exception ex)
            {
                Logger.Error(@"Exception occurred in while processing GetHardwareScansInfo request", ex);
            }

        }
        /// <summary>
        /// HardwareScansDetails
        /// </summary>
        public void HardwareScansDetails(BaseModel request)
        {
            try
            {
                if (request.MetaData == null || request.MessageHeader == null)
                {
                    return;
                }
                if (request.MetaData.AckRequired)
                {
                    WFEManager.SendAcknowledgementAsync(request);
                    Logger.Info(string.Format(@"Acknowledge send for Message: {0} and Command: {1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
                }
                // The indexer throws if SystemScans is absent, and the catch logs it. The value is
                // re-serialized to JSON text so it can be deserialized again as typed scan
                // entries.
                string hardwareData = JsonConvert.SerializeObject(((Dictionary<string, object>)request.MessageHeader.Message)[ESystemScan.SystemScans.ToString()]);
                if (hardwareData == null)
                {
                    return;
                }
                List<SystemScanInfo> systemScanInfo = JsonConvert.DeserializeObject<List<SystemScanInfo>>(hardwareData);
                // Only the first entry's Scans is checked, but the whole list is saved. An empty
                // list makes the index throw, which the catch logs.
                if (systemScanInfo[0].Scans == null)
                {
                    return;
                }
                DataAccess.SaveHardwareScan(systemScanInfo);
                Logger.Info(string.Format(@"Data saved for SaveHardwareScanDetails"));
                // No activity log is written for hardware scans, unlike crash and change replies.
                HandlerUtility.SerializeHarwareMessageDetails(request);
            }
            catch (Exception ex)
            {
                Logger.Error(@"Exception occurred in while processing HardwareScanDetails request", ex);
            }
        }
        /// <summary>
        /// SystemChangesDetails
        /// </summary>
        public void SystemChangesDetails(BaseModel request)
        {
            try
            {
                if (request.MetaData.AckRequired)
                {
                    WFEManager.SendAcknowledgementAsync(request);
                    Logger.Info(string.Format(@"Acknowledge send for Message: {0} and Command: {1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
                }

                // When the UI client is not connected, the terminate-session message is pushed,
                // and processing still continues, so the data below is saved anyway.
                if (!WFEManager.SessionManager.IsClientConnected(ClientSource.UI_CLIENT))
                {
                    PushTerminateSessionMessage();
                }
                
                // The indexer throws when SystemChanges is absent; the exception is caught and
                // logged below.
                string systemchangedata = Convert.ToString(((Dictionary<string, object>)request.MessageHeader.Message)[ESystemScan.SystemChanges.ToString()]);
                if (systemchangedata == null)
                {
                    return;
                }
                // The same bracket stripping as for crash data, so a single-element array parses
                // as one SystemChangeInfo object.
                systemchangedata = systemchangedata.TrimStart('[').TrimEnd(']').ToString();
                SystemChangeInfo systemChangeInfo = JsonConvert.DeserializeObject<SystemChangeInfo>(systemchangedata);
                // The data is saved when at least one of the three change lists is present. It is
                // skipped only when all three are null.
                if (systemChangeInfo.HardwareChanges == null && systemChangeInfo.ServiceChanges == null && systemChangeInfo.StartupProgramsChanges == null)
                {
                    return;
                }
                DataAccess.SaveHardwareChange(systemChangeInfo);
                Logger.Info(string.Format(@"Data saved for SaveSystemChangesDetails"));
                HandlerUtility.SerializeHarwareMessageDetails(request);
                // Written last, after the save succeeds. Its Details field is the raw
                // SystemChanges value from the message.
                CreateSystemHistoryActivityLogs(request, ESystemScan.SystemChanges.ToString(), "SystemChangesDetails", "SystemChanges_");
            }
            catch (Exception ex)
            {
                Logger.Error(@"Exception occurred in while processing SystemChangesDetails request", ex);
            }
        }
        /// <summary>
        /// To get and send the system changes info for last 1 week. 
        /// </summary>
        private void GetSystemChangesInfo()
        {
            // Called only from AppCrashDetails after crash data is saved, which makes the change
            // request follow the crash reply.
            try
            {
                BaseModel response = new BaseModel()
                {
                    MetaData = new MetaData()
                    {
                        Source = ClientSource.UI_CLIENT,
                        Target = ClientSource.SUPPORTASSIST_CLIENT,
                        AckRequired = true,
                        MessageType = MessageType.SYSTEM_HISTORY_COMMAND
                    },
                    MessageHeader = new MessageHeader()
                    {
                        MessageID = SupportAssistUtilities.Utilities.CommandTable.SystemHistoryGetSystemChanges.MessageID,
                        Command = SupportAssistUtilities.Utilities.CommandTable.SystemHistoryGetSystemChanges.Command,
                        Message = new Dictionary<string, object>()
                    }
                };
                response.MetaData.Version = "1.0.0.0";
                response.MessageHeader.Message.Add("DateTime", DateTime.Now.AddDays(-7).ToString("yyyy-MM-ddTHH:mm:sssz"));
                WFEManager.SendResponse(response);
                Logger.Info(string.Format(@"Request sent for  MessageID-{0} and Command-{1}", response.MessageHeader.MessageID, response.MessageHeader.Command));
            }
            catch (Exception ex)
            {
                Logger.Error(@"Exception occurred in while processing GetSystemChangesInfo request", ex);
            }
        }

        /// <summary>
        /// Has no try block of its own, so any exception here reaches the caller's catch after the
        /// data has already been saved. actionType is the message key whose value becomes the log's
        /// Details, and logTypeFileName prefixes the file name.
        /// </summary>
        private void CreateSystemHistoryActivityLogs(BaseModel systemHistoryRequest, string actionType, string logType, string logTypeFileName)
        {
            Logger.Info(string.Format("Log started for CreateSystemHistoryActivityLogs .Logtype : {0}", logType));

            var folderPath = HandlerUtilityHelper.GetHardwareActivityLogPath();
            // Read before the folder is created, so a missing key throws before anything is
            // touched on disk.
            object details = ((Dictionary<string, object>)systemHistoryRequest.MessageHeader.Message)[actionType];

            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }

            DeviceDetails deviceDetails = DataAccess.GetDeviceDetails();
            Warranty warranty = DataAccess.GetWarranty();

            // True only when the setting is present and reads as "true" in any case. Other text
            // such as "yes" makes Convert.ToBoolean throw.
            bool isTelemetrySaEnable = !string.IsNullOrEmpty(DataAccess.GetAppSettingValue(EAppSetting.TelemetrySA))
              && Convert.ToBoolean(DataAccess.GetAppSettingValue(EAppSetting.TelemetrySA).ToLower());

            var isRegistered = SupportAssistProcessor.IsUserRegistered();

            // The stored EULA choice; none stored counts as accepted, as in the other activity logs.
            string eula = DataAccess.GetAppSettingValue(EAppSetting.EulaAcceptanceConsent);

            // StartTime and EndTime span the same seven days as the requests and use the invariant
            // culture. ServiceTag and Entitlement fall back to empty strings when device or
            // warranty data is missing. A stored EULA value of "false", or any text that
            // bool.TryParse rejects, gives false.
            var toolKitMetaData = new ToolKitMetaData()
            {
                LogType = logType,
                Version = "1.0.0",
                Mode = "Automatic",
                StartTime = DateTime.Now.AddDays(-7).ToString("yyyy/MM/dd HH:mm:ss zzz", CultureInfo.InvariantCulture),
                EndTime = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss zzz", CultureInfo.InvariantCulture),
                ServiceTag = deviceDetails != null ? deviceDetails.ServiceTag : string.Empty,
                UserConsent = isTelemetrySaEnable,
                EULA = string.IsNullOrEmpty(eula) || bool.TryParse(eula, out bool accepted) && accepted,
                Entitlement = warranty != null ? warranty.Status.ToString() : string.Empty,
                Registered = isRegistered,
                Details = details
            };

            // The name is the prefix plus a timestamp down to six fractional-second digits, for
            // example "AppCrash_" followed by 20 digits and ".json", so logs written in quick
            // succession get distinct names.
            JsonFileWriter.WriteJsonFileData(Path.Combine(folderPath, logTypeFileName + DateTime.Now.ToString("yyyyMMddHHmmssffffff") + ".json"), toolKitMetaData);
            Logger.Info(string.Format("Log file created for CreateSystemHistoryActivityLogs . Logtype : {0}", logType));
        }
    }
}
