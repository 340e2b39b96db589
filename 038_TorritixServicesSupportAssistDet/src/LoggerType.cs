using Torritix.Services.SupportAssist.DetectAdminService.Diagnostics;

namespace Torritix.Services.SupportAssist.DetectAdminService
{
    /// <summary>
    /// Enum represents the types of for the Logging
    /// </summary>
    public enum LoggerType
    {
        Info,
        Error,
        Debug,
        Fatal,
        Warn
    }
}
