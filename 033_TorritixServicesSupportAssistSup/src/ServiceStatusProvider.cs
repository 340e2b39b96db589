/*
 * Tracks the status of four named services between calls and writes a JSON record whenever one is
 * found for the first time or its status has changed. The static snapshot existingServices holds
 * the previous call's services and is shared by all instances. On the first call every one of the
 * four that is installed gets a record; later calls write only changes. WriteJSONFile deletes the
 * status file when it grows past 10000 bytes and then hands a three-field record to
 * JsonFileWriter.
 */
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceProcess;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    /// <summary>
    /// Class to retrive the status of DDV Services
    /// </summary>
    public class ServiceStatusProvider : IServiceStatusProvider
    {
        /// <summary>
        /// Property to store logger object
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(ServiceStatusProvider), string.Empty);

        /// <summary>
        /// property to store the service objects
        /// </summary>
        static ServiceController[] existingServices = null;

        /// <summary>
        /// Method to compare the service objects with existing services and update the JSON file
        /// </summary>
        /// <param name="path"></param>
        public void UpdateTorritixSpecificServices(string path)
        {
            try
            {
                Logger.Info("UpdateTorritixSpecificServices started");
                // A fresh list of every installed service on the machine, compared against the
                // stored snapshot below.
                ServiceController[] ddvServices = ServiceController.GetServices();
                        
                // Matches ServiceName ignoring case; if the service is not installed this is null
                // and no record is written.
                ServiceController serviceStatus = ddvServices.Where(svc => svc.ServiceName.Equals("DDVDATACollector", StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();

                // With no snapshot yet, this stays null and counts as a change.
                ServiceController existingServiceStatus = existingServices == null ? null : existingServices.Where(svc => svc.ServiceName.Equals("DDVDATACollector", StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();

                // For example, Running in the snapshot and Stopped now writes a record, while
                // Running in both writes nothing.
                if (serviceStatus != null && (existingServiceStatus == null || existingServiceStatus.Status != serviceStatus.Status))
                {
                    // The timestamp is UTC, written as day/month/year with a 24-hour time.
                    WriteJSONFile(serviceStatus.ServiceName, serviceStatus.Status.ToString(), DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy HH:mm:ss"), path);
                }

                ServiceController serviceStatus1 = ddvServices.Where(svc => svc.ServiceName.Equals("DDVRulesProcessor", StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();

                ServiceController existingServiceStatus1 = existingServices == null ? null : existingServices.Where(svc => svc.ServiceName.Equals("DDVRulesProcessor", StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();

                if (serviceStatus1 != null && (existingServiceStatus1 == null || existingServiceStatus1.Status != serviceStatus1.Status))
                {
                    WriteJSONFile(serviceStatus1.ServiceName, serviceStatus1.Status.ToString(),DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy HH:mm:ss"), path);
                }

                // Same check as above for this service; the name is compared case-insensitively.
                ServiceController serviceStatus2 = ddvServices.Where(svc => svc.ServiceName.Equals("DDVCollectorSVCAPi", StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();

                ServiceController existingServiceStatus2 = existingServices == null ? null : existingServices.Where(svc => svc.ServiceName.Equals("DDVCollectorSVCAPi", StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();

                if (serviceStatus2 != null && (existingServiceStatus2 == null || existingServiceStatus2.Status != serviceStatus2.Status))
                {
                    WriteJSONFile(serviceStatus2.ServiceName, serviceStatus2.Status.ToString(),DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy HH:mm:ss"), path);
                }

                // This value is matched against ServiceName, not the display name.
                ServiceController serviceStatus3 = ddvServices.Where(svc => svc.ServiceName.Equals("Torritix Hardware Support", StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();

                ServiceController existingServiceStatus3 = existingServices == null ? null : existingServices.Where(svc => svc.ServiceName.Equals("Torritix Hardware Support", StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();

                if (serviceStatus3 != null && (existingServiceStatus3 == null || existingServiceStatus3.Status != serviceStatus3.Status))
                {
                    WriteJSONFile(serviceStatus3.ServiceName, serviceStatus3.Status.ToString(),DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy HH:mm:ss"), path);
                }
                // The snapshot is replaced only after all four checks. If one of them throws, the
                // older snapshot is kept and compared on the next call.
                existingServices = ddvServices;
                Logger.Info("UpdateTorritixSpecificServices Ended");
            }
            catch (Exception ex)
            {
                Logger.Error($"Unexpected error occured during UpdateTorritixSpecificServices JSON : {ex.Message}");
            }
        }

         /// <summary>
         /// method to write the JSON file
         /// </summary>
         /// <param name="serviceName"></param>
         /// <param name="status"></param>
         /// <param name="timestamp"></param>
         /// <param name="path"></param>
        private void WriteJSONFile(string serviceName, string status, string timestamp, string path)
        {
            try
            {
                FileInfo fi1 = new FileInfo(Path.Combine(path, "SupportAssistServiceStatus.json"));
                // File.Exists is checked first so that Length is read only for an existing file,
                // since reading it for a missing file would throw. Over 10000 bytes the file is
                // deleted and starts again.
                if (File.Exists(Path.Combine(path, "SupportAssistServiceStatus.json")) && fi1.Length > 10000)
                {
                    File.Delete(Path.Combine(path, "SupportAssistServiceStatus.json"));
                }
                // Each record has exactly three keys: ServiceName, Status and TimeStamp.
                Dictionary<string, string> pair = new Dictionary<string, string>();
                pair.Add("ServiceName", serviceName);
                pair.Add("Status", status);
                pair.Add("TimeStamp", timestamp);

                JsonFileWriter.WriteJsonFileData(Path.Combine(path, "SupportAssistServiceStatus.json"), pair);
            }
            catch (Exception ex)
            {
                // Write failures are logged and not rethrown, so UpdateTorritixSpecificServices
                // goes on to check the remaining services.
                Logger.Error($"Unexpected error occured during writing JSON : {ex.Message}");
            }

        }
    }
}
