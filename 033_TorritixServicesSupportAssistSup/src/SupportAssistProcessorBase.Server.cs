/*
 * Connects the processor to the phone-home server for warranty lookups, device registration, log
 * uploads and downloads of driver rule lists and system images. All state moves through
 * DataAccess: each method reads device details, contacts and tokens from it and writes results,
 * flags and time stamps back, so the database, not fields, carries results between calls. Log
 * uploads run UploadLogFile or its siblings, then CreateLogPackage, then UploadPackage, then
 * UploadFile; a package without a FusId is saved as a failure upload, and UploadFailureFiles later
 * retries those. RestClient and AppSettings come from the Unity container, so the processor must
 * be built up before the warranty lookup runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.AutoUpgradeHelper;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.PhoneHomeServer;
using Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi;
using Torritix.Services.SupportAssist.Repository;
using Torritix.Services.SupportAssist.SecurityUtility;
using Torritix.Services.SupportAssist.SupportAssistDTO;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WebServiceInfrastructure;
using Unity;
using P = Torritix.Services.SupportAssist.Persistence.Helpers;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    /// <summary>
    /// The server side of the processor: warranty, registration, uploads and downloads.
    /// </summary>
    public abstract partial class SupportAssistProcessorBase
    {
        /// <summary>
        /// Days of agent logs a log package holds.
        /// </summary>
        internal const int LogPackageDays = 7;

        private static readonly ILogger ServerLogger = LogManager.GetLogger(typeof(SupportAssistProcessorBase), "Server");

        /// <summary>
        /// Unity sets this because of [Dependency] when it builds up the processor; until then it
        /// is null, and in ForcilyUpdateWarranty a null client throws inside the try, so it is
        /// recorded as a failed warranty check.
        /// </summary>
        [Dependency]
        public IRestClient RestClient { get; set; }

        /// <summary>
        /// Injected the same way; it supplies the warranty service address, and a null value also
        /// ends in the warranty method's catch block.
        /// </summary>
        [Dependency]
        public IAppSettings AppSettings { get; set; }

        #region Warranty

        /// <summary>
        /// Asks the warranty service (AppSettings.PhoneHomeServerWarrantyRest) for the device's
        /// entitlements and stores them; without an answer the stored warranty is returned and
        /// isInternetAvailable is false.
        /// </summary>
        public Warranty ForcilyUpdateWarranty(out bool isInternetAvailable)
        {
            // Set before anything else, so every early return and every exception reports no
            // internet; it turns true only once the REST call returns without throwing.
            isInternetAvailable = false;
            try
            {
                DeviceDetails device = DataAccess.GetDeviceDetails();
                string server = AppSettings.PhoneHomeServerWarrantyRest;
                // Any missing precondition returns the stored warranty straight away, which also
                // skips the WarrantyLastCheckFailed update and the warrantyCheckEvent signal
                // below.
                if (device == null || string.IsNullOrEmpty(server) || !Communication.IsNetworkConnectionAvailable())
                {
                    return DataAccess.GetWarranty();
                }
                // The service tag is URL-escaped, and a null tag is sent as an empty
                // "?serviceTag=" value; no extra headers are passed.
                List<WarratyResponse> response = RestClient.GetResponse<List<WarratyResponse>>(
                    server + "?serviceTag=" + Uri.EscapeDataString(device.ServiceTag ?? string.Empty), new Dictionary<string, string>());
                // An empty or null response still counts as internet available: nothing is stored,
                // and the failed flag is still cleared below.
                isInternetAvailable = true;
                List<Warranty> warranties = response?.ToWarranty();
                if (warranties != null && warranties.Any())
                {
                    // The entitlement that ends last is the device's warranty.
                    DataAccess.SaveWarrantyList(warranties);
                    // The current isWarrantyListCallRequired is passed with the chosen
                    // entitlement; for example, with entitlements ending in 30 and 400 days, the
                    // 400-day one is saved.
                    DataAccess.SaveWarranty(warranties.OrderByDescending(w => w.ExpiryDate).First(), isWarrantyListCallRequired);
                    // A null list of exclusive entitlements is treated as empty, and each one is
                    // saved separately as a CDM subscription detail.
                    foreach (ExclusiveEntitlementDetail entitlement in response.ToExclusiveEntitlementDetails() ?? new List<ExclusiveEntitlementDetail>())
                    {
                        DataAccess.SaveCDMSubscriptionDetails(entitlement);
                    }
                    // Cleared only after a non-empty answer, so later successful lookups pass
                    // false until something sets the flag again.
                    isWarrantyListCallRequired = false;
                }
                // Reached even when nothing was stored, so the flag means only that the call did
                // not throw.
                DataAccess.SaveAppSettingValue(EAppSetting.WarrantyLastCheckFailed, "FALSE", false);
            }
            catch (Exception ex)
            {
                ServerLogger.Error("Warranty update failed: " + ex.Message);
                // Any exception, including one thrown while saving the lists, marks the check
                // failed, even if isInternetAvailable was already true.
                DataAccess.SaveAppSettingValue(EAppSetting.WarrantyLastCheckFailed, "TRUE", false);
            }
            // The result is read back from the database rather than from the response, and the
            // event is set so that any thread waiting for this lookup can go on.
            Warranty warranty = DataAccess.GetWarranty();
            warrantyCheckEvent?.Set();
            return warranty;
        }

        public Warranty UpdateWarranty()
        {
            // The internet flag is ignored; SetUserConsent gets the stored warranty even when the
            // lookup failed.
            Warranty warranty = ForcilyUpdateWarranty(out bool isInternetAvailable);
            SetUserConsent(warranty);
            return warranty;
        }

        public void GetEntitlementForSupportAssist()
        {
            // Only refreshes the stored entitlements; the returned warranty is discarded.
            ForcilyUpdateWarranty(out bool isInternetAvailable);
        }

        /// <summary>
        /// Asks the driver manager again whether the driver update SDK supports this system, when the
        /// configuration turns the SDK on.
        /// </summary>
        public void RetryBradburySupport()
        {
            if (IsBradburyEnabled())
            {
                // A hidden scan with the application as its source, run only when
                // IsBradburyEnabled returns true.
                DriverManager.CheckSystemSupport(EDriverScanType.Hidden, EDriverScanSource.Application);
            }
        }

        #endregion

        #region Registration

        /// <summary>
        /// Registers the device with the stored contacts and account (or renews the registration):
        /// the registration id is stored on success.
        /// </summary>
        public bool RegistrationWithServer()
        {
            try
            {
                // The first stored contact becomes the primary contact and the second the
                // secondary; with no contacts, the anonymous contact is the primary and the
                // secondary is null.
                List<CustomerContact> contacts = DataAccess.GetContactDetails() ?? new List<CustomerContact>();
                MyAccountToken tokens = DataAccess.GetTokens();
                // Missing tokens are sent as empty strings, not null.
                var dto = new PhoneHomeServerDto
                {
                    PrimaryContact = contacts.FirstOrDefault() ?? anonymousRegistration.GetAnonymousContact(),
                    SecondaryContact = contacts.Skip(1).FirstOrDefault(),
                    DeviceDetails = DataAccess.GetDeviceDetails(),
                    PhoneHomeRegistrationId = DataAccess.GetAppSettingValue(EAppSetting.PhoneHomeRegistrationId),
                    OldProfileId = DataAccess.GetProfileId(),
                    AccessToken = tokens?.AccessToken ?? string.Empty,
                    RefreshToken = tokens?.RefereshToken ?? string.Empty,
                    IsOneToOne = true
                };
                ServiceResponse response = Communication.RegisterWithPhoneHomeServer(dto);
                // The id is stored only when the call succeeds and returns a non-empty id, yet the
                // method returns IsSuccess even when the id is empty; a null response throws and
                // ends as false in the catch.
                if (response.IsSuccess && !string.IsNullOrEmpty(response.Id))
                {
                    DataAccess.SaveAppSettingValue(EAppSetting.PhoneHomeRegistrationId, response.Id, true);
                    // Along with the id, SkipRegistration is set to "True" and the registry
                    // "Registration" value is set to "TRUE".
                    DataAccess.SaveAppSettingValue(EAppSetting.SkipRegistration, bool.TrueString, false);
                    Repository.SetValue(RegistryEnum.Application, "Registration", "TRUE");
                }
                return response.IsSuccess;
            }
            catch (Exception ex)
            {
                ServerLogger.Error("Registration with the server failed", ex);
                return false;
            }
        }

        /// <summary>
        /// Sends the stored contacts to the server again (a registered device only).
        /// </summary>
        public void UpdateServer()
        {
            // Returns without a call when the device is unregistered or has no stored contacts;
            // unlike registration, there is no anonymous fallback here.
            if (!IsUserRegistered())
            {
                return;
            }
            List<CustomerContact> contacts = DataAccess.GetContactDetails() ?? new List<CustomerContact>();
            if (!contacts.Any())
            {
                return;
            }
            // RefreshToken and IsOneToOne are not set here, so they keep the DTO's defaults.
            Communication.UpdateContactsWithPhoneHomeServer(new PhoneHomeServerDto
            {
                PrimaryContact = contacts[0],
                SecondaryContact = contacts.Skip(1).FirstOrDefault(),
                DeviceDetails = DataAccess.GetDeviceDetails(),
                PhoneHomeRegistrationId = DataAccess.GetAppSettingValue(EAppSetting.PhoneHomeRegistrationId),
                OldProfileId = DataAccess.GetProfileId(),
                AccessToken = DataAccess.GetTokens()?.AccessToken ?? string.Empty
            });
        }

        /// <summary>
        /// Stores the registration id encrypted in the agent's registry key (and, for an update, in the
        /// database too), for the programs beside the agent and a later reinstall.
        /// </summary>
        public void EncryptAndWriteRegistrationID(string registrationId, bool isUpdate)
        {
            // An empty id leaves the registry value as it is.
            if (string.IsNullOrEmpty(registrationId))
            {
                return;
            }
            // The registry gets the text encrypted with SupportAssistKeyProvider, while the
            // database call below is passed the unencrypted id.
            Repository.SetValue(RegistryEnum.Application, "RegistrationID", Encrypter.EncryptString(registrationId, SupportAssistKeyProvider));
            if (isUpdate)
            {
                DataAccess.SaveAppSettingValue(EAppSetting.RegId, registrationId, true);
            }
        }

        /// <summary>
        /// Fetches the asset (sales) details of the device once and stores them.
        /// </summary>
        public void ProcessDeviceAssetDetails()
        {
            try
            {
                // Once asset details are stored, the fetch is never repeated; a failed fetch
                // stores nothing, so the next call tries again.
                if (DataAccess.GetAssetDetails() != null)
                {
                    return;
                }
                string serviceTag = GetServiceTag();
                // Without a service tag, no request is made; only the first asset record returned
                // is kept.
                AssetDetails asset = string.IsNullOrEmpty(serviceTag) ? null : Communication.PhoneHomeServerRest.GetAssetDeviceDetails(serviceTag)?.FirstOrDefault();
                if (asset != null)
                {
                    DataAccess.SaveAssetDetails(asset);
                }
            }
            catch (Exception ex)
            {
                ServerLogger.Error("Unable to get the asset details: " + ex.Message);
            }
        }

        #endregion

        #region Uploads

        /// <summary>
        /// Uploads a log package: periodic uploads need the user's consent and the renewable period;
        /// a forced upload needs neither. A failed upload is kept for a retry.
        /// </summary>
        public bool UploadLogFile(bool isPeriodicUpload, bool forceUpload = false)
        {
            // The privacy check comes first, then the renewable period check, which applies only
            // to periodic uploads; forceUpload skips both, so UploadLogFile(true) with consent but
            // outside the period returns false without building a package.
            if (!forceUpload && !PrivacySettingsCheck.GetUploadSettings())
            {
                ServerLogger.Info("Log upload not allowed by the privacy settings");
                return false;
            }
            if (isPeriodicUpload && !forceUpload && !CheckControlLogic(ERenewablePeriodFlow.PeriodicUpload))
            {
                ServerLogger.Info("Periodic log upload is outside the renewable period");
                return false;
            }
            // The package covers LogPackageDays (seven) days of logs; an empty batch id means no
            // package was made, and the result is false.
            string batchId = SupportAssistPackage.CreateLogPackage(LogPackageDays);
            return !string.IsNullOrEmpty(batchId) && UploadPackage(SupportAssistPackage.GetCompressedZipFile(batchId, true), batchId, isPeriodicUpload, false);
        }

        public void UploadLogFileFirstTime()
        {
            // The flag is compared to "True" ignoring case, and it is written only after a
            // successful upload, so a failed first upload is tried again on the next call.
            if (string.Equals(DataAccess.GetAppSettingValue(EAppSetting.IsLogUploadedForFirstTime), bool.TrueString, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            if (UploadLogFile(false))
            {
                DataAccess.SaveAppSettingValue(EAppSetting.IsLogUploadedForFirstTime, bool.TrueString, false);
            }
        }

        public bool UploadForceLogFile()
        {
            // A forced, non-periodic upload, so neither the privacy settings nor the renewable
            // period are checked.
            return UploadLogFile(false, true);
        }

        public bool UploadManualLogs(string path)
        {
            // Manual packages are built from the given path and are not checked against the
            // privacy settings or the renewable period.
            string batchId = SupportAssistPackage.CreateManualPackage(LogPackageDays, path, false);
            return !string.IsNullOrEmpty(batchId) && UploadPackage(SupportAssistPackage.GetCompressedZipFile(batchId, false), batchId, false, false);
        }

        public void UploadClickFeedLogFile(bool IsOnDemand)
        {
            // On-demand uploads skip the renewable period check; scheduled ones need it.
            if (!IsOnDemand && !CheckControlLogic(ERenewablePeriodFlow.ClickFeedUpload))
            {
                return;
            }
            // The batch id is the local time down to the second as 14 digits, so two calls in the
            // same second share the same batch id.
            string batchId = DateTime.Now.ToString("yyyyMMddHHmmss");
            string zip = SupportAssistPackage.CreateClickFeedLogAndCompressedZipFile(batchId, IsOnDemand);
            if (!string.IsNullOrEmpty(zip))
            {
                // The upload is marked periodic exactly when it was not on demand; the result is
                // ignored because UploadPackage already records any failure.
                UploadPackage(zip, batchId, !IsOnDemand, true);
            }
        }

        /// <summary>
        /// Uploads the technician toolkit's logs (with their metadata file) as a toolkit log.
        /// </summary>
        public void UploadFileForAgentToolKit()
        {
            // The metadata is prepared before the package is built, and the package covers only
            // one day of logs.
            SoftwareScanMetaDataPreparation();
            string batchId = SupportAssistPackage.CreateLogPackage(1);
            if (!string.IsNullOrEmpty(batchId) && UploadPackage(SupportAssistPackage.GetCompressedZipFile(batchId, true), batchId, false, false))
            {
                // The upload status and its time stamp are saved only after a successful upload.
                DataAccess.SaveTorritixConnectDetails(new TorritixConnectDetails { FileUploadStatus = true, ToolKitTimeStamp = DateTime.Now });
            }
        }

        /// <summary>
        /// Uploads again the packages whose upload failed.
        /// </summary>
        public void UploadFailureFiles()
        {
            // A null failure list is treated as empty, and entries whose zip file no longer exists
            // are skipped in this retry.
            List<Uploads> pending = (DataAccess.GetFailureUploads() ?? Enumerable.Empty<Uploads>()).Where(u => File.Exists(u.FileName)).ToList();
            if (!pending.Any())
            {
                return;
            }
            // All pending packages go in one call, with the current upload contact, access token
            // and device details.
            CheckRegistrationAndUploadFiles(pending, GetUploadContact(), DataAccess.GetTokens()?.AccessToken ?? string.Empty, DataAccess.GetDeviceDetails());
        }

        private CustomerContact GetUploadContact()
        {
            // The first stored contact, or the anonymous contact when none is stored; registration
            // uses the same fallback.
            return DataAccess.GetContactDetails()?.FirstOrDefault() ?? anonymousRegistration.GetAnonymousContact();
        }

        private bool UploadPackage(string zipFile, string batchId, bool isPeriodicUpload, bool isClickFeedUpload)
        {
            if (string.IsNullOrEmpty(zipFile) || !File.Exists(zipFile))
            {
                ServerLogger.Error("No package to upload for " + batchId);
                return false;
            }
            // The Azure choice is read again on every upload, from a setting compared to "True"
            // ignoring case.
            bool isAzure = string.Equals(DataAccess.GetAppSettingValue(EAppSetting.IsAzureFileUpload), bool.TrueString, StringComparison.OrdinalIgnoreCase);
            FusDetails fusDetails = UploadFile(zipFile, GetUploadContact(), isPeriodicUpload, DataAccess.GetTokens()?.AccessToken ?? string.Empty, DataAccess.GetDeviceDetails(), isAzure, isClickFeedUpload);
            // A missing FusId counts as a failure: the batch id and zip path are saved so
            // UploadFailureFiles can send the package again.
            if (string.IsNullOrEmpty(fusDetails?.FusId))
            {
                SaveFailureUploads(new Uploads { BatchId = batchId, FileName = zipFile }, isPeriodicUpload);
                return false;
            }
            // The file type is set to Logzip for every successful upload, click-feed uploads
            // included.
            fusDetails.FileType = EFileType.Logzip;
            DataAccess.SaveFusDetails(fusDetails, batchId);
            // The local current time as a Unix time stamp, written as text.
            DataAccess.SaveAppSettingValue(EAppSetting.LastSuccessfulUploadTime, DateTime.Now.ToUnixTimeStamp().ToString(), false);
            return true;
        }

        /// <summary>
        /// Writes the metadata of a package (service tag, agent version, batch, whether the customer's own
        /// file is in it) as MetaData_batchId.json into the folder.
        /// </summary>
        public void CreateMetaDataFile(string path, string batchId, bool customerFilePresent = false)
        {
            try
            {
                Directory.CreateDirectory(path);
                DeviceDetails device = DataAccess.GetDeviceDetails();
                // For batch id "abc", the file is MetaData_abc.json; the time stamp is local time
                // with its UTC offset. A failure is logged, not thrown.
                JsonFileWriter.WriteJsonFileData(Path.Combine(path, "MetaData_" + batchId + ".json"), new
                {
                    BatchId = batchId,
                    ServiceTag = device?.ServiceTag,
                    Version = GetInstalledVersion(),
                    Source = GetSourceType(),
                    CustomerFilePresent = customerFilePresent,
                    TimeStamp = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss zzz")
                });
            }
            catch (Exception ex)
            {
                ServerLogger.Error("Unable to write the metadata of " + batchId, ex);
            }
        }

        #endregion

        #region Downloads

        /// <summary>
        /// Downloads a driver rule list (black, hot, grey list, ...) into the agent's configuration folder;
        /// it is kept only when its signature check passes.
        /// </summary>
        public bool DownloadDNDConfigurationFile(P.EDriverType driverType, string url)
        {
            try
            {
                string folder = GetFolderPath("DNDConfig");
                Directory.CreateDirectory(folder);
                // The file is named after the driver type plus the extension of the URL path, so
                // the query string is ignored; a relative URL makes new Uri throw, which ends as
                // false.
                string target = Path.Combine(folder, driverType + Path.GetExtension(new Uri(url).AbsolutePath));
                // The download goes to a side file so the current list stays in place until the
                // new one passes the signature check.
                string download = target + ".download";
                if (!SupportAssistInstallerPackage.DownloadPackage(url, download, WebRequest.DefaultWebProxy, out bool isNetworkError))
                {
                    return false;
                }
                // A file that fails the check is deleted and the existing list is kept.
                if (!CertificateUtility.ValidateCertificateSignatureAndSubject(download))
                {
                    File.Delete(download);
                    ServerLogger.Error(driverType + " configuration file failed the signature check");
                    return false;
                }
                // File.Move does not overwrite an existing file, so the old list is deleted first.
                if (File.Exists(target))
                {
                    File.Delete(target);
                }
                File.Move(download, target);
                return true;
            }
            catch (Exception ex)
            {
                ServerLogger.Error("Unable to download the " + driverType + " configuration file: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// These six methods all delegate unchanged to DownloadDNDConfigurationFile.
        /// </summary>
        public bool DownloadDNDConfigurationFileTest1(P.EDriverType driverType, string url) => DownloadDNDConfigurationFile(driverType, url);

        public bool DownloadDNDConfigurationFileTest2(P.EDriverType driverType, string url) => DownloadDNDConfigurationFile(driverType, url);

        public bool DownloadDNDConfigurationFileTest3(P.EDriverType driverType, string url) => DownloadDNDConfigurationFile(driverType, url);

        public bool DownloadDNDConfigurationFileTest4(P.EDriverType driverType, string url) => DownloadDNDConfigurationFile(driverType, url);

        public bool DownloadDNDConfigurationFileTest5(P.EDriverType driverType, string url) => DownloadDNDConfigurationFile(driverType, url);

        public bool DownloadDNDConfigurationFileTest6(P.EDriverType driverType, string url) => DownloadDNDConfigurationFile(driverType, url);

        /// <summary>
        /// Downloads the picture of the device's model (DeviceDetails.SystemImageSrc, when it is a web
        /// address) into the agent's data folder (or uwpImagePath) and points the device details at it.
        /// </summary>
        public void DownloadSystemImages(string uwpImagePath = "")
        {
            try
            {
                DeviceDetails device = DataAccess.GetDeviceDetails();
                // Only absolute http or https addresses are downloaded; after a success the source
                // becomes a local path, which parses as a file URI, so later calls return here
                // without downloading again.
                if (device == null || string.IsNullOrEmpty(device.SystemImageSrc) || !Uri.TryCreate(device.SystemImageSrc, UriKind.Absolute, out Uri source)
                    || (source.Scheme != Uri.UriSchemeHttp && source.Scheme != Uri.UriSchemeHttps))
                {
                    return;
                }
                string folder = string.IsNullOrEmpty(uwpImagePath) ? Path.Combine(ApplicationConstant.AgentDataFolder, "images") : uwpImagePath;
                Directory.CreateDirectory(folder);
                // The file takes the last segment of the URL path as its name, and
                // WebClient.DownloadFile replaces an existing file with the same name.
                string target = Path.Combine(folder, Path.GetFileName(source.AbsolutePath));
                using (var client = new WebClient())
                {
                    client.DownloadFile(source, target);
                }
                // The device details now point at the local copy instead of the web address.
                DataAccess.UpdateSystemImageSrc(target);
            }
            catch (Exception ex)
            {
                ServerLogger.Error("Unable to download the system image: " + ex.Message);
            }
        }

        #endregion
    }
}
