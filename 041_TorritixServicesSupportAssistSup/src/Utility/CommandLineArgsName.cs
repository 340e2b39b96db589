/*
 * Command-line argument names, numbered implicitly from Mode 0 to SessionId 5.
 */
namespace Torritix.Services.SupportAssist.SupportAssistUI.Utility
{
    public enum CommandLineArgsName
    {
        Mode,

        Action,

        Language,

        Notification,

        referrer,

        SessionId
    }
}
