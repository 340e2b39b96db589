using System;
using System.IO;
using log4net;

namespace TouchpointAnalyticsClientService.Code.TouchpointAnalyticsClient.Service.Monitors.Helper
{
    /// <summary>
    /// Folder operations of the monitors that report failure instead of throwing.
    /// </summary>
    public static class IOHandler
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(IOHandler));

        /// <summary>
        /// Deletes the folder with everything in it; true when it is gone afterwards.
        /// </summary>
        public static bool DeleteFolder(string path)
        {
            try
            {
                if (Directory.Exists(path))
                    Directory.Delete(path, true);
                return !Directory.Exists(path);
            }
            catch (Exception ex)
            {
                LOG.Warn($"Unable to delete '{path}' :: {ex.Message}");
                return false;
            }
        }

        public static bool CreateFolder(string path)
        {
            try
            {
                Directory.CreateDirectory(path);
                return true;
            }
            catch (Exception ex)
            {
                LOG.Warn($"Unable to create '{path}' :: {ex.Message}");
                return false;
            }
        }
    }
}
