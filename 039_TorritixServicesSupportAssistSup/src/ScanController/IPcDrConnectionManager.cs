using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController
{
    /// <summary>
    /// This interface defines the contract for PCDR connection manager
    /// </summary>
    public interface IPcDrConnectionManager
    {
        /// <summary>
        /// Initializes the pc dr connection and enumeration.
        /// </summary>
        /// <param name="enumerationRequestingPoint">The enumeration requesting point.</param>
        /// <param name="requestToRunAfterEnumeration">The request to run after enumeration.</param>
        /// <param name="enumerationRequired">Used to check If true , When Enumeration has been already  Completed and we want to continue with it.</param>
        /// <param name="enumerationMode"></param>
        /// <returns></returns>
        void InitializePcDrConnectionAndEnumeration(EnumerationRequestingPoint enumerationRequestingPoint ,
            BaseModel requestToRunAfterEnumeration = null, bool enumerationRequired = false , EnumerationType enumerationMode = EnumerationType.Default);

        /// <summary>
        /// Does the enumeration.
        /// </summary>
        /// <param name="enumerationRequestingPoint">The enumeration requesting point.</param>
        /// <param name="requestToRunAfterEnumeration">The request to run after enumeration.</param>
        /// <param name="enumerationMode"></param>
        /// <returns></returns>
        void DoEnumeration(EnumerationRequestingPoint enumerationRequestingPoint , BaseModel requestToRunAfterEnumeration = null, EnumerationType enumerationMode = EnumerationType.Default);

        /// <summary>
        /// Gets or sets the enumeration requesting point.
        /// </summary>
        /// <value>
        /// Where the Enumeration is triggered from 
        /// </value>
        EnumerationRequestingPoint EnumerationRequestingPoint { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [enumeration requested].
        /// </summary>
        /// <value>
        /// <c>true</c> if [enumeration requested]; otherwise, <c>false</c>.
        /// </value>
        bool EnumerationRequested { get; set; }
        
        /// <summary>
        /// Gets or sets a value indicating whether [initialize message received].
        /// </summary>
        /// <value>
        /// <c>true</c> if [initialize message received]; otherwise, <c>false</c>.
        /// </value>
        bool InitMessageReceived { get; set; }

        /// <summary>
        /// Sets the enumeration completed.
        /// </summary>
        void SetEnumerationCompleted();

        /// <summary>
        /// Sets a value indicating whether [session closed].
        /// </summary>
        /// <value>
        ///   <c>true</c> if session is already closed; otherwise, <c>false</c>.
        /// </value>
        bool SessionClosed { set; }

        /// <summary>
        /// Determines whether [is enumeration running].
        /// </summary>
        /// <returns>
        ///   <c>true</c> if [is enumeration running]; otherwise, <c>false</c>.
        /// </returns>
        bool IsEnumerationRunning();

        /// <summary>
        /// Clears the enumeration data.
        /// </summary>
        void FlushEnumerationData();

        /// <summary>
        /// Gets or sets the call back model.
        /// </summary>
        /// <value>
        /// The call back model.
        /// </value>
        BaseModel CallBackModel { get; set; }
        
        /// <summary>
        /// Invokes the callback model.
        /// </summary>
        void InvokeCallBackModel();

        /// <summary>
        /// Gets the session connection status
        /// </summary>
        PcDrConnectionState PcDrConnectionState { get; }
    }
}
