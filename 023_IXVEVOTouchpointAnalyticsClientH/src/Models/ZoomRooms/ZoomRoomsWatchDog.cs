/*
 * Watches a ZoomRooms viper.ini file and reports microphone and speaker values to a
 * caller-supplied callback. InitWatchDog must run first: it resolves the folder, creates the
 * lists, stores the callback and starts a three-minute reread timer. TaskToWatchINIFile then
 * blocks its thread while a FileSystemWatcher raises OnChanged. Both paths read the AECBSMIC and
 * AECBSSPK keys, turn the hex text into characters, map the speaker value to a WMI friendly name,
 * append to the lists and invoke the callback.
 */
using IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.PipeClientRunner;

using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

namespace IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Models.ZoomRooms
{
    internal class ZoomRoomsWatchDog
    {
        /// <summary>
        /// Win32 call that copies a key's value from an INI section into the StringBuilder, up to
        /// nSize characters. It copies the default text instead when the key or file is missing.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        static extern int GetPrivateProfileString(string sSection, string sKey, string sDefault, System.Text.StringBuilder sRetVal, int nSize, string sFilePath);

        private Action _actionOnChangeEvents = null;

        /// <summary>
        /// Each read adds one entry to these lists and nothing here clears them, so the latest
        /// value is the last element. The timer alone adds 20 entries per hour to each list.
        /// </summary>
        public List<string> ZoomRoomsINIMICEvents { get; private set; }
        public List<string> ZoomRoomsINISPKEvents { get; private set; }

        public Task RunWatchTask { get; set; } = null;    
        public string ZoomRoomsINIPath { get; private set; }

        public void InitWatchDog(Action monitorChangeEvents)
        {
            // Tries the current user's roaming ZoomRooms\data folder first, then a fixed path
            // under C:\Users\ZoomRooms. If neither exists, the second path is kept and only an
            // error is logged.
            ZoomRoomsINIPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            ZoomRoomsINIPath += @"\ZoomRooms\data\";
            if (!System.IO.Directory.Exists(ZoomRoomsINIPath))
            {
                ZoomRoomsINIPath = @"C:\Users\ZoomRooms\AppData\Roaming\ZoomRooms\data\";
                if (!System.IO.Directory.Exists(ZoomRoomsINIPath))
                {
                    LOG.Error("Inexistent ZoomRooms "+  ZoomRoomsINIPath+ "viper.ini. Reading all PNPEntities");
                }
            }

            _actionOnChangeEvents = monitorChangeEvents;
            ZoomRoomsINIMICEvents = new List<string>();
            ZoomRoomsINISPKEvents = new List<string>();
            System.Timers.Timer timer = new System.Timers.Timer();
            timer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
            timer.Interval = 60000 * 3; // 3 minutes (180,000 ms)
            timer.Enabled = true;
        }

        /// <summary>
        /// Appends both values on every tick whether or not the file changed, then invokes the
        /// callback. If the file is absent, both reads yield empty text.
        /// </summary>
        private void OnTimedEvent(object sender, EventArgs e)
        {
            ZoomRoomsINIMICEvents.Add(ReadAndDecryptINIFileData(ZoomRoomsINIPath + "viper.ini", "AECBSMIC"));
            ZoomRoomsINISPKEvents.Add(MapIDwithFriendlyName(ReadAndDecryptINIFileData(ZoomRoomsINIPath + "viper.ini", "AECBSSPK")));
            // gets invoked only on new event 
            _actionOnChangeEvents?.Invoke();
        }


        private static readonly ILog LOG = LogManager.GetLogger(typeof(ZoomRoomsWatchDog));

        /// <summary>
        /// Blocks the calling thread for good; the watcher lives inside the using block.
        /// </summary>
        public void TaskToWatchINIFile()
        {
            try
            {
                // ZoomRoomsINIPath is null if InitWatchDog has not run, and Directory.Exists
                // returns false for null. In that case the method returns at once without setting
                // the collect flag.
                if (!System.IO.Directory.Exists(ZoomRoomsINIPath))
                {
                    return;
                }
                MTRPipeClientRunner.bIsZoomINICollect = true;
                using (var fsw = new FileSystemWatcher(ZoomRoomsINIPath))
                {
                    fsw.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName
                                   | NotifyFilters.Attributes | NotifyFilters.Size
                                   | NotifyFilters.LastWrite | NotifyFilters.LastAccess
                                   | NotifyFilters.CreationTime | NotifyFilters.Security;

                    fsw.Changed += OnChanged;
                    fsw.Error += OnError;
                    fsw.Filter = "viper.ini";
                    fsw.IncludeSubdirectories = false;
                    fsw.EnableRaisingEvents = true;
                    // The watcher lives as long as the service: the task waits here without
                    // spinning.
                    Thread.Sleep(Timeout.Infinite);
                }
            }
            catch (IOException ex)
            {
                LOG.Error("Error IOException while TaskToWatchINIFile(). Error Message: " + ex.Message);
            }
            catch (Exception ex)
            {
                LOG.Error("Error Exception while TaskToWatchINIFile(). Error Message: " + ex.Message);
            }
           
        }

        /// <summary>
        /// The flag alternates on each Changed event. For events 1, 2, 3 and 4, the file is read on
        /// 1 and 3, and on 2 and 4 the flag is only reset. A save that raises two Changed events
        /// therefore leads to one read.
        /// </summary>
        private bool _bIsFirstEvent = true;
        private void OnChanged(object sender, FileSystemEventArgs e)
        {
            MTRPipeClientRunner.bIsZoomINICollect = true;
            if (e.ChangeType != WatcherChangeTypes.Changed)
            {
                return;
            }
            if (_bIsFirstEvent)
            {
                ZoomRoomsINIMICEvents.Add(ReadAndDecryptINIFileData(e.FullPath, "AECBSMIC"));
                ZoomRoomsINISPKEvents.Add(MapIDwithFriendlyName(ReadAndDecryptINIFileData(e.FullPath, "AECBSSPK")));
                _bIsFirstEvent = false;
                // gets invoked only on new event 
                _actionOnChangeEvents?.Invoke();
            }
            else
            {
                _bIsFirstEvent = true;
            }
           
        }

        private void OnError(object sender, ErrorEventArgs e)
        {
            PrintException(e.GetException());
        }

        private void PrintException(Exception ex)
        {
            LOG.Error("Error PrintException. Error Message: "+ex.Message + " StackTrace: "+ex.StackTrace);
        }

        private string ReadAndDecryptINIFileData(string sINIPath, string sKey)
        {
            // Waits one second before each read, so one handler call takes at least two seconds
            // for the two keys.
            Thread.Sleep(1000);
            StringBuilder returnVal = new StringBuilder(255);
            // Reads key sKey from section APE into a 255-character buffer; a missing key, section
            // or file gives empty text.
            GetPrivateProfileString("APE", sKey, "", returnVal, 255, sINIPath);
            return DecryptHexToString(returnVal.ToString());
        }
        /// <summary>
        /// Reads two characters at a time as a hex byte: 4142 gives A, then B. Odd-length text
        /// throws at the last Substring and non-hex text throws a FormatException. Neither is
        /// caught here or in the handlers.
        /// </summary>
        private string DecryptHexToString(string strVal)
        {
            string retVal = "";
            for (int i = 0; i < strVal.Length; i += 2)
            {
                char c = Convert.ToChar(Convert.ToUInt32(strVal.Substring(i, 2), 16));
                retVal += c.ToString();
            }
            return retVal;
        }

        public string MapIDwithFriendlyName(string sSPKID)
        {
            string friendlyName = "";
            try
            {
                if (!string.IsNullOrWhiteSpace(sSPKID))
                {
                    // Escapes backslashes and single quotes for the WQL string, so an ID a\b
                    // becomes a\\b. The C# text SWD\\\\MMDEVAPI\\\\ is SWD\\MMDEVAPI\\ in WQL,
                    // which matches IDs starting with SWD\MMDEVAPI\.
                    string escapedID = sSPKID.Replace("\\", "\\\\").Replace("'", "\\'");
                    string devicequery = "SELECT * FROM Win32_PnPEntity WHERE PNPDeviceID = 'SWD\\\\MMDEVAPI\\\\" + escapedID + "'";
                    ManagementObjectSearcher mos = new ManagementObjectSearcher(@"root\CIMV2", devicequery);
                    // Takes the Name of only the first matching PnP entity. No match, blank input
                    // or a logged exception returns an empty string.
                    foreach (ManagementObject queryResult in mos.Get())
                    {
                        friendlyName = queryResult["Name"].ToString();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                LOG.Error("Error in mapping ID with Friendly Name : " + ex.Message);
            }
            return friendlyName;
        }
    }
}
