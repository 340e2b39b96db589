/*
 * Runs a passive maintenance session. It checks whether the machine may run remote commands,
 * fetches one command at a time from the remote command service, hands it to diagnostics, and
 * reports each result until no command is left. QueryAndExecutePassiveRemoteCommands starts the
 * session, and UpdateCommandRunStatusAndGetNextCommandToExecute is the status callback that
 * continues it. Refused or failed commands re-enter that callback directly, so a run of failures
 * recurses through RunPassiveRemoteCommand. The current command and the executed-command list are
 * static and shared by every instance, while IsPassiveMaintenanceSessionInProgress blocks
 * overlapping sessions. Driver fix and driver scan results may instead close the session early and
 * show a driver notification.
 */
namespace Torritix.Services.SupportAssist.SupportAssistAgentCore.RemoteCommandExecution
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using DomainModel;
    using Logger;
    using SupportAssistInfrastructure.RemoteCommandExecution;
    using Persistence.Helpers;
    using UtilityFiles;

    public class PassiveRemoteCommandProcessor : RemoteCommandExecutionBase, IPassiveRemoteCommandProcessor
    {
        #region Properties

        private static readonly ILogger Logger = LogManager.GetLogger(typeof(PassiveRemoteCommandProcessor), string.Empty);

        /// <summary>
        /// The command running now; the status callback reports against it and reads its name and
        /// id.
        /// </summary>
        private static RemoteCommandResponse _currentCommand;

        /// <summary>
        /// Holds every command that was started; it is created lazily on first use and is not
        /// cleared anywhere in this class.
        /// </summary>
        private static IList<RemoteCommandResponse> _executedCommands;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is passive maintenance session in progress.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is passive maintenance session in progress; otherwise, <c>false</c>.
        /// </value>
        public bool IsPassiveMaintenanceSessionInProgress { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is passive maintenance retry session in progress.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is passive maintenance retry session in progress; otherwise, <c>false</c>.
        /// </value>
        public bool IsPassiveRetrySession { get; set; }

        /// <summary>
        /// Gets the name of the current command execution mode.
        /// </summary>
        /// <value>
        /// The name of the current command execution mode.
        /// </value>
        internal override RemoteCommandExecutionModeEnum CurrentCommandExecutionMode
        {
            get
            {
                return RemoteCommandExecutionModeEnum.Passive;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Queries the and execute passive remote commands.
        /// </summary>
        public RemoteCommandExecutionStatus QueryAndExecutePassiveRemoteCommands()
        {
            try
            {
                Logger.Debug(">> QueryAndExecutePassiveRemoteCommands.");

                RemoteCommandExecutionStatus remoteCommandExecutionStatusEnum;

                // The validation returns true when the session is blocked and puts the reason in
                // the out value.
                if (RunPrePassiveMaintenanceSessionValidations(out remoteCommandExecutionStatusEnum))
                {
                    // The blocking status goes to SendErrorCodeToTechDirectFirstCommand before it
                    // is returned to the caller.
                    SendErrorCodeToTechDirectFirstCommand(remoteCommandExecutionStatusEnum);

                    return remoteCommandExecutionStatusEnum;
                }

                WriteInfoEventLog($"Passive Maintenance Session Initiated");

                // Marks the session as in progress before fetching, so another start in the
                // meantime fails the in-progress check in the validations.
                InitializePassiveTroubleshootSession();
                //Get Command from Tech Direct
                RemoteCommandResponse remoteCommand = GetRemoteCommandToExecute(RemoteCommandExecutionModeEnum.Passive);

                // A null command just ends the session inside RunPassiveRemoteCommand.
                RunPassiveRemoteCommand(remoteCommand);

                Logger.Debug("<< QueryAndExecutePassiveRemoteCommands.");

                // Success means the session started and the first command was handed off. Later
                // commands are fetched by the status callback.
                return RemoteCommandExecutionStatus.Success;
            }
            catch (Exception exception)
            {
                Logger.Error("Error while processing TD Passive Remote Commands.", exception);
                // Clearing the flag lets a later start pass the in-progress check. Exceptions
                // rethrown by RunPassiveRemoteCommand also end up here.
                IsPassiveMaintenanceSessionInProgress = false;
                return RemoteCommandExecutionStatus.PassiveMaintenanceScanFailed;
            }
        }

        /// <summary>
        /// Updates the command run status and get next command to execute.
        /// </summary>
        /// <param name="status">The status.</param>
        /// <param name="scanResult">The scan result.</param>
        public void UpdateCommandRunStatusAndGetNextCommandToExecute(RemoteCommandWorkflowExecutionStatusEnum status, ScanResult scanResult)
        {
            try
            {
                Logger.Debug(">> UpdateCommandRunStatusAndGetNextCommandToExecute.");

                // A current command without a Command body cannot be reported, so the callback
                // stops without reporting or fetching anything.
                if (null == _currentCommand.Command)
                {
                    Logger.Error("Current command is Null in the Passive Session. Command status update callback method cannot be executed.");
                    return;
                }

                // Callbacks that arrive when no session is open, for example after it was closed,
                // are ignored.
                if (!IsPassiveMaintenanceSessionInProgress)
                {
                    Logger.Error("Not a valid Passive Session. Command status update callback method cannot be executed.");
                    return;
                }

                if (!string.IsNullOrEmpty(_currentCommand.Command.Name))
                {
                    // Driver fix and driver scan results first go through the notification logic.
                    // If that logic closed the session and showed a notification, the normal
                    // status report below is skipped.
                    if (_currentCommand.Command.Name.Equals(DriverFixCommand) || _currentCommand.Command.Name.Equals(DriverScanCommand))
                    {
                        if (IsDriverScanExecutionCompleted(status, scanResult))
                        {
                            return;
                        }
                    }
                }

                // Builds the report from the current command, the status and the scan result.
                // scanResult is null for failures raised inside this class.
                RemoteCommandStatus requestCriteria = GetRemoteCommandStatusUpdateRequestCriteria(_currentCommand.Command, status, scanResult);

                // Sends the status and receives the next command. The result is null when the
                // network is down or the reply is not a valid command.
                RemoteCommandResponse remoteCommand = SendCommandStatusToTechDirectAndGetNextCommand(requestCriteria);

                // Runs the next command or, when there is none, closes the session.
                ExecuteCommandAndCloseSession(remoteCommand);

                Logger.Debug("<< UpdateCommandRunStatusAndGetNextCommandToExecute.");

            }
            catch (Exception exception)
            {
                Logger.Error("Error in UpdateCommandRunStatusAndGetNextCommandToExecute method.", exception);
                // Any failure ends the session so that a new one can start.
                IsPassiveMaintenanceSessionInProgress = false;
            }
        }

        /// <summary>
        /// Determines whether [is valid passive session] [the specified passive session action].
        /// </summary>
        /// <returns>
        ///   <c>true</c> if [is valid passive session] [the specified passive session action]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsValidPassiveSession()
        {
            RemoteCommandExecutionStatus remoteCommandExecutionStatusEnum;

            // Besides the shared validations, a running UI also blocks the session.
            if (RunPrePassiveMaintenanceSessionValidations(out remoteCommandExecutionStatusEnum) || SupportAssistProcessor.IsUIRunning())
            {
                Logger.Warn($"Passive Maintenance session cannot be started now.");

                return false;
            }

            // Update the Service tag
            if (string.IsNullOrEmpty(ServiceTag))
            {
                // Here the service tag is filled only when empty, whereas starting a session
                // always repopulates it.
                PopulateServiceTag();
            }

            //To get Access Token for upload scan
            ValidateAndSaveRefreshToken();
            // Fetches a command only to confirm one exists; the method returns true only when the
            // service offers a valid command.
            RemoteCommandResponse remoteCommand = GetRemoteCommandToExecute(RemoteCommandExecutionModeEnum.Passive);

            if (!IsValidRemoteCommand(remoteCommand))
            {
                Logger.Info("No commands found");
                return false;
            }

            return true;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Determines whether [is driver scan execution completed] [the specified passive driver scan].
        /// </summary>
        /// <param name="status">The status.</param>
        /// <param name="scanResult">The scan result.</param>
        /// <returns>
        ///   <c>true</c> if [is driver scan execution completed] [the specified passive driver scan]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsDriverScanExecutionCompleted(RemoteCommandWorkflowExecutionStatusEnum status, ScanResult scanResult)
        {
            // The log file is uploaded before the decision, whichever way the decision goes.
            SupportAssistProcessor.UploadClickFeedLogFile(true);

            // This call can delete the stored retry and defer state: on success with nothing to
            // notify, or when either counter has reached 2.
            bool isPassiveDriverScanRetryAllowed = this.PassiveDriverScanNotificationManager.IsPassiveDriverScanRetryAllowed(_currentCommand.Command.Name, status);

            string driverNotificationType = this.PassiveDriverScanNotificationManager.GetLastExecutedDriverScanNotificationStatus();

            // Launch passive driver scan notification if retry/ac adapter connected/restart is required and if the retry count is less than 2.
            if (driverNotificationType != null && (driverNotificationType == PassiveDriverScanNotificationType.RetryRequired.ToString() ||
                driverNotificationType == PassiveDriverScanNotificationType.AcPowerRequired.ToString() ||
                driverNotificationType == PassiveDriverScanNotificationType.RebootRequired.ToString()))
            {
                // Reached for any of the three notification types; an empty result skips this
                // block.
                Logger.Info($"Passive Driver Notification Launched for Reason: {driverNotificationType}.");

                // Retry and AC power notifications are limited by the counters, while reboot
                // notifications are not. When no retry is allowed, returning false lets the caller
                // send the normal status report. Example: a retry count of 2 ends here with false.
                if (driverNotificationType.EqualsAny(PassiveDriverScanNotificationType.RetryRequired.ToString(), PassiveDriverScanNotificationType.AcPowerRequired.ToString())
                    && !isPassiveDriverScanRetryAllowed)
                {
                    Logger.Info("Driver scan maximum retry attempts are completed.");
                    return false;
                }

                // For a reboot, the status is reported first, because the session is closed below
                // and the caller's report is skipped.
                if (driverNotificationType.Equals(PassiveDriverScanNotificationType.RebootRequired.ToString()))
                {
                    SendDriverCommandStatusToSaInTd(status, scanResult);
                }

                // Passing null closes the session: case details are cleaned up, activity files are
                // uploaded and the in-progress flag is cleared.
                ExecuteCommandAndCloseSession(null);
                IsPassiveRetrySession = false;
                this.PassiveDriverScanNotificationManager.LaunchPassiveDriverScanNotification();

                // True tells the caller to skip its own status report and next-command fetch.
                return true;
            }

            // No notification is needed, so the caller reports the status as usual.
            return false;
        }

        /// <summary>
        /// Sends the driver command status to sa in td.
        /// </summary>
        /// <param name="status">The status.</param>
        /// <param name="scanResult">The scan result.</param>
        private void SendDriverCommandStatusToSaInTd(RemoteCommandWorkflowExecutionStatusEnum status, ScanResult scanResult)
        {
            Logger.Info("Sending driver command status to SATD before showing system reboot notification.");
            // The report is built from a new command that carries only the name and id.
            var command = new RemoteCommand() { Name = _currentCommand.Command.Name, UniqueId = _currentCommand.Command.UniqueId };
            var requestCriteria = GetRemoteCommandStatusUpdateRequestCriteria(command, status, scanResult);
            // The next command returned here is discarded, because the caller closes the session
            // right after.
            SendCommandStatusToTechDirectAndGetNextCommand(requestCriteria);
        }

        /// <summary>
        /// Inits the tech direct session.
        /// </summary>
        private void InitializePassiveTroubleshootSession()
        {
            Logger.Debug(">> InitializePassiveTroubleshootSession");

            // Starting a session always clears the retry-session flag.
            IsPassiveMaintenanceSessionInProgress = true;
            IsPassiveRetrySession = false;

            //To get Access Token for upload scan
            ValidateAndSaveRefreshToken();

            // Update the Service tag
            PopulateServiceTag();

            Logger.Debug("<< InitializePassiveTroubleshootSession");
        }


        /// <summary>
        /// Runs the pre passive maintenance session validations.
        /// </summary>
        /// <param name="commandExecutionStatusEnum">The command execution status enum.</param>
        private bool RunPrePassiveMaintenanceSessionValidations(out RemoteCommandExecutionStatus commandExecutionStatusEnum)
        {
            Logger.Debug(">> RunPrePassiveMaintenanceSessionValidations");

            // Update the warranty
            UpdateWarranty();

            // The checks run in order and the first failing one sets the status: entitlement,
            // system readiness, session already running, auto upgrade, then network.
            if (!IsTechDirectRemoteCommandExecutionAvailableForEntitlement())
            {
                Logger.Warn($"Tech Direct Remote Commands Execution is not enabled for the current entitlement");

                commandExecutionStatusEnum = RemoteCommandExecutionStatus.WarrantyInvalid;

                return true;
            }

            string systemReadinessStatus;

            if (!SupportAssistCommercialProcessor.IsSytemReadyForTDExecution(RemoteCommandExecutionModeEnum.Passive, out systemReadinessStatus))
            {
                // The reason text is compared exactly. Only this reason tries to create a case
                // before the session is refused.
                if (systemReadinessStatus.Equals("Critical alerts present on the box"))
                {
                    bool isException;

                    // The result of the case attempt is stored in the inherited caseDetails field.
                    caseDetails = SupportAssistAlertProcessor.CreateCase(out isException);

                    // The session is blocked only if critical alerts still exist after the case
                    // attempt; if none remain, the remaining checks still run.
                    IList<Persistence.IoTEntities.AlertDetails> criticalAlerts = DataAccess.GetCriticalAlerts();

                    if (criticalAlerts != null && criticalAlerts.Any())
                    {
                        Logger.Warn($"Case creation failed for critical alerts and Passive Maintenance can not be initiated. Please try again later.");

                        commandExecutionStatusEnum = RemoteCommandExecutionStatus.AlertFoundDuringPassiveMaintenance;

                        return true;
                    }
                }
                else
                {
                    Logger.Warn($"System is Busy and Passive Maintenance can not be initiated. Please try again later.{systemReadinessStatus}");

                    // Every other readiness failure is reported as IdleOn.
                    commandExecutionStatusEnum = RemoteCommandExecutionStatus.IdleOn;

                    return true;
                }
            }

            // Blocks overlapping sessions; both the start path and IsValidPassiveSession pass
            // through this check.
            if (IsPassiveMaintenanceSessionInProgress)
            {
                commandExecutionStatusEnum = RemoteCommandExecutionStatus.TechDirectRemoteCommandsExecutionAlreadyinProgress;

                return true;
            }

            if (SupportAssistProcessor.IsAutoUpgradeInProgress())
            {
                commandExecutionStatusEnum = RemoteCommandExecutionStatus.TechDirectRemoteCommandsExecutionAlreadyinProgress;
                Logger.Warn("Auto Upgrade Is InProgress.");

                return true;
            }

            if (!Communication.IsNetworkConnectionAvailable())
            {
                Logger.Warn($"Network Connection Not Available to get Remote Commands");

                commandExecutionStatusEnum = RemoteCommandExecutionStatus.PassiveMaintenanceScanFailed;

                return true;
            }

            // false means no check blocked the session.
            commandExecutionStatusEnum = RemoteCommandExecutionStatus.Success;

            Logger.Debug("<< RunPrePassiveMaintenanceSessionValidations");

            return false;
        }

        /// <summary>
        /// Runs the passive remote command.
        /// </summary>
        /// <param name="remoteCommandResponse">The remote command response.</param>
        private void RunPassiveRemoteCommand(RemoteCommandResponse remoteCommandResponse)
        {
            try
            {
                Logger.Debug(">> RunPassiveRemoteCommand");

                // Only the flag is cleared here. Unlike ExecuteCommandAndCloseSession, this path
                // uploads no activity files.
                if (null == remoteCommandResponse)
                {
                    IsPassiveMaintenanceSessionInProgress = false;
                    return;
                }

                // Expired commands are not run, but they are still tracked and reported as failed.
                if (CanExecutePassiveRemoteCommand(remoteCommandResponse))
                {
                    // Track current command
                    _currentCommand = remoteCommandResponse;

                    // Created lazily; because it is static, it keeps growing across sessions.
                    if (_executedCommands == null)
                    {
                        _executedCommands = new List<RemoteCommandResponse>();
                    }

                    _executedCommands.Add(_currentCommand);

                    // Commands that map to no optimization type cannot run and are reported as
                    // failed.
                    EOptimizationType? optimizationType =
                                   GetOptimizationTypeByCommand(remoteCommandResponse.Command.Name);

                    if (optimizationType != null)
                    {
                        try
                        {
                            //For commands requiring SRE process validation do not trigger scan if SRE failed to shutdown properly
                            if (!DoesCommandNeedSreProcess(remoteCommandResponse.Command?.Name) || SreProcessStatusChecker.IsSreProcessShutDown())
                            {
                                // Reached when the command does not need the SRE process or that
                                // process has shut down. Diagnostics then run in passive mode with
                                // the command's data.
                                WriteInfoEventLog("Remote Scan initiated in Passive Maintenance Session: " + remoteCommandResponse.Command?.Name);
                                SupportAssistCommercialProcessor.RunTechDirectDiagnostics(optimizationType.GetValueOrDefault(),
                                    RemoteCommandExecutionModeEnum.Passive,
                                    remoteCommandResponse.Command?.Data);
                            }
                            else
                            {
                                Logger.Error($"SRE is not shutdown properly. Unable to continue with Command {_currentCommand?.Command?.UniqueId} execution.");
                                // Failing the command reports it and moves on to the next one, so
                                // one bad command does not stop the session.
                                FailCurrentCommandAndGetNextCommandToExecute();
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Error($"Error while executing {optimizationType.ToString()} Remote Command", ex);
                            // An exception while starting diagnostics is handled the same way:
                            // fail the command and continue.
                            FailCurrentCommandAndGetNextCommandToExecute();
                        }
                    }
                    else
                    {
                        FailCurrentCommandAndGetNextCommandToExecute();
                    }
                }
                else
                {
                    // Track the refused command so its failure is reported against it.
                    _currentCommand = remoteCommandResponse;
                    FailCurrentCommandAndGetNextCommandToExecute();
                }

                Logger.Debug("<< RunPassiveRemoteCommand");
            }
            catch (Exception exception)
            {
                Logger.Error("Error while executing command in Passive Maintenance.", exception);
                IsPassiveMaintenanceSessionInProgress = false;
                // Rethrown so that QueryAndExecutePassiveRemoteCommands returns
                // PassiveMaintenanceScanFailed. When reached from the status callback, that
                // method's catch handles it instead.
                throw;
            }

        }

        /// <summary>
        /// Reports the current command as Fail, with no scan result, through the normal callback,
        /// which then fetches and runs the next command. Repeated failures therefore nest these
        /// calls.
        /// </summary>
        private void FailCurrentCommandAndGetNextCommandToExecute()
        {
            UpdateCommandRunStatusAndGetNextCommandToExecute(RemoteCommandWorkflowExecutionStatusEnum.Fail, null);
        }

        private bool CanExecutePassiveRemoteCommand(RemoteCommandResponse remoteCommandResponse)
        {
            var currentEpochTime = GetCurrentEpochTime();

            // A command whose Timestamp is earlier than now has expired; an equal timestamp still
            // runs. Example: timestamp 1000 at current time 1001 is refused.
            if (remoteCommandResponse.Command.Timestamp < currentEpochTime)
            {
                Logger.Info($"Command with ID {remoteCommandResponse.Command.UniqueId.ToString()} is expired");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Executes the post tech direct session completion changes.
        /// </summary>
        private void ExecutePostSessionCompletionChanges()
        {
            Logger.Debug(">> ExecutePostSessionCompletionChanges");

            // The upload runs before the flag is cleared. If it throws, the flag stays set until
            // the calling method's catch clears it.
            this.SupportAssistCommercialProcessor.UploadSoftwareActivityFiles();
            IsPassiveMaintenanceSessionInProgress = false;
        }

        /// <summary>
        /// Sends the command status to tech direct and get next command.
        /// </summary>
        /// <param name="requestCriteria">The request criteria.</param>
        private RemoteCommandResponse SendCommandStatusToTechDirectAndGetNextCommand(RemoteCommandStatus requestCriteria)
        {
            RemoteCommandResponse remoteCommandResponse = null;

            // Without a network connection the status is not sent and null is returned, which
            // closes the session.
            if (Communication.IsNetworkConnectionAvailable())
            {
                remoteCommandResponse = SendCommandRunStatusToTechDirectService(requestCriteria);
                // An invalid reply counts as no next command.
                remoteCommandResponse = IsValidRemoteCommand(remoteCommandResponse) ? remoteCommandResponse : null;
            }
            else
            {
                Logger.Warn($"Network Connection Not Available to send command {_currentCommand.Command.UniqueId} execution status to SATD.");
            }

            return remoteCommandResponse;
        }

        /// <summary>
        /// Executes the command and close session.
        /// </summary>
        /// <param name="commandResponse">The command response.</param>
        private void ExecuteCommandAndCloseSession(RemoteCommandResponse commandResponse)
        {
            // Case details are cleaned up whether or not another command follows.
            CleanUpCaseDetails();

            // This validity check decides between running the next command and closing the
            // session.
            RemoteCommandResponse remoteCommand = IsValidRemoteCommand(commandResponse) ? commandResponse : null;

            if (null != remoteCommand)
            {
                Logger.Info($"Command {remoteCommand?.Command.Name}, Id {remoteCommand?.Command.UniqueId} is found for execution");

                this.RunPassiveRemoteCommand(commandResponse);
            }
            else
            {
                ExecutePostSessionCompletionChanges();
            }
        }

        #endregion
    }
}
