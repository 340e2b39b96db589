// Stand-in for the DDV collector service reached through COM (DDVCollectorSvcApiLib2): under Mono there
// is no COM, so the agent creates this class directly. The collector's state lives in a folder (the
// DDV_COLLECTOR_HOME environment variable, else DDVCollector under the temp folder): the applications
// that asked for performance mode, one a line, and a Summary folder for the summaries it writes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace DDVCollectorSvcApiLib2
{
    public interface IDDVGenSummary2
    {
        void GenerateSummary();
    }

    public interface IDDVInfo2
    {
        string GetSummaryFolder();
    }

    public interface IDDVConfig2
    {
        void TurnOnPerformanceMode(string applicationName);

        void TurnOffPerformanceMode(string applicationName);
    }

    public class DDVComInterface2Class : IDDVGenSummary2, IDDVInfo2, IDDVConfig2
    {
        private static readonly object Lock = new object();

        private static string Home
        {
            get
            {
                string home = Environment.GetEnvironmentVariable("DDV_COLLECTOR_HOME");
                return string.IsNullOrEmpty(home) ? Path.Combine(Path.GetTempPath(), "DDVCollector") : home;
            }
        }

        private static string PerformanceModeFile => Path.Combine(Home, "PerformanceMode.txt");

        /// <summary>
        /// Writes a summary of what this machine tells about itself into the summary folder.
        /// </summary>
        public void GenerateSummary()
        {
            string file = Path.Combine(GetSummaryFolder(), $"{Environment.MachineName}_DCSA_Summary_{DateTime.Now:yyyyMMddHHmmss}.xml");
            new XDocument(new XElement("DCSA_Summary_Log",
                new XElement("Hardware_Info",
                    new XElement("Hostname", Environment.MachineName),
                    new XElement("Operating_System_Information",
                        new XElement("OSArchitecture", Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit"))))).Save(file);
        }

        public string GetSummaryFolder()
        {
            string folder = Path.Combine(Home, "Summary");
            Directory.CreateDirectory(folder);
            return folder;
        }

        public void TurnOnPerformanceMode(string applicationName)
        {
            Update(names => names.Add(applicationName));
        }

        public void TurnOffPerformanceMode(string applicationName)
        {
            Update(names => names.Remove(applicationName));
        }

        private static void Update(Action<ISet<string>> change)
        {
            lock (Lock)
            {
                Directory.CreateDirectory(Home);
                var names = new SortedSet<string>(File.Exists(PerformanceModeFile) ? File.ReadAllLines(PerformanceModeFile) : new string[0]);
                change(names);
                File.WriteAllLines(PerformanceModeFile, names.ToArray());
            }
        }
    }
}
