using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.UtilityFiles;
using System.Collections.Generic;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.Info
{
    /// <summary>
    /// Wrapping class for Diagnostic Scan Information
    /// </summary>
    public class DiagnosticScanInformation
    {


        #region Private Members

        /// <summary>
        /// Thread safe object for synchronization
        /// </summary>
        private object _syncObject = new object();
        
        /// <summary>
        /// Backing field of DiagnosticFlowType property
        /// </summary>
        private DiagnosticFlowType _diagnosticFlowType;

        /// <summary>
        /// Backing field of CurrentProcessingRequest property
        /// </summary>
        private BaseModel _currentProcessingRequest;

        /// <summary>
        /// Backing field for AlertFlowStatus Property
        /// </summary>
        private AlertFlowStatus _alertFlowStatus;

        /// <summary>
        /// Backing field for RunDiagsResult property
        /// </summary>
        private DiagsRunningInformation _diagsRunningInformation;

        /// <summary>
        /// Backing field of ScriptList property
        /// </summary>
        private List<string> _scriptList;

        /// <summary>
        /// Backing field for ScriptExecuted Property
        /// </summary>
        private int _scriptExecuted;

        /// <summary>
        /// Backing field for ResultsPath property
        /// </summary>
        private List<string> _resultsPath = new List<string>();

        #endregion

        #region Public Properties

        /// <summary>
        /// Indicates various flow types
        /// </summary>
        public DiagnosticFlowType DiagnosticFlowType
        {
            // All properties share one lock object, so each read or write is atomic on its own,
            // but a read followed by a write across two properties is not.
            get
            {
                lock (_syncObject)
                {
                    return _diagnosticFlowType;
                }
            }
            set
            {
                lock (_syncObject)
                {
                    _diagnosticFlowType = value;
                }
            }
        }

        /// <summary>
        /// Represents currently processing request model
        /// </summary>
        public BaseModel CurrentProcessingRequest
        {
            get
            {
                lock (_syncObject)
                {
                    return _currentProcessingRequest;
                }
            }
            set
            {
                lock (_syncObject)
                {
                    _currentProcessingRequest = value;
                }
            }
        }

        /// <summary>
        /// Indicates various flow types for ASBR
        /// </summary>
        public AlertFlowStatus AlertFlowStatus
        {
            get
            {
                lock (_syncObject)
                {
                    return _alertFlowStatus;
                }
            }
            set
            {
                lock (_syncObject)
                {
                    _alertFlowStatus = value;
                }
            }
        }

        /// <summary>
        /// Indicates Diagnostic Running Result status information
        /// </summary>
        public DiagsRunningInformation RunDiagsResult
        {
            get
            {
                lock (_syncObject)
                {
                    return _diagsRunningInformation;
                }
            }
            set
            {
                lock (_syncObject)
                {
                    _diagsRunningInformation = value;
                }
            }
        }

        /// <summary>
        /// Script List
        /// </summary>
        public List<string> ScriptList
        {
            get
            {
                lock (_syncObject)
                {
                    // Returns the live list instance rather than a copy; callers that add or
                    // remove items do so outside this lock.
                    return _scriptList;
                }
            }
            set
            {
                lock (_syncObject)
                {
                    _scriptList = value;
                }
            }
        }

        /// <summary>
        /// Script Executed
        /// </summary>
        public int ScriptExecuted
        {
            get
            {
                lock (_syncObject)
                {
                    return _scriptExecuted;
                }
            }
            set
            {
                lock (_syncObject)
                {
                    _scriptExecuted = value;
                }
            }
        }

        /// <summary>
        /// Scan result path collection
        /// </summary>
        public List<string> ResultsPath
        {
            get
            {
                lock (_syncObject)
                {
                    // The lock guards only the reference swap; enumerating or changing the
                    // returned list is not synchronized here.
                    return _resultsPath;
                }
            }
            set
            {
                lock (_syncObject)
                {
                    _resultsPath = value;
                }
            }
        }
        #endregion

        #region Construction

        /// <summary>
        /// private Consturctor
        /// </summary>
        private DiagnosticScanInformation()
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Constructor
        /// </summary>
        public DiagnosticScanInformation(DiagnosticFlowType diagnosticFlow, BaseModel requestedModel,List<string> scriptList = null)
        {
            // Assigns through the properties so the values are written under the same lock that
            // later readers take.
            DiagnosticFlowType = diagnosticFlow;
            CurrentProcessingRequest = requestedModel;
            // A null script list becomes an empty list, so ScriptList is never null right after
            // construction and callers can count or enumerate it without a check.
            ScriptList = scriptList == null ? new List<string>() : scriptList;
        }
        #endregion
    }
}
