using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SecurityUtility;
using Torritix.Services.SupportAssist.UtilityFiles;
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Torritix.Services.SupportAssist.DetectAdminService.Helper
{
    /// <summary>
    /// This is Helper class
    /// </summary>
    public sealed class DetectUtility
    {
        /// <summary>
        /// Logger initialization
        /// </summary>
        private static readonly ILogger SALogger = LogManager.GetLogger(typeof(DetectUtility));
        /// <summary>
        /// Bootstrapper type loaded from the workflow engine assembly.
        /// </summary>
        private static Type _objType;
        /// <summary>
        /// This is for executing the workflow bootstrapper
        /// </summary>
        private const string WorkFlowEngineManagerExecute = "WorkFlowEngineManagerExecute";
        /// <summary>
        /// This is to maintain service instance
        /// </summary>
        public static object ServiceInstance { get; set; }

        /// <summary>
        /// Command Mapping for Message type and Command in the LogForEsupport Parameter
        /// </summary>
        public static CommandMapping LogForEsupport { get; set; } = new CommandMapping
        {
            MessageID = "DriversDownload",
            Command = "UploadForceLogFileForEsupport",
        };

        /// <summary>
        /// Command Mapping for Message type and Command in the GetSystemInfo Parameter
        /// </summary>
        public static CommandMapping GetSystemInfo { get; set; } = new CommandMapping
        {
            MessageID = "HardwareDiags",
            Command = "GetSystemInfo",
        };

        /// <summary>
        /// Command Mapping for Message type and Command in the RunDiagnostics Parameter
        /// </summary>
        public static CommandMapping RunDiagnostics { get; set; } = new CommandMapping
        {
            MessageID = "HardwareDiags",
            Command = "RunDiagnostics",
        };

        /// <summary>
        /// Command Mapping for Message type and Command in the LogUpload Parameter
        /// </summary>
        public static CommandMapping LogUpload { get; set; } = new CommandMapping
        {
            MessageID = "Terminate",
            Command = "SoftwareScanActivityLogPreparation",
        };
        /// <summary>
        /// Command Mapping for Message type and Command in the GetAlertInfo Parameter
        /// </summary>
        public static CommandMapping HardwareInfoForDashboard { get; set; } = new CommandMapping
        {
            MessageID = "HardwareDiags",
            Command = "GetAlertInfo",
        };
        /// <summary>
        /// Command Mapping for Message type and Command in the GetDriverInfo Parameter
        /// </summary>
        public static CommandMapping DriverInfoForDashboard { get; set; } = new CommandMapping
        {
            MessageID = "HardwareDiags",
            Command = "GetDriverInfo",
        };
        /// <summary>
        /// Command Mapping for Message type and Command in the CancelScan Parameter
        /// </summary>
        public static CommandMapping CancelDiagScan { get; set; } = new CommandMapping
        {
            MessageID = "SoftwareScan",
            Command = "CancelScan",
        };
        /// <summary>
        /// This Enum is having diagnostics parameters
        /// </summary>
        public enum Diagnostics
        {
            /// <summary>
            /// Gets the value of Diagnostics ResultXMLPath
            /// </summary>
            ResultXMLPath = 0,
            /// <summary>
            /// Gets the value of Diagnostics HardwareCategory
            /// </summary>
            HardwareCategory = 1,
            /// <summary>
            /// Gets the value of Diagnostics SoftwareCategory
            /// </summary>
            SoftwareCategory = 2,
            /// <summary>
            /// Gets the value of Diagnostics FixBSODIssues
            /// </summary>
            FixBSODIssues = 3,
            /// <summary>
            /// Gets the value of Diagnostics Language
            /// </summary>
            Language = 4,
            /// <summary>
            /// Gets the value of Diagnostics Page
            /// </summary>
            Page = 5,
            /// <summary>
            /// Gets the value of Diagnostics SysInfoRetCode
            /// </summary>
            SysInfoRetCode = 6
        }

        
        /// <summary>
        /// Generation of message according to the BaseModel
        /// </summary>
        /// <param name="messageID"></param>
        /// <param name="Command"></param>
        /// <returns>BaseModel message</returns>
        public static BaseModel FormBaseModelMessage(string messageID, string Command)
        {
            return (new BaseModel()
            {
                MetaData = new MetaData()
                {
                    Source = ClientSource.HTML,
                    Target = ClientSource.HTML,
                    MessageType = MessageType.RESPONSE,
                    Version = "1.0.0.0",
                    SequenceNumber = 0,
                    AckRequired = false,
                },
                MessageHeader = new MessageHeader()
                {
                    MessageID = messageID,
                    Command = Command
                }
            });
        }

        /// <summary>
        /// This is CommandMapping class, Command parameter and MessageID
        /// </summary>
        public class CommandMapping : ICommandMapping
        {
            /// <summary>
            /// Gets or Sets Command parameter
            /// </summary>
            public string Command { get; set; }

            /// <summary>
            /// Gets or Sets MessageID
            /// </summary>
            public string MessageID { get; set; }
        }

        /// <summary>
        /// This is Command mapping interface, Command parameter and MessageID
        /// </summary>
        public interface ICommandMapping
        {
            /// <summary>
            /// Gets or sets Command parameter
            /// </summary>
            string Command { get; set; }

            /// <summary>
            /// Gets or sets MessageID Parameter
            /// </summary>
            string MessageID { get; set; }
        }

        /// <summary>
        /// Check whether the WorkFlowEngine is available
        /// </summary>
        /// <param name="request">ActionType</param>
        /// <returns>bool</returns>
        public static bool IsWorkFlowEngineAvaialble(BaseModel request)
        {
            // The bootstrapper must sit next to this assembly; the path is built by plain string
            // joining with a backslash.
            string assemblyFileNameWithPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Bootstrapper.dll";
            DSDLogger.Instance.Info(SALogger, "Loading Service to send request  :" + request.MessageHeader.Command);
            try
            {                
                // Nothing is loaded unless the full package is installed and the certificate check
                // on the file passes; otherwise the method returns false without logging a
                // failure.
                if (ApplicationConstant.IsFullPackageInstalled && CertificateUtility.ValidateCertificateSignatureAndSubject(assemblyFileNameWithPath, null))
                {
                    System.Reflection.Assembly bootstraperAssemblies = Assembly.LoadFile(assemblyFileNameWithPath);
                    // The type is matched by simple name only, so the first type called
                    // BootStrapper in any namespace is used.
                    _objType = bootstraperAssemblies.GetTypes().FirstOrDefault(x => x.Name == "BootStrapper");
                    if (_objType != null)
                    {
                        // A new bootstrapper instance replaces ServiceInstance on every call.
                        DetectUtility.ServiceInstance = Activator.CreateInstance(_objType);
                        // GetMethod returns null if no public
                        // WorkFlowEngineManagerExecute(BaseModel) exists; the Invoke below then
                        // throws and is caught, giving false.
                        MethodInfo bootStrapperInstanceMethod = _objType.GetMethod(WorkFlowEngineManagerExecute, new Type[] { typeof(BaseModel) });
                        object[] o = new object[1] { request };
                        bootStrapperInstanceMethod.Invoke(DetectUtility.ServiceInstance, o);
                        // This flag is set only after Invoke returns without throwing.
                        ApplicationConstant.IsESupportFlow = true;
                    }
                    else
                    {
                        DSDLogger.Instance.Error(SALogger, "Could not get bootstrapper type from loaded assembly");
                        return false;
                    }

                    return true;
                }

            }
            catch (Exception Ex)
            {
                // Any failure from loading, type lookup, construction or the invoked method ends
                // up here and yields false, not only a missing file.
                DSDLogger.Instance.Error(SALogger, "WorkflowEngine : WorkflowEngine Dll not found." + Ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// This ethod is used to convert the language
        /// </summary>
        /// <param name="language"></param>
        /// <returns>language</returns>
        public static string CultureLookUp(string language)
        {
            DSDLogger.Instance.Debug(SALogger, "Getting language as :" + language);
            string culture = string.Empty;
            // Only the part before the first hyphen is compared, so "en-US" is checked as "en". A
            // null language throws here.
            if (ApplicationConstant.SupportedLanguages.Any(x => x.Equals(language.Split('-')[0])))
            {
                var cultureDetails = ApplicationConstant.DefaultCultureLookup.Where(x => x.Language.Equals(language.Split('-')[0])).FirstOrDefault();
                return cultureDetails != null ? cultureDetails.Language + "-" + cultureDetails.Culture : culture;
            }

            return culture;
        }

        /// <summary>
        /// This method is used to upload the logs
        /// </summary>
        /// <param name="sysInfoRetCode"></param>
        /// <param name="isDiagnostic"></param>
        public static void UploadLogs(object sysInfoRetCode, bool isDiagnostic = true)
        {
            bool logUpload = false;
            // Convert.ToInt64 throws on values that cannot be converted, such as non-numeric
            // strings; null and zero both mean no upload.
            if (sysInfoRetCode != null && Convert.ToInt64(sysInfoRetCode) != 0)
            {
                logUpload = true;
                // For diagnostics a return code of 111 is excluded from upload; when isDiagnostic
                // is false, 111 uploads like any other non-zero code.
                if (isDiagnostic && Convert.ToInt64(sysInfoRetCode) == 111)
                {
                    logUpload = false;
                }
            }

            if (logUpload)
            {
                // The upload runs through the workflow engine with the Terminate /
                // SoftwareScanActivityLogPreparation mapping; the result is ignored, so a failed
                // load is only logged.
                IsWorkFlowEngineAvaialble(DetectUtility.FormBaseModelMessage(LogUpload.MessageID, LogUpload.Command));
            }
        }
    }    
}
