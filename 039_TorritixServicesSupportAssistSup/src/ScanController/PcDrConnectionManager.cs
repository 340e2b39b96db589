using System.Collections.Generic;
using System.Threading;
using Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager;
using Unity;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ErrorCodeHandler;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController
{
    /// <summary>
    /// PcDr connection manager interface
    /// </summary>
    public interface IPcDrConnectionManager
    {
        /// <summary>
        /// scanning information property
        /// </summary>
        IScanFlowInformation ScanningInfo { get; set; }

        /// <summary>
        /// PcDr connection state
        /// </summary>
        PcDrConnectionState PcDrConnectionState { get; }

        /// <summary>
        /// Whether init message received from PcDr
        /// </summary>
        bool InitMessageReceived { set; }

        /// <summary>
        /// Workflow engine manager
        /// </summary>
        IWorkflowEngineManager WorkflowEngineManager { get; set; }

        /// <summary>
        /// PcDr name pipe client
        /// </summary>
        IPcDrNamePipeClient PcDrNamePipeClient { get; set; }

        /// <summary>
        /// It initiates the pcdr connection and enumeration if required.
        /// </summary>
        void InitializePcDrConnectionAndEnumeration(EnumerationRequestingPoint enumerationRequestingPoint, BaseModel callBackModel = null, bool enumerationRequired = false, EnumerationType enumerationMode = EnumerationType.Default);

        /// <summary>
        /// It initiates pcdr enumeration and waits for results before proceeding.
        /// </summary>
        void DoEnumeration(EnumerationRequestingPoint enumerationRequestingPoint, BaseModel callBackModel = null,EnumerationType enumerationMode = EnumerationType.Default);

        /// <summary>
        /// Whether enumeration is requested in the process of initial pcdr connection
        /// </summary>
        bool EnumerationRequested { get; set; }

        /// <summary>
        /// Enumeration requesting point
        /// </summary>
        EnumerationRequestingPoint EnumerationRequestingPoint { get; set; }

        /// <summary>
        /// Application Error Handler Class
        /// </summary>
        IApplicationErrorHandler AppErrorHandler { get; set; }

        /// <summary>
        /// Callback model requested to store
        /// </summary>
        BaseModel CallBackModel { get; set; }

        /// <summary>
        /// Method to flush the enumeration data 
        /// </summary>
        void FlushEnumerationData();

        /// <summary>
        /// Session Closed
        /// </summary>
        bool SessionClosed { set; }

        /// <summary>
        /// Invokes callback and resets callback model to null
        /// </summary>
        void InvokeCallBackModel();

        /// <summary>
        /// Handler utility wrapper
        /// </summary>
        IHandlerUtilityWrapper HandlerUtilityWrapper { get; set; }

        /// <summary>
        /// Is enumeration running 
        /// </summary>
        bool IsEnumerationRunning();

        /// <summary>
        /// Message Tracker
        /// </summary>
        IMessageTracker MessageTracker { get; set; }

        /// <summary>
        /// Method to set enumeration is completed to open the other locks
        /// </summary>
        void SetEnumerationCompleted();
    }

    /// <summary>
    /// PcDr connection manager class
    /// </summary>
    public class PcDrConnectionManager : IPcDrConnectionManager
    {
        #region Private Members
        /// <summary>
        /// Instance of Logger
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(PcDrConnectionManager));

        /// <summary>
        /// To store init message state
        /// </summary>
        private bool _initMessageReceived;

        /// <summary>
        /// To track enumaration data request
        /// </summary>
        private object _syncObject = new object();

        /// <summary>
        /// To store callback model to be executed after connection
        /// </summary>
        private BaseModel _callBackModel;
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public PcDrConnectionManager()
        {
            // ScanningInfo is resolved from the container in the constructor rather than injected
            // as a property, so it is set before any dependency property.
            ScanningInfo = UnityResolver.Container.Resolve<IScanFlowInformation>();
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// To store the callback model
        /// </summary>
        public BaseModel CallBackModel
        {
            get
            {
                lock (_syncObject)
                {
                    return _callBackModel;
                }
            }
            set
            {
                lock (_syncObject)
                {
                    _callBackModel = value;
                }
            }
        }
        /// <summary>
        /// pcdr connection state getter property
        /// </summary>
        public PcDrConnectionState PcDrConnectionState
        {
            get
            {
                // A live pipe always reports Connected; otherwise the stored state is reported,
                // which may be Connecting or SessionClosed.
                return (PcDrNamePipeClient.IsConnected) ? PcDrConnectionState.Connected : ScanningInfo.BaseInfo.PcDrConnState;
            }
        }
        /// <summary>
        /// scanning information property
        /// </summary>
        public IScanFlowInformation ScanningInfo { get; set; }

        /// <summary>
        /// Dependency instance of workflow engine manager
        /// </summary>
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        /// <summary>
        /// Dependency instance of PcDr name pipe client 
        /// </summary>
        [Dependency]
        public IPcDrNamePipeClient PcDrNamePipeClient { get; set; }

        /// <summary>
        /// Dependency instance of error handler
        /// </summary>
        [Dependency]
        public IApplicationErrorHandler AppErrorHandler { get; set; }
        /// <summary>
        /// Handler utility wrapper
        /// </summary>
        [Dependency]
        public IHandlerUtilityWrapper HandlerUtilityWrapper { get; set; }  
        /// <summary>
        /// Message Tracker
        /// </summary>
        [Dependency]
        public IMessageTracker MessageTracker { get; set; }

        /// <summary>
        /// Enumeration requesting point
        /// </summary>
        public EnumerationRequestingPoint EnumerationRequestingPoint { get; set; }

        /// <summary>
        /// Whether enumeration is requested in the process of initial pcdr connection
        /// </summary>
        public bool EnumerationRequested { get; set; }
        #endregion

        #region Public methods
        /// <summary>
        /// It initiates the pcdr connection and enumeration if required.
        /// </summary>
        public void InitializePcDrConnectionAndEnumeration(EnumerationRequestingPoint enumerationRequestingPoint, BaseModel callBackModel = null, bool enumerationRequired = false, EnumerationType enumerationMode = EnumerationType.Default)
        {
            // A running background scan suppresses only the session-connected enumeration; every
            // other requesting point proceeds.
            if (AppErrorHandler.DiagsManager.RunningScanFactory != null && enumerationRequestingPoint == EnumerationRequestingPoint.OnSessionConnected)
            {
                Logger.Info("Background scan is going on, skipping OnSessionConnected enumaration scan");
                return;
            }

            EnumerationRequestingPoint = enumerationRequestingPoint;
            // Overwrites any pending callback, so an earlier queued callback is dropped without
            // being invoked.
            CallBackModel = callBackModel;
            EnumerationRequested = enumerationRequired;
            ScanningInfo.BaseInfo.PcDrEnumerationType = enumerationMode;

            // If the diagnostics client is already connected, no new pipe is opened; setting
            // InitMessageReceived runs the enumeration or the callback directly.
            if (WorkflowEngineManager.SessionManager.IsClientConnected(ClientSource.ESupportDiagnostics))
            {
                InitMessageReceived = true;
                return;
            }

            // The old stream is disposed and the state forced to NotConnected, so the switch below
            // always takes the fresh-connection branch.
            PcDrNamePipeClient.DisposePipeStream();

            ScanningInfo.BaseInfo.EnumerationStatus = PcDrEnumerationStatus.YetToRun;
            ScanningInfo.BaseInfo.PcDrConnState = PcDrConnectionState.NotConnected;
            InitiatePipeConnectionOrPerformEnumeration();
        }

        /// <summary>
        /// It initiates pcdr enumeration and waits for results before proceeding.
        /// </summary>
        public void DoEnumeration(EnumerationRequestingPoint enumerationRequestingPoint, BaseModel callBackModel = null, EnumerationType enumerationMode = EnumerationType.Default)
        {
            // Always forces enumerationRequired to true; this public overload differs from the
            // private parameterless DoEnumeration.
            InitializePcDrConnectionAndEnumeration(enumerationRequestingPoint, callBackModel, true, enumerationMode);
        }

        /// <summary>
        /// To flush the enumeration data in case of session closing.
        /// </summary>
        public bool SessionClosed
        {
            set
            {
                if (value)
                {
                    // Flush first so the pending callback and requested flag are cleared before
                    // the pipe and wait handles are torn down.
                    FlushEnumerationData();
                    ScanningInfo.BaseInfo.EnumeratedData = null;
                    PcDrNamePipeClient.DisposePipeStream();
                    Logger.Info("flushing enumeration data on session closing");

                    // Each event is replaced by a fresh unsignaled one so later waits start clean;
                    // threads blocked on the disposed handle are not signaled.
                    if (!ScanningInfo.BaseInfo.PcDrConnectionAutoResetEvent.SafeWaitHandle.IsInvalid)
                    {
                        ScanningInfo.BaseInfo.PcDrConnectionAutoResetEvent.Dispose();
                        ScanningInfo.BaseInfo.PcDrConnectionAutoResetEvent = null;
                        ScanningInfo.BaseInfo.PcDrConnectionAutoResetEvent = new AutoResetEvent(false);
                    }
                    if (!ScanningInfo.BaseInfo.EnumerationHandlerAutoResetEvent.SafeWaitHandle.IsInvalid)
                    {
                        ScanningInfo.BaseInfo.EnumerationHandlerAutoResetEvent.Dispose();
                        ScanningInfo.BaseInfo.EnumerationHandlerAutoResetEvent = null;
                        ScanningInfo.BaseInfo.EnumerationHandlerAutoResetEvent = new AutoResetEvent(false);
                    }
                }
            }
        }

        /// <summary>
        /// Whether init message received from PcDr
        /// </summary>
        public bool InitMessageReceived
        {
            get
            {
                lock (_syncObject)
                {
                    return _initMessageReceived;
                }
            }
            set
            {
                lock (_syncObject)
                {
                    Logger.Info("PcDr init message received as value:" + value);
                    // Assigning false is ignored, so the flag can only change from false to true
                    // and never returns to false here.
                    if (!value)
                    {
                        return;
                    }

                    _initMessageReceived = value;
                    ScanningInfo.BaseInfo.PcDrConnState = PcDrConnectionState.Connected;
                    // This runs inside the lock; DoEnumeration and the callback execute while
                    // other property access on this object is blocked.
                    if (EnumerationRequested)
                    {
                        Logger.Info("Performing enumeration after receiving Init message from PcDr");
                        DoEnumeration();
                    }
                    else
                    {
                        Logger.Info("Enumeration not requested, checking callback model to invoke.");
                        InvokeCallBackModel();
                    }
                    // Set followed at once by Reset acts as a pulse: it releases a waiter that is
                    // already blocked, but a thread that starts waiting afterwards still times
                    // out.
                    ScanningInfo.BaseInfo.PcDrConnectionAutoResetEvent.Set();
                    ScanningInfo.BaseInfo.PcDrConnectionAutoResetEvent.Reset();
                }
            }
        }

        /// <summary>
        /// Method to set enumeration is completed to open the other locks
        /// </summary>
        public void SetEnumerationCompleted()
        {
            // Status is marked Completed and the mode reset before waiters are pulsed, so woken
            // threads see the final state.
            ScanningInfo.BaseInfo.EnumerationStatus = PcDrEnumerationStatus.Completed;
            ScanningInfo.BaseInfo.PcDrEnumerationType = EnumerationType.Default;
            Logger.Info("Enumeration process completed successfully");
            ScanningInfo.BaseInfo.EnumerationHandlerAutoResetEvent.Set();
            ScanningInfo.BaseInfo.EnumerationHandlerAutoResetEvent.Reset();
            // The queued callback runs only after the waiters are released.
            InvokeCallBackModel();
            ScanningInfo.BaseInfo.ScanningJobIdInformation.RemoveJobID(ClientSource.ESupportDiagnostics);
        }

        /// <summary>
        /// Is enumeration running 
        /// </summary>
        public bool IsEnumerationRunning()
        {
            if (ScanningInfo.BaseInfo.EnumerationStatus == PcDrEnumerationStatus.Running || ScanningInfo.BaseInfo.PcDrConnState == PcDrConnectionState.Connecting)
            {
                // Waits at most TIMETOWAITFORENUMERATIONMSG minutes (2) for the pulse, then
                // re-reads the state, so the result reflects any completion during the wait.
                bool signal = ScanningInfo.BaseInfo.EnumerationHandlerAutoResetEvent.WaitOne(new System.TimeSpan(0, PcDrConstants.TIMETOWAITFORENUMERATIONMSG, 0));
                Logger.Info("Enumeration signal status: " + signal);
            }
            return (ScanningInfo.BaseInfo.EnumerationStatus == PcDrEnumerationStatus.Running || ScanningInfo.BaseInfo.PcDrConnState == PcDrConnectionState.Connecting);
        }

        /// <summary>
        /// Method to flush the enumeration data 
        /// </summary>
        public void FlushEnumerationData()
        {
            // Clears the queued callback without running it; callers that need it run must invoke
            // it before flushing, as DoSettingOnConnectionFailure does.
            CallBackModel = null;
            EnumerationRequested = false;
            ScanningInfo.BaseInfo.PcDrConnState = PcDrConnectionState.NotConnected;
            ScanningInfo.BaseInfo.EnumerationStatus = PcDrEnumerationStatus.YetToRun;
            ScanningInfo.BaseInfo.PcDrEnumerationType = EnumerationType.Default;
            Logger.Info("flushing enumeration data done");
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Private method to initiate pipe connecion or enumerate directly based pcdr connection state
        /// </summary>
        private void InitiatePipeConnectionOrPerformEnumeration()
        {
            Logger.Info("Namepipe connection current stage : " + ScanningInfo.BaseInfo.PcDrConnState);

            // Catches a stale Connected state left by a PcDr restart, where the pipe is gone but
            // the stored state was never updated.
            if (ScanningInfo.BaseInfo.PcDrConnState == PcDrConnectionState.Connected && !PcDrNamePipeClient.IsConnected) // in case PcDr restart
            {
                ScanningInfo.BaseInfo.PcDrConnState = PcDrConnectionState.NotConnected;
            }
            switch (ScanningInfo.BaseInfo.PcDrConnState)
            {
                // connection is done and received init message from PcDr
                case PcDrConnectionState.Connected:
                    DoEnumeration();
                    break;
                // connection is not done, starting a new connection  
                case PcDrConnectionState.NotConnected:
                    ScanningInfo.BaseInfo.PcDrConnState = PcDrConnectionState.Connecting;
                    // Connect is treated as synchronous; IsConnected is checked immediately
                    // afterwards.
                    PcDrNamePipeClient.Connect();
                    if (PcDrNamePipeClient.IsConnected)
                    {
                        ScanningInfo.BaseInfo.PcDrConnState = PcDrConnectionState.Connected;
                    }
                    else
                    {
                        ScanningInfo.BaseInfo.PcDrConnState = PcDrConnectionState.NotConnected;
                        DoSettingOnConnectionFailure();
                    }
                    // Pulses threads parked in the Connecting branch whether the connection
                    // succeeded or failed.
                    ScanningInfo.BaseInfo.PcDrConnectionAutoResetEvent.Set();
                    ScanningInfo.BaseInfo.PcDrConnectionAutoResetEvent.Reset();
                    break;
                // connection is going on , waiting for event to handle.
                case PcDrConnectionState.Connecting:
                    // A second caller arriving while a connection is in progress waits up to 2
                    // minutes and then returns without enumerating.
                    bool signal = ScanningInfo.BaseInfo.PcDrConnectionAutoResetEvent.WaitOne(new System.TimeSpan(0, PcDrConstants.TIMETOWAITFORENUMERATIONMSG, 0));
                    Logger.Info("PcDr namepipe connection signal status: " + signal);
                    break;
                // connection is not done and waiting for current namepipe client refresh timer to complete
                case PcDrConnectionState.SessionClosed:
                    break;
            }
        }

        /// <summary>
        /// Private method to do settings in case name pipe connection failure
        /// </summary>
        private void DoSettingOnConnectionFailure()
        {
            // A ForceCall still gets its callback run on failure, before FlushEnumerationData
            // discards it.
            if (EnumerationRequestingPoint == EnumerationRequestingPoint.ForceCall)
            {
                InvokeCallBackModel();
            }
            FlushEnumerationData();
            DoNamePipeConnectionErrorHandling();
        }

        /// <summary>
        /// handling name pipe connection error hadling
        /// </summary>
        private void DoNamePipeConnectionErrorHandling()
        {
            switch (EnumerationRequestingPoint)
            {
                case EnumerationRequestingPoint.FromScanFactory:
                    // For an outbound scan only a flag is set so that flow can handle the failure
                    // itself; other scan-factory requests raise error 10005.
                    if(null != AppErrorHandler.DiagsManager.TriggerScanInfo && DiagnosticFlowType.OutboundScan == AppErrorHandler.DiagsManager.TriggerScanInfo.DiagnosticFlowType)
                    {
                        Logger.Error("Namepipe connection error occured on DDV flow, flushing out data");
                        ScanningInfo.BaseInfo.NamePipeConnectionErrorOccured = true;
                    }
                    else
                    {
                        AppErrorHandler.HandleError("10005", true);
                    }
                    break;
                case EnumerationRequestingPoint.ESupportDiagnostics:
                    AppErrorHandler.HandleError("10004", true);
                    break;
                case EnumerationRequestingPoint.ForceCall:
                    AppErrorHandler.HandleError("10003", true);
                    break;
                case EnumerationRequestingPoint.OnSessionConnected:
                    AppErrorHandler.HandleError("10001", true);
                    break;
                // These background requesting points report no error on a pipe failure.
                case EnumerationRequestingPoint.OnNotification:
                case EnumerationRequestingPoint.OnScheduleScan:
                case EnumerationRequestingPoint.OnServiceStart:
                case EnumerationRequestingPoint.OnServiceUpgrade:
                    break;
            }
        }

        /// <summary>
        /// Invokes callback and resets callback model to null
        /// </summary>
        public void InvokeCallBackModel()
        {
            if (null == CallBackModel)
            {
                Logger.Info("No Callback method to run after enumeration");
                return;
            }
            Logger.Info(string.Format("Executing callback method after enumeration process for messageID: {0} and command: {1}", CallBackModel.MessageHeader.MessageID, CallBackModel.MessageHeader.Command));
            // Callbacks aimed at the service agent are executed in-process; others are sent to
            // their target client with that client's current session signature.
            if (CallBackModel.MetaData.Target == ClientSource.ServiceAgent)
            {
                WorkflowEngineManager.Execute(CallBackModel);
            }
            else
            {
                CallBackModel.MetaData.SessionSignature = WorkflowEngineManager.SessionManager.GetSessionSignature(CallBackModel.MetaData.Target);
                WorkflowEngineManager.SendResponse(CallBackModel);
            }
            // Cleared after dispatch so a later completion or init message does not send the same
            // callback twice.
            CallBackModel = null;
        }

        /// <summary>
        /// private method to do enumeration
        /// </summary>
        private void DoEnumeration()
        {
            switch (ScanningInfo.BaseInfo.EnumerationStatus)
            {
                case PcDrEnumerationStatus.Completed:
                    // Enumeration already done: Default mode reuses the result, AsSet mode runs it
                    // again, and any other mode does nothing.
                    if (!EnumerationRequested)
                    {
                        Logger.Info("Enumeration skipped reason: not requested after connection. Checking callback method to execute");
                        InvokeCallBackModel();
                    }
                    else
                    {
                        if (ScanningInfo.BaseInfo.PcDrEnumerationType == EnumerationType.Default)
                        {
                            Logger.Info("Enumeration skipped reason: alredy completed in Default mode");
                            InvokeCallBackModel();
                        }
                        else if (ScanningInfo.BaseInfo.PcDrEnumerationType == EnumerationType.AsSet)
                        {
                            ScanningInfo.BaseInfo.EnumerationStatus = PcDrEnumerationStatus.Running;
                            DoFactoryRequestEnumeration();
                        }
                    }
                    break;
                case PcDrEnumerationStatus.Running:
                    // Another enumeration is in flight; wait up to 2 minutes for its completion
                    // pulse instead of starting a second one.
                    bool signal = ScanningInfo.BaseInfo.EnumerationHandlerAutoResetEvent.WaitOne(new System.TimeSpan(0, PcDrConstants.TIMETOWAITFORENUMERATIONMSG, 0));
                    Logger.Info("Enumeration signal status: " + signal);
                    break;
                case PcDrEnumerationStatus.YetToRun:
                    ScanningInfo.BaseInfo.EnumerationStatus = PcDrEnumerationStatus.Running;
                    DoFactoryRequestEnumeration();
                    break;
            }
        }

        /// <summary>
        /// Private method to do factory enumeration
        /// </summary>
        private void DoFactoryRequestEnumeration()
        {
            // Status is already Running at this point, so when the init message is still missing
            // it stays Running until an init message arrives or the data is flushed.
            if (!InitMessageReceived)
            {
                Logger.Info("Enumeration skipped : yet to receive the init message from PcDr.");
            }
            else
            {
                Logger.Info(string.Format("Performing enumeration as requested by the caller with {0} mode", ScanningInfo.BaseInfo.PcDrEnumerationType.ToString()));
                //MessageTracker for Enum
                MessageTracker.Register(MessageTrackerTimeOutKey.RunDiags, MessageTimeOutException, 120);
                // A 120-unit timeout is registered before the request is sent, so a missing reply
                // raises error 10004 through MessageTimeOutException.
                BaseModel requestModel = PcDrMessageProducer.GetPcDrEnumerationMessage("HwDeviceList", "GetSysInfo");
                ((Dictionary<string, object>)requestModel.MessageHeader.Message).Add(ESysInfoStatus.Type.ToString(), ScanningInfo.BaseInfo.PcDrEnumerationType.ToString());
                WorkflowEngineManager.SendResponse(requestModel);
            }
        }
        private void MessageTimeOutException()
        {
            AppErrorHandler.HandleError("10004", true, new System.Exception("Progress timeout for enumeration call."));
        }
        #endregion
    }
}
