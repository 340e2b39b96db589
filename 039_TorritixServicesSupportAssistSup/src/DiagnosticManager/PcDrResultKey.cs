namespace Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager
{
    /// <summary>
    /// This enum defines the result of the scanning 
    /// </summary>
    public enum PcDrResultKey
    {
        /// <summary>
        /// Pass Status
        /// </summary>
        PASS = 0,

        /// <summary>
        /// License authentication failed
        /// </summary>
        LICENSEAUTHENTICATIONFAILED = 100,

        /// <summary>
        /// Unknown Error
        /// </summary>
        UNKNOWNERROR = 0,

        /// <summary>
        /// Test not run error
        /// </summary>
        TESTNOTSTARTED = 111,

        /// <summary>
        /// Internal error
        /// </summary>
        INTERNALERROR = 0,

        /// <summary>
        /// Fail 
        /// </summary>
        FAIL = 0,

        /// <summary>
        /// User aborted the scanning
        /// </summary>
        USERABORTED = 0,

        /// <summary>
        /// Device busy
        /// </summary>
        DEVICEBUSY = 0,

        /// <summary>
        /// Insufficient previlidge 
        /// </summary>
        INSUFFICIENTPRIVILEGE = 100,

        /// <summary>
        /// Not supported operation
        /// </summary>
        NOTSUPPORTED = 110,

        /// <summary>
        /// Cannot schedule
        /// </summary>
        CANNOTRUN = 0,

        /// <summary>
        /// Bad params
        /// </summary>
        BADPARAMS = 1,

        /// <summary>
        /// No media error
        /// </summary>
        NOMEDIA = 0,

        /// <summary>
        /// No device error
        /// </summary>
        NODEVICE = 111,

        /// <summary>
        /// Execution Failed
        /// </summary>
        EXECFAILED = 0,

        /// <summary>
        /// Module failed to start
        /// </summary>
        MODULEFAILEDTOSTART = 0,

        /// <summary>
        /// Maximum execution time exceeded
        /// </summary>
         MAXTIMEEXCEEDED = 0,

        /// <summary>
        /// Test Exited Abnormally
        /// </summary>
        EXITEDABNORMALLY = 0,

        /// <summary>
        /// Incorrect media is placed
        /// </summary>
        INCORRECTMEDIA = 0,

        /// <summary>
        /// No Cable
        /// </summary>
        NOCABLE = 0,

        /// <summary>
        /// No internet connection
        /// </summary>
        NOCONNECTION = 0,

        /// <summary>
        /// Device cannot be tested
        /// </summary>
        DEVICENOTTESTABLE = 0,

        /// <summary>
        /// Device Disabled
        /// </summary>
        DEVICEDISABLED = 0,

        /// <summary>
        /// Configuration Error
        /// </summary>
        MISCONFIGURED = 0,

        /// <summary>
        /// Devicing testing blocked
        /// </summary>
        DEVICETESTINGBLOCKED = 107,

        /// <summary>
        /// No Dialing Tone error - used in Fax test 
        /// </summary>
        NODIALTONE = 0,

        /// <summary>
        /// No Signal error - used in Fax test 
        /// </summary>
        NOSIGNAL = 0,

        /// <summary>
        /// Low Signal Strength error - used in Fax test 
        /// </summary>
        LOWSIGNALSTRENGTH = 0,

        /// <summary>
        /// Warning
        /// </summary>
        WARNING = 0,

        /// <summary>
        /// Indeterminate
        /// </summary>
        INDETERMINATE = 0,

        /// <summary>
        /// Skipped
        /// </summary>
        SKIPPED = 0,

        /// <summary>
        /// Completed
        /// </summary>
        COMPLETED = 0,

        /// <summary>
        /// Testing Halted
        /// </summary>
        TESTINGHALTED = 0,

        /// <summary>
        /// Device halted testing
        /// </summary>
        DEVICEABORTED = 0,

        /// <summary>
        /// Time exceeded while testing 
        /// </summary>
        TIMEDOUT = 0
    }
}
