/*
 * Commercial overrides of three first-service setup steps. The first restores WMI through the
 * injected StaticMof, and the other two launch PowerShell scripts that sit beside the executing
 * assembly. Each step catches and logs its own exception, so a failure is logged rather than
 * thrown to the caller.
 */
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SupportAssistWmiProvider;
using Unity;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;



namespace Torritix.Services.SupportAssist.SupportAssistAgentCore.Commercial
{
    public class CommercialFirstServiceConfiguration : FirstServiceConfiguration
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(CommercialFirstServiceConfiguration));

        /// <summary>
        /// Set by Unity property injection when the container builds this object. If it is still
        /// null when InitializeMof runs, the resulting exception is caught and logged there.
        /// </summary>
        [Dependency]
        public IStaticMof StaticMof { get; set; }

        internal override void InitializeMof()
        {
            try
            {
                Logger.Info(">> InitializeMof");
                StaticMof.CheckAndRestoreWmi(true);
                Logger.Info("<< InitializeMof");
            }
            catch (Exception ex)
            {
                Logger.Error("Exception in InitializeMof: ", ex);
            }
        }

        internal override void RegistringDllsAndWmi()
        {
            try
            {
                Logger.Info("Strting DeRegitering Dll & Wmi");
                // The script path comes from the running assembly's folder, not the current
                // directory, so it resolves the same wherever the service starts. For example, an
                // assembly in C:\App gives C:\App\RegisterDll.ps1.
                string exePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "RegisterDll.ps1");
                // UseShellExecute false starts powershell.exe directly. The quotes around the path
                // keep a folder with spaces as one argument. The call returns once the process
                // starts and does not wait for the script or read its exit code.
                Process.Start(new ProcessStartInfo
                {
                    FileName = "powershell.exe",
                    Arguments = "-NoProfile -WindowStyle Hidden -ExecutionPolicy unrestricted -file " + "\"" + exePath + "\"",
                    UseShellExecute = false
                });
            }
            catch (Exception ex)
            {
                Logger.Info($"Error Occured while Regitering Dll & Wmi : {ex}");
            }
        }

        internal override void CertificateInstall()
        {
            try
            {
                Logger.Info("Installing Certificate");
                // This uses the same launch pattern with cert.ps1 from the same folder. A missing
                // script is reported inside PowerShell and does not raise an exception here.
                string exePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "cert.ps1");
                Process.Start(new ProcessStartInfo
                {
                    FileName = "powershell.exe",
                    Arguments = "-NoProfile -WindowStyle Hidden -ExecutionPolicy unrestricted -file " + "\"" + exePath + "\"",
                    UseShellExecute = false
                });
            }
            catch (Exception ex)
            {
                Logger.Info($"Error Occured while installing certificate : {ex}");
            }
        }     
    }
}
