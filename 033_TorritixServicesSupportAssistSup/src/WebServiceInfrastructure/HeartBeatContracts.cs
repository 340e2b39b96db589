// The heartbeat web service contract: the daily device report and the server's reply, which may ask
// for a warranty refresh and name configuration files (rule lists, catalog) by checksum.
namespace Torritix.Services.SupportAssist.WebServiceInfrastructure
{
    using System;
    using System.Collections.Generic;
    using Torritix.Services.SupportAssist.DomainModel;
    using Torritix.Services.SupportAssist.LormeNo.TorritixDataVault;

    public interface IHeartBeatService
    {
        /// <summary>
        /// Sends the report (and the software bundle of the latest DDV summary, when there is one); null
        /// when the server can't be reached or refuses.
        /// </summary>
        HBResponseDetails SendHeartBeat(HBRequestDetails hbRequestDetails, DCSA_Summary_Log softwareBundle);
    }

    public class HBRequestDetails
    {
        public DeviceDetails DeviceDetails { get; set; }

        public bool IsRegistered { get; set; }

        public List<Alert> Alerts { get; set; }

        public List<ScanResult> SoftwareScanDetails { get; set; }

        /// <summary>
        /// Application crashes and blue screens of the last 24 hours.
        /// </summary>
        public int ApplCrash { get; set; }

        public bool UploadSetting { get; set; }

        public DateTime LastQueriedEntitlementDate { get; set; }
    }

    public class HBResponseDetails
    {
        public bool Status { get; set; }

        /// <summary>
        /// The server asks the agent to refresh its warranty.
        /// </summary>
        public bool CallWarranty { get; set; }

        public CheckSumHBResponse checksumHBResponse { get; set; }
    }

    /// <summary>
    /// The configuration files the server offers, per kind; the agent takes the first entry whose WMI
    /// filter matches this machine and downloads it when its checksum differs from the stored one.
    /// </summary>
    public class CheckSumHBResponse
    {
        public List<CheckSumHBResponseDetails> BlackList { get; set; }

        public List<CheckSumHBResponseDetails> HotList { get; set; }

        public List<CheckSumHBResponseDetails> GreyList { get; set; }

        public List<CheckSumHBResponseDetails> CatalogList { get; set; }
    }

    public class CheckSumHBResponseDetails
    {
        /// <summary>
        /// A WQL query that must return something on this machine ("*": any machine).
        /// </summary>
        public string Filter { get; set; }

        public string CheckSum { get; set; }

        public string URL { get; set; }
    }
}
