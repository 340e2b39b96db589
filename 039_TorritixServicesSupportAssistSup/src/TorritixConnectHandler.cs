/*
 * Handles two client commands for a remote assist session. Launch acknowledges the request when
 * asked, then starts the remote assist executable. TorritixConnectLaunch builds that executable's
 * path and command line from the stored connect details and the installation directory, and
 * launches it only when its signature check passes. GetPasscode replies to the requesting client
 * with three values: the outcome of enabling the hot key, a EULA flag that depends on a registry
 * value and the upload privacy setting, and the open case status. Both public methods return
 * silently when metadata or header is missing, and only log exceptions.
 */
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.Repository;
using Torritix.Services.SupportAssist.SupportAssistAgentCore;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Unity;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Logger = Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SecurityUtility;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Handles the class for messages – TorritixConnect/PcDr related scenarios
    /// </summary>
    public class TorritixConnectHandler : IRequestHandler
    {
        static readonly Logger.ILogger Logger = Torritix.Services.SupportAssist.Logger.LogManager.GetLogger(typeof(TorritixConnectHandler), "");

        /// <summary>
        /// Class member for WorkflowEngineManager
        /// </summary>
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        /// <summary>
        /// Class member for DataAccess
        /// </summary>
        [Dependency]
        public IDataAccess DataAccess { get; set; }

        /// <summary>
        /// Property to hold instance to IRepository
        /// </summary>
        [Dependency]
        public IRepository Repository { get; set; }


        /// <summary>
        /// Class member for SupportAssistProcessor
        /// </summary>
        [Dependency]
        public ISupportAssistProcessor SupportAssistProcessor { get; set; }

        /// <summary>
        /// Class member for ILaunchProcessArguments
        /// </summary>
        [Dependency]
        public ILaunchProcessArguments LaunchProcessArguments { get; set; }

        /// <summary>
        /// Class member for ServiceWindowLauncher
        /// </summary>
        [Dependency]
        public IServiceWindowLauncher ServiceWindowLauncher { get; set; }

        /// <summary>
        /// Dependency property for privacy setting check
        /// </summary>
        [Dependency]
        public IPrivacySettingsCheck PrivacySettingsCheck { get; set; }

        /// <summary>
        /// Used both as the folder name under the installation directory's parent and as the
        /// executable's base name.
        /// </summary>
        private const string TorritixRemoteAssist = "TorritixRemoteAssist";

        /// <summary>
        /// Common request handler to launch Remote Assist
        /// </summary>
        /// <param name="request">request object received from client</param>
        public void Launch(BaseModel request)
        {
            try
            {
                // A request without metadata or header is dropped with no acknowledgement and no
                // log entry.
                if (request.MetaData == null || request.MessageHeader == null)
                {
                    return;
                }

                Logger.Info(string.Format("Sending Ack for MessageID-{0} and Command-{1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                }

                // The response log below is written after the launch attempt, whether or not a
                // process actually started.
                TorritixConnectLaunch();
                Logger.Info(string.Format("Response sent for MessageID-{0} and Command-{1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
            }
            catch (Exception exception)
            {
                Logger.Error(string.Format("Exception occurred in while processing Launch request: {0} ", exception));
            }
        }


        /// <summary>
        /// Common request handler to get passocode from service.
        /// </summary>
        /// <param name="request">request object received from client</param>
        public void GetPasscode(BaseModel request)
        {
            try
            {
                if (request.MetaData == null || request.MessageHeader == null)
                {
                    return;
                }

                // The reply goes back to whichever client sent the request, keeps its message ID,
                // command and version, and asks for no acknowledgement. No separate
                // acknowledgement is sent by this method.
                var message = new BaseModel
                {
                    MetaData = new MetaData
                    {
                        AckRequired = false,
                        Source = ClientSource.Service,
                        Target = request.MetaData.Source,
                        Version = request.MetaData.Version
                    },
                    MessageHeader = new MessageHeader
                    {
                        MessageID = request.MessageHeader.MessageID,
                        Command = request.MessageHeader.Command,
                        Message = new Dictionary<string, object>()
                    }
                };

                var passcode = false;
                // The upload setting is lowered to "true" or "false" so it can go into the reply
                // as a string.
                bool agentUploadSetting = PrivacySettingsCheck.GetUploadSettings();
                string isAgentUploadSettingEnabled = agentUploadSetting.ToString().ToLower();
                // The Passcode entry in the reply is this call's boolean output, not the stored
                // passcode.
                SupportAssistProcessor.LaunchTorritixConnectToEnableHotKey(out passcode);
                var progRootValue = this.Repository.GetValue<string>(RegistryEnum.TORRITIXClient, "ProgRoot");
                // The folder counts as found whenever the ProgRoot registry value is non-null,
                // even if that value is empty.
                bool isPDrFolderFound = (null == progRootValue) ? false : true;
                // Status is set before the remaining lookups. If one of them throws, the catch
                // only logs and no reply is sent.
                message.MessageHeader.Status = true;

                bool TorritixConnectCaseStatus = Convert.ToBoolean(DataAccess.GetTorritixConnectDetails().TorritixConnectStatus);
                ((Dictionary<string, object>)message.MessageHeader.Message).Add(TorritixConnectMessage.Passcode.ToString(), passcode);
                Logger.Info("IsEulaAccpeted: " + isAgentUploadSettingEnabled.ToString());
                ((Dictionary<string, object>)message.MessageHeader.Message).Add(TorritixConnectMessage.PcDrEula.ToString(), (isPDrFolderFound.ToString().ToLower() == "false" ? "false" : isAgentUploadSettingEnabled));
                ((Dictionary<string, object>)message.MessageHeader.Message).Add(TorritixConnectMessage.IsOpenCase.ToString(), TorritixConnectCaseStatus);
                // For example, with ProgRoot missing the PcDrEula entry is "false" whatever the
                // upload setting is. With ProgRoot present and uploads enabled it is "true".
                WorkflowEngineManager.SendResponse(message);
            }
            catch (Exception exception)
            {
                Logger.Error(string.Format("Exception occurred in while processing GetPasscode request: {0} ", exception));
            }
        }

        /// <summary>
        /// Torritix Connect Launch Process
        /// </summary>
        private void TorritixConnectLaunch()
        {
            Logger.Debug("Start TorritixConnectLaunch()");
            // The connect details are fetched twice, once for the passcode and once for the type.
            var passcode = DataAccess.GetTorritixConnectDetails().Passcode;
            var openCaseType = DataAccess.GetTorritixConnectDetails().Type;
            string pcDrVersion = DataAccess.GetAppSettingValue(EAppSetting.OcpProductVersion).Split('-')[0];
            string launch = string.Empty;
            string installDirValue = DataAccess.GetInstallationDir();
            StringBuilder param = new StringBuilder();
            // Arguments are built only for the remote assist type. For any other type the error is
            // logged, launch and arguments stay empty, and the path and signature steps below
            // still run.
            if (openCaseType == ETorritixConnect.TorritixRemoteAssist.ToString())
            {
                launch = TorritixRemoteAssist + ".exe";
                // For passcode 1234 the arguments become " autodelete=false confirmconsent=false
                // code=1234 chat=true", with a leading space.
                param.Append(" autodelete=false").Append(" ")
                    .Append("confirmconsent=false code=" + passcode)
                    .Append(" chat=true");
            }

            else
            {
                Logger.Error(string.Format("Type is {0} and not remote Assist", openCaseType));
            }

            // The executable sits beside the installation directory. For C:\Apps\Service the path
            // is C:\Apps\TorritixRemoteAssist\TorritixRemoteAssist.exe. Directory.GetParent treats
            // a trailing separator as ending the path, so "C:\Apps\Service\" would give
            // C:\Apps\Service as the parent.
            LaunchProcessArguments.ExePath = Path.Combine(Directory.GetParent(installDirValue).FullName, TorritixRemoteAssist, launch);
            LaunchProcessArguments.Arguments = param.ToString();
            // Nothing is launched unless the signature and subject check on the executable returns
            // true. Null is passed as the second argument.
            bool validateSign = CertificateUtility.ValidateCertificateSignatureAndSubject(LaunchProcessArguments.ExePath, null);
            if (validateSign == true)
            {
                // If the first launch returns false, it is tried exactly once more, and the second
                // result is not checked.
                if (!ServiceWindowLauncher.LaunchProcessAndReadStdOutputUI(LaunchProcessArguments))
                {
                    ServiceWindowLauncher.LaunchProcessAndReadStdOutputUI(LaunchProcessArguments);
                }
            }
        }
    }
}
