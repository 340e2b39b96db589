/*
 * Holds the driver-operation context in static properties, so every caller in the process reads
 * and writes one shared copy with no locking here.
 */
namespace Torritix.Services.SupportAssist.DriverManager.Core
{
    public static class DriverManagerState
    {
        public static string Source { get; set; }

        public static string Handler { get; set; }

        public static string ScanType { get; set; }

        public static string CurrentOperation { get; set; }

        public static string CurrentStage { get; set; }

        public static bool IsRestorePointCreated { get; set; }        
    }
}
