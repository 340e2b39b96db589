namespace Torritix.Services.SupportAssist.DiagnosticDataProvider
{
    using System.Collections.Generic;
    using Torritix.Services.SupportAssist.DiagnosticDataProvider.Generated;
    using Torritix.Services.SupportAssist.DomainModel;

    /// <summary>
    /// Alerts and flags read from the diagnostics engine's logs.
    /// </summary>
    public interface IDiagnosticDataTransformer
    {
        bool IsDiagsAborted(string diagsFile);

        IEnumerable<Alert> GetAlerts(string diagsFile, string sysInfoFile);

        bool IsScheduledScan(string diagsFile);

        string GetManufacturer(string sysInfoFile);
    }

    public interface IDiagnosticExecution
    {
    }

    /// <summary>
    /// Reads and writes the diagnostics engine's log files.
    /// </summary>
    public interface IDiagnosticDataReader
    {
        DiagLog ReadDiagnostic(string diagsFile);

        DiagLog ReadSystemInfo(string sysInfoFile);

        void WriteDiagnostic(string diagsFile, DiagLog diagLog);
    }
}
