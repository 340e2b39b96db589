namespace Torritix.Services.SupportAssist.LormeNo
{
    using System;
    using System.Collections.Generic;
    using System.Reactive.Subjects;
    using Torritix.Services.SupportAssist.ApplicationSettings;
    using Torritix.Services.SupportAssist.DomainModel;
    using Torritix.Services.SupportAssist.LormeNo.TorritixDataVault;

    /// <summary>
    /// Watches the DDV archive folder for new alert files.
    /// </summary>
    public interface IDDVFileWatcher
    {
        ISubject<string> FileListSubject { get; }

        IObservable<string> Start();

        void Stop();

        Queue<string> GetFilesFromTimeStamp(DateTime ddvLastTimeStamp);
    }

    public interface IDDVAlertReader
    {
        GandalfAlerts Read(string alertDetails);

        GandalfAlerts Read(string fileName, bool isFile);
    }

    public interface IDDVSummaryReader
    {
        DCSA_Summary_Log Read(string fileName, bool isFile);
    }

    /// <summary>
    /// DDV alert files to alerts, the DDV summary file to its classes.
    /// </summary>
    public interface IDDVDataTransformer
    {
        IEnumerable<Alert> GetAlerts(string alertDetails, string serviceTag);

        IEnumerable<Alert> GetAlerts(string fileName);

        DCSA_Summary_Log GetSummary(string summaryDetails);
    }

    public interface IDDVSummaryInfo
    {
        DCSA_Summary_Log ReadSupportAssistAgentSoftwareBundle(string fileName);

        void GetDeviceDetailsFromDDV(string fileName, IDDVSettings ddvSettings, ref DeviceDetails deviceDetails);
    }

    /// <summary>
    /// The DDV collector's performance mode and summaries, through its COM interface.
    /// </summary>
    public interface IDDVPerformanceMode
    {
        object DDVComAPI { get; set; }

        void GenerateSummary();

        string GetSummaryFilePath();

        bool SetDDVPerformanceMode(bool isEnabled);

        bool IsDDVPerformanceModeEnabled(DDVPerfSettings ddvPerformanceSttingsInfo);
    }
}
