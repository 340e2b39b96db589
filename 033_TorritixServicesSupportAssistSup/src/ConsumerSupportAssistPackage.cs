/*
 * Maps activity names to the consumer log folders that are collected into a support package, and
 * adds a CDM folder to the ClickFeed directory tree. Some folders are built under the machine-wide
 * CommonApplicationData folder. Others come from ApplicationConstant roots or subfolders of the
 * software activity log path. DDV summary masking is an intentional no-op for consumer, so that
 * file is left unchanged.
 */
namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    using System;
    using Torritix.Services.SupportAssist.UtilityFiles;
    using DomainModel;
    using SupportAssist.Logger;
    using System.IO;

    /// <summary>
    /// SupportAssistPackage Class
    /// </summary>
    public class ConsumerSupportAssistPackage : SupportAssistPackageBase
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(ConsumerSupportAssistPackage));

        /// <summary>
        /// Get folder path for given activity.
        /// </summary>
        /// <param name="activity"> For which folder path needs to captured.</param>
        /// <returns>Folder path corresponding to the activity.</returns>
        public override string GetFolderPath(string activity)
        {
            // An activity that matches no case returns null. The match is case-sensitive, so
            // "network" returns null while "Network" gives a path.
            string activityLogFilePath = null;
            switch (activity)
            {
                case "ExtendedLogs":
                    // The ExtendedLogs, ToolKit and SRE paths are built from CommonApplicationData
                    // here, not from ApplicationConstant, and ExtendedLogs is a subfolder of the
                    // SRE path.
                    activityLogFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SupportAssist", "Client", "SRE", "ExtendedLogs");
                    break;
                case "ToolKit":
                    activityLogFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SupportAssist", "Client", "TechnicianToolkit", "Logs");
                    break;
                case "CleanFiles":
                    // CleanFiles, Network, Performance, AV and DIY are all subfolders of the
                    // software activity log path that "SoftwareActivity" returns.
                    activityLogFilePath = Path.Combine(ApplicationConstant.SoftwareActivityLogs, "CleanFiles");
                    break;
                case "Hardware":
                    activityLogFilePath = ApplicationConstant.HardwareActivityLogs;
                    break;
                case "Network":
                    activityLogFilePath = Path.Combine(ApplicationConstant.SoftwareActivityLogs, "Network");
                    break;
                case "Performance":
                    activityLogFilePath = Path.Combine(ApplicationConstant.SoftwareActivityLogs, "Performance");
                    break;
                case "AV":
                    activityLogFilePath = Path.Combine(ApplicationConstant.SoftwareActivityLogs, "AV");
                    break;
                case "DIY":
                    activityLogFilePath = Path.Combine(ApplicationConstant.SoftwareActivityLogs, "DIY");
                    break;
                case "SoftwareActivity":
                    activityLogFilePath = ApplicationConstant.SoftwareActivityLogs;
                    break;
                case "SRE":
                    activityLogFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SupportAssist", "Client", "SRE");
                    break;
                case "ClickFeed":
                    activityLogFilePath = ApplicationConstant.ClickFeedLogFilePath;
                    break;
                case "Driver":
                    activityLogFilePath = ApplicationConstant.DriverLogFilePath;
                    break;
                case "CDM":
                    activityLogFilePath = ApplicationConstant.CDMLogFilePath;
                    break;
                default:
                    break;
            }
            return activityLogFilePath;
        }

        /// <summary>
        /// Create the ClickFeed Application Root Directory
        /// </summary>
        /// <param name="batchId"> BatchId</param>
        /// <returns>Folder path of the ClickFeed Application Root Directory</returns>
        internal override string CreateClickFeedRootDirectoryStructure(string batchId, bool IsOnDemand)
        {
            // The base class creates the root structure first, and only then is the CDM subfolder
            // added under it.
            string clickfeedFolderPath = base.CreateClickFeedRootDirectoryStructure(batchId, IsOnDemand);
            DirectoryUtility.CreateDirectory(Path.Combine(clickfeedFolderPath, "CDM"));
            // The root path is returned, not the CDM subfolder.
            return clickfeedFolderPath;
        }

        /// <summary>
        /// Mask ddv summary data
        /// </summary>
        /// <param name="destinationFileName">Destination file name</param>
        internal override void MaskDdvSummary(string destinationFileName)
        {
            //Masking is not present for consumer
        }
    }
}
