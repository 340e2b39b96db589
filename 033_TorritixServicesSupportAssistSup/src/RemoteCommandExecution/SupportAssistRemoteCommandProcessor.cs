/*
 * Dispatches TechDirect remote-command work to two injected processors, one for active
 * troubleshoot sessions and one for passive maintenance sessions. Their session-in-progress flags
 * decide where a command's outcome goes. A session is started through
 * ProcessSupportAssistTechDirectRemoteCommands, and each later outcome is routed by
 * NotifyCurrentRemoteCommandExecutionStatus to whichever session is running.
 */
namespace Torritix.Services.SupportAssist.SupportAssistAgentCore.RemoteCommandExecution
{
    using DomainModel;
    using DriverManager;
    using Logger;
    using SupportAssistInfrastructure.RemoteCommandExecution;
    using Unity;
    using UtilityFiles;

    /// <summary>
    /// The handlers' way into the remote commands: starts the session of a mode, hands the outcome of the
    /// running command to the session that runs it, and restarts the system when a command needs it.
    /// </summary>
    public class SupportAssistRemoteCommandProcessor : ISupportAssistRemoteCommandProcessor
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(SupportAssistRemoteCommandProcessor), string.Empty);

        [Dependency]
        public IActiveRemoteCommandProcessor ActiveRemoteCommandProcessor { get; set; }

        [Dependency]
        public IPassiveRemoteCommandProcessor PassiveRemoteCommandProcessor { get; set; }

        [Dependency]
        public IDriverManager DriverManager { get; set; }

        public void ProcessSupportAssistTechDirectRemoteCommands(RemoteCommandExecutionModeEnum mode)
        {
            // Any mode other than Passive, not just Active, starts the active session. The
            // returned status is only logged; nothing is handed back to the caller.
            RemoteCommandExecutionStatus status = mode == RemoteCommandExecutionModeEnum.Passive
                ? PassiveRemoteCommandProcessor.QueryAndExecutePassiveRemoteCommands()
                : ActiveRemoteCommandProcessor.QueryAndExecuteActiveRemoteCommands();
            Logger.Info($"{mode} remote command session: {status}");
        }

        public void NotifyCurrentRemoteCommandExecutionStatus(RemoteCommandWorkflowExecutionStatusEnum status, ScanResult scanResult = null)
        {
            // The active session is checked first, so if both flags are set, only the active
            // processor receives the status. With neither flag set, the status and scan result are
            // discarded after logging.
            if (ActiveRemoteCommandProcessor.IsActiveTroubleshootSessionInProgress)
            {
                ActiveRemoteCommandProcessor.UpdateCommandRunStatusAndGetNextCommandToExecute(status, scanResult);
            }
            else if (PassiveRemoteCommandProcessor.IsPassiveMaintenanceSessionInProgress)
            {
                PassiveRemoteCommandProcessor.UpdateCommandRunStatusAndGetNextCommandToExecute(status, scanResult);
            }
            else
            {
                Logger.Info("No remote command session runs; status " + status + " dropped");
            }
        }

        public void RestartSystem()
        {
            DriverManager.RestartSystem(true);
        }

        public bool IsPassiveRetrySession()
        {
            return PassiveRemoteCommandProcessor.IsPassiveRetrySession;
        }

        public bool IsActiveOrPassiveRemoteSessionInProgress()
        {
            // Reads the same two flags that NotifyCurrentRemoteCommandExecutionStatus uses for
            // routing, so true here means a status sent now would reach a processor.
            return ActiveRemoteCommandProcessor.IsActiveTroubleshootSessionInProgress || PassiveRemoteCommandProcessor.IsPassiveMaintenanceSessionInProgress;
        }
    }
}
