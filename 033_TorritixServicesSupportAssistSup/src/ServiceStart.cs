/*
 * Starts and stops the background parts of a Windows service agent: a self-signed certificate, a
 * WebSocket server, an OWIN HTTP host, a named-pipe server, a watcher for DDV alert files and a
 * recurring workflow timer. Initialization runs these steps in a fixed order inside one try block,
 * so an exception that escapes any step skips every later step and is only logged. Collaborators
 * arrive through Unity property injection and must be set before Initialization runs.
 * Subscriptions and the HTTP host are kept in fields so Dispose can tear each one down inside its
 * own try block.
 */
#region References

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reactive.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Timers;
using Torritix.Services.SupportAssist.ApplicationSettings;

using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.Repository;
using Torritix.Services.SupportAssist.SecurityUtility;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure;
using Unity;
using Torritix.Services.SupportAssist.SupportAssistWebServer;
using Torritix.Services.SupportAssist.CommunicationPipe;
using Torritix.Services.SupportAssist.LormeNo;
using Microsoft.Owin.Hosting;
using System.Windows.Forms;
using Torritix.Services.SupportAssist.Persistence.IoTEntities;
using Torritix.Services.SupportAssist.SupportAssistAgentCore;
using Torritix.Services.SupportAssist.WebServiceInfrastructure;


#endregion

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    /// <summary>
    /// Abstract base for the service start-up; UpdateAppx and SubscribeForWMIStart are empty
    /// virtual hooks that derived classes can fill in.
    /// </summary>
    public abstract class ServiceStart : IServiceStart
    {
        #region Private Fields

        /// <summary>
        /// One logger shared by every instance, since the field is static.
        /// </summary>
        internal static readonly ILogger Logger = LogManager.GetLogger(typeof(ServiceStart), "");
        /// <summary>
        /// Despite the name, holds the value read from and saved to the CertificateThumbprint
        /// setting, including the value returned by CreateSelfSignedCertificate.
        /// </summary>
        string CertPath;
        #endregion

        /// <summary>
        /// Unity sets properties marked [Dependency] when it builds up the instance; until then
        /// they are null, and most methods below use them without a null check.
        /// </summary>
        [Dependency]        
        public IDataAccess DataAccess { get; set; }

        [Dependency]
        public IRepository Repository { get; set; }

        [Dependency]
        public ISupportAssistProcessor SupportAssistProcessor { get; set; }

        [Dependency]
        public ISupportAssistAlertProcessor SupportAssistAlertProcessor { get; set; }

        [Dependency]
        public IWebSocketServerManager WebSocketServerManager { get; set; }

        [Dependency]
        public ISupportAssistWorkflowTasks SupportAssistWorkflowTasks { get; set; }

        [Dependency]
        public IDailyWorkflowTask DailyWorkflowTask { get; set; }

        [Dependency]
        public IScheduledWorkflowTask ScheduledWorkflowTask { get; set; }      

        [Dependency]
        public IDDVFileWatcher DDVFileWatcher { get; set; }

        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        [Dependency]
        public IApiMessageCommunicator ApiMessageCommunicator { get; set; }

        [Dependency]
        public IAppxHelper AppxHelper { get; set; }
        
        [Dependency]
        public ISupportAssistHelper SupportAssistHelper { get; set; }
        /// <summary>
        /// Subscription to the DDV file stream, created in SetupDDV and disposed in Dispose; it
        /// stays null if setup returns early or fails.
        /// </summary>
        IDisposable _ddvAlertsubscription;

        /// <summary>
        /// Rx interval subscription that drives ProcessWorkflowTask; Dispose ends the recurring
        /// ticks through it.
        /// </summary>
        IDisposable _workflowSubscription;

        private System.Timers.Timer SaveDeviceDetailsTimer { get; set; }

        /// <summary>
        /// Stays null until StartKatanaServer succeeds, which is why Dispose checks it before
        /// disposing.
        /// </summary>
        IDisposable _katanaServer = null;

        #region
        /// <summary>
        /// Startup Activity
        /// </summary>   
        public void Initialization()
        {
            try
            {
                // CreateCertificate catches its own exceptions, so a certificate failure is logged
                // and start-up carries on.
                CreateCertificate();

                StartWebSocketServer();

                // Set only after StartWebSocketServer returns; if that call throws, the flag is
                // not set and every remaining step is skipped.
                ApplicationConstant.IsFullPackageInstalled = true;

                // StartKatanaServer catches its own exceptions, so a failed HTTP host does not
                // stop the steps after it.
                StartKatanaServer();

                StartNamePipeServer();

                // Not wrapped in its own try block: an exception here jumps to the outer catch and
                // skips DDV setup, the workflow timer and everything after them.
                SupportAssistProcessor.SaveDeviceDetails();

                SetupDDV();

                SetupWorkflowTask();

                ShowExistingNotificationsAfterServiceRestart();

                UploadLogFile();

                SupportAssistProcessor.UpdateSAEula(false);
                
                // These two settings are rewritten on every service start, whatever values they
                // held before.
                DataAccess.SaveAppSettingValue(EAppSetting.TimeForWarantyRenewCount, "FALSE", false);

                DataAccess.SaveAppSettingValue(EAppSetting.ShowOOBeWarranty, "TRUE", false);

                // Both hooks do nothing in this class unless a subclass overrides them.
                SubscribeForWMIStart(); 

                UpdateAppx();

                SupportAssistProcessor.UpdateScheduleScanStatus();

            }
            catch (Exception ex)
            {
                // The single catch for the whole sequence, so any failure is logged but never
                // rethrown to the service host.
                Logger.Error("Error occured during service start : ", ex);
            }
        }
        #endregion
        internal virtual void UpdateAppx()
        {
            
        }

        internal virtual void SubscribeForWMIStart()
        {
            
        }

        /// <summary>
        /// One-shot upload: the flag is cleared after the upload, so later calls do nothing until
        /// something sets it again; if the upload throws, the flag stays true.
        /// </summary>
        private void UploadLogFile()
        {
            if (ApplicationConstant.LogFileUpload)
            {
                SupportAssistProcessor.UploadLogFile(false, true);
                ApplicationConstant.LogFileUpload = false;
            }   
        }

        //Show notification in Agent after Service restart
        private void ShowExistingNotificationsAfterServiceRestart()
        {
            SupportAssistProcessor.ShownNotificationAfterSystemRestart();
        }

        /// <summary>
        /// Metod that start the websocket server
        /// </summary>
        public void StartWebSocketServer()
        {
            // Paired with StopServer in Dispose.
            WebSocketServerManager.StartServer();
            // The detect service (038) waits for this before it sends its requests.
            ResponseEventHandler.WebsocketStarted = true;
        }

        /// <summary>
        /// Method that starts the Katana Server
        /// </summary>
        public void StartKatanaServer()
        {
            try
            {
                string baseaddress = @"http://+:" + Convert.ToString(ApplicationConfiguration.AppSettings.KatanaPort);
                // The communicator is assigned to the singleton before the host starts, so it is
                // already in place when the first request is handled.
                SupportAssistWebApi.Instance.ApiMessageCommunicator = ApiMessageCommunicator;
                // The HttpListener server factory is named explicitly, and the port is passed
                // again as an integer alongside the address.
                _katanaServer = WebApp.Start<global::SupportAssistWebServer.Startup>(new StartOptions(baseaddress)
                { ServerFactory = "Microsoft.Owin.Host.HttpListener", Port = Convert.ToInt32(ApplicationConfiguration.AppSettings.KatanaPort) });
                ResponseEventHandler.KatanaStarted = true;
                Logger.Info("Katana Server Started : " + ResponseEventHandler.KatanaStarted.ToString());
            }
            catch (Exception ex)
            {
                // On failure the flag is reset and _katanaServer stays null, so Dispose skips it.
                ResponseEventHandler.KatanaStarted = false;
                Logger.Error("Error Occured while starting Katana Server :" + ex.Message);
            }
        }

        /// <summary>
        /// Method to set the pkcs12 certificate in agent application Data.
        /// </summary>
        public void CreateCertificate()
        {
            try
            {
                // The previous value is read first so the certificate from the last start can be
                // deleted before a new one is created.
                CertPath = DataAccess.GetAppSettingValue(EAppSetting.CertificateThumbprint);

                if(!string.IsNullOrEmpty(CertPath))
                {
                    CertificateUtility.DeleteIfCertificateExists(CertPath);
                }

                // The returned value is saved back under CertificateThumbprint, and the next start
                // reads it to delete this certificate.
                CertPath = CertificateUtility.CreateSelfSignedCertificate(ApplicationSettings.ApplicationConfiguration.AppSettings.FriendlyName, 
                                                                            ApplicationSettings.ApplicationConfiguration.AppSettings.SupportAssistAppDataPath);

                DataAccess.SaveAppSettingValue(EAppSetting.CertificateThumbprint, CertPath, false);
            }
            catch (Exception ex)
            {
                // If creation fails, the stored setting keeps its old value.
                Logger.Error("Error Occured while creating certificate :" + ex.Message);
            }
        }

        private void StartNamePipeServer()
        {
            // The pipe server gets the same communicator that is handed to the HTTP API.
            CommunicationPipeServerHelper.Instance.InitializePipeServer(ApiMessageCommunicator);
        }

        /// <summary>
        /// Setup the workfile module
        /// </summary>
       [ExcludeFromCodeCoverage]
        private void SetupWorkflowTask()
        {
            try
            {
                // Set before the subscription starts, so the first tick sees it as true.
                ApplicationConstant.IsFirstWorkFlowJobAfterReboot = true;
                // Observable.Interval fires its first tick only after one full period; for
                // example, a frequency of 30 means the first run comes 30 minutes after start, not
                // at once.
                _workflowSubscription = Observable
                    .Interval(TimeSpan.FromMinutes(ApplicationConfiguration.AppSettings.WorkflowJobFrequency))
                    .Subscribe(ProcessWorkflowTask);
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to start workflow job subscription " + ex.Message);
            }
        }

        /// <summary>
        /// Load and start the watcher on DDV directory
        /// </summary>
        [ExcludeFromCodeCoverage]
        private void SetupDDV()
        {
            try
            {
                Logger.Debug("Setting up DDV");
                // A blank archive directory returns at once, which also skips the
                // WarrantyLastCheckFailed save at the end of this method.
                if (string.IsNullOrEmpty(Repository.GetDDVArchiveDirectory()))
                {
                    Logger.Debug("Archive Directory is blank");
                    return;
                }
                // Starts as an empty queue so the Any check below still works when the timestamp
                // lookup throws.
                var files = new Queue<string>();
                try
                {
                    // The backlog is found from the stored DDV timestamp; a failure here only
                    // drops the backlog, and live watching still starts.
                    DateTime ddvTimeStamp = DataAccess.GetDDVLastTimeStamp();
                    files = DDVFileWatcher.GetFilesFromTimeStamp(ddvTimeStamp);
                    Logger.Info("Last DDV Time stamp is " + ddvTimeStamp);
                }
                catch (Exception ex)
                {
                    //Catch and continue
                    Logger.Error("Unable to get the DDV Alert files prior Registry DDV timestamp, Continuing with monitor new files", ex);
                }
                // Subscribed before the backlog loop, so files pushed into FileListSubject below
                // are emitted after ProcessFile is attached.
                _ddvAlertsubscription = DDVFileWatcher.Start().Subscribe(ProcessFile);

                if (files.Any())
                {
                    Logger.Info("There exist DDV files which don't match up with the registry time stamp");
                    foreach (var file in files)
                    {
                        // Each backlog file is pushed into the watcher's subject one by one, in
                        // queue order.
                        DDVFileWatcher.FileListSubject.OnNext(file);
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.Error("Unable to start watcher on DDV Archive folder", ex);
            }

            // Runs after a successful setup and after a caught failure, but not after the early
            // return for a blank archive directory.
            DataAccess.SaveAppSettingValue(EAppSetting.WarrantyLastCheckFailed, "TRUE", false);
        }

        /// <summary>        
        /// This method is responsible to process the incomming DDV alert file
        /// </summary>
        /// <param name="fileName">fileName</param>
        private void ProcessFile(string fileName)
        {
            // Each file is wrapped on its own, so a failing file is logged and the exception does
            // not escape into the subscription.
            try
            {
                Logger.Info("Start processing DDV Alert file " + fileName);
                SupportAssistAlertProcessor.ProcessDDVAlertFile(fileName);
            }
            catch (Exception ex)
            {
                Logger.Error("Unexpected error occurred while processing DDV Alert file " + fileName, ex);
            }
        }

        /// <summary>
        /// This method is responsible to process the workflow task
        /// </summary>
        /// <param name="intervalValue">interval value</param>
        private void ProcessWorkflowTask(long intervalValue)
        {
            // The tick count is ignored; if the workflow task throws, the daily and scheduled
            // tasks are skipped for that tick only.
            try
            {
                Logger.Debug("BEGIN - Workflow Task");
                SupportAssistWorkflowTasks.ProcessWorkFlowTask();
                Logger.Debug("END - Workflow Task");
                // Called on every tick; how often daily work actually runs is left to
                // DailyWorkflowTask.
                DailyWorkflowTask.ProcessDailyTask();
                // The DCM feature is checked again on every tick, so a change to it takes effect
                // at the next interval.
                if (DataAccess.IsSAFeatureAvailable(ESupportAssistFeatures.DCM))
                {
                    ScheduledWorkflowTask.ProcessScheduledTask();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Unexpected error occurred in one of the workflow task", ex);
            }
        }

        /// <summary>
        /// Dispose the server on service stop.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public void Dispose()
        {
            // A process named "Sre" is only asked to shut down when at least one such process is
            // running.
            if (System.Diagnostics.Process.GetProcessesByName("Sre").Length > 0)
            {
                TerminateSRE();
            }
            Logger.Info("BootStrapper : Thread Shut Down Started");
            try
            {
                // Checked for null because Dispose may run on an instance whose dependencies were
                // never injected.
                if (WebSocketServerManager != null)
                {
                    Logger.Info("BootStrapper : Websocket ShutDown triggered");
                    WebSocketServerManager.StopServer();
                }
                else
                {
                    Logger.Info("BootStrapper : Websocket null");
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured stopping websocket", ex);
            }
            try
            {
                if (_katanaServer != null)
                {
                    _katanaServer.Dispose();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured stopping Katana", ex);
            }
            try
            {
                if (_workflowSubscription != null)
                {
                    _workflowSubscription.Dispose();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured stopping WorkflowSubscription", ex);
            }

            try
            {
                // Stop is called before the subscription is disposed; DDVFileWatcher has no null
                // check, but any exception is caught below.
                DDVFileWatcher.Stop();

                if (_ddvAlertsubscription != null)
                {
                    _ddvAlertsubscription.Dispose();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to stop watcher on the DDV Archive folder", ex);
            }

            try
            {
                Logger.Info("Stopping communication pipe server started");
                CommunicationPipeServerHelper.Instance.StopPipeService();
                Logger.Info("Stopping communication pipe server sucessfull");
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to stop namepipe server: " + ex.Message);//NOSONAR
            }
            Logger.Info("BootStrapper : Thread Shut Down Completed");
        }

        private void TerminateSRE()
        {
            if(WorkflowEngineManager == null)
            {
                return;
            }
            // Request from the service agent to the SREService target carrying the "ShutDownSRE"
            // command, with an acknowledgement requested.
            BaseModel statusRequest = new BaseModel
            {
                MetaData = new MetaData
                {
                    Source = ClientSource.ServiceAgent,
                    Target = ClientSource.SREService,
                    Version = "1.0.0",
                    MessageType = MessageType.Request,
                    AckRequired = true
                },
                MessageHeader = new MessageHeader
                {
                    Command = "ShutDownSRE",
                    MessageID = "Terminate",
                    Status = true
                }
            };
            WorkflowEngineManager.Execute(statusRequest);
        }

        public void SaveMappings()
        {
            // Only SaveNotificationDefinations catches its own errors; an exception from any later
            // call skips the ones after it and goes to the caller.
            SaveNotificationDefinations();
            SupportAssistProcessor.SaveWarrantyFeatureMappings();
            SupportAssistProcessor.SaveFeatureMappings();
            SupportAssistProcessor.SaveBehaviourMapping();
            SupportAssistProcessor.SaveConstantsMapping();
            SupportAssistProcessor.SaveErrorCodeInfo();            
        }

        [ExcludeFromCodeCoverage]
        private void SaveNotificationDefinations()
        {
            try
            {
                string configFile = @"NotificationDefination.xml";

                // GetEntryAssembly can return null, for example when the code is loaded from
                // unmanaged code, so the import is skipped.
                if(Assembly.GetEntryAssembly() == null)
                {
                    return;
                }

                // The XML file is looked up in the folder of the entry assembly.
                string configFilePath =Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), configFile);
                if (!File.Exists(configFilePath))
                    return;

                string xmlString = File.ReadAllText(configFilePath);
                NotificationDefinations notificationDefinations = SerializeDeserializeUtility<NotificationDefinations>.DeSerialize(xmlString);
                // The file is deleted only after a successful save, so it is imported once; a
                // failed save leaves it in place for the next call.
                if (DataAccess.SaveNotificationDefinations(notificationDefinations.Notifications))
                {
                    File.Delete(configFilePath);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Error occured while Save Notification Definations: {0}", ex));            
            }
        }
        
        public bool IsUpgrade()
        {
            // A missing or empty setting counts as false; Convert.ToBoolean accepts "true" or
            // "false" in any letter case and throws a FormatException, not caught here, for any
            // other text.
            var isUpgrade = DataAccess.GetAppSettingValue(EAppSetting.IsUpgrade);
            if (String.IsNullOrEmpty(isUpgrade))
            {
                return false;
            }

            return Convert.ToBoolean(isUpgrade);
        }
    }
}
