namespace Torritix.Services.SupportAssist.UtilityFiles
{
    // Enums the callers use from this namespace that no file declared; rebuilt from their uses. Values are
    // set where the code casts them to numbers.

    /// <summary>
    /// Antivirus tile code sent to the UI; 1 hides the AV results (HandlerUtility compares with 1).
    /// </summary>
    public enum EAntiVirusAvailability
    {
        DonotDisplay = 1,
        EntitledCommercial = 2,
        EntitledNonCommercial = 3
    }

    /// <summary>
    /// Same code space as EAntiVirusAvailability: 1 is "not available".
    /// </summary>
    public enum EAvailabilityStatus
    {
        NotAvailable = 1
    }

    public enum EUserConsent
    {
        Hide = 0
    }

    public enum EDataCollectionConsent
    {
        NotNeeded = 0
    }

    public enum ECategoryStatus
    {
        NotStarted = 0
    }

    /// <summary>
    /// Optimization title codes: the other handlers pass 3/4 (hardware), 6 (cleanup) and 7 (tune-up) on
    /// success and 1002 on failure; network optimization takes the remaining success code.
    /// </summary>
    public enum EGenericErrorCodes
    {
        OPTIMIZATION_SUCCESS = 5,
        GENERIC_FAILURE = 1002
    }

    /// <summary>
    /// Offset added to ESecurityID.Torritix: Torritix + PUP is the ESecurity2001 row that both
    /// antivirus-detail queries leave out.
    /// </summary>
    public enum ESecurityType
    {
        PUP = 1
    }

    public enum EAutoCaseType
    {
        analyticAlert
    }

    /// <summary>
    /// Resource keys of the warranty takeover notification's title and description, sent to the UI
    /// by name.
    /// </summary>
    public enum ENotificationWarrantyStatus
    {
        WARRANTY_STATUS_TITLE,
        WARRANTY_STATUSALLDAYS_TITLE,
        WARRANTY_STATUS5DAYS_TITLE,
        WARRANTY_STATUS1DAY_TITLE,
        WARRANTY_STATUS0DAY_TITLE,
        WARRANTY_EXPIRED_TITLE,
        WARRANTYSTATUS_DESC,
        WARRANTYSTATUS1_DESC,
        WARRANTYSTATUS0_DESC,
        WARRANTYEXPIRED_DESC,
        WARRANTYEXPIREDMINUSDAYS_DESC,
        WARRANTYSUCCESS_DESC
    }

    /// <summary>
    /// Resource keys of a support case's status in the takeover notification, sent to the UI by name.
    /// </summary>
    public enum ENotificationSRStatus
    {
        STATUS1,
        STATUS2,
        STATUS3,
        STATUS4,
        STATUS5,
        STATUS6,
        STATUS7
    }
}
