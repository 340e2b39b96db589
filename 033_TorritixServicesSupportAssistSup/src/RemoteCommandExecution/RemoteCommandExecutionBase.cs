/*
 * Fetches remote commands for this device through SupportAssistTechDirectService, screens them,
 * and reports their run status back. Every request and status object reads the static ServiceTag
 * and the stored access token, so PopulateServiceTag and ValidateAndSaveRefreshToken have to run
 * before them. GetRemoteCommandToExecute pulls the next command and validates it. It can flag a
 * pending BIOS driver install, and it answers unsupported driver commands itself by reporting them
 * cancelled. Status reports are built by GetRemoteCommandStatusUpdateRequestCriteria, which turns
 * scan results into per-command details and a lowercase status string.
 * SendCommandRunStatusToTechDirectService then attaches case numbers, sends the report and returns
 * the service's next command.
 */
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.DriverManager;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure.RemoteCommandExecution;
using Torritix.Services.SupportAssist.WebServiceInfrastructure;
using Unity;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore.RemoteCommandExecution
{
    /// <summary>
    /// Base for the command-execution modes. Subclasses only supply CurrentCommandExecutionMode,
    /// which is sent as the Mode field of every request and decides whether the BIOS driver check
    /// runs. ServiceTag and caseDetails are static, so every instance of every subclass reads and
    /// writes the same values.
    /// </summary>
    public abstract class RemoteCommandExecutionBase
    {
        /// <summary>
        /// Holds the logger instance.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Unity property injection: this and the following [Dependency] properties stay null until
        /// the container builds up the instance, so the methods below must only run on a resolved
        /// object.
        /// </summary>
        [Dependency]
        public IUnitOfWork UnitOfWork { get; set; }

        [Dependency]
        public IDataAccess DataAccess { get; set; }

        [Dependency]
        public IValidationProcess ValidationProcess { get; set; }

        [Dependency]
        public ICommunication Communication { get; set; }

        [Dependency]
        public ISupportAssistProcessor SupportAssistProcessor { get; set; }

        [Dependency]
        public ISupportAssistCommercialProcessor SupportAssistCommercialProcessor { get; set; }

        [Dependency]
        public ISupportAssistAlertProcessor SupportAssistAlertProcessor { get; set; }

        [Dependency]
        public ISupportAssistTechDirectService SupportAssistTechDirectService { get; set; }

        [Dependency]
        public ISreProcessStatusChecker SreProcessStatusChecker { get; set; }

        [Dependency]
        public IPassiveDriverScanNotificationManager PassiveDriverScanNotificationManager { get; set; }

        [Dependency]
        public IDriverManager DriverManager { get; set; }

        /// <summary>
        /// Its ToString() value is sent as Mode in requests and status reports, and only the
        /// Interactive value enables the BIOS driver check in GetRemoteCommandToExecute.
        /// </summary>
        abstract internal RemoteCommandExecutionModeEnum CurrentCommandExecutionMode { get; }

        /// <summary>
        /// String constant for Hardware scan
        /// </summary>
        internal const string HardwareScanCommand = "PCDRSCAN";

        /// <summary>
        /// String constant for Clean Files
        /// </summary>
        internal const string CleanFilesCommand = "CLEANFILES";

        /// <summary>
        /// String constant for Network optimization
        /// </summary>
        internal const string NetworkOptimizationCommand = "NWOPTI";

        /// <summary>
        /// String constant for Performance tuning
        /// </summary>
        internal const string TunePerformanceCommand = "TUNEPERF";

        /// <summary>
        /// String constant for Anti Virus scan
        /// </summary>
        internal const string AntiVirusCommand = "AVSCAN";

        /// <summary>
        /// String constant for Spyware scan
        /// </summary>
        internal const string SpywareCommand = "SPYWARE";

        /// <summary>
        /// String constant for drivers scan
        /// </summary>
        internal const string DriverScanCommand = "DRVSCAN";

        /// <summary>
        /// String constant for drivers install
        /// </summary>
        internal const string DriverFixCommand = "DRVFIX";

        /// <summary>
        /// To Store Service Tag
        /// </summary>
        internal static string ServiceTag;

        /// <summary>
        /// To Store Case Details
        /// </summary>
        internal static IEnumerable<CaseDetails> caseDetails;

        /// <summary>
        /// Determines whether TechDirect Remote Command is available for entitlement.
        /// </summary>
        /// <returns><c>true</c>, if tech direct remote command execution available for entitlement, <c>false</c> otherwise.</returns>
        internal bool IsTechDirectRemoteCommandExecutionAvailableForEntitlement()
        {
            // The || short-circuits, so IsElevatedAccountWithValidWarranty is only called when the
            // RemoteOptimizations feature is not available for the entitlement.
            return DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.RemoteOptimizations) ||
                SupportAssistProcessor.IsElevatedAccountWithValidWarranty();
        }

        /// <summary>
        /// Update Warranty information
        /// </summary>
        internal void UpdateWarranty()
        {
            SupportAssistProcessor.UpdateWarranty();
        }

        /// <summary>
        /// Returns Optimization type for the matching command
        /// </summary>
        /// <param name="commandName">Command name received from SE</param>
        /// <returns>Optimization type</returns>
        internal EOptimizationType? GetOptimizationTypeByCommand(string commandName)
        {
            EOptimizationType? optimizationType = null;
            // The name is upper-cased before matching, so matching is case-insensitive; e.g.
            // "drvscan" maps to DriversScan.
            switch (commandName.ToUpper())
            {
                case HardwareScanCommand:
                    optimizationType = EOptimizationType.HardwareScan;
                    break;
                case CleanFilesCommand:
                    optimizationType = EOptimizationType.CleanFiles;
                    break;
                case NetworkOptimizationCommand:
                    optimizationType = EOptimizationType.NetworkOptimization;
                    break;
                case TunePerformanceCommand:
                    optimizationType = EOptimizationType.PerformanceTuning;
                    break;
                case AntiVirusCommand:
                    optimizationType = EOptimizationType.AntiVirusScan;
                    break;
                case SpywareCommand:
                    optimizationType = EOptimizationType.SpywareScan;
                    break;
                case DriverScanCommand:
                    optimizationType = EOptimizationType.DriversScan;
                    break;
                case DriverFixCommand:
                    optimizationType = EOptimizationType.DriverFix;
                    break;
                default:
                    // Unknown names are only logged, and the method then returns null rather than
                    // throwing, so callers must handle a null type.
                    Logger.Error("Invalid command " + commandName.ToUpper() + " returned from TechDirect");
                    break;
            }
            return optimizationType;
        }
        
        /// <summary>
        /// Gets the remote command to execute.
        /// </summary>
        /// <returns>The remote command to execute.</returns>
        internal RemoteCommandResponse GetRemoteCommandToExecute(RemoteCommandExecutionModeEnum remoteCommandExecutionModeEnum)
        {
            try
            {
                RemoteCommandRequestCriteria remoteCommandRequestCriteria = GetRemoteCommandRequestCriteria();
                var remoteCommandResponse = SupportAssistTechDirectService.GetRemoteCommandToExecute(remoteCommandRequestCriteria);
                // A null reply is logged as a serialized empty RemoteCommandResponse, so the log
                // line always carries a JSON body.
                Logger.Info("Command received from SATD : " + (JsonConvert.SerializeObject(remoteCommandResponse != null ? remoteCommandResponse : new RemoteCommandResponse())).ToString());
                // From here on, a reply that fails IsValidRemoteCommand is treated as no command
                // at all.
                remoteCommandResponse = IsValidRemoteCommand(remoteCommandResponse) ? remoteCommandResponse : null;

                // This runs before the driver-support gate below. An Interactive DRVFIX command
                // can therefore set IsBIOSUpdateAvailable even when driver scanning turns out to
                // be unsupported and the command is cancelled.
                if(CurrentCommandExecutionMode == RemoteCommandExecutionModeEnum.Interactive)
                    CheckIfAnyBiosTypeDriversForInstallationAndShowMessage(remoteCommandResponse);

                // A null or invalid command skips the driver gate and is returned as null.
                if (!string.IsNullOrEmpty(remoteCommandResponse?.Command?.Name))
                {
                    // These comparisons are case-sensitive, unlike GetOptimizationTypeByCommand,
                    // so only the upper-case names DRVFIX and DRVSCAN pass through the support
                    // check.
                    if(remoteCommandResponse.Command.Name.Equals(DriverFixCommand) || remoteCommandResponse.Command.Name.Equals(DriverScanCommand))
                    {
                        // Both driver commands are checked with the DriverFail scan type and the
                        // WebPage source.
                        if (!DriverManager.CheckSystemSupport(EDriverScanType.DriverFail, EDriverScanSource.WebPage))
                        {
                            Logger.Info("Driver scan is not enabled on this machine.");
                            var remoteCommand = new RemoteCommand()
                            {
                                Name = remoteCommandResponse.Command.Name,
                                UniqueId = remoteCommandResponse.Command.UniqueId
                            };
                            // The unsupported command is reported as cancelled with no scan
                            // result, so its ScanDetails object is empty.
                            var remoteCommandStatus = GetRemoteCommandStatusUpdateRequestCriteria(remoteCommand, RemoteCommandWorkflowExecutionStatusEnum.cancelled, null);
                            // This replaces whatever error code
                            // GetRemoteCommandStatusUpdateRequestCriteria chose for the cancelled
                            // status, so the service receives FeatureNotEnabled.
                            remoteCommandStatus.ErrorCode = GetCommandResponseErrorCode(RemoteCommandExecutionStatus.FeatureNotEnabled);
                            // The status call returns the service's next command, which replaces
                            // the cancelled one. That new command only goes through the validity
                            // check below before being returned.
                            remoteCommandResponse = SendCommandRunStatusToTechDirectService(remoteCommandStatus);
                            remoteCommandResponse = IsValidRemoteCommand(remoteCommandResponse) ? remoteCommandResponse : null;
                        }
                    }
                }

                return remoteCommandResponse;
            }
            catch (Exception exception)
            {
                // Any exception, from the service call or from the status report, is logged and
                // turned into a null result, the same as having no command.
                Logger.Error("Exception in  GetRemoteCommandToExecute method", exception);
                return null;
            }
        }

        /// <summary>
        /// Checks if valid remote command is recived. Just consider few basic checks;
        /// </summary>
        /// <param name="remoteCommandResponse">The RemoteCommandResponse</param>
        /// <returns></returns>
        internal bool IsValidRemoteCommand(RemoteCommandResponse remoteCommandResponse)
        {
             // A command counts as valid only with a non-empty Name and a UniqueId other than
             // zero, and a null response is invalid.
             return remoteCommandResponse != null && !string.IsNullOrEmpty(remoteCommandResponse.Command.Name) && remoteCommandResponse.Command.UniqueId != 0;
        }

        /// <summary>
        /// Creates reomote command request criteria instance
        /// </summary>
        /// <returns> Remote Command Request Criteria instance </returns>
        internal RemoteCommandRequestCriteria GetRemoteCommandRequestCriteria()
        {
            // ServiceTag comes from the static field, so PopulateServiceTag must have run first.
            // An unreadable token becomes an empty AccessToken rather than an exception.
            return new RemoteCommandRequestCriteria()
            {
                ServiceTag = ServiceTag,
                AccessToken = GetAccessToken(),
                Mode = CurrentCommandExecutionMode.ToString()
            };
        }

        /// <summary>
        /// Creates reomote command status update request criteria instance
        /// </summary>
        /// <returns>Remote Command Status Update Criteria instance</returns>
        internal RemoteCommandStatus GetRemoteCommandStatusUpdateRequestCriteria(RemoteCommand command, RemoteCommandWorkflowExecutionStatusEnum status, ScanResult scanResult)
        {
            // ScanDetails is built here, before the status, because GetRemoteCommandStatus below
            // reads it to decide whether to report failed.
            var remoteCommandStatus = new RemoteCommandStatus()
            {
                ServiceTag = ServiceTag,
                AccessToken = GetAccessToken(),
                Mode = CurrentCommandExecutionMode.ToString(),
                UniqueId = command.UniqueId,
                CommandName = command.Name,
                ScanDetails = GetRemoteCommandScanDetails(command, scanResult)
            };

            if(string.IsNullOrEmpty(remoteCommandStatus.ErrorCode))
            {
                // Only the terminal states completed, error and cancelled get the default
                // ClientInternalError code when no code is set. Other states leave ErrorCode as
                // constructed.
                if (status == RemoteCommandWorkflowExecutionStatusEnum.completed || status == RemoteCommandWorkflowExecutionStatusEnum.error || status == RemoteCommandWorkflowExecutionStatusEnum.cancelled)
                {
                    remoteCommandStatus.ErrorCode = GetCommandResponseErrorCode();
                }
            }

            // Scan details can turn the final status into failed; e.g. a completed DRVSCAN with
            // two drivers still to install is sent as "failed". Callers overwrite ErrorCode
            // afterwards when they need a specific code.
            remoteCommandStatus.Status = GetRemoteCommandStatus(command.Name, status, remoteCommandStatus.ScanDetails);
            return remoteCommandStatus;
        }

        /// <summary>
        /// Gets the current epoch time.
        /// </summary>
        /// <returns>The current epoch time.</returns>
        internal int GetCurrentEpochTime()
        {
            // Counts the seconds since the Unix epoch in UTC, truncated to int; e.g. one and a
            // half days past the epoch gives 129600.
            return (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
        }

        /// <summary>
        /// Get epoch time for give date time
        /// </summary>
        /// <param name="dateTime">Date time enter</param>
        /// <returns>Epoch time</returns>
        internal int GetEpochValue(DateTime dateTime)
        {
            // Gives the whole seconds between dateTime and the Unix epoch, with fractions dropped
            // by the int cast. A dateTime before the epoch gives a negative value.
            return(int)(dateTime - new DateTime(1970, 1, 1)).TotalSeconds;
        }

        /// <summary>
        /// Validates and save refresh token.
        /// </summary>
        internal void ValidateAndSaveRefreshToken()
        {
            Logger.Debug(">> ValidateAndSaveRefreshToken");
            // The device details are read from DataAccess and handed to ValidationProcess, which
            // does the actual validation and saving.
            DeviceDetails deviceDetails = DataAccess.GetDeviceDetails();
            ValidationProcess.ValidateAndSaveRefreshToken(deviceDetails);
            Logger.Debug("<< ValidateAndSaveRefreshToken");
        }

        /// <summary>
        /// Populates the service tag.
        /// </summary>
        internal void PopulateServiceTag()
        {
            Logger.Debug(">> PopulateServiceTag");
            // A missing device record leaves ServiceTag null. Because the field is static, this
            // overwrites the tag for every instance.
            ServiceTag = DataAccess.GetDeviceDetails()?.ServiceTag;
            Logger.Debug("<< PopulateServiceTag");
        }

        /// <summary>
        /// This needs to be Sre requested scan
        /// Returns true if the any one of the below commands:
        /// Clean Files, Network optimizations, Perofrmance tuning, Anti Virus, Spyware
        /// </summary>
        /// <param name="commandName"></param>
        /// <returns></returns>
        internal bool DoesCommandNeedSreProcess(string commandName)
        {
            // Only these five commands need the Sre process, so PCDRSCAN, DRVSCAN and DRVFIX
            // return false. The check is case-insensitive, and a null name returns false because
            // the list holds no null.
            return new List<string>
            {
                CleanFilesCommand,
                NetworkOptimizationCommand,
                TunePerformanceCommand,
                AntiVirusCommand,
                SpywareCommand
            }.Contains(commandName?.ToUpper());
        }

        /// <summary>
        /// Writes the information event log, primarily used to send server status to log analytics for tracking the status.
        /// </summary>
        internal void WriteInfoEventLog(string message)
        {
            Logger.Info("Writing Remote Commands Execution information into event logs");
            // The event source is fixed, and the entry is written at Information level with a
            // fixed event ID. The EventLog instance is disposed after each write.
            using (EventLog instance = new EventLog() { Source = "SupportAssistBusinessClient" })
            {
                instance.WriteEntry(message, EventLogEntryType.Information, 12355);
            }
        }

        /// <summary>
        /// Gets command response error code based on status
        /// </summary>
        /// <param name="statusEnum">Remote command exection status</param>
        /// <returns></returns>
        internal string GetCommandResponseErrorCode(RemoteCommandExecutionStatus? statusEnum  = null)
        {
            Logger.Info(">> GetCommandResponseErrorCode");
            // A null status (the default) and any unlisted value fall through to
            // ClientInternalError. RedundantScan and ClientSleepInterrupted both map to
            // SystemBusy.
            switch(statusEnum)
            {
                case RemoteCommandExecutionStatus.RedundantScan:
                case RemoteCommandExecutionStatus.ClientSleepInterrupted:
                    return "SystemBusy";
                case RemoteCommandExecutionStatus.OpenCriticalAlert:
                    return "OpenCriticalAlerts";
                case RemoteCommandExecutionStatus.FeatureNotEnabled:
                    return "FeatureNotEnabled";
                default:
                    return "ClientInternalError";
            }
        }

        /// <summary>
        /// Creates and sends error as command response for the first TD command
        /// received from TD.
        /// </summary>
        /// <param name="statusEnum">Remote command execution status</param>
        internal void SendErrorCodeToTechDirectFirstCommand(RemoteCommandExecutionStatus statusEnum)
        {
            try
            {
                Logger.Info(">> SendErrorCodeToTechDirectFirstCommand");
                // Without a network connection nothing is fetched or reported, and no error is
                // raised.
                if(!Communication.IsNetworkConnectionAvailable())
                {
                    return;
                }
                // These two calls must come first, because GetRemoteCommandRequestCriteria reads
                // the static ServiceTag and the stored access token.
                PopulateServiceTag();
                ValidateAndSaveRefreshToken();
                RemoteCommandRequestCriteria remoteCommandRequestCriteria = GetRemoteCommandRequestCriteria();
                // The pending command is fetched only so it can be refused. Unlike in
                // GetRemoteCommandToExecute, no BIOS check or driver-support gate runs here.
                var remoteCommandResponse = SupportAssistTechDirectService.GetRemoteCommandToExecute(remoteCommandRequestCriteria);
                remoteCommandResponse = IsValidRemoteCommand(remoteCommandResponse) ? remoteCommandResponse : null;
                if (remoteCommandResponse == null)
                {
                    // Reducing the logs
                    return;
                }
                var remoteCommand = new RemoteCommand()
                {
                    Name = remoteCommandResponse.Command.Name,
                    UniqueId = remoteCommandResponse.Command.UniqueId
                };
                // The command is reported as cancelled and then given the caller's error code;
                // e.g. OpenCriticalAlert is sent as OpenCriticalAlerts.
                var remoteCommandStatus = GetRemoteCommandStatusUpdateRequestCriteria(remoteCommand, RemoteCommandWorkflowExecutionStatusEnum.cancelled, null);
                remoteCommandStatus.ErrorCode = GetCommandResponseErrorCode(statusEnum);
                // The service's reply, which may name another command, is discarded here.
                SendCommandRunStatusToTechDirectService(remoteCommandStatus);
                Logger.Info("<< SendErrorCodeToTechDirectFirstCommand");
            }
            catch (Exception ex)
            {
                // Failures are only logged, so callers never see an exception from this method.
                Logger.Error("Error in SendErrorCodeToTechDirectFirstCommand", ex);
            }
        }

        /// <summary>
        /// Sends Remote Command run status to TechDirect.
        /// </summary>
        /// <param name="remoteCommandStatus"></param>
        internal RemoteCommandResponse SendCommandRunStatusToTechDirectService(RemoteCommandStatus remoteCommandStatus)
        {
            // Case numbers have to be added before sending. They come from the static caseDetails
            // and are left off when that list is null or empty.
            UpdateCaseDetailsToRemoteCommandStatus(remoteCommandStatus);
            return SupportAssistTechDirectService.SendCommandRunStatus(remoteCommandStatus);
        }

        /// <summary>
        /// Cleans service mode caseDetails.
        /// </summary>
        internal void CleanUpCaseDetails()
        {
            // This clears the shared static list for all instances, so later status reports carry
            // no case numbers until it is set again.
            caseDetails = null;
        }

        /// <summary>
        /// Method to check if there are any BIOS type drivers and show popup to users.
        /// </summary>
        private void CheckIfAnyBiosTypeDriversForInstallationAndShowMessage(RemoteCommandResponse command)
        {
            Logger.Debug(">> CheckIfAnyBiosTypeDriversForInstallationAndShowMessage");
            // Only DRVFIX commands that carry at least one driver ID in their data are examined.
            if (!string.IsNullOrEmpty(command?.Command?.Name) && command.Command.Name.Equals(DriverFixCommand))
            {
                var driverIds = command.Command.Data?.Drivers?.Select(x => x.Id).ToList();
                if (driverIds == null || !driverIds.Any())
                    return;

                // Stored driver records are only looked up when IsLaptopBatteryCharging returns
                // false.
                if (!CommonUtility.IsLaptopBatteryCharging())
                {
                    var driverDetails = GetPreviousDriverDetails(driverIds);
                    if (driverDetails == null || !driverDetails.Any())
                        return;

                    // For each driver ID, only the record with the highest RecordID counts. If any
                    // of those records has DriverType BIOS in any letter case,
                    // IsBIOSUpdateAvailable is saved as TRUE; e.g. with records 4 (BIOS) and 7
                    // (Chipset) for one driver, only 7 counts and nothing is saved. This code
                    // never resets the flag.
                    if (driverDetails.GroupBy(driver => driver.DriverId).Select(groups => groups.OrderByDescending(p => p.RecordID).First()).Any(x => x.DriverType != null && x.DriverType.Equals("BIOS", StringComparison.OrdinalIgnoreCase)))
                        DataAccess.SaveAppSettingExtensionValue(EAppExtensionSetting.IsBIOSUpdateAvailable, "TRUE", false);
                }
            }
            Logger.Debug("<< CheckIfAnyBiosTypeDriversForInstallationAndShowMessage");
        }

        /// <summary>
        /// get PreviousDriver Details
        /// </summary>
        /// <param name="selectedDriverIds"></param>
        /// <returns></returns>
        private List<Persistence.IoTEntities.DriverDetails> GetPreviousDriverDetails(List<string> selectedDriverIds)
        {
            try
            {
                // The query runs inside a unit-of-work transaction, and ToList materializes it
                // before Complete is called.
                UnitOfWork.BeginTransaction();
                var currentDriverDetails = UnitOfWork.DriverDetails.Find(x => selectedDriverIds.Contains(x.DriverId))?.ToList();
                UnitOfWork.Complete();
                return currentDriverDetails;
            }
            catch (Exception ex)
            {
                // On any failure the transaction is rolled back and null is returned, which the
                // caller treats the same as finding no matches.
                UnitOfWork.Rollback();
                Logger.Error("Exception in GetPreviousDriverDetails", ex);
                return null;
            }
        }

        /// <summary>
        /// Returns the stored access token, or an empty string when no token record exists or
        /// reading the token throws.
        /// </summary>
        private string GetAccessToken()
        {
            try
            {
                MyAccountToken myAccountToken = DataAccess.GetTokens();
                return myAccountToken != null ? myAccountToken.AccessToken : string.Empty;
            }
            catch (Exception ex)
            {
                Logger.Error("Error while getting Access Token", ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the remote command scan details from scan results
        /// </summary>
        /// <param name="command">Remote command triggered</param>
        /// <param name="scanResult">ScanResult</param>
        /// <returns>RemoteCommandScanDetails</returns>
        private RemoteCommandScanDetails GetRemoteCommandScanDetails(RemoteCommand command, ScanResult scanResult)
        {
            Logger.Debug(">> GetRemoteCommandStatusDetails");
            // A null scanResult yields an empty details object rather than null.
            if (scanResult == null)
                return new RemoteCommandScanDetails();
            var remoteCommandScanDetails = new RemoteCommandScanDetails();
            // Matching here is case-sensitive on the exact constant, so any other name leaves
            // every section of the details empty.
            switch (command.Name)
            {
                case AntiVirusCommand:
                case SpywareCommand:
                    // The anti-virus and spyware commands share one summary, built from the scan
                    // result and the fixable items from GetPupsAvailableToFix.
                    remoteCommandScanDetails.AntiVirusScan = GetRemoteCommandAntiVirusScanDetails(scanResult);
                    break;
                case DriverScanCommand:
                case DriverFixCommand:
                    // Both driver commands report the drivers still waiting to be installed.
                    remoteCommandScanDetails.DriversScan = GetRemoteCommandDriverScanDetails(scanResult);
                    break;
                case CleanFilesCommand:
                    remoteCommandScanDetails.CleanFilesScan = scanResult.RemoteCommandCleanFilesDetails;
                    break;
                case TunePerformanceCommand:
                    remoteCommandScanDetails.TunePerformanceScan = scanResult.RemoteCommandTunePerformanceDetails;
                    break;
                case NetworkOptimizationCommand:
                    remoteCommandScanDetails.OptimizeNetworkScan = scanResult.RemoteCommandOptimizeNetworkDetails;
                    break;
                case HardwareScanCommand:
                    remoteCommandScanDetails.HardwareScan = scanResult.RemoteCommandHardwareScanDetails;
                    break;
            }
            Logger.Debug("<< GetRemoteCommandStatusDetails");
            return remoteCommandScanDetails;
        }

        /// <summary>
        /// Gets the remote command anti virus scan details from scan results
        /// </summary>
        /// <param name="scanResult">ScanResult</param>
        /// <returns>RemoteCommandAntiVirusScanDetails</returns>
        private RemoteCommandAntiVirusScanDetails GetRemoteCommandAntiVirusScanDetails(ScanResult scanResult)
        {
            Logger.Debug(">> GetRemoteCommandAntiVirusScanDetails");
            // VirusDeleted carries the scan's VirusDetected count.
            var remoteCommandAntiVirusScanDetails = new RemoteCommandAntiVirusScanDetails()
            {
                FilesScanned = scanResult.ScannedFiles,
                TotalUnknowns = scanResult.TotalUnknowns,
                UploadedtoSGS = scanResult.UploadedtoSGS,
                VirusDetected = 0, //to ignore virus count in anti virus scan summary, as per the BA.
                VirusDeleted = scanResult.VirusDetected,
                SpywareDeleted = scanResult.SpywareDeleted,
            };
            // The spyware count reported as detected is what remains after deletions, floored at
            // zero; e.g. 5 detected and 3 deleted give 2, while 2 detected and 3 deleted give 0.
            remoteCommandAntiVirusScanDetails.SpywareDetected = (scanResult.SpywareDetected - scanResult.SpywareDeleted) > 0 ? scanResult.SpywareDetected - scanResult.SpywareDeleted : 0;
            var pupDetails = DataAccess.GetPupsAvailableToFix();
            remoteCommandAntiVirusScanDetails.Spywares = new List<RemoteCommandSpywareDetails>();
            // Each fixable item becomes a spyware entry with its group, description and ID. This
            // list comes from DataAccess, not from scanResult.
            foreach (AntiVirusDetails item in pupDetails)
            {
                remoteCommandAntiVirusScanDetails.Spywares.Add(new RemoteCommandSpywareDetails()
                {
                    Group = item.Group,
                    Description = item.Description,
                    Id = item.ID
                });
            }
            Logger.Info(string.Format("TD Security Scan: VirusDetected {0}, SpywareDetected {1}, Spywares Count {2}",
                remoteCommandAntiVirusScanDetails.VirusDetected, remoteCommandAntiVirusScanDetails.SpywareDetected, remoteCommandAntiVirusScanDetails.Spywares?.Count));
            return remoteCommandAntiVirusScanDetails;
        }

        /// <summary>
        /// Gets the remote command drivers scan details from scan results
        /// </summary>
        /// <param name="scanResult">ScanResult</param>
        /// <returns>RemoteCommandDriversScanDetails</returns>
        private IList<DriverRemoteScanDetails> GetRemoteCommandDriverScanDetails(ScanResult scanResult)
        {
            Logger.Info(">> GetRemoteCommandDriverScanDetails");
            var driversScanDetailsList = new List<DriverRemoteScanDetails>();
            // A missing drivers-and-downloads block and an empty list both produce an empty
            // result, never null.
            var remoteCommandDriversScanDetails = scanResult.RemoteCommandDriversAndDownloadsDetails?.YetToBeInstalledDrivers;

            if (remoteCommandDriversScanDetails != null && remoteCommandDriversScanDetails.Any())
            {
                foreach (var driver in remoteCommandDriversScanDetails)
                {
                    var driverDetailsInstance = CreateDriverRemoteScanDetailsInstance(driver);
                    driversScanDetailsList.Add(driverDetailsInstance);
                }
            }
            Logger.Info(string.Format("TD Drivers Scan: Final YetToBeInstalledDrivers {0}", driversScanDetailsList.Count));
            return driversScanDetailsList;
        }

        /// <summary>
        /// Copies one driver's catalog fields into the report shape. It converts the release date
        /// string to epoch seconds and divides the size by 1024 twice.
        /// </summary>
        private DriverRemoteScanDetails CreateDriverRemoteScanDetailsInstance(DriverDetails driver)
        {
            // DateTime.Parse uses the current culture and throws on an unreadable release date.
            // That exception goes up through GetRemoteCommandDriverScanDetails, which has no
            // catch.
            var driverDetailsInstance = new DriverRemoteScanDetails()
            {
                DriverId = driver.DriverId,
                CatalogPnpId = driver.CatalogPnpId,
                CatalogVersion = driver.CatalogVersion,
                DownloadUrl = driver.DownloadUrl,
                DriverCategory = driver.DriverCategoryName,
                DriverDescription = driver.DriverDescription,
                DriverFormat = driver.DriverFormat,
                DriverImportanceLevel = driver.DriverImportanceLevel,
                DriverTitle = driver.DriverTitle,
                DriverType = driver.DriverType,
                DriverUniqueId = driver.DriverUniqeID,
                FileName = driver.FileName,
                ScanVersion = driver.ScanVersion,
                Type = driver.Type,
                DriverReleaseDate = GetEpochValue(DateTime.Parse(driver.DriverReleaseDate))
            };
            // An unparseable size leaves driverSize at 0; e.g. "5242880" becomes 5.0 after
            // dividing by 1024 twice, and "abc" becomes 0.
            int.TryParse(driver.DriverSize, out int driverSize);
            driverDetailsInstance.DriverSize = driverSize / 1024f / 1024f;
            return driverDetailsInstance;
        }

        /// <summary>
        /// Common method to forms remote command status
        /// </summary>
        /// <param name="commandName">Remote command name</param>
        /// <param name="commandStatus">Remote command status</param>
        /// <param name="remoteCommandScanDetails">Remote command scan details</param>
        /// <returns>Remote command status</returns>
        private string GetRemoteCommandStatus(string commandName, RemoteCommandWorkflowExecutionStatusEnum commandStatus, RemoteCommandScanDetails remoteCommandScanDetails)
        {
            Logger.Info(">> GetRemoteommandStatus");
            // Given a null details object, the incoming status is used as is, lower-cased.
            if (remoteCommandScanDetails == null)
                return commandStatus.ToString().ToLower();

            switch (commandName)
            {
                case AntiVirusCommand:
                case SpywareCommand:
                    // Lifted comparisons on a null AntiVirusScan are false, so the status stays.
                    // GetRemoteCommandAntiVirusScanDetails always sets VirusDetected to 0, so in
                    // practice only remaining spyware turns the status into failed.
                    commandStatus = (remoteCommandScanDetails.AntiVirusScan?.VirusDetected > 0
                        || remoteCommandScanDetails.AntiVirusScan?.SpywareDetected > 0)
                            ? RemoteCommandWorkflowExecutionStatusEnum.failed
                            : commandStatus;
                    break;
                case DriverScanCommand:
                case DriverFixCommand:
                    // Any driver still to install turns the status into failed, even for a
                    // completed run, while a null list keeps the status that was passed in.
                    commandStatus = remoteCommandScanDetails.DriversScan?.Count > 0
                            ? RemoteCommandWorkflowExecutionStatusEnum.failed
                            : commandStatus;
                    break;
            }
            Logger.Info("<< GetRemoteCommandStatus");
            // Statuses are sent as the lower-cased enum name; e.g. completed is sent as
            // "completed".
            return commandStatus.ToString().ToLower();
        }

        /// <summary>
        /// Updates the case details to remote command status, if case is available in alert details.
        /// </summary>
        /// <param name="remoteCommandStatus"></param>
        private void UpdateCaseDetailsToRemoteCommandStatus(RemoteCommandStatus remoteCommandStatus)
        {
            // get unique current cases
            if (caseDetails == null || !caseDetails.Any())
                return;

            var cases = new List<string>();
            foreach (var item in caseDetails)
            {
                // Null items and empty CaseIds are skipped, and duplicates are dropped in
                // first-seen order; e.g. C1, null, C2, C1 gives C1, C2.
                if (item != null && !string.IsNullOrEmpty(item.CaseId) && !cases.Contains(item.CaseId))
                    cases.Add(item.CaseId);
            }
            // This replaces any CaseNumbers already on the status, and the list is empty when
            // every entry was filtered out.
            remoteCommandStatus.CaseNumbers = cases;
        }
    }
}
