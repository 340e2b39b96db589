/*
 * Coordinates diagnostic scans through an ordered list of scan factories held in ScanFactoryList,
 * where entry 0 is treated as the running factory and supplies LaunchContext, CurrentFactoryType,
 * RunningScanFactory, TriggerScanInfo and the request model. StartAndRunScanFactory first deals
 * with any scan already running, either leaving it alone or cancelling it and waiting. It then
 * fills the list with one or more factories for the requested type and starts the current one.
 * ResumeScan advances the running factory or, in run-all mode, drops a finished factory and starts
 * the next. Completion is reported through the shared ScanningInfo.BaseInfo object: setting
 * FactoryExecutionCompleted raises PropertyChanged, and BaseInfo_PropertyChanged then sends the
 * final UI messages and resets the shared state and wait handles.
 */
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.SupportAssistAgentCore;
using Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ErrorCodeHandler;
using Torritix.Services.SupportAssist.SupportAssistHandlers.Models;
using Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.Info;
using Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.ScanManager;
using Torritix.Services.SupportAssist.SupportAssistUtilities;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Unity;
using System;
using System.Threading;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.ComponentModel;
using Torritix.Services.SupportAssist.Diagnostics.ScanFramework;
using LaunchContext = Torritix.Services.SupportAssist.UtilityFiles.LaunchContext;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController
{
    /// <summary>
    /// Unity fills the [Dependency] properties after the constructor has run, so the constructor
    /// cannot use them; it resolves its other collaborators directly from UnityResolver.Container
    /// instead.
    /// </summary>
    public class DiagnosticsManager : IDiagnosticsManager
    {
        /// <summary>
        /// Logger
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(DiagnosticsManager));

        /// <summary>
        /// close timeout for auto cancel scan
        /// </summary>
        const int _CancelTimeout = 2;

        /// <summary>
        /// Workflow engine instance
        /// </summary>
        [Unity.Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        /// <summary>
        /// Scan controller instance
        /// </summary>
        [Unity.Dependency]
        public IScanFactoryInfoList ScanFactoryList { get; set; }

        /// <summary>
        /// Data access layer instance
        /// </summary>
        [Unity.Dependency]
        public Torritix.Services.SupportAssist.DataAccessLayer.IDataAccess DataAccess { get; set; }
        
        /// <summary>
        /// Handler helper instance
        /// </summary>
        [Dependency]
        public IHandlerHelper HandlerHelper { get; set; }

        /// <summary>
        /// Message Tracker instance
        /// </summary>
        [Dependency]
        public IMessageTracker MessageTracker { get; set; }
        
        /// <summary>
        /// Scanning Information
        /// </summary>
        public IScanFlowInformation ScanningInfo { get; set; }

        /// <summary>
        /// Manager to handle PCDR enumeration events
        /// </summary>
        public IPcDrConnectionManager PcDrConnManager { get; set; }

        /// <summary>
        /// Notification helper instance
        /// </summary>
        public INotificationHelper PcDrNotificationHelper { get; set; }

        /// <summary>
        /// Feature mapping helper insrance
        /// </summary>
        public IFeatureMappingHelper FeatureMappingsHelper { get; set; }

        /// <summary>
        /// App error handler 
        /// </summary>
        public IApplicationErrorHandler AppErrorHandler { get; set; }

        /// <summary>
        /// Launch point identifier for scan
        /// </summary>
        public LaunchContext LaunchContext
        {
            get
            {
                // Unknown means no factory is queued. StartAndRunScanFactory relies on this to
                // decide whether a scan is already running.
                return (ScanFactoryList.List.Count <= 0) ? LaunchContext.Unknown : ScanFactoryList.List[0].ScanFactory.ScanLaunchContext;
            }
        }

        /// <summary>
        /// Current factory type which is started before
        /// </summary>
        public ScanFactoryType CurrentFactoryType
        {
            get
            {
                // Yields None when the list is empty. ResumeScan and SetPupFixValidStatus both
                // treat None as having no running factory.
                return (ScanFactoryList.List.Count <= 0) ? ScanFactoryType.None : ScanFactoryList.List[0].ScanFactory.FactoryName;
            }
        }

        /// <summary>
        /// DiagnosticFlowType 
        /// </summary>
        public DiagnosticFlowType CurrentScanFlowType
        {
            get
            {
                // Comes from the trigger information of entry 0, not from the factory itself, so
                // it describes the request that started the current factory.
                return (ScanFactoryList.List.Count <= 0) ? DiagnosticFlowType.None : ScanFactoryList.List[0].TriggerScanInfo.DiagnosticFlowType;
            }
        }

        /// <summary>
        /// IScanFactory 
        /// </summary>
        public IScanFactory RunningScanFactory
        {
            get
            {
                // Null when no factory is queued. Callers use ?. or IsFactoryExecutionCompleted,
                // which treats null as finished.
                return (ScanFactoryList.List.Count <= 0) ? null : ScanFactoryList.List[0].ScanFactory;
            }
        }

        /// <summary>
        /// Request model
        /// </summary>
        public BaseModel RequestedModelFromHandler
        {
            get
            {
                // Reads the request that triggered entry 0. It becomes null once the list is
                // cleared by any of the reset paths.
                return (ScanFactoryList.List.Count <= 0) ? null : ScanFactoryList.List[0].TriggerScanInfo.CurrentProcessingRequest;
            }
        }

        /// <summary>
        /// Scan Informqation
        /// </summary>
        public DiagnosticScanInformation TriggerScanInfo
        {
            get
            {
                // BaseInfo_PropertyChanged reads this before flushing state, because the flush
                // clears the list and this property then returns null.
                return (ScanFactoryList.List.Count <= 0) ? null : ScanFactoryList.List[0].TriggerScanInfo;
            }
        }

        /// <summary>
        /// UiLaunchTimeStampViewer instance
        /// </summary>
        public UILaunchingTimeViewer UiLaunchTimeStampViewer { get; private set; } = new UILaunchingTimeViewer();

        /// <summary>
        /// Lock synchronization object
        /// </summary>
        private Object _syncObject = new Object();
        
        /// <summary>
        /// Constructor
        /// </summary>
        public DiagnosticsManager()
        {
            // The handler is attached only if BaseInfo already exists at construction. If BaseInfo
            // is null here, this instance never reacts to its completion or error notifications.
            ScanningInfo = UnityResolver.Container.Resolve<IScanFlowInformation>();
            if (ScanningInfo.BaseInfo != null)
            {
                ScanningInfo.BaseInfo.PropertyChanged += BaseInfo_PropertyChanged;
            }

            PcDrConnManager = UnityResolver.Container.Resolve<IPcDrConnectionManager>();
            PcDrNotificationHelper = UnityResolver.Container.Resolve<INotificationHelper>();
            FeatureMappingsHelper = UnityResolver.Container.Resolve<IFeatureMappingHelper>();
            AppErrorHandler = UnityResolver.Container.Resolve<IApplicationErrorHandler>();
            // Gives the error handler a back-reference to this manager, so it can call into it
            // when an application error is handled.
            AppErrorHandler.DiagsManager = this;
        }

        /// <summary>
        /// Starts the scan factory
        /// </summary>
        /// <param name="scanFactoryType">Type of scan factory to execute</param>
        /// <param name="newLaunchContext">New LaunchContext Id for scan</param>
        /// <param name="triggerScanInformation">Scan Information</param>
        public void StartAndRunScanFactory(ScanFactoryType scanFactoryType, LaunchContext newLaunchContext, DiagnosticScanInformation triggerScanInformation)
        {
            // Syncs the UI launch time stamp with the previous UI instance.
            if (newLaunchContext == LaunchContext.ESupportTriggeredFromUI || newLaunchContext == LaunchContext.UserTriggeredFromUI)
            {
                // Runs for both UI launch contexts before any running scan is examined, so the
                // time stamp is synced even when the request is later dropped.
                UiLaunchTimeStampViewer.SyncUiLaunchTimeStampWithPreviousUiInstance();
            }

            // A scan counts as running whenever entry 0 exists. For an AlertToast request,
            // ProcessDdvAlertFlow starts the DDV flow only if the running scan was itself launched
            // from AlertToast. The method then returns without cancelling anything or starting a
            // new factory, so the new request is dropped.
            if (LaunchContext != LaunchContext.Unknown)
            {
                Logger.Info("Currently scan running for: " + this.CurrentFactoryType.ToString() + " with LaunchContext: " + this.LaunchContext.ToString());
                bool processComplete = false;
                switch (newLaunchContext)
                {
                    case LaunchContext.AlertToast:
                        ProcessDdvAlertFlow();
                        processComplete = true;
                        break;
                    default:
                        // For every other launch context, the enumeration callback is cleared and
                        // the running scan is cancelled synchronously. That call can block for up
                        // to two minutes. Its result is only logged, and the new factory is set up
                        // either way.
                        PcDrConnManager.CallBackModel = null;
                        Logger.Info("Enumeration callback set to null, before cancelling current scan");
                        ProcessDdvAlertFlow();
                        // On success the completion handler has already flushed the list, and on
                        // timeout or error CancelCurrentRunningScan flushes it itself. In both
                        // cases the list is empty before InitializeScanFactory runs.
                        bool status = this.CancelCurrentRunningScan();
                        Logger.Info("Current running scan status: " + status.ToString());
                        break;
                }

                if (processComplete)
                {
                    return;
                }
            }

            // Initializes new scan factory according to given scan launch type
            InitializeScanFactory(scanFactoryType, newLaunchContext, triggerScanInformation);

            // starts new scan factory flow
            RunScanFactory();
        }

        /// <summary>
        /// Resume execution of a flow steps for factory
        /// </summary>
        public void ResumeScan()
        {
            // None means the factory list is empty, so there is nothing to resume.
            if (CurrentFactoryType == ScanFactoryType.None)
            {
                Logger.Info("No factory set to resume the scan");
                return;
            }

            int factoryCount = ScanFactoryList.List.Count();
            // Run-all mode with a finished current factory. If it is the only factory left,
            // setting FactoryExecutionCompleted raises the completion handling. Otherwise it is
            // removed so the next entry becomes current. Example: with [Driver, Hardware, Clean]
            // and Driver having no next step, Driver is removed and Hardware is started by
            // RunScanFactory.
            if (ScanningInfo.BaseInfo.IsRunAllTrigger && factoryCount > 0 && IsFactoryExecutionCompleted(RunningScanFactory))
            {
                if (factoryCount == 1)
                {
                    ScanningInfo.BaseInfo.FactoryExecutionCompleted = true;                
                    return;
                }
                else
                {
                    ScanFactoryList.List.RemoveAt(0);
                    // The finished factory has already been removed at this point, so a
                    // cancellation ends the whole run-all sequence instead of starting the next
                    // factory.
                    if (ScanningInfo.BaseInfo.IsCancelClicked)
                    {
                        ScanningInfo.BaseInfo.FactoryExecutionCompleted = true;
                        return;
                    }
                    RunScanFactory();
                }
            }
            else
            {
                // Outside the run-all hand-over, a cancellation marks execution completed instead
                // of running further steps. A factory that still has steps is resumed where it
                // stopped.
                if (ScanningInfo.BaseInfo.IsCancelClicked)
                {
                    ScanningInfo.BaseInfo.FactoryExecutionCompleted = true;
                    return;
                }

                Logger.Info("Resuming the scan for: " + this.CurrentFactoryType.ToString());
                RunningScanFactory?.ResumeExecution();
            }
        }
                
        /// <summary>
        /// Flush all the scan related data when UI is ready to close.
        /// </summary>
        public void FlushScanDataOnCloseUI()
        {
            // Notifications stay off while the reset helpers change BaseInfo, and are switched
            // back on at the end. The two resets run first, then enumeration data, registered
            // messages and the session are renewed.
            ScanningInfo.BaseInfo.NotifyPropertyChnaged = false;
            ResetScanningInfoState();
            ResetScanDataRelatedToFactoryCompleted();

            // Flush all enumeration data
            PcDrConnManager.FlushEnumerationData();

            // Unregister all messages and open a new session
            MessageTracker.UnregisterAll();

            // The PCDR connection manager is marked closed, and a fresh workflow session is
            // created for the next UI instance.
            PcDrConnManager.SessionClosed = true;
            WorkflowEngineManager.SessionManager.CreateSession();

            // reset DD flow flag
            ApplicationConstant.IsESupportFlow = false;

            // Reset all ui running status
            ScanningInfo.BaseInfo.IsUITerminating = false;
            ScanningInfo.BaseInfo.NotifyPropertyChnaged = true;
        }

        /// <summary>
        /// Sends the ui update message to redirect to Error Page
        /// </summary>
        public void RedirectToErrorPage()
        {
            // Cancel the current executing scan, SRE error exception
            ScanningInfo.BaseInfo.IsCancelClicked = true;

            // Because IsCancelClicked is already true, ResumeScan takes a cancel branch that sets
            // FactoryExecutionCompleted rather than running more steps. That triggers completion
            // handling before the redirect is sent. If no factory is queued, ResumeScan returns at
            // once and IsCancelClicked stays set.
            this.ResumeScan();

            Logger.Error("Error occured, Redirecting to Error page");
            // The error page message goes out only if HandlerUtility finds the UI open.
            HandlerUtility.CheckUIOpenAndSendResponse(SREMessageProducer.GetUnexpectedScanErrorMessage("UIInstance", "Redirect", ""));    
        }

        /// <summary>
        /// Terminate PCDR connection on Technician initiated scan error
        /// </summary>
        public void TerminatePcDrSessionOnError()
        {
            Logger.Info("Hardware scan error: Terminating the PcDr session.");
            // The signature is captured before termination, so the final debug line can show the
            // old and the new PCDR session signatures side by side.
            string prevSeesionSignature = WorkflowEngineManager.SessionManager.GetSessionSignature(ClientSource.PCDR);

            // Order matters here: the PCDR session is terminated first, then the TechDirect error
            // is recorded and its failure callback fired, then enumeration data and job ids are
            // dropped.
            WorkflowEngineManager.SessionManager.TerminateSession(ClientSource.PCDR);
            HandlerUtility.SetTechDirectScanErrorAndTriggerFailureCallBack(ScanErrorTypes.Unexpected, "Error occurred while running TD scan");
            PcDrConnManager.FlushEnumerationData();

            // Flushes the last hardware scan completed job id details, before closing the app.
            ScanningInfo.BaseInfo.ScanningJobIdInformation.Clear();
            Logger.Debug($"Previos session signature: {prevSeesionSignature}, new session signature: {WorkflowEngineManager.SessionManager.GetSessionSignature(ClientSource.PCDR)}");
        }

        /// <summary>
        /// Sets the status for next flow step as completed 
        /// </summary>
        public void SkipNextStepFromFactory()
        {
            // Does nothing when no factory is current or the current factory has no pending step.
            // Only the single next step is marked Completed; later steps are unaffected.
            IScanFactoryInfo factroyInfo = ScanFactoryList.GetCurrentScanFactoryInfo();
            if (factroyInfo == null)
            {
                return;
            }

            IFlowRunner nextFlowStepToSkip = factroyInfo.ScanFactory.GetNextFlowStep;
            if (nextFlowStepToSkip == null)
            {
                return;
            }

            nextFlowStepToSkip.FlowStatus = FlowExecutionStatus.Completed;
        }

        /// <summary>
        /// Sends the scan completed message to UI, and redirects to manual page
        /// </summary>
        private void SendFinalMessageToUI(bool isRunAll)
        {
            try
            {
                Logger.Info("Sending initExtension Message");
                // Falls back to TitleCode 2 with IsTitleBringsToNormal true. This matches the
                // default in GetFlowStatusFromOptimizationResult, which returns null only when it
                // throws.
                AlertFlowStatus alertFlowStatus = GetFlowStatusFromOptimizationResult();
                if (alertFlowStatus == null)
                {
                    alertFlowStatus = new AlertFlowStatus
                    {
                        TitleCode = 2,
                        IsTitleBringsToNormal = true
                    };
                }
                Logger.Info("alertFlowStatus" + alertFlowStatus.IsTitleBringsToNormal + " " + alertFlowStatus.TitleCode + " " + alertFlowStatus.ToString());
                // Exceptions are logged and not rethrown, so the caller in
                // BaseInfo_PropertyChanged always continues to flush the factory state.
                WorkflowEngineManager.SendResponse(GetInitExtensionMessage(alertFlowStatus, isRunAll));

                Logger.Info("InitExtension Sent");
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while sending init extension message : " + ex.Message);
            }
        }

        /// <summary>
        /// Redirect SA to UI init extension page
        /// </summary>
        /// <returns></returns>
        public BaseModel GetInitExtensionMessage(AlertFlowStatus alertFlowStatus, bool isRunAll)
        {
            try
            {
                // The init model starts with an empty message dictionary, which
                // HandlerUtility.ConstructInitExtensionMessage fills from the alert status and the
                // run-all flag.
                BaseModel initModel = new BaseModel
                {
                    MessageHeader = new MessageHeader
                    {
                        Message = new Dictionary<string, object>()
                    }
                };

                initModel = HandlerUtility.ConstructInitExtensionMessage(initModel, alertFlowStatus, isRunAll);


                // The outer model is a HardwareRedirectionHandler command from the agent core to
                // the UI, signed with the core's current session signature.
                BaseModel baseModel = new BaseModel();
                baseModel.MetaData = new MetaData
                {
                    MessageType = MessageType.Command,
                    Target = ClientSource.UI,
                    Source = ClientSource.SupportAssistAgentCore,
                    Version = "1.0.0",
                    AckRequired = false,
                    SessionSignature = WorkflowEngineManager.SessionManager.GetSessionSignature(ClientSource.SupportAssistAgentCore)
                };
                baseModel.MessageHeader = new MessageHeader
                {
                    Command = CommandTable.HardwareRedirectionHandler.Command,
                    MessageID = CommandTable.HardwareRedirectionHandler.MessageID,
                    Status = true,
                    Message = new Dictionary<string, object>()
                };
                // The UI is sent to the Home page, with the init extension data nested under the
                // Data key.
                baseModel.MessageHeader.Message.Add(ERedirectToPage.Page.ToString(), "Home");

                // Feature mappings are updated on the init model before its message dictionary is
                // attached, so the Data entry holds the dictionary as it stands after the update.
                FeatureMappingsHelper.UpdateFeatureMappingInfo(initModel, FeaturePage.Init);
                baseModel.MessageHeader.Message.Add(ERedirectToPage.Data.ToString(), initModel.MessageHeader.Message);

                return baseModel;
            }
            catch (Exception ex)
            {
                // On any exception this logs at Info level and the method returns null.
                Logger.Info("Error occured while constructing init extension message : " + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Set Current Factory Flows as completed
        /// </summary>
        public void SetCurrentFactoryCompleted()
        {
            Logger.Info("Setting current factory to completed on Error request");
            // Only entry 0 is affected, and an empty list leaves nothing to mark.
            if (ScanFactoryList.List.Count > 0)
            {
                var factory = ScanFactoryList.List[0].ScanFactory;

                // The root is marked first, then each remaining step in turn until GetNextFlowStep
                // returns null.
                ScanFactoryList.List[0].ScanFactory.Root.FlowStatus = FlowExecutionStatus.Completed;

                while (factory.GetNextFlowStep != null)
                {
                    // This relies on GetNextFlowStep moving past Completed steps.
                    factory.GetNextFlowStep.FlowStatus = FlowExecutionStatus.Completed;
                }
            }
        }

        /// <summary>
        /// Updates the time stamp to identify whether the UI instance might be initiated or not.
        /// </summary>
        public void UpdateUiLaunchingTime()
        {
            // Only this method takes _syncObject in this class, so the lock serialises writes of
            // the launch time coming from different threads.
            lock (_syncObject)
            {
                UiLaunchTimeStampViewer.CurrentUILaunchTime = DateTime.Now;
            }
        }

        /// <summary>
        /// Resets the LastAbruptlyTerminatedScanFactoryType 
        /// </summary>
        public void ResetAbruptlyTerminatedScanFactoryType()
        {
            // Records the current factory type, or None when no factory is queued, as the last
            // abruptly terminated type. It does not clear the value.
            this.UiLaunchTimeStampViewer.LastAbruptlyTerminatedScanFactoryType = this.CurrentFactoryType;
        }

        /// <summary>
        /// Flushes the current Scan factory applicaiton states
        /// </summary>
        private void FlushCurrentScanFactoryState()
        {
            // Same state reset as on UI close, with notifications paused. It does not touch the
            // scanning ID, tile counters, enumeration data, message registrations or the session,
            // which only FlushScanDataOnCloseUI resets.
            ScanningInfo.BaseInfo.NotifyPropertyChnaged = false;
            this.ResetScanningInfoState();
            ScanningInfo.BaseInfo.NotifyPropertyChnaged = true;
        }

        /// <summary>
        /// Reset all scan related information
        /// </summary>
        private void ResetScanningInfoState()
        {
            Logger.Info("Flushing scan data");

            // Clearing the list first makes every property based on entry 0 return its empty
            // default (Unknown, None or null) for the rest of this reset.
            ScanFactoryList.List.Clear();
            ApplicationConfiguration.AppSettings.IsSRERunning = false;
            SetPupFixValidStatus();
            // The SRE running flag is cleared in memory, and ShouldLaunchSRE is persisted as
            // "FALSE" through the data access layer.
            DataAccess.SaveAppSettingValue(EAppSetting.ShouldLaunchSRE, "FALSE", false);

            // Flush scanning info
            ScanningInfo.BaseInfo.IsRunAllTrigger = false;
            ScanningInfo.BaseInfo.IsCancelClicked = false;
            ScanningInfo.BaseInfo.Command = string.Empty;
            ScanningInfo.BaseInfo.DIYHandlerName = string.Empty;
            ScanningInfo.BaseInfo.MessageID = string.Empty;
            ScanningInfo.BaseInfo.FactoryExecutionCompleted = false;
            ScanningInfo.BaseInfo.ScanningJobIdInformation.Clear();
            ScanningInfo.BaseInfo.IndividualScanType = null;
            ScanningInfo.BaseInfo.ResultKeyList = null;
            ScanningInfo.BaseInfo.DiagLog = null;

            PcDrConnManager.CallBackModel = null;
            ScanningInfo.BaseInfo.TechDirectCaseDetails = null;
            ScanningInfo.BaseInfo.IsTechDirectScanInProgress = false;
            ScanningInfo.BaseInfo.TechDirectScanErrorOccurred = false;
            ScanningInfo.BaseInfo.ScanErrorDetails = null;
            // Clearing the schedule flags means a later ScheduleScan request adds no factories
            // unless something sets these flags again.
            ApplicationConstant.DriverDownloadScheduleScanStatus = false;
            ApplicationConstant.HardwareScheduleScanStatus = false;
            ApplicationConstant.SoftwareOptScheduleScanStatus = false;
            ApplicationConstant.IsScheduleScanTriggered = false;
            ScanningInfo.BaseInfo.OptimizationResults = null;
            // Disposes the PCDR connection and enumeration wait handles and replaces them with
            // fresh unsignaled ones.
            this.InitializeAllAutoResetEvent();
        }

        /// <summary>
        /// Flush all scan resources like Id and DKNum...
        /// </summary>
        private void ResetScanDataRelatedToFactoryCompleted()
        {
            // Runs only on the UI-close path. It resets per-session identifiers, handles and the
            // tile counters that RunScanFactory uses for schedule-scan progress.
            ScanningInfo.BaseInfo.IsScheduleScanTriggerFromManualCase = false;
            ScanningInfo.BaseInfo.CurrentScanningID = null;
            ScanningInfo.BaseInfo.CancelTriggerPoint = CancelTriggerPoint.NotSet;
            ScanningInfo.BaseInfo.PID = string.Empty;
            ScanningInfo.BaseInfo.ParentWindowHandle = string.Empty;
            ScanningInfo.BaseInfo.ResultKeyList = null;
            ScanningInfo.BaseInfo.ESupportCancelCompleteModel = null;
            ScanningInfo.BaseInfo.RetryUILaunch = 0;
            ScanningInfo.BaseInfo.TotalTileCount = 0;
            ScanningInfo.BaseInfo.CurrentTile = 0;
        }

        /// <summary>
        /// Cleanup and initialize all event global variables
        /// </summary>
        private void InitializeAllAutoResetEvent()
        {
            Logger.Info("Diagnostics manager auto reset event initialized");
            // Each old handle is closed before its replacement is stored. The new handles start
            // unsignaled because they are created with false.
            this.InitializeAutoResetEvent(ScanningInfo.BaseInfo.PcDrConnectionAutoResetEvent);
            ScanningInfo.BaseInfo.PcDrConnectionAutoResetEvent = new AutoResetEvent(false);

            this.InitializeAutoResetEvent(ScanningInfo.BaseInfo.EnumerationHandlerAutoResetEvent);
            ScanningInfo.BaseInfo.EnumerationHandlerAutoResetEvent = new AutoResetEvent(false);
        }

        /// <summary>
        /// Process DDV alert flow
        /// </summary>
        private void ProcessDdvAlertFlow()
        {
            // Checks the context of the scan already running, not the newly requested one. The DDV
            // flow runs on a thread-pool task that is not awaited, so this method returns at once
            // and any exception stays on the task.
            if (LaunchContext == LaunchContext.AlertToast)
            {
                Task.Factory.StartNew(() =>
                {
                    ISupportAssistAlertProcessor supportAssistAlertProcessor = UnityResolver.Container.Resolve<ISupportAssistAlertProcessor>();
                    supportAssistAlertProcessor.ProceedDdvFlow(null, "");
                });
            }
        }

        /// <summary>
        /// Cancel the current running scan
        /// </summary>
        private bool CancelCurrentRunningScan()
        {
            bool isCancelCompleted = false;
            try
            {
                Logger.Info("Cancelling the current hidden scan, to start a new User initiated scan.");
                // The Auto trigger point tells the completion handler to signal
                // AutoCancelScanCompleted after it flushes. The event is reset before the cancel
                // message is sent, so an earlier signal cannot satisfy this wait.
                ScanningInfo.BaseInfo.CancelTriggerPoint = CancelTriggerPoint.Auto;
                ScanningInfo.BaseInfo.AutoCancelScanCompleted.Reset();


                // send cancel message, to cancel current scan
                BaseModel cancelBaseModel = SREMessageProducer.GetDefaultModel(CommandTable.SoftwareScanCancelScan.MessageID, CommandTable.SoftwareScanCancelScan.Command);
                // Executed through the workflow engine as a SoftwareScanCancelScan request, just
                // as any other incoming command would be.
                WorkflowEngineManager.Execute(cancelBaseModel);

                // wait for cancel scan to background running scan
                bool isCancelCompletedfrBackgroundScan = ScanningInfo.BaseInfo.AutoCancelScanCompleted.WaitOne(new TimeSpan(0, _CancelTimeout, 0));

                Logger.Info("Cancel scan wait completed. with auto reset event value: " + isCancelCompletedfrBackgroundScan.ToString());

                isCancelCompleted = isCancelCompletedfrBackgroundScan;

            }
            catch (Exception ex)
            {
                Logger.Error("Error occured while cancelling background scan. Details: " + ex.Message);
                isCancelCompleted = false;                
            }
            finally
            {
                // Always runs. The trigger point is restored, and on timeout or exception the
                // state is flushed here, because the completion handler did not do it. The event
                // is then disposed and replaced with a new unsignaled one.
                ScanningInfo.BaseInfo.CancelTriggerPoint = CancelTriggerPoint.NotSet;
                if (!isCancelCompleted)
                {
                    this.FlushCurrentScanFactoryState();
                }
                this.InitializeAutoResetEvent(ScanningInfo.BaseInfo.AutoCancelScanCompleted);
                ScanningInfo.BaseInfo.AutoCancelScanCompleted = new AutoResetEvent(false);
            }

            return isCancelCompleted;
        }

        /// <summary>
        /// Safely closes and disposes the Auto Reset event given as input param
        /// </summary>
        /// <param name="autoResetEvent">AutoResetEvent instance to dispose.</param>
        private void InitializeAutoResetEvent(AutoResetEvent autoResetEvent)
        {
            // Closes and disposes the given handle, skipping it when it is null or its
            // SafeWaitHandle is invalid. Callers replace the reference right afterwards.
            if (autoResetEvent != null && autoResetEvent.SafeWaitHandle.IsInvalid == false)
            {
                autoResetEvent.Close();
                autoResetEvent.Dispose();
            }
        }

        /// <summary>
        /// Sets the condition to show PUP fix success message in manual page. Only when we run pup after successful driver fix. Fix to show pup success after acknowledge pup from run all
        /// </summary>
        private void SetPupFixValidStatus()
        {
            // Decision table: SecurityFactory sets the flag to true; DriverAndDownload and
            // HardwareTest keep its current value; any other factory type sets it to false; no
            // factory leaves it unchanged. Example: if the flag is true and CleanFilesFactory is
            // current, it becomes false.
            if (CurrentFactoryType != ScanFactoryType.None)
            {
                if (CurrentFactoryType == ScanFactoryType.SecurityFactory || (CurrentFactoryType == ScanFactoryType.DriverAndDownloadFactory && ScanningInfo.BaseInfo.IsPupFixValid) ||
                    (CurrentFactoryType == ScanFactoryType.HardwareTestFactory && ScanningInfo.BaseInfo.IsPupFixValid))
                {
                    ScanningInfo.BaseInfo.IsPupFixValid = true;
                }
                else
                {
                    ScanningInfo.BaseInfo.IsPupFixValid = false;
                }
                Logger.Debug("Current running factory is " + CurrentFactoryType.ToString() + " and Pup fix status is " + ScanningInfo.BaseInfo.IsPupFixValid.ToString());
            }
        }

        /// <summary>
        /// Initialize the ScanFactory
        /// </summary>
        /// <param name="scanFactoryType">Trigger factory</param>
        /// <param name="launchPoint">Id of current scan flow</param>
        /// <param name="triggerScanInformation">Trigger scan information</param>
        private void InitializeScanFactory(ScanFactoryType scanFactoryType, LaunchContext launchPoint, DiagnosticScanInformation triggerScanInformation)
        {
            // Run-all mode is off by default and switched on only by RunAll, or by ScheduleScan
            // when the schedule preference allows it. Each factory instance is resolved separately
            // from the container, then registered and initialised by UpdateFactory.
            ScanningInfo.BaseInfo.IsRunAllTrigger = false;
            IScanFactory scanfactory;

            switch (scanFactoryType)
            {
                // PCDR enumeration and each single-scan type yield exactly one factory. Types not
                // listed here add nothing, so RunScanFactory later finds an empty list and only
                // logs it.
                case ScanFactoryType.PcDrEnemuration:
                    scanfactory = UnityResolver.Container.Resolve<IScanFactory>();
                    UpdateFactory(scanfactory, scanFactoryType, launchPoint, triggerScanInformation);
                    break;
                case ScanFactoryType.SecurityFactory:
                case ScanFactoryType.DriverAndDownloadFactory:
                case ScanFactoryType.HardwareTestFactory:
                case ScanFactoryType.CleanFilesFactory:
                case ScanFactoryType.TunePerformanceFactory:
                case ScanFactoryType.OptimizeNetworkFactory:
                case ScanFactoryType.DIYTroubleShootFactory:
                case ScanFactoryType.TechDirectHardwareTestFactory:
                case ScanFactoryType.TechDirectCleanFilesFactory:
                case ScanFactoryType.TechDirectTunePerformanceFactory:
                case ScanFactoryType.TechDirectOptimizeNetworkFactory:
                case ScanFactoryType.TechDirectAntiVirusCommandScanFactory:
                case ScanFactoryType.TechDirectSpywareCommandScanFactory:
                case ScanFactoryType.TechDirectDriverScanFactory:
                case ScanFactoryType.TechDirectDriverFixFactory:
                    scanfactory = UnityResolver.Container.Resolve<IScanFactory>();
                    UpdateFactory(scanfactory, scanFactoryType, launchPoint, triggerScanInformation);
                    break;
                case ScanFactoryType.RunAll:
                    ScanningInfo.BaseInfo.IsRunAllTrigger = true;
                    // RunAll adds factories in this order: driver download, hardware, clean files,
                    // tune performance, optimise network, antivirus. The hardware factory is
                    // always added; each of the others is gated by its preference for this launch
                    // point. Example: if every preference is off, only the hardware factory is
                    // queued.
                    if (HandlerHelper.CanAddFactory(EPreference.RunAllDriverDownload, launchPoint))
                    {
                        scanfactory = UnityResolver.Container.Resolve<IScanFactory>();
                        this.UpdateFactory(scanfactory, ScanFactoryType.DriverAndDownloadFactory, launchPoint, triggerScanInformation);
                    }
                    scanfactory = UnityResolver.Container.Resolve<IScanFactory>();
                    UpdateFactory(scanfactory, ScanFactoryType.HardwareTestFactory, launchPoint, triggerScanInformation);

                    if (HandlerHelper.CanAddFactory(EPreference.RunAllCleanFiles, launchPoint))
                    {
                        scanfactory = UnityResolver.Container.Resolve<IScanFactory>();
                        this.UpdateFactory(scanfactory, ScanFactoryType.CleanFilesFactory, launchPoint, triggerScanInformation);
                    }

                    if (HandlerHelper.CanAddFactory(EPreference.RunAllTunePerformance, launchPoint))
                    {
                        scanfactory = UnityResolver.Container.Resolve<IScanFactory>();
                        this.UpdateFactory(scanfactory, ScanFactoryType.TunePerformanceFactory, launchPoint, triggerScanInformation);
                    }

                    if (HandlerHelper.CanAddFactory(EPreference.RunAllOptimizeNetwork, launchPoint))
                    {
                        scanfactory = UnityResolver.Container.Resolve<IScanFactory>();
                        this.UpdateFactory(scanfactory, ScanFactoryType.OptimizeNetworkFactory, launchPoint, triggerScanInformation);
                    }

                    if (HandlerHelper.CanAddFactory(EPreference.RunAllAntiVirus, launchPoint))
                    {
                        scanfactory = UnityResolver.Container.Resolve<IScanFactory>();
                        this.UpdateFactory(scanfactory, ScanFactoryType.SecurityFactory, launchPoint, triggerScanInformation);
                    }
                    break;
                case ScanFactoryType.ScheduleScan:
                    // If the schedule preference is not allowed, no factory is added and run-all
                    // mode stays off.
                    if (HandlerHelper.CanAddFactory(EPreference.Schedule, launchPoint))
                    {
                        ScanningInfo.BaseInfo.IsRunAllTrigger = true;
                        // When DataAccess.IsWin10S is true, the driver download and software
                        // optimisation factories are skipped, and only the hardware factory can be
                        // scheduled.
                        var isEncode = DataAccess.IsWin10S;

                        if (!isEncode && ApplicationConstant.DriverDownloadScheduleScanStatus)
                        {
                            scanfactory = UnityResolver.Container.Resolve<IScanFactory>();
                            this.UpdateFactory(scanfactory, ScanFactoryType.DriverAndDownloadFactory, launchPoint, triggerScanInformation);
                            // Each schedule flag is cleared once its factories are queued, so the
                            // same scheduled run is not added twice.
                            ApplicationConstant.DriverDownloadScheduleScanStatus = false;
                        }

                        if (ApplicationConstant.HardwareScheduleScanStatus)
                        {
                            scanfactory = UnityResolver.Container.Resolve<IScanFactory>();
                            this.UpdateFactory(scanfactory, ScanFactoryType.HardwareTestFactory, launchPoint, triggerScanInformation);
                            ApplicationConstant.HardwareScheduleScanStatus = false;
                        }

                        if (!isEncode && ApplicationConstant.SoftwareOptScheduleScanStatus)
                        {
                            scanfactory = UnityResolver.Container.Resolve<IScanFactory>();
                            this.UpdateFactory(scanfactory, ScanFactoryType.CleanFilesFactory, launchPoint, triggerScanInformation);

                            scanfactory = UnityResolver.Container.Resolve<IScanFactory>();
                            this.UpdateFactory(scanfactory, ScanFactoryType.TunePerformanceFactory, launchPoint, triggerScanInformation);

                            scanfactory = UnityResolver.Container.Resolve<IScanFactory>();
                            this.UpdateFactory(scanfactory, ScanFactoryType.OptimizeNetworkFactory, launchPoint, triggerScanInformation);

                            var checker = UnityResolver.Container.Resolve<IEntitlementChecker>();
                            // The security factory joins the software optimisation group only when
                            // the service is entitled for this launch point.
                            if (checker.IsServiceEntitled(StepType.SecurityScanFlow, launchPoint))
                            {
                                scanfactory = UnityResolver.Container.Resolve<IScanFactory>();
                                this.UpdateFactory(scanfactory, ScanFactoryType.SecurityFactory, launchPoint, triggerScanInformation);
                            }

                            ApplicationConstant.SoftwareOptScheduleScanStatus = false;
                        }
                        // The tile total equals the number of factories queued. Example: with the
                        // hardware and software flags set on a non-10S system and security
                        // entitled, five factories are queued, so TotalTileCount is 5.
                        ScanningInfo.BaseInfo.TotalTileCount = ScanFactoryList.List.Count();
                    }
                    break;
            }
        }

        /// <summary>
        /// Start the current scan factory
        /// </summary>
        private void RunScanFactory()
        {
            // An empty list, for example after an unrecognised factory type, only logs and
            // returns.
            if (ScanFactoryList == null || ScanFactoryList.List.Count <= 0)
            {
                Logger.Info("Factory list is empty");
                return;
            }

            IScanFactoryInfo currentScanFactory = this.ScanFactoryList.GetCurrentScanFactoryInfo();
            // initializing the cancel flag to false before start execute the scan factory.
            // For further change this flag value, we are handling these exposed messages.
            ScanningInfo.BaseInfo.IsCancelClicked = false;
            // The PUP flag is recomputed for the factory about to run, because
            // SetPupFixValidStatus depends on CurrentFactoryType.
            SetPupFixValidStatus();

            //SCOR-5154 
            if ((ScanningInfo.BaseInfo.MessageID != CommandTable.SecurityPupMessage.MessageID) && (ScanningInfo.BaseInfo.Command != CommandTable.SecurityPupMessage.Command))
            {
                ScanningInfo.BaseInfo.CurrentScanningID = new ScanningID();
            }

            Logger.Info("Factory execution started for " + this.CurrentFactoryType.ToString());

            // send the init tile message to UI, to highlits the Tile UI, on running the scan factory
            if (ScanningInfo.BaseInfo.IsRunAllTrigger)
            {
                // CurrentTile is advanced only for schedule contexts, once per started factory.
                // Example: starting from 0 with five tiles, the first factory is reported as tile
                // 1 of 5 and the next as 2 of 5.
                if(HandlerUtility.IsScheduleScanContext(this.LaunchContext))
                {
                    ScanningInfo.BaseInfo.CurrentTile = ScanningInfo.BaseInfo.CurrentTile + 1;
                }
                this.SendInitTileMessageToUI(currentScanFactory.FactyorType);
            }
            // The UI-busy setting is saved before execution starts, then the factory runs using
            // the type stored in its list entry.
            HandlerHelper.SaveUIBusyAppSettingValue();
            currentScanFactory.ScanFactory.ExecuteFactory(currentScanFactory.FactyorType);
        }

        /// <summary>
        /// Sends the init tile message to UI
        /// </summary>
        private void SendInitTileMessageToUI(DiagnosticManager.ScanFactoryType factoryType)
        {
            // Factory types without a tile, such as the TechDirect, DIY or PCDR factories, stay
            // None. For those the message is only logged and not sent.
            EUITileName eTileName = EUITileName.None;
            switch (factoryType)
            {
                case ScanFactoryType.DriverAndDownloadFactory:
                    eTileName = EUITileName.DriverDownload;
                    break;
                case ScanFactoryType.HardwareTestFactory:
                    eTileName = EUITileName.Hardware;
                    break;
                case ScanFactoryType.CleanFilesFactory:
                    eTileName = EUITileName.CleanFiles;
                    break;
                case ScanFactoryType.TunePerformanceFactory:
                    eTileName = EUITileName.TunePerformance;
                    break;
                case ScanFactoryType.OptimizeNetworkFactory:
                    eTileName = EUITileName.OptimizeNetwork;
                    break;
                case ScanFactoryType.SecurityFactory:
                    eTileName = EUITileName.RemoveVirus;
                    break;
            }

            Logger.Info($"Enable tile message send to UI for: {eTileName.ToString()}");
            if (eTileName != EUITileName.None)
            {
                SREMessageProducer.SendEnableTileMessageToUI(WorkflowEngineManager, eTileName, ScanningInfo.BaseInfo.TotalTileCount, ScanningInfo.BaseInfo.CurrentTile);
            }
        }

        /// <summary>
        /// base info on property changed event
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event arguments to handle</param>
        private void BaseInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Unsubscribes while handling. The code below changes BaseInfo fields, and ResumeScan
            // may set FactoryExecutionCompleted again, which would otherwise re-enter this
            // handler. It is subscribed again at the end, even if the handler throws.
            ScanningInfo.BaseInfo.PropertyChanged -= BaseInfo_PropertyChanged;
            try
            {
            switch(e.PropertyName)
            {
                case "FactoryExecutionCompleted":
                    // Only a transition to true is acted on. Resets that set the flag to false
                    // raise the event as well, but fall through here without effect.
                    if (ScanningInfo.BaseInfo.FactoryExecutionCompleted)
                    {
                        // PUP status and the completion record are written first, while entry 0
                        // still identifies the finished factory. The flush further down clears it.
                        SetPupFixValidStatus();
                        this.DoActionForFactoryExecutionCompleted(this.ScanningInfo);

                        // Read before any flush, because TriggerScanInfo returns null once the
                        // list is cleared.
                        DiagnosticFlowType completedFlowType = TriggerScanInfo == null ? DiagnosticFlowType.None : TriggerScanInfo.DiagnosticFlowType;
                        switch (completedFlowType)
                        {
                            // Initialization extension, flush on error
                            case DiagnosticFlowType.InitExtensionFlow:
                                // For the init extension flow, tile counters and the schedule flag
                                // are cleared. A UI started by a schedule is closed. An abruptly
                                // scheduled run with no UI client connected terminates the core's
                                // connections. In every case the factory state is then flushed.
                                ScanningInfo.BaseInfo.TotalTileCount = 0;
                                ScanningInfo.BaseInfo.CurrentTile = 0;
                                ApplicationConstant.IsScheduleScanTriggered = false;
                                if (LaunchContext == LaunchContext.ScheduleTriggeredFromUI)
                                {
                                    HandlerUtility.CloseUI(DiagnosticFlowType.InitExtensionFlow.ToString());                                    
                                }
                                else if (LaunchContext == LaunchContext.AbruptlyScheduleTriggered && !WorkflowEngineManager.SessionManager.IsClientConnected(ClientSource.UI))
                                {
                                    TerminateConnections();
                                }
                                this.FlushCurrentScanFactoryState();
                                break;
                            // Re-direct scheduled instance to Manual Page
                            case DiagnosticFlowType.RedirectToManualPageFlow:
                                // A cancelled run still gets the final message, with its run-all
                                // flag false, but no redirect to the manual page.
                                bool isRunAllSuccessFull = !ScanningInfo.BaseInfo.IsCancelClicked;
                                SendFinalMessageToUI(isRunAllSuccessFull);
                                if (isRunAllSuccessFull)
                                {
                                    RedirectToManualPage();
                                }
                                this.FlushCurrentScanFactoryState();
                                break;
                            default:
                                // The final message is sent only when the finished factory was
                                // launched by ESupport from the UI. Its run-all flag is true only
                                // for a run-all scan that was not cancelled.
                                bool isRunAll = ScanningInfo.BaseInfo.IsRunAllTrigger && !ScanningInfo.BaseInfo.IsCancelClicked;
                                if (RunningScanFactory?.ScanLaunchContext == LaunchContext.ESupportTriggeredFromUI)
                                {
                                    SendFinalMessageToUI(isRunAll);
                                }
                                this.FlushCurrentScanFactoryState();
                                break;
                        }

                        // Signalled after the flush, so when CancelCurrentRunningScan wakes up,
                        // the factory list is already empty.
                        if (ScanningInfo.BaseInfo.CancelTriggerPoint == CancelTriggerPoint.Auto)
                        {
                            ScanningInfo.BaseInfo.AutoCancelScanCompleted.Set();
                        }
                    }
                    break;
                case "NamePipeConnectionErrorOccured":
                    // On a named pipe failure, the DDV flow starts if the scan was launched from
                    // AlertToast, and every step of the current factory is marked completed before
                    // ResumeScan runs.
                    ProcessDdvAlertFlow();
                    SetCurrentFactoryCompleted();
                    // The handler is attached again during ResumeScan, so that a
                    // FactoryExecutionCompleted it sets is handled in this call. It is added here,
                    // removed by the inner finally, and added back by the outer finally, leaving
                    // one subscription.
                    ScanningInfo.BaseInfo.PropertyChanged += BaseInfo_PropertyChanged;
                    try
                    {
                        ResumeScan();
                    }
                    finally
                    {
                        ScanningInfo.BaseInfo.PropertyChanged -= BaseInfo_PropertyChanged;
                    }
                    // Example: for a run-all list of one factory, ResumeScan sets the completion
                    // flag, the nested handling flushes the list, and the count of 0 triggers a
                    // full close flush. For [Hardware, Clean], Hardware is removed and Clean
                    // starts, so nothing is flushed.
                    int factoriesCount = ScanFactoryList.List.Count();
                    if (factoriesCount <= 0)
                    {
                        FlushScanDataOnCloseUI();
                    }
                    break;
                case "TechDirectScanErrorOccurred":
                    // A TechDirect scan error only results in a failure response through the
                    // workflow engine. The scan state is not changed here.
                    SendTDScanErrorMessage();
                    break;
                default:
                    break;
            }
            }
            finally
            {
                ScanningInfo.BaseInfo.PropertyChanged += BaseInfo_PropertyChanged;
            }
        }

        /// <summary>
        /// Update a factory
        /// </summary>
        /// <param name="scanFactory">Scan factory instance to update</param>
        /// <param name="factoryType">Factory type to update</param>
        /// <param name="launchPoint">Scan unique identifier to update</param>
        /// <param name="triggerScanInformation">Scan Information to update</param>
        private void UpdateFactory(IScanFactory scanFactory, ScanFactoryType factoryType, LaunchContext launchPoint, DiagnosticScanInformation triggerScanInformation)
        {
            // Any queued factory of the same type is removed before the new one is added, so each
            // type appears in the list at most once.
            IScanFactoryInfo scanFactoryInfo = ScanFactoryList.List.Find(x => x.FactyorType == factoryType);
            if (scanFactoryInfo != null)
            {
                //replaced with existing factory to avoid duplicate entry.
                ScanFactoryList.Remove(factoryType);
            }

            // The entry is registered first, and then the factory is initialised with the shared
            // ScanningInfo and the trigger information.
            ScanFactoryList.Add(new ScanFactoryInfo(factoryType, scanFactory, launchPoint, triggerScanInformation));
            scanFactory.InitializeFactory(factoryType, launchPoint, ScanningInfo, triggerScanInformation);
        }

        /// <summary>
        /// Do the actions for flow execution compeleted status
        /// </summary>
        /// <param name="flowInfo">scan flow information</param>
        private void DoActionForFactoryExecutionCompleted(IScanFlowInformation flowInfo)
        {
            // Uses the current LaunchContext, so it must run before any flush turns that value
            // into Unknown.
            ScanFlowAdapter.SetFlowExecutionCompletedStatus(this.LaunchContext.ToString(), StepType.FactoryExecutionCompleted.ToString());
            Logger.Info($"Factory execution finished for {this.CurrentFactoryType.ToString()}");
        }

        /// <summary>
        /// Is factory execution completed
        /// </summary>
        /// <param name="scanFoctory">scan factory object</param>
        /// <returns>Returns 'true' if the factory is completed else 'false'</returns>
        private bool IsFactoryExecutionCompleted(IScanFactory scanFoctory)
        {
            // A null factory counts as finished, and so does a factory with no pending step.
            // ResumeScan uses this to decide when to move to the next run-all factory.
            return scanFoctory == null || scanFoctory.GetNextFlowStep == null;
        }

        /// <summary>
        /// Get the flow status based upon driver download identified title code from noptimaization results
        /// </summary>
        /// <returns>Returns the alert flow status</returns>
        public AlertFlowStatus GetFlowStatusFromOptimizationResult()
        {
            try
            {
                // TD scan scenario                
                if (TriggerScanInfo != null && TriggerScanInfo.AlertFlowStatus != null)
                {
                    return TriggerScanInfo.AlertFlowStatus;
                }

                List<OptimizationResults> optimizationResults = ScanningInfo.BaseInfo.OptimizationResults;
                if (optimizationResults == null)
                {
                    // Without results the default is TitleCode 2 with IsTitleBringsToNormal true.
                    // An empty list reaches the same default at the end, because none of the
                    // checks below match it.
                    return new AlertFlowStatus { TitleCode = 2, IsTitleBringsToNormal = true };
                }

                // Priority order: a Security result wins, then a single result, then the first
                // result that does not bring the title to normal. Example: for [{TitleCode 3,
                // normal true}, {TitleCode 5, normal false}] with no Security entry, this returns
                // TitleCode 5 with normal false.
                if (optimizationResults.FirstOrDefault(x => x.OptimizationType == EOptimizationType.Security) != null)
                {
                    OptimizationResults optimization = optimizationResults.FirstOrDefault(x => x.OptimizationType == EOptimizationType.Security);
                    return new AlertFlowStatus
                    {
                        TitleCode = optimization.TitleCode,
                        IsTitleBringsToNormal = optimization.IsTitleBringsToNormal
                    };
                }

                if (optimizationResults.Count == 1)
                {
                    OptimizationResults optimization = optimizationResults.First();
                    return new AlertFlowStatus
                    {
                        TitleCode = optimization.TitleCode,
                        IsTitleBringsToNormal = optimization.IsTitleBringsToNormal
                    };
                }

                if (optimizationResults.FirstOrDefault(x => !x.IsTitleBringsToNormal) != null)
                {
                    OptimizationResults optimization = optimizationResults.FirstOrDefault(x => !x.IsTitleBringsToNormal);
                    return new AlertFlowStatus
                    {
                        TitleCode = optimization.TitleCode,
                        IsTitleBringsToNormal = optimization.IsTitleBringsToNormal
                    };
                }

                // If none of the conditions are valid, then we defaluted it to hardware healthy
                return new AlertFlowStatus { TitleCode = 2, IsTitleBringsToNormal = true };

            }
            catch (Exception ex)
            {
                // Exceptions are logged and the method returns null. SendFinalMessageToUI replaces
                // that null with the default status.
                Logger.Error("Error occurred while getting status from optimization results. Details: " + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Redirects scheduled UI instance to Manual page.
        /// </summary>
        private void RedirectToManualPage()
        {
            // An InstanceRedirect command is sent from the agent core to the UI with Page set to
            // Manual. It is sent with SendResponse, not executed locally.
            BaseModel redirectToManualPage = new BaseModel
            {
                MetaData = new MetaData
                {
                    MessageType = MessageType.Command,
                    Target = ClientSource.UI,
                    Source = ClientSource.SupportAssistAgentCore,
                    Version = "1.0.0",
                    AckRequired = false,
                    SessionSignature = WorkflowEngineManager.SessionManager.GetSessionSignature(ClientSource.SupportAssistAgentCore)
                },
                MessageHeader = new MessageHeader
                {
                    Command = CommandTable.InstanceRedirect.Command,
                    MessageID = CommandTable.InstanceRedirect.MessageID,
                    Status = true,
                    Message = new Dictionary<string, object>()
                }
            };
            redirectToManualPage.MessageHeader.Message.Add(ERedirectToPage.Page.ToString(), EPage.Manual.ToString());
            WorkflowEngineManager.SendResponse(redirectToManualPage);
        }

        /// <summary>
        /// Terminate active connections related to this application instance
        /// </summary>
        private void TerminateConnections()
        {
            // Unlike the UI messages, this CloseUI/Terminate command targets the agent core itself
            // and is run with Execute. It carries the current LaunchContext, which is still set
            // because the caller has not flushed yet.
            BaseModel closeUiForError = new BaseModel
            {
                MetaData = new MetaData
                {
                    MessageType = MessageType.Command,
                    Target = ClientSource.SupportAssistAgentCore,
                    Source = ClientSource.SupportAssistAgentCore,
                    Version = "1.0.0",
                    AckRequired = false,
                    SessionSignature = WorkflowEngineManager.SessionManager.GetSessionSignature(ClientSource.SupportAssistAgentCore)
                },
                MessageHeader = new MessageHeader
                {
                    Command = "CloseUI",
                    MessageID = "Terminate",
                    Status = true,
                    Message = new Dictionary<string, object>()
                }
            };
            closeUiForError.MessageHeader.Message.Add("LaunchContext", LaunchContext);
            WorkflowEngineManager.Execute(closeUiForError);
        }


        /// <summary>
        /// Sends the TD scan error message to the caller client
        /// </summary>
        private void SendTDScanErrorMessage()
        {
            Logger.Info("Sending failure message for TD remote command execution");
            // When no workflow engine is injected, the failure is only logged and no response is
            // sent.
            if (WorkflowEngineManager == null)
            {
                return;
            }

            BaseModel baseModel = SREMessageProducer.GetTechDirectScanSendErrorResponse();
            WorkflowEngineManager.Execute(baseModel);
        }
    }
}
