/*
 * Names the 14 hardware-issue fields, valued 0 to 13 in declaration order; AlertId, the last, is
 * 13.
 */
namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Enum for Hardware Issue feature
    /// </summary>
    public enum EHardwareIssue
    {
        LastHwIssueTime,
        HwIssue,
        IssueCaseDetails,
        CRUOnsite,
        BatchId,
        CRUOnsiteChecked,
        ShowChat,
        ChatUrl,
        SRNumber,
        FailedComponentDescriptionKey,
        FailureState,
        PurchaseUrl,
        RedirectToPurchase,
        AlertId
    }
}
