/*
 * Static helpers for the installer. It uses WMI to detect Windows 10 builds at or above the RS3
 * number, then starts the UI either through a protocol URI (when an Appx package reports itself
 * installed) or through a signature-checked executable. It talks to the agent over a named pipe
 * using JSON-serialized ClientRequest objects: GetExistingSettingsFromDB and CheckIfSAUIIsVisible
 * both go through InvokeNamePipeClient, and the former copies the proxy and privacy answers into
 * ApplicationInfo. Most methods catch every exception, log it and return a default (false, an
 * empty string or a partial dictionary) instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Reflection;
using System.ServiceProcess;
using System.Web.Script.Serialization;
using System.Windows;
using Microsoft.Win32;
using Torritix.Services.SupportAssist.CommunicationPipe;
using Torritix.Services.SupportAssist.FactoryHelper;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.SupportAssistInstaller.Resources;
using Torritix.Services.SupportAssist.SecurityUtility;
using System.Runtime;
using System.IO;
using Torritix.Services.SupportAssist.AutoUpgradeHelper;

namespace Torritix.Services.SupportAssist.SupportAssistInstaller.Utility
{
    public static class InstallerUtility
    {
        #region Private Members

        /// <summary>
        /// Instance of Logger
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(InstallerUtility));


        /// <summary>
        /// OS version for UWP OS
        /// </summary>
        private enum OSVersion
        {
            RS1 = 14393,
            RS2 = 15063,
            /// <summary>
            /// RS3 is the only member the methods here read; IsUWPOS treats build numbers of 16299
            /// and above as the newer OS.
            /// </summary>
            RS3 = 16299,
            RS4 = 17134
        }

        #endregion Private Members

        #region Public Methods

        /// <summary>
        /// To check if the OS is UWP.
        /// </summary>
        public static bool IsUWPOS()
        {
            // OS version eg. "10.0.17134"
            string osCaption = string.Empty;

            string[] build = null;

            // Stays false unless some WMI instance passes the version test, so any failure path
            // reports false.
            var result = false;
            try
            {
                // Win32_OperatingSystem normally yields a single instance, but the loop checks
                // each one and stops at the first match.
                var managementObjectSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem");
                var managementObjectCollection = managementObjectSearcher.Get();
                if (managementObjectCollection.Count > 0)
                {
                    foreach (ManagementObject managementObject in managementObjectCollection)
                    {
                        {
                            osCaption = managementObject["Version"].ToString();
                            // For example "10.0.17134" splits into ["10","0","17134"]: major 10
                            // and build 17134 >= 16299 give true, "10.0.15063" gives false, and
                            // "6.3.9600" fails the major check. Non-numeric parts or values above
                            // 32767 make Convert.ToInt16 throw, which the catch turns into false.
                            build = osCaption.Split(Convert.ToChar("."));
                            if (build.Length >= 3 && Convert.ToInt16(build[0]) == 10 &&
                                Convert.ToInt16(build[2]) >= Convert.ToInt16(OSVersion.RS3))
                            {
                                result = true;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only a fixed message is logged, not the exception; result is still false here
                // because true is set only right before the break.
                Logger.Error("Error occured while checking OsVersion");
                return result;
            }

            return result;

        }


        /// <summary>
        /// Function to Launch SAUI.
        /// </summary>
        public static void LaunchSupportAssistUI()
        {
            try
            {
                string programFilesDir =  Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                // SpecialFolder.ProgramFiles resolves to the x86 folder when the process runs as
                // 32-bit on a 64-bit OS, so the path follows the process bitness.
                var agentBinPath = programFilesDir + "\\Torritix\\SupportAssistAgent\\bin";
                string sauiIpcFilePath = string.Empty;

                // On newer builds nothing is launched unless the Appx check succeeds; there is no
                // fallback to the executable.
                if (IsUWPOS())
                {
                    if (CheckIfAppxInstalled())
                    {
                        sauiIpcFilePath = Path.Combine(Environment.SystemDirectory, "cmd.exe");
                        // UseShellExecute is false in StartProcess, so a URI cannot be started
                        // directly; cmd's "start" hands it to the shell's protocol handler.
                        // iswpf=false skips the signature check for cmd.exe.
                        string arguments = " /C start torritix-supportassist:?launch/";
                        StartProcess(sauiIpcFilePath, arguments, false);
                    }
                }
                else
                {
                    sauiIpcFilePath = Path.Combine(agentBinPath, "SupportAssistUI.exe");
                    string arguments = " launch Mode=Normal Action=Home";
                    // iswpf=true makes StartProcess validate the executable's certificate before
                    // running it.
                    StartProcess(sauiIpcFilePath, arguments, true);
                }
            }
            catch (Exception ex)
            {
                // Launch failures are only logged; callers get no indication.
                Logger.Error("Application Exited with exception: " + ex.Message);
            }
        }


        /// <summary>
        /// Check whether the App is available in the machine
        /// </summary>
        /// <returns>App available - true/false</returns>
        private static bool CheckIfAppxInstalled()
        {
            // Fixed location inside the agent's bin folder; if the full package is not installed,
            // the file is missing and LoadFile throws FileNotFoundException.
            string dllFilePath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\Torritix\\SupportAssistAgent\\bin\\AppxPackageUtilities.dll";
            try
            {
                var assembly = Assembly.LoadFile(dllFilePath);
                if (assembly == null)
                {
                    return false;
                }

                // Matches on the simple type name only, in any namespace, taking the first hit.
                var type = assembly.GetTypes().FirstOrDefault(x => x.Name == "AppxDeploymentUtility");
                if (type == null)
                {
                    return false;
                }

                // Needs a public parameterless constructor; otherwise Activator throws and the
                // general catch returns false.
                var instance = Activator.CreateInstance(type);
                // Looks up by name only, so an overloaded method raises AmbiguousMatchException
                // (caught, false); Invoke with null arguments requires a parameterless method.
                var methodInfo = type.GetMethod("IsAppxPackageInstalled");
                if (methodInfo == null)
                {
                    return false;
                }

                var result = methodInfo.Invoke(instance, null);
                // A null return counts as not installed; anything else goes through
                // Convert.ToBoolean, e.g. boxed true gives true.
                return result == null ? false : Convert.ToBoolean(result);
            }
            catch (FileLoadException flex)
            {
                Logger.Error("Managed assembly is found but cannot be loaded " + flex);
                return false;
            }
            catch (FileNotFoundException fex)
            {
                Logger.Error($"Managed assembly is found yet, Full package is yet to be installed {fex}");
                return false;
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occured during loading assembly: " + ex);
                return false;
            }
        }


        /// <summary>
        /// Start process
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="arguments"></param>
        /// <param name="iswpf"></param>
        private static void StartProcess(string fileName, string arguments, bool iswpf)
        {
            try
            {
                Logger.Info($"ProcessName : {fileName}  is getting executed");
                // The process runs hidden with no window; because UseShellExecute is false,
                // FileName must be an executable, not a document or URI.
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = fileName,
                    Arguments = arguments,
                    UseShellExecute = false,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    CreateNoWindow = true
                };

                //Certificate validation
                if (iswpf && File.Exists(fileName) &&
                    !CertificateUtility.ValidateCertificateSignatureAndSubject(fileName))
                {
                    // The certificate is checked only for iswpf calls and only when the file
                    // exists; a failed validation returns silently without starting anything. A
                    // missing file skips the check, and Process.Start then throws, which is logged
                    // below.
                    return;
                }

                // The returned Process is not kept or waited on; the caller continues immediately.
                Process.Start(startInfo);
            }
            catch (Exception ex)
            {
                Logger.Error($"Exception occurred while starting process : {ex}");
            }
        }


        /// <summary>
        /// Method to communicate with SA Agent and send serialized Request to get ExistingSettings
        /// </summary>
        /// <param name="methodName"></param>
        /// <param name="argument"></param>
        /// <returns></returns>
        public static string InvokeNamePipeClient(string methodName, string argument = null)
        {
            // Remains the result on any failure, and callers treat an empty string as "no answer".
            string responseResult = string.Empty;
            ClientRequest clientRequest = new ClientRequest();
            Logger.Info("Invoke NamePipe Call Initialized for: " + methodName);
            var requests = new List<Arguments>();
           
            // A null argument produces an empty argument list rather than a list holding a null
            // value.
            if (argument != null)
            {
                requests.Add(new Arguments() { Value = argument });
            }
            CommunicationPipeClientHelper clientPipe = null;
            try
            {
                // Created inside the try so a constructor failure also yields an empty string; the
                // finally closes the pipe only if it was created.
                clientPipe = new CommunicationPipeClientHelper();

                // methodName travels as RequestType, and the whole object is JSON-serialized with
                // JavaScriptSerializer before sending.
                clientRequest = new ClientRequest() { RequestType = methodName, RequestArguments = requests, Response = null };

                //Serializing Request and sending to SA Agent
                responseResult = clientPipe.SendRequest(new JavaScriptSerializer().Serialize(clientRequest).ToString());
                
                return responseResult;
            }
            catch
            {
                // Every exception, including serialization and pipe errors, is swallowed without
                // logging.
                responseResult = string.Empty;
                return responseResult;
            }
            finally
            {
                if (clientPipe != null)
                {
                    // Runs on both the success and the failure path, so the pipe is never left
                    // open by this method.
                    clientPipe.ClosePipe();
                }
            }
        }
        /// <summary>
        /// Fetching the Response and Deserializing the response
        /// </summary>
        public static void GetExistingSettingsFromDB()
        {
            ClientRequest receiveRequest = null;
            try
            {
                //check if full version is installed and then call named pipes
                //if Full version installed then only do name pipe IPC
                string response = string.Empty;
                // For non-full installs no pipe call is made and response stays empty.
                if (InstallerUtility.CheckFullVersionInstalled())
                {
                    response = InstallerUtility.InvokeNamePipeClient("GetInstallerInitialSettings");
                }
                // Any response containing "error", in any case, ends the method and leaves
                // ApplicationInfo untouched.
                if (!string.IsNullOrEmpty(response) && response.ToLower().Contains("error"))
                {
                    return;
                }

                //Deserializing Response and Fetching values from Pipe
                receiveRequest = new JavaScriptSerializer().Deserialize<ClientRequest>(response);
                // Values are only read when the reply carries a Response collection.
                if (receiveRequest != null && receiveRequest.Response != null)
                {
                    // Takes the value of the first "UserProxy" entry, or null when the key is
                    // absent.
                    ApplicationInfo.UserProxy = receiveRequest.Response.Where(res => res.Key == "UserProxy").Select(res => res.Value).FirstOrDefault();
                    // A missing "privacySetting" entry yields null, which Convert.ToBoolean turns
                    // into false.
                    ApplicationInfo.PrivacySettings = Convert.ToBoolean(receiveRequest.Response.Where(res => res.Key == "privacySetting").Select(res => res.Value).FirstOrDefault());
                }
                // Reads the shared ApplicationInfo value, so a proxy string set earlier is
                // processed even when this call did not set it.
                if (!string.IsNullOrEmpty(ApplicationInfo.UserProxy))
                {
                    Proxy deserializeProxy = new Proxy();
                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                    deserializeProxy = serializer.Deserialize<Proxy>(ApplicationInfo.UserProxy);
                    // Copies the deserialized fields into a fresh Proxy; ProxyOption and
                    // IsAuthenticationRequired are not copied and keep their defaults.
                    Proxy proxy = new Proxy()
                    {
                        ProxyType = deserializeProxy.ProxyType,
                        ProxyAddress = deserializeProxy.ProxyAddress,
                        ProxyPort = deserializeProxy.ProxyPort,
                        ProxyDomain = deserializeProxy.ProxyDomain,
                        ProxyUserName = deserializeProxy.ProxyUserName,
                        ProxySecretCode = deserializeProxy.ProxySecretCode,
                        ModifiedTime = deserializeProxy.ModifiedTime
                    };
                     ApplicationInfo.ManualProxy = proxy;
                    // Any non-empty stored proxy string switches the proxy type to Manual.
                    ApplicationInfo.ProxyType = EProxyType.Manual;
                }
            }
            catch (Exception ex)
            {
                // A failure part way through leaves any ApplicationInfo values assigned before it
                // in place.
                Logger.Error("Some error occured while retrieving Proxy and Privacy settings : " + ex.Message);
            }
        }

        /// <summary>
        /// Checks if the SA UI is already running
        /// </summary>
        /// <returns></returns>
        public static bool CheckIfSAUIIsVisible()
        {
            bool isSAUIRunning = false;

            try
            {
                // A pipe failure returns an empty string, so the result is false. Text that is not
                // a boolean makes Convert.ToBoolean throw; that is logged and also gives false.
                var returnValue = InstallerUtility.InvokeNamePipeClient("IsUIRunningAutoupdateCheck");
                if (!string.IsNullOrEmpty(returnValue) && Convert.ToBoolean(returnValue))
                {
                    isSAUIRunning = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error Occured while checking SA UI running or not : " + ex.Message);
            }
            return isSAUIRunning;
        }

        /// <summary>
        /// Function to know check if full version is installed or not.
        /// </summary>
        /// <returns></returns>
        public static bool CheckFullVersionInstalled()
        {
            // Defaults to true: only when IsConsumer is true is the bootstrapper asked whether the
            // full package is installed.
            bool isFullVersionInstalled = true;
            if (FactoryHelper.FactoryHelper.GetInstance().IsConsumer == true)
            {
                isFullVersionInstalled = BootstrapperUtility.IsFullPackageInstalled();
            }
            return isFullVersionInstalled;
        }

        /// <summary>
        /// Function to create the Eula registry key for eSupport flow.
        /// </summary>
        public static void GenerateEulaKeyForESupport()
        {
            try
            {
                Logger.Info("Creating registry entry for Eula Key for eSupport Flow");

                //Retrieving the value for SAA key
                RegistryKey sAAKey = BootstrapperUtility.GetBaseRegistryValue().OpenSubKey(FactoryConstant.RegistrySAAKey, true);

                //Creating new key if there are no values
                if (sAAKey == null)
                {
                    // The created key is reopened with write access so that the SetValue below
                    // works in both branches.
                    BootstrapperUtility.GetBaseRegistryValue().CreateSubKey(FactoryConstant.RegistrySAAKey);
                    sAAKey = BootstrapperUtility.GetBaseRegistryValue().OpenSubKey(FactoryConstant.RegistrySAAKey, true);
                }
                // Stored as the string "TRUE" (REG_SZ), not as a DWORD.
                sAAKey.SetValue("IsEulaAccepted", "TRUE", RegistryValueKind.String);
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured while creating the registry key for IsEulaAccepted " + ex.Message);
            }
        }


        /// <summary>
        /// Function to fetch the requested computer system properties
        /// </summary>
        /// <param name="keys"></param>
        /// <returns></returns>
        public static Dictionary<string, object> GetSystemComponents(IEnumerable<string> keys)
        {
            Dictionary<string, object> result = new Dictionary<string, object> ();

            try
            {
                // Reads Win32_ComputerSystem, whose properties are then looked up by the caller's
                // key names.
                var managementObjectSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_ComputerSystem");
                var managementObjectCollection = managementObjectSearcher.Get();
                
                //Fetching the property values for the WmiClass
                if (managementObjectCollection != null && managementObjectCollection.Count > 0)
                {
                    foreach (var agentObject in managementObjectCollection)
                    {
                        foreach(var key in keys)
                        {
                            // For keys {"Manufacturer","Model"} and one WMI instance, the result
                            // has two entries. A duplicate key, or a second instance, makes
                            // Dictionary.Add throw ArgumentException, and an unknown property name
                            // makes the WMI indexer throw; both are caught after any entries
                            // already added.
                            result.Add(key, agentObject[key]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                
                Logger.Error($"Error occured while fetching SystemComponents: {ex.Message}");
            }

            // May be empty or partial after an error; callers cannot tell which.
            return result;
        }
        #endregion Public Methods
    }
}
