namespace Torritix.Services.SupportAssist.SupportAssistHandlers.ClientApis
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using CommunicationPipe;
    using DataAccessLayer;
    using DomainModel;
    using Logger;
    using Unity;
    using Newtonsoft.Json;
    using Notification;
    using Persistence.Helpers;
    using SecurityUtility;
    using SupportAssistAgentCore;
    using SupportAssistInfrastructure.RemoteCommandExecution;
    using SupportAssistUtilities.Utilities;
    using UtilityFiles;
    using WorkflowEngine;
    using WorkflowEngine.WorkFlowSession;
    /// <summary>
    /// Dependencies are injected by Unity through property setters after construction, so none of
    /// them are available inside a constructor.
    /// </summary>
    public class ClientRequestHelper : IClientRequestHelper
    {
        /// <summary>
        /// Shared by all instances; an empty name is passed as the second argument.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(ClientRequestHelper), "");
        /// <summary>
        /// Gets or sets the Data Access
        /// </summary>
        [Dependency]
        public IDataAccess DataAccess { get; set; }

        /// <summary>
        /// Gets or sets the Communication
        /// </summary>
        [Dependency]
        public ICommunication Communication { get; set; }

        /// <summary>
        /// Gets or sets the Workflow Engine Manager
        /// </summary>
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        /// <summary>
        /// Gets or sets the Work Flow Session Manager
        /// </summary>
        [Dependency]
        public IWorkflowSessionManager WorkFlowSessionManager { get; set; }

        /// <summary>
        /// Gets or sets the SupportAssistProcessor
        /// </summary>
        [Dependency]
        public ISupportAssistProcessor SupportAssistProcessor { get; set; }

        /// <summary>
        /// Gets or sets the Support Assist Scheduled Workflow
        /// </summary>
        [Dependency]
        public IScheduledWorkflowTask ScheduledWorkflowTask { get; set; }

        /// <summary>
        /// Gets or sets the SupportAssistRemoteCommandProcessor
        /// </summary>
        [Dependency]
        public ISupportAssistRemoteCommandProcessor SupportAssistRemoteCommandProcessor { get; set; }

        /// <summary>
        /// Gets or sets the PassiveMaintenanceScanManager
        /// </summary>
        [Dependency]
        public IPassiveMaintenanceScanManager PassiveMaintenanceScanManager { get; set; }

        /// <summary>
        /// Gets or sets the PassiveDriverScanNotificationManager
        /// </summary>
        [Dependency]
        public IPassiveDriverScanNotificationManager PassiveDriverScanNotificationManager { get; set; }

        /// <summary>
        /// Gets or sets the SupportAssistCommercialProcessor
        /// </summary>
        [Dependency]
        public ISupportAssistCommercialProcessor SupportAssistCommercialProcessor { get; set; }

        /// <summary>
        /// Gets or sets the Handler Helper
        /// </summary>
        [Dependency]
        public IHandlerHelper HandlerHelper { get; set; }

        /// <summary>
        /// Method to Launch the Home Dashboard
        /// </summary>
        public void LaunchUWPUI()
        {
            // The argument string selects the home page in normal mode.
            SupportAssistProcessor.LaunchUIProcess("Action=Home Mode=Normal");
        }

        /// <summary>
        /// Method to Delete Action Center Notifications
        /// </summary>
        public void DeleteACNotification()
        {
            SupportAssistProcessor.DeleteNotificationsfromActionCenter();
        }

        /// <summary>
        /// Returns the value to check if UI is already running so that Auto Upgrades can proceed forward
        /// </summary>
        public List<Arguments> IsUIRunningAutoupdateCheck()
        {
            List<Arguments> uiRunningResult = new List<Arguments>();
            // The boolean is sent as its text form, "True" or "False".
            var value = SupportAssistProcessor.CheckIfUIIsRunning().ToString();
            uiRunningResult.Add(new Arguments() { Key = ClientApi.UIRunningAutoUpdateCheck.ToString(), Value = value });
            return uiRunningResult;
        }

        /// <summary>
        /// This method returns TorritixConnect status from Preference DB to UWP
        /// </summary>
        /// <returns>List of arguments</returns>
        public List<Arguments> CheckTorritixConnectStatus()
        {
            return new List<Arguments>() { new Arguments() { Key = ClientApi.CheckTorritixConnectStatus.ToString(), Value = SupportAssistProcessor.CheckTorritixConnectStatus().ToString() } };
        }

        /// <summary>
        /// This method returns SRE Disabled check to UWP
        /// </summary>
        public List<Arguments> IsSREEnabled()
        {
            return new List<Arguments>() { new Arguments() { Key = ClientApi.IsSREEnabled.ToString(), Value = SupportAssistProcessor.IsSREEnabled().ToString() } };
        }

        /// <summary>
        /// This method returns the latest hash db path to UWP
        /// </summary>
        public List<Arguments> GetLatestHashDbPath()
        {
            return new List<Arguments>() { new Arguments() { Key = ClientApi.GetLatestHashDbPath.ToString(), Value = SupportAssistProcessor.GetLatestHashDbPath().ToString() } };
        }

        /// <summary>
        /// Method to Save and Upload the uploaded agent toolkit file
        /// </summary>
        public void SaveToolKitDetailsAndUploadFile()
        {
            Logger.Info("Save AgentToolkit Timestamp");
            this.SaveToolKitDetails();
            Logger.Info("Uploading Agent Toolkit log file.");
            this.UploadToolKitLogFile();
        }

        /// <summary>
        /// This method returns session id to UWP
        /// </summary>
        /// <returns>List of arguments</returns>
        public List<Arguments> GetSessionInfo()
        {
            List<Arguments> sessionInfo = new List<Arguments>();
            sessionInfo.Add(new Arguments() { Key = ClientApi.GetSessionInfo.ToString(), Value = WorkFlowSessionManager.GetSessionSignature(ClientSource.UWPApp) });
            return sessionInfo;
        }

        /// <summary>
        /// The launch arguments of the UI that the agent launched (041's UI and 034 ask the pipe for them):
        /// LaunchArgs in JSON as the one entry's value, the form of the other client API answers.
        /// </summary>
        public List<Arguments> GetLaunchArguments()
        {
            var settings = ApplicationSettings.ApplicationConfiguration.AppSettings;
            var launchArgs = new LaunchArgs
            {
                // A SupportAssistUI besides the one asking.
                IsUIRunning = (Process.GetProcessesByName("SupportAssistUI").Length > 1).ToString(),
                SessionSignature = WorkFlowSessionManager.GetSessionSignature(ClientSource.UWPApp),
                Language = SupportAssistProcessor.GetLanguage(),
                Version = SupportAssistProcessor.GetInstalledVersion(),
                Is10S = SupportAssistProcessor.Is10SModeEnabled().ToString(),
                IsConsumer = (!settings.IsCommercial && !settings.IsPromanage).ToString(),
                CommonAppDataPath = settings.SupportAssistAppDataPath,
                WSPort = ApplicationConstant.WebSocketPort.ToString(),
                CertificatePath = Path.Combine(settings.SupportAssistAppDataPath ?? string.Empty, settings.FriendlyName + ".pfx")
            };
            return new List<Arguments> { new Arguments { Key = ClientApi.GetLaunchArguments.ToString(), Value = JsonConvert.SerializeObject(launchArgs) } };
        }
        /// <summary>
        /// The request carries a JSON ClientRequest under the "ClientRequest" key of the header
        /// message.
        /// </summary>
        public void StoreScheduleScanConfirmation(BaseModel request)
        {
            ClientRequest clientRequest = null;
            // A null request or a request without a header is ignored silently.
            if (null != request && null != request.MessageHeader)
            {
                clientRequest = JsonConvert.DeserializeObject<ClientRequest>(request.MessageHeader.Message["ClientRequest"].ToString());
                if (clientRequest.RequestArguments.Count > 0)
                {
                    // Argument 1 carries the user's chosen option for the click feed, and argument
                    // 0 carries the proceed-or-defer flag. The feed is generated before the scan
                    // is scheduled.
                    this.ScheduleScanClickFeedGeneration(clientRequest.RequestArguments[1].Value);
                    ScheduledWorkflowTask.ScheduleScanProceedorDefer(clientRequest.RequestArguments[0].Value);
                }
            }
        }

        public void SaveProxyServerPort(BaseModel request)
        {
            // The port is stored as the raw string from the request, without numeric validation.
            string portNumberToBeStored = JsonConvert.DeserializeObject<ClientRequest>(request.MessageHeader.Message["ClientRequest"].ToString()).RequestArguments[0].Value;
            DataAccess.SaveAppSettingValue(EAppSetting.ProxyServerPort, portNumberToBeStored, false);
        }

        public void RunScheduleScan()
        {
            this.ScheduleScanClickFeedGeneration("RUNNOW");
            // "1" tells the scheduled task to proceed, and "0" is used elsewhere to defer. The
            // click feed is written first, so the record exists even if the scan call throws.
            this.ScheduledWorkflowTask.ScheduleScanProceedorDefer("1");
        }

        public void HandleUIInstance(BaseModel request)
        {
            BaseModel requestModel = new BaseModel()
            {
                MetaData = new MetaData()
                {
                    Source = ClientSource.UISA,
                    Target = UtilityFiles.ClientSource.UWPApp,
                    Version = "1.0.0",
                    MessageType = MessageType.Information,
                    AckRequired = false
                },
                MessageHeader = new MessageHeader()
                {
                    MessageID = "UIInstance",
                    Command = "Redirect",
                    Message = new Dictionary<string, object>()
                }
            };
            // Argument 0 names the page the UI should redirect to. It is sent to the UWP app as
            // the "Page" entry of a Redirect command.
            var request1 = JsonConvert.DeserializeObject<ClientRequest>(request.MessageHeader.Message["ClientRequest"].ToString()).RequestArguments[0].Value;
            requestModel.MessageHeader.Message.Add("Page", request1);
            this.WorkflowEngineManager.Execute(requestModel);
        }

        /// <summary>
        /// Method to launch AgentToolKit from UWP
        /// </summary>
        public string LaunchToolKitUWP(BaseModel request)
        {
            string response = "False";
            try
            {
                // Launching requires the current user to be an administrator. Non-admins get
                // "False" before any process check or certificate check.
                if (!SupportAssistCommonUtility.CheckAdminPrivilegesForCurrentUser())
                {
                    Logger.Info("Current user is not an Admin.");
                    return response;
                }

                // When the toolkit is already running, the splash screen the UI opened is closed,
                // and "False" is returned so no second instance starts.
                if (this.IsAgentToolKitRunning())
                {
                    this.CloseAgenToolkitSplashScreen();
                    return "False";
                }

                // The executable must pass the signature and subject-keyword check. A missing path
                // also fails this check.
                if (!this.IsValidCertificateForAgentToolkit())
                {
                    return "False";
                }

                // The launch runs on a background task so this call returns "INPROGRESS" at once.
                // The toolkit's exit status is therefore only logged inside the task and never
                // returned to the UI.
                Task.Factory.StartNew(() =>
                {
                    this.LaunchToolKitThroughUWP();
                });
                response = "INPROGRESS";
            }
            catch (Exception)
            {
                Logger.Error("Error occured while launhing AgentToolKit");
                return "False";
            }
            return response;
        }

        /// <summary>
        /// Method to close Agent toolkit splash screen
        /// </summary>
        private void CloseAgenToolkitSplashScreen()
        {
            BaseModel agentSplashScreenMessage = new BaseModel()
            {
                MetaData = new MetaData()
                {
                    Source = ClientSource.UISA,
                    Target = UtilityFiles.ClientSource.UWPApp,
                    MessageType = MessageType.Information,
                    Version = "1.0.0",
                    AckRequired = false
                },
                MessageHeader = new MessageHeader()
                {
                    MessageID = "AgentToolKitSplashScreen",
                    Command = "Close",
                    Message = new Dictionary<string, object>()
                }
            };
            Logger.Info("Close agent toolkit splash screen message send");
            // The send runs on its own task, so the caller is not held up by pipe delivery. The
            // close may therefore arrive after the method returns.
            Task.Factory.StartNew(() =>
            {
                WorkflowEngineManager.SendResponse(agentSplashScreenMessage);
            });
        }

        /// <summary>
        /// Method to Save the last toolkitlaunch timestamp
        /// </summary>
        public void SaveToolKitDetails()
        {
            SupportAssistProcessor.SaveToolKitDetails();
        }

        /// <summary>
        /// Method to Upload the agent toolkit log
        /// </summary>
        public void UploadToolKitLogFile()
        {
            SupportAssistProcessor.UploadFileForAgentToolKit();
        }

        /// <summary>
        /// De-register from server UWP
        /// </summary>
        public void DeRegisterWithPhomeServer()
        {
            SupportAssistProcessor.DeRegisterFromServer();
        }

        /// <summary>
        /// Gets whether Hot Key is enabled or Disable from DB.
        /// </summary>
        public List<Arguments> IsHotKeyEnabled()
        {
            return new List<Arguments>() { new Arguments() { Key = ClientApi.IsHotKeyEnabled.ToString(), Value = SupportAssistProcessor.IsHotKeyEnabled().ToString() } };
        }

        /// <summary>
        /// Method to save TorritixConnect status to Preference DB
        /// </summary>
        /// <param name="request">Model containing TorritixConnect status</param>
        public void SaveTorritixConnectStatus(DomainModel.BaseModel request)
        {
            ClientRequest clientRequest = JsonConvert.DeserializeObject<ClientRequest>(request.MessageHeader.Message["ClientRequest"].ToString());
            SupportAssistProcessor.SaveTorritixConnectStatus(clientRequest.RequestArguments[0].Value);
        }

        public void DeferScheduleScan(BaseModel request)
        {
            var scheduleScanDetails = JsonConvert.DeserializeObject<ClientRequest>(request.MessageHeader.Message["ClientRequest"].ToString()).RequestArguments[0].Value;
            // A value that parses as false records RUNLATER, and true records CLOSE. Either way
            // the scan is deferred with "0". Convert.ToBoolean throws on text other than true or
            // false, and a null value converts to false.
            if (!Convert.ToBoolean(scheduleScanDetails))
            {
                this.ScheduleScanClickFeedGeneration("RUNLATER");
            }
            else
            {
                this.ScheduleScanClickFeedGeneration("CLOSE");
            }
            this.ScheduledWorkflowTask.ScheduleScanProceedorDefer("0");
        }

        /// <summary>
        /// This method handles a notification command sent from UWP
        /// </summary>
        /// <param name="request">BaseModel, index 0 contains the notification command</param>
        /// <returns>List of arguments, contains the serialized notification when requested</returns>
        public List<Arguments> GetNotificationData(BaseModel request)
        {
            string data = JsonConvert.DeserializeObject<ClientRequest>(request.MessageHeader.Message["ClientRequest"].ToString()).RequestArguments[0].Value;
            List<Arguments> result = new List<Arguments>();
            // An empty command does nothing and returns an empty list. Any command not matching a
            // known keyword falls through to redirection.
            if (string.IsNullOrEmpty(data))
            {
            }
            else if (data.Contains("getXml"))
            {
                var notificationData = data.Split(new char[] { ':' });
                // The check covers an argument with no colon and one with nothing after the first
                // colon; both return an empty list without touching the queue.
                if (notificationData.Count() < 2 || string.Empty == notificationData[1])
                {
                    return result;
                }

                // The argument has the form "getXml:<id>", for example "getXml:42" gives id 42.
                // Convert.ToInt32 throws on a non-numeric id, and the exception reaches the
                // caller.
                var id = Convert.ToInt32(notificationData[1].ToString());
                var notification = SupportAssistProcessor.GetNotification(id);
                // A notification kept for at least one unit of persistence duration is marked
                // Displayed. Anything shorter is marked DisplayedForOneTime, and the flag then
                // passed is true instead of false. Marking happens before the notification is
                // returned, so each "getXml" fetch updates its queue status.
                DataAccess.UpdateNotificatinQueueStatus(notification.QueueId,
                                                        notification.PersistanceDuration >= 1 ? ENotificationStatus.Displayed : ENotificationStatus.DisplayedForOneTime,
                                                        notification.PersistanceDuration >= 1 ? false : true, true);
                string serializedNotification = JsonConvert.SerializeObject(notification);
                result.Add(new Arguments { Key = "Notification", Value = serializedNotification });
            }
            else if (data.ToString().Contains("WriteNotificationLog"))
            {
                string[] notificationData = data.Split(new char[] { ':' });
                if (notificationData.Count() < 2 || string.Empty == notificationData[1])
                {
                    return result;
                }

                // The piece after the colon is a dash-separated click-feed record: page, then a
                // queue id or section name, then two detail fields and a session id. For example
                // "HOME-17-CLICK-OPEN-abc" gives page HOME and section taken from notification 17.
                string[] clickFeedData = string.IsNullOrEmpty(notificationData[1]) ? null : notificationData[1].Split(new char[] { '-' });
                if (clickFeedData != null && clickFeedData.Count() > 3)
                {
                    Logger.Debug("Inside GetNotificationData notificationData[1].ToString():" + clickFeedData[1].ToString());
                    ClickFeedLogs feedData = new ClickFeedLogs();
                    feedData.page = clickFeedData[0];
                    long queueId;
                    // A numeric second field is treated as a notification queue id, and the
                    // section becomes that notification's name. The section stays unset when no
                    // notification is found. A non-numeric field is used as the section text
                    // directly.
                    if (long.TryParse(clickFeedData[1].ToString(), out queueId))
                    {
                        NotificationModel notification = SupportAssistProcessor.GetNotification(queueId);
                        if (notification != null)
                        {
                            feedData.pageSection = notification.Name;
                            Logger.Debug("Inside GetNotificationData clickFeedData.pageSection:" + notification.Name);
                        }
                    }
                    else
                    {
                        feedData.pageSection = clickFeedData[1];
                    }

                    feedData.details1 = clickFeedData[2];
                    feedData.details2 = clickFeedData[3];
                    feedData.sessionid = clickFeedData[4];
                    NotificationUtility.GenerateClickFeedFileFromCore(new List<ClickFeedLogs>() { feedData }, DataAccess.GetDeviceDetails(), DataAccess.GetWarranty());
                }
            }
            else if (data.ToString().Contains("UpdateStatus"))
            {
                string[] notificationData = data.Split(new char[] { ':' });
                if (notificationData.Count() < 2 || string.Empty == notificationData[1])
                {
                    return result;
                }

                // The argument is first split on spaces and the first piece is split again on
                // colons, with the element after the first colon parsed as a 64-bit queue id.
                // Convert.ToInt64 throws on a non-numeric value, and that exception is not caught
                // here.
                var queue_Id = Convert.ToInt64(data.Split(new char[] { ' ' }).ToList()[0].Split(new char[] { ':' })[1]);

                DataAccess.UpdateNotificatinQueueStatus(queue_Id, ENotificationStatus.DisplayedForOneTime, true, true);
            }
            else
            {
                // Anything that is not one of the keyword commands is forwarded as the redirection
                // value for the notifications workflow.
                RedirectNotification(data);
            }

            return result;
        }

        /// <summary>
        /// This Method launches the AgentToolKit and returns its exit status.
        /// </summary>
        /// <returns> returns the exit status of the toolkit</returns>
        public List<Arguments> LaunchToolKit()
        {
            List<string> launchArguments = GetLaunchToolkitArguments();
            var exitStatus = "False";
            // This call is synchronous, so the save and upload below run only after the toolkit
            // has exited.
            exitStatus = SupportAssistProcessor.LaunchToolKit(launchArguments);
            // The launch timestamp is saved before the log file is uploaded.
            this.SaveToolKitDetailsAndUploadFile();
            return new List<Arguments>() { new Arguments() { Key = "LaunchToolKit", Value = exitStatus } };
        }

        /// <summary>
        /// This Method returns PortNumber for toolkit to subscribe for event
        /// </summary>
        /// <returns> list of port number as argument</returns>
        public List<Arguments> GetPcdrNotificationPortNumber()
        {
           var portNumber =  DataAccess.GetAppSettingValue(EAppSetting.PCDRNotificationPortNumber);
            return new List<Arguments>() { new Arguments() { Key = "GetPcdrNotificationPortNumber", Value = portNumber } };
        }

        public void RestartSystem()
        {
            SupportAssistRemoteCommandProcessor.RestartSystem();
        }

        /// <summary>
        /// fetches Preferences Values from DB
        /// </summary>
        /// <param name="request">Base Model</param>
        public string GetPreferenceValue(DomainModel.BaseModel request)
        {
            var preference = JsonConvert.DeserializeObject<ClientRequest>(request.MessageHeader.Message["ClientRequest"].ToString()).RequestArguments[0].Value;
            EPreference eOption;
            // The parse result is ignored. An unrecognised name leaves eOption at the enum's
            // default value, and that value is then looked up. The match ignores case.
            Enum.TryParse(preference, true, out eOption);
            return DataAccess.GetPreferenceValue(eOption);
        }

        /// <summary>
        /// Run Scan from Passive Maintenance Scan
        /// </summary>
        public void RunPassiveMaintenanceScan()
        {
            PassiveMaintenanceScanManager.RunPassiveMaintenanceScan();
        }

        /// <summary>
        /// Gets How many times Passive Maintenance Scan has been deferred
        /// </summary>
        public string GetPassiveMaintenanceScanRemainingDeferralCount()
        {
            return PassiveMaintenanceScanManager.GetPassiveMaintenanceScanRemainingDeferralCount().ToString();
        }

        /// <summary>
        /// Defer Passive Maintenance Scan
        /// </summary>
        public void DeferPassiveMaintenanceScan()
        {
            PassiveMaintenanceScanManager.DeferPassiveMaintenanceScan();
        }

        /// <summary>
        /// Defer Passive Driver Scan Notification
        /// </summary>
        public void DeferPassiveDriverScanNotification()
        {
            PassiveDriverScanNotificationManager.DeferPassiveDriverScanNotification();
        }

        /// <summary>
        /// Re-try Passive Driver Scan
        /// </summary>
        public void RetryPassiveDriverScan()
        {
            PassiveMaintenanceScanManager.RetryPassiveDriverScan();
        }

        /// <summary>
        /// Gets status of last executed Driver Scan Notification
        /// </summary>
        public string GetLastExecutedDriverScanNotificationStatus()
        {
            return PassiveDriverScanNotificationManager.GetLastExecutedDriverScanNotificationStatus();
        }

        /// <summary>
        /// Gets the status of IsDirectInternetConnectionSuccessful
        /// </summary>
        public bool IsDirectInternetConnectionSuccessful()
        {
            Logger.Debug("START : IsDirectInternetConnectionSuccessful");
            try
            {
                // The return value is not used here. The result is read from
                // ApplicationConstant.IsDirectInternetConnectionSuccessful, which this call is
                // expected to update. On an exception the value is left as it was and is still
                // returned.
                Communication.IsNetworkConnectionAvailable();

            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred in IsDirectInternetConnectionSuccessful", ex);
            }
            Logger.Debug(String.Format("ApplicationConstant.IsDirectInternetConnectionSuccessful value is {0}", ApplicationConstant.IsDirectInternetConnectionSuccessful));
            return ApplicationConstant.IsDirectInternetConnectionSuccessful;
        }

        /// <summary>
        /// Gets Click Feed File Path
        /// </summary>
        public string ClickFeedPath()
        {
            // The file name comes from the constants table and is placed under the machine-wide
            // ProgramData folder.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), DataAccess.GetConstantValue(EConstants.ClickFeedFileName.ToString()));
        }

        /// <summary>
        /// Tests the UI and Plugin channels for transmission of messages
        /// </summary>
        public string TestService()
        {
            var uiPipeIssue = false;
            var pluginPipeIssue = false;
            var isPluginIssue = SupportAssistCommercialProcessor.TestService(out uiPipeIssue, out pluginPipeIssue);
            // The result has the form "pluginPipeIssue:isPluginIssue", for example "False:True".
            // The UI pipe flag is read but not included.
            return (pluginPipeIssue.ToString()) + ":" + (isPluginIssue.ToString());
        }

        /// <summary>
        /// Gets whether Recommendation Scan Buttons should be disabled
        /// </summary>
        public string GetRecommendationScanButtonsDisableStatus()
        {
            return SupportAssistCommercialProcessor.GetRecommendationScanButtonsDisableStatus().ToString();
        }

        /// <summary>
        /// Gets whether Auto Upgrade is in progress or not
        /// </summary>
        public bool IsAutoUpgradeInProgress()
        {
            return SupportAssistProcessor.IsAutoUpgradeInProgress();
        }

        /// <summary>
        /// Gets whether a Tech Direct Scan is in progress
        /// </summary>
        public bool IsTechDirectScanInProgress()
        {
            // A passive retry session always reports no scan in progress, even if a remote session
            // or the TD factory check would say otherwise.
            if (this.SupportAssistRemoteCommandProcessor.IsPassiveRetrySession())
            {
                return false;
            }
            else if (SupportAssistRemoteCommandProcessor.IsActiveOrPassiveRemoteSessionInProgress() || HandlerUtility.CheckIfCurrentRunningFactoryIsTD())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets the device details 
        /// </summary>
        public string GetDeviceDetails()
        {
            DeviceDetails deviceDetails = SupportAssistProcessor.GetDeviceDetails();
            Warranty warranty = DataAccess.GetWarranty();
            if (null != deviceDetails)
            {
                // The result holds eight pipe-separated fields: tag, model, version, OS, service
                // pack, type, warranty expiry and warranty status. Without a warranty the expiry
                // reads "0001-01-01" and the status is empty. Fields containing "|" would shift
                // the positions seen by the reader.
                return string.Format("{0}|{1}|{2}|{3}|{4}|{5}|{6}|{7}",
                    deviceDetails.ServiceTag,
                    deviceDetails.Model,
                    deviceDetails.Version,
                    deviceDetails.OperatingSystem,
                    deviceDetails.ServicePack,
                    deviceDetails.Type,
                    warranty == null ? DateTime.MinValue.ToString("yyyy-MM-dd") : warranty.ExpiryDate.ToString("yyyy-MM-dd"),
                    warranty != null ? warranty.Status.ToString() : string.Empty);
            }

            // Missing device details give an empty string, not a partially filled record.
            return string.Empty;
        }
        private void RedirectNotification(string queueId)
        {
            Dictionary<string, object> keyValuePairs = new Dictionary<string, object>();
            keyValuePairs.Add(ENotification.NotificationQueueId.ToString(), queueId);
            // The message is sent to the service's own UISA source, not to the UWP app, so the
            // workflow engine handles the redirection internally.
            BaseModel requestModel = new BaseModel()
            {
                MetaData = new MetaData()
                {
                    Source = ClientSource.UISA,
                    Target = ClientSource.UISA,
                    Version = "1.0.0",
                    MessageType = MessageType.Information,
                    AckRequired = false
                },
                MessageHeader = new MessageHeader()
                {
                    Command = "Action",
                    MessageID = "Notifications",
                    Status = true,
                    Message = keyValuePairs
                }
            };
            this.WorkflowEngineManager.Execute(requestModel);
        }

        /// <summary>
        /// Method to Launch AgentToolKit through UWP
        /// </summary>
        private void LaunchToolKitThroughUWP()
        {
            // The returned list is discarded here. GetLaunchToolkitArguments fetches the path
            // again itself.
            this.GetLatestHashDbPath();
            List<string> launchArguments = GetLaunchToolkitArguments();
            // The splash screen is closed just before the blocking launch, so it disappears as the
            // toolkit starts, not after it exits.
            this.CloseAgenToolkitSplashScreen();
            Logger.Info("Launching AgentToolKit");
            // This blocks the background task until the toolkit exits. Saving the timestamp and
            // uploading the log only happen afterwards.
            var exitStatus = SupportAssistProcessor.LaunchToolKit(launchArguments);
            Logger.Info(string.Format("AgentToolKit exited with {0}", exitStatus.ToString()));
            this.SaveToolKitDetailsAndUploadFile();
        }

        /// <summary>
        /// Method to Build toolkit arguments 
        /// </summary>
        /// <returns>Lists of toolkit argumnents</returns>
        private List<string> GetLaunchToolkitArguments()
        {
            List<Arguments> hashDbPathArg = this.GetLatestHashDbPath();
            List<string> launchArguments = new List<string>();
            // The argument order is fixed: language, agent path, web socket port, session
            // signature, then the optional hash database path.
            launchArguments.Add(SupportAssistProcessor.GetLanguage());
            launchArguments.Add(this.HandlerHelper.GetTTKAgentPath());
            launchArguments.Add(ApplicationConstant.WebSocketPort.ToString());
            launchArguments.Add(this.WorkflowEngineManager.SessionManager.GetSessionSignature(ClientSource.UWPApp));
            // The hash database path is appended as a fifth argument only when it is non-empty.
            // The toolkit must therefore accept either four or five positional arguments.
            if (!string.IsNullOrEmpty(hashDbPathArg.FirstOrDefault().Value))
            {
                launchArguments.Add(hashDbPathArg.FirstOrDefault().Value);
            }

            return launchArguments;
        }

        /// <summary>
        /// Method to validate certificate
        /// </summary>
        /// <returns>Return true if path has valid certificate</returns>
        private bool IsValidCertificateForAgentToolkit()
        {
            string agentToolKitExePath = SupportAssistProcessor.GetAgentToolKitPath();
            if (!string.IsNullOrEmpty(agentToolKitExePath))
            {
                Logger.Debug("Hot Key agentToolKitExePath :" + agentToolKitExePath);
                List<string> lstKeyWords = new List<string>() { "Sutherland" };
                // The signature must be valid and the certificate subject must contain the listed
                // keyword, otherwise the toolkit is not launched.
                if (CertificateUtility.ValidateCertificateSignatureAndSubject(agentToolKitExePath, lstKeyWords))
                {
                    return true;
                }
                else
                {
                    Logger.Error("Not Launching AgentToolKit since the instance is not trusted one.");
                }
            }

            return false;
        }

        /// <summary>
        /// Method to check if Agent toolkit process is running
        /// </summary>
        /// <returns>Return true, if AgentToolKit is running</returns>
        private bool IsAgentToolKitRunning()
        {
            // The process is matched by name only. Any process with this name counts as a running
            // toolkit.
            if (Process.GetProcessesByName("TechnicianToolkit").Length > 0)
            {
                Logger.Info("Agent Toolkit process is running");
                return true;
            }

            Logger.Info("Agent Toolkit process is not running");
            return false;
        }

        /// <summary>
        /// Method to generate the click feed file record for schedule scan popup
        /// </summary>
        /// <param name="optionChosen">This parameter says whether the customer has chosen Run Now or Run Later </param>
        private void ScheduleScanClickFeedGeneration(string optionChosen)
        {
            Logger.Info("BEGIN : Generating schedule scan popup feed file");
            var sessionInfo = DataAccess.GetAppSettingValue(EAppSetting.ScheduleScanFeedSessionID);

            // Two records are written for every choice: an OPEN event for the popup itself,
            // followed by the chosen option. Both share the stored schedule-scan session id.
            List<ClickFeedLogs> popUpRunLaterClickFeedList = new List<ClickFeedLogs>();
            popUpRunLaterClickFeedList.Add(new ClickFeedLogs()
            {
                page = "SCHEDULESCAN",
                pageSection = "CONFIRMPOPUP",
                details1 = "OPEN",
                details2 = "SCHEDULESCANCONFIRM",
                sessionid = sessionInfo
            });

            popUpRunLaterClickFeedList.Add(new ClickFeedLogs()
            {
                page = "SCHEDULESCAN",
                pageSection = "CONFIRMPOPUP",
                details1 = optionChosen,
                details2 = "SCHEDULESCANCONFIRM",
                sessionid = sessionInfo
            });

            NotificationUtility.GenerateClickFeedFileFromCore(popUpRunLaterClickFeedList, DataAccess.GetDeviceDetails(), DataAccess.GetWarranty());
            Logger.Info("END : Generated schedule scan popup feed file");
        }
    }
}
