namespace Torritix.Services.SupportAssist.LormeNo.TorritixDataVault
{
    using System;
    using System.Xml.Serialization;

    // The rest of the DDV alert file's classes (GandalfAlerts and GandalfAlertsAlert are in
    // SummaryGenerated.cs): the rule type and the payload an alert carries, one of the elements
    // that GandalfAlertsAlert.Item names. Members are those DDVDataTransformer reads.

    [Serializable]
    public enum RuleTypes
    {
        PeriodicData,
        SingleSummary,
        TwoSummaries,
    }

    [Serializable]
    [XmlType(AnonymousType = true)]
    public class GandalfAlertsAlertPeriodicDataBSOD
    {
        public string BugCheck_String { get; set; }

        public string BugCheck_TopDriver_FriendlyName { get; set; }

        public string BugCheck_TopDriver_Version { get; set; }

        public string BugCheck_TopDriver_ImagePath { get; set; }
    }

    [Serializable]
    [XmlType(AnonymousType = true)]
    public class GandalfAlertsAlertPeriodicDataBattery
    {
        public string ePPID { get; set; }
    }

    [Serializable]
    [XmlType(AnonymousType = true)]
    public class GandalfAlertsAlertPeriodicDataBiosLog
    {
        public string EventCode { get; set; }
    }

    [Serializable]
    [XmlType(AnonymousType = true)]
    public class GandalfAlertsAlertPeriodicDataCableStatus
    {
        public string CableName { get; set; }
    }

    [Serializable]
    [XmlType(AnonymousType = true)]
    public class GandalfAlertsAlertPeriodicDataEPSA
    {
        public string Time { get; set; }

        public string ValidationCode { get; set; }

        public string ErrorCode { get; set; }
    }

    [Serializable]
    [XmlType(AnonymousType = true)]
    public class GandalfAlertsAlertSingleSummary
    {
        [XmlElement("SummaryData")]
        public GandalfAlertsAlertSingleSummarySummaryData[] SummaryData { get; set; }
    }

    /// <summary>
    /// One value of the collector's summary: where it is in the summary, and the value.
    /// </summary>
    [Serializable]
    [XmlType(AnonymousType = true)]
    public class GandalfAlertsAlertSingleSummarySummaryData
    {
        public string Path { get; set; }

        public string Data { get; set; }
    }

    [Serializable]
    [XmlType(AnonymousType = true)]
    public class GandalfAlertsAlertTwoSummaries
    {
        [XmlElement("SummaryData")]
        public GandalfAlertsAlertTwoSummariesSummaryData[] SummaryData { get; set; }
    }

    [Serializable]
    [XmlType(AnonymousType = true)]
    public class GandalfAlertsAlertTwoSummariesSummaryData
    {
        public string Path { get; set; }

        public string Data { get; set; }
    }
}
