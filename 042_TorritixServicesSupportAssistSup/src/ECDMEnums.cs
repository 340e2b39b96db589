// The data-migration (CDM) enums shared by this part and the handlers (039), rebuilt from their uses.
namespace Torritix.Services.SupportAssist.SupportAssistUtilities
{
    /// <summary>
    /// Stage of the migration checks. The upper-case names come first: UpdateProcessedMessages
    /// parses the name ignoring case, which gives the first of the two, and switches on those.
    /// </summary>
    public enum ECDMStage
    {
        PRECHECK,
        COMPATIBILITY,
        PreCheck,
        Compatibility
    }

    /// <summary>
    /// Whether a pre-check or compatibility problem was already shown to the user. A pre-check
    /// problem starts NonProcessed, a compatibility problem Actual; both become PROCESSED once shown.
    /// </summary>
    public enum ECDMDisplayStatus
    {
        NonProcessed,
        Actual,
        PROCESSED,
        Error
    }

    /// <summary>
    /// Progress of the compatibility stage.
    /// </summary>
    public enum ECDMCompatibilityStatus
    {
        NotCompleted,
        InProgress,
        Progress,
        Continue,
        Delay,
        Compatible,
        CompatibilityFailed,
        SUCCESS,
        FAILURE
    }

    /// <summary>
    /// Keys of the migration messages.
    /// </summary>
    public enum ECDMReqMsg
    {
        ErrorType,
        IsSuccess,
        NetworkName,
        NewPCProfile,
        OldPCProfile,
        PreCheckResultCDM,
        PreCheckSuccess,
        PrecheckStatus
    }

    public enum ECDMErrorStatus
    {
        ApplicationDetailsInvalid
    }

    /// <summary>
    /// Failure codes the migration tool sends with a battery or network status event (compared as
    /// numbers).
    /// </summary>
    public enum ECDMFailureCode
    {
        BatteryStatusFailure = 1,
        NetworkStatusFailure = 2
    }

    /// <summary>
    /// Error numbers of the migration tool (compared as numbers).
    /// </summary>
    public enum ECDMErrorCodes
    {
        WI_FI_NOT_AVAILABLE = 101,
        ETHERNET_NOT_AVAILABLE = 102,
        DONT_HAVE_ADAPTER = 103,
        DestinationDoesNotHaveEnoughSpaceToComplete = 201,
        DestinationDriveNotAccessible = 202,
        DLLDoesNotExists = 203
    }

    /// <summary>
    /// Categories of the migration problems shown to the user.
    /// </summary>
    public enum ECDMErrorCategory
    {
        OperatingSystem,
        Locale,
        Firewall,
        NetworkConnection,
        Battery,
        ApplicationDetails,
        PublicNetwork,
        LocaleMismatch,
        UserProfileMismatch,
        DISMISSIBLE_WARNING,
        BATTERY_STATUS,
        NETWORK_STATUS,
        MigrationBattery,
        MigrationNetwork,
        InvalidSource,
        InlineError,
        ModalError,
        Warning,
        NotApplicable,
        ProfileSelectionInfo,
        StopMigration
    }
}
