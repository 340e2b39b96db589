/*
 * LoadConfig prefers the text returned by DownloadHelper.GetConfigData. When canSynch is true and
 * that text is not empty, it adds an XML declaration, parses the text, overwrites the local
 * Resources\Config.xml and applies the parsed document. Otherwise, or when saving fails, it loads
 * and applies the local file. SetConfig reads each setting through DefineConfig from the children
 * of the root Config element and writes it into DorreRaConfig, with built-in defaults for several
 * keys, while Post comes from the application's appSettings.
 */
using System;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using eSupport.Common.Client.Core;
using Torritix.Services.SupportAssist.DriverManager;
using Torritix.Services.SupportAssist.Logger;

namespace eSupport.CommandCenter.Service
{
    /// <summary>
    /// Reads Config.xml, either a downloaded copy or the local file, and copies its values into the
    /// static DorreRaConfig settings.
    /// </summary>
    public class DnDConfigurationInformation
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(DnDConfigurationInformation));
        /// <summary>
        /// Element names that DefineConfig looks up under the Config root; ScanPath and
        /// ScanPathBeta read the elements ScanPath1 and ScanPath2.
        /// </summary>
        private static string url = "Url";
        private static string downloadRetry = "DownloadRetry";
        private static string copyRightYear = "CopyRightYear";
        private static string dsdSession = "DsdSession";
        private static string dsdLogLimit = "DsdLogLimit";
        private static string ScanPath = "ScanPath1";
        private static string ScanPathBeta = "ScanPath2";
        private static string OSInfoFilePath = "OSInfoFilePath";

        /// <summary>
        /// Relative to the executable's startup folder; the synchronized save writes here and the
        /// local load reads here, so a later run without synchronization applies the last saved
        /// copy.
        /// </summary>
        private static string configFileName = Path.Combine(Application.StartupPath, @"Resources\Config.xml");
        private static string OSInfoFileName = Path.Combine(Application.StartupPath, @"Resources\OSInfo.xml");
        private static string DriversDownloadLocation = "DriversDownloadLocation";
        private static string OSInfoFilePathNew = "OSInfoFilePathNew";
        private static string DSDOSSwitch = "DSDOSSwitch";
        private static string OSInfoFileNameNew = Path.Combine(Application.StartupPath, @"Resources\OSCodeInfo.xml");
        private static string ResourceOsCode = "ResourceOsCode";
        private static string CanLog = "CanLog";
        private static string HTTPSSwitch = "DSDHTTPSSwitch";
        /// <summary>
        /// Not an element name: LoadConfig writes this value to DorreRaConfig.App before reading
        /// any configuration.
        /// </summary>
        private static string App = "DSD";
        private static string PostTag = "DSDPostTag";
        private static string DSDCertPre = "DSDCertPre";
        private static string DSDCertVal = "DSDCertVal";

        /// <summary>
        /// Loads config file from local location
        /// </summary>
        public static void LoadConfig(bool canSynch = true)
        {
            try
            {
                Logger.Info("Loading configuration. CanSynch value is : " + canSynch);
                eSupport.Common.Client.Core.DorreRaConfig.App = App;

                // Called even when canSynch is false, but its text is then ignored and the local
                // file is used.
                var xmlContent = DownloadHelper.GetConfigData();
                if (canSynch && !String.IsNullOrEmpty(xmlContent))
                {
                    var xDoc = new XmlDocument();
                    // With no resolver, external DTDs and entities referenced by the text are not
                    // loaded.
                    xDoc.XmlResolver = null;
                    // Because a declaration is added here, text that already begins with its own
                    // declaration makes LoadXml throw, and the catch falls back to the local file.
                    xmlContent = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>" + xmlContent;
                    xDoc.LoadXml(xmlContent);
                    // SynchronizeConfig returns false only when saving throws; the parsed download
                    // is then not applied.
                    if (SynchronizeConfig(xDoc))
                    {
                        SetConfig(xDoc);
                    }
                    else
                    {
                        Logger.Info("Setting local Configuration.");
                        SetLocalConfig();
                    }
                }
                else
                {
                    Logger.Info("Setting local Configuration..");
                    SetLocalConfig();
                }
            }
            catch (Exception ex)
            {
                // If the local file is missing or malformed, this second call throws again and the
                // exception leaves LoadConfig before the log line below runs.
                SetLocalConfig();
                Logger.Error("An exception occured while Loading Config : " + ex.Message);
            }
        }

        /// <summary>
        /// synchronizess config
        /// </summary>
        private static bool SynchronizeConfig(XmlDocument xDoc)
        {
            try
            {
                Logger.Info("Synchronizing configuratioin");
                if (xDoc != null)
                {
                    // Overwrites Config.xml in full with the downloaded document, declaration
                    // included.
                    xDoc.Save(configFileName);
                    Logger.Info("XmlDocument saved");
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured while Synchronize Config : " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// This function is used to load local config file.
        /// </summary>
        private static void SetLocalConfig()
        {
            // A missing file throws FileNotFoundException instead of falling back to defaults; a
            // file that exists but does not parse throws from Load.
            if (File.Exists(configFileName))
            {
                var xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(configFileName);
                SetConfig(xmlDoc);
            }
            else
            {
                throw new FileNotFoundException("Config file not found.", configFileName);
            }
        }

        /// <summary>
        /// Method loads local xml values to config variables.
        /// </summary>
        private static void SetConfig(XmlDocument xmlDoc)
        {
            try
            {
                if (xmlDoc != null)
                {
                    // Selects the root element named Config; under any other root name this is
                    // null and every DefineConfig call yields empty, so DownloadRetry becomes
                    // "30", DsdSession "60", DsdLogLimit "25", OSSwitch "ON", and settings without
                    // a default become empty.
                    var configNode = xmlDoc.SelectSingleNode("Config");

                    // NONPRODPOST is chosen only when the Environment appSetting is exactly
                    // NONPROD (case-sensitive); any other value or a missing key gives PRODPOST.
                    eSupport.Common.Client.Core.DorreRaConfig.Post = System.Configuration.ConfigurationSettings.AppSettings["Environment"] == "NONPROD" ? System.Configuration.ConfigurationSettings.AppSettings["NONPRODPOST"] : System.Configuration.ConfigurationSettings.AppSettings["PRODPOST"];
                    var downloadSize = DefineConfig(configNode, downloadRetry);
                    // Missing or empty elements get the defaults here; a value made only of spaces
                    // is not empty and is kept.
                    eSupport.Common.Client.Core.DorreRaConfig.DownloadRetry = String.IsNullOrEmpty(downloadSize) ? "30" : downloadSize;

                    eSupport.Common.Client.Core.DorreRaConfig.CopyRightYear = DefineConfig(configNode, copyRightYear);
                    var dsdsession = DefineConfig(configNode, dsdSession);
                    eSupport.Common.Client.Core.DorreRaConfig.DsdSession = String.IsNullOrEmpty(dsdsession) ? "60" : dsdsession;
                    var dsdloglimit = DefineConfig(configNode, dsdLogLimit);
                    eSupport.Common.Client.Core.DorreRaConfig.DsdLogLimit = String.IsNullOrEmpty(dsdloglimit) ? "25" : dsdloglimit;
                    // The three-argument overload puts in the given default when the element is
                    // missing or empty.
                    eSupport.Common.Client.Core.DorreRaConfig.Url = DefineConfig(configNode, url, "https://dl.vendor.example/");
                    eSupport.Common.Client.Core.DorreRaConfig.OSInfoFilePath = DefineConfig(configNode, OSInfoFilePath);
                    eSupport.Common.Client.Core.DorreRaConfig.ScanPath = DefineConfig(configNode, ScanPath);

                    eSupport.Common.Client.Core.DorreRaConfig.ScanPathBeta = DefineConfig(configNode, ScanPathBeta);
                    eSupport.Common.Client.Core.DorreRaConfig.DriversDownloadLocation = DefineConfig(configNode, DriversDownloadLocation, "https://dl.vendor.example/{0}");
                    eSupport.Common.Client.Core.DorreRaConfig.OSInfoFilePathNew = DefineConfig(configNode, OSInfoFilePathNew);
                    eSupport.Common.Client.Core.DorreRaConfig.OSSwitch = DefineConfig(configNode, DSDOSSwitch, "ON");
                    eSupport.Common.Client.Core.DorreRaConfig.ResourceOsCode = DefineConfig(configNode, ResourceOsCode, "OFF");
                    eSupport.Common.Client.Core.DorreRaConfig.CanLog = DefineConfig(configNode, CanLog, "ON");

                    eSupport.Common.Client.Core.DorreRaConfig.DSDHTTPSSwitch = DefineConfig(configNode, HTTPSSwitch, "OFF");
                    eSupport.Common.Client.Core.DorreRaConfig.PostTag = DefineConfig(configNode, PostTag, "https://vendor.example/support/home/servicetag-support/{0}?oscode={1}");

                    eSupport.Common.Client.Core.DorreRaConfig.DriversDownloadLocation = eSupport.Common.Client.Core.DorreRaConfig.DriversDownloadLocation;
                }
            }
            catch (Exception ex)
            {
                // A failure part way leaves the settings written before it in place and the later
                // ones at their previous values; it is only logged, so LoadConfig goes on as if
                // loading succeeded.
                Logger.Error("An exception occured while Seting Config : " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the InnerText of the first child matching key, which joins all nested text: for
        /// &lt;Config&gt;&lt;DsdSession&gt;45&lt;/DsdSession&gt;&lt;/Config&gt; and key DsdSession
        /// it gives "45". A null node, no match or an exception gives an empty string.
        /// </summary>
        private static string DefineConfig(XmlNode configNode, string key)
        {
            var configVal = string.Empty;
            try
            {
                Logger.Debug(string.Format("Defining configuration. Key : {0} ", key));
                if (configNode == null)
                {
                    configVal = string.Empty;
                }
                else if (configNode.SelectSingleNode(key) != null)
                {
                    configVal = configNode.SelectSingleNode(key).InnerText;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured while Defineing Config : " + ex.Message);
            }
            return configVal;
        }

        /// <summary>
        /// Same lookup as the two-argument overload, then defaultVal replaces an empty result, so
        /// an empty &lt;DSDOSSwitch/&gt; or no element at all yields "ON". Failures here are logged
        /// at Info level.
        /// </summary>
        private static string DefineConfig(XmlNode configNode, string key, string defaultVal)
        {
            var configVal = string.Empty;
            try
            {
                Logger.Debug(string.Format("Defining configuration. Key : {0}  , Default Value : {1} ", key, defaultVal));
                if (configNode == null)
                {
                    configVal = string.Empty;
                }
                else if (configNode.SelectSingleNode(key) != null)
                {
                    configVal = configNode.SelectSingleNode(key).InnerText;
                }
            }
            catch (Exception ex)
            {
                Logger.Info("An exception occured while Defineing Config : " + ex.Message);
            }
            return (String.IsNullOrEmpty(configVal) ? defaultVal : configVal);
        }
    }
}
