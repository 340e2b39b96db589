namespace Torritix.Services.SupportAssist.DomainModel
{
    using System;
    public class TorritixConnectDetails
    {
        public string Passcode { get; set; }

        public Boolean SATCStatus { get; set; }

        public Boolean OpenCaseStatus { get; set; }

        /// <summary>
        /// Nullable: null is a third state, distinct from false, unlike the other status flags.
        /// </summary>
        public Boolean? TorritixConnectStatus { get; set; }

        public Boolean FileUploadStatus { get; set; }

        public DateTime TorritixConnectTimeStamp { get; set; }

        public DateTime ToolKitTimeStamp { get; set; }


        /// <summary>
        /// to identify the flow id
        /// </summary>
        public string Type { get; set; }

    }
    /// <summary>
    /// Every field is a string here, including satcStatus, which is a bool on
    /// TorritixConnectDetails.
    /// </summary>
    public class TorritixConnectDetailsResponse
    {
        public string serviceTag { get; set; }
        public string type { get; set; }
        public string passcode { get; set; }
        public string satcStatus { get; set; }
        public string openSR { get; set; }
    }
}
