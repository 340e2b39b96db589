// Stand-in for the vendor telemetry client (TelemetryLogger of the companion service's SDK) that 029's
// MetricsDelivery sends its engagement events through. The telemetry service is not here: each event
// is appended as one line "<app name> <version> <event name> <data as JSON>" to the file named by
// TELEMETRY_LOG (default Telemetry.log in the working folder). A failed write faults the send.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace Evritra.VantageService.Utilities.TelemetryClient
{
    public class TelemetryLogger
    {
        private static readonly object g_fileLock = new object();
        private readonly string _appName;
        private readonly string _version;
        private readonly string _appKey;

        public TelemetryLogger(string appName, string version, string appKey)
        {
            _appName = appName;
            _version = version;
            _appKey = appKey;
        }

        public Task<bool> LogEvent(string eventName, object data, object options)
        {
            return Task.Run(() =>
            {
                string path = Environment.GetEnvironmentVariable("TELEMETRY_LOG");
                string line = _appName + " " + _version + " " + eventName + " " + ToJson(data);
                lock (g_fileLock)
                {
                    File.AppendAllText(string.IsNullOrEmpty(path) ? "Telemetry.log" : path, line + Environment.NewLine);
                }
                return true;
            });
        }

        private static string ToJson(object data)
        {
            if (data == null)
                return "null";
            var pairs = data.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Select(p => Quote(p.Name) + ":" + Quote(Convert.ToString(p.GetValue(data, null))));
            return "{" + string.Join(",", pairs) + "}";
        }

        private static string Quote(string s)
        {
            return "\"" + (s ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }
    }
}
