using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Torritix.Services.SupportAssist.UtilityFiles
{
    public static class DirectoryUtility
    {
        public static void CreateDirectory(string directoryPath)
        {
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }
        }

        /// <summary>
        /// Files of the folder (top level) matching the pattern; none when the folder is missing.
        /// </summary>
        public static IEnumerable<FileInfo> GetFileInfos(string directoryPath, string searchPattern = "*")
        {
            if (string.IsNullOrEmpty(directoryPath) || !Directory.Exists(directoryPath))
            {
                return Enumerable.Empty<FileInfo>();
            }
            return new DirectoryInfo(directoryPath).GetFiles(searchPattern);
        }

        public static IEnumerable<FileInfo> GetFileInfosForJson(string directoryPath)
        {
            return GetFileInfos(directoryPath, "*.json");
        }

        public static string[] GetFiles(string directoryPath, string searchPattern, SearchOption searchOption)
        {
            if (string.IsNullOrEmpty(directoryPath) || !Directory.Exists(directoryPath))
            {
                return new string[0];
            }
            return Directory.GetFiles(directoryPath, searchPattern, searchOption);
        }

        /// <summary>
        /// Deletes the files directly in the folder; sub-folders stay.
        /// </summary>
        public static void DeleteFilesInDirectory(string directoryPath)
        {
            foreach (FileInfo file in GetFileInfos(directoryPath))
            {
                file.Delete();
            }
        }

        /// <summary>
        /// The machine's temp folder (the system TEMP, not the user's), falling back to this process's.
        /// </summary>
        public static string GetSystemTempFolderPath()
        {
            string machineTemp = Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.Machine);
            return string.IsNullOrEmpty(machineTemp) ? Path.GetTempPath() : Environment.ExpandEnvironmentVariables(machineTemp);
        }
    }
}
