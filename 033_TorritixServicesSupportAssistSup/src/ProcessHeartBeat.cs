/*
 * Decides when to send a periodic heartbeat, builds the request from device, alert, scan, crash
 * and warranty data, and acts on the response. ProcessHB is the main path. It checks the interval
 * against a stored Unix timestamp, reads the newest summary XML, runs the warranty and network
 * gates, retries registration, saves the new timestamp and calls the heartbeat service. The
 * response's checksum block is then passed to CheckForCheckSumvalue, which compares each list
 * against stored checksums through DataAccess and can download files or start an auto upgrade.
 * CheckandUpdateWarrantyDuringUpgrade either refreshes the warranty or falls back to ProcessHB.
 */
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.AutoUpgradeHelper;
using Torritix.Services.SupportAssist.CommunicationPipe;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.LormeNo;
using TorritixDataVault = Torritix.Services.SupportAssist.LormeNo.TorritixDataVault;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.SupportAssistDTO;
using Torritix.Services.SupportAssist.SystemDetailsProvider;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WebServiceInfrastructure;
using Unity;
using System;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Threading.Tasks;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    /// <summary>
    /// ProcessHeartBeat class contains method responsible for HeartBeat Task
    /// </summary>
    public class ProcessHeartBeat : IProcessHeartBeat
    {
        /// <summary>
        /// File filter path
        /// </summary>
        private const string SummaryFilesExpression = "*DCSA*.xml";

        /// <summary>
        /// Shared by all instances; the logger is named after the declaring type, found by
        /// reflection at class initialisation.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The properties marked with this attribute are filled by the Unity container through
        /// property injection, so they are set only when the instance is resolved from the
        /// container.
        /// </summary>
        [Dependency]
        public IDataAccess DataAccess { get; set; }

        [Dependency]
        public IDeviceDetailsProvider DeviceDetailsProvider { get; set; }

        [Dependency]
        public IDDVSettings DDVSettings { get; set; }

        [Dependency]
        public IDDVSummaryInfo DdvSummaryInfo { get; set; }

        [Dependency]
        public IHeartBeatService HeartBeatService { get; set; }

        [Dependency]
        public IAutoUpdate AutoUpdate { get; set; }

        [Dependency]
        public ISupportAssistProcessor SupportAssistProcessor { get; set; }

        [Dependency]
        public ICommunication Communication { get; set; }

        [Dependency]
        public IAnonymousRegistration AnonymousRegistration { get; set; }

        /// <summary>
        /// Method to perform the HeartBeat Process
        /// </summary>
        /// <param name="uploadSetting"></param>
        public void ProcessHB(bool uploadSetting)
        {
            // Declared outside the try so the catch block can reset the response flags when a
            // failure happens after the service has answered.
            HBResponseDetails hbResponseDetails = null;
            try
            {
                // Stored as a Unix timestamp string; empty means no heartbeat has been recorded
                // yet, which both interval checks treat as due.
                string hbLastScanTimeString = DataAccess.GetAppSettingValue(EAppSetting.HBLastScanTimeStamp);
                DeviceDetails deviceDetails = DataAccess.GetDeviceDetails();

                // Everything else runs only when the interval has passed; otherwise the method
                // goes straight to the final log line.
                if (IsHeartBeatPriodicity(hbLastScanTimeString, deviceDetails.FirstBootDate))
                {
                    Logger.Info("Start - Process HB");

                    IOrderedEnumerable<FileInfo> ddvSummaryFiles = null;

                    // A missing data directory leaves the file list null, and the heartbeat is
                    // then sent with a null software bundle.
                    if (Directory.Exists(DDVSettings.DDVDataDirectory))
                    {
                        // list of DCSA xml files, excluding alert files
                        ddvSummaryFiles = DirectoryUtility.GetFileInfos(DDVSettings.DDVDataDirectory, SummaryFilesExpression)
                                          .Where(x => !x.Name.Split('_').Contains("Alerts"))
                                                          .OrderByDescending(f => f.CreationTime);
                    }

                    TorritixDataVault.DCSA_Summary_Log softwareBundle = null;

                    if (ddvSummaryFiles != null && ddvSummaryFiles.Any())
                    {
                        // The first entry is the newest file; FullName is absolute, so
                        // Path.Combine below returns it unchanged.
                        var ddvSummaryFile = ddvSummaryFiles.FirstOrDefault();
                        string fileName = ddvSummaryFile != null ? ddvSummaryFile.FullName : string.Empty;

                        Logger.Info("Getting Device Details from DDV");
                        softwareBundle = DdvSummaryInfo.ReadSupportAssistAgentSoftwareBundle(Path.Combine(DDVSettings.DDVDataDirectory, fileName));
                    }

                    // Stops the run only when all three hold: the entitlement has the
                    // renewable-warranty feature, the control logic rejects the heartbeat flow,
                    // and the 30-day non-configurable interval has not passed. This return skips
                    // saving the timestamp, so the next run checks again.
                    if (DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.WarrantyDateFormRenewableWarranty) && !SupportAssistProcessor.CheckControlLogic(ERenewablePeriodFlow.HB) && !IsProcessNonConfigurableHB(hbLastScanTimeString, deviceDetails.ManufacturingDate))
                    {
                        Logger.Info("System is out of renewable warranty.");
                        return;
                    }

                    //Validate if Network is Available.
                    if (!Communication.IsNetworkConnectionAvailable())
                    {
                        Logger.Info("Network connection not available HeartBeat will not call");
                        return;
                    }

                    //Retry Registration if required.
                    try
                    {
                        string SkipRegistration = DataAccess.GetAppSettingValue(EAppSetting.SkipRegistration);
                        // Server registration is retried only when the setting is present and
                        // parses to false; an empty setting skips it.
                        if (!String.IsNullOrEmpty(SkipRegistration) && !Boolean.Parse(SkipRegistration))
                        {
                            SupportAssistProcessor.RegistrationWithServer();
                        }

                        string anonymousRegistrationCSN = DataAccess.GetAppSettingValue(EAppSetting.AnonymousRegistrationCSN);
                        // Anonymous registration runs only while no CSN has been stored yet.
                        if (string.IsNullOrEmpty(anonymousRegistrationCSN))
                        {
                            AnonymousRegistration.DoAnonymousRegistration(false, false);
                        }   
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Error happened during retry of Registration" + ex.Message);
                    }

                    // The timestamp is saved before the service call, so a failed or slow send
                    // still counts as the latest heartbeat for the interval checks.
                    DataAccess.SaveAppSettingValue(EAppSetting.HBLastScanTimeStamp, DateTime.Now.ToUnixTimeStamp().ToString(), false);
                    var alertInformations = DataAccess.GetAlertInformationforHB();

                    // To check if the device is registered
                    bool isRegistered = SupportAssistProcessor.IsUserRegistered();
                    // To get software scan history
                    var softwareScanDetails = DataAccess.GetAntiVirusScanHistoryForHB();
                    // to get New AppCrash In Last 24 Hours
                    var appCrash = DataAccess.GetAppCrashBsodCountInLast24Hours();
                    // to get warranty info
                    var warranty = DataAccess.GetWarranty();
                    // With no stored warranty, DateTime.MinValue is sent as the last entitlement
                    // query date.
                    var lastQueriedEntitlementDate = warranty != null ? warranty.ModifiedDate : DateTime.MinValue;

                    Logger.Info("Calling HeartBeat API");


                    var hbRequestDetails = new HBRequestDetails()
                    {
                        DeviceDetails = deviceDetails,
                        IsRegistered = isRegistered,
                        Alerts = alertInformations,
                        SoftwareScanDetails = softwareScanDetails,
                        ApplCrash = appCrash,
                        UploadSetting = uploadSetting,
                        LastQueriedEntitlementDate = lastQueriedEntitlementDate
                    };

                    var checkSumHb = new CheckSumHBResponse();

                    hbRequestDetails.DeviceDetails.lastBootUpTime = deviceDetails.lastBootUpTime;

                    // The software bundle may be null when no summary file was found or the
                    // directory is missing.
                    hbResponseDetails = HeartBeatService.SendHeartBeat(hbRequestDetails, softwareBundle);


                    //Super Override to Call Warranty.
                    if (hbResponseDetails != null && hbResponseDetails.CallWarranty)
                    {
                        Logger.Info("Calling Warranty from Heart Beat");
                        SupportAssistProcessor.isWarrantyListCallRequired = true;
                        bool isWarranUpdated;
                        SupportAssistProcessor.ForcilyUpdateWarranty(out isWarranUpdated);
                        hbResponseDetails.CallWarranty = false;
                        hbResponseDetails.Status = false;
                    }

                    if (hbResponseDetails != null && hbResponseDetails.checksumHBResponse != null)
                    {
                        Logger.Info("HeartBeat Response has data");
                        // Only the checksum block drives the follow-up downloads and upgrade; it
                        // is cleared afterwards.
                        CheckForCheckSumvalue(hbResponseDetails.checksumHBResponse);

                        hbResponseDetails.checksumHBResponse = null;
                    }
                    else
                    {
                        Logger.Info("HeartBeat Response is null");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception in the try, including a failed timestamp parse, a null
                // DeviceDetails or a service error, ends here.
                if (hbResponseDetails != null)
                {
                    hbResponseDetails.CallWarranty = false;
                    hbResponseDetails.Status = false;
                    hbResponseDetails.checksumHBResponse = null;
                }
                // Saving the timestamp here also delays the next attempt by the normal interval
                // after a failure.
                DataAccess.SaveAppSettingValue(EAppSetting.HBLastScanTimeStamp, DateTime.Now.ToUnixTimeStamp().ToString(), false);
                Logger.Error("Error occured in processing HeartBeat : " + ex.Message);
            }
            // The early returns for the warranty and network gates leave from inside the try and
            // never reach this line.
            Logger.Info("Work flow for processing HeartBeat notification Ended");
        }

        /// <summary>
        /// Method to check HeartBeat Periodicity
        /// </summary>
        /// <param name="lastHBScan"></param>
        /// <param name="firstSystemBootDate"></param>
        /// <returns></returns>
        private bool IsHeartBeatPriodicity(string lastHBScan, DateTime firstSystemBootDate)
        {
            // Only a case-insensitive "TRUE" enables the shorter intervals; any other value keeps
            // the 24-hour rule.
            bool isHalfPeriodicityEnabled = DataAccess.GetAppSettingValue(EAppSetting.IsHalfPeriodicityEnabled)
                                                      .Equals("TRUE", StringComparison.OrdinalIgnoreCase);
            string renewableWarrantyStartTime = DataAccess.GetAppSettingValue(EAppSetting.RenewableWarrantyStartTime);
            // The shorter-interval windows are measured from the stored renewable-warranty start
            // time, or from the first boot date when none is stored.
            DateTime renewableWarrantyStartDate = !string.IsNullOrEmpty(renewableWarrantyStartTime) ? Convert.ToInt64(renewableWarrantyStartTime).ConvertToSystemDateTimeFromUnixTimeStamp() : firstSystemBootDate;
            var isHBPeriodPassed = false;
            // The branches are tested in order, and the 24-hour rule wins first. Example with half
            // periodicity on and a heartbeat 8 hours ago: on day 10 after the start date, 6 hours
            // have passed, so it returns true; on day 30 it needs 12 hours and returns false;
            // after day 42 only the 24-hour rule applies.
            if (string.IsNullOrEmpty(lastHBScan))
            {
                isHBPeriodPassed = true;
            }
            else if (Convert.ToInt64(lastHBScan).ConvertToSystemDateTimeFromUnixTimeStamp().AddHours(24) <= DateTime.Now)
            {
                isHBPeriodPassed = true;
            }
            else if (isHalfPeriodicityEnabled && DateTime.Now <= renewableWarrantyStartDate.AddDays(21))
            {
                if (Convert.ToInt64(lastHBScan).ConvertToSystemDateTimeFromUnixTimeStamp().AddHours(6) <= DateTime.Now)
                {
                    isHBPeriodPassed = true;
                }
            }
            else if (isHalfPeriodicityEnabled && DateTime.Now <= renewableWarrantyStartDate.AddDays(42))
            {
                if (Convert.ToInt64(lastHBScan).ConvertToSystemDateTimeFromUnixTimeStamp().AddHours(12) <= DateTime.Now)
                {
                    isHBPeriodPassed = true;
                }
            }
            return isHBPeriodPassed;
        }

        /// <summary>
        /// To Check If Process HB scan should excute when the SACC is installed after 30 days from manufacturing date
        /// </summary>
        /// <param name="lastHbScan"></param>
        /// <param name="manufacturingDate"></param>
        /// <returns></returns>
        private bool IsProcessNonConfigurableHB(string lastHbScan, DateTime manufacturingDate)
        {
            // Returns true only when 30 days have passed since the last heartbeat or, with no
            // heartbeat yet, since a known manufacturing date. An unknown manufacturing date or a
            // parse error gives false.
            try
            {
                if (string.IsNullOrEmpty(lastHbScan))
                {
                    // DateTime.MinValue marks an unknown manufacturing date and falls through to
                    // return false.
                    if (manufacturingDate != DateTime.MinValue)
                        return manufacturingDate.AddDays(30) <= DateTime.Now;
                }
                else
                {
                    return Convert.ToInt64(lastHbScan).ConvertToSystemDateTimeFromUnixTimeStamp().AddDays(30) <= DateTime.Now;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occured in DailyWorkflowTask.IsProcessNonConfigurableHB: " + ex.Message, ex);
            }
            return false;
        }

        /// <summary>
        /// It checks if the checksum value in database is same as that of the response. If not  it will do apporipriate calls.
        /// </summary>
        private void CheckForCheckSumvalue(CheckSumHBResponse checkSumData)
        {
            // One try covers all four lists, so an exception in one list skips the lists after it.
            try
            {
                Logger.Info("Check For Check Sum value is Begin");
                // Reused across the three driver lists; each list reads its own stored value
                // before comparing.
                string dbCheckSum = string.Empty;
                if (checkSumData.BlackList != null && checkSumData.BlackList.Count > 0)
                {
                    Logger.Info(string.Format("checking for value for {0}", EDriverType.BlackList.ToString()));
                    // Only the first entry whose filter matches this machine is acted on; the
                    // break after it stops the scan whether or not the download succeeded.
                    foreach (var obj in checkSumData.BlackList)
                    {
                        if (GetWMIValue(obj.Filter))
                        {
                            dbCheckSum = DataAccess.GetCheckSumDetails(EDriverType.BlackList);
                            // An ordinal comparison; a stored value that is missing or empty never
                            // matches a non-empty server checksum, so the file is downloaded.
                            if (!string.Equals(obj.CheckSum, dbCheckSum)) // Means which new file  
                            {
                                Logger.Info(string.Format("CheckSum is mismatch for {0} so Downloading DND Configuration File ", EDriverType.BlackList.ToString()));
                                bool isFileDownloaded = SupportAssistProcessor.DownloadDNDConfigurationFile(EDriverType.BlackList, obj.URL);
                                if (isFileDownloaded)
                                {
                                    // The new checksum is stored only after a successful download,
                                    // so a failed download is retried on the next heartbeat.
                                    SaveCheckSum(obj.CheckSum, EDriverType.BlackList);
                                }
                                else
                                {
                                    break;
                                }
                            }
                            else
                            {
                                Logger.Info(string.Format("CheckSum is match for {0} so not Downloading DND Configuration File ", EDriverType.BlackList.ToString()));
                            }
                            break;
                        }
                    }
                }

                if (checkSumData.HotList != null && checkSumData.HotList.Count > 0)
                {
                    Logger.Info(string.Format("checking for value for {0}", EDriverType.HotList.ToString()));
                    // Same pattern as the first list: first matching entry, compare, download, and
                    // store the checksum only on success.
                    foreach (var obj in checkSumData.HotList)
                    {
                        if (GetWMIValue(obj.Filter))
                        {
                            dbCheckSum = DataAccess.GetCheckSumDetails(EDriverType.HotList);
                            if (!string.Equals(obj.CheckSum, dbCheckSum)) // Means which new file  
                            {
                                Logger.Info(string.Format("CheckSum is mismatch for {0} so Downloading DND Configuration File ", EDriverType.HotList.ToString()));
                                bool isFileDownloaded = SupportAssistProcessor.DownloadDNDConfigurationFile(EDriverType.HotList, obj.URL);
                                if (isFileDownloaded)
                                {
                                    SaveCheckSum(obj.CheckSum, EDriverType.HotList);
                                }
                                else
                                {
                                    break;
                                }
                            }
                            else
                            {
                                Logger.Info(string.Format("CheckSum is match for {0} so not Downloading DND Configuration File ", EDriverType.HotList.ToString()));
                            }
                            break;
                        }
                    }
                }

                if (checkSumData.GreyList != null && checkSumData.GreyList.Count > 0)
                {
                    Logger.Info(string.Format("checking for value for {0}", EDriverType.GreyList.ToString()));
                    // Same pattern again for the third list type.
                    foreach (var obj in checkSumData.GreyList)
                    {
                        if (GetWMIValue(obj.Filter))
                        {
                            dbCheckSum = DataAccess.GetCheckSumDetails(EDriverType.GreyList);
                            if (!string.Equals(obj.CheckSum, dbCheckSum)) // Means which new file  
                            {
                                Logger.Info(string.Format("CheckSum is mismatch for {0} Downloading DND Configuration File ", EDriverType.GreyList.ToString()));
                                bool isFileDownloaded = SupportAssistProcessor.DownloadDNDConfigurationFile(EDriverType.GreyList, obj.URL);
                                if (isFileDownloaded)
                                {
                                    SaveCheckSum(obj.CheckSum, EDriverType.GreyList);
                                }
                                else
                                {
                                    break;
                                }
                            }
                            else
                            {
                                Logger.Info(string.Format("CheckSum is match for {0} so not Downloading DND Configuration File ", EDriverType.GreyList.ToString()));
                            }
                            break;
                        }
                    }
                }

                if (checkSumData.CatalogList != null && checkSumData.CatalogList.Count > 0)
                {
                    Logger.Info(string.Format("checking for value for {0} to check if Autoupgrade needs to be triggered", EDriverType.CatalogList.ToString()));
                    // The catalog checksum is compared with the stored SA_DB checksum, and a
                    // mismatch is the trigger for the upgrade check.
                    foreach (var obj in checkSumData.CatalogList)
                    {
                        if (GetWMIValue(obj.Filter))
                        {
                            string sadbChecksum = DataAccess.GetCheckSumDetails(EDriverType.SA_DB);
                            if (!string.Equals(obj.CheckSum, sadbChecksum))
                            {
                                Logger.Info(string.Format("CheckSum is mismatch for {0}, so starting the AutoUpgrade", EDriverType.CatalogList.ToString()));
                                string installedVersion = string.Empty;
                                installedVersion = DataAccess.GetInstalledVersion();

                                // Added to solve corner case scenario where user has uninstalled the app as soon as the autoupdate got triggered and installed only the debloater package. 
                                if (ApplicationConstant.IsFullPackageInstalled && !string.IsNullOrEmpty(installedVersion))
                                {
                                    string[] versions = installedVersion.Split(new char[] { '.' });
                                    versions[3] = Convert.ToString(Convert.ToInt32(versions[3]) + 1);
                                    installedVersion = string.Join(".", versions);
                                }

                                // If a higher version is found, the catalog checksum is kept as
                                // pending in AutoUpgradeChecksum and SA_DB is left unchanged until
                                // the upgrade. Otherwise SA_DB takes the new checksum and the
                                // pending value is cleared.
                                if (AutoUpdate.CheckForHigherVersion(installedVersion))
                                {
                                    DataAccess.SaveAppSettingValue(EAppSetting.AutoUpgradeChecksum, obj.CheckSum, false);
                                    SupportAssistProcessor.InitiateAutoUpgrade(EProcessArgument.HeartBeatAutoUpgrade);
                                    break;
                                }
                                else
                                {
                                    SaveCheckSum(obj.CheckSum, EDriverType.SA_DB);
                                    DataAccess.SaveAppSettingValue(EAppSetting.AutoUpgradeChecksum, string.Empty, false);
                                    break;
                                }
                            }
                            else
                            {
                                Logger.Info(string.Format("CheckSum is match for {0} so not checking for AutoUpgrade", EDriverType.CatalogList.ToString()));
                            }
                            break;
                        }
                    }
                }
                Logger.Info("Check For Check Sum value is Ended");
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured while quering Check For Check Sum value : " + ex.Message);
            }
        }

        /// <summary>
        /// This method will check for wmi value if value is retuned then means need to Download new file
        /// </summary>
        /// <param name="wmiQuery"></param>
        /// <returns></returns>
        private bool GetWMIValue(string wmiQuery)
        {
            try
            {
                Logger.Info("GetWMIValue is called");
                // "*" matches every machine without running a query.
                if (wmiQuery.Equals("*"))
                {
                    return true;
                }
                // A match means the WMI query returned at least one object whose string form is
                // non-empty. Zero results, a null query or a query that throws all give false.
                ManagementObjectSearcher wmiObj = new ManagementObjectSearcher(wmiQuery.ToString());
                string val = string.Empty;
                foreach (ManagementBaseObject managementObj in wmiObj.Get())
                {
                    val = Convert.ToString(managementObj);
                }
                if (!string.IsNullOrEmpty(val))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured while quering GetWMIValue : " + ex.Message);
                return false;
            }

        }

        /// <summary>
        /// Saves checksum value for given driver type
        /// </summary>
        /// <param name="checkSum"></param>
        /// <param name="driverType"></param>
        private void SaveCheckSum(string checkSum, EDriverType driverType)
        {
            // Each save records the checksum under the enum name of the list type, stamped with
            // local time.
            var checkSumDetails = new CheckSumDetails()
            {
                CheckSumValue = checkSum,
                Type = driverType.ToString(),
                ModifiedTime = DateTime.Now
            };
            DataAccess.SaveCheckSumDetails(checkSumDetails);
            Logger.Info(string.Format("Checksum new value saved for {0}", driverType.ToString()));
        }

        /// <summary>
        /// Checks whether warranty updated and updates the warranty or processes heartbeat
        /// </summary>
        public void CheckandUpdateWarrantyDuringUpgrade()
        {
            try
            {
                // Two cases force a warranty refresh: a missing record or an unknown expiry date
                // (DateTime.MinValue), and a record modified within the last 7 days. Example:
                // modified 3 days ago refreshes; modified 10 days ago sends a heartbeat with
                // upload enabled instead.
                var isWarrantyUpdated = false;
                var warranty = DataAccess.GetWarranty();
                if (warranty == null || (warranty != null && warranty.ExpiryDate == DateTime.MinValue))
                {
                    Logger.Info("Warranty is null, Updating warranty.");
                    SupportAssistProcessor.ForcilyUpdateWarranty(out isWarrantyUpdated);
                }
                else if ((warranty != null ? warranty.ModifiedDate : DateTime.MinValue) >= DateTime.Now.AddDays(-7))
                {
                    Logger.Info("Warranty has happened within seven days, so updating the warranty");
                    SupportAssistProcessor.ForcilyUpdateWarranty(out isWarrantyUpdated);
                }
                else
                {
                    Logger.Info("Calling Heart Beat from upgrade");
                    // ProcessHB still applies its own interval check, so the heartbeat may not be
                    // sent.
                    ProcessHB(true);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error while updating Warranty during upgrade" + ex.Message);
            }
        }
    }
}
