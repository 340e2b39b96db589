using System;
using System.Diagnostics;
using System.IO;
using Microsoft.FSharp.Core;
using datastore;

public static partial class Helper
{
    public static partial class Win32
    {
        /// <summary>Whether Windows is still in its out-of-box experience (first setup).</summary>
        public static bool isInOobe() => !checkOobeModeCompleted();
    }

    public static bool appStateKeyExists(FSharpOption<AppStateDataStore> appState, string key) => appState != null && appState.Value.contains(key);

    public static void createAppStateKey(FSharpOption<AppStateDataStore> appState, string key, string value)
    {
        if (appState != null)
        {
            Logger.Log.Debug("Wrote appstate key '{0}': {1}", key, appState.Value.insert(key, value));
        }
    }

    /// <summary>Some process when it is not this one.</summary>
    public static FSharpOption<Process> isNotCurrentProcess(Process p) =>
        p.Id != Process.GetCurrentProcess().Id ? FSharpOption<Process>.Some(p) : null;

    /// <summary>Some process when it runs this same program file (another copy of the service).</summary>
    public static FSharpOption<Process> verifyProcess(Process p)
    {
        try
        {
            string own = Process.GetCurrentProcess().MainModule.FileName;
            return string.Equals(Path.GetFullPath(p.MainModule.FileName), Path.GetFullPath(own), StringComparison.OrdinalIgnoreCase) ? FSharpOption<Process>.Some(p) : null;
        }
        catch (Exception ex)
        {
            Logger.Log.Debug(ex, "Could not verify process {0}", p.Id);
            return null;
        }
    }

    /// <summary>Opens the app-state database at the path; None when it cannot be opened.</summary>
    [Serializable]
    internal sealed class AppStateOpener : FSharpFunc<string, FSharpOption<AppStateDataStore>>
    {
        public override FSharpOption<AppStateDataStore> Invoke(string path)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                AppStateDataStore store = AppStateDataStore.create(path);
                return store == null ? null : FSharpOption<AppStateDataStore>.Some(store);
            }
            catch (Exception ex)
            {
                Logger.Log.Error(ex, "Could not open the appstate database {0}", path);
                return null;
            }
        }
    }
}

public static class ProcessUtil
{
    /// <summary>Ends the process and the processes it started.</summary>
    public static void killProcessTree(NLog.Logger log, int pid, string name)
    {
        try
        {
            using (Process process = Process.GetProcessById(pid))
            {
                log.Info("Killing process {0} ({1})", name, pid);
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    using (Process taskkill = Process.Start(new ProcessStartInfo("taskkill", "/T /F /PID " + pid) { UseShellExecute = false, CreateNoWindow = true }))
                    {
                        taskkill.WaitForExit();
                    }
                }
                else
                {
                    process.Kill();
                }
            }
        }
        catch (Exception ex)
        {
            log.Warn(ex, "Could not kill process {0} ({1})", name, pid);
        }
    }
}

namespace Common
{
    /// <summary>The locale the engine runs with (language, customer, variant).</summary>
    public sealed class PCDLocale
    {
        private static PCDLocale global;
        private readonly reaver.ILocale locale;

        private PCDLocale(reaver.ILocale locale) { this.locale = locale; }

        public static PCDLocale getGlobalLocale() => global ?? (global = new PCDLocale(reaver.ReaverFactory.create().locale()));

        public string getLanguage() => locale.language();
        public string getCustomer() => locale.customer();
        public string getVariant() => locale.variant();
    }
}

namespace Common.Utilities.FSharp
{
    /// <summary>Windows' first-setup state, from the registry (HKLM\SYSTEM\Setup).</summary>
    public static class OOBEUtil
    {
        public static bool checkOobeModeCompleted(NLog.Logger log)
        {
            try
            {
                using (var setup = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SYSTEM\Setup"))
                {
                    bool inProgress(string name) => setup?.GetValue(name) is int value && value != 0;
                    bool completed = !inProgress("OOBEInProgress") && !inProgress("SystemSetupInProgress");
                    log.Debug("OOBE completed: {0}", completed);
                    return completed;
                }
            }
            catch (Exception ex)
            {
                log.Warn(ex, "Could not read the setup state; taking OOBE as completed");
                return true;
            }
        }
    }
}
