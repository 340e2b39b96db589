// Contracts of the TechDirect remote-command execution (active troubleshoot sessions, passive
// maintenance sessions, their pop-ups and the broadcast of pending commands), implemented in
// RemoteCommandExecution/ and used by the handlers (039).
namespace Torritix.Services.SupportAssist.SupportAssistInfrastructure.RemoteCommandExecution
{
    using Torritix.Services.SupportAssist.DomainModel;
    using Torritix.Services.SupportAssist.UtilityFiles;

    public interface IActiveRemoteCommandProcessor
    {
        bool IsActiveTroubleshootSessionInProgress { get; set; }

        bool IsPostSessionPollRequired { get; set; }

        RemoteCommandExecutionStatus QueryAndExecuteActiveRemoteCommands();

        void UpdateCommandRunStatusAndGetNextCommandToExecute(RemoteCommandWorkflowExecutionStatusEnum status, ScanResult scanResult, bool isCommandExecutionSkipped = false);

        ActiveTroubleshootSessionStatus GetActiveRemoteSessionRunStatus();
    }

    public interface IPassiveRemoteCommandProcessor
    {
        bool IsPassiveMaintenanceSessionInProgress { get; set; }

        bool IsPassiveRetrySession { get; set; }

        RemoteCommandExecutionStatus QueryAndExecutePassiveRemoteCommands();

        void UpdateCommandRunStatusAndGetNextCommandToExecute(RemoteCommandWorkflowExecutionStatusEnum status, ScanResult scanResult);

        bool IsValidPassiveSession();
    }

    public interface IPassiveMaintenanceScanManager
    {
        void ValidateAndOpenPassiveMaintenancePopup();

        void RunPassiveMaintenanceScan();

        void RetryPassiveDriverScan();

        void ResetPassiveMaintenanceScanDeferralCount();

        int GetPassiveMaintenanceScanRemainingDeferralCount();

        void DeferPassiveMaintenanceScan();
    }

    public interface IPassiveDriverScanNotificationManager
    {
        string GetLastExecutedDriverScanNotificationStatus();

        bool IsPassiveDriverScanRetryAllowed(string commandName, RemoteCommandWorkflowExecutionStatusEnum status);

        void LaunchPassiveDriverScanNotification();

        void DeferPassiveDriverScanNotification();

        void IncrementRetryPassiveDriverScanCount();
    }

    public interface ISreProcessStatusChecker
    {
        bool IsSreProcessShutDown();
    }

    public interface ISupportAssistBroadCastListener
    {
        bool VerifyServiceTags(string serviceTagEncryptedString);

        void UpdateTimeStamp();

        void ListenerPort();
    }

    public interface ISupportAssistBroadCastPublisher
    {
        void CheckForPassiveRemoteCommands();

        void SendMessage(string message);

        void CheckMessages();
    }

    /// <summary>
    /// Entry point of the remote commands for the handlers: starts a session of the given mode,
    /// passes the outcome of the running command on to the session that runs it, and tells whether
    /// a session is running.
    /// </summary>
    public interface ISupportAssistRemoteCommandProcessor
    {
        void ProcessSupportAssistTechDirectRemoteCommands(RemoteCommandExecutionModeEnum mode);

        void NotifyCurrentRemoteCommandExecutionStatus(RemoteCommandWorkflowExecutionStatusEnum status, ScanResult scanResult = null);

        void RestartSystem();

        bool IsPassiveRetrySession();

        bool IsActiveOrPassiveRemoteSessionInProgress();
    }
}

namespace Torritix.Services.SupportAssist.SupportAssistInfrastructure.RemoteCommandExecution
{
    /// <summary>
    /// What the passive driver-scan pop-up asks the user for (the UI, 041, shows it by these names).
    /// </summary>
    public enum PassiveDriverScanNotificationType
    {
        AcPowerRequired,
        RebootRequired,
        RetryRequired
    }
}
