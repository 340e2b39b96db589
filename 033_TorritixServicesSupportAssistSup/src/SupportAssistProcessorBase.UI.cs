/*
 * Drives the agent's user-facing side. It builds launch arguments and starts the UI process, or
 * sends requests through the workflow engine when a UI process already runs. It starts the toolkit
 * and other helper executables after checking the file and its trust, feeds the notification queue
 * and take-over notifications, and exchanges requests with the Excalibur backup service. Requests
 * are BaseModel messages built by UIRequest, ShowTakeOverNotificationRequest or
 * FormExcaliburBasicRequest and handed to WorkflowEngineManager.Execute. Several methods leave
 * flags on the instance, such as launchArguments, isUILaunch, isPcDrForced and
 * isNotificationPresent. InitializeExcalibur returns true only if SignalExcalburResetEvent is
 * called while it waits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Text;
using Newtonsoft.Json;
using Torritix.Services.SupportAssist.AppxPackageUtilities;
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Notification;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.Repository;
using Torritix.Services.SupportAssist.SecurityUtility;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    /// <summary>
    /// The UI side of the processor: launching and steering the UI, the technician toolkit and the
    /// PC-Doctor UI, the notifications and take-over notifications, the backup service (Excalibur).
    /// </summary>
    public abstract partial class SupportAssistProcessorBase
    {
        private static readonly ILogger UILogger = LogManager.GetLogger(typeof(SupportAssistProcessorBase), "UI");

        #region UI

        public bool LaunchUI(CommandLineArgs args)
        {
            // A null args or an edition that hides the UI gives false without starting anything.
            // True only means FormArgumentsAndLaunchUI was reached, not that the UI started,
            // because that method may still refuse the arguments.
            if (args == null || !IsShowUserInterface())
            {
                return false;
            }
            FormArgumentsAndLaunchUI(args);
            return true;
        }

        /// <summary>
        /// Builds the UI's arguments (key=value words: action, mode, language, sessionid, notification)
        /// and launches it, unless they are ones this edition refuses.
        /// </summary>
        public void FormArgumentsAndLaunchUI(CommandLineArgs args)
        {
            var arguments = new StringBuilder();
            // Every argument string starts with a space and an action. With no action given, the
            // default launch action's enum name is used, so a null Action gives " action=Default".
            arguments.Append(" action=").Append(string.IsNullOrEmpty(args.Action) ? ApplicationConstant.LaunchAction.Default.ToString() : args.Action);
            if (!string.IsNullOrEmpty(args.Mode))
            {
                arguments.Append(" mode=").Append(args.Mode);
            }
            if (!string.IsNullOrEmpty(args.Language))
            {
                arguments.Append(" language=").Append(args.Language);
            }
            if (!string.IsNullOrEmpty(args.SessionId))
            {
                arguments.Append(" sessionid=").Append(args.SessionId);
            }
            // notification=true is added when the caller asked for it, or when the edition's
            // CheckNotificationStatus decides so for these args.
            if (args.Notification || CheckNotificationStatus(args))
            {
                arguments.Append(" notification=true");
            }
            if (CheckActionStatus(args))
            {
                // This sets a process-wide static flag, and nothing in this method clears it, so
                // it stays set even if the launch below is refused.
                ApplicationConstant.IsESupportFlow = true;
            }
            // For example, Action "Home" and Mode "Maximized" give " action=Home mode=Maximized",
            // which becomes "action=Home mode=Maximized" when trimmed.
            string argumentText = arguments.ToString();
            // The edition checks the whole text, leading space included. A refused string leaves
            // launchArguments and isUILaunch at their earlier values and starts no process.
            if (!IsValidCommandLineArgs(argumentText))
            {
                UILogger.Info("UI launch arguments refused: " + argumentText);
                return;
            }
            // The store app takes its arguments as one path; the desktop UI as separate words.
            launchArguments = CheckStatusToFormArguments(args) ? argumentText : argumentText.Trim();
            // isUILaunch is set before the process is started, so it reads true even when
            // LaunchUIProcess fails.
            isUILaunch = true;
            LaunchUIProcess(launchArguments);
        }

        /// <summary>
        /// Opens a page in the running UI (through the workflow engine), or launches the UI on it.
        /// </summary>
        public void HandleUIInstance(string Page)
        {
            // This is only a process-name check: any process named SupportAssistUI counts. The
            // page is then sent as a UIRequest with MessageID UIInstance. Otherwise a maximized
            // launch is tried with the page as the action, which IsShowUserInterface or
            // IsValidCommandLineArgs can still refuse.
            if (CheckIfUIIsRunning())
            {
                WorkflowEngineManager.Execute(UIRequest("HandleUIInstance", new Dictionary<string, object> { { "Page", Page } }));
                return;
            }
            LaunchUI(new CommandLineArgs { Action = Page, Mode = ApplicationConstant.LaunchMode.Maximized.ToString() });
        }

        public void UpdateSupportAssistUI()
        {
            // Brings the running UI to the default page, or launches it there.
            HandleUIInstance(ApplicationConstant.LaunchAction.Default.ToString());
        }

        /// <summary>
        /// Asks the running UI to close (for the given flow); false when no UI runs.
        /// </summary>
        public bool CloseUI(string flowType)
        {
            if (!CheckIfUIIsRunning())
            {
                return false;
            }
            // A null flow type is sent as an empty string, so the message always carries the
            // FlowType key. True means the request was handed to the engine, not that the UI
            // closed.
            WorkflowEngineManager.Execute(UIRequest("CloseUI", new Dictionary<string, object> { { "FlowType", flowType ?? string.Empty } }));
            return true;
        }

        /// <summary>
        /// Starts the technician toolkit in the user's session; "0" when it started, "1" otherwise.
        /// </summary>
        public string LaunchToolKit(List<string> args)
        {
            string toolkit = GetAgentToolKitPath();
            // The path from GetFolderPath is checked as a file, so that key names the executable
            // itself. Both existence and the certificate's signature and subject must pass before
            // anything runs.
            if (!File.Exists(toolkit) || !CertificateUtility.ValidateCertificateSignatureAndSubject(toolkit))
            {
                UILogger.Error("Technician toolkit missing or not trusted: " + toolkit);
                return "1";
            }
            // Each argument is wrapped in double quotes and joined with spaces, so ["-a", "b c"]
            // becomes "-a" "b c". A null list gives an empty string.
            string arguments = string.Join(" ", (args ?? new List<string>()).Select(a => "\"" + a + "\""));
            return ServiceWindowLauncher.LaunchTTK(arguments) ? "0" : "1";
        }

        public void SaveToolKitDetails()
        {
            // Records the moment the toolkit was used, tagged with the type Toolkit.
            DataAccess.SaveTorritixConnectDetails(new TorritixConnectDetails { ToolKitTimeStamp = DateTime.Now, Type = "Toolkit" });
        }

        public void LaunchPcDrUI(string args, string commandKey, string ApiKey, string _pcDoctorInstallDir, string _koalaExe)
        {
            // A null folder or file name becomes empty, so Path.Combine doesn't throw. The
            // combined path gets the trust check, while StartProcess receives the folder and the
            // name separately.
            string exe = Path.Combine(_pcDoctorInstallDir ?? string.Empty, _koalaExe ?? string.Empty);
            if (!CertificateUtility.IsExecutableFileTrusted(exe))
            {
                UILogger.Error("PC-Doctor UI missing or not trusted: " + exe);
                return;
            }
            // The arguments are the caller's text, a space, then commandKey=ApiKey. For example,
            // "/run", "k" and "v" give "/run k=v".
            ServiceWindowLauncher.StartProcess(_pcDoctorInstallDir, _koalaExe, string.Format("{0} {1}={2}", args, commandKey, ApiKey), false);
        }

        /// <summary>
        /// Starts the remote-help program (TorritixConnect) with its passcode once a session passcode is
        /// stored; the hot key then opens it.
        /// </summary>
        public bool LaunchTorritixConnectToEnableHotKey(out bool isPasscodeAvailable)
        {
            TorritixConnectDetails details = DataAccess.GetTorritixConnectDetails();
            // The out flag reports whether a passcode exists even when the hot key is off, so
            // callers can tell the two false cases apart.
            isPasscodeAvailable = !string.IsNullOrEmpty(details?.Passcode);
            if (!isPasscodeAvailable || !IsHotKeyEnabled())
            {
                return false;
            }
            // The passcode is the whole argument string, and success means StartProcess returned
            // 0.
            return ServiceWindowLauncher.StartProcess(GetFolderPath("InstallDIR"), "TorritixConnect.exe", details.Passcode, false) == 0;
        }

        public bool GetTorritixConnectSessionIfActive()
        {
            TorritixConnectDetails details = DataAccess.GetTorritixConnectDetails();
            // Both the stored status and SATCStatus must be true. A missing record gives false.
            return details?.TorritixConnectStatus == true && details.SATCStatus;
        }

        public bool CheckTorritixConnectStatus()
        {
            return DataAccess.GetTorritixConnectDetails()?.TorritixConnectStatus ?? false;
        }

        public void SaveTorritixConnectStatus(string status)
        {
            // Any text other than "true" (case-insensitive, surrounding spaces allowed) stores
            // false, including null or "yes".
            DataAccess.SaveTorritixConnectDetails(new TorritixConnectDetails
            {
                TorritixConnectStatus = bool.TryParse(status, out bool isOn) && isOn,
                TorritixConnectTimeStamp = DateTime.Now
            });
        }

        /// <summary>
        /// A user signed in or unlocked the session: the store app may auto-launch and the queued
        /// notifications are shown.
        /// </summary>
        public void OnSessionChange(SessionChangeReason sessionChangeReason)
        {
            // Other reasons, such as logoff or lock, do nothing. The store app's auto-launch runs
            // before the queued notifications are shown.
            if (sessionChangeReason == SessionChangeReason.SessionLogon || sessionChangeReason == SessionChangeReason.SessionUnlock)
            {
                AutoLaunchUWPApp();
                ShownNotificationAfterSystemRestart();
            }
        }

        public bool IsAppxInstalationRequired()
        {
            // This check and the one below can't both be true: installing is needed on a supported
            // OS that lacks the package, and removing on an unsupported OS that has it.
            return ApplicationConfiguration.AppSettings.IsUWPSupportedOS && !new AppxDeploymentUtility().IsAppxPackageInstalled();
        }

        public bool IsAppxUninstallationRequired()
        {
            return !ApplicationConfiguration.AppSettings.IsUWPSupportedOS && new AppxDeploymentUtility().IsAppxPackageInstalled();
        }

        public void CheckIfAppxInstalled()
        {
            if (IsAppxInstalationRequired())
            {
                new AppxDeploymentUtility().InstallAppxPackage(Path.Combine(GetFolderPath("InstallDIR"), "Appx"), false, true);
            }
        }

        /// <summary>
        /// True when the store app is not (or no longer) installed.
        /// </summary>
        public bool CheckPackageIfInstalledThenUninstall(bool IsFromEsupport = false)
        {
            var appx = new AppxDeploymentUtility();
            // The || short-circuits, so when the package is absent nothing is removed. Otherwise
            // success needs both a successful removal and a recheck that no longer finds the
            // package.
            return !appx.IsAppxPackageInstalled() || (appx.RemoveAppxPackage() && !appx.IsAppxPackageInstalled());
        }

        #endregion

        #region Notifications

        public void NotifyUser(string notificationName)
        {
            NotificationManager.PushNotification(notificationName);
        }

        public void PushNotifcationfor10s()
        {
            NotificationManager.PushNotification(ENotificationName.LaunchReady.ToString());
        }

        public NotificationModel GetNotification(long queueId)
        {
            NotificationModel notification = DataAccess.GetNotificationQueueById(queueId);
            if (notification != null)
            {
                // The edition fills the details only for a notification that was found. An unknown
                // id returns null.
                SetNotificationDetails(ref notification);
            }
            return notification;
        }

        public string GetNotificationQueueById(string queueId)
        {
            // A non-numeric id gives an empty string. A numeric id with no queue entry serializes
            // null to the text "null".
            return long.TryParse(queueId, out long id) ? JsonConvert.SerializeObject(GetNotification(id)) : string.Empty;
        }

        /// <summary>
        /// Saves a notification's new status; a failed save is tried again, three times in all.
        /// </summary>
        public void UpdateNotificationStatus(NotificationModel notificationModel)
        {
            const int retries = 3;
            // There are up to three attempts, with a one-second pause after each failure, so a
            // caller can be blocked about three seconds. After the third failure only a log line
            // remains, and the caller isn't told.
            for (int attempt = 0; attempt < retries; attempt++)
            {
                if (DataAccess.UpdateNotificatinQueueStatus(notificationModel.QueueId, notificationModel.Status, notificationModel.IsClicked, notificationModel.IsShownToUser))
                {
                    return;
                }
                System.Threading.Thread.Sleep(1000);
            }
            UILogger.Error("Unable to save the status of notification " + notificationModel.QueueId);
        }

        public void PerformUpdateBasedOnToast(int queueId)
        {
            // Marks the toast's entry as played, clicked and shown in one call, without the
            // retries UpdateNotificationStatus uses.
            DataAccess.UpdateNotificatinQueueStatus(queueId, ENotificationStatus.Played, true, true);
        }

        public void DeleteNotificationsfromActionCenter()
        {
            foreach (NotificationModel notification in DataAccess.GetAllValidNotificationQueue() ?? Enumerable.Empty<NotificationModel>())
            {
                // Queue ids are narrowed to int here. An id outside the Int32 range makes
                // Convert.ToInt32 throw, which ends the loop.
                NotificationManager.DeleteNotification(Convert.ToInt32(notification.QueueId));
            }
        }

        /// <summary>
        /// Shows again the notifications queued and not yet shown (after the service or the machine restarted).
        /// </summary>
        public void ShownNotificationAfterSystemRestart()
        {
            // A null result from the query is treated as an empty list.
            foreach (NotificationModel notification in DataAccess.GetAllValidAndNotShownNotificationQueue() ?? Enumerable.Empty<NotificationModel>())
            {
                NotificationManager.ShowNotificationsOnRestart(notification, false);
            }
        }

        public void GenerateClickFeedFileFromCore(ClickFeedLogs clickFeedLogs)
        {
            // Wraps the single entry in a list and adds the current device and warranty records.
            NotificationUtility.GenerateClickFeedFileFromCore(new List<ClickFeedLogs> { clickFeedLogs }, DataAccess.GetDeviceDetails(), DataAccess.GetWarranty());
        }

        /// <summary>
        /// The message to the UI with the PC-Doctor notifications (isForced: shown even when the UI is busy).
        /// </summary>
        public BaseModel GetPcDrNotifications(bool isForced)
        {
            // The forced flag is kept on the instance as well as sent in the message. A null list
            // from storage is sent as an empty list, so the message always has the Notifications
            // key.
            isPcDrForced = isForced;
            return UIRequest(CommandTable.TakeOverNotificationHandlerShow.Command, new Dictionary<string, object>
            {
                { "Notifications", DataAccess.GetPcDrNotifications() ?? new List<NotificationModel>() },
                { "IsForced", isForced }
            }, CommandTable.TakeOverNotificationHandlerShow.MessageID);
        }

        public bool CheckTakeOverNotificationPresent()
        {
            return DataAccess.GetTakeoverNotifiactionTobeShown(CheckAdminPrivilege()) != null;
        }

        public void ChekForTakeOverNotification()
        {
            // Order matters. The edition's optimize step runs first, so the presence check sees
            // what it stored, and the evaluation-done flag is set only once isNotificationPresent
            // holds its new value.
            OptimizeSystemTakeOverNotification();
            isNotificationPresent = CheckTakeOverNotificationPresent();
            isTakeOverNotificationEvaluationDone = true;
        }

        /// <summary>
        /// Shows the pending take-over notification in the UI (through the take-over handler).
        /// </summary>
        public void PushTakeOverNotification(bool isNotificationPresent)
        {
            // The flag is stored even when false, which clears an earlier true. Only a true value
            // sends the show request.
            this.isNotificationPresent = isNotificationPresent;
            if (isNotificationPresent)
            {
                WorkflowEngineManager.Execute(ShowTakeOverNotificationRequest());
            }
        }

        public void GetPCDrTakeOverNotification()
        {
            if (DataAccess.IsLastPcdrTakeOverNotificationAvailable())
            {
                // The flag is set before Execute runs, so it already holds while the request is
                // handled.
                isLastNotificationPcdr = true;
                WorkflowEngineManager.Execute(ShowTakeOverNotificationRequest());
            }
        }

        public bool IsTakeOverNotificationAllowedForNonAdmin(string takeOverNotificationCategory, string takeOverNotificationType = null)
        {
            // Admins always pass, and so does a category that isn't an ESupportAssistFeatures
            // name, such as "Unknown". Only a known feature is checked against the behaviour
            // settings.
            return CheckAdminPrivilege()
                || !Enum.TryParse(takeOverNotificationCategory, out ESupportAssistFeatures feature)
                || DataAccess.IsBehaviourAvailable(feature, false);
        }

        /// <summary>
        /// Points a stored take-over notification of that kind at its page of the current UI.
        /// </summary>
        public void UpdateTakeOverNotificationFilePath(ETakeOverNotification takeOverNotificationUpdate)
        {
            TakeOverNotification notification = DataAccess.CheckTakeOverNotificationEntry(takeOverNotificationUpdate.ToString());
            if (notification == null)
            {
                return;
            }
            string name = takeOverNotificationUpdate.ToString();
            // The file name is the enum name with its first letter lower-cased.
            // TakeOverNotificationExcaliburClient becomes
            // Common/Services/View/takeOverNotificationExcaliburClient.html, the same path
            // ProcessExcaliburTakeOverNotification stores. An enum name is never empty, so name[0]
            // exists.
            notification.File = "Common/Services/View/" + char.ToLowerInvariant(name[0]) + name.Substring(1) + ".html";
            DataAccess.UpdateTakeOverNotification(notification);
        }

        /// <summary>
        /// Offers the system-repair (backup service) take-over notification once, where the backup
        /// feature is available.
        /// </summary>
        public void ProcessExcaliburTakeOverNotification()
        {
            string id = ETakeOverNotification.TakeOverNotificationExcaliburClient.ToString();
            // Returns early when the feature is off or an entry with this id already exists, so a
            // call after the entry is stored adds nothing.
            if (!IsFeatureAvailable(ESupportAssistFeatures.Excalibur) || DataAccess.CheckTakeOverNotificationEntry(id) != null)
            {
                return;
            }
            DataAccess.SaveTakeoverNotification(new TakeOverNotification
            {
                NotificationID = id,
                Category = ETakeOverNotification.TakeOverNotificationExcaliburClient,
                Criticality = ETakeoverNotificationCriticality.Medium,
                ShortText = "System repair Notification",
                File = "Common/Services/View/takeOverNotificationExcaliburClient.html",
                ActionTaken = EActionTaken.NoActionTaken
            });
        }

        private BaseModel ShowTakeOverNotificationRequest()
        {
            // Unlike UIRequest, this targets the workflow engine itself, with an empty message and
            // no Status.
            return new BaseModel
            {
                MetaData = new MetaData { MessageType = MessageType.Request, Source = ClientSource.WorkFlowEngine, Target = ClientSource.WorkFlowEngine, Version = "1.0.0.0", AckRequired = false },
                MessageHeader = new MessageHeader { Command = CommandTable.TakeOverNotificationHandlerShow.Command, MessageID = CommandTable.TakeOverNotificationHandlerShow.MessageID, Message = new Dictionary<string, object>() }
            };
        }

        /// <summary>
        /// Builds an agent-to-UI request with Status true. The message id defaults to UIInstance,
        /// and GetPcDrNotifications replaces it with the take-over handler's id.
        /// </summary>
        private static BaseModel UIRequest(string command, Dictionary<string, object> message, string messageId = "UIInstance")
        {
            return new BaseModel
            {
                MetaData = new MetaData { Source = ClientSource.SupportAssistAgent, Target = ClientSource.UI, MessageType = MessageType.Request, Version = "1.0.0.0", AckRequired = false },
                MessageHeader = new MessageHeader { MessageID = messageId, Command = command, Status = true, Message = message }
            };
        }

        #endregion

        #region Backup service (Excalibur)

        public BaseModel FormExcaliburBasicRequest(string Command, string MessageId)
        {
            return new BaseModel
            {
                MetaData = new MetaData { Source = ClientSource.SupportAssistAgent, Target = ClientSource.Excalibur, MessageType = MessageType.Request, Version = "1.0.0", AckRequired = false },
                MessageHeader = new MessageHeader { Command = Command, MessageID = MessageId, Status = true, Message = new Dictionary<string, object>() }
            };
        }

        /// <summary>
        /// Sends the request to the backup service and waits for its answer (handled by the Excalibur
        /// handler, which signals SignalExcalburResetEvent); false when none came in time.
        /// </summary>
        public bool InitializeExcalibur(BaseModel request)
        {
            // The lock lets only one request wait on the shared event at a time. Reset clears any
            // leftover signal before sending; without it, a stale Set would end the wait at once.
            lock (_excaliburLock)
            {
                _excaliburResetEvent.Reset();
                WorkflowEngineManager.Execute(request);
                // Blocks the calling thread for up to ExcaliburReplyTimeout, which is 30 seconds
                // by default.
                bool answered = _excaliburResetEvent.WaitOne(ExcaliburReplyTimeout);
                if (!answered)
                {
                    UILogger.Info("No answer from the backup service to " + request?.MessageHeader?.Command);
                }
                return answered;
            }
        }

        public void SignalExcalburResetEvent()
        {
            // With no waiter, the AutoResetEvent stays signalled until the next wait or Reset.
            // InitializeExcalibur's Reset discards such a signal.
            _excaliburResetEvent.Set();
        }

        #endregion

        #region Scans

        /// <summary>
        /// Starts the run-all scan (RunAllScan/ScheduleScan) through the workflow engine.
        /// </summary>
        public void TriggerRunAllScan()
        {
            // Source and target are both Core. The command ScheduleScan goes with id RunAllScan,
            // an empty message and no status.
            WorkflowEngineManager.Execute(new BaseModel
            {
                MetaData = new MetaData { Source = ClientSource.Core, Target = ClientSource.Core, Version = "1.0.0", MessageType = MessageType.Request, AckRequired = false },
                MessageHeader = new MessageHeader { MessageID = "RunAllScan", Command = "ScheduleScan", Message = new Dictionary<string, object>() }
            });
        }

        /// <summary>
        /// Scans for driver updates when the driver engine supports this system.
        /// </summary>
        public void ProcessDriverScan()
        {
            // Support is checked with the same scan type and source that the scan then uses.
            if (DriverManager.CheckSystemSupport(EDriverScanType.Schedule, EDriverScanSource.Application))
            {
                DriverManager.ScanDrivers(EDriverScanType.Schedule, EDriverScanSource.Application);
            }
        }

        public List<SoftwareScanActivityLogs> ReadFromJsonFile(string fileName)
        {
            // A missing file gives an empty list, not null. Blank lines are skipped, and a line
            // that isn't valid JSON makes DeserializeObject throw.
            if (!File.Exists(fileName))
            {
                return new List<SoftwareScanActivityLogs>();
            }
            // JsonFileWriter writes one JSON record per line.
            return File.ReadAllLines(fileName).Where(line => !string.IsNullOrWhiteSpace(line))
                .Select(line => JsonConvert.DeserializeObject<SoftwareScanActivityLogs>(line)).ToList();
        }

        public string CreateFileNameForSoftwareScan(string scanFileName, string scanFolderName)
        {
            // A null folder name puts the file directly under the activity-log root, and
            // CreateDirectory does nothing when the folder exists. ("SoftwareScanActivity", "abc")
            // gives <root>/abc/SoftwareScanActivity.json.
            string folder = Path.Combine(ApplicationConstant.SoftwareActivityLogs, scanFolderName ?? string.Empty);
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, scanFileName + ".json");
        }

        /// <summary>
        /// Fills the scan's metadata: device, agent version, consent, EULA, entitlement and registration.
        /// </summary>
        public SoftwareScan SoftwareScanMetaDataPreparation(SoftwareScan softwareScan)
        {
            softwareScan = softwareScan ?? new SoftwareScan();
            string userConsent = DataAccess.GetAppSettingValue(EAppSetting.UserConsent);
            string eula = DataAccess.GetAppSettingValue(EAppSetting.EulaAcceptanceConsent);
            Warranty warranty = DataAccess.GetWarranty();
            softwareScan.ServiceTag = GetServiceTag();
            softwareScan.Version = GetInstalledVersion();
            // A missing setting counts as consent; otherwise only text that parses as true does.
            // Since && binds tighter than ||, "" gives true, while "False" and "no" give false.
            softwareScan.UserConsent = string.IsNullOrEmpty(userConsent) || bool.TryParse(userConsent, out bool consent) && consent;
            softwareScan.EULA = string.IsNullOrEmpty(eula) || bool.TryParse(eula, out bool accepted) && accepted;
            // A missing warranty record gives an empty Entitlement.
            softwareScan.Entitlement = warranty?.Status.ToString() ?? string.Empty;
            softwareScan.Registered = IsUserRegistered();
            return softwareScan;
        }

        /// <summary>
        /// Writes the toolkit's metadata file and, for a scan message, its result into the software
        /// activity log.
        /// </summary>
        public void SoftwareScanActivityLogPreparation(BaseModel request = null)
        {
            // This calls the edition's parameterless hook, which writes the metadata file, not the
            // overload above that fills a SoftwareScan.
            SoftwareScanMetaDataPreparation();
            if (request?.MessageHeader?.Message != null && request.MessageHeader.Message.Any())
            {
                // Only a request with a non-empty message is written. The MessageID becomes the
                // folder name, so each message id gets its own SoftwareScanActivity.json.
                JsonFileWriter.WriteJsonFileData(CreateFileNameForSoftwareScan("SoftwareScanActivity", request.MessageHeader.MessageID), request.MessageHeader.Message);
            }
        }

        #endregion
    }
}
