using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using System.Linq;

namespace Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities
{
    /// <summary>
    /// Every member is a static auto-property with no initializer, so each one stays null until
    /// some other code assigns it. Reading Command off an unassigned entry throws
    /// NullReferenceException. Because every setter is public, any caller can replace an entry at
    /// runtime, and all later readers see the new mapping.
    /// </summary>
    public static partial class CommandTable
    {
        /// <summary>
        /// Init Message Handler.
        /// </summary>
        public static CommandMapping InitMessageHandler
        {
            // Only Load (CommandTable.Loader.cs) assigns the entries, from the data file, so it
            // has to run before the first lookup.
            get;
            set;
        }
        /// <summary>
        /// Registration Handler.
        /// </summary>
        public static CommandMapping RegistrationHandler
        {
            get;
            set;
        }
        /// <summary>
        /// PCDR EULA Handler.
        /// </summary>
        public static CommandMapping PcdrEulaHandler
        {
            get;
            set;
        }
        /// <summary>
        /// PCDR Lunch Handler.
        /// </summary>
        public static CommandMapping PcdrLunchHandler
        {
            get;
            set;
        }
        /// <summary>
        /// Internet Handler.
        /// </summary>
        public static CommandMapping InternetHandler
        {
            get;
            set;
        }
        /// <summary>
        /// PCDR Proxy Launch Handler.
        /// </summary>
        public static CommandMapping PcdrProxyLaunchHandler
        {
            get;
            set;
        }
        /// <summary>
        /// PCDR Check Up Launch Handler.
        /// </summary>
        public static CommandMapping PcdrCheckUpLaunchHandler
        {
            get;
            set;
        }
        /// <summary>
        /// PCDR Settings Launch Handler.
        /// </summary>
        public static CommandMapping PcdrSettingsLaunchHandler
        {
            get;
            set;
        }
        /// <summary>
        /// My Account Handler.
        /// </summary>
        public static CommandMapping MyAccountHandler
        {
            get;
            set;
        }
        /// <summary>
        /// My Account Validate Handler.
        /// </summary>
        public static CommandMapping MyAccountValidateHandler
        {
            get;
            set;
        }
        /// <summary>
        /// DeRegister Status Handler.
        /// </summary>
        public static CommandMapping DeRegisterStatusHandler
        {
            get;
            set;
        }
        /// <summary>
        /// Settings Handler Update Contact.
        /// </summary>
        public static CommandMapping SettingsHandlerUpdateContact
        {
            get;
            set;
        }
        /// <summary>
        /// View History Handler.
        /// </summary>
        public static CommandMapping ViewHisoryHandler
        {
            get;
            set;
        }
        /// <summary>
        /// History Restore Status Handler.
        /// </summary>
        public static CommandMapping HistoryRestoreStatusHandler
        {
            get;
            set;
        }
       
        /// <summary>
        /// Instance Redirect.
        /// </summary>
        public static CommandMapping InstanceRedirect
        {
            get;
            set;
        }
       
        /// <summary>
        /// Instance Close.
        /// </summary>
        public static CommandMapping InstanceClose
        {
            get;
            set;
        }

        /// <summary>
        /// Hardware Device.
        /// </summary>
        public static CommandMapping HardwareDevice
        {
            get;
            set;
        }

        /// <summary>
        /// ESupport Response
        /// </summary>
        public static CommandMapping ESupportResponse
        {
            get;
            set;
        }
        /// <summary>
        /// GetSystem Image message response from the network/internet 
        /// </summary>
        public static CommandMapping GetSystemImageResponse
        {
            get;
            set;
        }
        /// <summary>
        /// To Get Warranty information
        /// </summary>
        public static CommandMapping GetWarrantyInformation
        {
            get;
            set;
        }
        /// <summary>
        /// Manual Case Send Handler.
        /// </summary>
        public static CommandMapping ManualCaseSendHandler
        {
            get;
            set;
        }
        /// <summary>
        /// Manual Case Show Handler.
        /// </summary>
        public static CommandMapping ManualCaseShowHandler
        {
            get;
            set;
        }
        /// <summary>
        /// Manual Case Create Case Handler.
        /// </summary>
        public static CommandMapping ManualCaseCreateCaseHandler
        {
            get;
            set;
        }
        /// <summary>
        /// Manual Case Create Case Status Handler.
        /// </summary>
        public static CommandMapping ManualCaseCreateCaseStatusHandler
        {
            get;
            set;
        }
        /// <summary>
        /// Extension all time handler 
        /// </summary>
        public static CommandMapping InitExtensionHandler
        {
            get;
            set;
        }
        /// <summary>
        /// Hardware Remediation Fix Handler
        /// </summary>
        public static CommandMapping HwRemediationFixHandler
        {
            get;
            set;
        }

        /// <summary>
        /// Hardware Remediation Purchase Handler
        /// </summary>
        public static CommandMapping HwRemediationPurchageHandler
        {
            get;
            set;
        }

        /// <summary>
        /// Hardware Remediation Case Create Handler
        /// </summary>
        public static CommandMapping HwRemediationCaseCreateHandler
        {
            get;
            set;
        }

        /// <summary>
        /// Hardware Remediation Case Create Status Handler
        /// </summary>
        public static CommandMapping HwRemediationCaseCreateStatusHandler
        {
            get;
            set;
        }

        /// <summary>
        /// Hardware Remediation View Details Handler
        /// </summary>
        public static CommandMapping HwRemediationViewDetailsHandler
        {
            get;
            set;
        }

        /// <summary>
        /// Hardware Remediation Never Remind Me Handler
        /// </summary>
        public static CommandMapping HwRemediationNeverRemindMeHandler
        {
            get;
            set;
        }

        /// <summary>
        /// Hardware Remediation Close Case Handler
        /// </summary>
        public static CommandMapping HwRemediationCloseCaseHandler
        {
            get;
            set;
        }

        /// <summary>
        /// Hardware Redirection Handler
        /// </summary>
        public static CommandMapping HardwareRedirectionHandler
        {
            get;
            set;
        }
        /// <summary>
        /// Window State Messages from Launcher Msg 
        /// </summary>
        public static CommandMapping WindowStateMinimizeHandler
        {
            get;
            set;
        }

        /// <summary>
        /// Command flags for UI
        /// </summary>
        public static CommandMapping InstanceHandlerUI
        {
            get;
            set;
        }

        /// <summary>
        /// Like every entry, this carries no default; it is null until it is assigned.
        /// </summary>
        public static CommandMapping ClickFeedHandler
        {
            get;
            set;
        }

        /// <summary>
        /// The TakeOverNotification entries split one notification flow into show, perform, stop,
        /// my-account and run-all commands, so each action needs its own mapping assigned.
        /// </summary>
        public static CommandMapping TakeOverNotificationHandlerShow
        {
            get;
            set;
        }

        public static CommandMapping TakeOverNotificationHandlerPerform
        {
            get;
            set;
        }

        public static CommandMapping TakeOverNotificationHandlerStop
        {
            get;
            set;
        }

        public static CommandMapping TakeOverNotificationHandlerMyAccount
        {
            get;
            set;
        }

        public static CommandMapping TakeOverNotificationHandlerRunAll
        {
            get;
            set;
        }
        /// <summary>
        /// SRE Init Handler
        /// </summary>
        public static CommandMapping SREInitHanlder
        {
            // The property name is used exactly as spelled. Renaming it breaks every caller that
            // reads or assigns it by this name.
            get;
            set;
        }

        /// <summary>
        /// SRE Terminate Handler
        /// </summary>
        public static CommandMapping SRETerminateHandler
        {
            get;
            set;
        }
        /// <summary>
        /// Prep Step Scan Handler
        /// </summary>
        public static CommandMapping PrepStepScanHandler
        {
            get;
            set;
        }
        /// <summary>
        /// Prep Step Handler 
        /// </summary>
        public static CommandMapping PrepStepHandler
        {
            get;
            set;
        }
        /// <summary>
        /// Prep Step Status handler 
        /// </summary>
        public static CommandMapping PrepStepScanStatusHandler
        {
            get;
            set;
        }

        /// <summary>
        /// Prep Step Complete handler 
        /// </summary>
        public static CommandMapping PrepStepCompletehandler
        {
            get;
            set;
        }

        /// <summary>
        /// Prep Step UI Status handler 
        /// </summary>
        public static CommandMapping PrepStepScanUIStatusHandler
        {
            get;
            set;
        }

        /// <summary>
        /// Software Scan Stop handler 
        /// </summary>
        public static CommandMapping SoftwareScanStopSREHandler
        {
            get;
            set;
        }

        /// <summary>
        /// Software cancel scan handler 
        /// </summary>
        public static CommandMapping SoftwareScanCancelScan
        {
            get;
            set;
        }
        /// <summary>
        /// PCDr Init Handler
        /// </summary>
        public static CommandMapping PcDrInitHanlder
        {
            // The property name is used exactly as spelled, like the other Hanlder entries.
            // Renaming it would break callers compiled against it.
            get;
            set;
        }
        /// <summary>
        /// Software Scan Handler
        /// </summary>
        public static CommandMapping SoftwareScanHanlder
        {
            get;
            set;
        }

        /// <summary>
        /// CDM Init Handler
        /// </summary>
        public static CommandMapping CDMInitHanlder
        {
            get;
            set;
        }
        /// <summary>
        /// Compatibility Migration status it will be sent only on success
        /// </summary>
        public static CommandMapping CompatibilityMigrationHandler
        {
            // According to the existing summary, this message goes out only on success, so a
            // receiver should not wait for it on failure.
            get;
            set;
        }
        /// <summary>
        /// UI - SRE Precheck Migration
        /// </summary>
        public static CommandMapping PreCheckMigrationHandler
        {
            get;
            set;
        }
        /// <summary>
        /// Gets the pre check migration response handler.
        /// </summary>
        /// <value>
        /// The pre check migration response handler.
        /// </value>
        public static CommandMapping PreCheckMigrationResponseHandler
        {
            get;
            set;
        }
        /// <summary>
        /// SRE UI - Close Applications
        /// </summary>
        public static CommandMapping PreCheckCloseApplicationsHandler
        {
            get;
            set;
        }

        /// <summary>
        /// SRE UI - Close Applications response
        /// </summary>
        public static CommandMapping PreCheckCloseApplicationResponseHandler
        {
            get;
            set;
        }
        /// <summary>
        /// SRE UI - FireWall Applications
        /// </summary>
        public static CommandMapping PreCheckFireWallApplications
        {
            get;
            set;
        }
        /// <summary>
        /// SRE UI - FireWall Applications response
        /// </summary>
        public static CommandMapping FirewallApplicationsResponse
        {
            get;
            set;
        }
        /// <summary>
        /// SRE-UI - Init Migration Information
        /// </summary>
        public static CommandMapping MigrationInfoInitHandler
        {
            get;
            set;
        }
        /// <summary>
        /// SRE-UI Migration Information Status
        /// </summary>
        public static CommandMapping MigrationInfoStatusHandler
        {
            get;
            set;
        }
        /// <summary>
        /// SRE -UI Migration Info Details
        /// </summary>
        public static CommandMapping MigrationInfoDetailsHandler
        {
            get;
            set;
        }
        /// <summary>
        /// SRE UI migration information set drive mapping 
        /// </summary>
        public static CommandMapping MigrationInfoSetDriveMapping
        {
            get;
            set;
        }

        /// <summary>
        /// SRE-UI - Recalculate Space Information
        /// </summary>
        public static CommandMapping MigrationInfoRecalculateSpaceInformation
        {
            get;
            set;
        }
        /// <summary>
        /// SRE-UI - Recalculate Space Information response
        /// </summary>
        public static CommandMapping MigrationInfoRecalculateSpaceInformationResponse
        {
            get;
            set;
        }
        /// <summary>
        /// Starting point after SRE Precheck, either UI will trigger or progressive scenario
        /// </summary>
        public static CommandMapping MigrationStartHandler
        {
            get;
            set;
        }
        /// <summary>
        /// SRE Pairing Handler
        /// </summary>
        public static CommandMapping PairingInitHanlder
        {
            get;
            set;
        }

        /// <summary>
        /// Pairing verification code off the UI
        /// </summary>
        public static CommandMapping PairingVerificationCodeRequest
        {
            get;
            set;
        }
        /// <summary>
        /// Handle the verification code from UI
        /// </summary>
        public static CommandMapping PairingVerificationCodeRequestHandler
        {
            get;
            set;
        }
        /// <summary>
        /// Shows the code to the UI
        /// </summary>
        public static CommandMapping PairingVerificationCodeDisplay
        {
            get;
            set;
        }
        /// <summary>
        /// Response to the UI
        /// </summary>
        public static CommandMapping PairingVerificationCodeResponse
        {
            get;
            set;
        }
        /// <summary>
        /// CDM Pair Terminate Handler
        /// </summary>
        public static CommandMapping CDMTerminateHanlder
        {
            get;
            set;
        }
        /// <summary>
        /// Start Migration,get key CDM will wait
        /// </summary>
        public static CommandMapping NetworkGetHandler
        {
            get;
            set;
        }

        /// <summary>
        /// Global Battery status checker 
        /// </summary>
        public static CommandMapping BatteryStatusHandler
        {
            get;
            set;
        }

        /// <summary>
        /// Global Network status checker 
        /// </summary>
        public static CommandMapping NetworkStatusHandler
        {
            get;
            set;
        }

        /// <summary>
        /// Migration UI Event request
        /// </summary>
        public static CommandMapping MigrationEventUIHandler
        {
            get;
            set;
        }

        /// <summary>
        /// Job Status- Data 1-   Claim CDM - Migration Start request
        /// </summary>
        public static CommandMapping JobStatusGetHandler
        {
            // According to its summary, this entry carries the job-status data that precedes a
            // migration start request.
            get;
            set;
        }

        /// <summary>
        /// Test CDM- Migration Pause request
        /// </summary>
        public static CommandMapping MigrationPauseHandler
        {
            get;
            set;
        }

        /// <summary>
        /// Test CDM- Migration Resume request
        /// </summary>
        public static CommandMapping MigrationResumeHandler
        {
            get;
            set;
        }

        /// <summary>
        /// Retry the error task
        /// </summary>
        public static CommandMapping MigrationRetry
        {
            get;
            set;
        }

        /// <summary>
        /// Detailed response
        /// </summary>
        public static CommandMapping MigrationDetailedReport
        {
            get;
            set;
        }

        /// <summary>
        /// This is the reply paired with MigrationDetailedReport; both must be assigned for the
        /// round trip to work.
        /// </summary>
        public static CommandMapping MigrationDetailedReportResponse
        {
            get;
            set;
        }

        /// <summary>
        /// For UI Start request
        /// </summary>
        public static CommandMapping MigrationUIStart
        {
            get;
            set;
        }

        /// <summary>
        /// Migration Report
        /// </summary>
        public static CommandMapping MigrationReport
        {
            get;
            set;
        }
        /// <summary>
        /// Migration Estimated Time
        /// </summary>
        public static CommandMapping MigrationEstimatedTime
        {
            get;
            set;
        }

        /// <summary>
        /// Migration Estimated Time Response
        /// </summary>
        public static CommandMapping MigrationEstimatedTimeResponse
        {
            get;
            set;
        }
        /// <summary>
        /// Migration Report Response
        /// </summary>
        public static CommandMapping MigrationReportResponse
        {
            get;
            set;
        }

        /// <summary>
        /// Migration Status
        /// </summary>
        public static CommandMapping MigrationStatus
        {
            get;
            set;
        }
        /// <summary>
        /// Like every entry, this carries no default; it is null until it is assigned.
        /// </summary>
        public static CommandMapping MigrationHistoryViewDashboard
        {
            get;
            set;
        }
        /// <summary>
        /// MigrationStop and MigrationUIStop are separate entries, so assigning one does not cover
        /// the other.
        /// </summary>
        public static CommandMapping MigrationStop
        {
            get;
            set;
        }
        public static CommandMapping MigrationUIStop
        {
            get;
            set;
        }

        /// <summary>
        /// UI Close Applications Response.
        /// </summary>
        public static CommandMapping PreCheckUICloseApplicationsResponseHandler
        {
            get;
            set;
        }
        /// <summary>
        /// UI Precheck Status.
        /// </summary>
        public static CommandMapping PreCheckUIPrecheckStatusHandler
        {
            get;
            set;
        }
        public static CommandMapping PairingUICDMVerificationCodeRequest
        {
            get;
            set;
        }
        public static CommandMapping PairingUICDMPairingConfirmationRequest
        {
            get;
            set;
        }
        public static CommandMapping PairingConfirmation
        {
            get;
            set;
        }
        public static CommandMapping CompatibilityMigration
        {
            get;
            set;
        }
        public static CommandMapping CompatibilityMigrationResponse
        {
            get;
            set;
        }
        /// <summary>
        /// UI Request to Continue Precheck.
        /// </summary>
        public static CommandMapping PreCheckUIContinuePreCheckHandler
        {
            get;
            set;
        }
        public static CommandMapping PreCheckInitMigrationToCMD
        {
            get;
            set;
        }

        /// <summary>
        /// Pending Message from Server on PreCheck Agent after Pairing
        /// </summary>
        public static CommandMapping PreCheckUnProcessedMsgToUI
        {
            get;
            set;
        }

        /// <summary>
        /// UI Information Request.
        /// </summary>
        public static CommandMapping MigrationInfoUIInitHandler
        {
            get;
            set;
        }
        /// <summary>
        /// UI migration Information Status.
        /// </summary>
        public static CommandMapping MigrationInfoUIStatusHandler
        {
            get;
            set;
        }
        /// <summary>
        /// UI migration Information Details.
        /// </summary>
        public static CommandMapping MigrationInfoUIDetailsHandler
        {
            get;
            set;
        }

        public static CommandMapping FolderTreeDetailsResponse
        {
            get;
            set;
        }

        public static CommandMapping MigrationInfoFolderTreeDetailsResponse
        {
            get;
            set;
        }
        public static CommandMapping CompatibilityUIInit
        {
            get;
            set;
        }

        public static CommandMapping CompatibilityUIStatus
        {
            get;
            set;
        }

        public static CommandMapping CompatibilityUIStatusDetails
        {
            get;
            set;
        }

        public static CommandMapping MigrationInfoFolderTreeDetails
        {
            get;
            set;
        }

        /// <summary>
        /// Migration Estimated Time Handler.
        /// </summary>
        public static CommandMapping MigrationEstimatedTimeHandler
        {
            get;
            set;
        }
        public static CommandMapping MigrationCompleteOnTarget
        {
            get;
            set;
        }

        public static CommandMapping MigrationSetDriveMappingUpdate
        {
            get;
            set;
        }

        /// <summary>
        /// Command to provide the error details to migration UI 
        /// </summary>
        public static CommandMapping ErrorDetails
        {
            get;
            set;
        }

        /// <summary>
        /// Migration Network Name.
        /// </summary>
        public static CommandMapping NetworkNameHandler
        {
            get;
            set;
        }

        public static CommandMapping MigrationCloseApplicationsResponse
        {
            get;
            set;
        }
        /// <summary>
        /// The Excalibur entries are separate mappings for one backup feature's UI requests, engine
        /// calls and responses. Each one must be assigned on its own.
        /// </summary>
        public static CommandMapping ExcaliburUITroubleShoot
        {
            get;
            set;
        }
        public static CommandMapping ExcaliburUISpaceCheck
        {
            get;
            set;
        }

        public static CommandMapping ExcaliburApplySnapshotResponse
        {
            get;
            set;
        }

        public static CommandMapping ExcaliburUIApplySnapShot
        {
            get;
            set;
        }

        public static CommandMapping ExcaliburSetSnapShot
        {
            get;
            set;
        }

        public static CommandMapping ExcaliburInitialization
        {
            get;
            set;
        }

        public static CommandMapping ExcaliburGetApplySnapshotResult
        {
            get;
            set;
        }

        public static CommandMapping ExcaliburHasBackupCreated
        {
            get;
            set;
        }

        public static CommandMapping ExcaliburGetSpaceQuota
        {
            get;
            set;
        }

        public static CommandMapping ExcaliburSaveSettings
        {
            get;
            set;
        }

        public static CommandMapping ExcaliburApplySnapShot
        {
            get;
            set;
        }

        public static CommandMapping ExcaliburHandShake
        {
            get;
            set;
        }

        public static CommandMapping ExcaliburTroubleShoot
        {
            get;
            set;
        }
        public static CommandMapping ExcaliburFreeBackUpSpace
        {
            get;
            set;
        }


        /// <summary>
        /// Clean Files Scan-SRE-Init
        /// </summary>
        public static CommandMapping CleanFilesScanHandler
        {
            get;
            set;
        }

        /// <summary>
        /// Clean Files Scan-SRE-UI Status
        /// </summary>
        public static CommandMapping CleanFilesScanUIStatusHandler
        {
            get;
            set;
        }

        /// <summary>
        /// Clean Files Scan-SRE-Complete
        /// </summary>
        public static CommandMapping CleanFilesScanCompleteHandler
        {
            get;
            set;
        }

        /// <summary>
        /// Invoking Clean files as a fixer. 
        /// </summary>
        public static CommandMapping CleanFilesFixSREHandler
        {
            get;
            set;
        }

        /// <summary>
        /// Status From remediation Interface.
        /// </summary>
        public static CommandMapping CleanFilesFixStatusSREHandler
        {
            get;
            set;
        }

        /// <summary>
        /// Completion from Clean files fixer.
        /// </summary>
        public static CommandMapping CleanFilesFixCompleteSREHandler
        {
            get;
            set;
        }
        /// <summary>
        /// Invokes status update method in UI.
        /// </summary>
        public static CommandMapping CleanFilesFixUIStatusSREHandler
        {
            get;
            set;
        }
        /// <summary>
        /// Gets the hw diag list request.
        /// </summary>
        /// <value>
        /// The hw diag list request.
        /// </value>
        public static CommandMapping PcDrHwDiagListHandler
        {
            get;
            set;
        }
        /// <summary>
        /// Get Settings Handler.
        /// </summary>
        public static CommandMapping GetSettingsHandler
        {
            get;
            set;
        }

        /// <summary>
        /// Update Settings Handler.
        /// </summary>
        public static CommandMapping UpdateSettingsHandler
        {
            get;
            set;
        }
        /// <summary>
        /// Get Language Settings Handler.
        /// </summary>
        public static CommandMapping GetLanguageSettingsHandler
        {
            get;
            set;
        }
        /// <summary>
        /// Update the language Settings Handler.
        /// </summary>
        public static CommandMapping UpdateLanguageSettingsHandler
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the hw device list Handler.
        /// </summary>
        /// <value>
        /// The hw device list request.
        /// </value>
        public static CommandMapping PcDrHwDeviceListHandler
        {
            get;
            set;
        }

        /// <summary>
        /// Force Enumeration.
        /// </summary>
        public static CommandMapping PcDrForceEnumeration
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the hardware test run diag status.
        /// </summary>
        /// <value>
        /// The pc dr hw test run diag status.
        /// </value>
        public static CommandMapping PcDrHwTestRunDiagStatus
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the hw device list.
        /// </summary>
        /// <value>
        /// The hw device list.
        /// </value>
        public static CommandMapping HwDeviceListHandler
        {
            get;
            set;
        }
        /// <summary>
        /// Gets the hw diag list.
        /// </summary>
        /// <value>
        /// The hw diag list.
        /// </value>
        public static CommandMapping HwDiagListHandler
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the hw diag test.
        /// </summary>
        /// <value>
        /// The hw diag test.
        /// </value>
        public static CommandMapping HwDiagTestHandler
        {
            get;
            set;
        }
        /// <summary>
        /// PC-DR terminate handler.
        /// </summary>
        /// <value>
        /// The terminate handler.
        /// </value>
        public static CommandMapping TerminateHandler
        {
            get;
            set;
        }

        /// <summary>
        /// Get Notifications.
        /// </summary>
        /// <value>
        /// Get Notification Handler.
        /// </value>
        public static CommandMapping PcDrGetNotificationHandler
        {
            get;
            set;
        }
        /// <summary>
        /// User action response on Service groups.
        /// </summary>
        /// <value>
        /// Notification Response Handler.
        /// </value>
        public static CommandMapping PcDrResponseNotificationHandler
        {
            get;
            set;
        }

        /// <summary>
        /// After Post Remediation taken Notification State remediation complete.
        /// </summary>
        /// <value>
        /// Post Remediation Process complete Handler.
        /// </value>
        public static CommandMapping PcDrCompleteNotificationHandler
        {
            get;
            set;
        }

        /// <summary>
        /// PCDR- Hardware Interface- Controller-Test Run diagnostic request.
        /// </summary>
        public static CommandMapping PcDrHardwareTestRunDiags
        {
            get;
            set;
        }

        /// <summary>
        /// PCDR Blue screen of death analyze command mapping Handler.
        /// </summary>
        /// <value>
        /// The pc dr bsod analyze.
        /// </value>
        public static CommandMapping PCDrBSODAnalyze
        {
            get;
            set;
        }

        /// <summary>
        /// Get Settings From client
        /// </summary>
        /// <value>
        /// The pc dr get settings handler.
        /// </value>
        public static CommandMapping PcDrGetSettingsHandler
        {
            get;
            set;
        }

        /// <summary>
        /// Set Settings from Client.
        /// </summary>
        /// <value>
        /// The pc dr set settings handler.
        /// </value>
        public static CommandMapping PcDrSetSettingsHandler
        {
            get;
            set;
        }

        /// <summary>
        /// Driver and Download scan command coming from server.
        /// </summary>
        public static CommandMapping DriversAndDownloadScanCommand
        {
            get;
            set;
        }

        /// <summary>
        /// PCDR Scheduled Scan Check Handler.
        /// </summary>
        public static CommandMapping PcDrScheduledScanCheckHandler
        {
            get;
            set;
        }
        /// <summary>
        /// PCDR Scheduled Scan Ready Handler.
        /// </summary>
        public static CommandMapping PcDrScheduledScanReadyHandler
        {
            get;
            set;
        }

        /// <summary>
        /// Term session command.
        /// </summary>
        public static CommandMapping PcDrTerminateSession
        {
            get;
            set;
        }

        /// <summary>
        /// Cancel Diagnostics.
        /// </summary>
        public static CommandMapping PcDrCancelJob
        {
            get;
            set;
        }

        /// <summary>
        /// PC-DR notifications UI.
        /// </summary>
        public static CommandMapping PcDrNotificationsHandler
        {
            get;
            set;
        }

        /// <summary>
        /// PC-DR Get Job Status
        /// </summary>
        public static CommandMapping PcDrGetJobStatus
        {
            get;
            set;
        }

        /// <summary>
        /// Get Warranty.
        /// </summary>
        /// <value>
        /// The pc dr get warranty.
        /// </value>
        public static CommandMapping PcDrGetWarranty
        {
            get;
            set;
        }

        /// <summary>
        /// The OptimizeNetwork entries follow the same seven-step scan and fix shape as CleanFiles
        /// and TunePerformance: scan, UI status, scan complete, fix, fix status, fix complete and
        /// fix UI status.
        /// </summary>
        public static CommandMapping OptimizeNetworkScanHandler
        {
            get;
            set;
        }
        public static CommandMapping OptimizeNetworkScanUIStatusHandler
        {
            get;
            set;
        }
        public static CommandMapping OptimizeNetworkScanCompleteHandler
        {
            get;
            set;
        }
        public static CommandMapping OptimizeNetworkFixSREHandler
        {
            get;
            set;
        }
        public static CommandMapping OptimizeNetworkFixStatusSREHandler
        {
            get;
            set;
        }
        public static CommandMapping OptimizeNetworkFixCompleteSREHandler
        {
            get;
            set;
        }
        public static CommandMapping OptimizeNetworkFixUIStatusSREHandler
        {
            get;
            set;
        }
        /// <summary>
        /// On Demand Scan: Tune up- Performance scan.
        /// </summary>
        public static CommandMapping TunePerformanceScanHandler
        {
            get;
            set;
        }
        /// <summary>
        /// Reports the Tune up performance scan status UI.
        /// </summary>
        public static CommandMapping TunePerformanceScanUIStatusHandler
        {
            get;
            set;
        }
        /// <summary>
        /// Reports the Tune up performance scan complete status.
        /// </summary>
        public static CommandMapping TunePerformanceScanCompleteHandler
        {
            get;
            set;
        }
        /// <summary>
        /// Invoking Tune up performance as a fixer. 
        /// </summary>
        public static CommandMapping TunePerformanceFixSREHandler
        {
            get;
            set;
        }
        /// <summary>
        /// Invokes Tune up performance fix status.
        /// </summary>
        public static CommandMapping TunePerformanceFixStatusSREHandler
        {
            get;
            set;
        }
        /// <summary>
        /// Completion from Tune up performance fix.
        /// </summary>
        public static CommandMapping TunePerformanceFixCompleteSREHandler
        {
            get;
            set;
        }
        /// <summary>
        /// Invokes Tune up performance fix status update method in UI.
        /// </summary>
        public static CommandMapping TunePerformanceFixUIStatusSREHandler
        {
            get;
            set;
        }
        /// <summary>
        /// Security Scan Handler
        /// </summary>
        public static CommandMapping SecurityScanHandler { get; set; }

        /// <summary>
        /// Security Fix Handler.
        /// </summary>
        public static CommandMapping SecurityFixHandler { get; set; }

        /// <summary>
        /// Security Scan Status.
        /// </summary>
        public static CommandMapping SecurityScanUIStatusHandler { get; set; }

        /// <summary>
        /// Security Scan Complete.
        /// </summary>
        public static CommandMapping SecurityScanUICompleteHandler { get; set; }

        /// <summary>
        /// Security Fix status.
        /// </summary>
        public static CommandMapping SecurityFixUIStatusHandler { get; set; }


        /// <summary>
        /// Security Fix Complete.
        /// </summary>
        public static CommandMapping SecurityFixUICompleteHandler { get; set; }
        /// <summary>
        /// Pup Message.
        /// </summary>
        public static CommandMapping SecurityPupMessage { get; set; }
        /// <summary>
        /// Pup Fix Status.
        /// </summary>
        public static CommandMapping SecurityFixPupStatus { get; set; }
        /// <summary>
        /// Stop Scan.
        /// </summary>
        public static CommandMapping SecurityScanStopSRE { get; set; }

        /// <summary>
        /// The DIY1 entries are the targets that GetDIYCommand resolves step codes to. They must be
        /// assigned before that method runs, or it throws.
        /// </summary>
        public static CommandMapping DIY1SuccessHandler { get; set; }

        public static CommandMapping DIY1SRETroubleShootHandler { get; set; }

        public static CommandMapping DIY1SRETroubleshootWiredHandler { get; set; }

        public static CommandMapping DIY1SRETroubleshootWirelessHandler { get; set; }

        public static CommandMapping DIY1SRERecheckHandler { get; set; }

        public static CommandMapping DIY1UIAskOptionHandler { get; set; }

        public static CommandMapping DIY1UICableUnPluggedHandler { get; set; }

        public static CommandMapping DIY1UIPowerCycleHandler { get; set; }

        public static CommandMapping DIY1UIFaultyAdapterHandler { get; set; }

        public static CommandMapping DIY1UIErrorHandler { get; set; }

        /// <summary>
        /// The property name is used exactly as spelled. GetDIYCommand refers to it by this name.
        /// </summary>
        public static CommandMapping DIY1UIWirelessNetworksAvilableHandler { get; set; }

        public static CommandMapping DIY1UITurnOnWirelessHandler { get; set; }

        public static CommandMapping DIY1UISystemOnlineHandler { get; set; }

        public static CommandMapping DIY1UIRecheckHandler { get; set; }

        public static CommandMapping DIY15SRETroubleShootHandler { get; set; }

        public static CommandMapping DIY15UITroubleShootHandler { get; set; }
        public static CommandMapping DIY3SRETroubleShootHandler { get; set; }
        public static CommandMapping DIY4SRETroubleShootHandler { get; set; }

        public static CommandMapping DIY5SRETroubleShootHandler { get; set; }

        public static CommandMapping DIY6TroubleShootHandler { get; set; }

        public static CommandMapping DIY6ScanUIStatus { get; set; }

        public static CommandMapping DIY13TroubleShootHandler { get; set; }

        public static CommandMapping DIY13ScanUIStatus { get; set; }

        /// <summary>
        /// Driver scan download command from application UI.
        /// </summary>
        public static CommandMapping DriversDownloadScanHandler { get; set; }

        /// <summary>
        /// Driver scan status update from SRE.
        /// </summary>
        public static CommandMapping DriversDownloadScanStatusHandler { get; set; }

        /// <summary>
        /// Driver download and installation command from SRE.
        /// </summary>
        public static CommandMapping DriversDownloadInstallationHandler { get; set; }

        public static CommandMapping DriversManualDownloadInstallationHandler { get; set; }

        /// <summary>
        /// Driver downalod   scan cancel status update from SRE.
        /// </summary>
        public static CommandMapping DriversDownloadCancelStatusHandler { get; set; }


        /// <summary>
        /// Gets or sets the download auto install drivers handler.
        /// </summary>
        /// <value>
        /// The download auto install drivers handler.
        /// </value>
        public static CommandMapping DownloadAutoInstallDriversHandler { get; set; }

        /// <summary>
        /// Gets or sets the ui home page re-request.
        /// </summary>
        /// <value>
        /// The ui home re-request.
        /// </value>
        public static CommandMapping UIHomePageHandler { get; set; }

        /// <summary>
        /// Like every entry, this carries no default; it is null until it is assigned.
        /// </summary>
        public static CommandMapping UploadHandlerStatus { get; set; }

        public static CommandMapping SystemHistoryGetAppCrash { get; set; }

        public static CommandMapping SystemHistoryHardwareScan { get; set; }

        public static CommandMapping SystemHistoryGetSystemChanges { get; set; }
        public static CommandMapping CDMPreCheckAcknowledge { get; set; }
        public static CommandMapping CDMEntitlement { get; set; }
        public static CommandMapping CDMEntitlementResponse { get; set; }
        public static CommandMapping CDMMigrationBanner { get; set; }
        public static CommandMapping CDMGetJobStatus { get; set; }

        /// <summary>
        /// These three entries let a scan report whether its antivirus preconditions were met, a
        /// success response or an error response. Each one must be assigned separately.
        /// </summary>
        public static CommandMapping TechDirectScanAntiVirusPreConditionsMet { get; set; }
        public static CommandMapping TechDirectScanSendSuccessResponse { get; set; }
        public static CommandMapping TechDirectScanSendErrorResponse { get; set; }

        public static CommandMapping RunDiagnostics { get; set; }

        /// <summary>
        /// Gets or sets the run default from web.
        /// </summary>
        /// <value>
        /// The run diagnostics from web.
        /// </value>
        public static CommandMapping RunDefaultFromWeb { get; set; }

        /// <summary>
        /// Gets or sets the run full scan from web.
        /// </summary>
        /// <value>
        /// The run full scan from web.
        /// </value>
        public static CommandMapping RunFullScanFromWeb { get; set; }

        /// <summary>
        /// This method maps a troubleshooting step code to the command string of the matching DIY1
        /// entry. Matching is exact and case-sensitive, so "diy1.1" or " DIY1.1" falls through to
        /// the error command. A null info also reaches default, because a switch on a null string
        /// matches no case label.
        /// </summary>
        public static string GetDIYCommand(string info)
        {
            string command = string.Empty;
            // The order of the cases does not matter, since each label is a distinct constant.
            switch (info)
            {
                // The codes DIY1.1 through DIY1.7 are the individual troubleshooting prompts shown
                // in the UI.
                case "DIY1.1":
                    // ToString() on a string returns that same string, so a null Command throws
                    // here rather than returning null.
                    command = CommandTable.DIY1UIAskOptionHandler.Command.ToString();
                    break;
                case "DIY1.2":
                    command = CommandTable.DIY1UICableUnPluggedHandler.Command.ToString();
                    break;
                case "DIY1.3":
                    command = CommandTable.DIY1UIWirelessNetworksAvilableHandler.Command.ToString();
                    break;
                case "DIY1.4":
                    command = CommandTable.DIY1UITurnOnWirelessHandler.Command.ToString();
                    break;
                case "DIY1.5":
                    command = CommandTable.DIY1UIPowerCycleHandler.Command.ToString();
                    break;
                case "DIY1.6":
                    command = CommandTable.DIY1UISystemOnlineHandler.Command.ToString();
                    break;
                case "DIY1.7":
                    command = CommandTable.DIY1UIFaultyAdapterHandler.Command.ToString();
                    break;
                // DIY000 maps to the success handler, while DIY001 maps to the error handler.
                case "DIY000":
                    command = CommandTable.DIY1SuccessHandler.Command.ToString();
                    break;
                case "DIY001":
                    command = CommandTable.DIY1UIErrorHandler.Command.ToString();
                    break;
                // Any unknown or empty code is treated as an error and gets the same command as
                // DIY001. The method therefore never returns string.Empty, as long as the mappings
                // are assigned.
                default:
                    command = CommandTable.DIY1UIErrorHandler.Command.ToString();
                    break;
            }
            return command;
        }

        /// <summary>
        /// This entry was added after GetDIYCommand and is not referenced by it.
        /// </summary>
        public static CommandMapping SetUpMyPCHandler { get; set; }
    }
}
