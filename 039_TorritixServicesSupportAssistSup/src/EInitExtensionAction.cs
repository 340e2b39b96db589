/*
 * Three actions valued 0 to 2, so an unset field reads as Default.
 */
namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    public enum EInitExtensionAction
    {
        Default,
        Skip,
        AllowOptimization
    }
}
