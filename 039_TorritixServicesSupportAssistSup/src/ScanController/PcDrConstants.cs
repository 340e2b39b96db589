namespace Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController
{
    /// <summary>
    /// Cons
    /// </summary>
    public class PcDrConstants
    {
        /// <summary>
        /// Time to wait for enumeration message
        /// </summary>
        public const int TIMETOWAITFORENUMERATIONMSG = 2;

        /// <summary>
        /// time to wait for establishing name pipe connection with PCDr
        /// </summary>
        public const int TIMETOWAITFORNAMEPIPEMESSAGECONN = 2;


        /// <summary>
        /// value holds whether the request to be canceled.
        /// </summary>
        public const string PcDrScanCanceledString = "Canceled";


        /// <summary>
        /// try out time to run PcDr SetFeatureMappingInformation
        /// </summary>
        public const int PcDrBlockingCallTryOutTime = 30;

        /// <summary>
        /// Maximum time to wait to complete the factory process ( feature mapping)
        /// </summary>
        public const byte MAX_WAITING_TIMEOUT_FOR_FACTORY_COMPLETION_IN_MIN = 20;

        /// <summary>
        /// Feature Mapping variable to send gmp application type.
        /// </summary>
        public const string FeatureMappingInfoString = "FeatureMappingInfo";
    }
}
