using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using Torritix.Services.SupportAssist.DiagnosticDataProvider.Generated;
using Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager;
using Torritix.Services.SupportAssist.SupportAssistHandlers.Models;
using Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.Info;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController
{
    /// <summary>
    /// This interface defines the base scan flow contracts
    /// </summary>
    public interface IBaseScnFlowInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets a value indicating whether this instance is cancel clicked.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is cancel clicked; otherwise, <c>false</c>.
        /// </value>
        bool IsCancelClicked { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is schedule scan trigger from manual case.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is schedule scan trigger from manual case; otherwise, <c>false</c>.
        /// </value>
        bool IsScheduleScanTriggerFromManualCase { get; set; }

        /// <summary>
        /// Gets or sets the current scanning identifier.
        /// </summary>
        /// <value>
        /// The current scanning identifier.
        /// </value>
        ScanningID CurrentScanningID { get; set; }
        
        /// <summary>
        /// Gets or sets a value indicating whether to set factory execution completed.
        /// </summary>
        /// <value>
        /// <c>true</c> if [factory execution completed]; otherwise, <c>false</c>.
        /// </value>
        bool FactoryExecutionCompleted { get; set; }

        /// <summary>
        /// Gets or sets the scan switching model.
        /// </summary>
        /// <value>
        /// The scan switching model.
        /// </value>
        BaseModel ScanSwitchingModel { get; set; }
                
        /// <summary>
        /// Gets or sets the message identifier.
        /// </summary>
        /// <value>
        /// The message identifier.
        /// </value>
        string MessageID { get; set; }

        /// <summary>
        /// Gets or sets the command.
        /// </summary>
        /// <value>
        /// The command.
        /// </value>
        string Command { get; set; }
                
        /// <summary>
        /// Gets or sets a value indicating whether this instance is pup fix valid.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is pup fix valid; otherwise, <c>false</c>.
        /// </value>
        bool IsPupFixValid { get; set; }

        /// <summary>
        /// Gets or sets name of the DIY handler.
        /// </summary>
        /// <value>
        /// The name of the DIY handler.
        /// </value>
        string DIYHandlerName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is run all trigger.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is run all trigger; otherwise, <c>false</c>.
        /// </value>
        bool IsRunAllTrigger { get; set; }

        /// <summary>
        /// Gets or sets the optimization results.
        /// </summary>
        /// <value>
        /// The optimization results.
        /// </value>
        List<OptimizationResults> OptimizationResults { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [notify property chnaged].
        /// </summary>
        /// <value>
        /// <c>true</c> if [notify property chnaged]; otherwise, <c>false</c>.
        /// </value>
        bool NotifyPropertyChnaged { get; set; }

        /// <summary>
        /// Gets or sets the enumerated data.
        /// </summary>
        /// <value>
        /// The enumerated data.
        /// </value>
        SystemInformation EnumeratedData { get; set; }

        /// <summary>
        /// Gets or sets the last PID send by UI app to TA.
        /// </summary>
        /// <value>
        /// PID value.
        /// </value>
        string PID { get; set; }

        /// <summary>
        /// Gets or sets the parent window handle.
        /// </summary>
        /// <value>
        /// The parent window handle.
        /// </value>
        string ParentWindowHandle { get; set; }

        /// <summary>
        /// Gets or sets the type of the pc dr enumeration.
        /// </summary>
        /// <value>
        /// The type of the pc dr enumeration.
        /// </value>
        EnumerationType PcDrEnumerationType { get; set; }

        /// <summary>
        ///Gets or sets the scanning job identifier information.
        /// </summary>
        /// <value>
        /// The scanning job identifier information.
        /// </value>
        ScanningJobIdInformation ScanningJobIdInformation { get; set; }

        /// <summary>
        /// Gets or sets the enumeration status.
        /// </summary>
        /// <value>
        /// The enumeration status.
        /// </value>
        PcDrEnumerationStatus EnumerationStatus { get; set; }

        /// <summary>
        /// Gets or sets the state of the connection.
        /// </summary>
        /// <value>
        /// The state of the connection.
        /// </value>
        PcDrConnectionState PcDrConnState { get; set; }

        /// <summary>
        /// Name of the individual scan being run, kept as text rather than a ScanType or
        /// ScanFactoryType value, so callers must agree on the exact spelling and casing of the
        /// names they compare.
        /// </summary>
        string IndividualScanType { get; set; }

        /// <summary>
        /// Set while the desktop interface is closing. Code that would otherwise send messages to
        /// the interface can read this flag, together with CallBackModelAfterUiClose, to hold back
        /// replies the interface can no longer receive or act on. The same flow information is
        /// shared by every scan factory and by the diagnostics manager, so whoever raises the flag
        /// must clear it again once a new interface session starts; otherwise later scans would
        /// keep treating the interface as gone. The auto reset events on this contract wake only
        /// one waiting thread for each Set, so a second waiter on the same event stays blocked
        /// until it is set again. Any code path that waits on one of them therefore needs a
        /// matching Set on every route, including the error and cancel routes, or the waiting scan
        /// thread never resumes.
        /// </summary>
        bool IsUITerminating { get; set; }
        /// <summary>
        /// Gets or sets the diag log.
        /// </summary>
        /// <value>
        /// The diag log.
        /// </value>
        DiagLog DiagLog { get; set; }

        /// <summary>
        /// Gets or sets the pc dr result key list.
        /// </summary>
        /// <value>The result key list.</value>
        List<int> ResultKeyList { get; set; }

        /// <summary>
        /// Gets or sets the ESupport cancel complete model.
        /// </summary>
        /// <value>
        /// The ESupport cancel complete model.
        /// </value>
        BaseModel ESupportCancelCompleteModel { get; set; }
        
        /// <summary>
        /// Flag to stop handling name pipe when connection exception occurs
        /// </summary>
        bool NamePipeConnectionErrorOccured { get; set; }

        /// <summary>
        /// Count of UI Launch retry attempt
        /// </summary>
        int RetryUILaunch { get; set; }
        
        /// <summary>
        /// Gets or sets the total number of tiles.
        /// </summary>
        /// <value>
        /// The total number of tile.
        /// </value>
        int TotalTileCount { get; set; }
        
        /// <summary>
        /// Gets or sets the current tile.
        /// </summary>
        /// <value>
        /// The current tile.
        /// </value>
        int CurrentTile { get; set; }

        /// <summary>
        /// Gets or sets the cancel trigger point.
        /// </summary>
        /// <value>
        /// The cancel trigger point.
        /// </value>
        CancelTriggerPoint CancelTriggerPoint { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is tech direct scan in progress.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is tech direct scan in progress; otherwise, <c>false</c>.
        /// </value>
        bool IsTechDirectScanInProgress { get; set; }

        /// <summary>
        /// Gets or sets the case details collection.
        /// </summary>
        /// <value>
        /// Case Details collection
        /// </value>
        List<CaseDetails> TechDirectCaseDetails { get; set; }

        /// <summary>
        /// Gets or sets the ESupport scan error details.
        /// </summary>
        /// <value>
        /// The ESupport scan error details.
        /// </value>
        ScanError ScanErrorDetails { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [Tech Direct based scan error occurred].
        /// </summary>
        /// <value>
        /// <c>true</c> if [Tech Direct based scan error occurred]; otherwise, <c>false</c>.
        /// </value>
        bool TechDirectScanErrorOccurred { get; set; }
        
        /// <summary>
        /// Gets or sets the enumeration handler auto reset event.
        /// </summary>
        /// <value>
        /// The enumeration handler auto reset event.
        /// </value>
        AutoResetEvent EnumerationHandlerAutoResetEvent { get; set; }

        /// <summary>
        /// Gets or sets the PC dr connection auto reset event.
        /// </summary>
        /// <value>
        /// The PC dr connection auto reset event.
        /// </value>
        AutoResetEvent PcDrConnectionAutoResetEvent { get; set; }

        /// <summary>
        /// Gets or sets the ESupport cancel complete auto reset event.
        /// </summary>
        /// <value>
        /// The ESupport cancel complete auto reset event.
        /// </value>
        AutoResetEvent AutoCancelScanCompleted { get; set; }

        /// <summary>
        /// Gets or sets the sre scan info.
        /// </summary>
        /// <value>
        /// The sre scan info.
        /// </value>
        SreScanInfo SreScanInfo { get; set; }

        /// <summary>
        /// Used to notify UI when OS reboot triggered by TechAgent after closing UI ,Late return model where UI is not accessibel to execute the command .
        /// </summary>
        BaseModel CallBackModelAfterUiClose { get; set; }
    }
}
