/*
 * Declares an in-memory log buffer that is appended to, read whole, then cleared.
 */
namespace Torritix.Services.SupportAssist.DetectAdminService.Diagnostics
{
    internal interface ILogger
    {
        void LogMessage(string message);

        string GetLogMessage();

        void ResetLogMessage();
    }
}
