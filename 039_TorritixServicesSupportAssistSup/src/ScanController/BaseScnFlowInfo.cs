/*
 * Holds the shared state of one scan flow: flags, identifiers, models, result lists, tile counters
 * and wait handles that different threads read and replace. Every property reads or writes its
 * field while holding a lock on one shared object, so each single get or set is serialized with
 * all the others. Setters for cancel, connection error, SRE, scanning ID, factory completion,
 * enumerated data and the tech direct flags also raise PropertyChanged through
 * NotifyPropertyChanged, and a switch property can turn those events off. The AutoResetEvent
 * properties hand out wait handles so one thread can block until another signals the end of a
 * step.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Torritix.Services.SupportAssist.DiagnosticDataProvider.Generated;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager;
using Torritix.Services.SupportAssist.SupportAssistHandlers.Models;
using Torritix.Services.SupportAssist.UtilityFiles;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController
{
    /// <summary>
    /// Implements IBaseScnFlowInfo and INotifyPropertyChanged. The lock covers only the moment a
    /// field is read or replaced. Lists and events returned from a getter are the same objects held
    /// in the field, so later changes to them happen outside the lock.
    /// </summary>
    public class BaseScnFlowInfo : IBaseScnFlowInfo, INotifyPropertyChanged
    {
        #region Members

        /// <summary>
        /// The single lock taken by every property accessor in this class. Monitor locks are
        /// reentrant, so a PropertyChanged handler that reads another property on the setter's own
        /// thread does not block itself.
        /// </summary>
        private object _syncObject = new object();
        /// <summary>
        /// SRE starts enabled; it changes only when IsSREEnabled is assigned.
        /// </summary>
        private bool _isSREEnabled = true;
        private string _dIYMessageID = string.Empty;
        private string _dIYCommand = string.Empty;
        private string _dIYHandlerName = string.Empty;
        /// <summary>
        /// Gate read by NotifyPropertyChanged; it starts true, so change events are raised until
        /// NotifyPropertyChnaged is set to false.
        /// </summary>
        private bool _ntifyPropertyChnaged = true;
        private bool _isCancelClicked;

        /// <summary>
        /// if schedule scan is triggered from manual case creation from eSupport then need to ensure that schedule scan 
        /// should not triggered agent UI instead it will return the scheduled scan model to orginal scan flow
        /// </summary>
        private bool _isScheduleScanTriggerFromManualCase;
        /// <summary>
        /// String fields start as empty strings rather than null, so their getters return "" until
        /// something else is assigned.
        /// </summary>
        private string _pID = string.Empty;
        private string _parentWeindowHanle = string.Empty;
        private ScanningID _currentScanningID;
        /// <summary>
        /// Created up front so the ScanningJobIdInformation getter returns an object rather than
        /// null until a caller replaces it.
        /// </summary>
        private ScanningJobIdInformation _scanningJobIdInformation = new ScanningJobIdInformation();

        private bool _FactoryExecutionCompleted;

        private BaseModel _baseModel;

        private bool _isPupFixValid;

        /// <summary>
        /// Starts as NotConnected; this initializer, not the DefaultValue attribute on
        /// PcDrConnState, sets the starting state.
        /// </summary>
        private PcDrConnectionState _pcDrConnectionState = PcDrConnectionState.NotConnected;

        private bool _isRunAllTrigger;
        /// <summary>
        /// Null until OptimizationResults is assigned, so readers must allow for null.
        /// </summary>
        private List<OptimizationResults> _optimizationResults;
        private string _individualScanType = string.Empty;

        private AutoResetEvent _waitHandle = new AutoResetEvent(true);
        private PcDrEnumerationStatus _isEnumerationMessageRunning;

        /// <summary>
        /// To listen the completion of enumeration message request between UI and Agent
        /// </summary>
        private AutoResetEvent _enumerationHandlerResetEvent = new AutoResetEvent(false);
        /// <summary>
        /// Null until EnumeratedData is assigned; that setter also raises a change event.
        /// </summary>
        private SystemInformation _enumeratedData;
        private EnumerationType _pcDrEnumerationType;
        private bool _isUITerminating;
        private DiagLog _diagLog;
        private List<int> _resultKeyList;

        /// <summary>
        /// Created unsignaled, so a WaitOne on it blocks until some thread calls Set. Each Set
        /// releases one waiter and then resets.
        /// </summary>
        private AutoResetEvent _pcDrConnectionAutoResetEvent = new AutoResetEvent(false);

        /// <summary>
        /// Also created unsignaled. A Set made before anyone waits stays pending, so the next
        /// WaitOne returns at once.
        /// </summary>
        private AutoResetEvent _autoCancelScanCompleted = new AutoResetEvent(false);

        private BaseModel _eSupportCancelCompleteModel;
        private bool _namePipeConnectionErrorOccured;

        /// <summary>
        /// The retry count and both tile counters start at zero. Their setters accept any int and
        /// do not check a range or compare the two tile values.
        /// </summary>
        private int _retryUILaunch = 0;
        private int _totalTileCount = 0;
        private int _currentTile = 0;
        private DiagnosticManager.CancelTriggerPoint _CancelTriggerPoint;

        /// <summary>
        /// indicates tech direct scan is in progress or not
        /// </summary>
        private bool _isTDScanInProgress;

        /// <summary>
        /// To hold Service request details created with each scan
        /// </summary>
        private List<CaseDetails> _tdCaseDetails;

        /// <summary>
        /// To hold details of error occurred during Tech direct scan
        /// </summary>
        private ScanError _scanErrorDetails;
        /// <summary>
        /// Indicate whether error occured or not
        /// </summary>
        private bool _tdScanErrorOccurred;

        /// <summary>
        /// SRE scan info
        /// </summary>
        private SupportAssistHandlers.PcDr.Info.SreScanInfo _sreScanInfo = new SupportAssistHandlers.PcDr.Info.SreScanInfo();
        private BaseModel _callBackModelAfterUiClose;

        /// <summary>
        /// Raised only by NotifyPropertyChanged, and only from the setters that call it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Public Properties
        /// <summary>
        /// Exposes the enumeration completion event described on its field. Replacing it through
        /// the setter does not release a thread already blocked on the old instance, because a
        /// later Set goes to the new one.
        /// </summary>
        public AutoResetEvent EnumerationHandlerAutoResetEvent
        {
            get
            {
                lock (_syncObject)
                {
                    return _enumerationHandlerResetEvent;
                }
            }
            set
            {
                lock (_syncObject)
                {
                    _enumerationHandlerResetEvent = value;
                }
            }
        }

        /// <summary>
        /// A caller can swap the connection event the same way; waiters on a replaced instance are
        /// not woken by Set on its successor.
        /// </summary>
        public AutoResetEvent PcDrConnectionAutoResetEvent
        {
            get
            {
                lock (_syncObject)
                {
                    return _pcDrConnectionAutoResetEvent;
                }
            }
            set
            {
                lock (_syncObject)
                {
                    _pcDrConnectionAutoResetEvent = value;
                }
            }
        }

        /// <summary>
        /// Stored under the lock without raising a change event, so listeners learn of a new
        /// trigger point only by reading it.
        /// </summary>
        public CancelTriggerPoint CancelTriggerPoint
        {
            get
            {
                lock (_syncObject)
                {
                    return _CancelTriggerPoint;
                }
            }
            set
            {
                lock (_syncObject)
                {
                    _CancelTriggerPoint = value;
                }
            }
        }
        /// <summary>
        /// Raises PropertyChanged with the name "NamePipeConnectionErrorOccured" on every
        /// assignment, even when the value does not change.
        /// </summary>
        public bool NamePipeConnectionErrorOccured
        {
            get
            {
                lock (_syncObject)
                {
                    return _namePipeConnectionErrorOccured;
                }
            }
            set
            {
                lock (_syncObject)
                {
                    _namePipeConnectionErrorOccured = value;
                    // Runs while the lock is still held, so subscribers execute on the setter's
                    // thread inside the lock. A handler that waits on another thread which then
                    // reads this object would block both.
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Plain stored reference with no change event; null until assigned.
        /// </summary>
        public BaseModel ESupportCancelCompleteModel
        {
            get
            {
                lock (_syncObject)
                {
                    return _eSupportCancelCompleteModel;
                }
            }
            set
            {
                lock (_syncObject)
                {
                    _eSupportCancelCompleteModel = value;
                }
            }
        }

        /// <summary>
        /// Read and written under the lock with no notification, so a thread that needs to see a
        /// change must poll it.
        /// </summary>
        public bool IsUITerminating
        {
            get
            {
                lock (_syncObject)
                {
                    return _isUITerminating;
                }
            }
            set
            {
                lock (_syncObject)
                {
                    _isUITerminating = value;
                }
            }
        }

        /// <summary>
        /// The attribute is metadata only; the value NotConnected actually comes from the field
        /// initializer.
        /// </summary>
        [DefaultValue(PcDrConnectionState.NotConnected)]
        public PcDrConnectionState PcDrConnState
        {
            get
            {
                lock (_syncObject)
                {
                    return _pcDrConnectionState;
                }
            }
            set
            {
                lock (_syncObject)
                {
                    _pcDrConnectionState = value;
                }
            }
        }

        /// <summary>
        /// Replacing the object swaps the whole reference. Changes made to the previous instance
        /// after the swap do not show up here.
        /// </summary>
        public ScanningJobIdInformation ScanningJobIdInformation
        {
            get
            {
                lock (_syncObject)
                {
                    return _scanningJobIdInformation;
                }
            }
            set
            {
                lock (_syncObject)
                {
                    _scanningJobIdInformation = value;
                }
            }
        }

        public EnumerationType PcDrEnumerationType
        {
            get
            {
                lock (_syncObject)
                {
                    return _pcDrEnumerationType;
                }
            }
            set
            {
                lock (_syncObject)
                {
                    _pcDrEnumerationType = value;
                }
            }
        }

        /// <summary>
        /// Holds whatever string it is given, including null; it is "" only until first set.
        /// </summary>
        public string PID
        {
            get
            {
                lock (_syncObject)
                {
                    return _pID;
                }
            }
            set
            {
                lock (_syncObject)
                {
                    _pID = value;
                }
            }
        }

        /// <summary>
        /// Backed by _parentWeindowHanle; the property name and field name differ.
        /// </summary>
        public string ParentWindowHandle
        {
            get
            {
                lock (_syncObject)
                {
                    return _parentWeindowHanle;
                }
            }
            set
            {
                lock (_syncObject)
                {
                    _parentWeindowHanle = value;
                }
            }
        }

        /// <summary>
        /// Backed by _baseModel, so a search for the field name does not turn up this property.
        /// </summary>
        public BaseModel ScanSwitchingModel
        {
            get
            {
                lock (_syncObject)
                {
                    return _baseModel;
                }
            }
            set
            {
                lock (_syncObject)
                {
                    _baseModel = value;
                }
            }
        }

        /// <summary>
        /// Each assignment raises PropertyChanged as "IsCancelClicked". Setting true twice raises
        /// the event twice.
        /// </summary>
        public bool IsCancelClicked
        {
            get
            {
                lock (_syncObject)
                {
                    return _isCancelClicked;
                }
            }
            set
            {
                lock (_syncObject)
                {
                    _isCancelClicked = value;
                    NotifyPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Unlike IsCancelClicked, this flag raises no change event when set.
        /// </summary>
        public bool IsScheduleScanTriggerFromManualCase
        {
            get
            {
                lock (_syncObject)
                {
                    return _isScheduleScanTriggerFromManualCase;
                }
            }
            set
            {
                lock (_syncObject)
                {
                    _isScheduleScanTriggerFromManualCase = value;
                }
            }
        }

        /// <summary>
        /// Notifies on every set. The starting true value in _isSREEnabled is never announced
        /// because no setter has run yet.
        /// </summary>
        public bool IsSREEnabled
        {
            get
            {
                lock (_syncObject)
                {
                    return _isSREEnabled;
                }
            }
            set
            {
                lock (_syncObject)
                {
                    _isSREEnabled = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Notifies listeners of each new scanning ID while the lock is still held.
        /// </summary>
        public ScanningID CurrentScanningID
        {
            get
            {
                lock (_syncObject)
                {
                    return _currentScanningID;
                }
            }
            set
            {
                lock (_syncObject)
                {
                    _currentScanningID = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Backed by _FactoryExecutionCompleted and notifies on each set.
        /// </summary>
        public bool FactoryExecutionCompleted
        {
            get
            {
                lock (_syncObject)
                {
                    return _FactoryExecutionCompleted;
                }
            }
            set
            {
                lock (_syncObject)
                {
                    _FactoryExecutionCompleted = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// MessageID, Command and DIYHandlerName are backed by the _dIY fields and raise no events.
        /// </summary>
        public string MessageID
        {
            get
            {
                lock (_syncObject)
                {
                    return _dIYMessageID;
                }
            }
            set
            {
                lock (_syncObject)
                {
                    _dIYMessageID = value;
                }
            }
        }

        public string Command
        {
            get
            {
                lock (_syncObject)
                {
                    return _dIYCommand;
                }
            }
            set
            {
                lock (_syncObject)
                {
                    _dIYCommand = value;
                }
            }
        }

        /// <summary>
        /// Stored without notification; false until assigned.
        /// </summary>
        public bool IsPupFixValid
        {
            get
            {
                lock (_syncObject)
                {
                    return _isPupFixValid;
                }
            }
            set
            {
                lock (_syncObject)
                {
                    _isPupFixValid = value;
                }
            }
        }

        public string DIYHandlerName
        {
            get
            {
                lock (_syncObject)
                {
                    return _dIYHandlerName;
                }
            }
            set
            {
                lock (_syncObject)
                {
                    _dIYHandlerName = value;
                }
            }
        }

        /// <summary>
        /// Plain flag with no change event.
        /// </summary>
        public bool IsRunAllTrigger
        {
            get
            {
                lock (_syncObject)
                {
                    return _isRunAllTrigger;
                }
            }
            set
            {
                lock (_syncObject)
                {
                    _isRunAllTrigger = value;
                }
            }
        }
        /// <summary>
        /// Returns the stored list itself. Adding to it after the getter returns happens outside
        /// the lock.
        /// </summary>
        public List<OptimizationResults> OptimizationResults
        {
            get
            {
                lock (_syncObject)
                {
                    return _optimizationResults;
                }
            }
            set
            {
                lock (_syncObject)
                {
                    _optimizationResults = value;
                }
            }
        }

        /// <summary>
        /// Setting this to false suppresses events from every notifying setter until it is set back
        /// to true; assignments made meanwhile are never announced afterwards.
        /// </summary>
        public bool NotifyPropertyChnaged
        {
            get
            {
                lock (_syncObject)
                {
                    return _ntifyPropertyChnaged;
                }
            }
            set
            {
                lock (_syncObject)
                {
                    _ntifyPropertyChnaged = value;
                }
            }
        }
        /// <summary>
        /// Backed by _isEnumerationMessageRunning, which holds a PcDrEnumerationStatus value rather
        /// than a bool.
        /// </summary>
        public PcDrEnumerationStatus EnumerationStatus
        {
            get
            {
                lock (_syncObject)
                {
                    return _isEnumerationMessageRunning;
                }
            }
            set
            {
                lock (_syncObject)
                {
                    _isEnumerationMessageRunning = value;
                }
            }
        }
        /// <summary>
        /// Raises PropertyChanged as "EnumeratedData" after storing, so a handler that reads the
        /// property sees the new value.
        /// </summary>
        public SystemInformation EnumeratedData
        {
            get
            {
                lock (_syncObject)
                {
                    return _enumeratedData;
                }
            }
            set
            {
                lock (_syncObject)
                {
                    _enumeratedData = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Starts as "" and raises no event.
        /// </summary>
        public string IndividualScanType
        {
            get
            {
                lock (_syncObject)
                {
                    return _individualScanType;
                }
            }
            set
            {
                lock (_syncObject)
                {
                    _individualScanType = value;
                }
            }
        }

        /// <summary>
        /// Null until assigned; stored as a reference without notification.
        /// </summary>
        public DiagLog DiagLog
        {
            get
            {
                lock (_syncObject)
                {
                    return _diagLog;
                }
            }
            set
            {
                lock (_syncObject)
                {
                    _diagLog = value;
                }
            }
        }

        /// <summary>
        /// Null until assigned. Callers that iterate it need a null check.
        /// </summary>
        public List<int> ResultKeyList
        {
            get
            {
                lock (_syncObject)
                {
                    return _resultKeyList;
                }
            }
            set
            {
                lock (_syncObject)
                {
                    _resultKeyList = value;
                }
            }
        }

        /// <summary>
        /// A read followed by a write, such as RetryUILaunch++, takes the lock twice and is not one
        /// atomic step. If two threads both read 0, both store 1.
        /// </summary>
        public int RetryUILaunch
        {
            get
            {
                lock (_syncObject)
                {
                    return _retryUILaunch;
                }
            }
            set
            {
                lock (_syncObject)
                {
                    _retryUILaunch = value;
                }
            }
        }

        /// <summary>
        /// TotalTileCount and CurrentTile are set independently. Nothing here keeps CurrentTile at
        /// or below TotalTileCount.
        /// </summary>
        public int TotalTileCount
        {
            get
            {
                lock (_syncObject)
                {
                    return _totalTileCount;
                }
            }
            set
            {
                lock (_syncObject)
                {
                    _totalTileCount = value;
                }
            }
        }

        public int CurrentTile
        {
            get
            {
                lock (_syncObject)
                {
                    return _currentTile;
                }
            }
            set
            {
                lock (_syncObject)
                {
                    _currentTile = value;
                }
            }
        }

        /// <summary>
        /// Backed by _isTDScanInProgress and notifies on each set.
        /// </summary>
        public bool IsTechDirectScanInProgress
        {
            get
            {
                lock (_syncObject)
                {
                    return _isTDScanInProgress;
                }
            }
            set
            {
                lock (_syncObject)
                {
                    _isTDScanInProgress = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Backed by _tdCaseDetails; null until assigned.
        /// </summary>
        public List<CaseDetails> TechDirectCaseDetails
        {
            get
            {
                lock (_syncObject)
                {
                    return _tdCaseDetails;
                }
            }
            set
            {
                lock (_syncObject)
                {
                    _tdCaseDetails = value;
                }
            }
        }

        /// <summary>
        /// Null until an error is stored; no event is raised when it is set.
        /// </summary>
        public ScanError ScanErrorDetails
        {
            get
            {
                lock (_syncObject)
                {
                    return _scanErrorDetails;
                }
            }
            set
            {
                lock (_syncObject)
                {
                    _scanErrorDetails = value;
                }
            }
        }
        /// <summary>
        /// Notifies on each set, while ScanErrorDetails above does not. Store the details before
        /// setting this flag so a handler reacting to the event can read them.
        /// </summary>
        public bool TechDirectScanErrorOccurred
        {
            get
            {
                lock (_syncObject)
                {
                    return _tdScanErrorOccurred;
                }
            }
            set
            {
                lock (_syncObject)
                {
                    _tdScanErrorOccurred = value;
                    NotifyPropertyChanged();
                }
            }
        }
        /// <summary>
        /// The event can be replaced like the other wait handles. A thread blocked on the old
        /// instance is not released by a Set on the new one.
        /// </summary>
        public AutoResetEvent AutoCancelScanCompleted
        {
            get
            {
                lock (_syncObject)
                {
                    return _autoCancelScanCompleted;
                }
            }
            set
            {
                lock (_syncObject)
                {
                    _autoCancelScanCompleted = value;
                }
            }
        }

        /// <summary>
        /// Created by the field initializer, so the getter is non-null until a caller assigns null.
        /// </summary>
        public SupportAssistHandlers.PcDr.Info.SreScanInfo SreScanInfo
        {
            get
            {
                lock (_syncObject)
                {
                    return _sreScanInfo;
                }
            }
            set
            {
                lock (_syncObject)
                {
                    _sreScanInfo = value;
                }
            }
        }

        /// <summary>
        /// Plain stored reference; null until assigned.
        /// </summary>
        public BaseModel CallBackModelAfterUiClose
        {
            get
            {
                lock (_syncObject)
                {
                    return _callBackModelAfterUiClose;
                }
            }
            set
            {
                lock (_syncObject)
                {
                    _callBackModelAfterUiClose = value;
                }
            }
        }
        #endregion

        /// <summary>
        /// CallerMemberName fills propertyName with the calling member's name, for example
        /// "IsSREEnabled" when called from that setter. Every caller already holds the lock, so the
        /// gate field is read directly without locking again.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName]String propertyName = "")
        {
            // Skips raising when there are no subscribers or when notifications have been switched
            // off.
            if (PropertyChanged != null && _ntifyPropertyChnaged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
