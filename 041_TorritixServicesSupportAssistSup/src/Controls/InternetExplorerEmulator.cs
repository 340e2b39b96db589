using System;
using System.Collections.Generic;
using Microsoft.Win32;
using Torritix.Services.SupportAssist.SupportAssistUI.Interfaces;
using Torritix.Services.SupportAssist.Logger;

namespace Torritix.Services.SupportAssist.SupportAssistUI.Controls
{
    /// <summary>
    /// Writes per-user FeatureControl values keyed by the host exe name, which set the engine mode
    /// and features of the hosted WebBrowser.
    /// </summary>
    public class InternetExplorerEmulator: IBrowserEmulator
    {
       
       private static readonly ILogger Logger = LogManager.GetLogger(typeof(InternetExplorerEmulator), string.Empty);

       public InternetExplorerEmulator()
       {
          
       }

        public void SetBrowserFeature()
        {
            SetBrowserFeature(false);
        }
        public static void SetBrowserFeature(bool deleteIeCache)
        {
            //Setting the ie cache folder to delete( It contains the html pages. If deleted the html pages are loaded from hard disk and not from cache)
            if (deleteIeCache)
            {
                // The cache is cleared first so pages are reloaded from disk.
                Utility.DeleteCache.ClearIECache();
            }

            string appName = GetHostApplicationName();

            // With no name, nothing is written, not even ZoomFactor.
            if (String.IsNullOrEmpty(appName))
                return;

           
            /**
             * we have to define the FEATURE_BROWSER_EMULATION key Under '/CurrentUser/Software/Microsoft/Internet Explorer/Main/FeatureControl/' with 
             * the application name we're expecting to host the internet explorer browser object.
             */
            // if we decide to change settings to LocalMachine, they will apply for all users

            //set ZoomFactor to 100 so the software DPI will fit
            Registry.SetValue(@"HKEY_CURRENT_USER\SOFTWARE\Microsoft\Internet Explorer\Zoom\", "ZoomFactor", 100000, RegistryValueKind.DWord);
            // Each feature gets its own FeatureControl subkey, with a value named after the exe.
            foreach (KeyValuePair<string, uint> entry in GetFeaturesKeyValue())
            {
                SetBrowserFeatureControlKey(appName, entry.Key, entry.Value);
            }
            
        }

        static private UInt32 GetBrowserEmulationMode()
        {
            int browserVersion = 9; //ie9 as default
            using (var ieKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Internet Explorer",
                RegistryKeyPermissionCheck.ReadSubTree,
                System.Security.AccessControl.RegistryRights.QueryValues))
            {
                // svcVersion comes first; for example, "11.0.9600" gives major version 11.
                var version = ieKey.GetValue("svcVersion");

                if (null == version)
                {
                    version = ieKey.GetValue("Version");

                    if (null == version)
                        throw new ApplicationException("Microsoft Internet Explorer is required!");
                }

                 // If parsing fails, browserVersion becomes 0, which maps to 11001.
                 int.TryParse(version.ToString().Split('.')[0], out browserVersion);

            }

            // Any major version other than 9 or 10 maps to 11001.
            UInt32 mode = 11001; //Set IE11 as default 
            switch (browserVersion)
            {
                case 9:
                    mode = 9999; //ie9
                    break;
                case 10:
                    mode = 10001; //ie10
                    break;
                default: break;
            }
         Logger.Info("Browser Version Set to:"+ mode.ToString());
            return mode; 
         }

        static private string GetHostApplicationName()
        {
            // This must match the running exe's file name, or the written values have no effect.
            return "SupportAssistUI.exe";
        }

        private static Dictionary<string, uint> GetFeaturesKeyValue()
        {
            // This reads the registry on every call and throws if no IE version is found.
            return new Dictionary<string, uint>()
            {
                { "FEATURE_BROWSER_EMULATION", GetBrowserEmulationMode()},
                {"FEATURE_WEBSOCKET", 1},
                {"FEATURE_SSLUX", 1},
                {"FEATURE_SCRIPTURL_MITIGATION", 1}
            };
        }

        static private void SetBrowserFeatureControlKey(string applicationName, string FeatureName, uint value )
        {
           
           // The key is created if missing, and the value is overwritten on every run.
           using (RegistryKey subKey = Registry.CurrentUser.CreateSubKey(
                    @"Software\Microsoft\Internet Explorer\Main\FeatureControl\" + FeatureName,
                    RegistryKeyPermissionCheck.ReadWriteSubTree))
                    {
                           subKey. SetValue(applicationName, (UInt32)value,RegistryValueKind.DWord);
                    }
        }
    }
}
