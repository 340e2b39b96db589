/*
 * Runs the commercial variant of the agent's scheduled jobs: expiring stored notifications,
 * sending a heartbeat at most once a day, querying support cases, syncing site configuration,
 * renewing the refresh token and starting agent upgrades. The heartbeat is the main path. It
 * gathers device, alert, scan, crash and warranty data, sends it, and hands any checksum block in
 * the reply to CheckForCheckSumvalue. That method uses WMI filters to pick entries, downloads
 * changed hash databases or driver lists, and may start an auto upgrade. State is kept in app
 * settings through DataAccess: LastHBScan and LastCaseQueryAttempted gate how often work repeats,
 * and IsAutoUpgradeInitialized marks an upgrade in progress while a signature-checked installer
 * runs on its own thread.
 */
namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.IO;
    using System.Management;
    using DomainModel;
    using Persistence.Helpers;
    using Logger;
    using UtilityFiles;
    using DDV = LormeNo.TorritixDataVault;
    using AutoUpdate = Torritix.Services.SupportAssist.AutoUpgradeHelper.AutoUpgrade;
    using Torritix.Services.SupportAssist.AutoUpgradeHelper;
    using static ApplicationSettings.ApplicationConfiguration;
    using SecurityUtility;
    using Unity;
    using Torritix.Services.SupportAssist.SupportAssistInfrastructure.RemoteCommandExecution;
    using Torritix.Services.SupportAssist.WebServiceInfrastructure;
    using Newtonsoft.Json;
    using System.Xml.Serialization;
    using Torritix.Services.SupportAssist.XmlSchemaDefinition.Generated;

    /// <summary>
    /// Overrides the base workflow steps with commercial behaviour; the collaborators marked
    /// [Dependency] are supplied by the Unity container rather than by a constructor.
    /// </summary>
    public class CommercialDailyWorkflowTask : DailyWorkflowTaskBase
    {
        #region ***********Constants***********
        /// <summary>
        /// File mask for summary XML files in the data directory; ProcessHB also drops any name
        /// that has an underscore-separated segment equal to "Alerts".
        /// </summary>
        private const string SummaryFilesExpression = "*DCSA*.xml";
        /// <summary>
        /// First installer argument; CheckAndTriggerAutoUpgrade appends " Premium" when the
        /// settings mark the install as commercial, giving "AutoUpdate Premium".
        /// </summary>
        private const string InstallerExecutableParam = "AutoUpdate";
        /// <summary>
        /// Compared with the lower-cased Origin app setting; any other value, or no value at all,
        /// blocks auto upgrade.
        /// </summary>
        private const string _commercialOrigin = "web";
        #endregion
        #region ***********Properties***********
        /// <summary>
        /// Object of Commercial Processor
        /// </summary>
       [Dependency]
        public ISupportAssistCommercialProcessor SupportAssistCommercialProcessor
        {
            // Unity sets this and the other [Dependency] properties after construction, so on an
            // instance created with plain new they stay null and any method that uses them fails.
            get;
            set;
        }

        /// <summary>
        /// Object of Static Mof
        /// </summary>
        [Dependency]
        public Torritix.Services.SupportAssist.SupportAssistWmiProvider.IStaticMof StaticMof
        { get; set; }

        /// <summary>
        /// Object of AutoUpdate Settings
        /// </summary>
        [Dependency]
        public Torritix.Services.SupportAssist.AutoUpgradeHelper.IAutoUpdateSettings AutoUpdateSettings
        { get; set; }

        /// <summary>
        /// Processor of passive remote commands.
        /// </summary>
        [Dependency]
        public IPassiveRemoteCommandProcessor PassiveRemoteCommandProcessor
        { get; set; }

        /// <summary>
        /// Processor of active remote commands.
        /// </summary>
        [Dependency]
        public IActiveRemoteCommandProcessor ActiveRemoteCommandProcessor
        { get; set; }

        /// <summary>
        /// Heartbeat Service.
        /// </summary>
        [Dependency]
        public IHeartBeatService HeartBeatService
        { get; set; }
        #endregion
        #region ***********Methods***********

        /// <summary>
        /// UpdateExpiredNotification - Method to update expired notification.
        /// </summary>
        internal override void UpdateExpiredNotification()
        {
            // Walks every valid queued notification and marks as Expired each one whose
            // CreatedDate plus PersistanceDuration days lies in the past; a null result from the
            // store means there is nothing to do.
            Logger.Info("UpdateExpiredNotification");
            IEnumerable<NotificationModel> notificationModelData = DataAccess.GetAllValidNotificationQueue();
            if (notificationModelData != null)
            {
                foreach (var notificationModelQueue in notificationModelData)
                {
                    Logger?.Info("UpdateExpiredNotification ID : " + notificationModelQueue.QueueId.ToString());

                    // Example: an entry created ten days ago with PersistanceDuration 7 has a sum
                    // three days in the past, so it expires; with a duration of 14 it stays as it
                    // is.
                    if (notificationModelQueue.CreatedDate.AddDays(notificationModelQueue.PersistanceDuration) < DateTime.Now)
                    {
                        DataAccess.UpdateNotificatinQueueStatus(notificationModelQueue.QueueId, ENotificationStatus.Expired, false, false);
                        Logger?.Info("Status Updated ID : " + notificationModelQueue.QueueId.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Method to Process Heart Beat.
        /// </summary>
        internal override void ProcessHB()
        {
            // Read before the try, so both the request and the first-heartbeat check can use it;
            // an exception here is not handled by this method's catch.
            DeviceDetails deviceDetails = DataAccess.GetDeviceDetails();
            // Declared outside the try so that the catch can clear its flags and checksum block.
            HBResponseDetails hBResponse = null;
            try
            {
                string lastHbScan = DataAccess.GetAppSettingValue(EAppSetting.LastHBScan);
                // Throttle: the heartbeat runs when no time is stored or when at least 24 hours
                // have passed since the stored Unix timestamp. Example: last sent 25 hours ago,
                // plus 24 is one hour ago, so it runs; sent 23 hours ago, it skips. A non-numeric
                // value throws here, and the catch then stores the current time.
                if (string.IsNullOrEmpty(lastHbScan) || Convert.ToInt64(lastHbScan).ConvertToSystemDateTimeFromUnixTimeStamp().AddHours(24) <= DateTime.Now)
                {
                    Logger.Info("Start - Process HB");
                    IOrderedEnumerable<FileInfo> fileInfos = null;
                    // A missing data directory leaves fileInfos null, so content stays null and
                    // the heartbeat is sent without summary data.
                    if (Directory.Exists(DDVSettings.DDVDataDirectory))
                    {
                        // Because the name is split on '_' and matched by whole segment,
                        // "a_Alerts_DCSA.xml" is dropped while "a_AlertsDCSA.xml" is kept; the
                        // newest file by creation time comes first.
                        fileInfos = from f in DirectoryUtility.GetFileInfos(DDVSettings.DDVDataDirectory, SummaryFilesExpression)
                                    where !f.Name.Split('_').Contains("Alerts")
                                    orderby f.CreationTime descending
                                    select f;
                    }
                    DDV.DCSA_Summary_Log content = null;
                    if (fileInfos != null && fileInfos.Any())
                    {
                        FileInfo fileInfo = fileInfos.FirstOrDefault();
                        string selectXMLFile = fileInfo != null ? fileInfo.FullName : string.Empty;
                        Logger.Info("Getting Device Details from DDV");
                        // FullName is already absolute, so Path.Combine returns it unchanged.
                        content = DdvSummaryInfo.ReadSupportAssistAgentSoftwareBundle(Path.Combine(DDVSettings.DDVDataDirectory, selectXMLFile));
                    }

                    // Checked after the summary is read but before LastHBScan is saved, so when
                    // uploads are declined the next run tries again instead of waiting 24 hours.
                    bool uploadSettings = PrivacySettingsCheck.GetUploadSettings();

                    if (!uploadSettings)
                    {
                        Logger?.Info("Can not upload heart beat as user has not accepted EULA term and condition.");
                        return;
                    }

                    EProjectType productType = DataAccess.GetProduct();
                    // The heartbeat is skipped only when all four conditions hold: the feature is
                    // entitled, the product is not PremiumPlus, CheckControlLogic is false for
                    // proactive scans, and IsProcessNonConfigurableHB grants no exception. This
                    // return and the network return below both leave LastHBScan unchanged.
                    if (DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.HeartBeatRe) &&
                        EProjectType.PremiumPlus != productType &&                        
                        SupportAssistProcessor.CheckControlLogic(ERenewablePeriodFlow.ProactiveScans) == false &&
                        IsProcessNonConfigurableHB(lastHbScan, deviceDetails.ManufacturingDate) == false)
                    {
                        Logger.Info("System is out of renewable warranty.");
                        return;
                    }

                    if (!Communication.IsNetworkConnectionAvailable())
                    {
                        Logger.Info("Network connection not available HeartBeat will not call");
                        return;
                    }
                    try
                    {
                        // Registration is retried only when the flag exists and parses as false.
                        // An empty value skips it, and an unparsable value throws, is logged here,
                        // and does not stop the heartbeat.
                        string registrationFlag = DataAccess.GetAppSettingValue(EAppSetting.IsRegistrationFalg);
                        if (!string.IsNullOrEmpty(registrationFlag) && !bool.Parse(registrationFlag))
                        {
                            SupportAssistProcessor.RegistrationWithServer();
                        }

                        DataAccess.GetAppSettingValue(EAppSetting.ServiceTag);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Error happened during retry of Registration" + ex.Message);
                    }
                    // The timestamp is written before the request is sent, so a later failure
                    // still counts as today's attempt; the catch writes it as well.
                    DataAccess.SaveAppSettingValue(EAppSetting.LastHBScan, DateTime.Now.ToUnixTimeStamp().ToString(), false);
                    List<Alert> alertDetails = DataAccess.GetAlertInformationforHB();
                    bool registered = SupportAssistProcessor.IsUserRegistered();
                    var liveScanDetails = DataAccess.GetAntiVirusScanHistoryForHB();
                    int appCrashBsodCount = DataAccess.GetAppCrashBsodCountInLast24Hours();
                    var warranty = DataAccess.GetWarranty();
                    // DateTime.MinValue is sent when no warranty record exists.
                    var lastQueryTime = warranty != null ? warranty.ModifiedDate : DateTime.MinValue;
                    Logger.Info("Calling HeartBeat API");

                    var heartBeatRequest = new HBRequestDetails()
                    {
                        DeviceDetails = deviceDetails,
                        IsRegistered = registered,
                        Alerts = alertDetails,
                        SoftwareScanDetails = liveScanDetails,
                        ApplCrash = appCrashBsodCount,
                        UploadSetting = uploadSettings,
                        LastQueriedEntitlementDate = lastQueryTime
                    };
                    
                    // content is null when no summary file was found.
                    hBResponse = HeartBeatService.SendHeartBeat(heartBeatRequest, content);
                    if (hBResponse!= null && hBResponse.CallWarranty)
                    {
                        Logger.Info("Calling Warranty from Heart Beat");
                        bool isEntitlementChanged;
                        // isEntitlementChanged is not read afterwards; after the update,
                        // CallWarranty and Status are cleared on the response object.
                        SupportAssistProcessor.ForcilyUpdateWarranty(out isEntitlementChanged);
                        hBResponse.CallWarranty = false;
                        hBResponse.Status = false;
                    }
                    // The checksum block is processed at most once and is then dropped from the
                    // response.
                    if (hBResponse!= null && hBResponse.checksumHBResponse != null)
                    {
                        Logger.Info("HeartBeat Response has data");
                        CheckForCheckSumvalue(hBResponse.checksumHBResponse);
                        hBResponse.checksumHBResponse = null;
                    }
                    else
                    {
                        Logger.Info("HeartBeat Response is null");
                    }
                }
            }
            catch (Exception ex)
            {
                // Mirrors the success path by clearing the response fields, and records the
                // attempt time so the next run waits another 24 hours.
                if (hBResponse != null)
                {
                    hBResponse.CallWarranty = false;
                    hBResponse.Status = false;
                    hBResponse.checksumHBResponse = null;
                }
                DataAccess.SaveAppSettingValue(EAppSetting.LastHBScan, DateTime.Now.ToUnixTimeStamp().ToString(), false);
                Logger.Error("Error occured in processing HeartBeat : " + ex.Message);
            }
            // Not reached by the early returns for declined upload, out-of-warranty or missing
            // network.
            Logger.Info("Work flow for processing HeartBeat notification Ended");
        }

        /// <summary>
        /// Method to Executes Case Query.
        /// </summary>
        internal override void ExecuteCaseQuery()
        {
            try
            {
                Logger.Info("BEGIN - ExecuteCaseQuery");
                //Case Query should not run beyond 24 hours
                if (SupportAssistProcessor.IsCaseQueryRunBeyond24Hours())
                {
                    Logger.Info("Case Query was executed within 24 hours.. cannot run now");
                    return;
                }
                // Alert information is published through StaticMof on every run that passes the
                // time check, even when no cases are stored.
                InvokeStaticMofAlertInformation();

                // Only stored cases drive the query; with none, no attempt is recorded and no
                // server is called.
                IEnumerable<CaseDetails> finalCaseQueryList = DataAccess.GetCaseDetails();

                //No case detail records found in database
                if (!finalCaseQueryList.Any())
                {
                    return;
                }

                Logger.Info("Case query attempt is being made and recording the timestamp");
                // The attempt time is saved before the registration, network and token checks, so
                // a run that stops at any of them still counts as an attempt.
                DataAccess.SaveAppSettingValue(EAppSetting.LastCaseQueryAttempted, DateTime.Now.ToUnixTimeStamp().ToString(), false);
                List<CaseDetails> caseList = new List<CaseDetails>();
                // Despite the variable name, this holds the ServiceTag setting; an empty tag is
                // treated as not registered and ends the query.
                string registrationFlag = DataAccess.GetAppSettingValue(EAppSetting.ServiceTag);
                if (!string.IsNullOrEmpty(registrationFlag))
                {
                    if (Communication.IsNetworkConnectionAvailable())
                    {
                        DeviceDetails deviceDetails = DataAccess.GetDeviceDetails();                        
                        // The refresh token must validate and be saved before GetTokens reads the
                        // access token that the second server call needs.
                        if (ValidationProcess.ValidateAndSaveRefreshToken(deviceDetails))
                        {
                            MyAccountToken token = DataAccess.GetTokens();

                            //Call PhoneHome server to get the CaseDetails
                            IEnumerable<CaseDetails> caseInfo = Communication.PhoneHomeServer.CaseQuery(registrationFlag, deviceDetails);

                            // A source's results are kept only if its first entry has a CaseId;
                            // for example, a single entry with an empty CaseId adds nothing.
                            if (null != caseInfo && (caseInfo.Any() && !string.IsNullOrEmpty(caseInfo.FirstOrDefault().CaseId)))
                            {
                                caseList.AddRange(caseInfo);
                            }

                            //Call MyAccounts OM API to get the CaseDetails
                            IEnumerable<CaseDetails> omCaseInfo = Communication.TechDirectServer.CaseQuery(token.AccessToken, deviceDetails);

                            if (null != omCaseInfo && (omCaseInfo.Any() && !string.IsNullOrEmpty(omCaseInfo.FirstOrDefault().CaseId)))
                            {
                                caseList.AddRange(omCaseInfo);
                            }

                            // Called even when both sources were rejected, in which case an empty
                            // list is passed; the case information is then published again through
                            // StaticMof.
                            DataAccess.UpdateCaseDetails(caseList);
                            InvokeStaticMofCaseInformation();
                        }
                        else
                        {
                            Logger.Info("No/Invalid Refresh Token.. cannot run case query now");
                        }
                    }
                    else
                    {
                        Logger.Info("Network connection not available");
                    }
                }
                else
                {
                    Logger.Info("Not Registered with SupportAssist Server.. cannot run case query on SupportAssist Server");
                }
            }
            catch (Exception ex)
            {
                // Errors from either server, the store or StaticMof end here; the END log in
                // finally follows on every path, including the early returns.
                Logger.Error(string.Format("Error while getting case details from Phome server : {0}", ex));
            }
            finally
            {
                Logger.Info("END - ExecuteCaseQuery");
            }
        }

        /// <summary>
        /// Method to Syncs Site Configuration.
        /// </summary>
        internal override void SyncSiteConfiguration()
        {
            SupportAssistCommercialProcessor.CheckAndSycSiteConfigurations(true);
        }

        /// <summary>
        /// Method to Invokes Static Mof Alert Information.
        /// </summary>
        internal override void InvokeStaticMofAlertInformation()
        {
            StaticMof.AlertInformation();
        }

        /// <summary>
        /// Method to Invokes Static Mof Case Information.
        /// </summary>
        internal override void InvokeStaticMofCaseInformation()
        {
            StaticMof.CaseInformation();
        }

        /// <summary>
        /// Method to Copy File.
        /// </summary>
        internal override void CopyFile()
        {
            try
            {
                string installationDir = DataAccess.GetAppSettingValue(EAppSetting.InstallationFolder);
                // Copies the configuration XML from the upgrade download folder into the
                // installation folder under the same name; a missing file or folder is logged and
                // not rethrown.
                FileUtility.CopyFile(Path.Combine(AutoUpdateSettings.TemporaryDownloadPath, "SupportAssistAgentConfiguration.xml"), Path.Combine(installationDir, "SupportAssistAgentConfiguration.xml"));
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred. Error: ", ex);
            }
        }

        /// <summary>
        /// Method to Process Driver Scan.
        /// </summary>
        internal override void ProcessDriverScan()
        {
            SupportAssistProcessor.ProcessDriverScan();
        }

        /// <summary>
        /// Method to Renew RefreshToken.
        /// </summary>
        internal override void RenewRefreshToken()
        {
            // Renewal happens only when a refresh token is stored and its modified time is at
            // least 365 whole days old.
            MyAccountToken token = DataAccess.GetTokens();
            string refereshToken = token.RefereshToken;

            Logger.Info("Checking if the refresh token elapsed time is equal to or more than 1 yr.");
            if (!string.IsNullOrEmpty(refereshToken))
            {
                // TimeSpan.Days truncates, so an age of 364 days and 23 hours gives 364 and does
                // not renew.
                if ((DateTime.Now - token.RefreshTokenModifiedTime).Days >= 365)
                {
                    Communication.RenewRefreshToken();
                }
            }
        }

        /// <summary>
        /// Method to Process AutoUpgrade.
        /// </summary>
        internal override void AutoUpgrade()
        {
            // The scheduled step and InitiateAutoUpgrade share one routine; all readiness checks
            // live in CheckAndTriggerAutoUpgrade.
            CheckAndTriggerAutoUpgrade();
        }

        /// <summary>
        /// Virtual entry used by the checksum path, so a derived type can change what a catalog
        /// checksum change triggers without touching the scheduled AutoUpgrade step.
        /// </summary>
        internal virtual void InitiateAutoUpgrade()
        {
            CheckAndTriggerAutoUpgrade();
        }

        /// <summary>
        /// Method to check computing for the given filter (WMI query)
        /// </summary>
        /// <param name="checkSumData">CheckSumHB Response Details</param>
        private void CheckForCheckSumvalue(CheckSumHBResponse checkSumData)
        {
            try 
            {
                // Each list is handled the same way: entries are scanned in order and the first
                // one whose WMI filter matches decides. Its checksum is compared with the stored
                // value for that type, and on a mismatch the new file is fetched; the checksum is
                // saved only if the fetch succeeds, so a failed download is retried on the next
                // heartbeat. The lists run in the order Catalog, BlackList, HotList, GreyList,
                // then Catalog again for upgrade, and an exception stops all the lists that
                // remain.
                Logger.Info("Check For Check Sum value is Begin");
                var checkSumValue = string.Empty;

                if (checkSumData.CatalogList != null && checkSumData.CatalogList.Count > 0)
                {
                    Logger.Info(string.Format("checking for value for {0}", EDriverType.Catalog.ToString()));

                    foreach (CheckSumHBResponseDetails catalogChecsum in checkSumData.CatalogList)
                    {
                        // A filter that does not match, or whose query fails, moves on to the next
                        // entry; a matching entry ends the loop whatever the comparison shows.
                        if (GetWMIValue(catalogChecsum.Filter))
                        {
                            //Get saved checksum value
                            checkSumValue = DataAccess.GetCheckSumDetails(EDriverType.Catalog);

                            //Compare and if mismatch download new file
                            if (!string.Equals(catalogChecsum.CheckSum, checkSumValue))
                            {
                                Logger.Info(string.Format("CheckSum is mismatch for {0} so Updating Hash DB And Configuratio ",EDriverType.Catalog.ToString()));
                                //Update Hash Db
                                if (!UpdateHashDBAndConfiguration(catalogChecsum.URL))
                                    break;

                                //Save new checkSum value
                                SaveCheckSum(catalogChecsum.CheckSum, EDriverType.Catalog);
                                break;
                            }
                            else
                            {
                                Logger.Info(string.Format("CheckSum is match for {0} so not Updating Hash DB And Configuration",EDriverType.Catalog.ToString()));
                            }
                            break;
                        }
                    }
                }

                if (checkSumData.BlackList != null && checkSumData.BlackList.Count > 0)
                {
                    Logger.Info(string.Format("checking for value for {0}", EDriverType.BlackList.ToString()));

                    foreach (CheckSumHBResponseDetails blackListChecsum in checkSumData.BlackList)
                    {
                        if (GetWMIValue(blackListChecsum.Filter))
                        {
                            //Get saved checksum value
                            checkSumValue = DataAccess.GetCheckSumDetails(EDriverType.BlackList);

                            //Compare and download new file
                            if (!string.Equals(blackListChecsum.CheckSum, checkSumValue))
                            {
                                Logger.Info(string.Format("CheckSum is mismatch for {0} so Downloading DND Configuration File ",EDriverType.BlackList.ToString()));
                                // A failed download leaves the stored BlackList checksum as it
                                // was, so the next matching heartbeat downloads again.
                                if (!SupportAssistProcessor.DownloadDNDConfigurationFile(EDriverType.BlackList, blackListChecsum.URL))
                                {
                                    break;
                                }
                                //Save new checkSum value
                                SaveCheckSum(blackListChecsum.CheckSum, EDriverType.BlackList);
                                break;
                            }
                            else
                            {
                                Logger.Info(string.Format(
                                    "CheckSum is match for {0} so not Downloading DND Configuration File ",
                                    EDriverType.BlackList.ToString()));
                            }
                            break;
                        }
                    }
                }

                if (checkSumData.HotList != null && checkSumData.HotList.Count > 0)
                {
                    Logger.Info(string.Format("checking for value for {0}", EDriverType.HotList.ToString()));

                    foreach (CheckSumHBResponseDetails hotListChecsum in checkSumData.HotList)
                    {
                        if (GetWMIValue(hotListChecsum.Filter))
                        {
                            //Get saved checksum value
                            checkSumValue = DataAccess.GetCheckSumDetails(EDriverType.HotList);

                            //Compare and download new file
                            if (!string.Equals(hotListChecsum.CheckSum, checkSumValue))
                            {
                                Logger.Info(string.Format("CheckSum is mismatch for {0} so Downloading DND Configuration File ",EDriverType.HotList.ToString()));
                                // Same rule as for BlackList: the HotList checksum is saved only
                                // after a successful download.
                                if (!SupportAssistProcessor.DownloadDNDConfigurationFile(EDriverType.HotList, hotListChecsum.URL))
                                {
                                    break;
                                }
                                //Save new checkSum value
                                SaveCheckSum(hotListChecsum.CheckSum, EDriverType.HotList);
                                break;
                            }
                            else
                            {
                                Logger.Info(string.Format("CheckSum is match for {0} so not Downloading DND Configuration File ",EDriverType.HotList.ToString()));
                            }
                            break;
                        }
                    }
                }

                if (checkSumData.GreyList != null && checkSumData.GreyList.Count > 0)
                {
                    Logger.Info(string.Format("checking for value for {0}", EDriverType.GreyList.ToString()));

                    foreach (CheckSumHBResponseDetails greyListChecsum in checkSumData.GreyList)
                    {
                        if (GetWMIValue(greyListChecsum.Filter))
                        {
                            //Get saved checksum value
                            checkSumValue = DataAccess.GetCheckSumDetails(EDriverType.GreyList);

                            //Compare and download new file
                            if (!string.Equals(greyListChecsum.CheckSum, checkSumValue))
                            {
                                Logger.Info(string.Format("CheckSum is mismatch for {0} Downloading DND Configuration File ",EDriverType.GreyList.ToString()));
                                // Same rule for GreyList: a failed download keeps the old checksum
                                // so the mismatch is seen again.
                                if (!SupportAssistProcessor.DownloadDNDConfigurationFile(EDriverType.GreyList, greyListChecsum.URL))
                                {
                                    break;
                                }
                                //Save new checkSum value
                                SaveCheckSum(greyListChecsum.CheckSum, EDriverType.GreyList);
                                break;
                            }
                            else
                            {
                                Logger.Info(string.Format("CheckSum is match for {0} so not Downloading DND Configuration File ",EDriverType.GreyList.ToString()));
                            }
                            break;
                        }
                    }
                }

                // The same catalog checksum is compared a second time, against a separate
                // AutoUpgrade record, so hash database updates and upgrade decisions are tracked
                // independently.
                if (checkSumData.CatalogList != null && checkSumData.CatalogList.Count > 0)
                {
                    Logger.Info(string.Format("checking for value for {0} to check if Autoupgrade needs to be triggered", EDriverType.Catalog.ToString()));

                    foreach (CheckSumHBResponseDetails catalogChecsum in checkSumData.CatalogList)
                    {
                        if (GetWMIValue(catalogChecsum.Filter))
                        {
                            var autoUpgradeCheckSumValue = DataAccess.GetCheckSumDetails(EDriverType.AutoUpgrade);
                            if (!string.Equals(catalogChecsum.CheckSum, autoUpgradeCheckSumValue))
                            {
                                Logger.Info(string.Format(
                                    "CheckSum is mismatch for {0}, so starting the AutoUpgrade",
                                    EDriverType.Catalog.ToString()));

                                string newVersion = string.Empty;

                                // get installed package version
                                newVersion = DataAccess.GetInstalledVersion();

                                // for full pkg incrementing the version number by policy by 1 before passing to auto upgrade
                                if (ApplicationConstant.IsFullPackageInstalled && !string.IsNullOrEmpty(newVersion))
                                {
                                    var versionParts = newVersion.Split('.');
                                    versionParts[3] = Convert.ToString(Convert.ToInt32(versionParts[3]) + 1);
                                    newVersion = string.Join(".", versionParts);
                                }

                                // if new version is higher, call AU
                                if (AutoUpdate.CheckForHigherVersion(newVersion))
                                {
                                    // When the version is higher, the AutoUpgrade checksum is not
                                    // saved, so the mismatch remains and the check repeats on
                                    // later heartbeats; the catalog checksum is kept in
                                    // AgentPolicyVersion instead.
                                    DataAccess.SaveAppSettingValue(EAppSetting.AgentPolicyVersion, catalogChecsum.CheckSum, false);
                                    InitiateAutoUpgrade();
                                    break;
                                }

                                // save checksum
                                SaveCheckSum(catalogChecsum.CheckSum, EDriverType.AutoUpgrade);
                                // When the version is not higher, the checksum is recorded so this
                                // catalog does not trigger the check again, and AgentPolicyVersion
                                // is cleared.
                                DataAccess.SaveAppSettingValue(EAppSetting.AgentPolicyVersion, string.Empty, false);
                                break;
                            }
                            else
                            {
                                Logger.Info(string.Format("CheckSum is match for {0} so not checking for AutoUpgrade",EDriverType.Catalog.ToString()));
                            }
                            break;
                        }
                    }
                }
                Logger.Info("Check For Check Sum value is Ended");
            } 
            catch (Exception ex)
            {
                // Any exception in this method clears the upgrade-in-progress flag.
                DataAccess.SaveAppSettingValue(EAppSetting.IsAutoUpgradeInitialized, "false", false);            
                Logger.Error("An exception occured while quering Check For Check Sum value : " + ex.Message);
            }
        }

        /// <summary>
        /// Save Check Sum
        /// </summary>
        /// <param name="checkSum">Check Sum value</param>
        /// <param name="driverType">DriverType</param>
        private void SaveCheckSum(string checkSum, EDriverType driverType)
        {
            // The type is recorded by its enum name, for example "HotList", together with the
            // local time of saving.
            CheckSumDetails checkSumDetails = new CheckSumDetails()
            {
                CheckSumValue = checkSum,
                Type = driverType.ToString(),
                ModifiedTime = DateTime.Now
            };
            DataAccess.SaveCheckSumDetails(checkSumDetails);
            Logger.Info(string.Format("Checksum new value saved for {0}", driverType.ToString()));
        }

        /// <summary>
        /// Get the wmi query value
        /// </summary>
        /// <param name="wmiQuery">WMI Query</param>
        /// <returns>true and false</returns>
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
                // The query runs against the default WMI scope; the result is true when the last
                // returned object converts to a non-empty string, and an empty result set gives
                // false.
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(wmiQuery.ToString());
                string su = string.Empty;
                foreach (ManagementBaseObject os in searcher.Get())
                {
                    su = Convert.ToString(os);
                }
                if (!string.IsNullOrEmpty(su))
                {
                    return true;
                }                
                return false;                
            } 
            catch (Exception ex)
            {
                // A malformed query or a null filter ends up here and counts as no match, so that
                // entry is skipped.
                Logger.Error("An exception occured while quering GetWMIValue : " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Is Process NonConfigurable HB
        /// </summary>
        /// <param name="lastHbScan">LastHBScan</param>
        /// <param name="manufacturingDate">Manufacturing date</param>
        /// <returns>true and false</returns>
        private bool IsProcessNonConfigurableHB(string lastHbScan, DateTime manufacturingDate)
        {
            // Defaults to false, so any path not set below, including a logged error, gives no
            // exception to the warranty skip.
            bool processNonConfigurableHB = false;

            try
            {
                // Only a device that has never sent a heartbeat can qualify, and then when its
                // known manufacturing date is at least 30 days old. Example: manufactured 45 days
                // ago, plus 30 is 15 days ago, so true; manufactured 10 days ago gives false.
                if (string.IsNullOrEmpty(lastHbScan))
                {
                    if (manufacturingDate != DateTime.MinValue)
                    {
                        processNonConfigurableHB = (manufacturingDate.AddDays(30) <= DateTime.Now);
                    }
                    else
                    {
                        long lastHeartBeatTime;
                        if (long.TryParse(lastHbScan, out lastHeartBeatTime))
                        {
                            processNonConfigurableHB = (lastHeartBeatTime.ConvertToSystemDateTimeFromUnixTimeStamp()
                                .AddDays(30) <= DateTime.Now);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred. Error: ", ex);
            }

            return processNonConfigurableHB;
        }

        /// <summary>
        /// Determines whether [is system ready for auto upgrade].
        /// </summary>
        /// <returns>true or false</returns>
        private bool IsSystemReadyForAutoUpgrade()
        {
            try
            {
                // The gates are checked in order and the first one that fails logs its reason and
                // returns false: origin, user preference, open UI, passive maintenance session,
                // then active troubleshoot session.
                Logger.Info(">> IsSystemReadyForAutoUpgrade");
                //Silent Upgrade is mandatory for Commercial Origin.
                var origin = DataAccess.GetAppSettingValue(EAppSetting.Origin)?.ToLower();
                // ToLower lets "Web" match; a missing setting gives null, which never equals the
                // constant, so upgrade is blocked.
                if (!string.Equals(origin, _commercialOrigin))
                {
                    Logger.Info($"Commercial Origin is {origin}. Hence Auto Update will not run");
                    return false;
                }

                // This Auto upgrade initiate when AcceptInstallUpdates is true
                if (!SupportAssistProcessor.IsAutoUpgradeAllowedByPreference())
                {
                    Logger.Info("AcceptInstallUpdate is disabled. Hence Auto Update will not run");
                    return false;
                }

                //Is UI Running
                if (SupportAssistProcessor.CheckIfUIIsRunning())
                {
                    Logger.Info("UI is open. Hence Auto Update will not run");
                    return false;
                }

                // Is Passive Maintenance Session Running
                if (PassiveRemoteCommandProcessor.IsPassiveMaintenanceSessionInProgress)
                {
                    Logger.Info("Passive Maintenance Session is InProgress. Hence Auto Update will not run");
                    return false;
                }

                // Is Active Remote Session Running
                if (ActiveRemoteCommandProcessor.IsActiveTroubleshootSessionInProgress)
                {
                    Logger.Info("Active Troubleshoot Session is InProgress. Hence Auto Update will not run");
                    return false;
                }

                Logger.Info("<< IsSystemReadyForAutoUpgrade");
                return true;
            }
            catch (Exception exception)
            {
                // An exception in any gate counts as not ready.
                Logger.Error("Unexpected error occurred in IsSystemReadyForAutoUpgrade : ", exception);
                return false;
            }
        }

        /// <summary>
        /// Check and trigger Auto Upgrade
        /// </summary>
        private void CheckAndTriggerAutoUpgrade()
        {
            try
            {
                // Nothing is written until both the readiness and network checks pass, so an early
                // return leaves IsAutoUpgradeInitialized as it was.
                Logger.Info(">> CheckAndTriggerAutoUpgrade");

                // Determines Auto upgrade can be triggered or not based on Product Scan, User Session check.
                if (!IsSystemReadyForAutoUpgrade())
                    return;

                // No Internet Connectivity
                if (!Communication.IsNetworkConnectionAvailable())
                {
                    Logger.Info("Auto Upgrade failed due to No Internet Connectivity.");
                    return;
                }

                Logger.Info("Started Auto Upgrade Check");
                // The flag is set before the installer starts. It is reset only after the process
                // call returns on the worker thread, when the installer fails its check, or by the
                // catch blocks, so it stays "true"
                // while the installer runs.
                DataAccess.SaveAppSettingValue(EAppSetting.IsAutoUpgradeInitialized, "true", false);

                // Installation Folder Path
                var installationFolder = DataAccess.GetInstallationDir();

                // Checking installer exists and valid before triggering Auto Upgrade
                var silentInstallerName = Path.Combine(installationFolder, "SupportAssistInstaller.exe");
                
                // Append -InstallationType Premium
                var commercialParams = AppSettings.IsCommercial ? " " + EProjectType.Premium.ToString() : string.Empty;
                // Example: with commercial settings the argument is "AutoUpdate Premium",
                // otherwise just "AutoUpdate".
                string arg = InstallerExecutableParam + commercialParams;

                // Validate Installer Exe
                if (CertificateUtility.ValidateCertificateSignatureAndSubject(silentInstallerName))
                {
                    // The installer runs on a new thread and this method returns right after
                    // starting it; this method's catch does not cover code that runs on that
                    // thread.
                    var autoUpgradeThread = new Thread(() =>
                    {
                        ServiceWindowLauncher.StartProcess(installationFolder, "SupportAssistInstaller.exe", arg);
                        DataAccess.SaveAppSettingValue(EAppSetting.IsAutoUpgradeInitialized, "false", false);
                        return;
                    });
                    autoUpgradeThread.Start();
                    Logger.Info("<< CheckAndTriggerAutoUpgrade");
                }
                else
                {
                    // No installer started: the flag goes back, or every later check would see an
                    // upgrade in progress.
                    DataAccess.SaveAppSettingValue(EAppSetting.IsAutoUpgradeInitialized, "false", false);
                }
            }
            catch (Exception ex)
            {
                DataAccess.SaveAppSettingValue(EAppSetting.IsAutoUpgradeInitialized, "false", false);
                Logger.Error("An exception occured in CheckAndTriggerAutoUpgrade : ", ex);                
            }
        }

        /// <summary>
        /// Re-download hash db if mismatch
        /// </summary>
        /// <param name="url">Cab URL to download the most Upset Hash db</param>
        /// <returns>true and false</returns>
        private bool UpdateHashDBAndConfiguration(string url)
        {
            bool isUpdate = false;
            try
            {
                // Returns false without downloading when the download privacy setting is off, so
                // the caller keeps the old checksum.
                if (!PrivacySettingsCheck.GetDownloadSettings())
                {
                    Logger.Error("User has decided not to receive updates and alerts by unckecking the privacy setting in SupportAssist .hash db Auto Update cannot be triggered");
                    return false;
                }

                Logger.Info("Start - Update Hash DB");

                AntiVirusHashDb currentHashDb = DataAccess.GetBaseHashDbDetails();
                AntiVirusHashDb updateHashDb = DataAccess.GetUpdateHashDbDetails();

                // Updated for commercial customers
                SupportAssistAgentConfiguration config;
                // The current versions go in, and the updated records come back through the out
                // parameters, replacing the locals read above; url says where to fetch from.
                isUpdate = AutoUpdate.UpdateHashDb(currentHashDb.Version, updateHashDb.Version, out currentHashDb, out updateHashDb, out config,url);
                // A returned configuration is written to the installation folder even when no hash
                // database update took place.
                if (config != null)
                {
                    var installationDir = DataAccess.GetAppSettingValue(EAppSetting.InstallationFolder);
                    ConfigurationReaderWriter.Write(config, installationDir);
                }

                // Stored details change only when the update reports success; the same value is
                // returned to the caller, which then decides whether to save the new checksum.
                if (isUpdate)
                {
                    DataAccess.UpdateHashDbDetails(currentHashDb, updateHashDb);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and leave isUpdate false, so the caller stops processing the
                // catalog list without saving.
                Logger.Error("Error occurred while updating hash db." + ex.Message);
            }
            return isUpdate;
        }
        #endregion
    }
}
