/*
 * Appends timestamped Info or Error lines to one log file in a folder under the user temp path.
 * The static constructor fixes the path and creates the folder before the first write. Each call
 * then opens the file, appends one line and closes it.
 */
using System;
using System.Globalization;
using System.IO;

namespace SupportAssistCleanup
{
    static class Logger
    {
        static readonly string cleanUplogPath;
        /// <summary>
        /// The invariant culture keeps the day-month-year timestamp the same on every locale. The
        /// format ends in a space, so there are two spaces before the level text.
        /// </summary>
        static string dateTime { get { return (DateTime.Now).ToString("dd-MM-yyyy HH:mm:ss.fff ", CultureInfo.InvariantCulture); } }

        static Logger()
        {
            cleanUplogPath = (Path.Combine(path1: Path.GetTempPath(), path2: "SupportAssistAgent", path3: "SupportAssistCleanUp.log"));
            Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "SupportAssistAgent"));
        }
        public static void Info(string message)
        {
            File.AppendAllLines(cleanUplogPath, new string[] { dateTime + " Info: " + message });
        }

        public static void Error(String message)
        {

            File.AppendAllLines(cleanUplogPath, new string[] {dateTime + " Error: " + message });
        }
    }
}
