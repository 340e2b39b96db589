/*
 * Runs one downloaded update package installer on a thread-pool thread and records the outcome on
 * the shared File object. ThreadPoolCallback checks the file, then launches it either through a
 * helper library loaded by reflection (cmd.exe, retried on launch errors) or directly with
 * elevation. It turns the exit code into a DupReturnCodes value, reports the result and log text
 * to RemoteLogUpdater, and adds the driver id to a registry list when the install counts as
 * successful. The done event is always signalled at the end, so a caller waiting on it is released
 * whatever happens.
 */
using System;
using System.Deployment.Application;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Text;
using System.Threading;
using eSupport.Common.Client.Core;

namespace eSupport.Common.Client.DownloadManager
{
    internal class DupInstaller
    {
        /// <summary>
        /// The file being installed; the callback writes Status and InstallReturnCode back into it
        /// for the caller to read.
        /// </summary>
        private File _installFile;
        private ManualResetEvent _doneEvent;
        /// <summary>
        /// Set inside the callback before either launch path and read again by the error handlers;
        /// it stays null if an exception is thrown before it is built.
        /// </summary>
        string logfile;

        /// <summary>
        /// The caller owns the event and waits on it; this class only sets it once, when the
        /// callback finishes.
        /// </summary>
        internal DupInstaller(File installFile, ManualResetEvent doneEvent)
        {
            _installFile = installFile;
            _doneEvent = doneEvent;
        }

        /// <summary>
        /// Executes the thread pool callback.
        /// </summary>
        /// <param name="callingContext">DUP file to install.</param>
        internal void ThreadPoolCallback(Object callingContext)
        {
            try
            {
                // Pauses three seconds before any check or launch is made.
                Thread.Sleep(3000);
                //Start the DUP install ...
                var installFile = Path.Combine(_installFile.LocalFolder, _installFile.Name);
                // If the download checks fail, control goes to the throw at the end, and the outer
                // catch marks the file as an error.
                if (InstallHelper.CanInstallDownloadedFile(installFile) == true)
                {
                    string sLocalPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                    string UtilityFile = System.IO.Path.Combine(sLocalPath, "UtilityFiles.dll");
                    char quote = '\u0022';
                    // For LocalFolder C:\dl and Name pkg.exe this gives C:\dl\pkg.log; the same
                    // path is passed to the installer with /l= and later read back by ReadLogfile.
                    logfile = _installFile.LocalFolder + "\\" + Path.GetFileNameWithoutExtension(_installFile.Name) + ".log";
                    // Stays empty if the helper type, its method or its parameters are missing;
                    // Enum.Parse then throws and the inner catch records UNSUCCESSFUL.
                    string exitCode = string.Empty;
                    DupReturnCodes retCode;

                    // The helper DLL is looked for beside the entry assembly; when it is absent,
                    // the plain Process.Start path is used.
                    if (System.IO.File.Exists(UtilityFile))
                    {
                        //using service launcher to launch and get exit code)
                        Assembly utilLibrary = Assembly.LoadFile(UtilityFile);
                        Type myClassType = utilLibrary.GetType("Torritix.Services.SupportAssist.UtilityFiles.ServiceWindowLauncher");
                        if (null != myClassType)
                        {
                            // Get the method.
                            MethodInfo mi = myClassType.GetMethod("LaunchProcessAndReadStdOutput");
                            if (null != mi)
                            {
                                object retval = null;
                                ParameterInfo[] methodParam = mi.GetParameters();
                                
                                // Create instance for calling the method
                                object objectInstance = Activator.CreateInstance(myClassType, null);
                                // A method with no parameters is called only for its side effect,
                                // so no exit code is read back on this path.
                                if (methodParam.Length == 0)
                                {
                                    mi.Invoke(objectInstance, null);
                                }
                                else
                                {
                                    int invokationCount = 0;
                                    string arguments = Path.Combine(_installFile.LocalFolder, _installFile.Name);
                                    // The whole command line is wrapped in an extra pair of quotes
                                    // so that cmd /c, which strips the outermost pair, still sees
                                    // the quoted installer and log paths; for the example above it
                                    // becomes /c ""C:\dl\pkg.exe" /s /f /l="C:\dl\pkg.log"".
                                    arguments = " /c " + quote + quote + arguments + quote + " /s /f /l=" + quote + logfile + quote + quote;
                                    string command = Path.Combine(Environment.SystemDirectory, "cmd.exe");

                                    /*arg0: command (string), arg1: args(string), arg2: stdout, arg3: stderr ,arg4: exitCode (int),
                                    * arg5: errorCode(int): if exitCode = 6 (Cannot create process, retry after 1000 in case of busy), if exitCode 5 (cannot create pipes), retry.
                                    * otherwise return; arg6: testMode(bool) - by default false, true for no logging; arg7: singleInstance(bool), by default false, true to allow only single instance
                                    */
                                    object[] psArgs = { command, arguments, null, null, null, 0, true, true };
                                    RemoteLogUpdater.Update(getServiceTag(), "AutoInstall", "Start - " + _installFile.Name);
                                    do
                                    {
                                        // Reflection copies values written to by-ref parameters
                                        // back into psArgs, which is how the exit code (index 4)
                                        // and error code (index 5) are read after the call.
                                        retval = mi.Invoke(objectInstance, psArgs);
                                        invokationCount++;
                                    } while (invokationCount < 3 && Convert.ToBoolean(retval) == false
                                            && (Convert.ToInt32(psArgs[5]) == 6 || Convert.ToInt32(psArgs[5]) == 5));
                                    RemoteLogUpdater.Update(getServiceTag(), "AutoInstall", string.Format("Exit {0}", psArgs[4]) + " - " + _installFile.Name);
                                    exitCode = Convert.ToString(psArgs[4], CultureInfo.InvariantCulture);
                                }
                            }
                        }
                    }
                    else
                    {   // normal process.
                        ProcessStartInfo startInfo = new ProcessStartInfo();
                        startInfo.WorkingDirectory = _installFile.LocalFolder;
                        startInfo.FileName = _installFile.Name;
                        // The runas verb requests elevation and only works with UseShellExecute
                        // set to true; WaitForExit then blocks this pool thread until the
                        // installer ends.
                        startInfo.Verb = "runas";
                        startInfo.UseShellExecute = true;
                        startInfo.Arguments = "/s /f /l=" + quote + logfile + quote;

                        RemoteLogUpdater.Update(getServiceTag(), "AutoInstall", "Start - " + _installFile.Name);
                        Process process = Process.Start(startInfo);
                        process.WaitForExit();
                        RemoteLogUpdater.Update(getServiceTag(), "AutoInstall", string.Format("Exit {0}", process.ExitCode) + " - " + _installFile.Name);
                        exitCode = process.ExitCode.ToString(CultureInfo.InvariantCulture);
                    }

                    //handle return code from dup utility
                    try
                    {                        
                        // A numeric string such as "2" parses to the enum member with that value,
                        // and a number with no named member still parses without throwing; an
                        // empty or non-numeric string throws and falls to the inner catch.
                        retCode = (DupReturnCodes)Enum.Parse(typeof(DupReturnCodes), exitCode, true);
                        _installFile.InstallReturnCode = retCode;
                        if (retCode != DupReturnCodes.SUCCESSFUL)
                            ReadLogfile(_installFile.Name, logfile, retCode.ToString());

                        // This is the same set of codes that File.FileInstallSuccess treats as
                        // success.
                        if ((retCode == DupReturnCodes.SUCCESSFUL) ||
                                   (retCode == DupReturnCodes.REBOOT_REQUIRED) ||
                                   (retCode == DupReturnCodes.REBOOT_UPDATE_PENDING) ||
                                   (retCode == DupReturnCodes.REBOOTING_SYSTEM))
                        {
                            RegistryEntryInstalledDUP(_installFile.DriverId);
                        }
                    }
                    catch
                    {
                        _installFile.InstallReturnCode = DupReturnCodes.UNSUCCESSFUL;
                        ReadLogfile(_installFile.Name, logfile, DupReturnCodes.UNSUCCESSFUL.ToString());
                    }
                }
                else
                    throw new Exception("File Download check points not met!");               
            }
            catch (Exception ex)
            {
                // Any exception reaches here, including the failed download check; a null logfile
                // only means ReadLogfile finds no file and reports an empty log.
                _installFile.Status = FileState.Error;
                _installFile.InstallReturnCode = DupReturnCodes.ERROR;
                ReadLogfile(_installFile.Name, logfile, ex.Message + "-" + DupReturnCodes.ERROR.ToString());
                ErrorLog.WriteLog(ex);
            }
            finally
            {
                // Setting the event in finally means a waiting caller is released on success, on
                // failure and on an exception.
                _doneEvent.Set();
            }
        }

        /// <summary>
        /// Log the registry for the dup file installed.
        /// </summary>
        /// <param name="driverId">The driver Id relating to the dup file</param>
        private static void RegistryEntryInstalledDUP(string driverId)
        {
            // Failures while writing the registry are logged and swallowed, so they never change
            // the install result already recorded.
            try
            {
                if (!string.IsNullOrWhiteSpace(driverId))
                {
                    // Each level under HKLM\Software is opened writable and created if missing,
                    // which needs elevated rights.
                    var sw = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software", true);
                    if (sw == null)
                        sw = Microsoft.Win32.Registry.LocalMachine.CreateSubKey("Software");
                    var torritix = sw.OpenSubKey("Torritix", true);
                    if (torritix == null)
                        torritix = sw.CreateSubKey("Torritix");
                    var downloads = torritix.OpenSubKey("DNDInstalled", true);
                    if (downloads == null)
                        downloads = torritix.CreateSubKey("DNDInstalled");

                    // The existing list is read first from the default value of a Driver subkey,
                    // then from the Driver value of DNDInstalled.
                    string regDriverId = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Torritix\DNDInstalled\Driver", "", "") as string;
                    if (string.IsNullOrWhiteSpace(regDriverId))
                        regDriverId = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Torritix\DNDInstalled", "Driver", "") as string;
                    // The new id is appended with a comma and no duplicate check, so an existing
                    // "123" plus driver "456" is stored as "123,456", and installing 456 again
                    // stores "123,456,456".
                    string installedDrivers = string.IsNullOrWhiteSpace(regDriverId) ? driverId : string.Format("{0},{1}", regDriverId, driverId);
                    downloads.SetValue("Driver", installedDrivers);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog(ex, "RegistryEntryInstalledDUP");
            }
        }

        private static string getServiceTag()
        {
            try
            {
                string st = string.Empty;
                ManagementClass mc = new ManagementClass("Win32_Bios");
                ManagementObjectCollection moc = mc.GetInstances();
                // With several BIOS instances, the serial number of the last one wins; any
                // failure, such as a null property value, returns an empty string.
                foreach (ManagementObject mo in moc)
                {
                    st = mo.Properties["Serialnumber"].Value.ToString().Trim();
                }
                return st;
            }
            catch
            {
                return "";
            }
        }

        private static void ReadLogfile(string installfilename, string fileToRead, string code)
        {
            try
            {
                StringBuilder sbLogLines = new StringBuilder();
                // A missing log file is not an error; the report is then sent with empty log text.
                if (System.IO.File.Exists(fileToRead))
                {
                    using (System.IO.StreamReader sr = new System.IO.StreamReader(fileToRead))
                    {
                        string line;
                        while ((line = sr.ReadLine()) != null)
                        {
                            sbLogLines.AppendLine(line);
                        }
                    }
                }
                string tag = getServiceTag();
                // The file name is used as the report tag when no serial number could be read.
                tag = string.IsNullOrEmpty(tag) ? installfilename : tag;
                RemoteLogUpdater.Update(tag, "AutoInstall", string.Format("Exit {0}", code) + "-" + installfilename + "-" + sbLogLines.ToString());
            }
            catch
            {
                // This fallback report is sent only when reading or sending the full log throws.
                RemoteLogUpdater.Update(getServiceTag(), "AutoInstall", string.Format("Exit {0}", code) + "-" + installfilename + "-Cannot read log file");
            }
        }
    }
}
