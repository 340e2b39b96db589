/*
 * Runs one active remote troubleshooting session at a time: it checks whether a session may start,
 * fetches queued remote commands, launches each one as a diagnostic run, and reports each result
 * to get the next command. QueryAndExecuteActiveRemoteCommands starts the session, and when
 * nothing is queued a timer polls every 10 seconds for up to five minutes. Each command's outcome
 * comes in through UpdateCommandRunStatusAndGetNextCommandToExecute, which records it, sends it
 * on, and then either runs the returned command or ends the session, sometimes after a second
 * polling window. Most fields are static, so every instance shares the current command, the
 * recorded results, the reported status, the timer and the counter of sessions that found nothing.
 * Timer callbacks change that state from thread-pool threads.
 */
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.Persistence.IoTEntities;
using Torritix.Services.SupportAssist.UtilityFiles;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Timers;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure.RemoteCommandExecution;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore.RemoteCommandExecution
{
    public class ActiveRemoteCommandProcessor : RemoteCommandExecutionBase, IActiveRemoteCommandProcessor

    {
        #region Private field

        private static readonly ILogger Logger = LogManager.GetLogger(typeof(ActiveRemoteCommandProcessor), "");
        /// <summary>
        /// Replaced by a new instance on each StartTimer call. Used for both the initial polling
        /// window and the post-session polling window.
        /// </summary>
        private static Timer _activeRemoteCommandTimer;
        /// <summary>
        /// Milliseconds of polling counted so far in the current window. It is reset to 0 whenever
        /// a window starts.
        /// </summary>
        private static int _totalElapsedTime;
        /// <summary>
        /// The two values set the polling budget: 300000 / 10000 gives 30 polls before a window
        /// closes.
        /// </summary>
        private int timerTotalTime = 300000;
        private readonly int timerInterval = 10000;
        /// <summary>
        /// The command now being run. It must be set before any failure path calls the
        /// status-update method, because that method rejects a null command.
        /// </summary>
        private static RemoteCommandResponse _currentCommand;
        /// <summary>
        /// Keyed by upper-cased command name, with the last reported status for each name.
        /// </summary>
        private static Dictionary<string, RemoteCommandWorkflowExecutionStatusEnum> _executedCommands;
        /// <summary>
        /// The session status reported by GetActiveRemoteSessionRunStatus and returned by
        /// QueryAndExecuteActiveRemoteCommands.
        /// </summary>
        private static RemoteCommandExecutionStatus _commandExecutionStatus;
        /// <summary>
        /// Measures the window for the repeated-empty-session lockout. It is created when the
        /// counter first becomes 1.
        /// </summary>
        private static Stopwatch _stopWatch;
        private static int _unsuccessfulAttemptsCount;
        /// <summary>
        /// When true, the end of a polling window finalises the session instead of counting an
        /// empty session.
        /// </summary>
        private bool _isPostSessionPollInProgress;
        #endregion

        #region Public Properties
        /// <summary>
        /// Lazily creates the shared dictionary, so reads never see null even before the first
        /// session.
        /// </summary>
        private Dictionary<string, RemoteCommandWorkflowExecutionStatusEnum> ExecutedRemoteCommands
        {
            get
            {
                if (_executedCommands == null)
                {
                    _executedCommands = new Dictionary<string, RemoteCommandWorkflowExecutionStatusEnum>();
                }
                return _executedCommands;
            }
            set => _executedCommands = value;
        }

        /// <summary>
        /// Set when a session starts and cleared by ResetSession. While it is true, new session
        /// requests are rejected as SessionAlreadyInProgress.
        /// </summary>
        public bool IsActiveTroubleshootSessionInProgress { get; set; }
        /// <summary>
        /// Not set anywhere in this class. It is read only when the command chain ends, to choose
        /// between post-session polling and immediate finalisation.
        /// </summary>
        public bool IsPostSessionPollRequired { get; set; }

        internal override RemoteCommandExecutionModeEnum CurrentCommandExecutionMode =>
            RemoteCommandExecutionModeEnum.Active;

        /// <summary>
        /// Every assignment runs the stopwatch handler. That includes the ++ on an empty session
        /// and the reset to 0 when a command is found.
        /// </summary>
        public static int UnsuccessfulAttemptsCount
        {
            get => _unsuccessfulAttemptsCount;
            set
            {
                _unsuccessfulAttemptsCount = value;
                HandleUnsuccessfulAttemptsCountChange();
            }
        }
        #endregion

        #region Public Method
        /// <summary>
        /// Returns at once after starting either polling or the first command. The status it
        /// returns is ProcessingInProgress while polling and CommandFound or a later value when a
        /// command ran synchronously.
        /// </summary>
        public RemoteCommandExecutionStatus QueryAndExecuteActiveRemoteCommands()
        {
            try
            {
                Logger.Info(">> QueryAndExecuteActiveRemoteCommands");
                // A true result means the request is rejected. The status explaining why is passed
                // on and returned, and no session state is set up.
                if (RunPreActiveTroubleshootSessionValidations(out RemoteCommandExecutionStatus validationStatus))
                {
                    SendErrorCodeToTechDirectFirstCommand(validationStatus);
                    return validationStatus;
                }

                WriteInfoEventLog($"Active Troubleshoot Session Initiated");
                // Must run before the first command is fetched, so that the in-progress flag
                // blocks parallel requests and stale driver flags are gone.
                InitializeActiveTroubleshootSession();

                var queuedCommand = GetRemoteCommandToExecute(RemoteCommandExecutionModeEnum.Active);
                if (queuedCommand == null)
                {
                    Logger.Info(@"No Remote Command found. System will keep checking for any commands for every 10 seconds for next 5 minutes.");
                    // The 10-second polling carries on in the background on the timer, so this
                    // call returns while the session is still open.
                    StartTimer();
                }
                else
                {
                    // Set before running, so a command that finishes or fails synchronously can
                    // replace it with a later status.
                    _commandExecutionStatus = RemoteCommandExecutionStatus.CommandFound;
                    RunRemoteCommand(queuedCommand);
                }
                Logger.Info("<< QueryAndExecuteActiveRemoteCommands");
                return _commandExecutionStatus;
            }
            catch (Exception ex)
            {
                Logger.Error("Error while processing TD Active Remote Commands.", ex);
                // Clears the in-progress flag before rethrowing, so a later request is not refused
                // as SessionAlreadyInProgress.
                ResetSession();
                throw;
            }
        }

        /// <summary>
        /// Deletes the reboot and AC-power flags from any earlier session. Otherwise
        /// CalculateActiveSessionStatus could report a reboot requirement that belongs to that
        /// session.
        /// </summary>
        private void InitializeActiveTroubleshootSession()
        {
            IsActiveTroubleshootSessionInProgress = true;
            _isPostSessionPollInProgress = false;
            DeletePreviousActiveSessionDriverExecutionSettings();
            _commandExecutionStatus = RemoteCommandExecutionStatus.ProcessingInProgress;
            PopulateServiceTag();
            ValidateAndSaveRefreshToken();
        }

        /// <summary>
        /// Entry point for each command's outcome. It records the outcome, updates the driver
        /// flags, reports to the service, and then either runs the returned command or ends the
        /// session. Failure paths in RunRemoteCommand call it directly, so a run of failing
        /// commands recurses one level per command.
        /// </summary>
        public void UpdateCommandRunStatusAndGetNextCommandToExecute(RemoteCommandWorkflowExecutionStatusEnum status, ScanResult scanResult, bool isCommandExecutionSkipped = false)
        {
            try
            {
                // Both guards only set AtleastOneCommandFailed and return. They do not reset the
                // session or stop a timer.
                if (_currentCommand?.Command == null)
                {
                    Logger.Error("Current command is Null in the Active Session. Command status update callback method cannot be executed.");
                    _commandExecutionStatus = RemoteCommandExecutionStatus.AtleastOneCommandFailed;
                    return;
                }
                if (!IsActiveTroubleshootSessionInProgress)
                {
                    Logger.Error("Not a valid Active Session. Command status update callback method cannot be executed.");
                    _commandExecutionStatus = RemoteCommandExecutionStatus.AtleastOneCommandFailed;
                    return;
                }

                var command = _currentCommand.Command;
                Logger.Info($"Command {command.UniqueId} execution is completed with status {status}");

                // Runs before the service call, so the outcome is already recorded even if
                // reporting fails or no next command comes back.
                AddExecutedCommandsToDictionary(status, isCommandExecutionSkipped, command);

                CalculateDriverInstallationStatus();

                RemoteCommandStatus requestCriteria = GetRemoteCommandStatusUpdateRequestCriteria(command, status, scanResult);
                var nextCommand = UpdateCommandStatusAndGetNextCommand(requestCriteria, command);
                // A returned command that fails IsValidRemoteCommand is treated like no command,
                // and the session moves on to its closing steps.
                nextCommand = IsValidRemoteCommand(nextCommand) ? nextCommand : null;

                CleanUpCaseDetails();

                if (nextCommand != null)
                {
                    Logger.Info($"Command {nextCommand.Command.Name}, Id {nextCommand.Command.UniqueId} is found for execution");
                    RunRemoteCommand(nextCommand);
                }
                else
                {
                    PerformPostPollingSessionChecksAndEndActiveSession();
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed here. The caller gets no error, and session
                // state stays as it was at the point of failure.
                Logger.Error("Error in UpdateCommandRunStatusAndGetNextCommandToExecute method.", ex);
            }
        }

        public ActiveTroubleshootSessionStatus GetActiveRemoteSessionRunStatus()
        {
            // StatusCode is the enum's numeric value and RemoteCommandExecutionStatus is its name,
            // both taken from the shared status.
            return new ActiveTroubleshootSessionStatus
            {
                StatusCode = (int)_commandExecutionStatus,
                RemoteCommandExecutionStatus = _commandExecutionStatus.ToString()
            };
        }
        #endregion

        #region Private Method
        private void StartTimer()
        {
            // AutoReset makes the timer fire every 10 seconds until StopTimer. Resetting the
            // elapsed count gives each window its full five minutes.
            _activeRemoteCommandTimer = new Timer(timerInterval);
            _activeRemoteCommandTimer.Elapsed += OnTimerElapsedEvent;
            _activeRemoteCommandTimer.AutoReset = true;
            _activeRemoteCommandTimer.Enabled = true;
            _totalElapsedTime = 0;
            Logger.Debug("Timer Started.");
        }

        private void StopTimer()
        {
            // Returns when no timer has been created yet, for example when a command was found on
            // the first query.
            if (_activeRemoteCommandTimer == null)
            {
                return;
            }

            _activeRemoteCommandTimer.AutoReset = false;
            _activeRemoteCommandTimer.Enabled = false;
            _activeRemoteCommandTimer.Stop();
            _activeRemoteCommandTimer.Dispose();
            Logger.Debug("Timer Stopped.");
        }

        private void OnTimerElapsedEvent(object source, ElapsedEventArgs e)
        {
            try
            {
                // The check comes before the increment. Ticks 1 to 30 poll and raise the count
                // from 0 to 300000, and tick 31 finds 300000 >= 300000 and closes the window about
                // 310 seconds after the start.
                if (_totalElapsedTime >= timerTotalTime)
                {
                    Logger.Info("No Remote Commands found for execution and session is Closed.");

                    // A post-session window closing does not count as an empty session. It
                    // finalises the results gathered so far instead.
                    if (_isPostSessionPollInProgress)
                    {
                        StopTimer();
                        ExecutePostSessionCompletionChanges();
                    }
                    else
                    {
                        // Only a first window that ends with no command raises the counter, which
                        // can lead to the one-hour lockout checked during validation.
                        UnsuccessfulAttemptsCount++;
                        ResetSession();
                        StopTimer();
                        // Set after ResetSession, which leaves the status alone, so this final
                        // value stays readable after the session ends.
                        _commandExecutionStatus = RemoteCommandExecutionStatus.NoRemoteCommandsFoundForExecution;
                    }
                    return;
                }

                _totalElapsedTime += timerInterval;

                var remoteCommand = GetRemoteCommandToExecute(RemoteCommandExecutionModeEnum.Active);

                if (remoteCommand != null)
                {
                    _commandExecutionStatus = RemoteCommandExecutionStatus.CommandFound;
                    // RunRemoteCommand stops this timer, so polling ends once a command is found.
                    RunRemoteCommand(remoteCommand);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error in OnTimerElapsedEvent method.", ex);
                // Ends the session and stops the timer, so a poll that throws is not repeated
                // every 10 seconds.
                ResetSession();
                StopTimer();
            }
        }

        /// <summary>
        /// Leaves the reported status, the timer and the failure counter unchanged. Callers that
        /// need those changed handle them separately.
        /// </summary>
        private void ResetSession()
        {
            IsActiveTroubleshootSessionInProgress = false;
            _currentCommand = null;
            ExecutedRemoteCommands = new Dictionary<string, RemoteCommandWorkflowExecutionStatusEnum>();
        }

        private bool RunPreActiveTroubleshootSessionValidations(
            out RemoteCommandExecutionStatus remoteCommandExecutionStatusEnum)
        {
            UpdateWarranty();

            if (!IsTechDirectRemoteCommandExecutionAvailableForEntitlement())
            {
                Logger.Warn("Tech Direct Remote Commands Execution is not enabled for the current entitlement.");
                remoteCommandExecutionStatusEnum = _commandExecutionStatus =
                    RemoteCommandExecutionStatus.TechDirectRemoteCommandsExecutionIsDisabled;
                return true;
            }

            // This rejection and the ones for auto-upgrade, critical alerts and a busy system set
            // only the out value. They leave the shared status of any running session unchanged.
            if (IsActiveTroubleshootSessionInProgress)
            {
                Logger.Warn("Active Troubleshoot session is already running.");
                remoteCommandExecutionStatusEnum = RemoteCommandExecutionStatus.SessionAlreadyInProgress;
                return true;
            }

            if (SupportAssistProcessor.IsAutoUpgradeInProgress())
            {
                Logger.Warn("Auto Upgrade Is InProgress.");
                remoteCommandExecutionStatusEnum = RemoteCommandExecutionStatus.SessionAlreadyInProgress;
                return true;
            }

            if (!SupportAssistCommercialProcessor.IsSytemReadyForTDExecution(RemoteCommandExecutionModeEnum.Active, out string systemBusyMessage))
            {
                // Exact, case-sensitive match. When critical alerts are the only reason for being
                // busy, a case is created, and the session goes ahead only if no critical alerts
                // remain afterwards. A null alert list counts as none.
                if (systemBusyMessage.Equals("Critical alerts present on the box"))
                {
                    caseDetails = SupportAssistAlertProcessor.CreateCase(out _, false);

                    if (DataAccess.GetCriticalAlerts()?.Any() == true)
                    {
                        Logger.Warn("Case creation failed for critical alerts and Active Troubleshoot can not be initiated. Please try again later.");
                        remoteCommandExecutionStatusEnum = RemoteCommandExecutionStatus.SystemBusy;
                        return true;
                    }
                }
                else
                {
                    Logger.Warn("System is Busy and Active Troubleshoot can not be initiated. Please try again later." + systemBusyMessage);
                    remoteCommandExecutionStatusEnum = RemoteCommandExecutionStatus.NoRemoteCommandsFoundForExecution;
                    return true;
                }
            }

            //Number of continuous unsuccessful Active Troubleshoot sessions in a row
            var warningThreshould = 3;

            //Expiry time is 1 hour
            int expirardTimeForStopWatch = 1 * 60;

            // A null stopwatch makes the lifted comparison false, so there is no lockout. Example:
            // counter at 3 and stopwatch at 25 minutes gives a block for about 35 more minutes; a
            // reading of 61 minutes lets the session start.
            if (UnsuccessfulAttemptsCount >= warningThreshould && _stopWatch?.Elapsed.TotalMinutes < expirardTimeForStopWatch)
            {
                Logger.Warn($"No Remote Command found in three continuous Active Troubleshoot Sessions in 20 minutes. No session allowed for one hour.");
                _commandExecutionStatus = remoteCommandExecutionStatusEnum = RemoteCommandExecutionStatus.NoRemoteCommandsFoundForExecution;
                return true;
            }

            if (!Communication.IsNetworkConnectionAvailable())
            {
                Logger.Warn("Network Connection Not Available to get Remote Commands.");
                _commandExecutionStatus = remoteCommandExecutionStatusEnum = RemoteCommandExecutionStatus.NoRemoteCommandsFoundForExecution;
                return true;
            }
            remoteCommandExecutionStatusEnum = RemoteCommandExecutionStatus.ProcessingInProgress;
            return false;
        }
        private void RunRemoteCommand(RemoteCommandResponse remoteCommandResponse)
        {
            try
            {
                if (remoteCommandResponse == null)
                {
                    return;
                }
                // Finding any command clears the empty-session counter, and through its setter
                // stops and clears the lockout stopwatch.
                UnsuccessfulAttemptsCount = 0;
                StopTimer();
                // Cleared before each command, so an AC-power failure flag saved for an earlier
                // driver command does not carry over.
                DataAccess.DeleteAppSettingExtensionValue(EAppExtensionSetting.TechDirectCyberDriverDetectFail);
                _currentCommand = remoteCommandResponse;
                Logger.Info("Command " + remoteCommandResponse.Command?.Name + " found for execution.");
                if (CanExecuteActiveRemoteCommand(remoteCommandResponse))
                {
                    var optimizationTypeByCommand = GetOptimizationTypeByCommand(remoteCommandResponse.Command?.Name);

                    if (optimizationTypeByCommand != null)
                    {
                        try
                        {
                            if (!DoesCommandNeedSreProcess(remoteCommandResponse.Command?.Name) || SreProcessStatusChecker.IsSreProcessShutDown())
                            {
                                WriteInfoEventLog($"Remote Scan initiated in Active Troubleshoot Session: {remoteCommandResponse.Command?.Name}");
                                // No status is recorded on this path. The session moves on only
                                // when UpdateCommandRunStatusAndGetNextCommandToExecute is next
                                // called.
                                SupportAssistCommercialProcessor.RunTechDirectDiagnostics((EOptimizationType)optimizationTypeByCommand, RemoteCommandExecutionModeEnum.Active, remoteCommandResponse.Command?.Data);
                            }
                            else
                            {
                                Logger.Error($"SRE is not shutdown properly. Unable to continue with Command {_currentCommand?.Command?.UniqueId} execution.");
                                FailCurrentCommandAndGetNextCommandToExecute();
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Error($"Error while executing {optimizationTypeByCommand} Command.", ex);
                            FailCurrentCommandAndGetNextCommandToExecute();
                        }
                    }
                    else
                    {
                        Logger.Error($"optimizationTypeByCommand is NULL for Command {_currentCommand?.Command?.UniqueId} ");
                        FailCurrentCommandAndGetNextCommandToExecute();
                    }
                }
                else
                {
                    Logger.Error($"Validation failed for Command {_currentCommand?.Command?.UniqueId} ");
                    // Marked as skipped, so the service still gets Fail, but the command is left
                    // out of the recorded results used for the final status.
                    FailCurrentCommandAndGetNextCommandToExecute(true);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error in QueryAndRunCommand method.", ex);
                // Only resets the session. The timer was already stopped near the start of this
                // method.
                ResetSession();
            }
        }

        private void FailCurrentCommandAndGetNextCommandToExecute(bool isCommandExecutionSkipped = false)
        {
            // Passes no scan result, because no diagnostic produced one.
            UpdateCommandRunStatusAndGetNextCommandToExecute(RemoteCommandWorkflowExecutionStatusEnum.Fail, null, isCommandExecutionSkipped);
        }
        private bool CanExecuteActiveRemoteCommand(RemoteCommandResponse remoteCommandResponse)
        {
            var currentEpocTime = GetCurrentEpochTime();

            // A timestamp earlier than the current epoch time, in the same units, means expired.
            // Example: now 1000 and timestamp 999 is rejected, while a timestamp of 1000 is still
            // allowed.
            if (remoteCommandResponse.Command.Timestamp < currentEpocTime)
            {
                Logger.Warn("Command with ID " + remoteCommandResponse.Command.UniqueId + " is expired.");
                return false;
            }
            return true;
        }

        private bool IsAppSettingExtensionValueIsTrue(string value)
        {
            // Null gives null and then false. "true" or "TRUE" gives true, and any other text
            // gives false.
            bool? isTrue = value?.Equals("TRUE", StringComparison.OrdinalIgnoreCase);
            return isTrue.GetValueOrDefault();
        }

        private void ExecutePostSessionCompletionChanges()
        {
            SupportAssistCommercialProcessor.UploadSoftwareActivityFiles();

            // Keys were stored upper-cased, so these lookups match only when the constants are
            // upper-case themselves.
            if (ExecutedRemoteCommands.ContainsKey(DriverFixCommand) || ExecutedRemoteCommands.ContainsKey(DriverScanCommand))
            {
                SupportAssistProcessor.UploadClickFeedLogFile(true);
            }

            // Must run before ResetSession, which replaces the dictionary it reads.
            CalculateActiveSessionStatus();
            ResetSession();
            Logger.Info("Active Troubleshoot Session is Closed.");
        }

        private void CalculateActiveSessionStatus()
        {
            // An empty dictionary has no Fail or Skip entry, so a session whose only command was
            // skipped as expired ends as successful. It also overwrites any AC-power status set
            // earlier.
            if (ExecutedRemoteCommands.Any(x => x.Value == RemoteCommandWorkflowExecutionStatusEnum.Fail || x.Value == RemoteCommandWorkflowExecutionStatusEnum.Skip))
            {
                _commandExecutionStatus = RemoteCommandExecutionStatus.AtleastOneCommandFailed;
            }
            else
            {
                string rebootRequired = DataAccess.GetAppSettingExtensionValue(EAppExtensionSetting.TechDirectRebootRequiredAfterDriverInstall);
                _commandExecutionStatus = IsAppSettingExtensionValueIsTrue(rebootRequired)
                    ? RemoteCommandExecutionStatus.CommandsExecutedSuccessfullyWithRebootRequiredStatusChange
                    : RemoteCommandExecutionStatus.CommandsExecutedSuccessfully;
            }
            // Removed in every branch, so the next session starts without a reboot requirement.
            DataAccess.DeleteAppSettingExtensionValue(EAppExtensionSetting.TechDirectRebootRequiredAfterDriverInstall);
        }

        private void CalculateDriverInstallationStatus()
        {
            Logger.Debug(">> CalculateDriverInstallationStatus");
            // Works only for the driver scan and driver fix commands, matched by exact,
            // case-sensitive name. All other commands return without touching the flags.
            if (_currentCommand?.Command?.Name == null || !_currentCommand.Command.Name.Equals(DriverScanCommand) && !_currentCommand.Command.Name.Equals(DriverFixCommand))
            {
                return;
            }

            var lastExecutedStatus = PassiveDriverScanNotificationManager.GetLastExecutedDriverScanNotificationStatus();
            if (lastExecutedStatus != null)
            {
                // Case-sensitive switch, and any other status value is ignored. The reboot flag
                // saved here is read later by CalculateActiveSessionStatus.
                switch (lastExecutedStatus)
                {
                    case "AcPowerRequired":
                        Logger.Info("AcPowerRequired in current Active Session");
                        DataAccess.SaveAppSettingExtensionValue(EAppExtensionSetting.TechDirectCyberDriverDetectFail, "TRUE", false);

                        _commandExecutionStatus = RemoteCommandExecutionStatus.CommandsExecutedSuccessfullyWithFailedDriversDueToAcAdapterStatus;
                        break;

                    case "RebootRequired":
                        Logger.Info("RebootRequired in current Active Session");
                        DataAccess.SaveAppSettingExtensionValue(EAppExtensionSetting.TechDirectRebootRequiredAfterDriverInstall, "TRUE", false);
                        break;
                }
            }
            Logger.Debug("<< CalculateDriverInstallationStatus");
        }

        private void AddExecutedCommandsToDictionary(RemoteCommandWorkflowExecutionStatusEnum status,
            bool isCommandExecutionSkipped, RemoteCommand currentCommand)
        {
            if (!isCommandExecutionSkipped)
            {
                // Skipped commands are not added. When a name repeats, the later status replaces
                // the earlier one, for example Fail followed by a second run's status.
                if (!ExecutedRemoteCommands.ContainsKey(currentCommand.Name.ToUpper()))
                {
                    ExecutedRemoteCommands.Add(currentCommand.Name.ToUpper(), status);
                }
                else
                {
                    ExecutedRemoteCommands[currentCommand.Name.ToUpper()] = status;
                }
            }
        }

        /// <summary>
        /// Stopwatch rules: a count of 0 stops and clears it, and the first failure starts a new
        /// one. At 3 or more failures it restarts only when those failures came within 20 minutes.
        /// Otherwise it keeps running, so a slow run of three or more failures remains blocked
        /// until the hour has passed.
        /// </summary>
        private static void HandleUnsuccessfulAttemptsCountChange()
        {
            switch (_unsuccessfulAttemptsCount)
            {
                case 0:
                    _stopWatch?.Stop();
                    _stopWatch?.Reset();
                    break;
                case 1:
                    _stopWatch = new Stopwatch();
                    _stopWatch.Restart();
                    break;
            }

            if (_unsuccessfulAttemptsCount >= 3 && _stopWatch != null)
            {
                // Example: failures at 0, 8 and 15 minutes give an elapsed time of 15, which is
                // within 20, so the stopwatch restarts and the hour runs from the third failure.
                // With the third failure at minute 25 there is no restart, and the block lasts
                // until minute 60.
                if (_stopWatch.Elapsed.TotalMinutes <= 20)
                {
                    _stopWatch.Restart();
                }
            }
        }
        private RemoteCommandResponse UpdateCommandStatusAndGetNextCommand(RemoteCommandStatus requestCriteria, RemoteCommand currentCommand)
        {
            // Without a network the status is not reported and null comes back, so the caller ends
            // the session.
            if (Communication.IsNetworkConnectionAvailable())
            {
                return SendCommandRunStatusToTechDirectService(requestCriteria);
            }

            Logger.Error($"Network Connection Not Available to send command {currentCommand.UniqueId} execution status to SATD");
            return null;
        }

        /// <summary>
        /// The disclaimer check below runs before the session is closed or post-session polling
        /// starts, so the forced failure is counted when the final session status is calculated.
        /// </summary>
        private void PerformPostPollingSessionChecksAndEndActiveSession()
        {
            //Force Fail and include in disclaimer notification when there is still update waiting to be processed. 
            if (ExecutedRemoteCommands.ContainsKey(DriverFixCommand))
            {
                // Clears the AC-power flag as soon as a driver fix has run. The forced-failure
                // check below compares without regard to case, unlike the switch in
                // CalculateDriverInstallationStatus.
                DataAccess.DeleteAppSettingExtensionValue(EAppExtensionSetting.TechDirectCyberDriverDetectFail);

                var lastExecutedStatus = PassiveDriverScanNotificationManager.GetLastExecutedDriverScanNotificationStatus();
                if (!string.IsNullOrEmpty(lastExecutedStatus) &&
                    (lastExecutedStatus.Equals("AcPowerRequired", StringComparison.OrdinalIgnoreCase) ||
                    lastExecutedStatus.Equals("RetryRequired", StringComparison.OrdinalIgnoreCase)))
                {
                    // Marks the driver fix as failed so that CalculateActiveSessionStatus, when
                    // the session ends, reports AtleastOneCommandFailed.
                    ExecutedRemoteCommands[DriverFixCommand] = RemoteCommandWorkflowExecutionStatusEnum.Fail;
                }
            }

            // Post-session polling reuses the same timer and keeps the in-progress flag set. New
            // session requests are therefore rejected until that window closes.
            if (IsPostSessionPollRequired)
            {
                _isPostSessionPollInProgress = true;
                _commandExecutionStatus = RemoteCommandExecutionStatus.PostSessionPollingInProgress;
                _totalElapsedTime = 0;
                StartTimer();
            }
            else
            {
                // Without post-session polling the session is finalised at once: uploads run, the
                // final status is worked out and the session is reset.
                ExecutePostSessionCompletionChanges();
            }
        }

        private void DeletePreviousActiveSessionDriverExecutionSettings()
        {
            // Clears both driver flags from any earlier session before a new one starts.
            DataAccess.DeleteAppSettingExtensionValue(EAppExtensionSetting.TechDirectCyberDriverDetectFail);
            DataAccess.DeleteAppSettingExtensionValue(EAppExtensionSetting.TechDirectRebootRequiredAfterDriverInstall);
        }
        #endregion
    }
}
