/*
 * Turns driver lists into download-manager file entries and starts, tracks, cancels and finishes
 * driver downloads and installs, and also runs driver scans, ISO builds and a system restart.
 * Download manager commands go through dlmCommand, which serializes them under a static lock and,
 * for progress commands, rewrites the download states into install states. Progress results feed
 * two finish paths: GetDriverInstallationProgress (saved as AUTO) and, for IE-sourced calls that
 * pass driver details, dlmCommandInternal (saved as MANUAL). Both finish paths save install
 * details and generate the feed file once every file has reached an end state. The static
 * restorePoint is set by the download entry points and read by those finish paths. Most public
 * methods catch exceptions and report them through the ServiceResponse, or return null, instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Services.SupportAssist.Logger;
using Unity;
using Torritix.Services.SupportAssist.DataAccessLayer;
using eSupport.Common.Client.DownloadManager.Exceptions;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.DriverManager.Core;
using System.Diagnostics;
using Torritix.Services.SupportAssist.DomainModel;
using eSupport.Common.Client.DownloadManager;
using File = eSupport.Common.Client.DownloadManager.File;
using Newtonsoft.Json;
using System.IO;
using eSupport.Common.Client.Drivers.Models;
using eSupport.Common.Client.Drivers.InventoryCollector;
using Torritix.Services.SupportAssist.SecurityUtility;
using Torritix.Services.SupportAssist.CommonUtilities;
using eSupport.Common.Client.Drivers;
using eSupport.CommandCenter.Service;
using DriversDataNotFoundException = eSupport.Common.Client.Core.DriversDataNotFoundException;
using InvalidFileException = eSupport.Common.Client.Core.InvalidFileException;

namespace Torritix.Services.SupportAssist.DriverManager
{
    /// <summary>
    /// Unity fills DataAccess and DriversDownloadUtility by property injection, so an instance
    /// created with new outside the container has both still null.
    /// </summary>
    public class DnDOperation : IDnDOperation
    {
        #region Private Fields

        private static readonly ILogger Logger = LogManager.GetLogger(typeof(DnDOperation), "");
        /// <summary>
        /// Static, so dlmCommand calls are serialized across every instance, not just within one
        /// object.
        /// </summary>
        private static object commandLock = new object();
        /// <summary>
        /// Shared by all instances: DownloadAndInstallDrivers resets it and may configure it, and
        /// DownloadAndAutoInstall configures it when a manual driver is present. Both finish paths
        /// pass whatever value the latest of those calls left to SaveDriverInstallDetails.
        /// </summary>
        private static RestorePoint restorePoint = null;
        /// <summary>
        /// Guards only the _HandleJson call in DownloadAndAutoInstall; the restore point step in
        /// that method runs before the lock is taken.
        /// </summary>
        private static object autoInstallLock = new object();
        /// <summary>
        /// Serializes DownloadManualInstall calls across instances; it is separate from
        /// autoInstallLock, so a manual and an auto request can run at the same time.
        /// </summary>
        private static object manualLock = new object();

        #endregion Private Fields

        #region Public Properties

        /// <summary>
        /// Used only when a progress or flush result shows every file finished, to persist the
        /// install details.
        /// </summary>
        [Dependency]
        public IDataAccess DataAccess { get; set; }

        /// <summary>
        /// Configures the restore point, starts grouped downloads, handles the file JSON for the
        /// download, ISO and install entry points, and writes the install feed file.
        /// </summary>
        [Dependency]
        public IDriversDownloadUtility DriversDownloadUtility { get; set; }

        /// <summary>
        /// DownloadAndInstallDrivers resets this to false on entry and checks it once, after the
        /// restore point step. Setting it to true in that window makes the method return before any
        /// download group is started.
        /// </summary>
        public static bool IsDownloadAndInstallCancelled { get; set; } = false;

        #endregion Public Properties

        #region Download and Install
        /// <summary>
        /// Download and Install Manual Drivers
        /// </summary>
        /// <returns></returns>
        /// 
        public ServiceResponse DownloadAndInstallDrivers(List<DriverDetails> driverDetails)
        {
            // Created first so the method still has a response to return when the try block fails
            // early.
            ServiceResponse serviceResponse = ResponseMethods.GetServiceResponse();
            IsDownloadAndInstallCancelled = false;
            // A fresh instance replaces any restore point left by an earlier run. When no manual
            // driver is selected, this empty instance is the value that is later saved.
            restorePoint = new RestorePoint();
            try
            {
                bool enableRestore;
                // Name is the text after the last '/' in FileName, so "x/y/drv.exe" gives
                // "drv.exe". InstallOrder is the 1-based list position, so the third driver gets
                // 3. Run copies IsManual. A null FileName, or more than 32767 drivers
                // (Convert.ToInt16 overflow), throws and ends in the catch below.
                List<File> fileinfoList = driverDetails.Select((driver, index) => new { driver, index }).Select(y => new File
                {
                    Name = y.driver.FileName.Split('/').LastOrDefault(),
                    Location = y.driver.DownloadUrl,
                    IsSecure = y.driver.DriverIsCertified,
                    FileUniqueId = y.driver.FileUniqueId,
                    Run = y.driver.IsManual,
                    InstallOrder = Convert.ToInt16(y.index + 1),
                    LocalFolder = y.driver.LocalFolder
                }).ToList();

                // The restore point is configured only when at least one driver has IsManual set;
                // otherwise the empty instance from above stays in restorePoint.
                if (driverDetails.FirstOrDefault(x => x.IsManual == true) != null)
                {
                    restorePoint = DriversDownloadUtility.ConfigureRestorePoint(out enableRestore);
                }
                else { Logger.Info("System restore did not occur as only one BIOS driver was selected for installation"); }

                // Returns the default response without starting any download when a cancel was
                // flagged during the restore point step.
                if (IsDownloadAndInstallCancelled == true)
                {
                    Logger.Info("All driver scan cancelled");
                    return serviceResponse;
                }
                // Files with Run true form the MANUAL group and files with Run false the AUTO
                // group. Both are deferred queries, so each Count() call enumerates the list
                // again.
                IEnumerable<File> manualdrivers = fileinfoList.Where(x => x.Run == true);
                IEnumerable<File> autodrivers = fileinfoList.Where(x => x.Run == false);

                if (manualdrivers != null && manualdrivers.Count() > 0)
                {
                    // The manual group is started first.
                    serviceResponse = DriversDownloadUtility.InitializeDriverDownloadAndInstallation(EDriverDownloadAndInstallation.MANUAL, manualdrivers);
                }

                if (autodrivers != null && autodrivers.Count() > 0)
                {
                    // When both groups exist, the response returned is the one from this AUTO
                    // call, because it overwrites the manual group's response.
                    serviceResponse = DriversDownloadUtility.InitializeDriverDownloadAndInstallation(EDriverDownloadAndInstallation.AUTO, autodrivers);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so the caller gets either the default
                // response or the last response assigned before the failure.
                Logger.Error("Exception occurred in while processing DownloadInstallDrivers request", ex);
            }
            return serviceResponse;
        }
        #endregion

        #region Get Installation Progress

        /// <summary>
        /// Asks the download manager for progress on the given drivers and fills in RecordIDs and
        /// reboot states. It attaches an overall summary to the result, and once every file is in
        /// an end state it saves the details as AUTO and writes the feed file. It returns null when
        /// there is no data or any step throws.
        /// </summary>
        public ServiceResponse GetDriverInstallationProgress(List<DriverDetails> driverDetails)
        {
            try
            {
                // Uses the same mapping as DownloadAndInstallDrivers, so FileUniqueId and
                // InstallOrder match what the download manager was given when the downloads
                // started.
                List<File> fileinfoList = driverDetails.Select((driver, index) => new { driver, index }).Select(y => new File
                {
                    Name = y.driver.FileName.Split('/').LastOrDefault(),
                    Location = y.driver.DownloadUrl,
                    IsSecure = y.driver.DriverIsCertified,
                    FileUniqueId = y.driver.FileUniqueId,
                    Run = y.driver.IsManual,
                    InstallOrder = Convert.ToInt16(y.index + 1),
                    LocalFolder = y.driver.LocalFolder
                }).ToList();

                Logger.Info("Checking downloading drivers percentage");
                // "GetProgress" uppercased is "GETPROGRESS", so dlmCommand has already converted
                // the statuses to install states. No driver list is passed, so dlmCommand runs no
                // internal flush here.
                var Result = dlmCommand(EDLMCommand.GetProgress.ToString(), JsonConvert.SerializeObject(fileinfoList), true);

                // Covers a failed command, or one whose data was never set.
                if (Result == null || Result.data == null)
                    return null;

                // The data is the compact JSON string produced by ToInstallationStatuses.
                Message progressDetails = JsonConvert.DeserializeObject<Message>(Result.data.ToString());

                if (progressDetails == null || progressDetails.FileProgress == null)
                    return null;

                // autodrivers here holds the files whose Run is true, which come from drivers with
                // IsManual set.
                var autodrivers = fileinfoList.Where(x => x.Run == true);
                if (autodrivers != null && autodrivers.Count() > 0)
                {
                    // For those files a finished download (READY_TO_INSTALL, mapped from "Done")
                    // becomes INSTALLATION_TRIGGERED, which is not an end state. Example: two
                    // files, one INSTALLATION_COMPLETE and one manual file at Done, give an end
                    // count of 1 of 2, so nothing is saved yet.
                    progressDetails.FileProgress.Where(x => x.Status == EDriverInstallationStatus.READY_TO_INSTALL.ToString()
                                                                    && autodrivers.Any(auto => auto.FileUniqueId == x.FileUniqueId)
                                                              ).ToList().ForEach(x => x.Status = EDriverInstallationStatus.INSTALLATION_TRIGGERED.ToString());
                }

                int currentItemCount = 0;
                string currentFileName = string.Empty;
                double totalFileSizeinBytes = 0;
                double totalDownloadedbytes = 0;
                int itempercentcompleted = 0;

                // Current item number while installing counts installing plus completed files;
                // example: 1 INSTALLING, 2 INSTALLATION_COMPLETE and 1 DOWNLOADING give 3.
                if (progressDetails.FileProgress.Where(x => x.Status == EDriverInstallationStatus.INSTALLING.ToString()).Count() > 0)
                {
                    //file is installing
                    EDriverInstallationStatus.INSTALLING.ToString();
                    currentItemCount = progressDetails.FileProgress.Where(
                        x => x.Status == EDriverInstallationStatus.INSTALLING.ToString()
                            || x.Status == EDriverInstallationStatus.INSTALLATION_COMPLETE.ToString()).Count();
                }
                else if (progressDetails.FileProgress.Where(x => x.Status == EDriverInstallationStatus.DOWNLOADING.ToString()).Count() > 0)
                {
                    //file is downloading
                    EDriverInstallationStatus.DOWNLOADING.ToString();
                    // While downloading, it counts DOWNLOADING plus INSTALLATION_TRIGGERED files;
                    // example: 2 downloading and 1 triggered give 3.
                    currentItemCount = progressDetails.FileProgress.Where(x => x.Status == EDriverInstallationStatus.DOWNLOADING.ToString()
                        || x.Status == EDriverInstallationStatus.INSTALLATION_TRIGGERED.ToString()).Count();
                }
                else if (progressDetails.FileProgress.Count == 0)
                {
                    // end of the installation or an error hence none of the files are to be downloaded
                    EDriverInstallationStatus.INSTALLATION_EFFECTIVE.ToString();
                }

                foreach (FileProgress fileProgress in progressDetails.FileProgress)
                {
                    totalFileSizeinBytes += Convert.ToDouble(fileProgress.TotalFileSize) * (1024 * 1024);
                    // Only the text before the first '-' of DownloadedMB is parsed. A non-empty
                    // value without '-' makes IndexOf return -1, and Substring then throws, so the
                    // method returns null from the catch.
                    totalDownloadedbytes += string.IsNullOrEmpty(fileProgress.DownloadedMB) ? 0 : Convert.ToDouble(fileProgress.DownloadedMB.Substring(0, fileProgress.DownloadedMB.IndexOf("-")));
                    // Percentages are summed here and divided by the file count below.
                    itempercentcompleted += fileProgress.PercentCompleted;
                }

                // The status prefers INSTALLING if any file is installing, then
                // INSTALLATION_EFFECTIVE for an empty list, and otherwise DOWNLOADING.
                // PercentCompleted is integer division: 100, 50 and 0 over three files give 50.
                // CurrentItemName stays empty.
                DriverOverallProgress driverProgress = new DriverOverallProgress
                {
                    CurrentItemName = currentFileName,
                    CurrentItemSize = Convert.ToString(totalDownloadedbytes),
                    TotalItemSize = Convert.ToString(totalFileSizeinBytes),
                    CurrentItemStatus = progressDetails.FileProgress.Where(x => x.Status == EDriverInstallationStatus.INSTALLING.ToString()).Count() > 0 ? EDriverInstallationStatus.INSTALLING.ToString().ToUpper()
                                        : (progressDetails.FileProgress.Count == 0) ? EDriverInstallationStatus.INSTALLATION_EFFECTIVE.ToString().ToUpper() : EDriverInstallationStatus.DOWNLOADING.ToString().ToUpper(),
                    CurrentItemVersion = string.Empty,
                    PercentCompleted = progressDetails.FileProgress.Count() > 0 ? itempercentcompleted / progressDetails.FileProgress.Count() : 0,
                    CurrentItemNumber = currentItemCount,
                    TotalItemNumber = progressDetails.FileProgress.Count()
                };

                dlmResponse dlmsaResult = new dlmResponse();
                dlmsaResult.FileProgress = progressDetails.FileProgress;
                dlmsaResult.CancelledFilesCount = progressDetails.CancelledFilesCount;
                dlmsaResult.InstallationStatus = progressDetails.InstallationStatus;
                // The summary travels on the command's response object beside data, so it is not
                // part of the JSON written to data below.
                Result.OverallProgress = driverProgress;
                int currentCount = progressDetails.FileProgress.Count();
                // These seven states count as finished. READY_TO_INSTALL counts too, which is why
                // manual files at that state were moved to INSTALLATION_TRIGGERED above.
                int endInstallCount = progressDetails.FileProgress.Where(x => x.Status == EDriverInstallationStatus.READY_TO_INSTALL.ToString()
                                                                                || x.Status == EDriverInstallationStatus.INSTALLATION_COMPLETE.ToString()
                                                                                || x.Status == EDriverInstallationStatus.INSTALLATION_CANCELLED.ToString()
                                                                                || x.Status == EDriverInstallationStatus.DOWNLOAD_FAILED.ToString()
                                                                                || x.Status == EDriverInstallationStatus.INSTALLATION_FAILED.ToString()
                                                                                || x.Status == EDriverInstallationStatus.INSTALLATION_COMPLETE_REBOOT.ToString()
                                                                                || x.Status == EDriverInstallationStatus.DOWNLOAD_CANCELLED.ToString()).Count();
                // Only entries without a RecordID are filled, from the first driver with the same
                // FileUniqueId.
                progressDetails.FileProgress.ForEach(x =>
                {
                    if (string.IsNullOrEmpty(x.RecordID))
                    {
                        x.RecordID = driverDetails.Where(y => y.FileUniqueId == x.FileUniqueId).Select(m => m.RecordID).FirstOrDefault().ToString();
                        // For those same entries, INSTALLATION_COMPLETE becomes
                        // INSTALLATION_COMPLETE_REBOOT when the matching driver has
                        // RebootRequired. Both are end states, so the count taken above still
                        // holds.
                        if (driverDetails.Any(y => y.FileUniqueId == x.FileUniqueId && x.Status == EDriverInstallationStatus.INSTALLATION_COMPLETE.ToString() ? y.RebootRequired : false))
                        {
                            x.Status = EDriverInstallationStatus.INSTALLATION_COMPLETE_REBOOT.ToString();
                        }
                    }
                });

                // Serialized after the RecordID and reboot edits, so the caller sees them in data.
                Result.data = JsonConvert.SerializeObject(progressDetails);
                // An empty list never counts as finished; a save needs at least one file, with all
                // files in end states.
                if (currentCount != 0 && currentCount == endInstallCount)
                {
                    // Saves with the shared restorePoint from the latest download call and marks
                    // the install type AUTO.
                    DataAccess.SaveDriverInstallDetails(progressDetails.FileProgress, restorePoint, EDriverInstallType.AUTO);
                    Logger.Info("DND operation completed and ready for generating install file");
                    DriversDownloadUtility.GenerateDriverInstallFeedFile(driverDetails, false);

                }

                return Result;
            }
            catch (Exception ex)
            {
                Logger.Error("Execption while get driver installation progress", ex);
                // Every failure gives null here rather than a response that carries the exception.
                return null;
            }
        }
        #endregion

        #region Find if the system IDF is possible
        /// <summary>
        /// Runs a full driver scan just to read ProductScanEnabled; it returns false when the scan
        /// gives null or no data.
        /// </summary>
        public bool CheckSystemSupportedByDnD()
        {
            Logger.Info("Calling DnD API to check if system supported by DnD");
            bool isDnDSupported = false;
            DriverScanResult driverResult = new DriverScanResult();
            ServiceResponse scanResponse = ScanDrivers();
            if (scanResponse != null && scanResponse.data != null)
            {
                // Serializing data and deserializing it again converts whatever object the scan
                // returned into a DriverScanResult.
                isDnDSupported = JsonConvert.DeserializeObject<DriverScanResult>(JsonConvert.SerializeObject(scanResponse.data)).ProductScanEnabled;
            }
            Logger.Info(string.Format("The DnD API returned - {0}", isDnDSupported));

            // Set the ScanProgress to zero after being used
            if (eSupport.Common.Client.Core.Utility.ScanProgress == 100)
                eSupport.Common.Client.Core.Utility.ScanProgress = 0;
            
            return isDnDSupported;
        }
        #endregion

        #region Cancel Driver installation
        /// <summary>
        /// Sends CancelInstall for the serialized driver list. For IE it then polls progress with
        /// the driver list, so dlmCommandInternal can save the results and write the feed file if
        /// every file has ended.
        /// </summary>
        public ServiceResponse CancelDriverInstallation(List<DriverDetails> driverDetails)
        {
            // This stays null if an exception occurs before dlmCommand returns; the catch then
            // passes null to SetResponseException.
            ServiceResponse serviceResponse = null;
            bool isTriggeredBySupportAssist = false;
            string driversactive = JsonConvert.SerializeObject(driverDetails);
            try
            {
                // dlmCommand applies the same substitutions again, which changes nothing, since
                // '?', '=' and '+' are not themselves replaced.
                driversactive = driversactive.Replace("~", "?");
                driversactive = driversactive.Replace("$", "=");
                driversactive = driversactive.Replace("*", "+");
                // DXUI sets the flag to true and IE to false; any other source leaves it false.
                if (DriverManagerState.Source == EDriverScanSource.DXUI.ToString())
                {
                    isTriggeredBySupportAssist = true;
                }
                else if (DriverManagerState.Source == EDriverScanSource.IE.ToString())
                {
                    isTriggeredBySupportAssist = false;
                }
                serviceResponse = dlmCommand(EDLMCommand.CancelInstall.ToString(), driversactive, isTriggeredBySupportAssist);
                if (DriverManagerState.Source == EDriverScanSource.IE.ToString())
                {
                    // The result is discarded; the call is made for the flush that dlmCommand runs
                    // for IE when driver details are passed.
                    dlmCommand(EDLMCommand.GetProgress.ToString(), driversactive, isTriggeredBySupportAssist, driverDetails);
                }
            }
            catch (Exception ex)
            {
                ex.Data.Add("Method:", "dlmCommand");
                ex.Data.Add("Param", string.Format("action:{0},args:{1}", EDLMCommand.CancelInstall.ToString(), driversactive));
                if (DriverManagerState.Source == EDriverScanSource.IE.ToString())
                {
                    eSupport.Common.Client.Core.ErrorLog.WriteLog(ex, "DnDOperation.CancelDriverInstallation", new string[] { "An Internal exception occured while executing dlmCommand " + driversactive }, false);
                }
                Logger.Error(string.Format("An Internal exception occured while executing dlmCommand with arguments as : {0} , {1} is {2}", EDLMCommand.CancelInstall.ToString(), driversactive, ex));
                //Sendresponse to SA
                ResponseMethods.SetResponseException(serviceResponse, ex, isTriggeredBySupportAssist);
            }
            return serviceResponse;
        }
        #endregion

        #region Download Files
        /// <summary>
        /// Hands the file JSON to _HandleJson with all four flags false. CreateIso,
        /// CreateBootableIso, DownloadAndAutoInstall and DownloadManualInstall call the same method
        /// with other flag combinations.
        /// </summary>
        public ServiceResponse DownloadFiles(string files, bool isTriggeredBySA = false)
        {
            ServiceResponse serviceResponse = ResponseMethods.GetServiceResponse();
            try
            {
                DriversDownloadUtility._HandleJson(files, false, false, false, false);
            }
            catch (DownloadCancelledByUser ex)
            {
                ex.Data.Add("Method:", "DownloadFiles");
                ex.Data.Add("Param:", string.Format("files:{0}", files));
                eSupport.Common.Client.Core.ErrorLog.WriteLog(ex, "DnDOperation.DownloadFiles", new string[] { "An Internal exception occured while executing DownloadFiles with arguments as-" + files }, false);
                Logger.Error(string.Format("An Internal exception occured while executing DownloadFiles with arguments as : {0} is {1}", files, ex));
                ResponseMethods.SetResponseException(serviceResponse, ex, isTriggeredBySA);
            }
            catch (InvalidFileException ex)
            {
                ex.Data.Add("Method:", "DownloadFiles");
                ex.Data.Add("Param:", string.Format("Files:{0}", files));
                eSupport.Common.Client.Core.ErrorLog.WriteLog(ex, "DnDOperation.DownloadFiles", new string[] { "An Internal exception occured while executing DownloadFiles with arguments as-" + files }, false);
                Logger.Error(string.Format("An Internal exception occured while executing DownloadFiles with arguments as : {0} is {1}", files, ex));
                ResponseMethods.SetResponseException(serviceResponse, ex, isTriggeredBySA);
            }
            catch (Exception ex)
            {
                ex.Data.Add("Method:", "DownloadFiles");
                ex.Data.Add("Param:", string.Format("Files:{0}", files));
                eSupport.Common.Client.Core.ErrorLog.WriteLog(ex, "DnDOperation.DownloadFiles", new string[] { "An Internal exception occured while executing DownloadFiles with arguments as-" + files }, false);
                Logger.Error(string.Format("An Internal exception occured while executing DownloadFiles with arguments as : {0} is {1}", files, ex));
                ResponseMethods.SetResponseException(serviceResponse, ex, isTriggeredBySA);
            }
            return serviceResponse;
        }
        #endregion

        #region Download auto isnatll Files
        /// <summary>
        /// Configures the restore point, then under autoInstallLock hands the file JSON to
        /// _HandleJson with only the fourth flag set.
        /// </summary>
        public ServiceResponse DownloadAndAutoInstall(string files, List<DriverDetails> driverDetails, bool isTriggeredBySA = false)
        {
            // Runs outside the lock. Without a manual driver, restorePoint keeps whatever an
            // earlier call left, because this method does not reset it.
            if (driverDetails.FirstOrDefault(x => x.IsManual == true) != null)
            {
                bool enableRestore;
                restorePoint = DriversDownloadUtility.ConfigureRestorePoint(out enableRestore);
            }
            else { Logger.Info("System restore did not occur as only one BIOS driver was selected for installation"); }

            lock (autoInstallLock)
            {
                ServiceResponse serviceResponse = ResponseMethods.GetServiceResponse();
                try
                {
                    DriversDownloadUtility._HandleJson(files, false, false, true, false);
                }
                catch (InvalidFileException ex)
                {
                    ex.Data.Add("Method:", "DownloadAndAutoInstall");
                    ex.Data.Add("Param:", string.Format("Files:{0}", files));
                    // An InvalidFileException reaches the error log only for the IE source, while
                    // other exceptions below are written for every source.
                    if (DriverManagerState.Source == EDriverScanSource.IE.ToString())
                    {
                        eSupport.Common.Client.Core.ErrorLog.WriteLog(ex, "DnDOperation.DownloadAndAutoInstall", new string[] { "An Internal exception occured while executing DownloadAndAutoInstall with arguments as -" + files }, false);
                    }
                    Logger.Error(string.Format("An Internal exception occured while executing DownloadAndAutoInstall with arguments as : {0} is {1}", files, ex));
                    ResponseMethods.SetResponseException(serviceResponse, ex, isTriggeredBySA);
                }
                catch (Exception ex)
                {
                    ex.Data.Add("Method:", "DownloadAndAutoInstall");
                    ex.Data.Add("Param:", string.Format("Files:{0}", files));
                    eSupport.Common.Client.Core.ErrorLog.WriteLog(ex, "DnDOperation.DownloadAndAutoInstall", new string[] { "An Internal exception occured while executing DownloadAndAutoInstall with arguments as -" + files }, false);
                    Logger.Error(string.Format("An Internal exception occured while executing DownloadAndAutoInstall with arguments as : {0} is {1}", files, ex));
                    ResponseMethods.SetResponseException(serviceResponse, ex, isTriggeredBySA);
                }
                return serviceResponse;
            }

        }
        #endregion

        #region ScanDrivers
        /// <summary>
        /// Loads the configuration, resets scan progress and scans with the triggered flag chosen
        /// by source; it returns null for any other source or when an exception escapes
        /// GetDeviceDrivers.
        /// </summary>
        public ServiceResponse ScanDrivers()
        {   
            ServiceResponse Drivers = null;
            try
            {
                DnDConfigurationInformation.LoadConfig(false);
                // Resetting before each scan keeps progress from an earlier scan out of this one.
                eSupport.Common.Client.Core.Utility.ScanProgress = 0; //Making sure Scan Progress bar in IE resetted to 0 before start each scan
                if (DriverManagerState.Source == EDriverScanSource.DXUI.ToString())
                {
                    Drivers = GetDeviceDrivers(true);
                }
                else if (DriverManagerState.Source == EDriverScanSource.IE.ToString())
                {
                    Drivers = GetDeviceDrivers(false);
                }
            }
            catch (Exception ex)
            {
                if (DriverManagerState.Source == EDriverScanSource.IE.ToString())
                {
                    eSupport.Common.Client.Core.ErrorLog.WriteLog(ex, "DnDOperation.ScanDrivers", null, false);
                }

                Logger.Error("Exception occured when scanning drivers in DnD", ex);
            }
            return Drivers;
        }

        #endregion

        #region Create Bootable ISO 
        /// <summary>
        /// Calls _HandleJson with the first two flags set; errors are reported with the triggered
        /// flag false.
        /// </summary>
        public ServiceResponse CreateBootableIso(string files)
        {
            ServiceResponse serviceResponse = ResponseMethods.GetServiceResponse();
            try
            {
                DriversDownloadUtility._HandleJson(files, true, true, false, false);
            }
            catch (InvalidFileException ex)
            {
                ex.Data.Add("Method:", "CreateBootableIso");
                ex.Data.Add("Param:", string.Format("files:{0}", files));
                eSupport.Common.Client.Core.ErrorLog.WriteLog(ex, "DnDOperation.CreateBootableIso", new string[] { "An Internal exception occured while executing CreateBootableIso with arguments as -" + files }, false);
                Logger.Error(string.Format("An Internal exception occured while executing CreateBootableIso with arguments as : {0} is {1}", files, ex));
                ResponseMethods.SetResponseException(serviceResponse, ex, false);
            }
            catch (Exception ex)
            {
                ex.Data.Add("Method:", "CreateBootableIso");
                ex.Data.Add("Param:", string.Format("files:{0}", files));
                eSupport.Common.Client.Core.ErrorLog.WriteLog(ex, "DnDOperation.CreateBootableIso", new string[] { "An Internal exception occured while executing CreateBootableIso with arguments as -" + files }, false);
                Logger.Error(string.Format("An Internal exception occured while executing CreateBootableIso with arguments as : {0} is {1}", files, ex));
                ResponseMethods.SetResponseException(serviceResponse, ex, false);
            }
            return serviceResponse;
        }
        #endregion

        #region Create ISO
        /// <summary>
        /// Calls _HandleJson with only the first flag set; otherwise it works like
        /// CreateBootableIso.
        /// </summary>
        public ServiceResponse CreateIso(string files)
        {
            ServiceResponse serviceResponse = ResponseMethods.GetServiceResponse();
            try
            {
                DriversDownloadUtility._HandleJson(files, true, false, false, false);
            }
            catch (InvalidFileException ex)
            {
                ex.Data.Add("Method:", "CreateIso");
                ex.Data.Add("Param:", string.Format("files:{0}", files));
                eSupport.Common.Client.Core.ErrorLog.WriteLog(ex, "DnDOperation.CreateIso", new string[] { "An Internal exception occured while executing CreateIso with arguments as-" + files }, false);
                Logger.Error(string.Format("An Internal exception occured while executing CreateIso with arguments as : {0} is {1}", files, ex));
                ResponseMethods.SetResponseException(serviceResponse, ex, false);
            }
            catch (Exception ex)
            {
                ex.Data.Add("Method:", "CreateIso");
                ex.Data.Add("Param:", string.Format("files:{0}", files));
                eSupport.Common.Client.Core.ErrorLog.WriteLog(ex, "DnDOperation.CreateIso", new string[] { "An Internal exception occured while executing CreateIso with arguments as-" + files }, false);
                Logger.Error(string.Format("An Internal exception occured while executing CreateIso with arguments as : {0} is {1}", files, ex));
                ResponseMethods.SetResponseException(serviceResponse, ex, false);
            }
            return serviceResponse;
        }
        #endregion

        #region Restart 
        /// <summary>
        /// Starts "ShutDown -r" through the launcher resolved from the container; a failure to
        /// start is reported in the response rather than thrown.
        /// </summary>
        public ServiceResponse RestartSystem(bool isTriggeredBySA = false)
        {
            ServiceResponse serviceResponse = new ServiceResponse();
            try
            {
                serviceResponse = ResponseMethods.GetServiceResponse();
                Logger.Info("Restart system Initiated");
                // Through the service's launcher; it answers -1 when the process could not be started.
                if (DriverManagerUnityResolver.UnityContainer.Resolve<IServiceWindowLauncher>().StartProcess(null, "ShutDown", "-r", false) < 0)
                    throw new InvalidOperationException("The restart could not be started.");
            }
            catch (Exception ex)
            {
                ex.Data.Add("Method:", "RestartSystem");
                eSupport.Common.Client.Core.ErrorLog.WriteLog(ex, "DnDOperation.RestartSystem", null, false);
                Logger.Error(string.Format("An Internal exception occured while executing RestartSystem {0}", ex));
                ResponseMethods.SetResponseException(serviceResponse, ex, isTriggeredBySA);
            }
            return serviceResponse;
        }
        #endregion

        #region DLMCommand

        /// <summary>
        /// Passes the action to the download manager and sends the response back to the caller
        /// </summary>
        /// <param name="action">Operation to be performed</param>
        /// <param name="args">Arguments Needed for performing operation</param>
        /// <param name="isTriggeredBySA">Source of invocation</param>
        /// <returns></returns>
        public ServiceResponse dlmCommand(string action, string args, bool isTriggeredBySA, List<DriverDetails> driverDetails = null)
        {
            // Every download manager command from this class passes through here, so progress
            // polls, cancels and flushes cannot interleave.
            lock (commandLock)
            {
                // Only this object, or the one that replaces it next, is returned, so the method
                // returns a response even when a step fails.
                ServiceResponse serviceResponse = new ServiceResponse();
                try
                {
                    serviceResponse = ResponseMethods.GetServiceResponse();
                    // After these substitutions the only '$' in the command string is the
                    // separator added below.
                    args = args.Replace("~", "?");
                    args = args.Replace("$", "=");
                    args = args.Replace("*", "+");

                    // The command is "action$args", for example "GetProgress$[...]".
                    serviceResponse.data = eSupport.Common.Client.DownloadManager.DownloadManager.DLMCommand(string.Format("{0}${1}", action, args), isTriggeredBySA);
                    // The comparison ignores case. If the rewrite throws, data keeps the raw text
                    // assigned above, because the assignment never completes.
                    if (action.ToUpper() == "PROGRESS" || action.ToUpper() == "GETPROGRESS")
                    {
                        // A null result from DLMCommand throws here and ends in the general catch.
                        serviceResponse.data = ToInstallationStatuses(serviceResponse.data.ToString());
                    }

                    // The flush runs only for the IE source and only when a non-empty driver list
                    // is passed.
                    if (driverDetails != null && driverDetails.Count > 0)
                    {
                        if (DriverManagerState.Source == EDriverScanSource.IE.ToString())
                        {
                            dlmCommandInternal(serviceResponse, driverDetails);
                        }
                    }
                }
                catch (JsonReaderException ex)
                {
                    if (DriverManagerState.Source == EDriverScanSource.IE.ToString())
                    {
                        eSupport.Common.Client.Core.ErrorLog.WriteLog(ex, "DnDOperation.dlmCommand", new string[] { "Serialization error occured for-" + args, action }, false);
                    }
                    Logger.Error(string.Format("Serialization error occured for : {0} ,{1} is {2}", action, args, ex));
                }
                catch (Exception ex)
                {
                    ex.Data.Add("Method:", "dlmCommand");
                    ex.Data.Add("Param", string.Format("action:{0},args:{1}", action, args));
                    if (DriverManagerState.Source == EDriverScanSource.IE.ToString())
                    {
                        eSupport.Common.Client.Core.ErrorLog.WriteLog(ex, "DnDOperation.dlmCommand", new string[] { "An Internal exception occured while executing dlmCommand with arguments as-" + args, action }, false);
                    }
                    Logger.Error(string.Format("An Internal exception occured while executing dlmCommand with arguments as : {0} , {1} is {2}", action, args, ex));
                    //Sendresponse to SA
                    ResponseMethods.SetResponseException(serviceResponse, ex, isTriggeredBySA);
                }
                return serviceResponse;
            }
        }
        #endregion

        /// <summary>
        /// The download manager reports its downloaders' states (Downloading, Done, Installed, ...); the driver
        /// manager and its callers read a file's progress as these install states.
        /// </summary>
        private static readonly Dictionary<string, EDriverInstallationStatus> DlmStatuses = new Dictionary<string, EDriverInstallationStatus>
        {
            { "NotStarted", EDriverInstallationStatus.DOWNLOADING },
            { "Starting", EDriverInstallationStatus.DOWNLOADING },
            { "Downloading", EDriverInstallationStatus.DOWNLOADING },
            { "Done", EDriverInstallationStatus.READY_TO_INSTALL },
            { "Installing", EDriverInstallationStatus.INSTALLING },
            { "Installed", EDriverInstallationStatus.INSTALLATION_COMPLETE },
            { "InstallError", EDriverInstallationStatus.INSTALLATION_FAILED },
            { "Cancelled", EDriverInstallationStatus.DOWNLOAD_CANCELLED },
            { "Error", EDriverInstallationStatus.DOWNLOAD_FAILED },
            { "InvalidFile", EDriverInstallationStatus.DOWNLOAD_FAILED }
        };

        /// <summary>
        /// Parses the progress JSON and replaces each known FileProgress[].Status with its install
        /// state from DlmStatuses, then returns compact JSON. Example:
        /// {"FileProgress":[{"Status":"Done"}]} gives READY_TO_INSTALL. Unknown statuses stay as
        /// they are. A missing or non-array FileProgress leaves the text unchanged apart from
        /// formatting, and text that is not a JSON object throws.
        /// </summary>
        private static string ToInstallationStatuses(string progress)
        {
            Newtonsoft.Json.Linq.JObject message = Newtonsoft.Json.Linq.JObject.Parse(progress);
            foreach (Newtonsoft.Json.Linq.JToken file in (message["FileProgress"] as Newtonsoft.Json.Linq.JArray) ?? new Newtonsoft.Json.Linq.JArray())
            {
                EDriverInstallationStatus status;
                // A null Status is turned into an empty string first, because a null key would
                // make TryGetValue throw. The empty string is not a key, so the entry is left
                // alone.
                if (DlmStatuses.TryGetValue((string)file["Status"] ?? string.Empty, out status))
                {
                    file["Status"] = status.ToString();
                }
            }
            return message.ToString(Formatting.None);
        }

        #region dlmcommandInternal
        /// <summary>
        /// This method will use for internal dlm processing & currently SA is using for Flush tracker
        /// </summary>
        /// <param name="serviceResponse"></param>
        private void dlmCommandInternal(ServiceResponse serviceResponse, List<DriverDetails> driverDetails)
        {

            // Same finish logic as GetDriverInstallationProgress, but with no reboot rewrite, and
            // the save marks the install type MANUAL.
            Message flushresult = JsonConvert.DeserializeObject<Message>(serviceResponse.data.ToString());
            // autodrivers here holds the drivers with IsManual set; their files at
            // READY_TO_INSTALL become INSTALLATION_TRIGGERED, so they do not count as finished.
            var autodrivers = driverDetails.Where(x => x.IsManual == true);
            if (autodrivers != null && autodrivers.Count() > 0)
            {
                flushresult.FileProgress.Where(x => x.Status == EDriverInstallationStatus.READY_TO_INSTALL.ToString()
                                                                && autodrivers.Any(auto => auto.FileUniqueId == x.FileUniqueId)
                                                          ).ToList().ForEach(x => x.Status = EDriverInstallationStatus.INSTALLATION_TRIGGERED.ToString());
            }

            int currentCount = flushresult.FileProgress.Count();
            int endInstallCount = flushresult.FileProgress.Where(x => x.Status == EDriverInstallationStatus.READY_TO_INSTALL.ToString()
                                                                            || x.Status == EDriverInstallationStatus.INSTALLATION_COMPLETE.ToString()
                                                                            || x.Status == EDriverInstallationStatus.INSTALLATION_CANCELLED.ToString()
                                                                            || x.Status == EDriverInstallationStatus.DOWNLOAD_FAILED.ToString()
                                                                            || x.Status == EDriverInstallationStatus.INSTALLATION_FAILED.ToString()
                                                                            || x.Status == EDriverInstallationStatus.INSTALLATION_COMPLETE_REBOOT.ToString()
                                                                            || x.Status == EDriverInstallationStatus.DOWNLOAD_CANCELLED.ToString()).Count();
            flushresult.FileProgress.ForEach(x =>
            {
                if (string.IsNullOrEmpty(x.RecordID))
                {
                    // Fills an empty RecordID from the first driver with the same FileUniqueId.
                    x.RecordID = driverDetails.Where(y => y.FileUniqueId == x.FileUniqueId).Select(m => m.RecordID).FirstOrDefault().ToString();
                }
            });

            // An empty list never saves; every file must be in one of the seven end states.
            if (currentCount != 0 && currentCount == endInstallCount)
            {
                // Uses the shared restorePoint left by the latest download call.
                DataAccess.SaveDriverInstallDetails(flushresult.FileProgress, restorePoint, EDriverInstallType.MANUAL);
                Logger.Info("DND operation completed and ready for generating install file");
                DriversDownloadUtility.GenerateDriverInstallFeedFile(driverDetails, false);
            }
        }

        #endregion

        #region Download and ManualIsntall
        /// <summary>
        /// Manual Driver is for telling whether the driver should be installed manually
        /// </summary>
        /// <param name="files"></param>
        /// <param name="isTriggeredBySA"></param>
        /// <returns></returns>
        public ServiceResponse DownloadManualInstall(string files, bool isTriggeredBySA = false)
        {
            lock (manualLock)
            {
                ServiceResponse serviceResponse = new ServiceResponse();
                serviceResponse.ICsource = ICSource.DND.ToString();
                try
                {
                    serviceResponse = ResponseMethods.GetServiceResponse();
                    // Only the last two flags are set.
                    DriversDownloadUtility._HandleJson(files, false, false, true, true);
                }
                catch (InvalidFileException ex)
                {
                    ex.Data.Add("Method:", "DownloadManualInstall");
                    ex.Data.Add("Param:", string.Format("files:{0}", files));
                    eSupport.Common.Client.Core.ErrorLog.WriteLog(ex, "DnDOperation.DownloadManualInstall", new string[] { "An Internal exception occured while executing DownloadManualInstall with arguments as-" + files }, false);
                    Logger.Error(string.Format("An Internal exception occured while executing DownloadManualInstall with arguments as : {0} is {1}", files, ex));
                    ResponseMethods.SetResponseException(serviceResponse, ex, isTriggeredBySA);
                }
                catch (DownloadCancelledByUser ex)
                {
                    ex.Data.Add("Method:", "DownloadManualInstall");
                    ex.Data.Add("Param:", string.Format("files:{0}", files));
                    eSupport.Common.Client.Core.ErrorLog.WriteLog(ex, "DnDOperation.DownloadManualInstall", new string[] { "An Internal exception occured while executing DownloadManualInstall with arguments as-" + files }, false);
                    Logger.Error(string.Format("An Internal exception occured while executing DownloadManualInstall with arguments as : {0} is {1}", files, ex));
                    ResponseMethods.SetResponseException(serviceResponse, ex, isTriggeredBySA);
                }
                catch (Exception ex)
                {
                    ex.Data.Add("Method:", "DownloadManualInstall");
                    ex.Data.Add("Param:", string.Format("files:{0}", files));
                    eSupport.Common.Client.Core.ErrorLog.WriteLog(ex, "DnDOperation.DownloadManualInstall", new string[] { "An Internal exception occured while executing DownloadManualInstall with arguments as-" + files }, false);
                    Logger.Error(string.Format("An Internal exception occured while executing DownloadManualInstall with arguments as : {0} is {1}", files, ex));
                    ResponseMethods.SetResponseException(serviceResponse, ex, isTriggeredBySA);
                }
                return serviceResponse;
            }
        }
        #endregion

        #region ScanResults
        /// <summary>
        /// Runs an inventory scan and returns the raw InventoryResult as data. Each catch writes
        /// the error log for every source and reports with the triggered flag false.
        /// </summary>
        public ServiceResponse GetScanResults()
        {
            ServiceResponse serviceResponse = new ServiceResponse();
            try
            {
                serviceResponse = ResponseMethods.GetServiceResponse();
                eSupport.Common.Client.Drivers.Scan.Scan scan = new eSupport.Common.Client.Drivers.Scan.Scan();
                InventoryResult inventoryResult = scan.GetInventoryResult();
                serviceResponse.data = inventoryResult;
            }
            catch (eSupport.Common.Client.Drivers.Scan.Exceptions.WMIFailureException ex)
            {
                ex.Data.Add("Method: ", "GetScanResults");
                eSupport.Common.Client.Core.ErrorLog.WriteLog(ex, "DnDOperation.GetScanResults", null, false);
                ResponseMethods.SetResponseException(serviceResponse, ex, false);
            }
            catch (DriversDataNotFoundException ex)
            {
                ex.Data.Add("Method: ", "GetScanResults");
                eSupport.Common.Client.Core.ErrorLog.WriteLog(ex, "DnDOperation.GetScanResults", null, false);
                ResponseMethods.SetResponseException(serviceResponse, ex, false);
            }
            catch (InvalidFileException ex)
            {
                ex.Data.Add("Method: ", "GetScanResults");
                eSupport.Common.Client.Core.ErrorLog.WriteLog(ex, "DnDOperation.GetScanResults", null, false);
                ResponseMethods.SetResponseException(serviceResponse, ex, false);
            }
            catch (Exception ex)
            {
                ex.Data.Add("Method: ", "GetScanResults");
                eSupport.Common.Client.Core.ErrorLog.WriteLog(ex, "DnDOperation.GetScanResults", null, false);
                ResponseMethods.SetResponseException(serviceResponse, ex, false);
            }
            return serviceResponse;
        }
        #endregion

        #region private Methods

        #region Get Device Drivers

        /// <summary>
        /// Method to get device drivers information
        /// </summary>
        /// <returns>service response with product information</returns>
        private ServiceResponse GetDeviceDrivers(bool isTriggeredBySA)
        {
            // This response is replaced below, so the logged localTime comes from a throwaway
            // object.
            ServiceResponse serviceResponse = new ServiceResponse();
            Logger.Info(string.Format("EpochTime value is : {0}" , serviceResponse.localTime));
            try
            {
                serviceResponse = ResponseMethods.GetServiceResponse();
                eSupport.Common.Client.Drivers.ProductDrivers productDrivers = new eSupport.Common.Client.Drivers.ProductDrivers();                
                // The scan result object is stored directly as data. CheckSystemSupportedByDnD
                // later reads it as a DriverScanResult.
                serviceResponse.data = productDrivers.GetDriversByScan(isTriggeredBySA);
            }
            catch (eSupport.Common.Client.Drivers.Scan.Exceptions.WMIFailureException ex)
            {
                ex.Data.Add("Method: ", "GetDeviceDrivers");
                // All four catches write the error log only for the IE source and then mark the
                // response using the caller's triggered flag.
                if (DriverManagerState.Source == EDriverScanSource.IE.ToString())
                {
                    eSupport.Common.Client.Core.ErrorLog.WriteLog(ex, "DnDOperation.GetDeviceDrivers", null, false);
                }
                ResponseMethods.SetResponseException(serviceResponse, ex, isTriggeredBySA);
            }
            catch (DriversDataNotFoundException ex)
            {
                ex.Data.Add("Method: ", "GetDeviceDrivers");
                if (DriverManagerState.Source == EDriverScanSource.IE.ToString())
                {
                    eSupport.Common.Client.Core.ErrorLog.WriteLog(ex, "DnDOperation.GetDeviceDrivers", null, false);
                }
                ResponseMethods.SetResponseException(serviceResponse, ex, isTriggeredBySA);
            }
            catch (InvalidFileException ex)
            {
                ex.Data.Add("Method: ", "GetDeviceDrivers");
                if (DriverManagerState.Source == EDriverScanSource.IE.ToString())
                {
                    eSupport.Common.Client.Core.ErrorLog.WriteLog(ex, "DnDOperation.GetDeviceDrivers", null, false);
                }
                ResponseMethods.SetResponseException(serviceResponse, ex, isTriggeredBySA);
            }
            catch (Exception ex)
            {
                ex.Data.Add("Method: ", "GetDeviceDrivers");
                if (DriverManagerState.Source == EDriverScanSource.IE.ToString())
                {
                    eSupport.Common.Client.Core.ErrorLog.WriteLog(ex, "DnDOperation.GetDeviceDrivers", null, false);
                }
                ResponseMethods.SetResponseException(serviceResponse, ex, isTriggeredBySA);
            }
            return serviceResponse;
        }
        #endregion

        #endregion
    }
}
