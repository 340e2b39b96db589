/*
 * Periodically copies crash minidump files into a driver crash data folder, using a timer driven
 * by the configured interval and retry count. Start takes a non-blocking lock to set m_isExecuting
 * once, reloads the configuration, and starts the timer unless the retry count is zero. Each tick
 * disables the timer and spends one retry. It resolves the data folder and the registry's
 * MinidumpDir path until both succeed once, copies through MiniDumpHandler, and then re-enables
 * the timer. Once the retries reach zero, the next tick returns without re-enabling, so the timer
 * stays off.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Properties;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using log4net;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Threading;
using System.Timers;
using TouchpointAnalyticsClientService.Code.TouchpointAnalyticsClient.DriverCrash;

namespace IXVEVO.TouchpointAnalyticsClient.Service.Providers
{
    public class MiniDumpWatcher
    {
        private const string m_className = "MiniDumpWatcher";
        private static ILog LOG = LogManager.GetLogger(typeof(ServiceManager));
        private string m_pathToWatch;
        private System.Timers.Timer m_timer;
        /// <summary>
        /// Set once both folders are resolved and never reset, so later ticks skip folder creation
        /// and the registry lookup.
        /// </summary>
        private bool m_canRunWatcher;
        /// <summary>
        /// Blocks a second Start; it is cleared only when folder resolution fails in
        /// CopyToDataFolder.
        /// </summary>
        private bool m_isExecuting;
        /// <summary>
        /// These starting values are overwritten by UpdateConfiguration each time Start runs.
        /// </summary>
        private int m_timerCycleMin = ConfigUtil.Instance.TimerInterval;//in minutes.
        private int m_remainingRetryCount = ConfigUtil.Instance.RetryCount;

        public MiniDumpWatcher()
        {
        }

        /// <summary>
        /// Create a folder to save the Driver crash file
        /// </summary>
        /// <returns></returns>
        private bool CreateDumpDataFolder()
        {
            try
            {
                // Returns true whether the folder already existed or was just created; it returns
                // false only when an exception is thrown.
                if (!FileSystemUtils.DirectoryExist(TouchpointAnalyticsClientConstants.DriverCrashDataFolder))
                {
                    FileSystemUtils.CreateDirectory(TouchpointAnalyticsClientConstants.DriverCrashDataFolder);
                    return true;
                }
                return true;
            }
            catch (Exception ex)
            {
                string error = String.Format("{0} Creating DataFolder : {1}", m_className, ex.Message);
                LOG.Error(error);
                EventLogUtils.WriteEntryInEvents(error, EventLogEntryType.Information, WindowsEventCodes.DRIVER_CRASH_RECORDER_DATA_FOLDER_ERROR,
                        m_className, EventLogEntryType.Error);
            }
            return false;
        }

        /// <summary>
        /// Start by setting up the timer
        /// </summary>
        /// <returns> bool if start is failed</returns>
        public bool Start()
        {
            LOG.Info("MiniDumpWatcher Start()....");
            // With a zero timeout, TryEnter returns at once instead of blocking when another
            // thread holds the lock, and Start then reports failure.
            if (!Monitor.TryEnter(this, TimeSpan.FromMilliseconds(0)))//deadlock prevention
            {
                LOG.Info("MiniDumpWatcher Start() failed to get lock");
                return false;
            }
            if (m_isExecuting)
            {
                LOG.Info("MiniDumpWatcher Start() no need to start execution in progress");
                Monitor.Exit(this);
                return false;
            }
            // The flag is set under the lock and the lock is released right away, so loading the
            // configuration and setting up the timer run unlocked.
            m_isExecuting = true;
            Monitor.Exit(this);
            if (!UpdateConfiguration())
            {
                LOG.Info("MiniDumpWatcher Start() Failed while.updateConfiguration...");
                return false;
            }

            // A configured retry count of zero disables the watcher; Start still returns true, so
            // callers do not treat this as a start failure, but no timer is created.
            if (m_remainingRetryCount == 0)
            {
                string disabledError = "MiniDumpWatcher Start() blocked from config";
                EventLogUtils.WriteEntryInEvents(disabledError, EventLogEntryType.Information, WindowsEventCodes.DRIVER_CRASH_RECORDER_SERVICE_DISABLED,
                        m_className, EventLogEntryType.Error);
                LOG.Error(disabledError);
                return true;
            }

            if (InitTimer())
            {
                LOG.Info("MiniDumpWatcher Start() timer succes");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Initialize the watcher timer
        /// </summary>
        /// <returns></returns>
        private bool InitTimer()
        {
            try
            {
                // The handler is attached only when the timer is first created; later calls just
                // re-enable the existing timer with its original interval.
                if (m_timer == null)
                {
                    m_timer = new System.Timers.Timer();
                    m_timer.Elapsed += new ElapsedEventHandler(TimerTrigger);
                    m_timer.Enabled = true;
                    // For example, a TimerInterval of 5 gives 300000 ms.
                    m_timer.Interval = TimeSpan.FromMinutes(m_timerCycleMin).TotalMilliseconds;
                }
                else
                {
                    m_timer.Enabled = true;
                }
                return true;
            }
            catch (Exception ex)
            {
                string error = String.Format("{0} Initiating watcher :  {1}", m_className, ex.Message);
                LOG.Error(error);
                EventLogUtils.WriteEntryInEvents(error, EventLogEntryType.Information, WindowsEventCodes.DRIVER_CRASH_RECORDER_INIT_ERROR,
                        m_className, EventLogEntryType.Error);
            }
            return false;
        }

        /// <summary>
        /// Timer Trigger
        /// Will start the execute if it is in the config and if the dataFolder and minidumpwatcher still exist
        /// if it doesn't exist it will notify/log only when the remaining count reach 0
        /// </summary>
        /// <param name="ignored"></param>
        /// <param name="ignoredAsWell"></param>
        private void TimerTrigger(Object ignored, ElapsedEventArgs ignoredAsWell)
        {
            // Disabling first keeps a slow copy from overlapping with the next Elapsed event,
            // which System.Timers.Timer would raise on another thread.
            m_timer.Enabled = false;
            try
            {
                // Example with RetryCount 3: ticks copy at counts 3, 2 and 1, leaving 0; the
                // fourth tick takes the else branch and returns, so the timer stays disabled.
                if (m_remainingRetryCount > 0)
                {
                    string reloadTimeError = String.Format("MiniDumpWatcher RetryCount :" + m_remainingRetryCount);
                    LOG.Info(reloadTimeError);
                    CopyToDataFolder();
                }
                else
                {
                    // no need to create timer anymore
                    return;
                }
            }
            catch (Exception ex)
            {
                string error = String.Format("{0} Log the trigger : {1}", m_className, ex.Message);
                LOG.Error(error);
                EventLogUtils.WriteEntryInEvents(error, EventLogEntryType.Information, WindowsEventCodes.DRIVER_CRASH_RECORDER_COPY_FILES_ERROR,
                        m_className, EventLogEntryType.Error);
            }
            // Reached after a copy attempt even when it threw, so an exception does not stop later
            // retries.
            m_timer.Enabled = true;
        }

        /// <summary>
        /// Copy files in miniDump forlder to the dataFolder.
        /// retries will be decrese and config will be updated on each trigger.
        /// </summary>
        /// <returns> True if sucessful</returns>
        private bool CopyToDataFolder()
        {
            // The count is decremented before the attempt, so every tick uses up a retry whether
            // or not the copy succeeds.
            m_remainingRetryCount--;
            if (IsDataFolderReady())
            {
                var dumpHandler = new MiniDumpHandler(m_pathToWatch);
                return dumpHandler.CopyDumpFiles();
            }
            // When the folders cannot be resolved, the failure is logged and m_isExecuting is
            // cleared so that a later Start call can proceed.
            if (!m_canRunWatcher && (0 <= m_remainingRetryCount))
            {
                string existingError = "MiniDumpWatcher Not able to get the data folders";
                LOG.Error(existingError);
                EventLogUtils.WriteEntryInEvents(existingError, EventLogEntryType.Information, WindowsEventCodes.DRIVER_CRASH_RECORDER_COPY_FILES_ERROR,
                        m_className, EventLogEntryType.Error);
                m_isExecuting = false;
            }
            return false;
        }

        /// <summary>
        /// Validate if miniDumpFolder exist and dataFolder is created
        /// </summary>
        /// <returns></returns>
        private bool IsDataFolderReady()
        {
            if (m_canRunWatcher)
            {
                return true;
            }
            // Because of short-circuiting, the registry is read only after the data folder exists;
            // if this fails, the next tick tries again.
            if (CreateDumpDataFolder() && GetMiniDumpFolderPath())
            {
                m_canRunWatcher = true;
                return true;
            }
            LOG.Error("MiniDumpWatcher Could not find mindidumpFolder/ DataFolder ");
            return false;
        }

        /// <summary>
        /// Read path from registry
        /// </summary>
        /// <returns></returns>
        private bool GetMiniDumpFolderPath()
        {
            try
            {
                // This is the crash dump settings key under HKLM; a missing key or a missing
                // MinidumpDir value leads to false.
                var crashControlKey = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Control\\CrashControl");
                if (crashControlKey != null)
                {
                    // A value that is not a string makes this cast throw, which the catch below
                    // logs and turns into false.
                    m_pathToWatch = (string)crashControlKey.GetValue("MinidumpDir", null);
                    if (m_pathToWatch != null)//do not create/removeFolder, this is a system folder
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                string error = String.Format("{0} Get watcherPath : {1}", m_className, ex.Message);
                LOG.Error(error);
                EventLogUtils.WriteEntryInEvents(error, EventLogEntryType.Information, WindowsEventCodes.DRIVER_CRASH_RECORDER_MDMP_LOC,
                        m_className, EventLogEntryType.Error);
            }
            return false;
        }

        /// <summary>
        /// Updates recorder configuration such as watcher timer length and retry count
        /// </summary>
        /// <returns></returns>
        private bool UpdateConfiguration()
        {
            // Always succeeds; re-reading here means configuration changes take effect each time
            // Start runs.
            m_timerCycleMin = ConfigUtil.Instance.TimerInterval;
            m_remainingRetryCount = ConfigUtil.Instance.RetryCount;
            return true;
        }
    }
}
