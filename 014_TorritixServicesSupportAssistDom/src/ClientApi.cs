/*
 * Two enums live here: ClientApi, whose members name requests and responses passed between the
 * socket service and the UI, with the markers ERROR, None and DefaultResponse among the
 * operations, and ClientApiKeys, whose members label string values in a message's data. Neither
 * enum declares explicit values, so each member's number is its position counting from zero.
 */
namespace Torritix.Services.SupportAssist.DomainModel
{
    /// <summary>
    /// Enumerator denoting the API name for communication between web socket service and SupportAssist UI
    /// </summary>
    public enum ClientApi
    {
        /// <summary>
        /// GetSessionInfo is 0 and each later member adds one, so ERROR is 44, DefaultResponse is
        /// 76 and UIRunningAutoUpdateCheck is 98. Inserting, removing or reordering a member shifts
        /// the number of every member after it, so new members belong at the end if these numbers
        /// are ever stored or sent.
        /// </summary>
        GetSessionInfo,
        GetLanguageInfo,
        DeRegisterWithPhomeServer,
        UploadToolKitLogFile,
        SaveToolKitDetails,
        SaveCountryCode,
        HandleUIInstance,
        PerformScheduleScan,
        GetEntitlementForSupportAssist,
        OpenCase,
        SaveAppSettingValue,
        GetLatestHashDbPath,
        LaunchToolKit,
        TerminateSRE,
        GetPcDrLanguage,
        GetLanguage,
        GetServiceTag,
        GetPlatform,
        IsSREEnabled,
        IsBradburyEnabled,
        TriggerAutoUpdateForHashDB,
        GetWebSocketPort,
        IsHotKeyEnabled,
        SaveTorritixConnectStatus,
        DoAnonymousRegistrationEvenUserIsDeregistered,
        SaveLanguage,
        RedirectNotification,
        NotifyUser,
        HttpServerRestart,
        CheckTorritixConnectStatus,
        SaveProxy,
        GetNotificationQueueById,
        GetPrivacySettings,
        StoreScheduleScanConfirmation,
        RunDiags,
        WriteNotificationLogPreWin10,
        GetDeviceDetails,
        GetChatDetails,
        DeleteACNotification,
        LaunchUWPUI,
        GetUserProxy,
        IsSupportAssistUiIsRunning,
        IsUIRunningAutoupdateCheck,
        GetLaunchArguments,
        ERROR,
        GetPcdrNotificationPortNumber,
        StartAutoUpgrade,
        /// <summary>
        /// None is 47, not 0, so a default ClientApi value reads as GetSessionInfo rather than
        /// None.
        /// </summary>
        None,
        GetInstallerInitialSettings,
        SaveProxyServerPort,
        RunScheduleScan,
        SaveToolKitDetailsAndUploadFile,
        DeferScheduleScan,
        LaunchToolKitUWP,
        GetNotificationData,
        RestartSystem,
        GetPreferenceValue,
        RunPassiveMaintenanceScan,
        GetPassiveMaintenanceScanRemainingDeferralCount,
        DeferPassiveMaintenanceScan,
        DeferPassiveDriverScanNotification,
        RetryPassiveDriverScan,
        GetPassiveDriverScanNotificationStatus,
        IsDirectInternetConnectionSuccessful,
        ClickFeedPath,
        TestService,
        GetRecommendationScanButtonsDisableStatus,
        CheckIfAutoUpgradeIsInProgress,
        ExecutePendingActiveRemoteCommands,
        ActiveRemoteSessionRunStatus,
        CheckIfTDScanIsInProgress,
        BBUEnabled,
        CheckForAnyNotification,
        CheckIfDirectConnectionIsSuccessful,
        CheckIfTechDirectScanIsInProgress,
        DeRegistration,
        DefaultResponse,
        DeferDriverUpdateRequest,
        ExecuteDriverCollection,
        GetHardwareId,
        GetHotKeyStatus,
        GetLatestHashDbFileName,
        GetSessionId,
        GetSystemImage,
        GetToolkitStatus,
        GetTorritixConnectStatus,
        GetUIInstanceRunningStatus,
        LaunchMFEUWP,
        LaunchUI,
        OpenToolKitLogsAfterUpload,
        SaveToolKitToTimeStamp,
        ScheduledScanReadyStatus,
        SendHotKeyStatus,
        SetProxyServerPort,
        SetSubDir,
        SetTorritixConnectStatus,
        ToolkitDeployComplete,
        ToolkitReportSuccess,
        UIRunningAutoUpdateCheck
    }

    /// <summary>
    /// Enumerator denoting the keys used to store string data in data
    /// </summary>
    public enum ClientApiKeys
    {
        /// <summary>
        /// LanguageCulture is 0 and WsPort is 10. GuidID and GuidId, like WSPort and WsPort, are
        /// distinct members with separate numbers, so case-sensitive name lookups treat them as
        /// different keys.
        /// </summary>
        LanguageCulture,
        FolderPath,
        HashDBPath,
        Port,
        WSPort,
        GuidID,
        AlternateSADir,
        CultureInfo,
        GuidId,
        HardwareId,
        WsPort
    }
}
