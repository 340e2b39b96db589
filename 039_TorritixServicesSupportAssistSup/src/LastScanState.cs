/*
 * Four scan outcomes; Success is 0, so an unset value reads as Success, not Default.
 */
namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    public enum LastScanState
    {
        Success,
        Warning,
        Danger,
        Default
    }

}
