/*
 * Takes hardware alerts from DDV alert files, PCDR diagnostic results, enqueued batches and manual
 * requests, filters them, packages the matching log files, asks the remote PhoneHomeServer for
 * recommendations and then creates cases from them. Every automatic entry point ends in
 * LaunchRemediationUI. That method checks, in order, consent, network, site configuration,
 * registration, entitlement and tokens. Any failed check either enqueues the batch or returns a
 * status code. On success it goes on through GetRecommendationAlerts and InvokeAlertFlowResult to
 * CreateCase and CreateCaseDetails. Unity fills the [Dependency] properties, and they must be set
 * before any public method runs. ProcessDDVAlertFile parks alerts in ddvAlerts and ddvBatchId
 * while PCDR scripts run, and ProceedDdvFlow consumes that state and clears it.
 */
namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Management;
    using System.Text;
    using System.Threading;
    using Torritix.Services.SupportAssist.CommonUtilities;
    using Torritix.Services.SupportAssist.DataAccessLayer;
    using Torritix.Services.SupportAssist.DiagnosticDataProvider;
    using Torritix.Services.SupportAssist.DomainModel;
    using Torritix.Services.SupportAssist.UtilityFiles;
    using Torritix.Services.SupportAssist.ApplicationSettings;
    using Torritix.Services.SupportAssist.Notification;
    using Torritix.Services.SupportAssist.PolicyManager;
    using Torritix.Services.SupportAssist.Logger;
    using Torritix.Services.SupportAssist.PolicyManager.Policies;
    using Torritix.Services.SupportAssist.WebServiceInfrastructure;
    using Torritix.Services.SupportAssist.SupportAssistDTO;
    using Torritix.Services.SupportAssist.XmlSchemaDefinition.Generated;
    using Torritix.Services.SupportAssist.WorkflowEngine;
    using Unity;
    using Torritix.Services.SupportAssist.Persistence.Helpers;
    using Diagnostics.ScanFramework;
    using Torritix.Services.SupportAssist.SystemDetailsProvider;
    using Torritix.Services.SupportAssist.SupportAssistWmiProvider;

    /// <summary>
    /// Alert Processor Base class
    /// </summary>
    public abstract class SupportAssistAlertProcessorBase : ISupportAssistAlertProcessor
    {
        #region PrivateProperties
        /// <summary>
        /// Written into the device type of every recommendation request built by
        /// GetRecommendationAlerts and every case request built by CreateCaseDetails. It replaces
        /// whatever type the stored device details held.
        /// </summary>
        private const string DeviceType = "UNKN";
        /// <summary>
        /// Lock object taken by ScanFlowAdapter_OnFlowExecutionCompleted when it sets
        /// IsRunAllScanCompleted.
        /// </summary>
        private object _syncObject = new object();
        #endregion

        #region PrivateVariables

        /// <summary>
        /// DDV alerts parked by ProcessDDVAlertFile while the PCDR scripts run. ProceedDdvFlow
        /// appends the PCDR alerts to them, processes the combined set and resets this field to
        /// null.
        /// </summary>
        private IEnumerable<Alert> ddvAlerts;
        /// <summary>
        /// Batch id of the parked DDV alerts. ProceedDdvFlow packages the PCDR files into it and
        /// resets it to an empty string when it finishes.
        /// </summary>
        private string ddvBatchId;
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(SupportAssistAlertProcessorBase));

        #endregion PrivateVariables

        /// <summary>
        /// Gets or sets the alert policy manager instance
        /// </summary>
        [Dependency]
        public IAlertPolicyManager AlertPolicyManager { get; set; }

        /// <summary>
        /// Gets or sets the DiagnosticType the UI should show, based on the package upgrade type
        /// </summary>
        public string IndividualComponentType { get; set; }

        /// <summary>
        /// Used by Remediate to tell whether a diags file records an aborted diagnostic run.
        /// </summary>
        [Dependency]
        public IDiagnosticDataTransformer DiagnosticDataTransformer { get; set; }

        /// <summary>
        /// Gets or sets SupportAssistPackage
        /// </summary>
        [Dependency]
        public ISupportAssistPackage SupportAssistPackage { get; set; }

        /// <summary>
        /// Gets or sets Communication
        /// </summary>
        [Dependency]
        public ICommunication Communication { get; set; }

        /// <summary>
        /// Gets or sets SupportAssistProcessor
        /// </summary>
        [Dependency]
        public ISupportAssistProcessor SupportAssistProcessor { get; set; }

        /// <summary>
        /// Gets or sets DataAccess
        /// </summary>
        [Dependency]
        public IDataAccess DataAccess { get; set; }

        /// <summary>
        /// Gets or sets AlertPolicyReader
        /// </summary>
        [Dependency]
        public IAlertPolicyReader AlertPolicyReader { get; set; }

        /// <summary>
        /// Gets or sets AppSettings
        /// </summary>
        [Dependency]
        public IAppSettings AppSettings { get; set; }

        /// <summary>
        /// Gets or sets DiagnosticFlowType
        /// </summary>
        public string DiagnosticFlowType { get; set; }

        /// <summary>
        /// Gets or sets anonymousRegistration
        /// </summary>
        [Dependency]
        public IAnonymousRegistration anonymousRegistration { get; set; }

        /// <summary>
        /// Gets or sets WebApiClient to communicate with Service
        /// </summary>
        [Dependency]
        public IWebApiClient WebApiClient { get; set; }

        /// <summary>
        /// Gets or sets WorkflowEngineManager
        /// </summary>
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        /// <summary>
        /// Gets or sets notification manager
        /// </summary>
        [Dependency]
        public INotificationManager NotificationManager { get; set; }

        /// <summary>
        /// Gets Or Sets strong typed class object for Upload Settings Check.
        /// </summary>
        [Dependency]
        public IPrivacySettingsCheck PrivacySettingsCheck { get; set; }

        /// <summary>
        /// Gets or sets ValidationProcess
        /// </summary>
        [Dependency]
        public IValidationProcess ValidationProcess { get; set; }

        /// <summary>
        /// Gets or sets SupportAssistCommercialProcessor that holds values of alerts retrieved
        /// </summary>
        [Dependency]
        public ISupportAssistCommercialProcessor SupportAssistCommercialProcessor { get; set; }

        /// <summary>
        /// Gets or sets the device details provider instance
        /// </summary>
        [Dependency]
        public IDeviceDetailsProvider DeviceDetailsProvider { get; set; }

        /// <summary>
        /// Gets or sets the static mof instance
        /// </summary>
        [Dependency]
        public IStaticMof StaticMof { get; set; }

        /// <summary>
        /// Gets or sets the diagnostic data reader
        /// </summary>
        [Dependency]
        public IDiagnosticDataReader DiagnosticDataReader { get; set; }
        /// <summary>
        /// Throttles resends of out-of-entitlement alerts against the history from
        /// GetAllDroppedAlerts. The result is true if at least one alert qualifies; once set to
        /// true, it is never cleared by a later alert. An alert qualifies if it has no earlier
        /// record, or if its record has no readable timestamp. It also qualifies if 24 hours have
        /// passed and the alert has fewer than seven timestamped records, or at least seven records
        /// with the last send 15 or more days ago. Example: a last send 30 hours ago with 4 records
        /// gives true; 7 records with the last send 5 days ago gives false.
        /// </summary>
        public bool CheckToSendOutOfEntitlementAlerts(IEnumerable<Alert> alertsToSend)
        {
            // Starts false, so an empty alertsToSend together with a non-null history returns
            // false.
            bool sendAlerts = false;
            try
            {
                // A null history means nothing has been recorded yet, so the else branch below
                // allows every alert.
                List<Alert> existingSentAlerts = DataAccess.GetAllDroppedAlerts();
                if (existingSentAlerts != null)
                {
                    foreach (Alert alert in alertsToSend)
                    {
                        // Commodity is copied, but GetExistingOutOfWarrantySentAlert matches only
                        // on EventId, TrapId and EventSource.
                        UniqueAlert uniqueAlert = new UniqueAlert()
                        {
                            Commodity = alert.Commodity,
                            EventId = alert.EventId,
                            TrapId = alert.TrapId,
                            EventSource = alert.EventSource
                        };

                        // Returns the most recent matching record, or null when this alert was
                        // never recorded.
                        Alert existingSentAlert = this.GetExistingOutOfWarrantySentAlert(uniqueAlert, existingSentAlerts);
                        if (existingSentAlert != null)
                        {
                            // When the stored timestamp yields no value, the alert is treated as
                            // not recently sent and is allowed.
                            DateTime? lastAlertSentDate = existingSentAlert.LastAlertSentTimestamp.ToSystemDateTime();
                            if (!lastAlertSentDate.HasValue)
                            {
                                sendAlerts = true;
                            }

                            // Only a record with a real timestamp goes through the 24-hour,
                            // seven-count and 15-day checks below.
                            if (lastAlertSentDate.HasValue)
                            {
                                // If 24 hours has passed then resend
                                if ((DateTime.Now - lastAlertSentDate.Value).TotalHours >= 24)
                                {
                                    // If 7 day's alerts already sent in  bursts of 24 hours
                                    // Then wait for 15 days and then resend. and log
                                    var alertsSentForPast7Days = existingSentAlerts.Where(x => x.EventId == existingSentAlert.EventId
                                        && x.TrapId == existingSentAlert.TrapId
                                        && x.EventSource == existingSentAlert.EventSource
                                        && x.LastAlertSentTimestamp != null);

                                    // The count covers every stored record with a timestamp for
                                    // the same EventId, TrapId and EventSource, whatever its age.
                                    // Example: 4 records and a last send 30 hours ago means the
                                    // alert goes out.
                                    if (alertsSentForPast7Days.Count() < 7)
                                    {
                                        sendAlerts = true;
                                    }
                                    else if ((DateTime.Now - lastAlertSentDate.Value).TotalDays >= 15)
                                    {
                                        // Seven or more records, with at least 15 days since the
                                        // last send: the alert is resent, and
                                        // UpdateAlertSentTimestamp is called on the first matching
                                        // record.
                                        sendAlerts = true;
                                        this.DataAccess.UpdateAlertSentTimestamp(alertsSentForPast7Days.FirstOrDefault());
                                    }
                                    else
                                    {
                                        // Seven or more records and under 15 days since the last
                                        // send, for example 5 days: the flag stays as it was.
                                        Logger.Info("Not sending alert to server to break for 15 days after continuous alert upload of 7 days)");
                                    }

                                    // The continue skips the 24-hour log line below, so that line
                                    // is reached only when the last send is less than 24 hours
                                    // old.
                                    continue;
                                }
                            }

                            Logger.Info("Not sending alert to server as it is sent within last 24 hrs");
                        }
                        else
                        {
                            // With no matching record in the history, this alert has never been
                            // sent, so it goes out.
                            sendAlerts = true;
                        }
                    }
                }
                else
                {
                    // If no alerts is sent for any issues then send current alerts
                    sendAlerts = true;
                }
            }
            catch (Exception ex)
            {
                // On any exception, the method returns whatever value the flag had reached before
                // the failure.
                Logger.Error(string.Format("An error occurred while checking if the alerts should be sent for out of warranty or entitlement:{0}", ex));
            }

            return sendAlerts;
        }

        /// <summary>
        /// Posts alerts to the server as out-of-entitlement, without uploading a log file. The
        /// checks run in order: batch age first, then the renewable period, then the throttle. When
        /// the server returns a result, the alerts are stored as sent, so the throttle sees them
        /// the next time.
        /// </summary>
        private void SendOutOfEntitlementOrWarrantyAlerts(IEnumerable<Alert> alerts, string batchId)
        {
            try
            {
                Logger.Info("Sending valid alert to PhoneHomeServer");
                RecommendationDto recommendationDto = new RecommendationDto();

                recommendationDto.FilteredAlerts = alerts;
                recommendationDto.BatchId = batchId;
                // The batch id must be a 14-digit local timestamp in the format yyyyMMddHHmmss.
                // Any other text makes ParseExact throw, the catch below logs the error, and
                // nothing is sent.
                DateTime alertDate = DateTime.ParseExact(batchId, "yyyyMMddHHmmss", null);
                DateTime currentDate = DateTime.Now;

                // Dont send alerts after 24 hours
                if ((currentDate - alertDate).TotalHours > 24)
                {
                    // For example, a batch stamped 25 hours ago returns here before any token or
                    // device lookup.
                    return;
                }

                recommendationDto.AccessToken = this.DataAccess.GetTokens().AccessToken;
                recommendationDto.Device = this.DataAccess.GetDeviceDetails();

                // If the system is not in renewable period then donot proceed.
                if (!SupportAssistProcessor.CheckControlLogic(ERenewablePeriodFlow.SendOutOfEntitlementAlerts))
                {
                    Logger.Info("Not sending alert to server as the system is not in renewable period");
                    return;
                }

                // If there exist alert and it doesnot exceed expected value,then dont send alert.
                if (!CheckToSendOutOfEntitlementAlerts(alerts))
                {
                    Logger.Info("Not sending alert to server as the conditions for sending alert didn't match");
                    return;
                }

                // Passing false skips the file upload inside GetRecommendationAlerts, so only the
                // recommendation call is made.
                IEnumerable<Alert> recommendationAlerts = this.GetRecommendationAlerts(recommendationDto, false);
                // A non-null result, even an empty one, makes the else branch record the alerts as
                // sent, with a timestamp.
                if (recommendationAlerts == null)
                {
                    this.EnqueueUnProcessedAlert(batchId, alerts);
                }
                else
                {
                    this.UpdateOutOfEntitlementSentAlerts(alerts, batchId);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occured while sending OutOfEntitlement or Warranty Alerts " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Picks the newest stored record that matches on EventId, TrapId and EventSource and has a
        /// timestamp. The stored strings are ordered with Convert.ToDateTime in the current
        /// culture. A string that cannot be parsed throws, and the exception reaches the caller's
        /// catch.
        /// </summary>
        private Alert GetExistingOutOfWarrantySentAlert(UniqueAlert alert, List<Alert> existingSentAlerts)
        {
            // A null or empty history returns null, which callers treat as never sent.
            if (existingSentAlerts != null && existingSentAlerts.Any())
            {
                var diagnosticAlert = existingSentAlerts.Where(existing =>
                    existing.EventId == alert.EventId &&
                    existing.TrapId == alert.TrapId &&
                    existing.LastAlertSentTimestamp != null &&
                    existing.EventSource == alert.EventSource).OrderByDescending(x => Convert.ToDateTime(x.LastAlertSentTimestamp));

                return diagnosticAlert.FirstOrDefault();
            }

            return null;
        }

        /// <summary>
        /// Marks the alerts as sent for out of entitlement and saves them
        /// </summary>
        /// <param name="alerts">Alerts that were sent.</param>
        /// <param name="batchId">Batch Id</param>
        public void UpdateOutOfEntitlementSentAlerts(IEnumerable<Alert> alerts, string batchId)
        {
            try
            {
                // A null or empty alert set returns before anything is stored.
                if (alerts == null || !alerts.Any())
                {
                    return;
                }

                Logger.Info("Updating Ignored alerts to DB");
                foreach (var alert in alerts)
                {
                    // The timestamp is stored as DateTime.Now.ToString() in the current culture.
                    // GetExistingOutOfWarrantySentAlert reads it back with Convert.ToDateTime,
                    // which also uses the current culture, so both steps must run under the same
                    // culture to round-trip.
                    alert.LastAlertSentTimestamp = DateTime.Now.ToString();
                    alert.IsDisabledOrOoEntitlement = true;
                }

                // Saves the changed alerts under the given batch id, which is where
                // GetAllDroppedAlerts later finds them for the throttle.
                this.DataAccess.SaveAlertDetails(alerts, false, batchId, false, false);
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("An error occurred while updating the alerts sent for out of warranty or entitlement:{0}", ex));
            }
        }

        /// <summary>
        /// Process the DDV Alert file and get the alert details to launch remediation UI
        /// </summary>
        /// <param name="fileName">Path to DDV Alert file</param>
        public void ProcessDDVAlertFile(string fileName)
        {
            // Checks maintenance mode before validating the argument. So while the agent is in
            // maintenance mode, even a null file name returns quietly instead of throwing.
            Logger.Info("Processing the DDV Alert file " + fileName);
            if (SupportAssistProcessor.IsSystemInMaintenanceMode())
            {
                Logger.Warn("SupportAssist Agent is in Maintenance Mode.. Cannot process alerts now");
                return;
            }

            // Thrown for both a null and an empty name. It sits outside the try block, so it
            // reaches the caller.
            if(string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            try
            {
                // The file's creation time is saved before the copy check, so it is recorded even
                // when the copy check fails and the file is not processed.
                FileInfo fileInfo = new FileInfo(fileName);
                DataAccess.SaveDDVLastTimeStamp(fileInfo.CreationTime);
                // Blocks for up to about ten seconds, waiting until the file can be opened
                // exclusively.
                if (!CopyDdvFile(fileName))
                {
                    return;
                }

                Logger.Info(string.Format("DDV File {0} is Fully copied. Setting DDV Timestamp for DDV Alert file: {1} ", fileInfo.Name, fileInfo.CreationTime));

                // The alert policies decide which alerts in the DDV file are kept.
                IEnumerable<Alert> filteredAlerts = AlertPolicyManager.GetDDVFilteredAlerts(fileName);
                int filteredAlertCount = filteredAlerts.ToArray().Length;

                // With no filtered alerts, nothing else happens: no package, no batch and no UI.
                if (filteredAlertCount != 0)
                {
                    try
                    {
                        // The blackout period ends 24 hours after the stored DDVALERTTIMESTAMP,
                        // which is read as Unix seconds. For example, a stamp at 10:00 blocks
                        // analytic alerts until 10:00 the next day. An empty setting becomes
                        // DateTime.MaxValue, meaning no blackout. A non-numeric value throws, is
                        // logged by the catch below, and all filtered alerts go on.
                        string analyticDdvAlertTimestamp = DataAccess.GetAppSettingValue(EAppSetting.DDVALERTTIMESTAMP);
                        DateTime latestAnalyticAlertTimestamp = string.IsNullOrEmpty(analyticDdvAlertTimestamp) 
                            ? DateTime.MaxValue 
                            : Convert.ToInt64(analyticDdvAlertTimestamp).ConvertToSystemDateTimeFromUnixTimeStamp().AddHours(24);

                        if (latestAnalyticAlertTimestamp != DateTime.MaxValue)
                        {
                            Logger.Info(string.Format("Black out period till time is  {0}", latestAnalyticAlertTimestamp));
                        }
                        else
                        {
                            Logger.Info("App is a fresh install.");
                        }

                        // A missing or non-boolean DDVVERSIONCHECK value parses as false, which
                        // switches the blackout off.
                        bool.TryParse(DataAccess.GetAppSettingValue(EAppSetting.DDVVERSIONCHECK), out bool isVersionRecovery);
                        Logger.Info(string.Format("DDV version check if changed: {0}", isVersionRecovery));
                        // The blackout applies only when a stamp exists and the version flag is
                        // true.
                        if (latestAnalyticAlertTimestamp != DateTime.MaxValue & isVersionRecovery)
                        {
                        // Both times are compared with milliseconds trimmed, and the blackout
                        // holds while its end time is still in the future.
                        if (latestAnalyticAlertTimestamp.TrimMilliseconds().CompareTo(DateTime.Now.TrimMilliseconds()) > 0)
                        {
                            filteredAlerts.Where(x => x.AutoCaseType == EAutoCaseType.analyticAlert.ToString()).ToList().ForEach(x =>
                            {
                                Logger.Info(string.Format("Alert dropped with TrapID {0} and Event Id {1} with service tag as {2}", x.TrapId, x.EventId, x.ServiceTag));
                            });

                            // In a mixed file, only the non-analytic alerts go on during the
                            // blackout.
                            if (filteredAlerts.Any(x => x.AutoCaseType != EAutoCaseType.analyticAlert.ToString()))
                            {
                                Logger.Info("File Contains alerts apart from Analytic.");
                                filteredAlerts = filteredAlerts.Where(x => x.AutoCaseType != EAutoCaseType.analyticAlert.ToString());
                            }
                            else
                            {
                                // Returning here means no DDV package and no batch id are created
                                // for this file.
                                Logger.Warn("The DDV Alert file " + fileInfo.Name + " contains only Analytic alerts, So not processing this file in the black out period.");
                                return;
                            }
                        }
                    }
                    }
                    catch (Exception ex)
                    {
                        // If the blackout logic fails, filteredAlerts keeps its current value and
                        // processing continues.
                        Logger.Error("Error Occured in DDV blackout period logic. " + ex.Message);
                        Logger.Debug(ex.StackTrace);
                    }

                    // The DDV package yields the batch id. The metadata file is written here,
                    // which is why the CreatePCDoctorPackage calls in the DDV paths pass false.
                    string batchId = SupportAssistPackage.CreateDDVPackage(fileName, string.Empty);
                    this.CreateMetaDataFile(batchId);
                    // Each non-empty DiagnosticExecutionCommand is one script entry. An entry may
                    // hold a comma list, which GetScriptList later splits.
                    List<string> scriptNumbers = filteredAlerts.Where(alert => !string.IsNullOrEmpty(alert.DiagnosticExecutionCommand)).
                        Select(alert => alert.DiagnosticExecutionCommand).ToList();
                    bool isPcdrAlertAvailable = SupportAssistProcessor.IsFeatureAvailable(ESupportAssistFeatures.DdvPcdrDiagnostic);
                    // PCDR path: the alerts and batch id are parked in fields, and the flow
                    // continues in ProceedDdvFlow once the scripts finish. With no scripts, or
                    // with the feature off, the else branch handles the alerts at once.
                    if (scriptNumbers != null && scriptNumbers.Any() && isPcdrAlertAvailable)
                    {
                        this.ddvAlerts = filteredAlerts;
                        this.ddvBatchId = batchId;

                        FileInfo PcdrFile = new FileInfo(DataAccess.GetAppSettingValue(EAppSetting.PCDOCTOR_REPORTS_PATH) +
                            "\\reports\\MultipleIndividualScanResult.xml");
                        // Deleting the old result file keeps ProceedDdvFlow from reading a report
                        // left over from an earlier run.
                        if (PcdrFile.Exists)
                        {
                            PcdrFile.Delete();
                        }

                        // This method returns now. The parked alerts are processed later, in
                        // ProceedDdvFlow.
                        this.RunPcdrScripts(scriptNumbers);
                    }
                    else
                    {
                        Logger.Info("Continue the flow for DDV for batch id :" + batchId);
                        // Applies the maintenance-mode cap of nine alerts before the UI flow
                        // starts.
                        filteredAlerts = this.GetUniqueAlertsToProcess(filteredAlerts);
                        string sysInfo = DataAccess.GetAppSettingValue(EAppSetting.SYSLOGSPATH);
                        if (sysInfo != null)
                            Logger.Info($"ProcessDDVAlertFile sysFilePath is {sysInfo}");
                        string diagInfo = DataAccess.GetAppSettingValue(EAppSetting.DIAGLOGSPATH);
                        if (diagInfo != null)
                            Logger.Info($"ProcessDDVAlertFile diagFile is {diagInfo}");
                        
                        // Passes false because CreateMetaDataFile already ran for this batch
                        // above. The sysinfo and diags paths from settings may be null.
                        this.CreatePCDoctorPackage(sysInfo, diagInfo, batchId, false);

                        // get hardware status based on filtered alerts on sending
                        EHardwareStatus hardwareStatus = GetHardwareCommadityStatus(filteredAlerts);

                        // Save the ogetHaredware status in appsettings in to enables 
                        // permission while render the UI.
                        DataAccess.SaveAppSettingValue(EAppSetting.HARDWARESTATUS, hardwareStatus.ToString(), false);

                        // The LaunchRemediationUI result is not used here; its outcomes are stored
                        // through DataAccess.
                        this.LaunchRemediationUI(filteredAlerts, batchId, EAlertFlowSource.DdvAgentSource);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Unexpected Exception occurred, unable to process DDV Alert file {0}", fileName), ex);
            }
        }

        /// <summary>
        /// Checks the manual case creation.
        /// </summary>
        /// <returns></returns>
        public bool CheckManualCaseCreation()
        {
            // Decides whether a RunAll scan is needed before a manual case. It returns false when
            // the hardware scan ran within the last three days and either the system is Win10S, or
            // all four software scans also fall in the window and then either the
            // OptimizeSystemTakeOverNotification feature is off or the antivirus scan is recent
            // too. Every other path, exceptions included, returns true. Example: every scan one
            // day ago, the feature on and the antivirus scan five days ago gives true.
            try
            {
                if (!SupportAssistProcessor.IsFeatureAvailable(ESupportAssistFeatures.HardwareScanNotification))
                {
                    return false;
                }

                Logger.Info("Manual case creation started with checking last pcdr run");

                // Unix epoch, used to turn the window bounds into seconds for comparison with the
                // ToUnixTimeStamp values below.
                DateTime dt = new DateTime(1970, 01, 01, 0, 0, 0, DateTimeKind.Utc);
                // The window starts three days before now. It is rebuilt with whole-second
                // precision as local time, then converted to UTC, so daylight saving is applied
                // when it becomes Unix seconds.
                DateTime startDate = DateTime.Now.AddDays(-3);

                DateTime startDateAccountForDaylightTime = startDate.ToLocalTime();
                DateTime startDateLocal = new DateTime(startDateAccountForDaylightTime.Year, startDateAccountForDaylightTime.Month, startDateAccountForDaylightTime.Day,
                    startDateAccountForDaylightTime.Hour, startDateAccountForDaylightTime.Minute, startDateAccountForDaylightTime.Second, DateTimeKind.Local);

                // The window start in Unix seconds, matched against each software scan's
                // ToUnixTimeStamp value.
                double startDatediff = (startDateLocal.ToUniversalTime() - dt).TotalSeconds;

                DateTime endDateAccountForDaylightTime = DateTime.Now.ToLocalTime();
                DateTime endDate = new DateTime(endDateAccountForDaylightTime.Year, endDateAccountForDaylightTime.Month, endDateAccountForDaylightTime.Day,
                    endDateAccountForDaylightTime.Hour, endDateAccountForDaylightTime.Minute, endDateAccountForDaylightTime.Second, DateTimeKind.Local);

                // The window end in Unix seconds, built the same way from the current time.
                double endDatediff = (endDate.ToUniversalTime() - dt).TotalSeconds;

                // get hardware last run time
                string pcdrRunlastRunTime = DataAccess.GetAppSettingValue(EAppSetting.SCAN_LASTRUNTIME_HARDWARESCAN);
                // An empty setting gives DateTime.MinValue. That fails the range check below, so
                // the method returns true.
                DateTime systemHandoverDate = string.IsNullOrEmpty(pcdrRunlastRunTime) ? DateTime.MinValue : Convert.ToInt64(pcdrRunlastRunTime).ConvertToSystemDateTimeFromUnixTimeStamp();
                // The hardware scan is compared with the local DateTime bounds; the software scans
                // below use the Unix-second bounds.
                if (systemHandoverDate >= startDateAccountForDaylightTime && systemHandoverDate <= endDateAccountForDaylightTime)
                {
                    Logger.Info("Hardware scan was done within last 3 days.");

                    /*To Check if this system is a yogi system or regular system*/
                    if (!this.DataAccess.IsWin10S)
                    {
                        Logger.Info("This system is not Win10s.");

                        #region Convert LastscanTimes to Unix timestamp

                        // The stored scan times are strings, parsed with the current culture. A
                        // string that does not parse throws, and the method returns true through
                        // the catch.
                        SoftwareScanLastScanTime lastScanTimes = this.DataAccess.GetLastUnformattedTimesOfScans();

                        Logger.Info("LastScanTimes : " + lastScanTimes.ToString());

                        DateTime cleanFilesLastScanTimeUnformatted;
                        // An empty time becomes DateTime.MinValue and is converted the same way as
                        // a real time. The same pattern repeats for each scan type below.
                        if (!string.IsNullOrEmpty(lastScanTimes.CleanFilesLastScanTime))
                        {
                            cleanFilesLastScanTimeUnformatted =
                                DateTime.Parse(lastScanTimes.CleanFilesLastScanTime, CultureInfo.CurrentCulture);
                        }
                        else
                        {
                            startDate = DateTime.MinValue;
                            cleanFilesLastScanTimeUnformatted = DateTime.Parse(startDate.ToString(), CultureInfo.CurrentCulture);
                        }

                        Int64 cleanFilesLastScanTime = cleanFilesLastScanTimeUnformatted.ToUnixTimeStamp();
                        Logger.Info("CleanFilesLastScanTimeUnix : " + cleanFilesLastScanTime.ToString());

                        DateTime tunePerformanceLastScanTimeUnformatted;
                        if (!string.IsNullOrEmpty(lastScanTimes.TunePerformanceLastScanTime))
                        {
                            tunePerformanceLastScanTimeUnformatted =
                                DateTime.Parse(lastScanTimes.TunePerformanceLastScanTime, CultureInfo.CurrentCulture);
                        }
                        else
                        {
                            startDate = DateTime.MinValue;
                            tunePerformanceLastScanTimeUnformatted = DateTime.Parse(startDate.ToString(), CultureInfo.CurrentCulture);
                        }

                        Int64 tunePerformanceLastScanTime = tunePerformanceLastScanTimeUnformatted.ToUnixTimeStamp();
                        Logger.Info("TunePerformanceLastScanTimeUnix : " + tunePerformanceLastScanTime.ToString());

                        DateTime optimizeNetworkLastScanTimeUnformatted;
                        if (!string.IsNullOrEmpty(lastScanTimes.OptimizeNetworkLastScanTime))
                        {
                            optimizeNetworkLastScanTimeUnformatted =
                                DateTime.Parse(lastScanTimes.OptimizeNetworkLastScanTime, CultureInfo.CurrentCulture);
                        }
                        else
                        {
                            startDate = DateTime.MinValue;
                            optimizeNetworkLastScanTimeUnformatted = DateTime.Parse(startDate.ToString(), CultureInfo.CurrentCulture);
                        }

                        Int64 optimizeNetworkLastScanTime = optimizeNetworkLastScanTimeUnformatted.ToUnixTimeStamp();
                        Logger.Info("OptimizeNetworkLastScanTimeUnix : " + optimizeNetworkLastScanTime.ToString());

                        DateTime driversLastScanTimeUnformatted;
                        if (!string.IsNullOrEmpty(lastScanTimes.DriversLastScanTime))
                        {
                            driversLastScanTimeUnformatted =
                                DateTime.Parse(lastScanTimes.DriversLastScanTime, CultureInfo.CurrentCulture);
                        }
                        else
                        {
                            startDate = DateTime.MinValue;
                            driversLastScanTimeUnformatted = DateTime.Parse(startDate.ToString(), CultureInfo.CurrentCulture);
                        }

                        Int64 driversLastScanTime = driversLastScanTimeUnformatted.ToUnixTimeStamp();
                        Logger.Info("DriversLastScanTimeUnix : " + driversLastScanTime.ToString());
                        #endregion

                        // All four software scans must fall inside the window. If any one is
                        // outside, control reaches the final return true.
                        if ((cleanFilesLastScanTime >= startDatediff) &&
                            (cleanFilesLastScanTime <= endDatediff) &&
                            (tunePerformanceLastScanTime >= startDatediff) &&
                            (tunePerformanceLastScanTime <= endDatediff) &&
                            (optimizeNetworkLastScanTime >= startDatediff) &&
                            (optimizeNetworkLastScanTime <= endDatediff) &&
                            (driversLastScanTime >= startDatediff) &&
                            (driversLastScanTime <= endDatediff))
                        {
                            // With the feature on, a recent antivirus scan is also needed before
                            // RunAll can be skipped.
                            if (DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.OptimizeSystemTakeOverNotification))
                            {
                                DateTime avLastScanTimeUnformatted;
                                if (!string.IsNullOrEmpty(lastScanTimes.AntiVirusLastScanTime))
                                {
                                    avLastScanTimeUnformatted =
                                        DateTime.Parse(lastScanTimes.AntiVirusLastScanTime, CultureInfo.CurrentCulture);
                                }
                                else
                                {
                                    startDate = DateTime.MinValue;
                                    avLastScanTimeUnformatted = DateTime.Parse(startDate.ToString(), CultureInfo.CurrentCulture);
                                }

                                Int64 avLastScanTime = avLastScanTimeUnformatted.ToUnixTimeStamp();
                                Logger.Info("AntiVirusLastScanTimeUnix : " + avLastScanTime.ToString());

                                // If the antivirus scan falls outside the window, control falls
                                // through to return true.
                                if (avLastScanTime >= startDatediff && avLastScanTime <= endDatediff)
                                {
                                    Logger.Debug("All Software Scans including AV Scan were done within last 3 days for the System. Hence RunAll is not required for Manual Case Creation.");
                                    return false;
                                }
                            }
                            else
                            {
                                // With the feature off, recent hardware and software scans are
                                // enough to skip RunAll.
                                Logger.Debug("All Software Scans were done within last 3 days for the System. Hence OptimizeSystemTakeOverNotification feature is not available so not inserting in db.");
                                return false;
                            }
                        }
                    }
                    else
                    {
                        // On Win10S, a recent hardware scan alone is enough, and the software scan
                        // times are never read.
                        Logger.Debug("Last Hardware Scan was done within last 3 days for this Win10s System. Hence RunAll is not required for Manual Case Creation.");
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure here is only logged, and the method goes on to return true.
                Logger.Error("An Unexpected error occured while checking manual case : " + ex.Message);
            }

            // Reached when the hardware scan is not recent, when a required software or antivirus
            // scan is outside the window, or after an exception.
            return true;
        }

        /// <summary>
        /// Completed when any alert's commodity equals HardDrive or Memory, ignoring case;
        /// otherwise Skipped. An empty set gives Skipped, and a null commodity simply does not
        /// match.
        /// </summary>
        private EHardwareStatus GetHardwareCommadityStatus(IEnumerable<Alert> filteredAlerts)
        {
            if (filteredAlerts.Any(x => string.Compare(x.Commodity, "HardDrive", StringComparison.OrdinalIgnoreCase) == 0 ||
                                       string.Compare(x.Commodity, "Memory", StringComparison.OrdinalIgnoreCase) == 0))
            {
                return EHardwareStatus.Completed;
            }

            return EHardwareStatus.Skipped;
        }

        /// <summary>
        /// Polls once a second. It returns true as soon as an exclusive open succeeds while
        /// attempts is still 10 or less after the increment. It returns false once attempts exceeds
        /// 10, which is about ten seconds after the first sleep.
        /// </summary>
        private bool CopyDdvFile(string fileName)
        {
            Logger.Info(string.Format("Checking if DDV File is Fully copied Before Proceeding {0}", fileName));

            bool isFileCopied = false;
            int attempts = 1;

            // The sleep comes before each check, so even a file that is already complete costs one
            // second.
            do
            {
                //wait for one second
                Thread.Sleep(1000);
                Logger.Info("Check if DDV File is Copied.. Attempt :" + attempts);
                isFileCopied = CheckIfFileHasCopied(fileName);
                attempts++;

                if (attempts > 10)
                {
                    Logger.Warn(string.Format("DDV File  Cannot Be Copied {0}... Cannot process alerts now", fileName));
                    return false;
                }

            } while (!isFileCopied);

            return true;
        }

        /// <summary>
        /// Treats the file as fully copied when it can be opened for read and write with
        /// FileShare.None. The open fails while any other process holds a handle, for example a
        /// copier still writing. A missing file or any exception gives false.
        /// </summary>
        private static bool CheckIfFileHasCopied(string fileName)
        {
            //Checks file is fully copied
            try
            {
                if (File.Exists(fileName))
                {
                    // The handle is disposed at once; it only proves exclusive access at that
                    // moment.
                    using (File.Open(fileName, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                    {
                        return true;
                    }
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Applies the maintenance-mode cap. New alerts are those that match no stored
        /// maintenance-mode alert on EventId, TrapId and EventSource. If stored plus new exceed
        /// nine, the start time is saved and only the first 9 minus the stored count of new alerts
        /// are returned. Otherwise the input is returned unchanged, including any alerts that match
        /// stored ones. Example: 4 stored and 7 new gives 11, so 5 are returned; 2 stored and 5 new
        /// gives all 5. On error, an empty array is returned.
        /// </summary>
        private IEnumerable<Alert> GetUniqueAlertsToProcess(IEnumerable<Alert> alerts)
        {
            try
            {
                int maintenanceModeAlertsCount = this.DataAccess.GetAlertsCountInMaintenanceMode();
                IEnumerable<UniqueAlert> maintenanceModeAlerts = this.DataAccess.GetAlertsInMaintenanceMode();
                UniqueAlert[] uniqueAlerts = Enumerable.Empty<UniqueAlert>().ToArray();
                Alert[] alertToProcess = Enumerable.Empty<Alert>().ToArray();
                // uniqueAlerts starts with the stored maintenance-mode alerts, so the limit of
                // nine counts them as well.
                if (maintenanceModeAlerts != null && maintenanceModeAlerts.Any())
                {
                    uniqueAlerts = Enumerable.Empty<UniqueAlert>().Concat(maintenanceModeAlerts).ToArray();
                }

                foreach (Alert alert in alerts)
                {
                    // Duplicates are found with CheckIfDiagnosticExist, which ignores case and
                    // does not compare Commodity.
                    if (maintenanceModeAlerts == null || maintenanceModeAlerts.FirstOrDefault(mmAlert => CheckIfDiagnosticExist(mmAlert, alert)) == null)
                    {
                        UniqueAlert uniqueAlert =
                            new UniqueAlert()
                            {
                                Commodity = alert.Commodity,
                                EventId = alert.EventId,
                                TrapId = alert.TrapId,
                                EventSource = alert.EventSource,
                                Timestamp = DateTime.Now.ToString()
                            };

                        alertToProcess = alertToProcess.Concat(new Alert[] { alert }).ToArray();
                        uniqueAlerts = uniqueAlerts.Concat(new UniqueAlert[] { uniqueAlert }).ToArray();
                    }
                }

                // For example, 3 stored and 6 new gives 9, which is not above nine, so every input
                // alert is returned.
                if (uniqueAlerts.ToArray().Length != 0 &&
                    uniqueAlerts.Length > 9)
                {
                    this.DataAccess.SaveAppSettingValue(EAppSetting.MAINTENANCE_MODE_START_TIME, DateTime.Now.ToUnixTimeStamp().ToString());
                    // Enumerable.Take returns an empty sequence for zero or a negative count. So
                    // with 9 or more stored alerts, no new alert is returned.
                    return alertToProcess.Take(9 - maintenanceModeAlertsCount);
                }
                else
                {
                    // Below the cap, the original sequence is returned, so callers still get
                    // alerts that are already in maintenance mode.
                    return alerts;
                }
            }
            catch (Exception exception)
            {
                Logger.Error(string.Format("Error occurred while getting alerts list to process after checking maintenance mode...Returning NULL {0}", exception));
            }

            // Reached only after an exception; callers receive an empty array rather than null.
            return Enumerable.Empty<Alert>().ToArray();
        }

        /// <summary>
        /// Two alerts count as the same diagnostic when EventId, TrapId and EventSource are equal,
        /// ignoring case. If either argument is null, the result is false.
        /// </summary>
        private bool CheckIfDiagnosticExist(UniqueAlert uniqueAlert, Alert alert)
        {
            try
            {
                if (uniqueAlert != null && alert != null)
                {
                    if (string.Compare(uniqueAlert.EventId, alert.EventId, StringComparison.OrdinalIgnoreCase) == 0 &&
                                   string.Compare(uniqueAlert.TrapId, alert.TrapId, StringComparison.OrdinalIgnoreCase) == 0 &&
                                   string.Compare(uniqueAlert.EventSource, alert.EventSource, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return true;
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Error("Exception has been thrown while checking, if diagnostic exist:", exception);
            }

            return false;
        }
        /// <summary>
        /// Runs the gates in a fixed order. The batch and its alerts are saved first. Then come
        /// consent, network, site configuration, registration, the analytic renewable-period check,
        /// token validation and the warranty and entitlement checks for ENABLED alerts. After those
        /// come the recommendation and the case. A failed gate either enqueues the batch with
        /// EnqueueUnProcessedAlert or only returns a status. Any exception returns a
        /// default-constructed AlertFlowStatus. When isExpiredWarranty returns true, the consent,
        /// network, registration and token gates are passed over and the recommendation call is
        /// skipped.
        /// </summary>
        private AlertFlowStatus LaunchRemediationUI(IEnumerable<Alert> filteredAlerts, string batchId, EAlertFlowSource source, string language = null)
        {
            AlertFlowStatus alertFlowStatus = new AlertFlowStatus();
            try
            {
                RecommendationDto recommendationDto = new RecommendationDto();
                recommendationDto.BatchId = batchId;

                // The batch and alerts are saved before any gate, so the enqueue paths and
                // ProcessEnquedAlerts can reload them by batch id.
                this.DataAccess.SaveBatchDetails(batchId);
                this.DataAccess.SaveAlertDetails(filteredAlerts, false, batchId);

                bool isNetworkConnected = true;

                Warranty warranty = SupportAssistProcessor.ValidateWarranty();
                // The base implementation returns false; a derived class can return true to take
                // the expired-warranty path.
                var isExpiredWarrantyAndModelMatch = this.isExpiredWarranty(warranty, filteredAlerts);
                isNetworkConnected = Communication.IsNetworkConnectionAvailable();

                var isEndUserConsentGiven = PrivacySettingsCheck.GetUploadSettings();

                // Code 1004 with the batch enqueued: no upload consent, and not the
                // expired-warranty case.
                if (!isEndUserConsentGiven && !isExpiredWarrantyAndModelMatch)
                {
                    Logger.Info("Can not proceed as EULA setting is not enabled.. Enqueing alerts to be processed later");
                    this.EnqueueUnProcessedAlert(batchId, filteredAlerts);
                    return GetAlertFlowResult(source, 1004, string.Empty, false, EPage.None, false);
                }

                // The flow continues when the network is up, or when the expired-warranty case
                // applies even while offline. Otherwise the batch is enqueued with code 1006.
                if (isNetworkConnected || isExpiredWarrantyAndModelMatch)
                {
                    if (isExpiredWarrantyAndModelMatch)
                    {
                        Logger.Info("User is having ExpiredWarranty entitilement.");
                    }

                    if (isNetworkConnected)
                    {
                        Logger.Info("Network Connectivity is passed while processing alerts, Batch : " + batchId);
                    }
                }
                else
                {
                    Logger.Info("Network Connectivity is NOT available.. Enqueing alerts to be processed later.");
                    this.EnqueueUnProcessedAlert(batchId, filteredAlerts);
                    return GetAlertFlowResult(source, 1006, string.Empty, false, EPage.None, false);
                }

                // A failed site configuration returns code 4 without enqueueing, so this batch is
                // not retried from the queue.
                if (!ValidateSiteConfiguration())
                {
                    return GetAlertFlowResult(source, 4, string.Empty, false, EPage.None, false);
                }

                // Registration is attempted only when REGISTERED is empty. A registered system
                // skips InvokeRegistration because of short-circuit evaluation.
                if (string.IsNullOrEmpty(DataAccess.GetAppSettingValue(EAppSetting.REGISTERED)) && !InvokeRegistration() && !isExpiredWarrantyAndModelMatch)
                {
                    Logger.Info("Registration is not completed.. Enqueing alerts to be processed later.");
                    this.EnqueueUnProcessedAlert(batchId, filteredAlerts);
                    return GetAlertFlowResult(source, 4, string.Empty, false, EPage.None, false);
                }

                bool isSmartScan = false;
                // A smart scan is a set in which every alert is ANALYTIC. All returns true for an
                // empty set, so an empty set also counts as a smart scan.
                if (filteredAlerts.All(x => x.AutoCaseType != null && x.AutoCaseType.Equals("ANALYTIC", StringComparison.InvariantCultureIgnoreCase)))
                {
                    isSmartScan = true;
                    EWarrantyStatus entitlement = DataAccess.GetWarranty().Status;

                    // Selects alerts whose Entitlments value is empty or lists the current
                    // warranty status. Example: "Basic, Premium" with status Premium matches after
                    // trimming.
                    var unentitledAlert = filteredAlerts.Where(alert => (string.IsNullOrEmpty(alert.Entitlments) ||
                    alert.Entitlments.Split(',').Any(x => string.Compare(x.Trim(), entitlement.ToString(), StringComparison.InvariantCultureIgnoreCase) == 0)));
                    // The renewable-period check runs when the
                    // AnalyticAlertOutofWarrantyNotification feature is on or when no alert
                    // matched. Outside the renewable period, the method returns code 4 without
                    // enqueueing.
                    if (this.DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.AnalyticAlertOutofWarrantyNotification) || !unentitledAlert.Any())
                    {
                        if (!SupportAssistProcessor.CheckControlLogic(ERenewablePeriodFlow.SendOutOfEntitlementAlerts))
                        {
                            Logger.Info(string.Format("Not sending ANALYTIC alerts to server as the available warranty is :{0} and system is not in renewable period", entitlement));
                            this.DataAccess.SaveAppSettingValue(EAppSetting.HARDWARESTATUS, EHardwareStatus.Null.ToString(), false);
                            return GetAlertFlowResult(source, 4, string.Empty, false, EPage.None, false);
                        }
                    }
                }

                recommendationDto.Device = this.DataAccess.GetDeviceDetails();

                // Invalid tokens enqueue the batch, except in the expired-warranty case.
                if (!this.ValidationProcess.ValidateAndSaveRefreshToken(recommendationDto.Device) && !isExpiredWarrantyAndModelMatch)
                {
                    Logger.Info("MyAccount Tokens are Invalid, Enqueing alerts to be processed later.");
                    this.EnqueueUnProcessedAlert(batchId, filteredAlerts);
                    return GetAlertFlowResult(source, 4, string.Empty, false, EPage.None, false);
                }

                // When no tokens are stored, AccessToken stays an empty string, and the Td flag
                // below becomes false.
                recommendationDto.Token = DataAccess.GetTokens();
                recommendationDto.AccessToken = string.Empty;

                if (recommendationDto.Token != null)
                {
                    recommendationDto.AccessToken = recommendationDto.Token.AccessToken;
                }

                bool isTechdirectCheck = recommendationDto.Token is null ? false : recommendationDto.Token.IsTdAccount;
                // The server check decides the Td flag; the value read from the token on the line
                // above is replaced. The result is stored with SaveTdUser.
                isTechdirectCheck = recommendationDto.Token is null ? false : Communication.TechDirectServer.IsTechDirectUser(recommendationDto.Token.AccessToken);
                DataAccess.SaveTdUser(isTechdirectCheck);

                // The warranty and entitlement checks apply only when at least one alert has
                // AutoCaseType ENABLED.
                if (filteredAlerts.Any(x => x.AutoCaseType != null && x.AutoCaseType.Equals("ENABLED", StringComparison.InvariantCultureIgnoreCase)))
                {
                    Logger.Info("calling SupportAssistProcessor.UpdateWarranty()");
                    var warrantyType = warranty?.Status;
                    // An Unknown warranty status enqueues the batch so it is retried later. A null
                    // warranty does not match here.
                    if (warrantyType == EWarrantyStatus.Unknown)
                    {
                        Logger.Info("Warranty from the server is NOT available.. Enqueing alerts to be processed later.");
                        this.EnqueueUnProcessedAlert(batchId, filteredAlerts);
                        return GetAlertFlowResult(source, 4, string.Empty, false, EPage.None, false);
                    }
                    // If ReportPcOutofWarrantyNotification is on and the user is not a Td user,
                    // the alerts go out as out-of-entitlement (consent permitting) and the status
                    // is reset. The method then returns code 4, except in the expired-warranty
                    // case, which continues.
                    if (this.DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.ReportPcOutofWarrantyNotification) && isTechdirectCheck == false)
                    {
                        Logger.Info($"No alert processing will be done as the end-consumer has expired warranty system");
                        if (isEndUserConsentGiven)
                        {
                            this.SendOutOfEntitlementOrWarrantyAlerts(filteredAlerts, batchId);
                        }

                        this.DataAccess.SaveAppSettingValue(EAppSetting.HARDWARESTATUS, EHardwareStatus.Null.ToString(), false);

                        if (!isExpiredWarrantyAndModelMatch)
                        {
                            return GetAlertFlowResult(source, 4, string.Empty, false, EPage.None, false);
                        }
                    }

                    // Uses the same Entitlments rule as above, with the status from
                    // ValidateWarranty.
                    var entitledAlert = filteredAlerts.Where(alert => (string.IsNullOrEmpty(alert.Entitlments) ||
                                        alert.Entitlments.Split(',').Any(x => string.Compare(x.Trim(), warrantyType?.ToString(), StringComparison.InvariantCultureIgnoreCase) == 0)));

                    // No entitled alert and no expired-warranty case: the alerts are only posted
                    // as out-of-entitlement and no case is created.
                    if (!isExpiredWarrantyAndModelMatch && !entitledAlert.Any())
                    {
                        Logger.Info($"Sending alert to phone home server for out of entitlement systems");
                        // For IRIS and IRIS+:
                        // if there are no valid alerts found,post the alerts to phonehome server if the system
                        // is out of entitlement or out of warranty. Check if these alerts should be post to server
                        // Only check Uploadsettings check. As in this scenario alerts will not be processed and
                        // can be ignored from similar alert check
                        if (isEndUserConsentGiven)
                        {
                            this.SendOutOfEntitlementOrWarrantyAlerts(filteredAlerts, batchId);
                        }

                        this.DataAccess.SaveAppSettingValue(EAppSetting.HARDWARESTATUS, EHardwareStatus.Null.ToString(), false);

                        return GetAlertFlowResult(source, 4, string.Empty, false, EPage.None, false);
                    }
                }

                // In the expired-warranty case, only Proactive alerts whose AutoCaseType is
                // enabled go on to the case.
                if (isExpiredWarrantyAndModelMatch)
                {
                    // filtering expired warranty alerts from filteredAlerts for rest API calling.

                    filteredAlerts = filteredAlerts.Where(alert => alert.ResolutionType == EAlertResolutionType.Proactive && alert.AutoCaseType.ToLower().Equals("enabled"));
                }

                recommendationDto.FilteredAlerts = filteredAlerts;

                // Only the normal path asks the server for a recommendation, and it uploads the
                // package. The expired-warranty path keeps its own filtered alerts.
                if (!isExpiredWarrantyAndModelMatch)
                {
                    Logger.Debug("Total alert sent for recommendation : " + filteredAlerts.Count().ToString());
                    filteredAlerts = this.GetRecommendationAlerts(recommendationDto);
                }

                // An empty recommendation ends the flow with code 4. A normal scan marks the batch
                // as skipped; a smart scan resets the hardware status instead.
                if (filteredAlerts != null && !filteredAlerts.Any())
                {
                    Logger.Info("No Recommended Alert Found");
                    if (!isSmartScan)
                    {
                        DataAccess.UpdateAlertSkipStatus(batchId);
                    }
                    else
                    {
                        this.DataAccess.SaveAppSettingValue(EAppSetting.HARDWARESTATUS, EHardwareStatus.Null.ToString(), false);
                    }
                    
                    return GetAlertFlowResult(source, 4, string.Empty, true, EPage.None, false);
                }

                // The recommended alerts are stored again, now with the expired-warranty flag. A
                // failed save returns code 4 before any status is changed.
                bool recommendationResult = DataAccess.SaveAlertDetails(filteredAlerts, false, batchId, false, false, null, isExpiredWarrantyAndModelMatch);

                this.StaticMofAlertInformation();

                if (!recommendationResult)
                {
                    Logger.Info("Failed to store Alert information in DB");
                    return GetAlertFlowResult(source, 4, string.Empty, true, EPage.None, false);
                }

                // Update the status of alerts based on the hardware componet like battery and nmi.
                if (this.GetHardwareCommadityStatus(filteredAlerts) == EHardwareStatus.Skipped)
                {
                    DataAccess.UpdateAlertSkipStatus(batchId);
                }

                // Marking the batch Recommended comes before InvokeAlertFlowResult. CreateCase
                // reads its alerts through GetAlertDetailsForCaseCreation.
                DataAccess.UpdateAlertStatus(batchId, EAlertStatus.Recommended, isExpiredWarrantyAndModelMatch);

                // A virtual hook; the base version creates the case and reports success even when
                // no case id comes back.
                return InvokeAlertFlowResult(filteredAlerts, isExpiredWarrantyAndModelMatch, source, isTechdirectCheck);
            }
            catch (Exception exception)
            {
                Logger.Error("Exception occurred in Launch Remediation " + exception.Message);
                return alertFlowStatus;
            }
        }

        /// <summary>
        /// Counts whole months and divides by 12. One month is dropped when the end day-of-month
        /// comes before the start day. Example: day 15 of month 3 to day 10 of month 6 three years
        /// later gives 39 months, minus one for 38, which is about 3.17 years.
        /// </summary>
        private double DifferenceTotalYears(DateTime startDate, DateTime endDate)
        {
            Logger.Debug($"System Manufacturing Date: {startDate} , Current Date: {endDate}");

            // Years and months are combined into one month count, so the result has a resolution
            // of one month.
            int months = (endDate.Year - startDate.Year) * 12 + (endDate.Month - startDate.Month);
            if (endDate.Day < startDate.Day)
            {
                months--;
            }

            return months / 12.0;
        }

        /// <summary>
        /// Fixed contact values, used by FileUpload when no contact is stored.
        /// </summary>
        private CustomerContact GetAnonymousContactDetails()
        {
            CustomerContact secondaryContact = new CustomerContact();
            secondaryContact.FirstName = "Anonymous";
            secondaryContact.LastName = "Anonymous";
            secondaryContact.PrimaryNumber = "9999999999";
            secondaryContact.Email = "Anonymous@anonymous.com";
            secondaryContact.PreferedLanguage = "en";
            return secondaryContact;
        }


        /// <summary>
        /// Loads the stored alerts for the batch after an optional upload. If none have a
        /// recommendation code, it calls the server and decides whether to enqueue. A usable answer
        /// is stored with status New, and the alerts returned are those whose status is not
        /// NoAction. The result is never null; failures give an empty list.
        /// </summary>
        private IEnumerable<Alert> GetRecommendationAlerts(RecommendationDto recommendationDto, bool isUploadRequired = true)
        {
            List<Alert> allRecommendationAlerts = new List<Alert>();
            try
            {
                // The zip name is resolved and the batch saved before the upload, so FileUpload
                // can look up an earlier FusId for this batch.
                string compressedZipFileName = this.GetCompressedZipFile(recommendationDto.BatchId);
                this.DataAccess.SaveBatchDetails(recommendationDto.BatchId);
                recommendationDto.FusId = string.Empty;
                if (isUploadRequired)
                {
                    Logger.Info("Get Recommendation: Upload required " + isUploadRequired.ToString());
                    recommendationDto.FusId = this.FileUpload(compressedZipFileName, recommendationDto);
                }

                // Alerts already stored with a recommendation code, for example from an earlier
                // run of this batch, are used without a new server call.
                IEnumerable<Alert> getRecommendation = this.GetAlertsRecommendationForBatch(recommendationDto.BatchId);

                bool isProcessRetryRequired = false; bool getRecommendationApi = false;

                // The server is called when nothing is stored, or when no stored alert has a
                // recommendation code.
                if (getRecommendation == null || (getRecommendation != null && getRecommendation.All(alert => string.IsNullOrEmpty(alert.RecommendationDetails.Code))))
                {
                    ResponseDetails response;
                    int attempts = 1;
                    // At most three calls. The first runs at once, and the second and third each
                    // wait 18 seconds first, so the loop waits up to 36 seconds in total.
                    do
                    {
                        // No wait before the first attempt.
                        if (attempts > 1)
                        {
                            System.Threading.Thread.Sleep(TimeSpan.FromSeconds(18));
                        }

                        Logger.Info($"PhoneHome GetRecommendation Attempt# {attempts}");
                        // The registration id is read again on each attempt, so a registration
                        // that finishes between attempts is picked up.
                        recommendationDto.RegistrationId = this.DataAccess.GetAppSettingValue(EAppSetting.REGISTERED);
                        this.DataAccess.GetAppSettingValue(EAppSetting.MACHINE_ID);
                        recommendationDto.Device.Type = Torritix.Services.SupportAssist.SupportAssistAgentCore.SupportAssistAlertProcessorBase.DeviceType;
                        getRecommendation = this.GetRecommendation(recommendationDto, out response);

                        attempts++;
                    }
                    while ((RecommendationResponseCheck(getRecommendation, response, false, out isProcessRetryRequired)) && attempts < 4);

                    // With shouldEnqueueAlert true, the check is true when both the response and
                    // the alerts are null, when the response code is 3 or 18, or when an alert
                    // asks for a retry. That means the loop above retried only in the first case.
                    if (RecommendationResponseCheck(getRecommendation, response, true, out isProcessRetryRequired))
                    {
                        Logger.Info("Enqueuing the alert as GetRecommendation API responded with error, either SDR/ODE is down");

                        // With a retry request, the server's own alert set is enqueued; otherwise
                        // the alerts sent to the server are enqueued.
                        if (isProcessRetryRequired)
                        {
                            Logger.Info("server Alerts Enqueuing");
                            this.EnqueueUnProcessedAlert(recommendationDto.BatchId, getRecommendation);
                        }
                        else
                        {
                            Logger.Info("Filter Alerts Enqueuing");
                            this.EnqueueUnProcessedAlert(recommendationDto.BatchId, recommendationDto.FilteredAlerts);
                        }
                    }
                }
                // Alerts that ask for a retry are not stored as recommended; they were already
                // enqueued above.
                if (getRecommendation != null && getRecommendation.Any() && !isProcessRetryRequired)
                {
                    Logger.Debug($"PhoneHome GetRecommendation alerts count: {getRecommendation.Count()}");
                    DataAccess.SaveAlertDetails(getRecommendation, false, recommendationDto.BatchId);

                    this.StaticMofAlertInformation();

                    DataAccess.UpdateAlertStatus(recommendationDto.BatchId, EAlertStatus.New);

                    // NoAction alerts stay stored but are left out of the result, so callers treat
                    // them as having no recommendation.
                    allRecommendationAlerts.AddRange(
                        getRecommendation.Where
                        (alert => alert.RecommendationDetails.Status != ERecommendationStatus.NoAction)
                        );
                }
            }
            catch (Exception exception)
            {
                Logger.Error("Exception occured while fetching Recommendation Alerts " + exception.Message.ToString());
            }

            // On exception, the list holds whatever was added before the failure, usually nothing.
            return allRecommendationAlerts;
        }

        /// <summary>
        /// Internal and virtual, so a derived class can replace the alert information call.
        /// </summary>
        internal virtual void StaticMofAlertInformation()
        {
            this.StaticMof.AlertInformation();
        }

        /// <summary>
        /// The shouldEnqueueAlert flag picks between two uses. The retry loop passes false, so only
        /// a null response together with null alerts returns true and triggers another attempt. The
        /// final check passes true, so codes 3 and 18, and alerts asking for a retry, also return
        /// true. A null response with non-null alerts returns false in both uses.
        /// </summary>
        private static bool RecommendationResponseCheck(IEnumerable<Alert> alerts, ResponseDetails response, bool shouldEnqueueAlert, out bool isProcessRetryRequired)
        {
            isProcessRetryRequired = false;
            if (response == null)
            {
                //// Response will be null , if Recommendation Alerts are not retrieved because of any network connectivity issues and/or some core dll issues.
                if (alerts == null)
                {
                    return true;
                }
            }

            if (response != null)
            {
                ////  SDR or ODE Servers are down.
                if (response.Code == 3 || response.Code == 18)
                {
                    return shouldEnqueueAlert;
                }

                // The retry flag is set only when the server answered; a null response never sets
                // it.
                if (alerts != null)
                {
                    if (alerts.Any(x => x.RecommendationDetails.IsProcessRetryRequired))
                    {
                        isProcessRetryRequired = true;
                        return shouldEnqueueAlert;
                    }
                }
            }

            // Any other response, including a non-null response with null alerts, means no retry
            // and no enqueue.
            return false;
        }

        /// <summary>
        /// Delegates to the package service; the returned path is passed to FileUpload.
        /// </summary>
        private string GetCompressedZipFile(string batchId)
        {
            return SupportAssistPackage.GetCompressedZipFile(batchId);
        }

        /// <summary>
        /// Reads the stored alerts of a batch, with whatever recommendation details were saved with
        /// them.
        /// </summary>
        private IEnumerable<Alert> GetAlertsRecommendationForBatch(string batchId)
        {
            return DataAccess.GetAlertDetails(batchId);
        }

        /// <summary>
        /// Saves the alerts under the batch with true as the fourth argument, unlike the normal
        /// saves, and resets the hardware status to Null. ProcessEnquedAlerts later reloads them by
        /// batch id.
        /// </summary>
        private void EnqueueUnProcessedAlert(string batchId, IEnumerable<Alert> filteredAlerts)
        {
            this.DataAccess.SaveAlertDetails(filteredAlerts, false, batchId, true);
            this.DataAccess.SaveAppSettingValue(EAppSetting.HARDWARESTATUS, EHardwareStatus.Null.ToString(), false);
        }

        private string GetHardwareStatus(IEnumerable<Alert> filteredAlerts)
        {
            if (filteredAlerts.Any(x => string.Compare(x.Commodity, "HardDrive", StringComparison.OrdinalIgnoreCase) == 0 ||
                                       string.Compare(x.Commodity, "Memory", StringComparison.OrdinalIgnoreCase) == 0))
            {
                return EHardwareStatus.Completed.ToString();
            }

            return EHardwareStatus.Skipped.ToString();
        }

       
        /// <summary>
        /// Invoke the case creation with the recommended alerts
        /// </summary>
        /// <returns>Case Detail and Dpexists flag</returns>
        public IEnumerable<CaseDetails> CreateCase(out bool isDP, bool isOnsiteSupportChecked = false)
        {
            // Builds a case from the stored alerts that have a recommendation. isDP is true when
            // any alert has status Processable.
            List<Alert> alertDetails = this.DataAccess.GetAlertDetailsForCaseCreation();
            isDP = alertDetails.Any(alert => alert.RecommendationDetails != null &&
                    alert.RecommendationDetails.Status == ERecommendationStatus.Processable);
            RecommendationDto recommendationDto = new RecommendationDto();
            // The filter is lazy and runs again each time FilteredAlerts is enumerated.
            recommendationDto.FilteredAlerts = alertDetails.Where(alert => alert.RecommendationDetails.Status != ERecommendationStatus.NoAction);
            // The flag is set on the alert objects themselves, so later enumerations of the lazy
            // filter see it.
            recommendationDto.FilteredAlerts.ToList().ForEach(alert =>
            {
                alert.RequestTechnician = isOnsiteSupportChecked;
            });

            // If recommendation has no actions, then no need to create case.
            if (!recommendationDto.FilteredAlerts.Any())
            {
                Logger.Info("Empty Alert Details found");
                // With nothing to act on, the latest stored case is returned instead of creating a
                // new one.
                return DataAccess.GetLatestCaseDetail();
            }

            recommendationDto.FusId = string.Empty;
            return this.CreateCaseDetails(recommendationDto);
        }

        /// <summary>
        /// Collects the contacts, device, tokens and profile id, then calls the virtual CreateCase.
        /// A valid answer clears the Hardware notification, saves the cases, marks the alerts
        /// processed, links them to the first case id and writes event-log entries. An invalid
        /// answer re-enqueues the alert batches, except for a manual alert without a retry request.
        /// Returns null on every failure.
        /// </summary>
        private IEnumerable<CaseDetails> CreateCaseDetails(RecommendationDto recommendationDto, bool isManualAlert = false)
        {
            try
            {
                Logger.Info("Sending All Alerts to PhomeServer for Case Creation");
                IEnumerable<CaseDetails> addServiceRequestResult = null;
                PhoneHomeServerDto phoneHomeServerDto = new PhoneHomeServerDto();
                var customerContact = this.DataAccess.GetContactDetails();

                phoneHomeServerDto.SecondaryContact = new CustomerContact();
                // A second stored contact becomes the secondary contact. Otherwise an empty
                // CustomerContact is sent.
                if (customerContact.Count() > 1)
                {
                    phoneHomeServerDto.SecondaryContact = customerContact[1];
                }

                recommendationDto.Device = this.DataAccess.GetDeviceDetails();
                var warrantyType = SupportAssistProcessor.UpdateWarranty().Status;
                recommendationDto.RegistrationId = this.DataAccess.GetAppSettingValue(EAppSetting.REGISTERED);

                // Invalid tokens stop case creation, and nothing is enqueued on this path.
                if (!this.ValidationProcess.ValidateAndSaveRefreshToken(recommendationDto.Device))
                {
                    Logger.Info("MyAccount Tokens are Invalid, Case creation will not be processed.");
                    return null;
                }

                recommendationDto.Token = this.DataAccess.GetTokens();

                // A contact with no id, together with a token with no ProfileId, triggers a
                // profile lookup whose id is saved. If the lookup fails, null is returned and no
                // case is made. An empty contact list makes customerContact[0] throw, the outer
                // catch logs it, and the method returns null.
                if (customerContact[0] != null && string.IsNullOrEmpty(
                    customerContact[0].Id) && string.IsNullOrEmpty(recommendationDto.Token.ProfileId))
                {
                    try
                    {
                        CustomerContact existingUserDetails = Communication.MyAccount.GetUserDetails(recommendationDto.Token.AccessToken);
                        this.DataAccess.SaveProfileId(existingUserDetails.Id);
                        customerContact[0].Id = existingUserDetails.Id;
                    }
                    catch (Exception)
                    {
                        Logger.Info("Unexpected error occured to get the user profile id.. , Case creation will not be processed");
                        return null;
                    }
                }
                else if (customerContact[0] != null && !string.IsNullOrEmpty(recommendationDto.Token.ProfileId))
                {
                    // When the token already has a ProfileId, that id is used for the primary
                    // contact.
                    customerContact[0].Id = recommendationDto.Token.ProfileId;
                }

                // A missing preferred language is taken from the LANGUAGE setting, or "en" if that
                // is empty.
                if (customerContact != null && customerContact[0] != null && string.IsNullOrEmpty(customerContact[0].PreferedLanguage))
                {
                    var regionalLanguage = this.DataAccess.GetAppSettingValue(EAppSetting.LANGUAGE);
                    if (string.IsNullOrEmpty(regionalLanguage))
                    {
                        regionalLanguage = "en";
                    }

                    // Only the part before the first hyphen is kept. For example, "fr-CA" becomes
                    // "fr".
                    customerContact[0].PreferedLanguage = regionalLanguage.Split('-')[0];
                }

                phoneHomeServerDto.PrimaryContact = customerContact[0];
                recommendationDto.Device.Type = Torritix.Services.SupportAssist.SupportAssistAgentCore.SupportAssistAlertProcessorBase.DeviceType;
                recommendationDto.IsAnonymousUpload = false;

                addServiceRequestResult = this.CreateCase(phoneHomeServerDto, recommendationDto);
                // If the device has no service tag, the first alert's tag is saved as the device
                // tag, after the case call has been made.
                if (recommendationDto.Device.ServiceTag == null || string.IsNullOrEmpty(recommendationDto.Device.ServiceTag.Trim()))
                {
                    recommendationDto.Device.ServiceTag = recommendationDto.FilteredAlerts.FirstOrDefault().ServiceTag;
                    DataAccess.SaveDeviceDetails(recommendationDto.Device);
                }

                // A valid response is non-empty and its first CaseId is non-empty.
                if (IsValidCaseCreationResponse(addServiceRequestResult))
                {
                    NotificationManager.DeleteNotification(ENotificationName.Hardware.ToString());
                    this.DataAccess.SaveCaseDetails(addServiceRequestResult.ToList());
                    this.StaticMofCaseInformation();

                    this.DataAccess.UpdateAlertStatusToProcessed(isManualAlert);
                    // Every alert is linked to the first case id, even when the server returned
                    // several cases.
                    this.DataAccess.UpdateCaseDetailsInAlerts(addServiceRequestResult.FirstOrDefault().CaseId, recommendationDto.FilteredAlerts);

                    foreach (Alert alert in recommendationDto.FilteredAlerts)
                    {
                        // Each alert's own batch is updated, since a case can combine alerts from
                        // several batches.
                        DataAccess.UpdateAlertSkipStatus(alert.batchId);
                    }

                    this.WriteToEventLog(addServiceRequestResult, recommendationDto.FilteredAlerts);

                    this.LogCaseDetails(addServiceRequestResult);
                    Logger.Info("Case created and Removed the Hardware Notification");
                    return addServiceRequestResult;
                }
                else
                {
                    Logger.Info("No Case Created and enqueing the alerts");

                    // Non-manual alerts are always re-enqueued. A manual alert is re-enqueued only
                    // when the server returned a first case with IsProcessRetryRequired set.
                    if (!isManualAlert || (addServiceRequestResult != null && addServiceRequestResult.ToArray().Length != 0 && addServiceRequestResult.FirstOrDefault().IsProcessRetryRequired))
                    {
                        foreach (var alert in recommendationDto.FilteredAlerts)
                        {
                            DataAccess.UpdateEnqueBatches(true, alert.batchId);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Error("An Unexpected error ocurred during case creation : " + exception);
            }

            return null;
        }

        /// <summary>
        /// Logs only when exactly one case came back.
        /// </summary>
        private void LogCaseDetails(IEnumerable<CaseDetails> caseDetails)
        {
            if (caseDetails != null && caseDetails.ToArray().Length == 1)
            {
                CaseDetails caseDetail = caseDetails.ToArray()[0];
                Logger.Info($"Case {caseDetail.CaseId} {caseDetail.CaseStatus} with Title {caseDetail.Title} and ServiceTag {caseDetail.ServiceTag}");
            }
        }

        /// <summary>
        /// Writes one event-log entry per policy whose EventSource, EventId and TrapId match an
        /// alert. An alert with no matching policy writes nothing.
        /// </summary>
        private void WriteToEventLog(IEnumerable<CaseDetails> caseDetails, IEnumerable<Alert> filteredAlerts)
        {
            int i = 0;
            var caseDetailsArr = caseDetails.ToArray();
            // The policy file is read again on each call.
            var filterPolicies = AlertPolicyReader.ReadPolicies(AppSettings.AlertPolicyFile);
            

            foreach (var alert in filteredAlerts)
            {             
                // Several matching policies give several entries for the same alert.
                foreach (PoliciesPolicy policy in filterPolicies.Where(policy => alert.EventSource.IsValidAlert(alert.EventId, alert.TrapId, policy.EventSourceType, policy.EventId, policy.TrapId)))
                {                    
                    string hardwareComponent = !string.IsNullOrEmpty(policy.CommodityType) ? policy.CommodityType : "N/A";
                    // Any severity other than exactly "Warning" is logged as Error.
                    EventLogEntryType eventLogType = policy.Severity.Equals("Warning") ? EventLogEntryType.Warning : EventLogEntryType.Error;
                    string alertType = alert.ResolutionType == EAlertResolutionType.Predictive ? "Predictive" : "Proactive";
                    // The event id is one of two values, chosen by whether the case id starts with
                    // "SR".
                    int eventId = caseDetailsArr[i].CaseId.StartsWith("SR") ? 12351 : 12350;
                    // The message is built with \n separators and then converted to the platform's
                    // Environment.NewLine.
                    string eventLogMessage = string.Format("Case creation event\nCase ID: {0}\nAlert ID: {1}\nService Tag: {2}\n Alert type: {3}\nCommodity type: {4}\nDescription: {5}", caseDetailsArr[i].CaseId,
        alert.TrapId,
        caseDetailsArr[i].ServiceTag,
        alertType,
        hardwareComponent,
        caseDetailsArr[i].Title).Replace("\n", Environment.NewLine);
                    
                    Communication.PhoneHomeServer.WriteInfoToEventLog("SupportAssistClient", eventLogMessage, eventLogType, eventId, 0, null);
                }

                // The case index moves on only when there is one case per alert. Otherwise
                // every entry quotes the first case.
                if (caseDetailsArr.Count() == filteredAlerts.Count())
                {
                    i++;
                }
            }
        }

        /// <summary>
        /// Remediates the specified system file name.
        /// </summary>
        /// <param name="sysFileName">Name of the system file.</param>
        /// <param name="diagsFileName">Name of the diags file.</param>
        /// <param name="source">The alert flow source.</param>
        /// <returns>Alert flow status</returns>
        public AlertFlowStatus Remediate(string sysFileName, string diagsFileName, EAlertFlowSource source, bool isScheduleScan)
        {
            // Returns code 4 with a normal title for an empty diags path, for maintenance mode,
            // for no alerts and for any exception; returns code 3 for an aborted run. Otherwise it
            // packages the PCDR files, stores the hardware status and runs LaunchRemediationUI
            // with the stored language.
            try
            {
                // The status is reset first, so an early return does not leave the previous run's
                // status in place.
                this.DataAccess.SaveAppSettingValue(EAppSetting.HARDWARESTATUS, EHardwareStatus.Null.ToString(), false);

                if (string.IsNullOrEmpty(diagsFileName))
                {
                    return GetAlertFlowResult(source, 4, string.Empty, true, EPage.None, false);
                }

                if (DiagnosticDataTransformer.IsDiagsAborted(diagsFileName))
                {
                    return GetAlertFlowResult(source, 3, string.Empty, true, EPage.None, false);
                }

                if (SupportAssistProcessor.IsSystemInMaintenanceMode())
                {
                    Logger.Info("SupportAssist Agent is in Maintenance Mode.. Cannot continue.");
                    return GetAlertFlowResult(source, 4, string.Empty, true, EPage.None, false);
                }

                var filteredalerts = AlertPolicyManager.GetDiagnosticFilteredAlerts(diagsFileName, sysFileName);
                // PCDR alerts are tagged SCSD for a scheduled scan and RUNA otherwise.
                filteredalerts.Where(x => x.EventSource == "PCDR").ToList().ForEach(y =>
                {
                    y.AlertType = isScheduleScan ? AlertTypes.SCSD.ToString() : AlertTypes.RUNA.ToString();
                });

                // The status is computed over every filtered alert, including the DISABLED ones
                // removed below.
                EHardwareStatus hardwareStatus = filteredalerts.Any(x => string.Compare(x.Commodity, "HardDrive", StringComparison.OrdinalIgnoreCase) == 0 ||
                                                                         string.Compare(x.Commodity, "Memory", StringComparison.OrdinalIgnoreCase) == 0) ?
                                           EHardwareStatus.Completed : EHardwareStatus.Skipped;

                // Alerts with AutoCaseType DISABLED are stored but never reach the UI flow.
                var alerts = filteredalerts.Where(x => !(x.AutoCaseType.Equals("DISABLED", StringComparison.InvariantCultureIgnoreCase)));
                if (alerts != null)
                {
                    Logger.Info("Filtered alert count is : " + alerts.Count());
                }

                if (alerts != null && alerts.Any())
                {
                    Logger.Info("Schedule scan is not checked as it is manual scan or alerts are available");
                    // An empty batch id lets the package service create a new batch, and this call
                    // also writes the metadata file.
                    string batchId = this.CreatePCDoctorPackage(sysFileName, diagsFileName, string.Empty);
                    string language = DataAccess.GetAppSettingValue(EAppSetting.LANGUAGE);
                    this.DataAccess.SaveAppSettingValue(EAppSetting.HARDWARESTATUS, hardwareStatus.ToString(), false);
                    return this.LaunchRemediationUI(alerts, batchId, source, language);
                }
                else if (filteredalerts != null && filteredalerts.Any())
                {
                    // When only DISABLED alerts were found, they are saved under an empty batch id
                    // and no case flow starts.
                    this.DataAccess.SaveAlertDetails(filteredalerts, false, string.Empty);
                    return GetAlertFlowResult(source, 4, string.Empty, true, EPage.None, false);
                }
            }
            catch (Exception exception)
            {
               Logger.Error($"An exception occured during remediation : { exception.Message }");
            }

            return GetAlertFlowResult(source, 4, string.Empty, true, EPage.None, false);
        }

        /// <summary>
        /// Reloads a stored batch and runs every gate of LaunchRemediationUI again, so a batch can
        /// be enqueued again if a gate still fails.
        /// </summary>
        public void ProcessEnquedAlerts(string batchId)
        {
            var enqueAlerts = DataAccess.GetAlertDetails(batchId);
            this.LaunchRemediationUI(enqueAlerts, batchId, EAlertFlowSource.QueueProcess);
        }

        /// <summary>
        /// Sets MANUAL_OPENCASE to TRUE for the whole run and resets it to FALSE before returning.
        /// Returns the new case id, or an empty string.
        /// </summary>
        public virtual string ManualCaseCreation(string issueType, string description)
        {
            Logger.Info("Manual case creation starting");
            RecommendationDto recommendationDto = new RecommendationDto();
            // This flag is also what OpenCase checks to refuse a second case while this one is
            // running.
            DataAccess.SaveAppSettingValue(EAppSetting.MANUAL_OPENCASE, "TRUE", false);
            recommendationDto.Device = this.DataAccess.GetDeviceDetails();
            // The manual alert comes from the alert policies for this device's service tag and the
            // chosen issue type.
            Alert alert = this.AlertPolicyManager.GetManualAlert(recommendationDto.Device.ServiceTag, issueType);
            alert.Message = string.Format("{0} : {1}", issueType, description);

            try
            {
                string pcdrSysInfoPath = DataAccess.GetAppSettingValue(EAppSetting.SYSLOGSPATH);
                string pcdrDiagInfoPath = DataAccess.GetAppSettingValue(EAppSetting.DIAGLOGSPATH);

                // The upload runs before the case, so the case request can carry the FusId.
                recommendationDto.BatchId = CreatePCDoctorPackage(pcdrSysInfoPath, pcdrDiagInfoPath, string.Empty);
                SupportAssistProcessor.SoftwareScanActivityLogPreparation(null);

                string compressedZipFileName = this.GetCompressedZipFile(recommendationDto.BatchId);
                this.ValidationProcess.ValidateAndSaveRefreshToken(recommendationDto.Device);

                recommendationDto.Token = DataAccess.GetTokens();
                // An upload failure leaves FusId empty, and the case is still attempted.
                recommendationDto.FusId = this.FileUpload(compressedZipFileName, recommendationDto);
            }
            catch (Exception exception)
            {
                Logger.Error("An error occured during manual case in creation of PCDR package " + exception.Message);
            }

            // If packaging failed, a timestamp in the same yyyyMMddHHmmss form is used as the
            // batch id.
            if (string.IsNullOrEmpty(recommendationDto.BatchId))
            {
                recommendationDto.BatchId = DateTime.Now.ToString("yyyyMMddHHmmss");
            }

            try
            {
                this.DataAccess.SaveBatchDetails(recommendationDto.BatchId);
                this.DataAccess.SaveAlertDetails(new Alert[] { alert }, false, recommendationDto.BatchId, false, true);
                alert.batchId = recommendationDto.BatchId;
                recommendationDto.FilteredAlerts = new Alert[] { alert };

                // Passing true marks this as a manual alert, which changes both the
                // processed-status update and the re-enqueue rule in CreateCaseDetails.
                IEnumerable<CaseDetails> caseDetails = this.CreateCaseDetails(recommendationDto, true);
                if (caseDetails != null && caseDetails.ToArray().Length != 0 && !string.IsNullOrEmpty(caseDetails.FirstOrDefault().CaseId))
                {
                    // A successful manual case sets the hardware status to Skipped.
                    this.DataAccess.SaveAppSettingValue(EAppSetting.HARDWARESTATUS, EHardwareStatus.Skipped.ToString(), false);
                    DataAccess.SaveAppSettingValue(EAppSetting.MANUAL_OPENCASE, "FALSE", false);
                    return caseDetails.FirstOrDefault().CaseId;
                }
            }
            catch (Exception exception)
            {
                Logger.Error("An Unexpected error occured during manual case creation : " + exception.Message);
            }

            DataAccess.SaveAppSettingValue(EAppSetting.MANUAL_OPENCASE, "FALSE", false);
            return string.Empty;
        }

        private string RunDiagsForManualCase()
        {
            string result = null;

            try
            {
                Logger.Info("Running the diags for Manual case");
            }
            catch (Exception exception)
            {
                Logger.Error("An Unexpected error occured during Running the diags for manual case : " + exception.Message);
            }

            return result;
        }

        private bool IsDiagsAborted(string diagExecutionResult)
        {
            if (diagExecutionResult != null)
            {
                string diagsAlortType = string.Empty;
                return DiagnosticDataTransformer.IsDiagsAborted(diagsAlortType);
            }

            return false;
        }

        private IEnumerable<Alert> GetDiagnosticFilteredAlerts(string diagExecutionResult, out string batchId, out bool isDiags)
        {
            batchId = null;
            isDiags = false;
            if (diagExecutionResult != null)
            {
                try
                {
                    string sysFilePath = DataAccess.GetAppSettingValue(EAppSetting.SYSLOGSPATH);
                    string diagFilePath = DataAccess.GetAppSettingValue(EAppSetting.DIAGLOGSPATH);

                    isDiags = !string.IsNullOrEmpty(diagFilePath);
                    if (!string.IsNullOrEmpty(diagFilePath) && !string.IsNullOrEmpty(sysFilePath))
                    {
                        var diagFileInfo = new FileInfo(diagFilePath);
                        var sysFileInfo = new FileInfo(sysFilePath);
                        if (diagFileInfo.Length > 0 && sysFileInfo.Length > 0)
                        {
                            batchId = this.CreatePCDoctorPackage(sysFilePath, diagFilePath, string.Empty);
                            return AlertPolicyManager.GetDiagnosticFilteredAlerts(diagFilePath, sysFilePath);
                        }
                    }
                }
                catch (Exception exception)
                {
                    Logger.Error("Unable to extract the PcDoctor Files from the diagnostic execution results", exception);
                }
            }

            return null;
        }

        private static string GetCommandLine(Process process)
        {
            StringBuilder sb = new StringBuilder();
            using (var searcher = new ManagementObjectSearcher("SELECT CommandLine FROM Win32_Process WHERE ProcessId = " + process.Id))
            {
                foreach (var @object in searcher.Get())
                {
                    sb.Append(@object["CommandLine"]);
                    sb.Append(" ");
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Set by the scan-completion event and polled by TriggerRunAllScan.
        /// </summary>
        private bool IsRunAllScanCompleted { get; set; }

        /// <summary>
        /// Only the flow named "FactoryExecutionCompleted" ends the wait; other completed flows are
        /// ignored.
        /// </summary>
        private void ScanFlowAdapter_OnFlowExecutionCompleted(object sender, FlowExecutionInfo e)
        {
            if (e.FlowName == "FactoryExecutionCompleted")
            {
                lock (_syncObject)
                {
                    IsRunAllScanCompleted = true;
                }
            }
        }

        /// <summary>
        /// Triggers RunAll Scan to ensure latest scan data is available for the platform
        /// </summary>
        public void TriggerRunAllScan()
        {
            // The handler is attached before the command is sent, so a completion that arrives
            // quickly is not missed.
            ScanFlowAdapter.OnFlowExecutionCompleted += ScanFlowAdapter_OnFlowExecutionCompleted;
            try
            {
                List<string> parameters = new List<string>();
                parameters.Add("ScheduleFromManualCase");

                // A ScheduleScan request from core to core with no acknowledgement. Completion is
                // reported through the event handler, not through a return value.
                var data = new BaseModel
                {
                    MetaData = new MetaData
                    {
                        Source = ClientSource.Core,
                        Target = ClientSource.Core,
                        Version = "1.0.0",
                        MessageType = MessageType.Request,
                        AckRequired = false
                    },
                    MessageHeader = new MessageHeader
                    {
                        MessageID = "RunAllScan",
                        Command = "ScheduleScan",
                        Message = new Dictionary<string, object>()
                    }
                };

                // Set flag to identify manual case flow
                if (parameters != null && parameters.Contains("ScheduleFromManualCase"))
                {
                    // The flag is sent as the string "True", since bool.ToString returns that
                    // form.
                    data.MessageHeader.Message.Add("IsManualCase", true.ToString());
                }

                // Execute the command
                this.WorkflowEngineManager.Execute(data);
            }
            catch (Exception exception)
            {
                Logger.Error("Error occured while invoking api/Service/PerformScheduleScan. " + exception.ToString());
            }

            // The wait happens even if Execute threw. The flag is checked before each sleep, so if
            // it is already set the method returns at once. Otherwise it polls every 10 seconds
            // and gives up after about 60 minutes.
            DateTime currentTime = DateTime.Now;
            do
            {
                if (this.IsRunAllScanCompleted)
                {
                    break;
                }

                TimeSpan ts = DateTime.Now.Subtract(currentTime);
                if (ts.TotalMinutes >= 60)
                {
                    break;
                }

                // The ten-second sleep means completion is noticed up to ten seconds late.
                Thread.Sleep(new TimeSpan(0, 0, 10));
            }
            while (!this.IsRunAllScanCompleted);
        }

        /// <summary>
        /// Triggers the case creation with PCDR values
        /// </summary>
        /// <param name="value">PCDR summary and detail paths</param>
        public void OpenCase(List<string> value)
        {
            // Starts a case from PCDR results, given the summary path and the detail path in that
            // order.
            Logger.Info("Start the manual case operation from PCDR");
            // The hardware-scan time is recorded before any other check. CheckManualCaseCreation
            // reads it, so this call counts as a recent hardware scan even when it returns early.
            DataAccess.SaveAppSettingValue(EAppSetting.SCAN_LASTRUNTIME_HARDWARESCAN, DateTime.Now.ToUnixTimeStamp().ToString(), false);
            if (SupportAssistProcessor.IsSystemInMaintenanceMode())
            {
                Logger.Info("SupportAssist Agent is in Maintenance Mode.. Cannot continue.");
                return;
            }

            // A null list or a list that does not have exactly two paths is rejected.
            string[] filePaths = value != null ? value.ToArray() : new string[0];
            if (filePaths.Length != 2)
            {
                Logger.Info("Invalid argument provided");
                return;
            }

            // Refuses to run while another manual case holds the flag. The test is case-sensitive
            // and uses Contains on the stored text.
            if (DataAccess.GetAppSettingValue(EAppSetting.MANUAL_OPENCASE).Contains("TRUE"))
            {
                return;
            }

            DataAccess.SaveAppSettingValue(EAppSetting.MANUAL_OPENCASE, "TRUE", false);
            string sysFileName = filePaths.ElementAt(0);
            string diagsFileName = filePaths.ElementAt(1);

            if (string.IsNullOrEmpty(diagsFileName))
            {
                DataAccess.SaveAppSettingValue(EAppSetting.MANUAL_OPENCASE, "FALSE", false);
                return;
            }

            // The diags file is filtered against the alert policies, with the sysinfo file as
            // context.
            var filteredalerts = AlertPolicyManager.GetDiagnosticFilteredAlerts(diagsFileName, sysFileName);
            if (filteredalerts != null && filteredalerts.ToArray().Length != 0)
            {
                string batchId = this.CreatePCDoctorPackage(sysFileName, diagsFileName, string.Empty);
                AlertFlowStatus alertFlowResult = this.LaunchRemediationUI(filteredalerts, batchId, EAlertFlowSource.PcdrAgentSource, value[1]);

                // On success, MANUAL_OPENCASE stays TRUE. Every other outcome below sets it back
                // to FALSE and launches the UI silently.
                if (alertFlowResult.IsSuccess)
                {
                    return;
                }
            }

            // Reached when there are no alerts or the flow did not succeed. The UI is started with
            // no action, in silent mode and with a new task-client session id.
            DataAccess.SaveAppSettingValue(EAppSetting.MANUAL_OPENCASE, "FALSE", false);
            CommandLineArgs commandLine = new CommandLineArgs();
            commandLine.Action = ApplicationConstant.LaunchAction.None.ToString();
            commandLine.Mode = ApplicationConstant.LaunchMode.Silent.ToString();
            commandLine.SessionId = CreateGuid.GenerateSessionId(CreateGuid.SessionIdKey.TaskClient);

            SupportAssistProcessor.LaunchUI(commandLine);
        }

        /// <summary>
        /// Upload the zip file to FUS server and fetch the FUS ID
        /// </summary>
        /// <param name="zipFile">Zip file to upload</param>
        private string FileUpload(string zipFile, RecommendationDto recommendationDto)
        {
            // Returns the FusId for the batch's zip. An id already stored for the batch is reused.
            // Otherwise up to three uploads run back to back, with no wait, until one returns an
            // id, which is then saved. Any failure or exception returns an empty string.
            try
            {
                FusDetails fusDetails = new FusDetails();

                // When no contact is stored, the fixed contact from GetAnonymousContactDetails is
                // used for the upload.
                List<CustomerContact> primaryContact = DataAccess.GetContactDetails();
                if (primaryContact == null || !primaryContact.Any())
                {
                    primaryContact = new List<CustomerContact>();
                    primaryContact.Add(GetAnonymousContactDetails());
                }

                // A stored non-blank id means this batch was already uploaded, so the file is not
                // sent again.
                string fusId = this.DataAccess.GetFusId(recommendationDto.BatchId);
                if (!string.IsNullOrEmpty(fusId) && !string.IsNullOrWhiteSpace(fusId))
                {
                    return fusId;
                }

                // A missing zip skips the upload. The FusDetails created at the top has no FusId
                // set here, so an empty string is returned.
                if (File.Exists(zipFile))
                {
                    Logger.Info("Zip file is available for File upload, Zip file path: " + zipFile);
                    int attempts = 1;
                    // For example, a first attempt with no id and a second with one stops after
                    // two uploads.
                    do
                    {
                        Logger.Info($"FileUpload Attempt# {attempts}");
                        string registrationId = this.DataAccess.GetAppSettingValue(EAppSetting.REGISTERED);

                        fusDetails = Communication.FileUpload.UploadFile(
                            zipFile, primaryContact[0], false, recommendationDto.BatchId, recommendationDto.Token.AccessToken, 
                            recommendationDto.Device, false, registrationId);

                        attempts++;
                    }
                    while (string.IsNullOrEmpty(fusDetails.FusId) && attempts < 4);
                }
                else
                {
                    Logger.Error("Zip file path not exists to upload files to FUS");
                }

                // Only a successful upload is saved, typed as PcDr, so the next call for this
                // batch can reuse the id.
                if (!string.IsNullOrEmpty(fusDetails.FusId))
                {
                    fusDetails.FileType = EFileType.PcDr;
                    this.DataAccess.SaveFusDetails(fusDetails, recommendationDto.BatchId);
                    return fusDetails.FusId;
                }
            }
            catch (Exception exception)
            {
                Logger.Error("Exception occurred while processing FileUpload " + exception.Message);
            }

            // Empty means no upload id; GetRecommendationAlerts and ManualCaseCreation still
            // continue with it.
            return string.Empty;
        }

        /// <summary>
        /// Create compressed file of PC Doctor files and update to the DB
        /// </summary>
        /// <param name="pcdrSysInfoPath">PCDR summary file path</param>
        /// <param name="pcdrDiagsInfoPath">PCDR detail file path</param>
        private string CreatePCDoctorPackage(string pcdrSysInfoPath, string pcdrDiagsInfoPath, string batchId, bool isMetaDataNotCreated = true)
        {
            // The package service returns the batch id it used.
            string createPackge = this.SupportAssistPackage.CreatePCDoctorPackage(pcdrSysInfoPath, pcdrDiagsInfoPath, batchId);
            // A null or empty result falls back to the batch id passed in, which is itself empty
            // for new packages.
            createPackge = string.IsNullOrEmpty(createPackge) ? batchId : createPackge;

            // The DDV paths pass false because ProcessDDVAlertFile already wrote the metadata file
            // for the batch.
            if (isMetaDataNotCreated)
            {
                this.CreateMetaDataFile(createPackge);
            }

            return createPackge;
        }

        /// <summary>
        /// Create meta data xml file
        /// </summary>
        /// <param name="batchId">Batch Id</param>
        internal abstract void CreateMetaDataFile(string batchId);

        /// <summary>
        /// Validate site configuration
        /// </summary>
        /// <returns>Returns boolean validation result</returns>
        internal abstract bool ValidateSiteConfiguration();

        /// <summary>
        ///  Invoke the registration process
        /// </summary>
        /// <returns>Registration completed or not</returns>
        internal abstract bool InvokeRegistration();

        /// <summary>
        /// Builds the status object every flow returns; the codes are passed through unchanged.
        /// </summary>
        internal AlertFlowStatus GetAlertFlowResult(EAlertFlowSource source, int titleCode, string subTitleCode, bool isTitleBringsToNormal, EPage page, bool isSuccess)
        {
            return new AlertFlowStatus()
            {
                Source = source,
                TitleCode = titleCode,
                SubTitleCode = subTitleCode,
                IsTitleBringsToNormal = isTitleBringsToNormal,
                Page = page,
                IsSuccess = isSuccess
            };
        }

        /// <summary>
        /// Run the individual components from PCDR when Hardware alerts are obtained from SA runall report.
        /// </summary>
        /// <param name="scripts"> Commands/Script numbers for running components. </param>
        public void RunPcdrScripts(List<string> scripts)
        {
            // Sends the script list to the workflow engine as a RunMultipleScriptDiagnostic
            // request in DDV context, with acknowledgement required. If sending fails,
            // ProceedDdvFlow runs at once with no PCDR files, so the parked DDV alerts are still
            // processed.
            try
            {
                Logger.Info("Running scripts for pcdr in ddv flow.");
                var data = new BaseModel
                {
                    MetaData = new MetaData
                    {
                        Source = ClientSource.Core,
                        Target = ClientSource.Core,
                        Version = "1.0.0.0",
                        MessageType = MessageType.Request,
                        AckRequired = true
                    },
                    MessageHeader = new MessageHeader
                    {
                        MessageID = "HardwareDiags",
                        Command = "RunMultipleScriptDiagnostic",
                        Status = true,
                        Message = new Dictionary<string, object>()
                    }
                };

                // Comma lists are split into single script entries before sending.
                data.MessageHeader.Message.Add("Scripts", this.GetScriptList(scripts));
                data.MessageHeader.Message.Add("LaunchContext", "DDV");
                this.WorkflowEngineManager.Execute(data);
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred in while processing request for RunPcdrScript", ex);
                // ProcessDDVAlertFile deleted the report file, so ProceedDdvFlow with null paths
                // goes straight to the parked DDV alerts.
                this.ProceedDdvFlow(null, string.Empty);
            }
        }

        /// <summary>
        /// Continue the DDV alert details once PCDR get completed.
        /// </summary>
        /// <param name="diagsFilePaths"> Diags file path, after PCDR run. </param>
        /// <param name="sysFilePath"> Sysinfo file path for PCDR. </param>
        public void ProceedDdvFlow(List<string> diagsFilePaths, string sysFilePath)
        {
            // Resumes the DDV flow after PCDR. The report file at the fixed path is preferred over
            // diagsFilePaths. Any PCDR alerts are added to the parked DDV alerts, the combined set
            // goes through the maintenance cap, PCDR alerts are tagged SCSD, and
            // LaunchRemediationUI runs on the parked batch. The fields are cleared at the end,
            // even after an exception.
            Logger.Info("Continue Processing the DDV alerts after PCDR run");
            FileInfo pcdrReportFile = new FileInfo(DataAccess.GetAppSettingValue(EAppSetting.PCDOCTOR_REPORTS_PATH) +
                            "\\reports\\MultipleIndividualScanResult.xml");

            try
            {
                // The report file exists only if PCDR wrote it after ProcessDDVAlertFile deleted
                // the previous one.
                if (pcdrReportFile.Exists)
                {
                    Logger.Info("Full result location is available so taking that file.");
                    IEnumerable<Alert> filteredAlerts = AlertPolicyManager.GetDiagnosticFilteredAlerts(pcdrReportFile.FullName, sysFilePath);

                    Logger.Info("Creating diags and sysinfo files inside PcDr reports");
                    // The PCDR files are added to the parked DDV batch rather than to a new one,
                    // and the metadata file is not written again.
                    this.CreatePCDoctorPackage(sysFilePath, pcdrReportFile.FullName, this.ddvBatchId, false);

                    if (filteredAlerts != null && filteredAlerts.Any())
                    {
                        Logger.Info("PcDr alerts found");
                        // If ddvAlerts is null, for example when ProcessDDVAlertFile never parked
                        // any, Concat throws. The catch below logs it and the fields are reset.
                        this.ddvAlerts = this.ddvAlerts.Concat(filteredAlerts);
                        Logger.Debug("Total pcdr alert found is" + filteredAlerts.Count().ToString());
                    }

                    Logger.Debug("No pcdr alert found.");
                }
                else if (diagsFilePaths != null && !string.IsNullOrEmpty(sysFilePath))
                {
                    // Only the first diags path is used, and only when a sysinfo path is also
                    // given.
                    IEnumerable<Alert> filteredAlerts = AlertPolicyManager.GetDiagnosticFilteredAlerts(diagsFilePaths.FirstOrDefault(), sysFilePath);
                    Logger.Debug("Total alert got from pcdr is " + diagsFilePaths.FirstOrDefault() + " " +
                        ( filteredAlerts != null ? filteredAlerts.Count().ToString() : "0"));
                    Logger.Info("Creating diags and sysinfo files inside PcDr reports");
                    this.CreatePCDoctorPackage(sysFilePath, diagsFilePaths.FirstOrDefault(), this.ddvBatchId, false);
                    if (filteredAlerts != null && filteredAlerts.Any())
                    {
                        this.ddvAlerts = this.ddvAlerts.Concat(filteredAlerts);
                    }
                }
                
                // The parked DDV alerts go on even when PCDR added nothing.
                if (this.ddvAlerts != null && this.ddvAlerts.Any())
                {
                    Logger.Info("Continue the flow for DDV and PCDR for batch id :" + this.ddvBatchId);
                    // The nine-alert maintenance cap applies to the combined DDV and PCDR set.
                    IEnumerable<Alert> filteredalerts = this.GetUniqueAlertsToProcess(this.ddvAlerts);
                    // Unlike Remediate, PCDR alerts in the DDV flow are always tagged SCSD.
                    filteredalerts.Where(x => x.EventSource == "PCDR").ToList().ForEach(y =>
                    {
                        y.AlertType = AlertTypes.SCSD.ToString();
                    });

                    EHardwareStatus hardwareStatus = filteredalerts.Any(x => string.Compare(x.Commodity, "HardDrive", StringComparison.OrdinalIgnoreCase) == 0 ||
                                                                         string.Compare(x.Commodity, "Memory", StringComparison.OrdinalIgnoreCase) == 0) ?
                                           EHardwareStatus.Completed : EHardwareStatus.Skipped;

                    this.DataAccess.SaveAppSettingValue(EAppSetting.HARDWARESTATUS, hardwareStatus.ToString(), false);

                    Logger.Debug("Filter alert count +" + filteredalerts.Count().ToString());
                    // The parked batch id ties the UI flow to the package built in
                    // ProcessDDVAlertFile.
                    this.LaunchRemediationUI(filteredalerts, this.ddvBatchId, EAlertFlowSource.DdvAgentSource);
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Exception occurred in while ProceedDdvFlow : " + ex.Message);
            }

            // Clearing the state lets the next DDV file start fresh; a second call without a new
            // ProcessDDVAlertFile finds no alerts.
            this.ddvAlerts = null;
            this.ddvBatchId = string.Empty;
        }

        /// <summary>
        /// Static mof to provide case information
        /// </summary>
        internal virtual void StaticMofCaseInformation()
        {
            // Internal and virtual, so a derived class can replace the case information call.
            this.StaticMof.CaseInformation();
        }

        /// <summary>
        /// Creates the case from the stored alerts without onsite support. A new case id gives code
        /// 1 with the LogUpload page; otherwise code 0. Both results report success.
        /// </summary>
        internal virtual AlertFlowStatus InvokeAlertFlowResult(IEnumerable<Alert> filteredAlerts, bool isExpiredWarrantyAndModelMatch, EAlertFlowSource source, bool isTdUser)
        {
            bool isDp;
            IEnumerable<CaseDetails> caseDetails = this.CreateCase(out isDp);
            // The Td case details are updated only when a case id came back.
            if (caseDetails != null && caseDetails.Any() && !string.IsNullOrEmpty(caseDetails.FirstOrDefault().CaseId))
            {
                this.UpdateTechDirectCaseDetails(caseDetails);
                return GetAlertFlowResult(source, 1, string.Empty, false, EPage.LogUpload, true);
            }

            // No case id still counts as success, with code 0 and no page.
            return GetAlertFlowResult(source, 0, string.Empty, false, EPage.None, true);
        }

        /// <summary>
        /// The base class never takes the expired-warranty path. A derived class returning true
        /// changes several gates in LaunchRemediationUI.
        /// </summary>
        internal virtual bool isExpiredWarranty(Warranty warrantyType, IEnumerable<Alert> filteredAlerts)
        {
            return false;
        }

        /// <summary>
        /// Sends the filtered alerts with the batch, access token, registration id, device, FusId
        /// and anonymous flag; the server's response details come back in response.
        /// </summary>
        internal virtual IEnumerable<Alert> GetRecommendation(RecommendationDto recommendationDto, out ResponseDetails response)
        {
            return Communication.PhoneHomeServer.GetRecommendation(recommendationDto.FilteredAlerts, recommendationDto.BatchId, recommendationDto.AccessToken, recommendationDto.RegistrationId, recommendationDto.Device, recommendationDto.FusId, recommendationDto.IsAnonymousUpload, out response);
        }

        /// <summary>
        /// The token must be set, since both its Td flag and its access token are read.
        /// </summary>
        internal virtual IEnumerable<CaseDetails> CreateCase(PhoneHomeServerDto phoneHomeServerDto, RecommendationDto recommendationDto)
        {
            return Communication.PhoneHomeServer.CreateCase(phoneHomeServerDto.PrimaryContact, phoneHomeServerDto.SecondaryContact, recommendationDto.FilteredAlerts, recommendationDto.Token.IsTdAccount, true, recommendationDto.RegistrationId, recommendationDto.Device, recommendationDto.Token.AccessToken, recommendationDto.FusId);
        }

        /// <summary>
        /// The same test CreateCaseDetails uses before saving cases: non-null, non-empty, and a
        /// first CaseId that is not empty.
        /// </summary>
        internal virtual bool IsValidCaseCreationResponse(IEnumerable<CaseDetails> caseDetails)
        {
            return caseDetails != null && caseDetails.ToArray().Length != 0 && !string.IsNullOrEmpty(caseDetails.FirstOrDefault().CaseId);
        }

        /// <summary>
        /// Checks the system against the out-of-plan configuration. An empty include list matches
        /// anything. The model must contain a LOB entry, the UI culture name must contain a region
        /// entry, and some alert commodity must equal an include entry. The age rule is skipped
        /// when no date is known. Missing configuration or any exception gives false.
        /// </summary>
        internal bool IsOutofPlan(IEnumerable<Alert> filteredAlerts)
        {
            try
            {
                Logger.Info("Checking for IsOutofPlan");
                SupportAssistOutofPlanConfiguration outofPlanConfiguration = DataAccess.GetOutofPlanConfiguration();

                if (outofPlanConfiguration != null && outofPlanConfiguration.OutOfPlanConfiguration != null)
                {
                    SupportAssistOutofPlanConfigurationOutOfPlanConfiguration OutOfPlanConfiguration= outofPlanConfiguration.OutOfPlanConfiguration;
                    var deviceModel = DataAccess.GetDeviceDetails().Model;

                    // A substring test. For example, a LOB entry that appears anywhere in the
                    // model name matches.
                    bool isModelMatch = OutOfPlanConfiguration.LOB.Length == 0 || OutOfPlanConfiguration.LOB.Any(model => deviceModel.Contains(model));

                    string currentRegion = System.Threading.Thread.CurrentThread.CurrentUICulture.ToString();
                    // Compared with the UI culture name. For example, "en-US" matches a region
                    // entry "US".
                    bool isRegionMatch = OutOfPlanConfiguration.RegionInclude.Length == 0 || OutOfPlanConfiguration.RegionInclude.Any(region => currentRegion.Contains(region));

                    // Commodities are compared exactly, including case.
                    bool isCommodityMatch = OutOfPlanConfiguration.CommodityInclude.Length == 0 || OutOfPlanConfiguration.CommodityInclude.Where(commodity => filteredAlerts.Any(z => z.Commodity == commodity)).Any();

                    var systemCreationDate = DataAccess.GetDeviceDetails().ManufacturingDate;
                    // With no manufacturing date, the first boot date from the device details
                    // provider is used instead.
                    if (systemCreationDate.Date == DateTime.MinValue.Date)
                    {
                        systemCreationDate = DeviceDetailsProvider.GetDeviceDetails().FirstBootDate;
                    }
                    bool isDateValid = systemCreationDate.Date != DateTime.MinValue.Date;

                    Logger.Debug($"deviceModel : {deviceModel} , isModelMatch: {isModelMatch} , isRegionMatch: {isRegionMatch} , isCommodityMatch: {isCommodityMatch} , ManufacturingDate :{systemCreationDate}, SystemRegion : {currentRegion}");

                    // Example: a system about 2.5 years old with SystemAge 3 passes; one about 3.2
                    // years old fails.
                    return isModelMatch && isCommodityMatch && isRegionMatch &&
                        ((!isDateValid) ||
                        (DifferenceTotalYears(systemCreationDate, DateTime.Now) <= OutOfPlanConfiguration.SystemAge));
                }

                return false;
            }
            catch (Exception ex)
            {
                Logger.Error($"Error while validating OutOfPlanDetails: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// When the web API reports that a scan is in progress, the new cases are passed to the
        /// workflow engine as an UpdateCaseDetails request. Errors are only logged.
        /// </summary>
        private void UpdateTechDirectCaseDetails(IEnumerable<CaseDetails> caseDetails)
        {
            try
            {
                Logger.Debug("Inside UpdateTDCaseDetails.Checking if TD case details needs to be updated or not");
                SAWebApiCommand command = new SAWebApiCommand()
                {
                    ApiName = "CheckIfTDScanIsInProgress"
                };

                // The answer is a string. Only text that bool.TryParse accepts as true, such as
                // "true" or "True", leads to the update.
                string result = this.WebApiClient.InvokeWebAPI(command);
                bool isNeedToUpdate = false;
                // Any other answer, including a failed parse, skips the update.
                if (bool.TryParse(result, out isNeedToUpdate) && isNeedToUpdate) 
                {
                    if (this.WorkflowEngineManager == null)
                    {
                        Logger.Warn("WorkflowEngineManager is not initialized");
                        return;
                    }

                    var data = new BaseModel
                    {
                        MetaData = new MetaData
                        {
                            Source = ClientSource.Core,
                            Target = ClientSource.Core,
                            Version = "1.0.0",
                            MessageType = MessageType.Request,
                            AckRequired = false
                        },
                        MessageHeader = new MessageHeader
                        {
                            MessageID = "TechDirectScan",
                            Command = "UpdateCaseDetails",
                            Message = new Dictionary<string, object>()
                        }
                    };

                    // Execute the command
                    data.MessageHeader.Message.Add("CaseDetails", caseDetails.ToList());
                    // The case list is copied with ToList before it is sent.
                    this.WorkflowEngineManager.Execute(data);
                }          
            }
            catch (Exception ex)
            {
                Logger.Error($"Exception occured while updating TechDirectCaseDetails : {ex.StackTrace}");
            }
        }

        /// <summary>
        /// Flattens comma-separated entries into single scripts and keeps the order. For example,
        /// ["1,2", "5"] gives ["1", "2", "5"].
        /// </summary>
        private List<string> GetScriptList(List<string> scripts)
        {
            List<string> scriptList = new List<string>();
            foreach (string script in scripts)
            {
                // Pieces are not trimmed, and empty pieces are kept. For example, "1, 2" gives "1"
                // and " 2".
                if (script.Contains(','))
                {
                    string[] components = script.Split(',');
                    scriptList.AddRange(components);
                    continue;
                }

                scriptList.Add(script);
            }

            return scriptList;
        }
    }
}
