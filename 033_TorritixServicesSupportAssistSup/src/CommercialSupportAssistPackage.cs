/*
 * Builds commercial support packages on top of the base package builder. Each package override
 * lets the base build the package, gets a root folder from CreateRootDirectoryStructure, copies
 * the service status JSON into it, then returns the base's result. DDV summaries are masked after
 * folder creation: MAC addresses, hostname and Bluetooth details become "TOKEN" and the software
 * inventory is dropped, unless the matching preference flags allow them. Collected MAC addresses
 * are written to the device details. GetFolderPath maps an activity name to a folder under the
 * common application data directory.
 */
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.LormeNo;
using Torritix.Services.SupportAssist.Logger;
using System;
using System.IO;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Unity;
using Torritix.Services.SupportAssist.LormeNo.TorritixDataVault;
using System.Text;
using Torritix.Services.SupportAssist.DataAccessLayer;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    public class CommercialSupportAssistPackage : SupportAssistPackageBase
    {

        #region Fields

        private static readonly ILogger Logger = LogManager.GetLogger(typeof(CommercialSupportAssistPackage), "");

        #endregion

        #region Dependency Injection

        /// <summary>
        /// Injecting DDVDataTransformer Object
        /// </summary>
        [Dependency]
        public IDDVDataTransformer DdvDataTransformer
        {
            // Set by the Unity container through the Dependency attribute;
            // MaskDdvSummarySoftwareInventory uses it to parse the summary file into an object it
            // can edit.
            get; set;
        }

        #endregion

        /// <summary>
        /// Creates the DataCollector package.
        /// </summary>
        /// <param name="ddvAlertFileName">Alert file name</param>
        public override string CreateDDVPackage(string ddvAlertFileName, string ddvSummaryFileName)
        {
            // The base builds the package first; the service status file is then added under the
            // root folder, and the base's directory is returned unchanged.
            string inputDir = base.CreateDDVPackage(ddvAlertFileName, ddvSummaryFileName);
            string rootDir = CreateRootDirectoryStructure(inputDir, false);
            CreateServiceStatusData(rootDir);
            return inputDir;
        }

        /// <summary>
        /// CreatePCDoctorPackage
        /// </summary>
        public override string CreatePCDoctorPackage(string pcdrSysInfoFileName, string pcdrDiagsInfoFileName, string batchId)
        {
            // Same order as CreateDDVPackage, with the batch id returned by the base used to find
            // the root folder.
            batchId = base.CreatePCDoctorPackage(pcdrSysInfoFileName, pcdrDiagsInfoFileName, batchId);
            string rootDir = CreateRootDirectoryStructure(batchId, false);
            CreateServiceStatusData(rootDir);
            return batchId;
        }

        #region Commercial Specific Package Creation

        /// <summary>
        /// This method returns the path to folder which has the input folder combined to the path based on the input string
        /// </summary>
        /// <param name="activity">Input string</param>
        /// <returns>The path to destination folder </returns>
        public override string GetFolderPath(string activity)
        {
            // Unlisted activities, a null activity and "CDM" all return null; matching is
            // case-sensitive.
            string rootPath = null;

            switch (activity)
            {
                case "ExtendedLogs":
                    // For example, "ExtendedLogs" gives the common application data folder, then
                    // the ClientLogsFolderName constant, then ExtendedLogs.
                    rootPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), DataAccess.GetConstantValue(EConstants.ClientLogsFolderName.ToString()), "ExtendedLogs");
                    break;
                case "ToolKit":
                    rootPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), DataAccess.GetConstantValue(EConstants.ItaskRootDirectoryNameSA.ToString()), "Logs");
                    break;
                case "CleanFiles":
                    rootPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), DataAccess.GetConstantValue(EConstants.SupportAssistPackageFolderName.ToString()), "CleanFiles");
                    break;
                case "Hardware":
                    // Hardware, SoftwareActivity, SRE, ClickFeed and Driver return the configured
                    // folder itself, with no subfolder.
                    rootPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), DataAccess.GetConstantValue(EConstants.PCDoctorFolderName.ToString()));
                    break;
                case "Network":
                    rootPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), DataAccess.GetConstantValue(EConstants.SupportAssistPackageFolderName.ToString()), "Network");
                    break;
                case "Performance":
                    rootPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), DataAccess.GetConstantValue(EConstants.SupportAssistPackageFolderName.ToString()), "Performance");
                    break;
                case "AV":
                    rootPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), DataAccess.GetConstantValue(EConstants.SupportAssistPackageFolderName.ToString()), "AV");
                    break;
                case "DIY":
                    rootPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), DataAccess.GetConstantValue(EConstants.SupportAssistPackageFolderName.ToString()), "DIY");
                    break;
                case "SoftwareActivity":
                    rootPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), DataAccess.GetConstantValue(EConstants.SupportAssistPackageFolderName.ToString()));
                    break;
                case "SRE":
                    rootPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), DataAccess.GetConstantValue(EConstants.ClientLogsFolderName.ToString()));
                    break;
                case "ClickFeed":
                    rootPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), DataAccess.GetConstantValue(EConstants.ClickFeedFolderName.ToString()));
                    break;
                case "Driver":
                    rootPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), DataAccess.GetConstantValue(EConstants.WindowsUpdateLogsFolderName.ToString()));
                    break;
                case "CDM":
                    rootPath = null;
                    break;
            }
            return rootPath;
        }

        /// <summary>
        /// CreateDDVFolderStructure
        /// </summary>
        /// <param name="rootDir">Root Directory Name</param>
        /// <param name="ddvAlertFileName">DDV AlertFileName</param>
        /// <param name="ddvSummaryFileName">DDV SummaryFileName</param>
        /// <param name="batchId">BatchId</param>
        internal override void CreateDDVFolderStructure(string rootDir, string ddvAlertFileName, string ddvSummaryFileName, string batchId)
        {
            // Masking runs after the base has built the folder structure, and it uses the
            // inherited destDDVSummaryFile path rather than a parameter.
            base.CreateDDVFolderStructure(rootDir, ddvAlertFileName, ddvSummaryFileName, batchId);
            MaskDdvSummarySoftwareInventory(destDDVSummaryFile);
        }

        /// <summary>
        /// MaskDdvSummary
        /// </summary>
        /// <param name="destinationFileName">destinationFileName</param>
        internal override void MaskDdvSummary(string destinationFileName)
        {
            // Both entry points share one masking routine, so the same preference flags apply.
            MaskDdvSummarySoftwareInventory(destinationFileName);
        }

        /// <summary>
        /// Commercial specific manual packaging.
        /// </summary>
        /// <param name="numberOfDays">Number of days to extract the log</param>
        /// <param name="path">destination path</param>
        /// <param name="isSoftwareFileExists">Does Software file exists</param>
        /// <returns>Zip file path</returns>
        public override string CreateManualPackage(int numberOfDays, string path, bool isSoftwareFileExists)
        {
            string inputDir = base.CreateManualPackage(numberOfDays, path, isSoftwareFileExists);
            string rootDir = CreateRootDirectoryStructure(inputDir, false);
            CreateServiceStatusData(rootDir);
            return inputDir;
        }

        /// <summary>
        /// Commercial specific LogPackage
        /// </summary>
        /// <param name="numberOfDays">numbers of days</param>
        /// <returns>DestinationPath</returns>
        public override string CreateLogPackage(int numberOfDays, bool isDiagsFile = false)
        {
            string inputDir = base.CreateLogPackage(numberOfDays, isDiagsFile);
            // Only here does the second argument vary: true for a plain log package, false when
            // isDiagsFile is set.
            string rootDir = CreateRootDirectoryStructure(inputDir, !isDiagsFile);
            CreateServiceStatusData(rootDir);
            return inputDir;
        }

        /// <summary>
        /// CreateServiceStatusData
        /// </summary>
        /// <param name="rootDir">root Directory</param>
        private void CreateServiceStatusData(string rootDir)
        {
            try
            {
                // Joined with "/" instead of Path.Combine; Windows file APIs accept either
                // separator.
                string serviceStatusFileSource = DataAccess.GetAppSettingValue(EAppSetting.ConnectionAgentFilePath) + "/SupportAssistServiceStatus.json";

                if (File.Exists(serviceStatusFileSource))
                {
                    string serviceStatusFilePath = rootDir + "/SupportAssistServiceStatus.json";

                    // Any copy already in the package is deleted so that the fresh status file
                    // replaces it.
                    if (File.Exists(serviceStatusFilePath))
                    {
                        Logger.Info(string.Format("{0} already exists, hence deleting it", serviceStatusFilePath));
                        FileUtility.DeleteFile(serviceStatusFilePath);
                    }

                    // Checked again so the copy is skipped if the old file is still there after
                    // deletion.
                    if (!File.Exists(serviceStatusFilePath))
                    {
                        FileUtility.CopyFile(serviceStatusFileSource, serviceStatusFilePath);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure leaves the package without the status file, and package creation
                // carries on.
                Logger.Error("Unable to CreateServiceStatusData to the package", ex);
            }
        }

        /// <summary>
        /// MaskSensitiveData
        /// </summary>
        private void MaskDdvSummarySoftwareInventory(string destDDVSummaryFile)
        {
            bool summaryWritten = false;
            try
            {
                // An empty summary is left untouched. A missing file makes FileInfo.Length throw
                // FileNotFoundException, and the catch then tries to delete it.
                if (new FileInfo(destDDVSummaryFile).Length > 0)
                {
                    // Both flags count as disabled when empty or equal to FALSE in any case; any
                    // other value, such as TRUE, keeps the data.
                    string isMacId = DataAccess.GetPreferenceValue(EPreference.MACIpAddressCommFlag);
                    string isSoftwareInventory = DataAccess.GetPreferenceValue(EPreference.SoftwareInventoryCommFlag);

                    DCSA_Summary_Log parsedContent = DdvDataTransformer.GetSummary(destDDVSummaryFile);

                    // MAC addresses are collected, comma-separated, only when MAC sharing is
                    // enabled; for example, a LAN adapter A and a WLAN adapter B give "A,B", with
                    // LAN entries first.
                    StringBuilder macIds = new StringBuilder();
                    if (parsedContent != null && parsedContent.Hardware_Info != null)
                    {
                        if (parsedContent.Hardware_Info.LanAdapter != null)
                        {
                            foreach (DCSA_Summary_LogHardware_InfoLanAdapter lanAdapter in parsedContent.Hardware_Info.LanAdapter)
                            {
                                if (lanAdapter.MAC != null)
                                {
                                    if ((string.IsNullOrEmpty(isMacId) || isMacId.ToUpper() == "FALSE"))
                                    {
                                        // Values are replaced in the parsed object, not in the
                                        // file text; the file is rewritten further down.
                                        lanAdapter.MAC = "TOKEN";
                                    }
                                    else
                                    {
                                        if (string.IsNullOrEmpty(macIds.ToString()))
                                            macIds.Append(lanAdapter.MAC);
                                        else
                                            macIds.Append("," + lanAdapter.MAC);
                                    }
                                }
                            }
                        }
                        if (parsedContent.Hardware_Info.WlanAdapter != null)
                        {
                            foreach (DCSA_Summary_LogHardware_InfoWlanAdapter wirelessLanAdapter in parsedContent.Hardware_Info.WlanAdapter)
                            {
                                if (wirelessLanAdapter.MAC != null)
                                {
                                    if ((string.IsNullOrEmpty(isMacId) || isMacId.ToUpper() == "FALSE"))
                                    {
                                        wirelessLanAdapter.MAC = "TOKEN";
                                    }
                                    else
                                    {
                                        if (string.IsNullOrEmpty(macIds.ToString()))
                                            macIds.Append(wirelessLanAdapter.MAC);
                                        else
                                            macIds.Append("," + wirelessLanAdapter.MAC);
                                    }
                                }
                            }
                        }
                        if (parsedContent.Hardware_Info.Hostname != null)
                        {
                            // Hostname masking follows the MAC flag, not a separate preference.
                            if ((string.IsNullOrEmpty(isMacId) || isMacId.ToUpper() == "FALSE"))
                                parsedContent.Hardware_Info.Hostname = "TOKEN";
                        }
                        if ((string.IsNullOrEmpty(isMacId) || isMacId.ToUpper() == "FALSE"))
                        {
                            // Bluetooth address and name are masked under the same flag; with
                            // sharing enabled they stay as they are and are not collected.
                            if (parsedContent.Hardware_Info.BTModule != null)
                            {
                                foreach (DCSA_Summary_LogHardware_InfoBTModule bluetooth in parsedContent.Hardware_Info.BTModule)
                                {
                                    if (bluetooth.Address != null)
                                    {
                                        bluetooth.Address = "TOKEN";
                                    }
                                    if (bluetooth.Name != null)
                                    {
                                        bluetooth.Name = "TOKEN";
                                    }
                                }
                            }
                        }
                    }
                    if (parsedContent != null)
                    {
                        if (string.IsNullOrEmpty(isSoftwareInventory) || isSoftwareInventory.ToUpper() == "FALSE")
                        {
                            // Dropping the section removes the software inventory from the
                            // rewritten file.
                            parsedContent.Software_Inventory = null;
                        }
                    }
                    // The summary is overwritten in place; when parsing returned null nothing is
                    // written, yet summaryWritten is still set.
                    if (parsedContent != null)
                        FileUtility.SerializerUTF8(parsedContent.GetType(), parsedContent, destDDVSummaryFile);
                    // From this point on, a failure such as one in UpdateDeviceDetails no longer
                    // deletes the summary.
                    summaryWritten = true;

                    // Device details are updated only when at least one MAC was collected, so
                    // never when MAC sharing is disabled.
                    if (!string.IsNullOrEmpty(macIds.ToString()))
                    {
                        //Update MAC address details in DB for web service
                        if (!DataAccess.UpdateDeviceDetails(macIds.ToString()))
                        {
                            Logger.Warn("Could not update Device details for MACAddress");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured during Mask DdvSummary SoftwareInventory {0}" + ex);
                // A summary that could not be masked is removed from the package.
                if (!summaryWritten)
                {
                    // Deletion has its own try, so a failure there is logged instead of escaping
                    // the catch block.
                    try
                    {
                        FileUtility.DeleteFile(destDDVSummaryFile);
                    }
                    catch (Exception deleteEx)
                    {
                        Logger.Error("Unable to remove DdvSummary from the package", deleteEx);
                    }
                }
            }
        }

        #endregion
    }
}
