namespace Torritix.Services.SupportAssist.DiagnosticDataProvider
{
    using System.IO;
    using System.Xml.Serialization;
    using Torritix.Services.SupportAssist.DiagnosticDataProvider.Generated;
    using Torritix.Services.SupportAssist.Logger;

    /// <summary>
    /// The diagnostics engine's log files (system info and scan results, both a DiagLog) through
    /// XmlSerializer. A missing file reads as no log (null); a file that is not a log throws.
    /// </summary>
    public class DiagnosticDataReader : IDiagnosticDataReader
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(DiagnosticDataReader));
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(DiagLog));

        public DiagLog ReadDiagnostic(string diagsFile)
        {
            return Read(diagsFile);
        }

        public DiagLog ReadSystemInfo(string sysInfoFile)
        {
            return Read(sysInfoFile);
        }

        public void WriteDiagnostic(string diagsFile, DiagLog diagLog)
        {
            string folder = Path.GetDirectoryName(diagsFile);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
            using (var writer = new StreamWriter(diagsFile))
            {
                Serializer.Serialize(writer, diagLog);
            }
        }

        private static DiagLog Read(string file)
        {
            if (!File.Exists(file))
            {
                Logger.Error("Diagnostics log " + file + " doesn't exist");
                return null;
            }
            using (var reader = new StreamReader(file))
            {
                return (DiagLog)Serializer.Deserialize(reader);
            }
        }
    }
}
