using System.IO;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Properties
{
    /// <summary>
    /// Folders and names of the Touchpoint Analytics service (the monitors, the history of what was
    /// collected, the driver-crash dumps), all under the data folder.
    /// </summary>
    public static partial class TouchpointAnalyticsClientConstants
    {
        public static string HistoryFolder => Path.Combine(CommonDataFolderPath, "History");

        /// <summary>
        /// The V1 monitors' working folder: Samples, Aggregations and Testing below it.
        /// </summary>
        public static string MONITOR_DATA_FOLDER => Path.Combine(CommonDataFolderPath, "Monitors");

        /// <summary>
        /// Packet files of the samples taken in the running aggregation window, one folder per monitor.
        /// </summary>
        public static string SAMPLE_PACKET_FOLDER => Path.Combine(MONITOR_DATA_FOLDER, "Samples");

        /// <summary>
        /// Aggregated results waiting for transfer, one folder per monitor.
        /// </summary>
        public static string AGGREGATIONS_FOLDER => Path.Combine(MONITOR_DATA_FOLDER, "Aggregations");

        public static string SAMPLE_TESTING_FOLDER => Path.Combine(MONITOR_DATA_FOLDER, "Testing");

        /// <summary>
        /// The aggregated results that were transferred, one file per monitor.
        /// </summary>
        public static string MONITOR_HISTORY_FOLDER => Path.Combine(HistoryFolder, "Monitors");

        /// <summary>
        /// Where the driver-crash recorder copies the system's minidump files.
        /// </summary>
        public static string DriverCrashDataFolder => Path.Combine(CommonDataFolderPath, "DriverCrash");

        /// <summary>
        /// The client program the service schedules, in ProgramFilesFolder.
        /// </summary>
        public const string ExeName = "TouchpointAnalyticsClient.exe";
    }
}
