/*
 * Drives driver scanning, download and installation through an external update client and turns
 * the client's progress reports into per-driver state that a UI polls. Selected drivers first go
 * through ConstructBradburyRequiredData, which builds the package list handed to the client and
 * also resets the shared AllDriversProgress and OverallProgress. The apply or download call then
 * runs with a Progress<OperationProgress> whose handler, ReportDriverInstallProgress, rewrites
 * that state on each event, while a two-second timer keeps an elapsed-time string.
 * GetDriverInstallationProgress and CancelCurrentOperation serialize the same static state into
 * ServiceResponse objects, and ApplyUpdatesComplete applies the final per-component result codes
 * and saves them through DataAccess. Most of this state is static, so every instance and every
 * background task started here reads and writes the same values, and every client call goes
 * through GetInstanceHandler with the lazily built ApplicationInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Web;
using Torritix.Obviria.Update;
using Torritix.Obviria.UpdateClient;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.DriverManager.Core;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.UtilityFiles;
using eSupport.Common.Client.Core;
using Unity;
using Unity.Injection;
using Unity.Resolution;
using Newtonsoft.Json;
using HashAlgorithm = Torritix.Obviria.Update.HashAlgorithm;
using UpdateDependency = Torritix.Obviria.Update.UpdateDependency;
using Microsoft.Win32;
using System.Management;
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.SecurityUtility;

namespace Torritix.Services.SupportAssist.DriverManager
{
    /// <summary>
    /// This class contains the implementation method
    /// </summary>
    public class BradburyOperation : IBradburyOperation
    {
        #region Private Members

        //to log details
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(BradburyOperation));

        /// <summary>
        /// Shared download timer, created by SetTimer on each download or apply call and stopped by
        /// DisposeTimer once a progress event reports completion. Its Elapsed handler refreshes
        /// downloadTime every two seconds.
        /// </summary>
        private static System.Timers.Timer timer = null;

        /// <summary>
        /// Moment SetTimer was last called; OnTimedEvent measures elapsed time from here, so
        /// starting a second operation restarts the clock.
        /// </summary>
        private static DateTime downloadStartTime;

        /// <summary>
        /// Stores Installation Status
        /// </summary>
        public static string InstallationStatus { get; set; } = string.Empty;

        /// <summary>
        /// Stores the previous driver name
        /// </summary>
        public static string PreviousItemName { get; set; } = string.Empty;

        /// <summary>
        /// Scan percentage polled while ScanDrivers runs. It is reset to 0 when the scan starts,
        /// raised by one for every fifth client progress event while being held at 90, and set to
        /// 100 only when the client call returns.
        /// </summary>
        public static int BradburyScanProgress { get; set; } = 0;

        /// <summary>
        /// Set by DownloadFiles and read when the final progress event arrives; when true,
        /// completion marks every non-failed entry Downloaded instead of finalizing one item as
        /// Installed. It keeps its value until the next DownloadFiles call.
        /// </summary>
        static bool IsDownloadOnly = false;
        /// <summary>
        /// Returned as FinalResponse by GetDriverInstallationProgress so pollers can tell the
        /// statuses are final. This file sets it to true at the end of ApplyUpdatesComplete and
        /// does not clear it.
        /// </summary>
        internal static bool IsFinalResponse = false;
        /// <summary>
        /// Elapsed operation time as minutes:seconds. It is written on the timer's thread and
        /// copied onto every entry by GetDriverInstallationProgress, and stays null until the first
        /// tick two seconds after SetTimer.
        /// </summary>
        private static string downloadTime;
        /// <summary>
        /// Cache behind the ApplicationInfo property; built on first access and then reused for the
        /// life of this instance.
        /// </summary>
        private ApplicationInfo applicationInformation;
        #endregion

        #region Public Members

        /// <summary>
        /// Download progress of all drivers
        /// </summary>
        public static List<Torritix.Services.SupportAssist.DomainModel.FileProgress> AllDriversProgress { get; set; }

        /// <summary>
        /// Aggregate progress for the current operation shown to the UI. It is recreated by
        /// ConstructBradburyRequiredData and set to null by the error handlers of
        /// DownaloadAndInstallDrivers. ReportDriverInstallProgress ignores events while it is null.
        /// </summary>
        public static Torritix.Services.SupportAssist.DomainModel.DriverOverallProgress OverallProgress { get; set; }
        #endregion
        /// <summary>
        /// Gets the application information used by the update client
        /// </summary>
        public ApplicationInfo ApplicationInfo
        {
            get
            {
                // Built once per instance, so later changes to the proxy setting or to
                // DriverManagerState.Source do not reach the cached value; a new instance is
                // needed to pick them up.
                if (this.applicationInformation == null)
                {
                    bool IsProxyAllowed = true;

                    // Proxy use defaults to allowed and a stored setting overrides it.
                    // Convert.ToBoolean accepts only true or false text, ignoring case, and throws
                    // FormatException for anything else, which escapes this getter.
                    string hardwareProxySetting = DataAccess.GetAppSettingValue(EAppSetting.AllowBradburyProxy);

                    if (!string.IsNullOrEmpty(hardwareProxySetting))
                    {
                        IsProxyAllowed = Convert.ToBoolean(hardwareProxySetting);
                    }

                    // Client identity: commercial builds get the business client type whatever the
                    // scan source; otherwise online scans get the web type and every other source
                    // the on-the-box type.
                    string applicationType = ApplicationConfiguration.AppSettings.IsCommercial ? "SupportAssistBusinessClient" : DriverManagerState.Source == EDriverScanSource.OnlineScan.ToString() ? "SupportAssistClientWeb" : "SupportAssistClientOnTheBox";
                    // GetInstalledVersion supplies the version sent with the identity. DataAccess
                    // must already be injected, because this getter first runs inside the first
                    // GetInstanceHandler call.
                    this.applicationInformation = new ApplicationInfo(applicationType, DataAccess.GetInstalledVersion(), IsProxyAllowed);
                }

                return this.applicationInformation;
            }
        }

        /// <summary>
        /// Filled by Unity's property injection when this object is resolved through the container.
        /// An instance created with new leaves it null, and the methods that use it then throw
        /// NullReferenceException at first use.
        /// </summary>
        [Dependency]
        public IDataAccess DataAccess { get; set; }

        /// <summary>
        /// Injected the same way as DataAccess and must be set before any method here that detects
        /// a busy service, logs status, fetches a restore point or tracks exception retries.
        /// </summary>
        [Dependency]
        public IDriversDownloadUtility DriversDownloadUtility { get; set; }

        #region Constructor

        /// <summary>
        /// Does no work; both collaborators arrive later through the [Dependency] properties, so
        /// they cannot be used inside a constructor.
        /// </summary>
        public BradburyOperation()
        {

        }
        #endregion
        /// <summary>
        /// Asks the client for its current operation progress from inside the ExecuteClient
        /// callback. If no progress object comes back, nothing is running and false is returned;
        /// otherwise the answer is the inverse of IsCompleted. Exceptions from ExecuteClient are
        /// not caught here and reach the caller.
        /// </summary>
        public bool CheckAnyOperationRunning()
        {
            Logger.Info("Checking if any operation is currently running.");
            OperationProgress opProgress = null;

            GetInstanceHandler().ExecuteClient(T =>
            {
                opProgress = T.GetCurrentOperationProgress();
            }, 3);

            if (opProgress == null)
            {
                bool isOperationsRunning = false;
                Logger.Info("TorritixUpdate is currently not running any operation.");
                return isOperationsRunning;
            }

            return !opProgress.IsCompleted;//Reverting the value as the TorritixUpdate method - IsRunning property have the reverse of what the naming indicates.
        }


        /// <summary>
        /// This method checks if the system is supported by Torritix Update or Not
        /// </summary>
        /// <returns> Returns true or false (System Supported/Not Supported)</returns>
        public bool CheckSystemSupportedByBradbury()
        {
            Logger.Info("Calling TorritixUpdate API to check if system supported by TorritixUpdate");
            // Stays false unless the client returns a result with its support flag set, so a null
            // result and a thrown exception both read as unsupported to the caller.
            bool IsSystemSupported = false;
            bool isExceptionOccured = false;
            //Initialize the DetermineCancellationToken to execute until we get result.
            CancellationToken determineUpdateCancelToken = new CancellationToken();
            // Proxy settings are read again on every call, so a proxy changed between calls is
            // used by the next one. The value is null when a direct connection already succeeded
            // or no usable credential proxy is stored.
            ProxyInfo proxyInfo = GetProxyInfo();
            Progress<OperationProgress> progress = new Progress<OperationProgress>();
            try
            {
                IsTorritixCatalogSupportedResult bradburySupport = null;
                GetInstanceHandler().ExecuteClient(T =>
                {
                    // .Result blocks this thread until the asynchronous check ends; a faulted task
                    // surfaces from .Result as AggregateException, which the catch below handles
                    // like any other exception.
                    bradburySupport = T.IsTorritixCatalogSupportedAsync(determineUpdateCancelToken, progress, proxyInfo).Result;

                }, 3);

                if (bradburySupport != null)
                {
                    IsSystemSupported = bradburySupport.IsTorritixCatalogSupported;
                }

                // After any call that did not throw, a stored BradburyException extension value is
                // deleted; a failed call instead goes through UpdateBradburyExceptionRetryCount
                // below. Each call therefore takes exactly one of the two paths, and the deletion
                // happens even when the result itself was null.
                if (DriversDownloadUtility.IsBradburyExceptionExists())
                {
                    DataAccess.DeleteAppSettingExtensionValue(EAppExtensionSetting.BradburyException);
                }
            }
            catch (Exception ex)
            {
                isExceptionOccured = true;
                Logger.Error("TorritixUpdate API to check system support returned exception - ", ex);
            }

            if (isExceptionOccured)
            {
                DriversDownloadUtility.UpdateBradburyExceptionRetryCount();
            }

            Logger.Info(string.Format("The TorritixUpdate API returned - {0}", IsSystemSupported));

            return IsSystemSupported;
        }

        /// <summary>
        /// To cancel the current TorritixUpdate operation
        /// </summary>
        /// <returns>Returns the cancel status in response</returns>
        public ServiceResponse CancelCurrentOperation()
        {
            // The response is replaced by GetServiceResponse before the cancel request. If
            // anything below throws, that response is returned without data, and the error goes to
            // the online-scan error log only when the source is an online scan.
            ServiceResponse response = new ServiceResponse();
            dlmResponse dlmResponse = new dlmResponse();
            try
            {
                response = ResponseMethods.GetServiceResponse();

                // Cancellation is requested here only. Entries become DownloadCancelled later,
                // when ReportDriverInstallProgress sees a cancelled event or a background catch
                // block handles the cancellation exception.
                GetInstanceHandler().ExecuteClient(T =>
                {
                    T.CancelCurrentOperation();
                }, 3);

                if (AllDriversProgress != null)
                {
                    foreach (FileProgress driver in AllDriversProgress)
                    {
                        // Entries that are Installing or already failed keep their status; every
                        // other entry, including ones already Installed or Downloaded, is shown as
                        // Cancelling. Example: Downloaded, Installing and DownloadFailed become
                        // Cancelling, Installing and DownloadFailed.
                        if (driver.Status != EDriverInstallationStatus.Installing.ToString() && driver.Status != EDriverInstallationStatus.DownloadFailed.ToString() && driver.Status != EDriverInstallationStatus.InstallationFailed.ToString())
                        {
                            driver.Status = EDriverInstallationStatus.Cancelling.ToString();
                        }
                    }
                }

                dlmResponse.FileProgress = AllDriversProgress;
                // Counts every entry, not just those moved to Cancelling: the three entries above
                // give "3". With no progress list the count is "0".
                dlmResponse.CancelledFilesCount = AllDriversProgress != null ? AllDriversProgress.Count.ToString() : "0";
                dlmResponse.InstallationStatus = InstallationStatus;
                response.data = JsonConvert.SerializeObject(dlmResponse);
            }
            catch (Exception ex)
            {
                if (DriverManagerState.Source == EDriverScanSource.OnlineScan.ToString())
                {
                    eSupport.Common.Client.Core.ErrorLog.WriteLog(ex, "BradburyOperation.CancelCurrentOperation");
                }
                Logger.Error("TorritixUpdate API to check system support returned exception - ", ex);
            }
            return response;
        }

        /// <summary>
        /// DownaloadAndInstallDrivers method is used to initiate the driver download process
        /// </summary>
        /// <param name="driverDetails">The attribute specifies the list of drivers that need to be installed to the client</param>
        /// <param name="source">Driver source - OnlineScan / OtherScan</param>
        /// <returns>Returns true once the download is initiated</returns>
        public ServiceResponse DownaloadAndInstallDrivers(List<DriverDetails> driverDetails, EDriverScanSource source)
        {
            ServiceResponse response = new ServiceResponse();
            try
            {
                response = ResponseMethods.GetServiceResponse();
                // Resets the shared progress list and overall progress before anything starts, so
                // a poll right after this call already sees every selected driver as NotStarted.
                // Unparsable enum names, GUIDs or URLs throw here and land in the general catch.
                List<TorritixUpdatePackageInfo> torritixUpdatePackageInfo = ConstructBradburyRequiredData(driverDetails);
                Logger.Debug(string.Format("Updates sent for download & installation - {0}", JsonConvert.SerializeObject(torritixUpdatePackageInfo)));
                // Online scans return at once while the work continues on a background task; other
                // sources block here until the client has finished the whole download and apply.
                if (source == EDriverScanSource.OnlineScan)
                {
                    DownaloadAndInstallDriversEsupport(torritixUpdatePackageInfo, driverDetails);

                }
                else
                {
                    UpdatesApplyResult applyUpdatesResult = ApplyApplicableUpdates(torritixUpdatePackageInfo, driverDetails);

                    if (applyUpdatesResult != null)
                    {
                        ApplyUpdatesComplete(applyUpdatesResult);
                    }
                    else
                    {
                        Logger.Info("Apply applicable updates from TorritixUpdate returned null");
                        // A null apply result is turned into an InvalidOperationException so that
                        // the dedicated catch below reports the InvalidOperation code and clears
                        // the shared progress.
                        throw new System.InvalidOperationException();
                    }
                }
                dlmResponse dResponse = new dlmResponse();
                // For online scans this is the just-reset initial state; for other sources it
                // carries the final statuses written by ApplyUpdatesComplete.
                response.OverallProgress = OverallProgress;
                dResponse.FileProgress = AllDriversProgress;
                response.data = JsonConvert.SerializeObject(dResponse);
            }
            catch (UpdateOperationCancellationException ex)
            {
                // Each handler below copies the exception into the response and then sets
                // AllDriversProgress and OverallProgress to null, so later
                // GetDriverInstallationProgress polls report that no progress is set.
                response.Exception.Code = ResponseMethods.DownloadCancelled;
                response.Exception.Message = ex.Message.ToString();
                response.Exception.Type = ex.GetType().ToString();
                Logger.Error(string.Format("Operation cancelled with UpdateOperationCancellationException - {0}, code - {1}, message - {2}", response.Exception.Type, response.Exception.Code, response.Exception.Message));
                AllDriversProgress = null;
                OverallProgress = null;
            }
            catch (AggregateException ex)
            {
                // AggregateException, which .Result throws when a client task faults or is
                // cancelled, is reported with the same DownloadCancelled code whatever its inner
                // exception was.
                response.Exception.Code = ResponseMethods.DownloadCancelled;
                response.Exception.Message = ex.Message.ToString();
                response.Exception.Type = ex.GetType().ToString();
                Logger.Error(string.Format("Operation cancelled with UpdateOperationCancellationException - {0}, code - {1}, message - {2}", response.Exception.Type, response.Exception.Code, response.Exception.Message));
                AllDriversProgress = null;
                OverallProgress = null;
            }
            catch (InvalidOperationException ex)
            {
                response.Exception.Code = ResponseMethods.InvalidOperation;
                response.Exception.Message = ex.Message.ToString();
                response.Exception.Type = ex.GetType().ToString();
                Logger.Error(string.Format("Operation cancelled with InvalidOperationException - {0}, code - {1}, message - {2}", response.Exception.Type, response.Exception.Code, response.Exception.Message));
                AllDriversProgress = null;
                OverallProgress = null;
            }
            catch (Exception ex)
            {
                // When the busy check recognizes the exception, the shared
                // DriverManager.isExceptionOccured flag is raised and a literal code string is
                // used instead of ServiceMethodCallFailed; the progress is cleared in both
                // branches.
                if (DriversDownloadUtility.CheckTorritixUpdateServiceBusy(ex))
                {
                    DriverManager.isExceptionOccured = true;
                    response.Exception.Code = "Invalid Operation Exception";
                    response.Exception.Message = ex.Message;
                    response.Exception.Type = ex.GetType().ToString();
                    Logger.Info("Exception occured during Scan - TorritixUpdate service is busy");
                }
                else
                {
                    response.Exception.Code = ResponseMethods.ServiceMethodCallFailed;
                    response.Exception.Message = ex.Message.ToString();
                    response.Exception.Type = ex.GetType().ToString();
                }
                Logger.Error(string.Format("Operation cancelled with Exception - {0}, code - {1}, message - {2}", response.Exception.Type, response.Exception.Code, response.Exception.Message));
                AllDriversProgress = null;
                OverallProgress = null;
            }
            return response;
        }

        /// <summary>
        /// To perform eSupport related routine tasks in asynchronous manner
        /// </summary>
        /// <param name="torritixUpdatePackageInfo"></param>
        /// <param name="driverDetails"></param>
        public void DownaloadAndInstallDriversEsupport(List<TorritixUpdatePackageInfo> torritixUpdatePackageInfo, List<DriverDetails> driverDetails)
        {
            // The Start status is logged synchronously, before the background task is queued, so
            // it is recorded ahead of any apply work.
            DriversDownloadUtility.LogBradburyStatusToEsupport("Start", driverDetails);
            // Fire-and-forget: the task is neither returned nor awaited, so results reach callers
            // only through the shared progress state, and every exception has to be handled inside
            // the task because nothing else observes it.
            Task.Run(() =>
            {
                try
                {
                    UpdatesApplyResult applyUpdatesResult = ApplyApplicableUpdates(torritixUpdatePackageInfo, driverDetails);
                    //The Drivers download & installation implemented in a synchronous call - Waiting for the asynchronous call to complete.
                    if (applyUpdatesResult != null)
                    {
                        ApplyUpdatesComplete(applyUpdatesResult);
                    }
                    else
                    {
                        // A null result gives every entry the failure of the stage reached so far:
                        // if the last progress event left the state at Applying, all become
                        // InstallationFailed, otherwise DownloadFailed. Entries already Installed
                        // are overwritten too.
                        string fileInstallationStatus = DriverManagerState.CurrentStage.ToString() == ProgressStage.Applying.ToString() ? EDriverInstallationStatus.InstallationFailed.ToString() : EDriverInstallationStatus.DownloadFailed.ToString();
                        AllDriversProgress.ToList().ForEach(i => i.Status = fileInstallationStatus);
                        ErrorLog.WriteLog("UpdatesApplyResult came as null");
                        Logger.Error("UpdatesApplyResult came as null");
                    }
                }
                catch (UpdateOperationCancellationException ex)
                {
                    // ToList copies the list so ForEach runs over a snapshot; the FileProgress
                    // objects themselves are shared, so the status change still shows in
                    // AllDriversProgress.
                    AllDriversProgress.ToList().ForEach(i => i.Status = EDriverInstallationStatus.DownloadCancelled.ToString());
                    ErrorLog.WriteLog(ex, "BradburyOperation.DownloadAndInstallDrivers", new string[] { "Operation cancelled with UpdateOperationCancellationException -" + ResponseMethods.DownloadCancelled });
                    Logger.Error(string.Format("Operation cancelled with UpdateOperationCancellationException - {0}, code - {1}, message - {2}", ex.GetType().ToString(), ResponseMethods.DownloadCancelled, ex.Message.ToString()));
                }
                catch (Exception ex)
                {
                    // Same stage-based failure choice as for a null result, made before the busy
                    // check so the entries show a failure whichever branch writes the log.
                    string fileInstallationStatus = DriverManagerState.CurrentStage.ToString() == ProgressStage.Applying.ToString() ? EDriverInstallationStatus.InstallationFailed.ToString() : EDriverInstallationStatus.DownloadFailed.ToString();
                    AllDriversProgress.ToList().ForEach(i => i.Status = fileInstallationStatus);
                    if (DriversDownloadUtility.CheckTorritixUpdateServiceBusy(ex))
                    {
                        DriverManager.isExceptionOccured = true;
                        ErrorLog.WriteLog(ex, "BradburyOperation.DownloadAndInstallDrivers", new string[] { "Cannot call TorritixUpdate as service is busy" });
                        Logger.Info("Operation cancelled with exception - TorritixUpdate service is busy");
                    }
                    else
                    {
                        ErrorLog.WriteLog(ex, "BradburyOperation.DownloadAndInstallDrivers", new string[] { "Operation cancelled with Exception" });
                    }
                    Logger.Error(string.Format("Operation cancelled with Exception - {0}, code - {1}, message - {2}", ex.GetType().ToString(), ResponseMethods.ServiceMethodCallFailed, ex.Message.ToString()));
                }
            });
        }

        /// <summary>
        /// Asynchronous method called to scan the system for updates
        /// </summary>
        /// <returns>Returns list of applicable updates</returns>
        public ApplicableUpdatesData ScanDrivers()
        {
            //Initialize the CancellationToken which was used to execute the Scan
            CancellationToken determineUpdateCancelToken = new CancellationToken();

            // Blocks until the client returns the applicable updates. A failure is not caught here
            // and reaches the caller, leaving BradburyScanProgress at whatever value the events
            // had reached.
            ApplicableUpdatesData applicableUpdates = null;
            Progress<OperationProgress> progress = new Progress<OperationProgress>();
            ProxyInfo proxyInfo = GetProxyInfo();
            BradburyScanProgress = 0;
            int incrementCount = 0;
            // Progress<T> raises this handler through the synchronization context captured when it
            // was created, or on the thread pool when there is none, so the counter can change
            // while the blocking call below is still waiting.
            progress.ProgressChanged += (sender, status) =>
            {
                incrementCount++;
                // Every fifth event adds one percent until 90, where the value is held. Example:
                // after 25 events the value is 5, and it reaches 90 after 450 events; the last
                // step to 100 comes only when the call returns.
                if (BradburyScanProgress <= 100 && (incrementCount % 5 == 0))
                {
                    BradburyScanProgress = BradburyScanProgress >= 90 ? BradburyScanProgress = 90 : ++BradburyScanProgress;
                }
            };

            GetInstanceHandler().ExecuteClient(T =>
            {
                applicableUpdates = T.GetApplicableUpdatesDataAsync(determineUpdateCancelToken, progress, null, proxyInfo).Result;
            }, 3);
            BradburyScanProgress = 100;
            return applicableUpdates;
        }

        /// <summary>
        /// Download Files without installation
        /// </summary>
        /// <param name="driverDetails"></param>
        /// <param name="isDownloadOnly"></param>
        /// <returns></returns>
        public ServiceResponse DownloadFiles(List<DriverDetails> driverDetails, bool isDownloadOnly)
        {
            // Recorded first so that the completion branch of ReportDriverInstallProgress, which
            // reads this static, treats the run as download-only.
            IsDownloadOnly = isDownloadOnly;
            // The response is returned as built here: the download continues in the background,
            // and its errors go only to the logs and the per-driver statuses, never into this
            // response.
            ServiceResponse response = ResponseMethods.GetServiceResponse();
            UpdatesDownloadResult dwnUpdates = null;
            CancellationToken applyApplicableUpdatesCancelToken = new CancellationToken();
            Progress<OperationProgress> progress = new Progress<OperationProgress>();
            ProxyInfo proxyInfo = GetProxyInfo();
            try
            {
                // Builds the package data and resets the shared progress. If this throws, the
                // outer catch only logs, no timer or download is started, and the default response
                // is still returned.
                List<TorritixUpdatePackageInfo> torritixUpdatePackageInfo = ConstructBradburyRequiredData(driverDetails);

                //Set Timer for download
                SetTimer();

                //Update the driver download progress in AllDriversProgress list
                progress.ProgressChanged += (sender, status) =>
                {
                    // Attached before the download starts so the first client events reach
                    // ReportDriverInstallProgress, which is also where download-only completion is
                    // applied and the timer is disposed.
                    ReportDriverInstallProgress(status, driverDetails);

                };

                // The client call blocks inside this task instead of the caller. Its
                // UpdatesDownloadResult is stored in a captured local; the per-driver outcome
                // comes from the progress events.
                Task.Run(() =>
                {
                    //Call UpdateClient.DownloadUpdatesAsync method to download applicable updates.
                    try
                    {
                        GetInstanceHandler().ExecuteClient(T =>
                        {
                            dwnUpdates = T.DownloadUpdatesAsync(torritixUpdatePackageInfo, applyApplicableUpdatesCancelToken, progress, proxyInfo).Result;
                        }, 3);

                    }
                    catch (UpdateOperationCancellationException ex)
                    {
                        // A cancelled download marks every entry DownloadCancelled, overriding
                        // whatever the progress events had set.
                        AllDriversProgress.ToList().ForEach(i => i.Status = EDriverInstallationStatus.DownloadCancelled.ToString());
                        ErrorLog.WriteLog(ex, "BradburyOperation.DownloadFiles", new string[] { "Operation cancelled with UpdateOperationCancellationException " + ResponseMethods.DownloadCancelled });
                        Logger.Error(string.Format("Operation cancelled with UpdateOperationCancellationException - {0}, code - {1}, message - {2}", ex.GetType().ToString(), ResponseMethods.DownloadCancelled, ex.Message.ToString()));
                    }
                    catch (Exception ex)
                    {
                        // Any other failure marks every entry DownloadFailed, including entries
                        // whose download had already finished.
                        AllDriversProgress.ToList().ForEach(i => i.Status = EDriverInstallationStatus.DownloadFailed.ToString());
                        if (DriversDownloadUtility.CheckTorritixUpdateServiceBusy(ex))
                        {
                            DriverManager.isExceptionOccured = true;
                            ErrorLog.WriteLog(ex, "BradburyOperation.DownloadFiles", new string[] { "Cannot call TorritixUpdate as service is busy  -" + ResponseMethods.ServiceMethodCallFailed });
                            Logger.Info("Operation cancelled with exception - TorritixUpdate service is busy");
                        }
                        else
                        {
                            ErrorLog.WriteLog(ex, "BradburyOperation.DownloadFiles", new string[] { "Operation cancelled with Exception -" + ResponseMethods.ServiceMethodCallFailed });
                        }
                        Logger.Error(string.Format("Operation cancelled with Exception - {0}, code - {1}, message - {2}", ex.GetType().ToString(), ResponseMethods.ServiceMethodCallFailed, ex.Message.ToString()));
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.Error("Execption occurred while downloading driver files", ex);
            }
            return response;
        }


        /// <summary>
        /// Polling endpoint: serializes the shared progress state into a new response on each call.
        /// Apart from the elapsed-time field of each entry, it does not change driver state.
        /// </summary>
        public ServiceResponse GetDriverInstallationProgress()
        {
            ServiceResponse response = new ServiceResponse();
            try
            {
                response = ResponseMethods.GetServiceResponse();
                // IsFinalResponse is set by ApplyUpdatesComplete, which download-only runs do not
                // call.
                response.FinalResponse = IsFinalResponse;
                dlmResponse dlmResponse = new dlmResponse();

                // Only the case where both are null is skipped; the response then carries no data,
                // just the FinalResponse flag.
                if (OverallProgress == null && AllDriversProgress == null)
                {
                    Logger.Debug("Driver Progress is not set");
                }
                else
                {
                    response.OverallProgress = OverallProgress;

                    List<FileProgress> downloadProgress = AllDriversProgress;

                    // Every entry gets the same elapsed-time string because the timer measures the
                    // whole operation, not each file. Example: 75 seconds after SetTimer the value
                    // is "1:15".
                    foreach (FileProgress item in downloadProgress)
                    {
                        item.DownloadedTimeElapsed = downloadTime;
                    }

                    dlmResponse.FileProgress = downloadProgress;
                    // This endpoint reports zero cancelled files; a real count is filled in only
                    // by CancelCurrentOperation.
                    dlmResponse.CancelledFilesCount = "0";
                    dlmResponse.InstallationStatus = InstallationStatus;
                    response.data = JsonConvert.SerializeObject(dlmResponse);
                }
            }
            catch (InvalidOperationException ex)
            {
                // An InvalidOperationException is logged through its InnerException rather than
                // itself. Both handlers return the response with whatever fields were set before
                // the failure.
                if (DriverManagerState.Source == EDriverScanSource.OnlineScan.ToString())
                {
                    ErrorLog.WriteLog(ex.InnerException, "BradburyOperation.GetDriverInstallationProgress");

                }

                Logger.Error("Exception occurred while getting DriverInstallationProgress for BDB drivers", ex.InnerException);
            }
            catch (Exception ex)
            {
                if (DriverManagerState.Source == EDriverScanSource.OnlineScan.ToString())
                {
                    ErrorLog.WriteLog(ex, "BradburyOperation.GetDriverInstallationProgress");
                }

                Logger.Error("Exception occurred while getting DriverInstallationProgress for BDB drivers", ex);
            }

            return response;
        }

        #region Private Methods
        /// <summary>
        /// Starts a new System.Timers.Timer and records the start time. With no synchronizing
        /// object set, Elapsed is raised on thread-pool threads every 2000 ms until DisposeTimer
        /// stops it.
        /// </summary>
        private static void SetTimer()
        {
            downloadStartTime = DateTime.Now;
            // Create a timer with a two second interval.
            timer = new System.Timers.Timer();
            timer.Elapsed += OnTimedEvent;
            timer.Interval = 2000; // 2 second interval
            // Setting Enabled to true already starts the timer; the Start call that follows has
            // the same effect.
            timer.Enabled = true;
            timer.Start();
        }

        /// <summary>
        /// Computes the time since downloadStartTime from the tick's SignalTime and keeps only its
        /// Minutes and Seconds components. Example: a tick 130 seconds after the start gives
        /// "2:10".
        /// </summary>
        private static void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            TimeSpan timeSpan = TimeSpan.FromMilliseconds((e.SignalTime - downloadStartTime).TotalMilliseconds);
            downloadTime = string.Format("{0}:{1}", timeSpan.Minutes, timeSpan.Seconds);

        }

        /// <summary>
        /// To create Data Sent for installation method
        /// </summary>
        /// <param name="driverDetails">Driver's downloaded informations</param>
        private List<TorritixUpdatePackageInfo> ConstructBradburyRequiredData(List<DriverDetails> driverDetails)
        {
            // Replaces both shared progress objects, dropping the previous operation's state. One
            // entry per driver is added, in the same order as driverDetails, next to the matching
            // package info.
            OverallProgress = new DriverOverallProgress();
            List<TorritixUpdatePackageInfo> torritixUpdatePackageInfo = new List<TorritixUpdatePackageInfo>();
            AllDriversProgress = new List<FileProgress>();

            foreach (DriverDetails driver in driverDetails)
            {
                // DriverSize is a byte count; it becomes megabytes rounded to two places. Example:
                // 1,572,864 bytes give 1.5, so TotalFileSize is 1.5 and DownloadedMB starts as "0
                // - 1.5".
                double driverSize = Convert.ToDouble(driver.DriverSize);
                // FileName is split on '/'. With at least three segments, the display name is the
                // third segment and the saved folder is the download root plus the first two
                // segments; otherwise the whole FileName and the bare root are used. Example:
                // "a/b/c.exe" gives c.exe under root\a\b.
                string[] FilePath = driver.FileName.Split('/');
                // Commercial builds download under the common application data folder plus a
                // configured subfolder; other builds use the fixed ApplicationConstant path. The
                // choice is recomputed for each driver but does not depend on the driver.
                string downloadPath = ApplicationConfiguration.AppSettings.IsCommercial ? System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), DataAccess.GetConstantValue(EConstants.CommercialBradburyDefaultDriverFolder.ToString())) : ApplicationConstant.BradburyDownloadFolderPath;

                FileProgress oFileProg = new FileProgress()
                {
                    DriverId = driver.DriverId,
                    RecordID = Convert.ToString(driver.RecordID),
                    FileUniqueId = driver.FileUniqueId,
                    PercentCompleted = 0,
                    FileName = FilePath.Length >= 3 ? FilePath[2] : driver.FileName,
                    TotalFileSize = Convert.ToSingle(Math.Round(driverSize / 1024.0 / 1024.0, 2)),
                    Status = EDriverInstallationStatus.NotStarted.ToString(),
                    SavedFolder = FilePath.Length >= 3 ? System.IO.Path.Combine(downloadPath, FilePath[0], FilePath[1]) : downloadPath,
                    ErrorMessage = null,
                    DriverTitle = driver.DriverTitle,
                    DownloadedMB = "0 - " + Math.Round(driverSize / 1024.0 / 1024.0, 2).ToString(),
                    DownloadedTimeElapsed = null,
                    InstallationStatus = null
                };

                // Several conversions here throw on bad data: the Guid constructor on a malformed
                // id, Enum.Parse on a name that is not a member, and the Uri constructor on an
                // invalid string. One bad driver aborts the whole list, and the progress list
                // keeps only the entries added before it.
                Guid uniqueKey = new Guid(driver.DriverUniqeID);
                ComponentType driverType = ComponentType.Create(new ComponentTypeValue(driver.DriverType), driver.DriverTypeName);
                Category driverCategory = Category.Create(new CategoryValue(driver.DriverCategory), driver.DriverCategoryName);
                // An empty URL is accepted only for drivers whose DriverId is 40 characters long,
                // which then get a null Uri. For any other driver the empty value reaches the Uri
                // constructor, which rejects it.
                Uri downloadUrl = (string.IsNullOrEmpty(driver.DownloadUrl) && driver.DriverId.Length == 40) ? null : new Uri(driver.DownloadUrl);
                Uri importantURL = (string.IsNullOrEmpty(driver.ImportantUrl) && driver.DriverId.Length == 40) ? null : new Uri(driver.ImportantUrl);
                Criticality criticalityType = (Criticality)Enum.Parse(typeof(Criticality), driver.DriverImportanceLevel);
                HashAlgorithm hashAlgorithm = (HashAlgorithm)Enum.Parse(typeof(HashAlgorithm), driver.HashAlgorithm);
                // SharedModules is comma-separated; a null or empty value becomes null rather than
                // an empty list. Example: "m1,m2" gives two entries.
                List<string> sharedModules = string.IsNullOrEmpty(driver.SharedModules) == true ? null : driver.SharedModules.Split(',').ToList();

                // Dependency data is looked up per driver by RecordID and is null when none is
                // stored.
                UpdateDependency dependencyInfo = GetUpdateDependencyDetails(driver.RecordID);//(SP-40443)

                TorritixUpdatePackageInfo info = null;
                // The two constructor calls differ only in their last argument: null when the
                // driver has no PluginId, otherwise the PluginId parsed as a Guid.
                if (string.IsNullOrEmpty(driver.PluginId))
                {
                    info = new TorritixUpdatePackageInfo(uniqueKey, driver.DriverId, driver.DriverTitle, driver.CatalogVersion, driver.DriverTorritixVersion,
                driver.DriverReleaseDate, criticalityType, driverType, driverCategory, driver.IsInventoryComponent,
                driver.IsIsvLocked, downloadUrl, driver.FileName,
                Convert.ToInt64(driver.DriverSize), driver.HashValue, hashAlgorithm, driver.DriverDescription, dependencyInfo,
                driver.HasDependency, driver.IsDependency, driver.IsDockUpdate, driver.RebootRequired,
                importantURL, driver.ComponentIdMatchingInventory, driver.InventoryVersion, sharedModules, new List<ISVCertification>(),
                  /*Added new Parameter: (a) 7th Feb (added as part of SP-41347)*/null);
                }
                else
                {
                    info = new TorritixUpdatePackageInfo(uniqueKey, driver.DriverId, driver.DriverTitle, driver.CatalogVersion, driver.DriverTorritixVersion,
                   driver.DriverReleaseDate, criticalityType, driverType, driverCategory, driver.IsInventoryComponent,
                   driver.IsIsvLocked, downloadUrl, driver.FileName,
                   Convert.ToInt64(driver.DriverSize), driver.HashValue, hashAlgorithm, driver.DriverDescription, dependencyInfo,
                   driver.HasDependency, driver.IsDependency, driver.IsDockUpdate, driver.RebootRequired,
                   importantURL, driver.ComponentIdMatchingInventory, driver.InventoryVersion, sharedModules, new List<ISVCertification>(),
                  /*Added new Parameter: (a) 7th Feb (added as part of SP-41347)*/new Guid(driver.PluginId));
                }

                torritixUpdatePackageInfo.Add(info);

                // Adding the entry after the package info keeps the two lists index-aligned. Later
                // updates find entries by DriverTitle with FirstOrDefault, though, so when two
                // drivers share a title only the first entry is updated.
                AllDriversProgress.Add(oFileProg);
            }

            Logger.Debug("TorritixUpdate data sent to Installation" + torritixUpdatePackageInfo.ToString());

            return torritixUpdatePackageInfo;
        }

        //This method will provide details about the driver's inter dependencies.
        private UpdateDependency GetUpdateDependencyDetails(long Id)
        {
            // Returns null when no dependency row exists or when all three of its lists are null.
            // Otherwise the lists are passed in the order Requires, RequiredBy, Roots, which
            // differs from the order in which they are tested.
            UpdateDependency dependencyInfo = null;
            Torritix.Services.SupportAssist.DomainModel.UpdateDependency dependencyDetails = DataAccess.GetDependencyDetails(Id);
            if (dependencyDetails != null)
            {
                if (dependencyDetails.Roots != null || dependencyDetails.Requires != null || dependencyDetails.RequiredBy != null)
                {
                    dependencyInfo = new UpdateDependency(dependencyDetails.Requires, dependencyDetails.RequiredBy, dependencyDetails.Roots);
                }
            }
            return dependencyInfo;
        }

        /// <summary>
        /// Runs the whole download-and-apply operation on the calling thread and returns the
        /// client's result, which may be null; exceptions from the client are not caught here.
        /// </summary>
        private UpdatesApplyResult ApplyApplicableUpdates(List<TorritixUpdatePackageInfo> torritixUpdatePackageInfo, List<DriverDetails> driverDetails)
        {
            Logger.Info("Calling TorritixUpdate api to apply updates with bitlocker suspend parameter as true");
            UpdatesApplyResult applyUpdates = null;
            CancellationToken applyApplicableUpdatesCancelToken = new CancellationToken();
            Progress<OperationProgress> progress = new Progress<OperationProgress>(); ;
            ProxyInfo proxyInfo = GetProxyInfo();
            // Cleared so the item-change tracking in ReportDriverInstallProgress starts this
            // operation with no previous item.
            PreviousItemName = string.Empty;

            // Attached before the call so every stage event, including the final completion event,
            // updates the shared progress. This Progress object is local to the call, so its
            // handler ends with it.
            progress.ProgressChanged += (sender, status) =>
            {
                ReportDriverInstallProgress(status, driverDetails);
            };

            //Set Timer for download
            SetTimer();
            IInstanceHandler iInstance = GetInstanceHandler();

            Dictionary<string, object> extendedParametersDictionary = new Dictionary<string, object>();
            // Extended parameter asking the client to suspend BitLocker during the apply; it is
            // sent only when the check below is enabled.
            extendedParametersDictionary.Add("SUSPEND_BITLOCKER", true);

            //Check the registry to validate whether Bit locker vulnerability is enabled or not.
            string isBitlockerVulnerabilityCheckEnabled = DataAccess.GetAppSettingValue(EAppSetting.bitLockerEncryptionValidation);
            // An absent or empty setting counts as enabled. Otherwise the stored text must parse
            // as a boolean, or Convert.ToBoolean throws before the client is called.
            bool bitLockerEncryptionEnabled = string.IsNullOrEmpty(isBitlockerVulnerabilityCheckEnabled) || Convert.ToBoolean(isBitlockerVulnerabilityCheckEnabled);

            // Blocks on .Result until the apply finishes; the extended parameters go to the client
            // when the BitLocker check is on, and null otherwise.
            iInstance.ExecuteClient(T =>
            {
                //If bitLockerEncryptionEnabled is true call API with suspend parameter else call with no additional parameter.
                applyUpdates = T.ApplyUpdatesAsync(torritixUpdatePackageInfo, applyApplicableUpdatesCancelToken, false, progress, proxyInfo, null, bitLockerEncryptionEnabled ? extendedParametersDictionary : null).Result;
            }, 3);            

            return applyUpdates;
        }

        /// <summary>
        /// Turns the client's per-component result codes into final driver statuses, saves them
        /// with a restore point, and sets IsFinalResponse. Any exception is logged and swallowed,
        /// which leaves IsFinalResponse unchanged.
        /// </summary>
        private void ApplyUpdatesComplete(UpdatesApplyResult applyUpdatesResult)
        {
            Logger.Info("Calling TorritixUpdate ApplyUpdates Complete");
            try
            {
                bool isRestartRequired = false;
                // Results are matched to entries by comparing the component Name with DriverTitle.
                // A component with no matching entry changes no status; for online scans, the
                // codes that do not check for an entry still write their status log.
                if (applyUpdatesResult != null && applyUpdatesResult.UpdateComponentApplyResultList.Count() != 0)
                {
                    applyUpdatesResult.UpdateComponentApplyResultList.ForEach(updateResult =>
                    {
                        Logger.Debug("Code : " + updateResult.Code.ToString() + ", Name : " + updateResult.UpdateComponent.Name);
                        switch (updateResult.Code)
                        {
                            // Success marks the matching entry Installed and RebootRequired marks
                            // it RestartRequired; both send the numeric code to the status log for
                            // online scans.
                            case ApplyResultCode.Success:
                                if (AllDriversProgress.Where(x => x.DriverTitle == updateResult.UpdateComponent.Name).FirstOrDefault() != null)
                                {
                                    AllDriversProgress.Where(x => x.DriverTitle == updateResult.UpdateComponent.Name).FirstOrDefault().Status = EDriverInstallationStatus.Installed.ToString();
                                    if (DriverManagerState.Source == EDriverScanSource.OnlineScan.ToString())
                                    {
                                        DriversDownloadUtility.LogBradburyStatusToEsupport(((int)ApplyResultCode.Success).ToString(), updateResult.UpdateComponent.Name);
                                    }
                                }
                                break;
                            case ApplyResultCode.RebootRequired:
                                isRestartRequired = true;
                                if (AllDriversProgress.Where(x => x.DriverTitle == updateResult.UpdateComponent.Name).FirstOrDefault() != null)
                                {
                                    AllDriversProgress.Where(x => x.DriverTitle == updateResult.UpdateComponent.Name).FirstOrDefault().Status = EDriverInstallationStatus.RestartRequired.ToString();
                                    if (DriverManagerState.Source == EDriverScanSource.OnlineScan.ToString())
                                    {
                                        DriversDownloadUtility.LogBradburyStatusToEsupport(((int)ApplyResultCode.RebootRequired).ToString(), updateResult.UpdateComponent.Name);
                                    }
                                }
                                break;
                            // Cancellation and the codes from PrerequisiteUpdateFailures through
                            // FileError leave Status as the progress events set it and only write
                            // logs for online scans. The final loop below then turns any entry
                            // still NotStarted into DownloadFailed.
                            case ApplyResultCode.Cancellation:
                                if (DriverManagerState.Source == EDriverScanSource.OnlineScan.ToString())
                                {
                                    DriversDownloadUtility.LogBradburyStatusToEsupport(((int)ApplyResultCode.Cancellation).ToString(), updateResult.UpdateComponent.Name);
                                }
                                break;
                            // A precondition failure shows the entry as Downloaded rather than as
                            // failed.
                            case ApplyResultCode.PreconditionFailure:
                                if (AllDriversProgress.Where(x => x.DriverTitle == updateResult.UpdateComponent.Name).FirstOrDefault() != null)
                                {
                                    AllDriversProgress.Where(x => x.DriverTitle == updateResult.UpdateComponent.Name).FirstOrDefault().Status = EDriverInstallationStatus.Downloaded.ToString();
                                    if (DriverManagerState.Source == EDriverScanSource.OnlineScan.ToString())
                                    {
                                        DriversDownloadUtility.LogBradburyStatusToEsupport(((int)ApplyResultCode.PreconditionFailure).ToString(), updateResult.UpdateComponent.Name);

                                    }
                                }
                                break;
                            case ApplyResultCode.PrerequisiteUpdateFailures:
                                if (DriverManagerState.Source == EDriverScanSource.OnlineScan.ToString())
                                {
                                    DriversDownloadUtility.LogBradburyStatusToEsupportOnFailure(((int)ApplyResultCode.PrerequisiteUpdateFailures).ToString(), updateResult.UpdateComponent.Name, updateResult.UpdateComponent.File);
                                }
                                break;
                            case ApplyResultCode.VerificationFailure:
                                if (DriverManagerState.Source == EDriverScanSource.OnlineScan.ToString())
                                {
                                    DriversDownloadUtility.LogBradburyStatusToEsupportOnFailure(((int)ApplyResultCode.VerificationFailure).ToString(), updateResult.UpdateComponent.Name, updateResult.UpdateComponent.File);
                                }
                                break;
                            case ApplyResultCode.ArgumentError:
                                if (DriverManagerState.Source == EDriverScanSource.OnlineScan.ToString())
                                {
                                    DriversDownloadUtility.LogBradburyStatusToEsupportOnFailure(((int)ApplyResultCode.ArgumentError).ToString(), updateResult.UpdateComponent.Name, updateResult.UpdateComponent.File);
                                }
                                break;
                            case ApplyResultCode.InternalServiceError:
                                if (DriverManagerState.Source == EDriverScanSource.OnlineScan.ToString())
                                {
                                    DriversDownloadUtility.LogBradburyStatusToEsupportOnFailure(((int)ApplyResultCode.InternalServiceError).ToString(), updateResult.UpdateComponent.Name, updateResult.UpdateComponent.File);
                                }
                                break;
                            case ApplyResultCode.Failure:
                                if (DriverManagerState.Source == EDriverScanSource.OnlineScan.ToString())
                                {
                                    DriversDownloadUtility.LogBradburyStatusToEsupportOnFailure(((int)ApplyResultCode.Failure).ToString(), updateResult.UpdateComponent.Name, updateResult.UpdateComponent.File);
                                }
                                break;
                            case ApplyResultCode.FileError:
                                if (DriverManagerState.Source == EDriverScanSource.OnlineScan.ToString())
                                {
                                    DriversDownloadUtility.LogBradburyStatusToEsupportOnFailure(((int)ApplyResultCode.FileError).ToString(), updateResult.UpdateComponent.Name, updateResult.UpdateComponent.File);
                                }
                                break;
                            // NotApplicable and ExecutionFailure set both a status and an error
                            // key for the UI: NotApplicable shows Downloaded and ExecutionFailure
                            // shows Installed, each with its own ErrorMsg key.
                            case ApplyResultCode.NotApplicable:
                                if (AllDriversProgress.Where(x => x.DriverTitle == updateResult.UpdateComponent.Name).FirstOrDefault() != null)
                                {
                                    AllDriversProgress.Where(x => x.DriverTitle == updateResult.UpdateComponent.Name).FirstOrDefault().Status = EDriverInstallationStatus.Downloaded.ToString();
                                    AllDriversProgress.Where(x => x.DriverTitle == updateResult.UpdateComponent.Name).FirstOrDefault().ErrorMessage = "ErrorMsg_1";
                                    if (DriverManagerState.Source == EDriverScanSource.OnlineScan.ToString())
                                    {
                                        DriversDownloadUtility.LogBradburyStatusToEsupportOnFailure(((int)ApplyResultCode.NotApplicable).ToString(), updateResult.UpdateComponent.Name, updateResult.UpdateComponent.File);
                                    }
                                }
                                break;
                            case ApplyResultCode.ExecutionFailure:
                                if (AllDriversProgress.Where(x => x.DriverTitle == updateResult.UpdateComponent.Name).FirstOrDefault() != null)
                                {
                                    AllDriversProgress.Where(x => x.DriverTitle == updateResult.UpdateComponent.Name).FirstOrDefault().Status = EDriverInstallationStatus.Installed.ToString();
                                    AllDriversProgress.Where(x => x.DriverTitle == updateResult.UpdateComponent.Name).FirstOrDefault().ErrorMessage = "ErrorMsg_6";
                                    if (DriverManagerState.Source == EDriverScanSource.OnlineScan.ToString())
                                    {
                                        DriversDownloadUtility.LogBradburyStatusToEsupportOnFailure(((int)ApplyResultCode.ExecutionFailure).ToString(), updateResult.UpdateComponent.Name, updateResult.UpdateComponent.File);
                                    }
                                }
                                break;
                            // Codes not listed here leave Status unchanged, but like every code
                            // they are still copied into BradburyStatus below.
                            default:
                                break;
                        }

                        // Runs after the switch for every result, so the raw code is stored on the
                        // matching entry even when the switch made no status change.
                        if (AllDriversProgress.Where(x => x.DriverTitle == updateResult.UpdateComponent.Name).FirstOrDefault() != null)
                        {
                            AllDriversProgress.Where(x => x.DriverTitle == updateResult.UpdateComponent.Name).FirstOrDefault().BradburyStatus = updateResult.Code.ToString();
                            Logger.Debug(updateResult.Code.ToString());
                        }
                    });

                    //To save the installed driver update progress in DB.
                    foreach (FileProgress driver in AllDriversProgress)
                    {
                        // Entries the client never reported on stay NotStarted until here, where
                        // they are counted as download failures before saving.
                        if (driver.Status == EDriverInstallationStatus.NotStarted.ToString())
                        {
                            driver.Status = EDriverInstallationStatus.DownloadFailed.ToString();
                        }
                        Logger.Debug(driver.DriverId + "," + driver.DriverTitle + "," + driver.PercentCompleted.ToString() + "," + driver.Status + "," + driver.FileName);
                    }

                    // The restore point is fetched once and saved with every entry of this run.
                    RestorePoint restorePoint = DriversDownloadUtility.GetRestorePoint(null);

                    // Install type selection: an InstallAllDrivers scan type saves as
                    // InstallDownloadablePackages; otherwise an online scan saves as FixItNow and
                    // any other source as Normal. A null ScanType skips only the first test.
                    if (DriverManagerState.ScanType != null)
                    {
                        if (DriverManagerState.ScanType.Equals(EDriverScanType.InstallAllDrivers.ToString()))
                        {
                            DataAccess.SaveDriverInstallDetails(AllDriversProgress, restorePoint, EDriverInstallType.InstallDownloadablePackages);
                        }
                        else if (DriverManagerState.Source == EDriverScanSource.OnlineScan.ToString())
                        {
                            //To differentiate eSupport and Driver Manager UI initiated actions (#69785)
                            DataAccess.SaveDriverInstallDetails(AllDriversProgress, restorePoint, EDriverInstallType.FixItNow);
                        }
                        else
                        {
                            DataAccess.SaveDriverInstallDetails(AllDriversProgress, restorePoint, EDriverInstallType.Normal);
                        }
                    }
                    else if (DriverManagerState.Source == EDriverScanSource.OnlineScan.ToString())
                    {
                        //To differentiate eSupport and Driver Manager UI initiated actions (#69785)
                        DataAccess.SaveDriverInstallDetails(AllDriversProgress, restorePoint, EDriverInstallType.FixItNow);
                    }
                    else
                    {
                        DataAccess.SaveDriverInstallDetails(AllDriversProgress, restorePoint, EDriverInstallType.Normal);
                    }

                }
                else
                {
                    // An empty result list marks every entry DownloadFailed, and nothing is saved
                    // through DataAccess.
                    AllDriversProgress.ToList().ForEach(i => i.Status = EDriverInstallationStatus.DownloadFailed.ToString());
                }


                // Reached after both branches, so FinalResponse becomes true even when every
                // driver failed.
                IsFinalResponse = true;
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Exception occurred while apply updates - {0}", ex.Message));
            }
        }

        /// <summary>
        /// Stops and releases the shared timer so downloadTime stops changing once the operation
        /// completes; downloadTime keeps its last value for later polls.
        /// </summary>
        private void DisposeTimer()
        {
            if (timer != null)
            {
                timer.Stop();
                timer.Dispose();
            }
        }

        /// <summary>
        /// Populates the wrapper used by UI.
        /// </summary>
        /// <param name="operationProgress">Torritix update progress class.</param>
        public void ReportDriverInstallProgress(OperationProgress operationProgress, List<DriverDetails> driverDetails)
        {
            try
            {
                // Events are ignored until ConstructBradburyRequiredData has created both shared
                // objects, and again after an error handler has cleared them, so late events from
                // a failed run change nothing.
                if (OverallProgress != null && AllDriversProgress != null)
                {
                    // Diagnostic dump of the event and of every entry, written only for events
                    // that name an item.
                    if (operationProgress.ItemName != null)
                    {
                        Logger.Debug(operationProgress.Stage.ToString() + "," + operationProgress.ItemName + "," + operationProgress.CurrentItem.ToString() +
                        " of " + operationProgress.TotalItem.ToString() + "," + operationProgress.StageCompletion * 100 + " %Overall:" + operationProgress.Completion * 100 + "%");
                        Logger.Debug(operationProgress.Stage.ToString() + ", " + PreviousItemName + "," + OverallProgress.CurrentItemName + "," + OverallProgress.CurrentItemNumber.ToString() + "," + OverallProgress.CurrentItemStatus + "," + OverallProgress.PercentCompleted.ToString());
                        foreach (FileProgress driver in AllDriversProgress)
                        {
                            Logger.Debug(driver.Status + "," + driver.FileName);
                        }
                    }
                    // Reset on every event to zero completed out of the total; only the
                    // normal-completion branch below writes a real count. Example: TotalItem 4
                    // gives "0-4" during the run and "4-4" when item 4 completes.
                    InstallationStatus = "0-" + operationProgress.TotalItem.ToString();

                    switch (operationProgress.Stage)
                    {
                        case ProgressStage.Verifying:
                            // Events named with the summary text "Scanning Updates" are skipped;
                            // other Verifying events reset the overall view to an empty item at
                            // zero percent and fill in only the totals.
                            if (operationProgress.ItemName != "Scanning Updates")
                            {

                                DriverManagerState.CurrentStage = ProgressStage.Verifying.ToString();
                                OverallProgress.CurrentItemName = "";
                                OverallProgress.CurrentItemNumber = 0;
                                OverallProgress.CurrentItemSize = "0";
                                OverallProgress.CurrentItemStatus = EDriverInstallationStatus.Verifying.ToString().ToUpper(); ;
                                OverallProgress.CurrentItemVersion = "";
                                OverallProgress.PercentCompleted = 0;
                                OverallProgress.TotalItemNumber = operationProgress.TotalItem;
                                OverallProgress.TotalItemSize = Convert.ToString(operationProgress.TotalBytesToDownload);

                            }
                            break;
                        case ProgressStage.Downloading:
                            // The stage's summary event is skipped; per-item events drive both the
                            // overall view and the entry whose DriverTitle equals ItemName.
                            if (operationProgress.ItemName != "Downloading Updates")
                            {
                                DriverManagerState.CurrentStage = ProgressStage.Downloading.ToString();
                                OverallProgress.CurrentItemName = operationProgress.ItemName != null ? operationProgress.ItemName : "";
                                OverallProgress.CurrentItemNumber = operationProgress.CurrentItem;

                                // Bytes downloaded are shown as megabytes rounded to two places.
                                // Example: 2,621,440 bytes give "2.5".
                                OverallProgress.CurrentItemSize = Math.Round(Convert.ToDouble(operationProgress.BytesDownloaded) / 1024.0 / 1024.0, 2).ToString();
                                OverallProgress.CurrentItemStatus = EDriverInstallationStatus.Downloading.ToString().ToUpper();
                                // The version shown comes from the driver details entry with the
                                // same title, or is empty when none matches.
                                OverallProgress.CurrentItemVersion = driverDetails.Where(x => x.DriverTitle == operationProgress.ItemName).FirstOrDefault() != null ? driverDetails.Where(x => x.DriverTitle == operationProgress.ItemName).FirstOrDefault().DriverTorritixVersion : "";
                                // Completion is a fraction; multiplying by 100 and converting with
                                // Convert.ToInt16, which rounds to the nearest integer, gives the
                                // percent. Example: 0.42 gives 42. The per-item entries below use
                                // the same Completion value, not StageCompletion.
                                OverallProgress.PercentCompleted = (int)Convert.ToInt16(operationProgress.Completion * 100);
                                OverallProgress.TotalItemNumber = operationProgress.TotalItem;
                                OverallProgress.TotalItemSize = Convert.ToString(operationProgress.TotalBytesToDownload);

                                // The first item event of the stage seeds PreviousItemName, so the
                                // item-change test below is false for that event.
                                if (string.IsNullOrEmpty(PreviousItemName))
                                {
                                    PreviousItemName = operationProgress.ItemName;
                                }

                                // When the item changes, the previous item is marked Downloaded
                                // unless it has already failed. In online scans it is
                                // also forced to 100 percent.
                                if (PreviousItemName != operationProgress.ItemName)
                                {
                                    // PreviousItemName advances only when the previous title
                                    // matches an entry; if it matches none, it keeps that value
                                    // for the rest of the stage.
                                    if (AllDriversProgress.Where(x => x.DriverTitle == PreviousItemName).FirstOrDefault() != null)
                                    {
                                        if (AllDriversProgress.Where(x => x.DriverTitle == PreviousItemName).FirstOrDefault().Status != EDriverInstallationStatus.DownloadFailed.ToString())
                                        {
                                            AllDriversProgress.Where(x => x.DriverTitle == PreviousItemName).FirstOrDefault().Status = EDriverInstallationStatus.Downloaded.ToString();
                                            if (DriverManagerState.Source == EDriverScanSource.OnlineScan.ToString())
                                            {
                                                AllDriversProgress.Where(x => x.DriverTitle == PreviousItemName).FirstOrDefault().PercentCompleted = 100;
                                            }
                                        }

                                        // The finished item's size column is shown as full over
                                        // full, for example "1.5 - 1.5", whether or not its
                                        // download failed.
                                        AllDriversProgress.Where(x => x.DriverTitle == PreviousItemName).FirstOrDefault().DownloadedMB = AllDriversProgress.Where(x => x.DriverTitle == PreviousItemName).FirstOrDefault().TotalFileSize.ToString() + " - " + AllDriversProgress.Where(x => x.DriverTitle == PreviousItemName).FirstOrDefault().TotalFileSize.ToString();
                                        PreviousItemName = operationProgress.ItemName;
                                    }
                                }
                                if (AllDriversProgress != null && AllDriversProgress.Where(x => x.DriverTitle == operationProgress.ItemName).FirstOrDefault() != null)
                                {
                                    // A DownloadFailed entry keeps its status, but its byte count
                                    // and percent are still updated.
                                    if (AllDriversProgress.Where(x => x.DriverTitle == operationProgress.ItemName).FirstOrDefault().Status != EDriverInstallationStatus.DownloadFailed.ToString())
                                    {
                                        AllDriversProgress.Where(x => x.DriverTitle == operationProgress.ItemName).FirstOrDefault().Status = EDriverInstallationStatus.Downloading.ToString();
                                    }

                                    AllDriversProgress.Where(x => x.DriverTitle == operationProgress.ItemName).FirstOrDefault().DownloadedMB = Math.Round(Convert.ToDouble(operationProgress.BytesDownloaded) / 1024.0 / 1024.0, 2).ToString() + " - " + AllDriversProgress.Where(x => x.DriverTitle == operationProgress.ItemName).FirstOrDefault().TotalFileSize.ToString();
                                    AllDriversProgress.Where(x => x.DriverTitle == operationProgress.ItemName).FirstOrDefault().PercentCompleted = (int)Convert.ToInt16(operationProgress.Completion * 100);
                                }
                            }
                            break;
                        case ProgressStage.Downloaded:
                            // The Downloaded stage closes the download phase for all entries at
                            // once: non-failed ones become Downloaded, sizes show complete, and
                            // online scans show 100 percent. PreviousItemName is cleared so the
                            // Applying stage starts its own tracking.
                            DriverManagerState.CurrentStage = ProgressStage.Downloaded.ToString();
                            OverallProgress.CurrentItemStatus = EDriverInstallationStatus.Downloaded.ToString().ToUpper();
                            // Select with ToList changes the same FileProgress objects and then
                            // replaces the list reference, so a caller still holding the old list
                            // also sees the new statuses.
                            AllDriversProgress = AllDriversProgress.Select(driver =>
                            {
                                driver.Status = driver.Status != EDriverInstallationStatus.DownloadFailed.ToString() ? EDriverInstallationStatus.Downloaded.ToString() : driver.Status;
                                driver.DownloadedMB = driver.TotalFileSize.ToString() + " - " + driver.TotalFileSize.ToString();
                                if (DriverManagerState.Source == EDriverScanSource.OnlineScan.ToString())
                                {
                                    driver.PercentCompleted = 100;

                                }
                                return driver;

                            }).ToList();
                            PreviousItemName = string.Empty;
                            break;
                        // Restoring and Restarting events change no stage fields, but they still
                        // go through the completion, cancellation and fault checks after the
                        // switch.
                        case ProgressStage.Restoring:
                            break;
                        case ProgressStage.Applying:
                            // Applying mirrors Downloading, with two differences: CurrentItemSize
                            // holds the raw BytesDownloaded count as text rather than megabytes,
                            // and an item change marks the previous item Installed unless it
                            // already failed to download or install.
                            if (operationProgress.ItemName != "Applying Updates")
                            {
                                DriverManagerState.CurrentStage = ProgressStage.Applying.ToString();
                                OverallProgress.CurrentItemName = operationProgress.ItemName;
                                OverallProgress.CurrentItemNumber = operationProgress.CurrentItem;
                                OverallProgress.CurrentItemSize = Convert.ToString(operationProgress.BytesDownloaded);
                                OverallProgress.CurrentItemStatus = EDriverInstallationStatus.Installing.ToString().ToUpper();
                                OverallProgress.CurrentItemVersion = driverDetails.Where(x => x.DriverTitle == operationProgress.ItemName).FirstOrDefault() != null ? driverDetails.Where(x => x.DriverTitle == operationProgress.ItemName).FirstOrDefault().DriverTorritixVersion : "";
                                OverallProgress.PercentCompleted = (int)Convert.ToInt16(operationProgress.Completion * 100);
                                OverallProgress.TotalItemNumber = operationProgress.TotalItem;
                                OverallProgress.TotalItemSize = Convert.ToString(operationProgress.TotalBytesToDownload);
                                if (string.IsNullOrEmpty(PreviousItemName))
                                {
                                    PreviousItemName = operationProgress.ItemName;
                                }

                                // A change of item during applying marks the previous item
                                // Installed, unless it is already DownloadFailed or
                                // InstallationFailed.
                                if (PreviousItemName != operationProgress.ItemName)
                                {
                                    if (AllDriversProgress.Where(x => x.DriverTitle == PreviousItemName).FirstOrDefault() != null)
                                    {
                                        if (AllDriversProgress.Where(x => x.DriverTitle == PreviousItemName).FirstOrDefault().Status != EDriverInstallationStatus.DownloadFailed.ToString())
                                        {
                                            if (AllDriversProgress.Where(x => x.DriverTitle == PreviousItemName).FirstOrDefault().Status != EDriverInstallationStatus.InstallationFailed.ToString())
                                            {
                                                AllDriversProgress.Where(x => x.DriverTitle == PreviousItemName).FirstOrDefault().Status = EDriverInstallationStatus.Installed.ToString();
                                            }

                                        }
                                        PreviousItemName = operationProgress.ItemName;
                                    }
                                }
                                if (AllDriversProgress != null)
                                {
                                    if (AllDriversProgress.Where(x => x.DriverTitle == operationProgress.ItemName).FirstOrDefault() != null)
                                    {
                                        if (AllDriversProgress.Where(x => x.DriverTitle == operationProgress.ItemName).FirstOrDefault().Status != EDriverInstallationStatus.DownloadFailed.ToString())
                                        {
                                            if (AllDriversProgress.Where(x => x.DriverTitle == operationProgress.ItemName).FirstOrDefault().Status != EDriverInstallationStatus.InstallationFailed.ToString())
                                            {
                                                AllDriversProgress.Where(x => x.DriverTitle == operationProgress.ItemName).FirstOrDefault().Status = EDriverInstallationStatus.Installing.ToString();
                                            }
                                        }
                                        // Online scans show an installing item at 100 percent;
                                        // other sources follow the operation's Completion.
                                        if (DriverManagerState.Source == EDriverScanSource.OnlineScan.ToString())
                                        {
                                            AllDriversProgress.Where(x => x.DriverTitle == operationProgress.ItemName).FirstOrDefault().PercentCompleted = 100;
                                        }
                                        else
                                        {
                                            AllDriversProgress.Where(x => x.DriverTitle == operationProgress.ItemName).FirstOrDefault().PercentCompleted = (int)Convert.ToInt16(operationProgress.Completion * 100);
                                        }

                                        // While an item is applying, its size column shows it as
                                        // fully downloaded.
                                        float driverSize = AllDriversProgress.Where(x => x.DriverTitle == operationProgress.ItemName).FirstOrDefault().TotalFileSize;
                                        AllDriversProgress.Where(x => x.DriverTitle == operationProgress.ItemName).FirstOrDefault().DownloadedMB = driverSize.ToString() + " - " + driverSize.ToString();
                                    }
                                }
                            }

                            break;
                        case ProgressStage.Restarting:
                            break;
                    }

                    // Runs only for the event flagged IsCompleted. It stops the elapsed-time timer
                    // first and then applies one of four outcomes, tested in this order:
                    // cancellation pending, cancellation done, download-only run, or normal
                    // completion of the named item.
                    if (operationProgress.IsCompleted && AllDriversProgress != null)
                    {
                        //Dispose the download timer when operation completed.
                        DisposeTimer();

                        // Cancellation requested but not yet finished: the same Cancelling rule as
                        // CancelCurrentOperation, leaving Installing and failed entries untouched.
                        if (operationProgress.IsCancellationRequested && !operationProgress.IsCanceled)
                        {
                            foreach (FileProgress driver in AllDriversProgress)
                            {
                                if (driver.Status != EDriverInstallationStatus.Installing.ToString() && driver.Status != EDriverInstallationStatus.DownloadFailed.ToString() && driver.Status != EDriverInstallationStatus.InstallationFailed.ToString())
                                {
                                    driver.Status = EDriverInstallationStatus.Cancelling.ToString();
                                }
                            }
                        }
                        else if (operationProgress.IsCancellationRequested && operationProgress.IsCanceled && AllDriversProgress != null)
                        {
                            // A finished cancellation marks every entry DownloadCancelled and
                            // saves the run with no restore point, using the same install-type
                            // choice as ApplyUpdatesComplete.
                            AllDriversProgress.ToList().ForEach(x => { x.Status = EDriverInstallationStatus.DownloadCancelled.ToString(); });

                            if (DriverManagerState.ScanType != null)
                            {
                                if (DriverManagerState.ScanType.Equals(EDriverScanType.InstallAllDrivers.ToString()))
                                {
                                    DataAccess.SaveDriverInstallDetails(AllDriversProgress, null, EDriverInstallType.InstallDownloadablePackages);
                                }
                                else if (DriverManagerState.Source == EDriverScanSource.OnlineScan.ToString())
                                {
                                    DataAccess.SaveDriverInstallDetails(AllDriversProgress, null, EDriverInstallType.FixItNow);
                                }
                                else
                                {
                                    DataAccess.SaveDriverInstallDetails(AllDriversProgress, null, EDriverInstallType.Normal);
                                }
                            }
                            else if (DriverManagerState.Source == EDriverScanSource.OnlineScan.ToString())
                            {
                                //To differentiate eSupport and Driver Manager UI initiated actions (#69785)
                                DataAccess.SaveDriverInstallDetails(AllDriversProgress, null, EDriverInstallType.FixItNow);
                            }
                            else
                            {
                                DataAccess.SaveDriverInstallDetails(AllDriversProgress, null, EDriverInstallType.Normal);
                            }
                        }
                        else if (IsDownloadOnly && AllDriversProgress != null)
                        {
                            // Download-only completion: non-failed entries become Downloaded, and
                            // every entry gets the operation's final percent and a full-size
                            // display. InstallationStatus stays "0-" followed by the total.
                            foreach (FileProgress driver in AllDriversProgress)
                            {
                                driver.Status = driver.Status != EDriverInstallationStatus.DownloadFailed.ToString() ? EDriverInstallationStatus.Downloaded.ToString() : driver.Status;
                                driver.PercentCompleted = (int)Convert.ToInt16(operationProgress.Completion * 100);
                                driver.DownloadedMB = driver.TotalFileSize.ToString() + " - " + driver.TotalFileSize.ToString();
                                InstallationStatus = "0-" + operationProgress.TotalItem.ToString();
                            }

                        }
                        else if (AllDriversProgress.Where(x => x.DriverTitle == operationProgress.ItemName).FirstOrDefault() != null)
                        {
                            // Normal completion finalizes only the item named by this last event:
                            // it becomes Installed unless it already failed, online scans show it
                            // at 100 percent, and InstallationStatus becomes current over total,
                            // for example "3-3" for the third of three.
                            if (AllDriversProgress.Where(x => x.DriverTitle == operationProgress.ItemName).FirstOrDefault().Status != EDriverInstallationStatus.DownloadFailed.ToString())
                            {
                                if (AllDriversProgress.Where(x => x.DriverTitle == operationProgress.ItemName).FirstOrDefault().Status != EDriverInstallationStatus.InstallationFailed.ToString())
                                {
                                    AllDriversProgress.Where(x => x.DriverTitle == operationProgress.ItemName).FirstOrDefault().Status = EDriverInstallationStatus.Installed.ToString();
                                }

                            }
                            if (DriverManagerState.Source == EDriverScanSource.OnlineScan.ToString())
                            {
                                AllDriversProgress.Where(x => x.DriverTitle == operationProgress.ItemName).FirstOrDefault().PercentCompleted = 100;
                            }
                            InstallationStatus = operationProgress.CurrentItem.ToString() + "-" + operationProgress.TotalItem.ToString();

                        }
                    }

                    // Runs for any cancelled event, completed or not, and overrides every status,
                    // Installed included, with DownloadCancelled.
                    if (operationProgress.IsCanceled && AllDriversProgress != null)
                    {
                        foreach (FileProgress driver in AllDriversProgress)
                        {
                            driver.Status = EDriverInstallationStatus.DownloadCancelled.ToString();
                        }
                    }

                    // Checked after the completion block, so on a faulted final event it
                    // overwrites the Installed status just given. The named item becomes
                    // DownloadFailed when the fault came in the Downloading stage and
                    // InstallationFailed in any other stage.
                    if (operationProgress.IsFaulted)
                    {
                        if (operationProgress.Stage == ProgressStage.Downloading)
                        {
                            if (AllDriversProgress.Where(x => x.DriverTitle == operationProgress.ItemName).FirstOrDefault() != null)
                            {
                                AllDriversProgress.Where(x => x.DriverTitle == operationProgress.ItemName).FirstOrDefault().Status = EDriverInstallationStatus.DownloadFailed.ToString();
                            }
                        }
                        else
                        {
                            if (AllDriversProgress.Where(x => x.DriverTitle == operationProgress.ItemName).FirstOrDefault() != null)
                            {
                                AllDriversProgress.Where(x => x.DriverTitle == operationProgress.ItemName).FirstOrDefault().Status = EDriverInstallationStatus.InstallationFailed.ToString();
                            }
                        }
                    }

                    // Copies the current InstallationStatus onto the named entry, so each entry
                    // keeps the value from the last event that named it.
                    if (AllDriversProgress != null && AllDriversProgress.Where(x => x.DriverTitle == operationProgress.ItemName).FirstOrDefault() != null)
                    {
                        AllDriversProgress.Where(x => x.DriverTitle == operationProgress.ItemName).FirstOrDefault().InstallationStatus = InstallationStatus;
                    }
                }
            }
            catch (Exception exception)
            {
                // Errors are logged and not rethrown, so an exception in this handler does not
                // propagate into the client's progress reporting.
                Logger.Error(string.Format("Exception occured processing the progress - {0}", exception));
            }
        }
        /// <summary>
        /// Builds the proxy passed to each client call. It returns null when a direct connection
        /// already succeeded, when no proxy is stored, when the stored type is not
        /// UseCredentialsBelow, when the user name is null, or when the address is not a valid URI.
        /// Exceptions are logged, and whatever value has been built so far is returned.
        /// </summary>
        private ProxyInfo GetProxyInfo()
        {
            ProxyInfo proxyInfo = null;
            try
            {

                if (ApplicationConstant.IsDirectInternetConnectionSuccessful)
                {
                    return proxyInfo;
                }

                Proxy proxy = DataAccess.GetProxy();
                if (proxy != null)
                {
                    if (proxy.ProxyType == EProxyOption.UseCredentialsBelow.ToString())
                    {
                        ProxyCredential credential = new ProxyCredential();
                        credential.UserName = proxy.ProxyUserName;
                        credential.Password = proxy.ProxySecretCode;
                        // The stored address is URL-decoded before use; null or empty addresses
                        // pass through unchanged.
                        string authority = string.IsNullOrEmpty(proxy.ProxyAddress)
                            ? proxy.ProxyAddress
                            : HttpUtility.UrlDecode(proxy.ProxyAddress);
                        if (proxy.ProxyAddress != null && !proxy.ProxyAddress.StartsWith("http://"))
                        {
                            authority = string.Format("{0}{1}", "http://", authority);
                        }
                        if (proxy.ProxyUserName != null)
                        {
                            if (proxy.ProxyUserName.Contains("\\") &&
                                proxy.ProxyUserName.Split('\\').Length > 0)
                            {
                                credential.Domain = proxy.ProxyUserName.Split('\\')[0];
                            }

                            if (proxy.ProxyUserName.Contains("@") &&
                                proxy.ProxyUserName.Split('@').Length > 1)
                            {
                                credential.Domain = proxy.ProxyUserName.Split('@')[1];
                            }
                            proxyInfo = new ProxyInfo();
                            proxyInfo.Credential = credential;
                            // The final address is the authority, a colon and ProxyPort. A string
                            // that is not a well-formed URI drops the whole proxy, credential
                            // included, and null is returned.
                            if (string.IsNullOrEmpty(authority) || !Uri.IsWellFormedUriString(string.Format("{0}{1}{2}", authority,":",proxy.ProxyPort), UriKind.RelativeOrAbsolute)) //bug 253857
                            {
                                proxyInfo = null;
                                Logger.Info("Proxy is not valid URI.");
                            }
                            else
                            {
                                proxyInfo.Address = new Uri(string.Format("{0}{1}{2}", authority, ":", proxy.ProxyPort)); //bug 253857
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Error("Exception occured retrieving Proxy details" + exception);
            }

            return proxyInfo;
        }

        /// <summary>
        /// Every client call resolves a fresh handler. The registration maps IInstanceHandler to
        /// InstanceHandler with a constructor taking ApplicationInfo, and the override fills the
        /// parameter named applicationInfo with this instance's cached value. Registering again on
        /// each call replaces the earlier identical mapping, and because the method is virtual a
        /// subclass can return another handler.
        /// </summary>
        public virtual IInstanceHandler GetInstanceHandler()
        {
            DriverManagerUnityResolver.UnityContainer.RegisterType<IInstanceHandler, InstanceHandler>(new InjectionConstructor(typeof(ApplicationInfo)));
            return DriverManagerUnityResolver.UnityContainer.Resolve<IInstanceHandler>(new ParameterOverride("applicationInfo", ApplicationInfo));
        }
        #endregion


    }
}
