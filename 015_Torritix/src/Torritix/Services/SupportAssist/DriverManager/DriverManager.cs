/*
 * Routes driver scan, download, install, cancel and progress requests to one of two back ends, the
 * Bradbury operation or the DnD operation. The choice comes from the stored ProductScanEnabled app
 * setting, or, for UI-client calls, from the ICSource value passed in. Each public entry point
 * records source, scan type, stage and operation in the static DriverManagerState, resolves the
 * back end from the Unity container, and resets the operation to None when it finishes. Bradbury
 * scan results are filtered and mapped both into a persisted scan result and into the UI's
 * ProductDeviceUpdates shape, while DnD results are remapped through a JSON round trip. Download,
 * install, cancel and progress calls look up driver details from the last persisted scan, so a
 * scan must have been saved for them to find the requested drivers.
 */
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure;
using Torritix.Obviria.Update;
using Torritix.Services.SupportAssist.Persistence.IoTEntities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Unity;
using Newtonsoft.Json;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.ApplicationSettings;
using System;
using System.IO;
using System.Net;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Web;
using Torritix.Services.SupportAssist.SecurityUtility;
using System.Globalization;
using eSupport.Common.Client.Core;
using eSupport.Common.Client.Drivers.Models;
using Torritix.Services.SupportAssist.DriverManager.Core;
using System.Net.Mime;
using System.Windows.Forms;
using InstallHelper = eSupport.Common.Client.Core.InstallHelper;
using DriverDetails = Torritix.Services.SupportAssist.DomainModel.DriverDetails;
using DeviceDetails = Torritix.Services.SupportAssist.DomainModel.DeviceDetails;

namespace Torritix.Services.SupportAssist.DriverManager
{
    /// <summary>
    /// Implements IDriverManager. The three [Dependency] properties are filled by Unity, while the
    /// back-end operation properties are resolved again from the container inside each call and
    /// overwritten, so they only reflect the most recent call.
    /// </summary>
    public class DriverManager : IDriverManager
    {
        private static readonly ILogger _Logger = LogManager.GetLogger(typeof(DriverManager), "");
        /// <summary>
        /// Holds the handler used by the last DownloadFiles call. It is static, so it is shared by
        /// all instances, and InstallManualDriver reads it to choose which file check to apply.
        /// While it is empty a manual install is treated as a DnD download.
        /// </summary>
        private static string ICSourceForDownload = string.Empty;
        /// <summary>
        /// When set, the next Bradbury progress request returns a synthetic error response instead
        /// of asking Bradbury, and CreateErrorResponse clears the flag again. It is internal and
        /// static, so other code in the assembly can raise it for every instance.
        /// </summary>
        internal static bool isExceptionOccured = false;
        /// <summary>
        /// Static lock object, so manual installs are serialized across every DriverManager
        /// instance, not only within one.
        /// </summary>
        private static object installLock = new object();
        private bool isOnlyDownloadRequest;

        /// <summary>
        /// Replaced by a fresh container resolve before each Bradbury call in this class, so a
        /// value assigned from outside only lasts until the next operation.
        /// </summary>
        public IBradburyOperation bradburyAPI { get; set; }

        public IBradburyOperation checkBradburyAPIBusy { get; set; }

        /// <summary>
        /// Replaced by a fresh container resolve before each DnD call in this class, in the same
        /// way as bradburyAPI.
        /// </summary>
        public IDnDOperation dndAPI { get; set; }

        /// <summary>
        /// Reads and writes app settings, most importantly ProductScanEnabled, the persisted
        /// handler decision. It also returns the last scan's driver details and device details.
        /// </summary>
        [Dependency]
        public IDataAccess DataAccess { get; set; }

        /// <summary>
        /// Persists scan results with their status and decides whether a Bradbury support retry is
        /// due. It also recognises exceptions that mean the update service is busy.
        /// </summary>
        [Dependency]
        public IDriversDownloadUtility DriversDownloadUtility { get; set; }

        [Dependency]
        public ISupportAssistHelper SupportAssistHelper { get; set; }

        #region Private/Internal Members

        /// <summary>
        /// To Check and return bradblury/Dnd
        /// </summary>
        /// <param name="driverScanType"></param>
        /// <param name="source"></param>
        /// <returns></returns>
        [ExcludeFromCodeCoverage]
        public bool CheckSystemSupport(EDriverScanType driverScanType, EDriverScanSource source)
        {
            _Logger.Info("BEGIN : Check Driver scan support");
            // Source and scan type are recorded before anything can fail, so the shared state
            // describes this request even when the check throws.
            DriverManagerState.Source = source.ToString();
            DriverManagerState.ScanType = driverScanType.ToString();
            bool ischeckSystemSupport = false;
            DriverManagerState.CurrentStage = EDriverStage.CheckSystemSupport.ToString();
            DriverManagerState.CurrentOperation = EDriverOperation.CheckSystemSupport.ToString();
            // Both back ends' scan progress counters are zeroed, so GetDriverScanProgress does not
            // report the previous scan's value once a new check has started.
            BradburyOperation.BradburyScanProgress = 0;
            eSupport.Common.Client.Core.Utility.ScanProgress = 0;
            try
            {
                // The setting holds the name of an EDriverScanSupport member (Supported,
                // SupportedByDND, NotSupported or Undefined), or is empty before any check has
                // been saved.
                string DriverScanPermission = DataAccess.GetAppSettingValue(EAppSetting.ProductScanEnabled);
                dynamic TorritixUpdateEnabled = DataAccess.GetAppSettingValue(EAppSetting.DriverScanTorritixUpdateEnabled);
                // An empty setting counts as enabled. Any other value must parse as a boolean;
                // otherwise bool.Parse throws and the catch below turns the result into false. The
                // variable is dynamic so it can first hold the string and then the parsed bool.
                TorritixUpdateEnabled = string.IsNullOrEmpty(TorritixUpdateEnabled) ? true : bool.Parse(TorritixUpdateEnabled);
                _Logger.Debug(string.Format("TorritixUpdate Enabled value - {0}",TorritixUpdateEnabled));
                // Fast path for non-manual scans. A stored Supported is accepted only while the
                // update-enabled flag is true, whereas a stored SupportedByDND is accepted
                // regardless. Either returns true at once, without probing Bradbury or rewriting
                // the setting.
                if (driverScanType != EDriverScanType.Manual &&
                    ((DriverScanPermission == EDriverScanSupport.Supported.ToString() && TorritixUpdateEnabled) ||
                     DriverScanPermission == EDriverScanSupport.SupportedByDND.ToString()))
                {
                    return true;
                }
                // A full re-check runs for any manual scan, for an empty or Undefined setting,
                // when the update-enabled flag is off, or when the download utility reports a
                // Bradbury retry is due. Otherwise the block is skipped and the method returns
                // false; for example, a non-manual scan with a stored NotSupported and no retry
                // due.
                if (driverScanType == EDriverScanType.Manual ||
                 string.IsNullOrEmpty(DriverScanPermission) || DriverScanPermission == EDriverScanSupport.Undefined.ToString() ||
                 (driverScanType != EDriverScanType.Manual && !TorritixUpdateEnabled) ||
                  DriversDownloadUtility.IsBradburySupportRetryPreconditionsMet())
                {
                    // With the update-enabled flag off, the && below short-circuits and Bradbury
                    // is never probed, so the decision falls through to DnD or NotSupported.
                    bradburyAPI = DriverManagerUnityResolver.UnityContainer.Resolve<IBradburyOperation>();
                    if (TorritixUpdateEnabled && bradburyAPI.CheckSystemSupportedByBradbury())
                    {
                        ischeckSystemSupport = true;
                        DriverManagerState.Handler = EDriverScanSupport.Supported.ToString();
                        // Saving the decision lets later non-manual calls take the fast path, and
                        // lets GetSystemSupportInfo route the other operations.
                        DataAccess.SaveAppSettingValue(EAppSetting.ProductScanEnabled, EDriverScanSupport.Supported.ToString(), false);
                        _Logger.Info($"System is supported by TorritixUpdate/Bradbury. Value is - {EDriverScanSupport.Supported.ToString()}");                        
                    }
                    else if (!ApplicationConfiguration.AppSettings.IsCommercial)
                    {
                        _Logger.Info("System not supported by TorritixUpdate/Bradbury. Checking if suppoted by DnD");
                        ischeckSystemSupport = true;
                        DriverManagerState.Handler = EDriverScanSupport.SupportedByDND.ToString();
                        DataAccess.SaveAppSettingValue(EAppSetting.ProductScanEnabled, EDriverScanSupport.SupportedByDND.ToString(), false);
                        _Logger.Info($"System is supported by DnD. Value saved is - {EDriverScanSupport.SupportedByDND.ToString()}");
                        
                    }
                    else
                    {
                        _Logger.Info("System not supported by TorritixUpdate/Bradbury");
                        ischeckSystemSupport = false;
                        DriverManagerState.Handler = EDriverScanSupport.NotSupported.ToString();
                        DataAccess.SaveAppSettingValue(EAppSetting.ProductScanEnabled, EDriverScanSupport.NotSupported.ToString(), false);
                    }
                }
                DriverManagerState.CurrentStage = EDriverStage.None.ToString();
                DriverManagerState.CurrentOperation = EDriverOperation.None.ToString();
                _Logger.Info("END : Check Driver scan support");
            }
            catch (Exception ex)
            {
                // Any failure yields false, including an unparsable setting, a failed resolve or a
                // failed Bradbury probe. Only UI-client calls also write the error log.
                ischeckSystemSupport = false;
                _Logger.Error("Exception occurred when checking system support", ex);
                if (source == EDriverScanSource.UiClient)
                    ErrorLog.WriteLog(ex, "", null, false);
            }
            _Logger.Info($"Driver scan support value- {ischeckSystemSupport}");
            return ischeckSystemSupport;
        }


        /// <summary>
        /// Returns the handler name that a request is routed by. This is the stored
        /// ProductScanEnabled value, unless the call comes from the UI client with an ICSource
        /// other than NA, in which case that enum member's name is returned. Callers compare the
        /// result against EDriverScanSupport names, so an ICSource name matching none of them takes
        /// each caller's fallback branch. Non-UI sources ignore the ICSource argument entirely.
        /// </summary>
        private string GetSystemSupportInfo(EDriverScanSource scansource, ICSource icsource)
        {
            string handler = DataAccess.GetAppSettingValue(EAppSetting.ProductScanEnabled);
            if (scansource == EDriverScanSource.UiClient && icsource != ICSource.NA)
            {
                handler = icsource.ToString();
            }
            return handler;
        }




        #endregion

        #region Driver Manager IDriverManager methods

        /// <summary>
        /// Method to scan driver update
        /// </summary>
        /// <param name="driverScanType"></param>
        /// <param name="source"></param>
        /// <returns> Serivce Response</returns>
        [ExcludeFromCodeCoverage]
        public ServiceResponse ScanDrivers(EDriverScanType driverScanType, EDriverScanSource source, ICSource iCSource = ICSource.NA)
        {
            _Logger.Info("Driver Manager - Scan driver");
            // Starts from the shared response factory; the chosen back end may replace it below,
            // and the common exit at the end stamps the handler onto whichever object is current.
            var response = ResponseMethods.GetServiceResponse();
            IDriverScanResult driverScanResult = null;
            DriverManagerState.Source = source.ToString();
            DriverManagerState.ScanType = driverScanType.ToString();
            string supporthandler = string.Empty;
            try
            {
                // Resolved first so the final ICsource assignment can report where the scan was
                // routed. It stays empty if reading the setting throws.
                supporthandler = GetSystemSupportInfo(source, iCSource);
                            
                _Logger.Debug(string.Format("Product Scan Enabled from DB returned - {0}", supporthandler));
                // With no stored decision, the handler cached in the shared state by an earlier
                // call is reused, and a full CheckSystemSupport runs only when that is empty too.
                // If the check returns false the value is left unchanged: an empty value is saved
                // back as empty and no back end runs, while Undefined reaches the throw further
                // down.
                if (supporthandler == EDriverScanSupport.Undefined.ToString() || string.IsNullOrEmpty(supporthandler))
                {
                    if (!string.IsNullOrEmpty(DriverManagerState.Handler))
                    {
                        supporthandler = DriverManagerState.Handler;
                    }
                    else if (CheckSystemSupport(driverScanType, source))
                    {
                        supporthandler = DriverManagerState.Handler;
                    }                  

                    // The value written here overwrites what CheckSystemSupport saved, so the
                    // setting ends up equal to the handler this scan actually uses.
                    DataAccess.SaveAppSettingValue(EAppSetting.ProductScanEnabled, supporthandler, false);
                }
                // Stage and operation are set only after the handler is known, so the support
                // check above can report its own stage while it runs.
                DriverManagerState.CurrentOperation = EDriverOperation.ScanDrivers.ToString();
                DriverManagerState.CurrentStage = EDriverStage.Scanning.ToString();
                // Bradbury path. A stored scan result is built only when at least one update
                // passes FilterScanResults, so a scan with nothing relevant saves a null result.
                // For UI-client calls the response is rebuilt from the same raw data, even when
                // that data is null.
                if (supporthandler == EDriverScanSupport.Supported.ToString())
                {
                    DriverManagerState.Handler = EDriverScanSupport.Supported.ToString();
                    ApplicableUpdatesData applicableUpdatesData = null;
                    bradburyAPI = DriverManagerUnityResolver.UnityContainer.Resolve<IBradburyOperation>();
                    applicableUpdatesData = bradburyAPI.ScanDrivers();
                    if (applicableUpdatesData != null && FilterScanResults(applicableUpdatesData).Count() > 0)
                    {
                        driverScanResult = BradburyDriverWrapper(applicableUpdatesData);
                    }
                    if (source == EDriverScanSource.UiClient)
                    {
                        response = ConstructResponse(applicableUpdatesData);
                    }
                }
                else if (supporthandler == EDriverScanSupport.SupportedByDND.ToString())
                {
                    // The shared handler is set to the DND scan-handler name here, not to the
                    // SupportedByDND support name used by the other methods.
                    EDriverScanHandler _driverScanHandler = EDriverScanHandler.DND;
                    DriverManagerState.Handler = _driverScanHandler.ToString();
                    dndAPI = DriverManagerUnityResolver.UnityContainer.Resolve<IDnDOperation>();
                    response = dndAPI.ScanDrivers();
                    if (response !=null && response.data != null)
                    {
                        // The DnD payload is an untyped object, so it is serialized and then
                        // deserialized to map it onto DriverScanResult by matching JSON property
                        // names.
                        driverScanResult = JsonConvert.DeserializeObject<DriverScanResult>(JsonConvert.SerializeObject(response.data));
                    }
                }
                else if (supporthandler == EDriverScanSupport.Undefined.ToString())
                { //Should not happen
                    // Reached only when the handler is still Undefined after the checks above. The
                    // catch below reports it in the response as an Invalid Operation Exception.
                    throw new InvalidOperationException();
                }
                // Runs for every handler with status Start and the caller's scan type. The result
                // is null when nothing relevant was found or when no back-end branch ran; for
                // example, a stored NotSupported.
                DriversDownloadUtility.SaveDriversUpdate(driverScanResult, EDriverScanStatus.Start, driverScanType);


                // DnD scans requested by the UI client get a second pass. If DnD already set an
                // error code, the response is returned as it is. Otherwise the payload is remapped
                // and its update list is replaced from the persisted UI-client scan details.
                if (supporthandler == EDriverScanSupport.SupportedByDND.ToString() && source == EDriverScanSource.UiClient)
                {
                    if (!(String.IsNullOrEmpty(response.Exception.Code)))
                    {
                        // This early return clears stage and operation and stamps ICsource,
                        // mirroring the common exit at the end of the method.
                        DriverManagerState.CurrentOperation = EDriverOperation.None.ToString();
                        DriverManagerState.CurrentStage = EDriverStage.None.ToString();
                        response.ICsource = supporthandler.ToString();
                        return response;
                    }
                    else { 

                        // Same JSON round trip as above, this time into the ProductDeviceUpdates
                        // shape the UI expects. ConstructDNDResponse keeps the header fields and
                        // replaces only Updates.
                        var productDeviceUpdates = JsonConvert.DeserializeObject<eSupport.Common.Client.Drivers.Models.ProductDeviceUpdates>(JsonConvert.SerializeObject(response.data));

                        //Get persisted driver details | Will be used when applying filters
                        List<DriverDetails> drivers = DataAccess.GetLastScanAllDriverDetails(EDriverScanSource.UiClient.ToString());
                        response.data = ConstructDNDResponse(drivers, productDeviceUpdates);
                    }
                }

            }
            catch (IOException ex)
            {
                // Each typed catch fills the response's code, message and type with a fixed label
                // so the caller can tell failure kinds apart. The shared state is still reset at
                // the common exit below.
                if (response != null)
                {
                    response.Exception.Code = "File Handling Exception";
                    response.Exception.Message = ex.Message;
                    response.Exception.Type = ex.GetType().ToString();
                }
                _Logger.Error("File Handling Exception occured during Scan" + ex.Message);
            }
            catch (WebException ex)
            {
                if (response != null)
                {
                    response.Exception.Code = "Web Exception";
                    response.Exception.Message = ex.Message;
                    response.Exception.Type = ex.GetType().ToString();
                }
                _Logger.Error("Web Exception occured during Scan" + ex.Message);
            }
            catch (HttpException ex)
            {
                if (response != null)
                {
                    response.Exception.Code = "HTTP Exception";
                    response.Exception.Message = ex.Message;
                    response.Exception.Type = ex.GetType().ToString();
                }
                _Logger.Error("HTTP Exception occured during Scan" + ex.Message);
            }
            catch (InvalidOperationException ex)
            {
                if (response != null)
                {       
                    response.Exception.Code = "Invalid Operation Exception";
                    response.Exception.Message = ex.Message;
                    response.Exception.Type = ex.GetType().ToString();
                }
                _Logger.Error("Invalid Operation Exception occured during Scan" + ex.Message);
            }
            catch (Exception ex)
            {
                if (response != null)
                {
                    // An exception the download utility recognises as the update service being
                    // busy is reported with the Invalid Operation Exception code and logged at
                    // Info level rather than as an error.
                    if (DriversDownloadUtility.CheckTorritixUpdateServiceBusy(ex))
                    {
                        response.Exception.Code = "Invalid Operation Exception";
                        response.Exception.Message = ex.Message;
                        response.Exception.Type = ex.GetType().ToString();
                        _Logger.Info("Exception occured during Scan - TorritixUpdate service is busy");
                    }
                    else
                    {
                        response.Exception.Code = "Exception";
                        response.Exception.Message = ex.Message;
                        response.Exception.Type = ex.GetType().ToString();
                        _Logger.Error("Exception occured during Scan " + ex.Message);
                    }
                }
            }
            // Common exit for success and caught failures alike. It clears operation and stage and
            // stamps the handler name, which is empty if it could not be read.
            DriverManagerState.CurrentOperation = EDriverOperation.None.ToString();
            DriverManagerState.CurrentStage = EDriverStage.None.ToString();
            response.ICsource = supporthandler.ToString();
            return response;
        }

        /// <summary>
        /// Download Driver - handler is bradbury/DnD
        /// Step 1 will be download
        /// Step 2 will be install
        /// Step 3 will be reboot system is needed. Suspend bitlocker
        /// </summary>
        /// <param name="files"></param>
        /// <param name="driverScanType"></param>
        /// <param name="source"></param>
        /// <returns>Service Response</returns>
        public ServiceResponse DownloadAndInstallDriver(string files, EDriverScanType driverScanType, EDriverScanSource source, ICSource iCSource = ICSource.NA)
        {
            // The final-response flag and both Bradbury progress holders are cleared before work
            // starts, so progress queries during this run begin from null rather than a previous
            // run's values.
            BradburyOperation.IsFinalResponse = false;
            var response = ResponseMethods.GetServiceResponse();
            DriverManagerState.Source = source.ToString();
            DriverManagerState.ScanType = driverScanType.ToString();
            DriverManagerState.CurrentStage = EDriverStage.None.ToString();
            DriverManagerState.CurrentOperation = EDriverOperation.DownloadAndInstall.ToString();
            BradburyOperation.OverallProgress = null;
            BradburyOperation.AllDriversProgress = null;
            try
            {               
                //Step1: Get Driver detail files  by driver id
                var driverDetails = GetDriverDetails(files, source.ToString());
                // Requested drivers must appear in the last persisted scan for this source. If
                // none match, the untouched default response is returned and no back end is
                // contacted. A files string that cannot be parsed throws inside GetDriverDetails
                // and ends in the general catch.
                if (driverDetails == null || driverDetails.Count == 0)
                {
                    _Logger.Info("Driver details is null. So not proceeding further");
                    return response;
                }
                // Routing uses the same lookup as ScanDrivers, so a UI-client ICSource overrides
                // the stored handler here too.
                string getSystemSupport = GetSystemSupportInfo(source, iCSource);
                DownloadAndInstallDriverInternal(files, getSystemSupport, driverDetails, source, ref response);
                response.ICsource = getSystemSupport.ToString();
            }
            catch (InvalidOperationException ex)
            {
                // Only this catch fills the response's exception fields. Other exceptions are
                // logged and leave the response as the back end or the factory left it.
                response.Exception.Code = "Invalid Operation Exception";
                response.Exception.Message = ex.Message;
                response.Exception.Type = ex.GetType().ToString();
                if (source == EDriverScanSource.UiClient)
                    ErrorLog.WriteLog(ex, "DriverManager.DownloadAndInstallDriver", new string[] { "Invalid Operation Exception" + files }, false);
            }
            catch (Exception ex)
            {
                if (source == EDriverScanSource.UiClient)
                    ErrorLog.WriteLog(ex, "DriverManager.DownloadAndInstallDriver", new string[] { "Exception occured when downloading and installing drivers" + files }, false);
                _Logger.Error("Exception occured when downloading and installing drivers", ex);
            }
            DriverManagerState.CurrentOperation = EDriverOperation.None.ToString();
            DriverManagerState.CurrentStage = EDriverStage.None.ToString();
            return response;
        }

        /// <summary>
        /// Routes to Bradbury only for the exact Supported name. Every other value, including
        /// NotSupported, an empty string or an ICSource name, goes to DnD. The ref parameter lets
        /// the chosen back end replace the caller's response object.
        /// </summary>
        private void DownloadAndInstallDriverInternal(string files, string getSystemSupport, List<DriverDetails> driverDetails, EDriverScanSource source, ref ServiceResponse response)
        {
            if (getSystemSupport == EDriverScanSupport.Supported.ToString())
            {
                DriverManagerState.Handler = EDriverScanSupport.Supported.ToString();
                bradburyAPI = DriverManagerUnityResolver.UnityContainer.Resolve<IBradburyOperation>();
                response = bradburyAPI.DownaloadAndInstallDrivers(driverDetails, source);
            }
            else
            {
                DriverManagerState.Handler = EDriverScanSupport.SupportedByDND.ToString();
                dndAPI = DriverManagerUnityResolver.UnityContainer.Resolve<IDnDOperation>();
                // UI-client requests use DnD's auto-install call, which also receives the raw
                // files string. Other sources pass only the resolved driver details.
                if (source == EDriverScanSource.UiClient)
                {
                    response = dndAPI.DownloadAndAutoInstall(files, driverDetails, false);
                }
                else
                {
                    //Step2: Initiate download and install 
                    response = dndAPI.DownloadAndInstallDrivers(driverDetails);
                }
            }
        }

        /// <summary>
        /// Driver Download and Manual Install
        /// </summary>
        /// <param name="files"> List of driver files for download and manual install</param>
        /// <returns>Service Response</returns>
        public ServiceResponse DownloadManualInstall(string files)
        {
            // Always handled by DnD without consulting the stored handler. During the call the
            // shared state describes a UI-client DnD request with an undefined scan type.
            var response = new ServiceResponse();
            DriverManagerState.Source = EDriverScanSource.UiClient.ToString();
            DriverManagerState.Handler = EDriverScanSupport.SupportedByDND.ToString();
            DriverManagerState.ScanType = EDriverScanType.Undefined.ToString();
            DriverManagerState.CurrentStage = EDriverStage.None.ToString();
            DriverManagerState.CurrentOperation =EDriverOperation.DownloadManualInstall.ToString();
            dndAPI = DriverManagerUnityResolver.UnityContainer.Resolve<IDnDOperation>();
            response =  dndAPI.DownloadManualInstall(files, false);
            response.ICsource = EDriverScanHandler.DND.ToString();
            DriverManagerState.CurrentOperation = EDriverOperation.None.ToString();
            return response;
        }

        /// <summary>
        /// To cancel driver scan in progress
        /// </summary>
        /// <param name="driverScanType"></param>
        /// <returns>Service Response</returns>
        public ServiceResponse CancelDriverScan(EDriverScanType driverScanType)
        {
            // Returns null on every path, so callers get no response object from a scan cancel.
            ServiceResponse response = null;
            DriverManagerState.ScanType = driverScanType.ToString();
            DriverManagerState.CurrentOperation = EDriverOperation.CancelDriverScan.ToString();
            // The source is recorded as CUI whoever called.
            DriverManagerState.Source = EDriverScanSource.CUI.ToString();

            try
            {
                //Bradbury driver installation is considered to be irreversible state in UI, cannot be cancelled.
                //so adding that condition, hot fix for #PDSA-3450
                if (DataAccess.GetAppSettingValue(EAppSetting.ProductScanEnabled) == EDriverScanSupport.Supported.ToString())
                {
                    DriverManagerState.Handler = EDriverScanSupport.Supported.ToString();
                    bradburyAPI = DriverManagerUnityResolver.UnityContainer.Resolve<IBradburyOperation>();
                    bradburyAPI.CancelCurrentOperation();
                }

                //Change done for scenario - Change done for upgrade scenario.In this scenario if download and install drivers/widows updates is in progress from Account pop up,
                //During this upgrade is kicked in - Only save when DriverCurrentoperation is not None
                if (DriverManagerState.CurrentOperation != EDriverOperation.None.ToString())
                {
                    if (DriverManagerState.CurrentOperation == EDriverOperation.CancelDriverScan.ToString())
                    {
                        DriversDownloadUtility.SaveDriversUpdate(new DriverScanResult(), EDriverScanStatus.Cancel, EDriverScanType.Undefined);
                    }
                }
            }
            catch (Exception ex)
            {
                _Logger.Error("Exception occured when cancelling the driver scan.  Details: " + ex.Message);
            }  
            DriverManagerState.CurrentOperation = EDriverOperation.None.ToString();
            return response;
        }

        /// <summary>
        /// Cancels Bradbury work when the UI closes, but leaves it running while the shared stage
        /// reads Installing. Nothing is done for DnD handlers, and errors are only logged.
        /// </summary>
        public void CancelDriverDownloadOnUIClose()
        {
            try
            {
                //Change done for upgrade scenario.In this scenario if download and install drivers/widows updates is in progress from Account,
                //During this upgrade is kicked in - if Driver Current Stage is in installing, don't cancel
                if (DataAccess.GetAppSettingValue(EAppSetting.ProductScanEnabled) == EDriverScanSupport.Supported.ToString())
                {
                    if (DriverManagerState.CurrentStage != ProgressStage.Installing.ToString())
                    {
                        bradburyAPI = DriverManagerUnityResolver.UnityContainer.Resolve<IBradburyOperation>();
                        bradburyAPI.CancelCurrentOperation();
                        DriverManagerState.CurrentOperation = EDriverOperation.None.ToString();
                        DriverManagerState.CurrentStage = EDriverStage.None.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                _Logger.Error("Exception occured cancelling driver scan/download when UI is closed. Details: " + ex.Message);
            }
        }

        /// <summary>
        /// To cancel download and install in case of Bradbury
        /// </summary>
        /// <param name="files"></param>
        /// <param name="source"></param>
        /// <returns>Service Reponse</returns>
        public ServiceResponse CancelDriverDownloadAndInstallation(string files, EDriverScanSource source, ICSource iCSource = ICSource.NA)
        {
            // Stays null if the files matched no persisted drivers and the call is not a UI-client
            // call with a non-empty files string. It also stays null when the work below throws.
            ServiceResponse response = null;
            DriverManagerState.Source = source.ToString();
            DriverManagerState.CurrentOperation = EDriverOperation.CancelDownloadAndInstall.ToString();
            try
            {
                
                var driverDetails = GetDriverDetails(files, source.ToString());
                if (driverDetails == null || driverDetails.Count == 0)
                {
                    // UI-client requests whose drivers are missing from the last scan are still
                    // passed to DnD as a CANCEL command carrying the raw files string.
                    if (!String.IsNullOrEmpty(files) && source == EDriverScanSource.UiClient)
                    {
                        dndAPI = DriverManagerUnityResolver.UnityContainer.Resolve<IDnDOperation>();
                        response = dndAPI.dlmCommand(EDLMCommand.CANCEL.ToString(), files, false, null);
                        response.ICsource = EDriverScanHandler.DND.ToString();
                    }
                    else { 
                        _Logger.Info("Driver details is null. So not proceeding further");
                        return response;
                    }
                }
                else { 

                    // Bradbury cancels its whole current operation rather than the listed drivers;
                    // DnD receives the resolved driver details. ICsource reports the routed
                    // handler name.
                    string supporthandler = GetSystemSupportInfo(source,iCSource);
                   
                    if (supporthandler == EDriverScanSupport.Supported.ToString())
                    {
                        DriverManagerState.Handler = EDriverScanSupport.Supported.ToString();
                        bradburyAPI = DriverManagerUnityResolver.UnityContainer.Resolve<IBradburyOperation>();
                        response = bradburyAPI.CancelCurrentOperation();
                    }
                    else
                    {
                        DriverManagerState.Handler = EDriverScanSupport.SupportedByDND.ToString();
                        dndAPI = DriverManagerUnityResolver.UnityContainer.Resolve<IDnDOperation>();
                        response = dndAPI.CancelDriverInstallation(driverDetails);
                    }
                    response.ICsource = supporthandler;
                }
            }
            catch (Exception ex)
            {
                if (source == EDriverScanSource.UiClient)
                    ErrorLog.WriteLog(ex, "DriverManager.CancelDriverDownloadAndInstallation", new string[] { "Exception occured when cancelling the driver download and install" + files }, false);
                _Logger.Error("Exception occured when cancelling the driver download and install", ex);
            }
            DriverManagerState.CurrentOperation = EDriverOperation.None.ToString();
            return response;
        }

        /// <summary>
        /// Progress of Driver scan
        /// Scan driver update will provide progress but not the stage
        /// </summary>
        /// <returns>Int</returns>
        public int GetDriverScanProgress()
        {
            // Reads the progress counter of whichever back end the stored handler names; any other
            // stored value gives 0. Both counters are zeroed by CheckSystemSupport, so a new scan
            // starts from 0.
            int response = 0;
            string DriverScanPermission = DataAccess.GetAppSettingValue(EAppSetting.ProductScanEnabled);
            if (DriverScanPermission == EDriverScanSupport.Supported.ToString())
            {
                DriverManagerState.Handler = EDriverScanSupport.Supported.ToString();
                response = BradburyOperation.BradburyScanProgress;
            }
            else if (DriverScanPermission == EDriverScanSupport.SupportedByDND.ToString())
            {
                DriverManagerState.Handler = EDriverScanSupport.SupportedByDND.ToString();
                response = eSupport.Common.Client.Core.Utility.ScanProgress;
            }
            return response;
        }

        /// <summary>
        /// action defaults to Progress and is forwarded unchanged to DnD's dlm command. Only the
        /// comparison below lowercases it, so PROGRESS also selects the branch that passes driver
        /// details.
        /// </summary>
        public ServiceResponse GetDriverInstallationProgress(string files, EDriverScanSource eDriverScanSource, string action="Progress", ICSource iCSource = ICSource.NA)
        {
            ServiceResponse response = null;
            DriverManagerState.Source = eDriverScanSource.ToString();
            try
            {
                string supporthandler = GetSystemSupportInfo(eDriverScanSource, iCSource);
                var driverDetails = GetDriverDetails(files, eDriverScanSource.ToString());
                // files is parsed a second time here to count the requested entries. A parse
                // failure is caught below and leaves the response null.
                var driverlist = JsonConvert.DeserializeObject<List<DriverInputFiles>>(files);
                int inputcount = driverlist.Count;
                
                // The persisted route is used only when every requested entry was matched. For
                // example, three entries in files but only two matching persisted drivers sends a
                // UI-client request to DnD as a raw command, and returns null for other sources.
                if (driverDetails == null || driverDetails.Count == 0 || driverDetails.Count != inputcount)
                {
                    if (!String.IsNullOrEmpty(files) && eDriverScanSource == EDriverScanSource.UiClient)
                    {
                        dndAPI = DriverManagerUnityResolver.UnityContainer.Resolve<IDnDOperation>();
                        response = dndAPI.dlmCommand(action, files, false, null);
                        supporthandler = EDriverScanHandler.DND.ToString();
                    }
                    else {
                        _Logger.Info("Driver details is null. So not proceeding further");
                        return response;
                    }
                }
                else
                {
                    if (supporthandler == EDriverScanSupport.Supported.ToString())
                    {
                        DriverManagerState.Handler = EDriverScanSupport.Supported.ToString();
                        bradburyAPI = DriverManagerUnityResolver.UnityContainer.Resolve<IBradburyOperation>();
                        // A raised exception flag makes this return one synthetic Error progress
                        // entry and clear the flag, so the next query goes back to Bradbury.
                        response = isExceptionOccured ? CreateErrorResponse() : bradburyAPI.GetDriverInstallationProgress();
                    }
                    else if (supporthandler == EDriverScanSupport.SupportedByDND.ToString())
                    {
                        DriverManagerState.Handler = EDriverScanSupport.SupportedByDND.ToString();
                        dndAPI = DriverManagerUnityResolver.UnityContainer.Resolve<IDnDOperation>();
                        // For UI-client calls, the progress action passes the driver details to
                        // DnD, while any other action sends only the raw files string. Non-UI
                        // sources use DnD's plain progress call.
                        if (eDriverScanSource == EDriverScanSource.UiClient && action.ToLower() == "progress")
                        {
                            response = dndAPI.dlmCommand(action, files, false, driverDetails);
                        }
                        else if (eDriverScanSource == EDriverScanSource.UiClient)
                        {
                            response = dndAPI.dlmCommand(action, files, false, null);
                        }
                        else
                        {
                            response = dndAPI.GetDriverInstallationProgress(driverDetails);
                        }
                    }
                    else
                    {
                        // A handler that is neither Supported nor SupportedByDND returns null,
                        // without ICsource being set.
                        return null;
                    }
                }

                response.ICsource = supporthandler;

            }
            catch (Exception ex)
            {
                // As in the other entry points, only UI-client calls write the error log; the
                // response keeps whatever value it had when the exception occurred.
                if (eDriverScanSource == EDriverScanSource.UiClient)
                    ErrorLog.WriteLog(ex, "DriverManager.GetDriverInstallationProgress", new string[] { "Exception occurred in while getting DriverInstallationProgress" + files }, false);

                _Logger.Error($"Exception occurred in while getting DriverInstallationProgress: {ex.Message} ");
            }           
            return response;
        }

        /// <summary>
        /// When user has manually downloaded the driver and provide the file location as input
        /// </summary>
        /// <param name="filelocation">file location</param>
        /// <returns>Service response</returns>
        public ServiceResponse ManualInstall(string filelocation)
        {
            // files is expected to contain .exe content
            // Fixes - PDSA-1101, PDSA-1102, PDSA-1104, PDSA-1107and PDSA-1109
            var response = new ServiceResponse();
            // Marks the shared state as a UI-client DnD manual install, then delegates to
            // InstallManualDriver, which holds the install lock. The process exit code comes back
            // through the out parameter and is not used here.
            DriverManagerState.Source = EDriverScanSource.UiClient.ToString();
            DriverManagerState.Handler = EDriverScanSupport.SupportedByDND.ToString();
            DriverManagerState.ScanType = EDriverScanType.Undefined.ToString();
            DriverManagerState.CurrentStage = EDriverStage.None.ToString();
            DriverManagerState.CurrentOperation = EDriverOperation.ManualInstall.ToString();
            string exit;
            response = InstallManualDriver(filelocation, isTriggeredBySA: false, out exit);
            DriverManagerState.CurrentOperation = EDriverOperation.None.ToString();
            return response;
        }
        
        public ServiceResponse GetScanResults()
        {
            // Always asks DnD, regardless of the stored handler.
            dndAPI = DriverManagerUnityResolver.UnityContainer.Resolve<IDnDOperation>();
            return dndAPI.GetScanResults();
        }

        /// <summary>
        /// cMethod to download driver files.
        /// </summary>
        /// <param name="files"></param>
        /// <returns></returns>
        public ServiceResponse DownloadFiles(string files, ICSource iCSource = ICSource.NA)
        {
            isOnlyDownloadRequest = true;
            var response = ResponseMethods.GetServiceResponse();
            DriverManagerState.Source = EDriverScanSource.UiClient.ToString();
            DriverManagerState.ScanType = EDriverScanType.Undefined.ToString();
            DriverManagerState.CurrentStage = EDriverStage.None.ToString();
            DriverManagerState.CurrentOperation = EDriverOperation.DownloadFiles.ToString();

            try
            {
                // Both lookups use the UI-client source, because this method only serves the UI.
                var driverDetails = GetDriverDetails(files, EDriverScanSource.UiClient.ToString());
                var supporthandler = GetSystemSupportInfo(EDriverScanSource.UiClient, iCSource);

                var driverlist = JsonConvert.DeserializeObject<List<DriverInputFiles>>(files);
                int inputcount = driverlist.Count;
                // Unless every requested entry was found in the last UI-client scan, the raw files
                // string goes to DnD and the handler is forced to the DND name. An empty files
                // string returns the default response without contacting either back end.
                if (driverDetails == null || driverDetails.Count == 0 || driverDetails.Count != inputcount)
                {
                    if (!String.IsNullOrEmpty(files))
                    {
                        dndAPI = DriverManagerUnityResolver.UnityContainer.Resolve<IDnDOperation>();
                        response = dndAPI.DownloadFiles(files, false);
                        supporthandler = EDriverScanHandler.DND.ToString();
                    }
                    else
                    {
                        _Logger.Info("Driver details is null . So not proceeding further");
                        return response;
                    }
                }
                else
                {
                    // Only the fully matched route updates the shared handler; the DnD fallback
                    // above leaves it as it was.
                    DriverManagerState.Handler = supporthandler;

                    if (supporthandler == EDriverScanSupport.Supported.ToString())
                    {
                        bradburyAPI = DriverManagerUnityResolver.UnityContainer.Resolve<IBradburyOperation>();
                        // Bradbury receives the persisted details with true as its flag, while DnD
                        // always receives the raw files string.
                        response = bradburyAPI.DownloadFiles(driverDetails, true);
                    }
                    else
                    {
                        dndAPI = DriverManagerUnityResolver.UnityContainer.Resolve<IDnDOperation>();
                        response = dndAPI.DownloadFiles(files, false);
                    }

                }
                // Remembered so a later ManualInstall applies the check that matches this
                // download. It is written only after the back-end call returns without throwing.
                ICSourceForDownload = supporthandler;
                response.ICsource = supporthandler;
            }
            catch (InvalidOperationException ex)
            {
                // Writes the error log unconditionally, because every caller of this method is the
                // UI client.
                ErrorLog.WriteLog(ex, "DriverManager.DownloadFiles", null, false);
                response.Exception.Code = "Invalid Operation Exception";
                response.Exception.Message = ex.Message;
                response.Exception.Type = ex.GetType().ToString();
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog(ex, "DriverManager.DownloadFiles", new string[] { "Exception occured when downloading drivers" + files }, false);
                _Logger.Error("Exception occured when downloading drivers", ex);
            }
            DriverManagerState.CurrentOperation = EDriverOperation.None.ToString();
            return response;
        }

        /// <summary>
        /// Creating bootable ISO
        /// </summary>
        /// <param name="files"></param>
        /// <returns></returns>
        public ServiceResponse  CreateBootableIso(string files) 
        {
            // Same DnD-only pattern as DownloadManualInstall: state is set, DnD does the work,
            // ICsource is stamped as DND and the operation is reset.
            var response = new ServiceResponse();
            DriverManagerState.Source = EDriverScanSource.UiClient.ToString();
            DriverManagerState.Handler = EDriverScanSupport.SupportedByDND.ToString();
            DriverManagerState.ScanType = EDriverScanType.Undefined.ToString();
            DriverManagerState.CurrentStage = EDriverStage.None.ToString();
            DriverManagerState.CurrentOperation = EDriverOperation.CreateBootableIso.ToString();
            dndAPI = DriverManagerUnityResolver.UnityContainer.Resolve<IDnDOperation>();
            response = dndAPI.CreateBootableIso(files);
            response.ICsource = EDriverScanHandler.DND.ToString();
            DriverManagerState.CurrentOperation = EDriverOperation.None.ToString();
            return response;
        }


        public ServiceResponse RestartSystem(bool isTriggeredBySA = false) 
        {
            // Same DnD-only pattern. isTriggeredBySA is passed to DnD unchanged.
            var response = new ServiceResponse();
            DriverManagerState.Source = EDriverScanSource.UiClient.ToString();
            DriverManagerState.Handler = EDriverScanSupport.SupportedByDND.ToString();
            DriverManagerState.ScanType = EDriverScanType.Undefined.ToString();
            DriverManagerState.CurrentStage = EDriverStage.None.ToString();
            DriverManagerState.CurrentOperation = EDriverOperation.RestartSystem.ToString();
            dndAPI = DriverManagerUnityResolver.UnityContainer.Resolve<IDnDOperation>();
            response = dndAPI.RestartSystem(isTriggeredBySA);
            response.ICsource = EDriverScanHandler.DND.ToString();
            DriverManagerState.CurrentOperation = EDriverOperation.None.ToString();
            return response;
        }

        public ServiceResponse CreateIso(string files) 
        {
            // Same DnD-only pattern as CreateBootableIso, calling DnD's CreateIso instead.
            var response = new ServiceResponse();
            DriverManagerState.Source = EDriverScanSource.UiClient.ToString();
            DriverManagerState.Handler = EDriverScanSupport.SupportedByDND.ToString();
            DriverManagerState.ScanType = EDriverScanType.Undefined.ToString();
            DriverManagerState.CurrentStage = EDriverStage.None.ToString();
            DriverManagerState.CurrentOperation = EDriverOperation.CreateIso.ToString();
            dndAPI = DriverManagerUnityResolver.UnityContainer.Resolve<IDnDOperation>();
            response = dndAPI.CreateIso(files);
            response.ICsource = EDriverScanHandler.DND.ToString();

            DriverManagerState.CurrentOperation = EDriverOperation.None.ToString();
            return response;
        }

        public ServiceResponse GetLastScanResult()
        {           
            // Rebuilds the UI payload from persisted data without scanning. The handler comes from
            // the last scan details when any exist; otherwise ICsource keeps the factory's value.
            ServiceResponse response = ResponseMethods.GetServiceResponse();
            var scanDetails = DataAccess.GetLastDriverScanDetails();
            if (scanDetails != null)
            {
                response.ICsource = scanDetails.ScanHandler;
            }          

            // An empty source string is passed as the filter to the persisted driver lookup.
            List<DriverDetails> drivers = DataAccess.GetLastScanAllDriverDetails(string.Empty);
            string osCode = string.Empty;
            DeviceDetails deviceDetails = DataAccess.GetDeviceDetails();
            // Device model, service tag, the current UI culture name and the OS code fill the
            // header fields, the same way ConstructResponse fills them for live Bradbury results.
            osCode = BDBOSInformationWrapper.GetOSInfo().Code;
            eSupport.Common.Client.Drivers.Models.ProductDeviceUpdates productDeviceUpdates = new eSupport.Common.Client.Drivers.Models.ProductDeviceUpdates() { ProductScanEnabled = true, ProductCode = deviceDetails.Model, ServiceTag = deviceDetails.ServiceTag, OSLocale = CultureInfo.CurrentUICulture.Name, OSCode = osCode, Error = null, Message = null, Status = null };
            response.data = ConstructDNDResponse(drivers, productDeviceUpdates);
            return response;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// private method to Install manual driver
        /// </summary>
        /// <param name="fileLocation"></param>
        /// <param name="isTriggeredBySA"></param>
        /// <param name="exitCode"></param>
        /// <returns></returns>
        [ExcludeFromCodeCoverage]
        private ServiceResponse InstallManualDriver(string fileLocation, bool isTriggeredBySA, out string exitCode)
        {
            // files is expected to contain .exe content
            // Fixes - PDSA-1101, PDSA-1102, PDSA-1104, PDSA-1107and PDSA-1109
            lock (installLock)
            {
                // Runs under the static install lock, so only one manual install proceeds at a
                // time across all instances. Every failure, including the argument checks below,
                // is converted into the response through SetResponseException instead of being
                // thrown, and exitCode then stays empty.
                var downloadResponse = ResponseMethods.GetServiceResponse();
                exitCode = string.Empty;

                var icsource = string.Empty;
                try
                {
                    // A null or empty location is rejected before any file check, and the
                    // rejection is recorded in the response like any other failure.
                    if (string.IsNullOrEmpty(fileLocation))
                    {
                        _Logger.Error("Argument Exception is thrown - Invalid file location");
                        throw new ArgumentException("Invalid file location");
                    }


                    // Without a prior DownloadFiles call the file is treated as a DnD download.
                    if (!string.IsNullOrEmpty(ICSourceForDownload))
                    {
                        icsource = ICSourceForDownload;
                    }
                    else
                    {
                        icsource = EDriverScanSupport.SupportedByDND.ToString();
                    }

                    // A DnD file must pass InstallHelper.CanInstallDownloadedFile. Any other
                    // handler requires CertificateUtility.IsExecutableFileTrusted to return true
                    // for the path, after removing the characters Path.GetInvalidPathChars lists.
                    // For example, after a Bradbury download (handler Supported) only the
                    // certificate check applies.
                    if ((icsource == EDriverScanSupport.SupportedByDND.ToString() && InstallHelper.CanInstallDownloadedFile(fileLocation)) || (icsource != EDriverScanSupport.SupportedByDND.ToString() && CertificateUtility.IsExecutableFileTrusted(string.Concat(fileLocation.Split(Path.GetInvalidPathChars())))))
                    {
                        exitCode = InstallFile(fileLocation);
                    }
                    else
                    {                        
                        _Logger.Error("Argument Exception is thrown - File check points not met!");
                        throw new ArgumentException("file check points not met!");
                    }
                }
                catch (Exception ex)
                {
                    // The method name and file location are attached to the exception's Data
                    // before it is converted into the response.
                    ex.Data.Add("Method:", "InstallManual");
                    ex.Data.Add("Param:", string.Format("fileLocation:{0}", fileLocation));
                    _Logger.Error($"An Internal exception occured while executing DownloadManualInstall with arguments as : {fileLocation} is {ex}");
                    ResponseMethods.SetResponseException(downloadResponse, ex, isTriggeredBySA);
                }
                // ICsource reports which check was applied, even when the install failed.
                downloadResponse.ICsource = icsource;
                return downloadResponse;
            }
        }

        /// <summary>
        /// Construct response for DND
        /// </summary>
        /// <param name="drivers"></param>
        /// <param name="productDeviceUpdates"></param>
        /// <returns></returns>
        private eSupport.Common.Client.Drivers.Models.ProductDeviceUpdates ConstructDNDResponse(List<DriverDetails> drivers, eSupport.Common.Client.Drivers.Models.ProductDeviceUpdates productDeviceUpdates)
        {
            // Modifies and returns the object passed in rather than a copy. Only its Updates list
            // is replaced, so the header fields come from the caller.
            eSupport.Common.Client.Drivers.Models.ProductDeviceUpdates response = productDeviceUpdates;
            List<ProductDevice> productdevice = new List<ProductDevice>();
            // A null or empty driver list leaves Updates as an empty list rather than null.
            if (drivers != null && drivers.Count > 0)
            {
                // Produces one ProductDevice per persisted driver whose DriverType is not exactly
                // APAC, each with a single DriverFile. The comparison is case-sensitive, unlike
                // the uppercased check in ConstructResponse.
                productdevice = (from x in drivers
                                 where x.DriverType != "APAC"
                                 select new ProductDevice
                                 {
                                     // Fields are copied one to one, except that the importance
                                     // level becomes a string and carriage returns and line feeds
                                     // are stripped from the description, with a null description
                                     // becoming empty.
                                     CatalogPnpId = x.CatalogPnpId,
                                     CatalogVersion = x.CatalogVersion,
                                     DeviceDescription = x.DeviceDescription,
                                     DriverCategory = x.DriverCategory,
                                     DriverTorritixVersion = x.DriverTorritixVersion,
                                     DriverDescription = string.IsNullOrEmpty(x.DriverDescription) ? String.Empty : x.DriverDescription.Replace("\n", "").Replace("\r", ""),
                                     DriverId = x.DriverId,
                                     DriverImportanceLevel = x.DriverImportanceLevel.ToString(),
                                     DriverIsCertified = x.DriverIsCertified,
                                     DriverLastUpdateDate = x.DriverLastUpdateDate,
                                     DriverReleaseDate = x.DriverReleaseDate,
                                     DriverTitle = x.DriverTitle,
                                     DriverType = x.DriverType,
                                     RebootRequired = x.RebootRequired,
                                     ScanPnpId = x.ScanPnpId,
                                     ScanVersion = x.ScanVersion,
                                     DriverFiles = new List<DriverFile>()
                                    {
                                      new DriverFile
                                      {
                                          Id = x.DriverUniqeID,
                                          Type = x.Type,
                                          Size  = x.DriverSize.ToString(),
                                          Format = x.DriverFormat,
                                          FileName = x.FileName,
                                          DownloadUrl = x.DownloadUrl.ToString(),
                                          IsMup=x.IsManual
                                      }
                                    }
                                 }).ToList();
            }
            response.Updates = productdevice;
            return response;
        }

        /// <summary>
        /// Construct response for Bradbury
        /// </summary>
        /// <param name="applicableUpdates"></param>
        /// <returns></returns>
        private ServiceResponse ConstructResponse(ApplicableUpdatesData applicableUpdates)
        {
            // Builds the UI payload from a live Bradbury scan. Filtered updates become
            // ProductDevices with fixed Windows update-package file metadata, and dependency GUIDs
            // are turned into release ids of updates in the same list. A null input still produces
            // a payload with the device header and an empty update list.
            var response = ResponseMethods.GetServiceResponse();
            string osCode = string.Empty;
            List<eSupport.Common.Client.Drivers.Models.ProductDevice> productdevice = new List<eSupport.Common.Client.Drivers.Models.ProductDevice>();
            DeviceDetails deviceDetails = DataAccess.GetDeviceDetails();
            osCode = BDBOSInformationWrapper.GetOSInfo().Code;
            if (applicableUpdates != null)
            {
                List<TorritixUpdatePackageInfo> updatesFromService = FilterScanResults(applicableUpdates);
                // FilterScanResults keeps APAC components, so they are removed here for the UI,
                // while BradburyDriverWrapper keeps them in the persisted result.
                updatesFromService = updatesFromService.Where(x => x.ComponentType.Value.ToString().ToUpper() != "APAC").ToList();
                if (updatesFromService.Count > 0)
                {
                    // Both the driver id and the file id are the release id, and every entry is
                    // marked certified and as an update package. Dependencies are resolved only
                    // against this filtered list.
                    productdevice = updatesFromService.Select(x => new eSupport.Common.Client.Drivers.Models.ProductDevice
                    {
                        CatalogPnpId = "",
                        CatalogVersion = x.VendorVersion,
                        DeviceDescription = "",
                        DriverCategory = x.Category.Value,
                        DriverTorritixVersion = x.TorritixVersion,
                        DriverDescription = string.IsNullOrEmpty(x.Description) ? String.Empty : x.Description.Replace("\n", "").Replace("\r", ""),
                        DriverId = x.ReleaseId,
                        DriverImportanceLevel = x.Criticality.ToString(),
                        DriverIsCertified = true,
                        DriverLastUpdateDate = "",
                        DriverReleaseDate = x.ReleaseDate,
                        DriverTitle = x.Name,
                        DriverType = x.ComponentType.Value,
                        RebootRequired = x.IsRebootRequiredToContinue,
                        ScanPnpId = "",
                        ScanVersion = "",
                        DriverDependency = GetDriverDependencies(x.Dependencies, updatesFromService),
                        DriverFiles = new List<eSupport.Common.Client.Drivers.Models.DriverFile>()
                                            {
                                              new eSupport.Common.Client.Drivers.Models.DriverFile
                                              {
                                                  Id = x.ReleaseId,
                                                  Type = "LWXP",
                                                  Size  = x.FileSize.ToString(),
                                                  Format = "Update Package for Microsoft Windows",
                                                  FileName = x.File,
                                                  DownloadUrl = x.ReleaseId.Length == 40 && x.DownloadUri==null ? string.Empty : x.DownloadUri.ToString(),
                                                  IsMup=true
                                              }
                                            }
                    }).ToList();
                }
            }
            // The device header is filled even when no update survived the filters, so the UI
            // always receives a model, service tag, locale and OS code.
            response.data = new eSupport.Common.Client.Drivers.Models.ProductDeviceUpdates() { ProductScanEnabled = true, ProductCode = deviceDetails.Model, ServiceTag = deviceDetails.ServiceTag, OSLocale = CultureInfo.CurrentUICulture.Name, OSCode = osCode, Error = null, Message = null, Status = null, Updates = productdevice };
            return response;
        }

        /// <summary>
        /// Wrapper method to marshall the bradbury response
        /// </summary>
        /// <param name="applicableUpdates"></param>
        /// <returns></returns>
        private IDriverScanResult BradburyDriverWrapper(ApplicableUpdatesData applicableUpdates)
        {
            // Maps the filtered Bradbury updates, APAC included, into the persisted scan result.
            // Bradbury-specific fields such as hash, inventory, dependency, dock and plugin data
            // go onto the single file entry, and fields Bradbury does not supply are set to NA,
            // empty or null. Dependencies keep their raw GUID lists, unlike the release ids built
            // by ConstructResponse.
            List<TorritixUpdatePackageInfo> updatesFromService = FilterScanResults(applicableUpdates);

            _Logger.Debug(string.Format("Updates received after scan - {0}", JsonConvert.SerializeObject(updatesFromService)));
            List<Updates> updates = new List<Updates>();
            updates = updatesFromService.Select(x => new Updates
            {
                RebootRequired = x.IsRebootRequiredToContinue,
                CatalogVersion = x.VendorVersion,
                ScanVersion = "NA",
                DriverType = x.ComponentType.Value,
                DriverTypeName = x.ComponentType.Name,
                DriverCategory = x.Category.Value,
                DriverCategoryName = x.Category.Name,
                DriverIsCertified = Convert.ToBoolean("TRUE"),
                DriverDescription = string.IsNullOrEmpty(x.Description) ? String.Empty : x.Description.Replace("\n", "").Replace("\r", ""),
                DriverLastUpdateDate = "NA",
                DriverReleaseDate = x.ReleaseDate,
                DriverTitle = x.Name,
                DriverId = x.ReleaseId,
                DeviceDescription = null,
                DriverTorritixVersion = x.TorritixVersion,
                CatalogPnpId = "",
                ScanPnpId = "NA",
                DriverImportanceLevel = x.Criticality.ToString(),
                Dependencies = x.Dependencies == null ? null :
                    new DomainModel.UpdateDependency
                    {
                        Requires = x.Dependencies.Requires,
                        RequiredBy = x.Dependencies.RequiredBy,
                        Roots = x.Dependencies.Roots
                    },
                DriverFiles = new List<DriverFiles>()
                {
                    new DriverFiles
                    {
                        // Unlike the UI mapping, the file id and file driver id here are the
                        // package Identifier, while the update's own DriverId stays the release
                        // id.
                        Id = x.Identifier.ToString(),
                        Type ="NA",
                        Size  = x.FileSize,
                        Format = "Update Package for Microsoft Windows",
                        FileName = x.File,
                        DownloadUrl = x.ReleaseId.Length == 40 && x.DownloadUri==null ? string.Empty : x.DownloadUri.ToString(),
                        IsMup = true,
                        Run = false,
                        DriverIsCertified = false,
                        InstallOrder = 0,
                        DriverId = x.Identifier.ToString(),
                        DriverImportanceLevel = null,
                        CatalogVersion = null,
                        DriverReleaseDate = null,
                        DriverTitle = null,
                        ImportantUrl = x.ReleaseId.Length == 40 && x.ImportantInfoUrl == null ? string.Empty : x.ImportantInfoUrl.ToString(),
                        HashAlgorithm = x.HashAlgorithm.ToString(),
                        HashValue = x.HashValue,
                        IsInventoryComponent = x.IsInventoryComponent,
                        SortOrder = x.SortOrder,
                        ComponentIdMatchingInventory = x.ComponentIdMatchingInventory,
                        InventoryVersion = x.InventoryVersion,
                        IsDependency = x.IsDependency,
                        HasDependency = x.HasDependency,
                        IsDockUpdate = x.IsDockUpdate,
                        IsIsvLocked = x.IsIsvLocked,
                        PluginId = x.PluginId?.ToString(),
                        SharedModules = x.SharedModules != null ? string.Join(",", x.SharedModules) : null
                    }
                }
            }).ToList();

            // Header fields are left empty. UpdatesFound is true when the mapped list has at least
            // one entry, which ScanDrivers already guarantees before calling this method.
            return new BradburyDriverScanResult() { ProductScanEnabled = true, ProductCode = "", ServiceTag = "", OSLocale = "", OSCode = "", Error = null, Message = null, Status = null, Updates = updates, UpdatesFound = ((updates.Count) > 0) ? Convert.ToBoolean("TRUE") : Convert.ToBoolean("FALSE") };
        }


        /// <summary>
        /// To Install file
        /// </summary>
        /// <param name="fileLocation"></param>
        /// <returns></returns>
        private string InstallFile(string fileLocation)
        {
            // Launches the installer through the service window launcher and returns the exit code
            // the launcher writes back into the arguments object. ErrorCode is zeroed first so the
            // log line shows only this run's value. Exceptions are logged and rethrown to
            // InstallManualDriver, which records them in the response.
            IServiceWindowLauncher serviceWindowLancher = DriverManagerUnityResolver.UnityContainer.Resolve<IServiceWindowLauncher>();
            ILaunchProcessArguments arguments = DriverManagerUnityResolver.UnityContainer.Resolve<ILaunchProcessArguments>();
            arguments.ErrorCode = 0;
            string driverStdOut = string.Empty;
            try
            {
                _Logger.Info($"Installing file : {fileLocation}");
                bool result;
                // Quotes are removed so the extension check and the launch both see the bare path.
                string driverPath = fileLocation.Replace("\"", "");
                // .exe files, compared case-insensitively, are launched directly with no
                // arguments. Anything else runs through cmd.exe from the system directory. For
                // example, a path C:\d\setup.msi gives the arguments /s /c ""C:\d\setup.msi"", and
                // /s makes cmd strip only the outer pair of quotes, so the path runs as one quoted
                // command.
                if (Path.GetExtension(driverPath).Equals(".exe", StringComparison.InvariantCultureIgnoreCase))
                {
                    arguments.ExePath = driverPath;
                    arguments.Arguments = string.Empty;
                    result = serviceWindowLancher.LaunchProcessAndReadStdOutputUI(arguments);
                }
                else
                {
                    arguments.ExePath = Path.Combine(Environment.SystemDirectory, "cmd.exe");
                    arguments.Arguments = $" /s /c \"\"{driverPath}\"\"";
                    result = serviceWindowLancher.LaunchProcessAndReadStdOutputUI(arguments);
                }
                // result is only logged; success or failure of the launch is not checked, and the
                // caller receives the exit code regardless.
                _Logger.Info($"Installing file : {fileLocation} with result {result} and errorCode: {arguments.ErrorCode}");
            }
            catch (Exception ex)
            {
                _Logger.Error("An exception occured while installing file : " + ex.Message);
                throw;
            }
            return arguments.ExitCode;
        }

        /// <summary>
        /// Turns dependency GUIDs into release ids by walking the package list once and keeping
        /// each package whose Identifier is among them. Results follow package order, and GUIDs
        /// without a matching package are dropped. For example, dependencies {A, B} with only A's
        /// package present give A's release id alone.
        /// </summary>
        private List<string> GetDependencyDriverIds(List<Guid> dependencies, List<TorritixUpdatePackageInfo> torritixUpdatePackages)
        {
            List<string> result = new List<string>();
            torritixUpdatePackages.ForEach(update =>
            {
                if (dependencies.Any(id => id == update.Identifier) == true)
                {
                    result.Add(update.ReleaseId);
                }
            });

            return result;
        }

        /// <summary>
        /// A null dependency gives null. Each of RequiredBy, Requires and Roots is translated only
        /// when it is non-empty, so a null or empty list leaves that property at its default.
        /// </summary>
        private eSupport.Common.Client.Drivers.Models.DriverDependency GetDriverDependencies(Torritix.Obviria.Update.UpdateDependency dependency, List<TorritixUpdatePackageInfo> torritixUpdatePackages)
        {
            if (dependency == null) return null;

            else
            {
                eSupport.Common.Client.Drivers.Models.DriverDependency driverDependency = new eSupport.Common.Client.Drivers.Models.DriverDependency();
                if (dependency.RequiredBy != null && dependency.RequiredBy.Count > 0)
                {
                    driverDependency.RequiredBy = GetDependencyDriverIds(dependency.RequiredBy, torritixUpdatePackages);
                }

                if (dependency.Requires != null && dependency.Requires.Count > 0)
                {
                    driverDependency.Requires = GetDependencyDriverIds(dependency.Requires, torritixUpdatePackages);
                }

                if (dependency.Roots != null && dependency.Roots.Count > 0)
                {
                    driverDependency.Roots = GetDependencyDriverIds(dependency.Roots, torritixUpdatePackages);
                }

                return driverDependency;
            }
        }

        /// <summary>
        /// Selects the persisted last-scan drivers for the source whose DriverId appears in the
        /// request. Each one is then stamped with the fileUniqueId of the first request entry that
        /// has the same id.
        /// </summary>
        private List<DriverDetails> GetDriverDetails(string files, string source)
        {
            var driverList = JsonConvert.DeserializeObject<List<DriverInputFiles>>(files);
            // Repeated driver ids in the request add no extra rows, so the result can be shorter
            // than the request. The progress and download callers treat that as a mismatch and
            // fall back to DnD.
            var driverDetails = DataAccess.GetLastScanAllDriverDetails(source).Where(x => driverList.Any(a => a.driverId == x.DriverId)).ToList();
            driverDetails.ForEach(x => x.FileUniqueId = driverList.Where(y => y.driverId == x.DriverId).Select(m => m.fileUniqueId).FirstOrDefault().ToString());
            return driverDetails;
        }

        /// <summary>
        /// Builds a progress response holding one file entry whose only set field is an Error
        /// status, serialized as a JSON string in data. It clears the shared exception flag so the
        /// error is reported only once.
        /// </summary>
        private ServiceResponse CreateErrorResponse()
         {
            var response = ResponseMethods.GetServiceResponse();
            dlmResponse driverInstallationProgress = new dlmResponse();
            List<FileProgress> fileProgress = new List<FileProgress>();
            FileProgress file_progress = new FileProgress();
            file_progress.Status = EDriverInstallationStatus.Error.ToString();

            fileProgress.Add(file_progress);

            driverInstallationProgress.FileProgress = fileProgress;

            response.data = JsonConvert.SerializeObject(driverInstallationProgress);

            isExceptionOccured = false;
            return response;
        }



        /// <summary>
        /// Filters the scan results based on component type and is inventory component
        /// </summary>
        private List<TorritixUpdatePackageInfo> FilterScanResults(ApplicableUpdatesData applicableUpdatesData)
        {
            // Keeps only inventory components whose type is BIOS, driver or firmware, or whose
            // uppercased type value is APAC; everything else is discarded. For example, a driver
            // package not flagged as an inventory component is dropped.
            return applicableUpdatesData.PdkUpdates.Where(x => (x.IsInventoryComponent == true && (x.ComponentType.Value == ComponentType.Bios.Value ||
                                                                            x.ComponentType.Value == ComponentType.Driver.Value || 
                                                                            x.ComponentType.Value == ComponentType.Firmware.Value ||
                                                                            x.ComponentType.Value.ToString().ToUpper() == "APAC"))).ToList();
        }

        #endregion
    }
}
