/*
 * Collects battery health records by running an external BatteryTest.exe and parsing the XML it
 * leaves in a shared temp folder. GetBatteryData asks CanRunCASLBatterTest whether the platform
 * qualifies, then GenerateBatteryResult verifies and launches the tool and records its version.
 * Only when the tool exits with code 0 does GetBatteryData_CASL read Battery.xml and map each
 * qualifying result element to a BatteryDataClass, using SelectStr and SelectInt for the numbered
 * p, r and v children and BatteryHelper for Win32 and charge data. Battery.xml is deleted after
 * every attempt, and failures are logged rather than thrown.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using IXVEVO.TouchpointAnalyticsClient.DataClasses.Battery;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;

namespace IXVEVO.TouchpointAnalyticsClient.Providers.Battery
{
    /// <summary>
    /// Implements IBatteryDataStrategy by running the tool and parsing its XML output; callers get
    /// null or an empty list instead of an exception.
    /// </summary>
    public class CASLBatteryDataStrategy : IBatteryDataStrategy
    {
        /// <summary>
        /// Every failure is written to both this log4net logger and the Windows event log wrapper
        /// on the next line, so both sinks carry the same text.
        /// </summary>
        private static readonly ILog LOG = LogManager.GetLogger(typeof(CASLBatteryDataStrategy));
        static readonly Commons.Wrapper.IEventLog _logManager = Commons.Wrapper.EventLogManager.GetEventLogWrapper(typeof(CASLBatteryDataStrategy));
        /// <summary>
        /// Filled lazily on the first GetBatteryIsValid call and then kept for the life of this
        /// instance, so configuration changes after that call are not seen.
        /// </summary>
        List<string> _invalidBatterySerialNo;
        /// <summary>
        /// Set by GenerateBatteryResult before the tool runs and copied into every record, so
        /// GenerateBatteryResult must run before GetBatteryData_CASL.
        /// </summary>
        private string _batteryTestVersion;
        /// <summary>
        /// Static, so every instance reads and deletes the same Battery.xml under the machine-wide
        /// CommonApplicationData folder.
        /// </summary>
        private static FileInfo BatteryTestResultInfo = new FileInfo(string.Format(@"{0}\MellaDor\IXVEVO Support Framework\Resources\Temp\Battery.xml", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)));

        public string ProviderName { get; private set; } = "CASLBatteryDataStrategy";
        
        public string ProviderDataSourceFolder { get; private set; }
        public BatteryHelper BatteryHelper { get; private set; }
        /// <summary>
        /// providerDataSourceFolder must be the folder that holds BatteryTest.exe;
        /// GenerateBatteryResult combines it with the executable name.
        /// </summary>
        public CASLBatteryDataStrategy(BatteryHelper batteryHelper, string providerDataSourceFolder)
        {
            BatteryHelper = batteryHelper;
            ProviderDataSourceFolder = providerDataSourceFolder;
        }

        /// <summary>
        /// Returns null when the platform check fails, when the tool does not exit with 0, or when
        /// any exception escapes; otherwise the parsed list, which may be empty.
        /// </summary>
        public List<BatteryDataClass> GetBatteryData()
        {
            List<BatteryDataClass> batteryData = null;
            try
            {
                // A false result skips launching the tool entirely; the finally block still
                // removes any Battery.xml already present.
                if (!CanRunCASLBatterTest())
                {
                    return null;
                }

                //Check For BatteryTest ExitCode 
                int bateryTestExitCode = GenerateBatteryResult();
                // GenerateBatteryResult returns -1 on any failure, 1 when an older instance of the
                // tool is still running, and the real exit code only when it is 0.
                if (bateryTestExitCode == 0)
                {
                    // An empty or null list is still returned to the caller; the branch below only
                    // logs it.
                    batteryData = GetBatteryData_CASL(BatteryHelper.GetBatteryWin32Data(), BatteryHelper.GetBatteryStatus());
                    if (batteryData == null || batteryData.Count == 0)
                    {
                        string logInfo = string.Format("Battery data is not found from BatteryTest-XML.\nGetting Battery data from BatteryTest-UWP.");
                        _logManager.LogWindowsEventError(logInfo, WindowsEventCodes.DCA_CASL_BATTERY_TEST_XML_INFO);
                        LOG.Error(logInfo);
                    }
                }
                else
                {
                    string logInfo = string.Format("BatteryTest.exe ExitCode : [{0}].\nGetting Battery data from BatteryTest-UWP.", bateryTestExitCode);
                    _logManager.LogWindowsEventError(logInfo, WindowsEventCodes.DCA_CASL_BATTERY_TEST_XML_INFO);
                    LOG.Error(logInfo);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Deleting in finally means the next call never parses a file left from an earlier
                // run, whatever happened in this one.
                try
                {
                    if (BatteryTestResultInfo.Exists)
                    {
                        BatteryTestResultInfo.Delete();
                    }
                }
                catch (Exception)
                {
                }
            }

            return batteryData;
        }
        /// <summary>
        /// Returns null when Battery.xml has no result elements or none qualify, an empty list when
        /// reading the document fails, and otherwise one record per result with a valid serial
        /// number.
        /// </summary>
        List<BatteryDataClass> GetBatteryData_CASL(BatteryWin32Data batteryWin32Data, List<BatteryStatusData> batteryStatus)
        {
            List<BatteryDataClass> ListBatteryData = new List<BatteryDataClass>();
            try
            {
                // GetXmlResult never returns null; when the file is missing it returns an empty
                // document, whose DocumentElement is null, so the check below throws into the
                // outer catch and an empty list comes back.
                XmlDocument doc = GetXmlResult();
                if (doc == null)
                {
                    throw new Exception("XML-Result is NULL.");
                }

                XmlElement root = doc.DocumentElement;
                if (root == null)
                {
                    throw new Exception("BatteryTestXml DocumentElement is NULL.");
                }

                // SelectNodes with "result" matches only direct children of the root element.
                XmlNodeList resultNodes = root.SelectNodes("result");
                if (resultNodes == null || resultNodes.Count <= 0)
                {
                    string logInfo = "No Result node found in Battery.xml";
                    LOG.Warn(logInfo);
                    _logManager.LogWindowsEventError(logInfo, WindowsEventCodes.DCA_CASL_BATTERY_TEST_XML_ERROR);

                    return null;
                }
                // A result qualifies when it has a p element with i=1 and its r element with i=6
                // is not 96; a missing r element reads as 0 and so qualifies. The query is lazy,
                // so a non-numeric r value throws inside ToList below and lands in the outer
                // catch.
                var collectableBatteryxml = from XmlElement node in resultNodes where SelectStr(node, "p[@i=1]") != null && !(SelectInt(node, "r[@i=6]").Equals(96)) select node;
                List<XmlElement> Batteryxmlnodes = (from XmlNode node in collectableBatteryxml select node as XmlElement).ToList();

                if (Batteryxmlnodes == null || Batteryxmlnodes.Count <= 0)
                {                  
                     string logInfo = "Battery not installed, skipping this result";

                    LOG.Warn(logInfo);
                    _logManager.LogWindowsEventError(logInfo, WindowsEventCodes.DCA_CASL_BATTERY_TEST_XML_ERROR);
                     return null;
                }

                // Each result is parsed in its own try, so a bad value in one result drops only
                // that battery and the others are still returned.
                foreach (XmlElement xmlerNode in Batteryxmlnodes)
                {
                    try
                    {
                        BatteryDataClass tempDataStorage = new BatteryDataClass();

                        string serialNumber = SelectStr(xmlerNode, "p[@i=15]");
                        // Results with no serial number or a listed one are skipped without a log
                        // at this level; GetBatteryIsValid logs the reason.
                        if (GetBatteryIsValid(serialNumber) == false)
                        {
                            continue;
                        }
                        tempDataStorage.SerialNumber = serialNumber;
                        // SelectInt returns 0 for a missing element and throws on non-numeric
                        // text, which the per-result catch turns into a skipped battery.
                        tempDataStorage.DesignCapacity = SelectInt(xmlerNode, "p[@i=1]");
                        tempDataStorage.FullChargeCapacity = SelectInt(xmlerNode, "p[@i=2]");
                        tempDataStorage.RemainingCapacity = SelectInt(xmlerNode, "p[@i=3]");
                        tempDataStorage.MaxError = SelectInt(xmlerNode, "p[@i=4]");
                        tempDataStorage.CycleCount = SelectInt(xmlerNode, "p[@i=5]");
                        tempDataStorage.Temperature = SelectInt(xmlerNode, "p[@i=6]");
                        tempDataStorage.Voltage = SelectInt(xmlerNode, "p[@i=7]");
                        tempDataStorage.Current = SelectInt(xmlerNode, "p[@i=8]");
                        tempDataStorage.DesignVoltage = SelectInt(xmlerNode, "p[@i=9]");
                        tempDataStorage.StatusRegister = SelectInt(xmlerNode, "p[@i=10]");
                        tempDataStorage.CellVoltage1 = SelectInt(xmlerNode, "p[@i=11]");
                        tempDataStorage.CellVoltage2 = SelectInt(xmlerNode, "p[@i=12]");
                        tempDataStorage.CellVoltage3 = SelectInt(xmlerNode, "p[@i=13]");
                        tempDataStorage.CellVoltage4 = SelectInt(xmlerNode, "p[@i=14]");
                        tempDataStorage.Manufacturer = SelectStr(xmlerNode, "p[@i=16]");
                        tempDataStorage.CTNumber = SelectStr(xmlerNode, "p[@i=17]");
                        tempDataStorage.SystemSupported = SelectInt(xmlerNode, "r[@i=3]");
                        tempDataStorage.InstalledCount = SelectInt(xmlerNode, "r[@i=4]");
                        // Only the exact text "0" gives "primary"; any other value, or a missing
                        // element, gives "secondary".
                        tempDataStorage.BatteryInstance = SelectStr(xmlerNode, "r[@i=5]") == "0" ? "primary" : "secondary";
                        tempDataStorage.TestResult = SelectInt(xmlerNode, "r[@i=6]");
                        // Passed as text to BatteryWarrantyStatus.InWarranty below together with
                        // the serial number; null when the v element with i=2 is absent.
                        string warrantyLength = SelectStr(xmlerNode, "v[@i=2]");
                        tempDataStorage.TestVersion = _batteryTestVersion;
                        tempDataStorage.DateTime = DateTime.Now;
                        tempDataStorage.Detected = "detected";

                        CTLabelSingleton.CTLabelInfo ctLabelInfo = CTLabelSingleton.Instance.GetCTLabelInfo(tempDataStorage.CTNumber);
                        tempDataStorage.CTAssembly = ctLabelInfo.AssemblyCode;
                        tempDataStorage.CTRevision = ctLabelInfo.RevisionLevel;
                        tempDataStorage.CTSupplier = ctLabelInfo.SupplierCode;
                        tempDataStorage.CTMfgWeek = ctLabelInfo.ManufactureWeek;
                        // Takes the first status entry's rate, or the type's default when the list
                        // is empty, so every battery in the loop gets the same charge and
                        // discharge rates.
                        tempDataStorage.ChargeRate = batteryStatus.Select(x => x.ChargeRate).FirstOrDefault();
                        tempDataStorage.DischargeRate = batteryStatus.Select(x => x.DisChargeRate).FirstOrDefault();
                        tempDataStorage.Status = batteryWin32Data.Status;

                        DateTime? warDate = null;
                        tempDataStorage.WarrStatus = BatteryWarrantyStatus.InWarranty(warrantyLength, tempDataStorage.SerialNumber, out warDate);
                        tempDataStorage.WarDate = warDate;
                        // Reads the v element with i=20 from this result; despite the method name,
                        // no WMI query is made.
                        tempDataStorage.AdapBattOptimizer = GetWMIQuery_ABO(xmlerNode,"v[@i=20]");
                        tempDataStorage.BatteryCare = BatteryHelper.GetWMIQuery_BatteryCareFunction();               
                        ListBatteryData.Add(tempDataStorage);
                    }
                    catch (Exception ex)
                    {
                        string logInfo = "Error while parsing Result node.\nEx : " + ex.Message;
                        LOG.Warn(logInfo);
                        _logManager.LogWindowsEventError(logInfo, WindowsEventCodes.DCA_CASL_BATTERY_TEST_XML_ERROR);
                    }
                }

            }
            catch (Exception ex)
            {
                // Reached for a missing root, a bad filter value or a load error; the partly built
                // list is still returned below.
                string logInfo = "Error while getting data from " + BatteryTestResultInfo.Name + ".\nEx : " + ex.Message;
                LOG.Warn(logInfo);
                _logManager.LogWindowsEventError(logInfo, WindowsEventCodes.DCA_CASL_BATTERY_TEST_XML_ERROR);
            }

            return ListBatteryData;
        }

        /// <summary>
        /// Protected and virtual so a subclass can supply the document without reading the file.
        /// </summary>
        protected virtual XmlDocument GetXmlResult()
        {
            XmlDocument doc = new XmlDocument();
            if (BatteryTestResultInfo.Exists)
            {
                string filePath = BatteryTestResultInfo.FullName;
                XmlReaderSettings xrs = new XmlReaderSettings();
                // Prohibiting DTDs makes the reader throw on any DOCTYPE in Battery.xml instead of
                // processing it; that exception reaches the caller's catch.
                xrs.DtdProcessing = DtdProcessing.Prohibit;
                using (XmlReader xr = XmlReader.Create(filePath, xrs))
                {
                    doc.Load(xr);
                }
            }
            return doc;
        }

        /// <summary>
        /// Returns the text of the first node matching xpath relative to node, or null when nothing
        /// matches.
        /// </summary>
        string SelectStr(XmlElement node, string xpath)
        {
            XmlNode nodeItem = node.SelectSingleNode(xpath);
            if (nodeItem == null)
            {
                return null;
            }
            return nodeItem.InnerText;
        }

        /// <summary>
        /// Returns 0 when nothing matches; text such as "12a" or an empty string makes
        /// Convert.ToInt32 throw, which the callers catch.
        /// </summary>
        int SelectInt(XmlElement node, string xpath)
        {
            XmlNode nodeItem = node.SelectSingleNode(xpath);
            if (nodeItem == null || nodeItem.InnerText == null)
            {
                return 0;
            }
            return Convert.ToInt32(nodeItem.InnerText);
        }

        /// <summary>
        /// Returns -1 on missing file, bad signature, launch failure, timeout or non-zero exit; 1
        /// only when an already running BatteryTest never ends; otherwise 0.
        /// </summary>
        protected virtual int GenerateBatteryResult()
        {
            int exitCode = -1;
            try
            {
                string batteryTestPathStr = Path.Combine(ProviderDataSourceFolder, "BatteryTest.exe");
                FileInfo fileInfo = new FileInfo(batteryTestPathStr);
                if (fileInfo != null && !fileInfo.Exists)
                {
                    throw new Exception("BatteryTest.exe Not Found.");
                }

                // The version is read before the signature check, so it is recorded even when the
                // check then fails.
                _batteryTestVersion = GetBatteryTestVersion(batteryTestPathStr);

                // The executable is checked against this embedded value before launch; a mismatch
                // throws and the method returns -1.
                if (!SecurityUtils.VerifyFileSignature(fileInfo, "ltIeoabx6sZpCYtMVqVijvLX1V5z13IUSHfe0f+k9Ugu4Oe831hjLbAgZytxD/QcC6VXJRphRf8TaXgeKUMHKQ=="))
                {
                    throw new Exception("BatteryTest.exe File Signature Failure.");
                }

                string batteryTestName = "BatteryTest";
                int iCount = -1;
                // iCount goes 0 to 5 while another BatteryTest process exists, sleeping 10 s each
                // time, at most 60 s. After the sixth sleep ++iCount makes 6 and the loop stops
                // without checking again, so that case counts as a timeout.
                while (++iCount < 6 && Process.GetProcessesByName(batteryTestName).Length > 0)
                {
                    LOG.InfoFormat("BatteryTest is running, waiting for 10s");
                    System.Threading.Thread.Sleep(10000);
                }

                //Check For TimeOut
                if (iCount >= 6)
                {
                    // Set before throwing so the catch keeps 1 rather than -1 as the returned
                    // code.
                    exitCode = 1;
                    throw new Exception("External BatteryTest didn't finish in able time.");
                }

                LOG.Info("Launching BatteryTest...");
                var startedOn = DateTime.UtcNow;

                // Runs hidden without the shell; UseShellExecute must be false for the
                // redirections to be allowed.
                var process = Process.Start(new ProcessStartInfo
                {
                    CreateNoWindow = true,
                    FileName = batteryTestPathStr,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true
                });
                // Reading asynchronously keeps the redirected pipe from filling and stalling the
                // tool while WaitForExit blocks.
                process.BeginOutputReadLine();

                // Waits at most 180000 ms, which is 3 minutes. On a timeout the process is left
                // running and -1 is returned. Standard output is redirected and drained in the background.
                if (!process.WaitForExit(Convert.ToInt32(TimeSpan.FromMinutes(3).TotalMilliseconds)) || process.ExitCode != 0)
                {
                    // A non-zero exit code also lands here, so the real code is lost and -1 is
                    // returned.
                    throw new Exception("BatteryTest didn't finish in able time.");
                }

                exitCode = process.ExitCode;
                LOG.InfoFormat("BatteryTest finished with result {0} in {1}ms", process.ExitCode, (DateTime.UtcNow - startedOn).TotalMilliseconds);
            }
            catch (Exception ex)
            {
                string msg = ex.Message;
                LOG.Error(msg);
                _logManager.LogWindowsEventError(msg, WindowsEventCodes.DCA_CASL_BATTERY_TEST_XML_ERROR);
            }
            return exitCode;
        }
        protected virtual string GetBatteryTestVersion(string batteryTestPath)
        {
            // Returns the ProductVersion string from the file's version resource, which may be
            // null when the file has none.
            return FileVersionInfo.GetVersionInfo(batteryTestPath).ProductVersion;
        }
      
        /* Getting Battery Serial number to skip reading of Information provided in the list of batteries*/
        bool GetBatteryIsValid(string serialNumber)
        {
            // Empty or null serial numbers, and those equal to a listed entry, are reported
            // invalid; all others are valid.
            bool isValid = true;
            if (_invalidBatterySerialNo == null)
            {
                // Read once from configuration; when the configuration instance or the key is
                // missing, the one hard-coded entry below is used instead.
                _invalidBatterySerialNo = TaConfigurationFile.Instance?.ReadList<string>("providers.Battery.invalidBatteryId");
                if (_invalidBatterySerialNo == null)
                {
                    _invalidBatterySerialNo = new List<string>();
                    _invalidBatterySerialNo.Add("00001 2000/01/31"); // Handling Hardcode value if reading is not permited
                }
            }

            if (string.IsNullOrEmpty(serialNumber))
            {
                isValid = false;
                LOG.Info("No Battery SerialNo Found.");
            }
            else if (!string.IsNullOrEmpty(serialNumber))
            {
                foreach (var item in _invalidBatterySerialNo ?? Enumerable.Empty<string>())
                {
                    // Entries are trimmed but the serial number is not, and the comparison is
                    // case-sensitive, so " ABC " matches "ABC" while "abc" does not.
                    if (!string.IsNullOrEmpty(item) && item.Trim() == serialNumber)
                    {
                        isValid = false;
                        LOG.Info("Battery SerialNo : '" + serialNumber + "' found as a invalid. Stop collecting data for SerialNo : '" + serialNumber + "'.");
                        break;
                    }
                }
            }
            return isValid;
        }
        /// <summary>
        /// Returns the selected text with each "/" replaced by " - ", for example "On/Off" becomes
        /// "On - Off". When the element is missing, Contains throws on null and the catch returns
        /// an empty string.
        /// </summary>
        protected virtual string GetWMIQuery_ABO(XmlElement xmlelement, string xpath)
        {
            string Adap_BattOpti_Stat = string.Empty;
            Adap_BattOpti_Stat = SelectStr(xmlelement,xpath);
            try
            {
                if (Adap_BattOpti_Stat.Contains(@"/"))
                {
                    Adap_BattOpti_Stat = Adap_BattOpti_Stat.Replace(@"/", " - ");
                }
                LOG.Info("Adaptive Battery Optimizer field value is :" + Adap_BattOpti_Stat);
            }
            catch (Exception ex)
            {
                string errorMsg = ex.Message;
                Adap_BattOpti_Stat = string.Empty;
                LOG.Error(@"Exception querying WMI Namespace: {ROOT\IXVEVO\InstrumentedBIOS} for non-IXVEVO devices for Adaptive Battery Optimizer");
                LOG.Error(errorMsg);
                _logManager.LogWindowsEventError(errorMsg, Commons.Objects.WindowsEventCodes.DCA_BATTERY_WMI_ERROR);
            }
            return Adap_BattOpti_Stat;
        }

        /// <summary>
        /// Read from configuration on every access; a missing configuration or key gives false, so
        /// the CASL checks run.
        /// </summary>
        bool IgnoreCaslVersionCheck
        {
            get
            {
                bool retVal = false;
                TaConfigurationFile configFileInstance = TaConfigurationFile.Instance;
                if ((configFileInstance != null)) {
                    bool? ignoreCaslVer = configFileInstance.ReadBool("tools.batteryTest.ignoreCaslCheck");
                    if (ignoreCaslVer.HasValue)
                        retVal = Convert.ToBoolean(ignoreCaslVer);
                }

                return retVal;
            }
        }

        /// <summary>
        /// Checks run in order: the configuration override returns true at once, then CASL must be
        /// present, then the Battery.Info.Supported value must be true. Any exception while reading
        /// that value counts as not supported.
        /// </summary>
        protected virtual bool CanRunCASLBatterTest()
        {
            if (IgnoreCaslVersionCheck)
            {
                LOG.Info("Ignoring CASL version check for Battery TEST");
                return true;
            }

            //1. CASL Installation Check.
            if (!CaslUtils.CaslPresent)
            {
                string logInfo = "CASL Not Installed";
                LOG.Info(logInfo);
                _logManager.LogWindowsEventError(logInfo, WindowsEventCodes.DCA_CASL_BATTERY_NOT_SUPPORT);
                return false;
            }
            //2. Battery.Info.Supported Property Check.
            try
            {
                bool isBatterySupportedProp = CaslUtils.GetCaslValue<bool>("Battery.Info.Supported");
                if (!isBatterySupportedProp)
                {
                    string logInfo = "CASL Command [Battery.Info.Supported] not supported.";
                    LOG.Info(logInfo);
                    _logManager.LogWindowsEventError(logInfo, WindowsEventCodes.DCA_CASL_BATTERY_TEST_NOT_SUPPORT);
                    return false;
                }
            }
            catch (Exception ex)
            {
                string msg = ex.Message;
                LOG.Info(msg);
                _logManager.LogWindowsEventError(msg, WindowsEventCodes.DCA_CASL_BATTERY_NOT_SUPPORT);
                return false;
            }
            return true;
        }
    }
}
