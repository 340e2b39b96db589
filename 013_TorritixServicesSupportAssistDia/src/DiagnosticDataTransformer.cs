/*
 * Turns the parsed diagnostic and system-info results returned by IDiagnosticDataReader into Alert
 * objects, and answers simple questions about a diagnostic run. GetAlerts first reads the
 * system-info file to map device indexes to ePPID values. It then reads the diagnostic file and,
 * for each FAIL result in a test run, builds one alert per test in that run. The alert sequence is
 * lazy, so ToAlert, and with it the DataAccess service-tag lookup, runs only as the caller
 * enumerates it. The other public methods use the same reader to report an aborted run, a
 * scheduled scan or the manufacturer.
 */
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DiagnosticDataProvider.Generated;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SystemDetailsProvider;
using Torritix.Services.SupportAssist.UtilityFiles;
using Unity;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Torritix.Services.SupportAssist.DiagnosticDataProvider
{
    /// <summary>
    /// Include methods for PCDR diagnostics data read, transformation and alert extraction
    /// </summary>
    public class DiagnosticDataTransformer : IDiagnosticDataTransformer
    {
        #region Private Read-Only Data

        /// <summary>
        /// Source of both the diagnostic log and the system-info log; every public method reads
        /// through it, so each call re-reads its file.
        /// </summary>
        private readonly IDiagnosticDataReader _diagnosticDataReader;
        private readonly IDeviceDetailsProvider _deviceDetailsProvider;
        /// <summary>
        /// Fallback returned by GetManufacturer when no Manufacturer property value is found.
        /// </summary>
        private const string Manufacturer = "Torritix Inc.";

        #endregion Private Read-Only Data

        #region Private Data

        private static readonly ILogger Logger = LogManager.GetLogger(typeof(DiagnosticDataTransformer), "");

        #endregion Private Data

        #region Public Properties

        /// <summary>
        /// Filled by the Unity container through property injection after the constructor runs. It
        /// must be set before the alerts from GetAlerts are enumerated, because ToAlert calls it
        /// for every alert.
        /// </summary>
        [Dependency]
        public IDataAccess DataAccess { get; set; }

        #endregion Public Properties

        #region Public Methods


        /// <summary>
        /// Whehther Diags was aborted or not
        /// </summary>
        /// <param name="diagsFile">Diags file path</param>      
        /// <returns>Flag indicating whehther Diags was aborted or not</returns>
        public bool IsDiagsAborted(string diagsFile)
        {
            try
            {
                // Any exception from here to the end of the try, including a failed read, is
                // logged and reported as not aborted (false).
                var diagsLog = _diagnosticDataReader.ReadDiagnostic(diagsFile);

                // A missing log, DiagInfo or first TestRun counts as aborted. An empty DiagInfo
                // array makes the index throw instead, which reaches the catch and yields false.
                if (diagsLog == null || diagsLog.DiagInfo == null || diagsLog.DiagInfo[0].TestRun == null)
                    return true;

                // Looks through every test result of every test run for the text USER ABORTED,
                // ignoring case; Any stops at the first match.
                if (diagsLog.DiagInfo.Where(diaginfo => diaginfo.TestRun != null).SelectMany(diaginfo => diaginfo.TestRun, (diaginfo, testRunType) => new { diaginfo, testRunType })
                        .Where(x => x.testRunType.Items != null).Select(x => new { x, testResultTypes = x.testRunType.Items.OfType<TestResultType>() })
                        .Where(x => x.testResultTypes != null)
                        .SelectMany(x => x.testResultTypes, (x, testResultType) => new { x, testResultType })
                        .Where(x => x.testResultType.EnglishResult.Equals("USER ABORTED", StringComparison.OrdinalIgnoreCase))
                        .Select(x => x.x.x.testRunType).Any())
                {
                    return true;
                }
            }
            catch (Exception)
            {
                Logger.Error("Error occured during checking of Diags abortion");
            }
            return false;
        }

        #endregion Public Methods

        #region Constructor

        /// <summary>
        /// Initializes the instance of DiagnosticDataTransformer class
        /// </summary>
        /// <param name="diagnosticDataReader"></param>
        /// <param name="detailsProvider"></param>
        public DiagnosticDataTransformer(IDiagnosticDataReader diagnosticDataReader, IDeviceDetailsProvider detailsProvider)
        {
            // Both collaborators are required, so a null argument fails construction at once
            // rather than on first use.
            if (diagnosticDataReader == null)
                throw new ArgumentNullException("diagnosticDataReader");

            if (detailsProvider == null)
                throw new ArgumentNullException("detailsProvider");

            _diagnosticDataReader = diagnosticDataReader;
            _deviceDetailsProvider = detailsProvider;
        }

        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// Gets the Diagnostic data
        /// </summary>
        /// <param name="diagsFile">Input Diags File path </param>
        /// <param name="sysInfoFile">Input System Info file path</param>
        /// <returns>IEnumerable<Alert></returns>
        public IEnumerable<Alert> GetAlerts(string diagsFile, string sysInfoFile)
        {
            // The system info is read and parsed before the diagnostic file, so a missing
            // diagnostic file is only detected after this work is done.
            var sysInfoResult = _diagnosticDataReader.ReadSystemInfo(sysInfoFile);
            Dictionary<int, string> ePpids = GetePpid(sysInfoResult);

            var diagsResult = _diagnosticDataReader.ReadDiagnostic(diagsFile);

            if (diagsResult == null || diagsResult.DiagInfo == null)
                throw new InvalidDataException("Diagnostic Data is Missing");

            // Returns a deferred query, so errors inside ToAlert surface during enumeration, not
            // here.
            return GetFailedTestAlerts(diagsResult, ePpids);
        }

        /// <summary>
        /// Gets whether Diags run is Scheduled Scan or not
        /// </summary>
        /// <param name="diagsFile">file path of Diags file</param>
        /// <returns>Flag indicating scheduled Scan</returns>
        public bool IsScheduledScan(string diagsFile)
        {
            var diagsResult = _diagnosticDataReader.ReadDiagnostic(diagsFile);

            if (diagsResult == null || diagsResult.DiagInfo == null)
                throw new InvalidDataException("Diagnostic Data is Missing");

            // Matches any test item whose text contains scheduledscan. GetFailedTestAlerts uses
            // the narrower scheduledscan-v2 match, so the two can disagree for the same file.
            return IsScheduleScan(diagsResult);
        }

        /// <summary>
        /// Gets the manufacturer
        /// </summary>
        /// <param name="sysInfoFile">system info file path</param>
        /// <returns>manufacturer</returns>
        public string GetManufacturer(string sysInfoFile)
        {
            var sysResult = _diagnosticDataReader.ReadSystemInfo(sysInfoFile);

            // Only top-level DeviceType entries of SysInfo are searched; child devices are not.
            var devices = sysResult.SysInfo.OfType<DeviceType>();

            string manufacturer = Manufacturer; //Keep Torritix as an default manufacturer

            // Only the first device that has a property list is consulted, because of the break.
            // If it has no property named exactly Manufacturer (case-sensitive), the default is
            // kept.
            foreach (var deviceType in devices)
            {
                if (deviceType.Property == null)
                    continue;

                manufacturer = deviceType.Property.FirstOrDefault(x => x.name.Equals("Manufacturer"))?.Value[0] ?? Manufacturer;
                break;
            }

            return manufacturer;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Builds a map from device index to ePPID from the child devices of each top-level
        /// DeviceType. Any exception is logged and the entries gathered so far are returned.
        /// </summary>
        private Dictionary<int, string> GetePpid(DiagLog sysResult)
        {
            Dictionary<int, string> ePpid = new Dictionary<int, string>();

            try
            {
                foreach (DeviceType devices in sysResult.SysInfo.OfType<DeviceType>())
                {
                    if (devices.Device == null)
                        continue;

                    foreach (DeviceType device in devices.Device)
                    {
                        if (device.Property == null)
                            continue;

                        // Property names are matched case-insensitively on containing eppid.
                        foreach (PropertyType property in device.Property.Where(property => !string.IsNullOrEmpty(property.name) && property.name.ToLower().Contains("eppid")))
                        {
                            // An empty top-level value falls back to nested eppid properties with
                            // non-empty values. For example, device 2 with an empty ePPID property
                            // holding a nested ePPID of X1 yields {2: X1}. When a device has
                            // several matches, the last one written wins.
                            if (string.IsNullOrEmpty(property.Value[0]))
                            {
                                if (property.Property == null)
                                    continue;

                                foreach (PropertyType nestedProperty in property.Property.Where(nestedProerty => !string.IsNullOrEmpty(nestedProerty.name) && nestedProerty.name.ToLower().Contains("eppid")).Where(nestedProerty => !string.IsNullOrEmpty(nestedProerty.Value[0])))
                                {
                                    if (ePpid.ContainsKey(device.index))
                                        ePpid[device.index] = nestedProperty.Value[0];
                                    else
                                        ePpid.Add(device.index, nestedProperty.Value[0]);
                                }
                            }
                            else
                            {
                                if (ePpid.ContainsKey(device.index))
                                    ePpid[device.index] = property.Value[0];
                                else
                                    ePpid.Add(device.index, property.Value[0]);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Faile to parse the PcDoctor sysinfo eppid", ex);
            }
            return ePpid;
        }

        private bool IsScheduleScan(DiagLog diagsResult)
        {
            bool isScheduleScan = false;

            // Get the Tests element in diags results where Diag info type
            // is not null
            foreach (DiagInfoType diagInfoType in diagsResult.DiagInfo.Where(diagInfoType => diagInfoType.Tests != null))
            {
                // Item text is lower-cased before matching, so ScheduledScan in any casing counts.
                if (diagInfoType.Tests.Items.Any(item => item.ToString().ToLower().Contains("scheduledscan")))
                    isScheduleScan = true;
            }

            return isScheduleScan;
        }

        private IEnumerable<Alert> GetFailedTestAlerts(DiagLog diagsResult, Dictionary<int, string> eppids)
        {
            bool isScheduleScan = false;

            // Get the Tests element in diags results where Diag info type
            // is not null
            foreach (DiagInfoType diagInfoType in diagsResult.DiagInfo.Where(diagInfoType => diagInfoType.Tests != null))
            {
                // Computed eagerly, when the method is called, and captured for every alert built
                // later.
                if (diagInfoType.Tests.Items.Any(item => item.ToString().ToLower().Contains("scheduledscan-v2")))
                {
                    isScheduleScan = true;
                }
            }
            //Get the Failed Tests (Alert conditions)
            return diagsResult.DiagInfo
                .Where(diaginfo => diaginfo.TestRun != null)
                .SelectMany(diaginfo => diaginfo.TestRun, (diaginfo, testRunType) => new { diaginfo, testRunType })
                .Where(x => x.testRunType.Items != null)
                .Select(x => new { x, testResultTypes = x.testRunType.Items.OfType<TestResultType>() })
                .Where(x => x.testResultTypes != null)
                .SelectMany(x => x.testResultTypes, (x, testResultType) => new { x, testResultType })
                .Where(x => x.testResultType.EnglishResult.Equals("FAIL", StringComparison.OrdinalIgnoreCase))
                .Select(x => x.x.x.testRunType)
                .Where(testRunType => testRunType.Items != null)
                .Select(testRunType => new { testRunType, testTypes = testRunType.Items.OfType<TestType>() })
                .SelectMany(x => x.testTypes, (x, testType) => new { x, testType })
                .Select(x => new { x, deviceType = x.x.testRunType.Items.OfType<DeviceType>().FirstOrDefault() })
                .Select(x => new { x, actionType = x.x.x.testRunType.Items.OfType<ActionType>().FirstOrDefault() })
                .Where(x => x.x.deviceType != null && x.actionType != null)
                .Select(x => ToAlert(x.x.x.x.testRunType, x.x.x.testType, x.x.deviceType, x.actionType, isScheduleScan, eppids));
        }

        private Alert ToAlert(TestRunType testRunType, TestType testType, DeviceType deviceType, ActionType actionType, bool isScheduleScan, Dictionary<int, string> eppids)
        {
            // The trap id is the GUID text before the first underscore: AB_12 gives AB, and a GUID
            // without an underscore is kept whole.
            string trapId = string.Empty;

            if (!string.IsNullOrEmpty(testType.GUID))
            {
                trapId = testType.GUID.Split('_')[0];
            }

            string eventId = string.Empty;
            if (testRunType != null)
            {
                // ItemsElementName runs parallel to Items, so counter holds the position of the
                // matching item. Only the first CustomerErrorCode entry is used.
                var counter = 0;

                if (testRunType.ItemsElementName != null)
                {
                    foreach (var item in testRunType.ItemsElementName)
                    {
                        if (item == ItemsChoiceType1.CustomerErrorCode)
                        {
                            var customerErrorCodeObject = testRunType.Items[counter];

                            var customerErrorCode = customerErrorCodeObject as string;

                            if (string.IsNullOrEmpty(customerErrorCode))
                                break;

                            // Keeps the text before the first hyphen: AB-12 gives AB.
                            eventId = customerErrorCode.Split('-')[0];

                            break;
                        }
                        counter++;
                    }
                }
            }
            string commodityType = GetCommodityType(deviceType);

            try
            {
                // A hard drive with a USB mass-storage or removable-storage capability gets its
                // trap and event ids cleared, but an alert is still returned for it.
                if (string.Compare(commodityType, "HardDrive", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    if (deviceType.Capability.Any(capabilityType => (capabilityType.Value.IndexOf("USBMassStorage", StringComparison.OrdinalIgnoreCase) >= 0)
                            || (capabilityType.Value.IndexOf("removablestorage", StringComparison.OrdinalIgnoreCase) >= 0)))
                    {
                        Logger.Info("Ignore failures for external hard drive failures");
                        trapId = eventId = string.Empty;
                    }
                }
            }
            catch (Exception ex)
            {
                // If the capability check throws, the error is logged and the ids are kept.
                Logger.Info("Commodity type is not a dispatable alert", ex);
            }

            // Devices without an entry in the ePPID map get an empty ePPID.
            var ePpid = eppids.Where(x => x.Key == deviceType.index).Select(x => x.Value).FirstOrDefault();
            // The service tag is looked up once per alert. A null device-details result leaves the
            // tag null.
            Alert alert = new Alert(DataAccess.GetDeviceDetails()?.ServiceTag)
            {
                EventSource = "PCDR",
                TrapId = trapId,
                EventId = eventId,
                Severity = ESeverity.Informational,
                Message = deviceType.Description.Value,
                TimeStamp = actionType.Time.Value.ToUniversalTime(),
                CaseSeverity = ECaseSeverity.SSPRequest,
                Commodity = commodityType,
                IsScheduledOrMonitoredAlert = ApplicationConfiguration.AppSettings.IsPromanage ? true : isScheduleScan,
                EPpid = string.IsNullOrEmpty(ePpid) ? string.Empty : ePpid,
            };

            return alert;
        }

        private static string GetCommodityType(DeviceType deviceType)
        {
            if (deviceType != null)
            {
                string deviceTypeValue = deviceType.DeviceType1.Value;
                // The match is case-sensitive: type text containing "DVD", or "CD" at the start of a
                // word (not an "LCD" panel), maps to OpticalDrive.
                if (deviceTypeValue.Contains("DVD") || System.Text.RegularExpressions.Regex.IsMatch(deviceTypeValue, @"\bCD"))
                {
                    return "OpticalDrive";
                }
                // Any other type text is returned unchanged; ToAlert compares it with HardDrive,
                // ignoring case.
                return deviceType.DeviceType1.Value;
            }
            // A null device gives an empty commodity.
            return string.Empty;
        }

        #endregion Private Methods
    }
}
