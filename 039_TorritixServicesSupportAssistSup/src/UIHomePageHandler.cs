/*
 * Answers the UI's home-page requests: extension initialization, notification acknowledgement, the
 * system image and the warranty list. Each public handler builds a BaseModel reply and hands it to
 * WorkflowEngineManager.SendResponse, and it logs any exception instead of rethrowing it. The
 * handlers share state through SupportAssistProcessor's isInitExtensionSent and isUILaunch flags:
 * GetNotifications clears isUILaunch, and later init-extension replies report that value. The
 * init-extension reply also consumes ApplicationConstant.NotificationQueueId and clears it.
 * GetWarrantyInformation filters the stored warranties against the exclusive service level codes,
 * and GetActiveWarrantyList narrows the result to the warranties worth showing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.SupportAssistAgentCore;
using Torritix.Services.SupportAssist.SupportAssistUtilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Unity;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using System.IO;
using System.Globalization;
using Utilities = Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    public class UIHomePageHandler : IRequestHandler
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(UIHomePageHandler));
        /// <summary>
        /// The [Dependency] properties are filled by Unity property injection when the container
        /// resolves or builds up this handler, so they are null on an instance created with plain
        /// new.
        /// </summary>
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }
        [Dependency]
        public DataAccessLayer.IDataAccess DataAccess { get; set; }
        [Dependency]
        public ISupportAssistProcessor SupportAssistProcessor { get; set; }
        [Dependency]
        public IDiagnosticsManager DiagnosticsScanManager { get; set; }
        [Dependency]
        public INotificationProcessor NotificationProcessor { get; set; }
        [Dependency]
        public IHandlerHelper HandlerHelper { get; set; }


        /// <summary>
        /// GetNotifications
        /// </summary>
        public void GetNotifications(BaseModel request)
        {
            // Sets isInitExtensionSent and clears isUILaunch, so every later InitExtension reply
            // carries UILaunch = false until something sets the flag again. No reply is sent, and
            // a failure is only logged.
            try
            {
                Logger.Info(string.Format("UI received init extension message"));
                SupportAssistProcessor.isInitExtensionSent = true;
                SupportAssistProcessor.isUILaunch = false;
            }
            catch (Exception exception)
            {
                Logger.Error(string.Format("Exception occurred in while processing GetNotifications request: {0} ", exception));
            }
        }

        //Method to handle the request of InitExtension
        public void InitExtension(BaseModel request)
        {
            try
            {               
                // A request without metadata or a header gets no reply at all, because
                // ConstructInitExtensionMessage dereferences both of them.
                if (request.MetaData == null || request.MessageHeader == null)
                {
                    return;
                }
                // Runs before the reply is built, so it still happens if building or sending the
                // reply throws afterwards.
                SupportAssistProcessor.RetryBradburySupport();
                WorkflowEngineManager.SendResponse(ConstructInitExtensionMessage(request));
                Logger.Info(string.Format("Response sent for MessageID-{0} and Command-{1}", request.MessageHeader.MessageID, request.MessageHeader.Command));               
            }           
            catch (Exception exception)
            {                
                Logger.Error(string.Format("Exception occurred in while processing InitExtension request: {0} ", exception));
            }
        }

        //Method to handle the request of getting system image as bytes
        public void GetSystemImage(BaseModel request)
        {
            // This guard sits before the try, so it returns quietly without logging anything.
            if (request.MetaData == null || request.MessageHeader == null)
            {
                return;
            }
            Logger.Info("Getting System image as bytes");
            try
            {

                // The reply targets the request's source and echoes its version and sequence
                // number, so the caller can match the reply to its request.
                var response = new BaseModel()
                {
                    MetaData = new MetaData()
                    {
                        MessageType = UtilityFiles.MessageType.Response,
                        Target = request.MetaData.Source,
                        Source = UtilityFiles.ClientSource.InterfaceClient,
                        Version = request.MetaData.Version,
                        AckRequired = false,
                        SequenceNumber = request.MetaData.SequenceNumber
                    },
                    MessageHeader = new MessageHeader()
                    {
                        Command = Utilities.CommandTable.GetSystemImageResponse.Command,
                        MessageID = Utilities.CommandTable.GetSystemImageResponse.MessageID,
                        Status = true,
                        Message = new Dictionary<string, object>()
                    }
                };
                
                //Assign system image.
                string systemImageByteStream = GetSystemImageByteStream();
                // The SystemImageByteStream key is always present. It holds an empty string when
                // no image file matches.
                response.MessageHeader.Message.Add("SystemImageByteStream", string.IsNullOrEmpty(systemImageByteStream) ? string.Empty : systemImageByteStream );
                WorkflowEngineManager.SendResponse(response);
                Logger.Info("System image sent to UI successfully");
               
            }
            catch (Exception ex)
            {
                // On failure no reply is sent, so the UI receives nothing for this request.
                Logger.Error("Exception occured while getting system image as bytes : " + ex.Message);
            }
        }

        //Method to handle the request of getting warranty information by sending initialization message
        public void GetWarrantyInformation(BaseModel request)
        {
            Logger.Info("GetWarrantyInformation started");
            // The reply is built before the try so the catch block can still send it with an empty
            // list. It goes to the initialization client under that client's session signature
            // rather than back to the request's source.
            BaseModel warrantyResponse = new BaseModel()
            {
                MetaData = new MetaData()
                {
                    Source = UtilityFiles.ClientSource.InterfaceClient,
                    Target = UtilityFiles.ClientSource.InitializationClient,
                    Version = "1.0.0",
                    MessageType = UtilityFiles.MessageType.Response,
                    AckRequired = false,
                    SessionSignature = WorkflowEngineManager.SessionManager.GetSessionSignature(UtilityFiles.ClientSource.InitializationClient)
                },
                MessageHeader = new MessageHeader()
                {
                    MessageID = Utilities.CommandTable.GetWarrantyInformation.MessageID,
                    Command = Utilities.CommandTable.GetWarrantyInformation.Command,
                    Message = new Dictionary<string, object>()
                }
            };
            try
            {
                //To check warranty call if requested from UI
                if (request != null && request.MessageHeader?.Message?.ContainsKey("WarrantyCall") == true 
                    && Convert.ToBoolean(request.MessageHeader.Message["WarrantyCall"]))
                {
                    HandlerUtility.CheckForWarranty();
                }
                List<Warranty> warrantyList = DataAccess.GetWarrantyList();

                //check and get active warranty
                Warranty activeWarranty = DataAccess.GetWarranty();
                List<ExclusiveEntitlementDetail> exclusiveEntitlements = DataAccess.GetAllExclusiveEntitlements();
                // The exclusive codes are lowercased here and each warranty code is lowercased
                // before comparison, so matching ignores case. The list is null when there are no
                // exclusive entitlements.
                List<string> exclusiveServiceLevelCodes = exclusiveEntitlements != null && exclusiveEntitlements.Any() ?
                    exclusiveEntitlements.Select(s => s.ServiceLevelCode.ToLower()).ToList() : null;
                if (warrantyList != null && warrantyList.Any())
                {
                    // A Valid or Premium active warranty with no current exclusive-code warranty
                    // is sent alone. That reply uses the full month name, an empty service level
                    // code, and skips the completion log.
                    if (activeWarranty?.Status == EWarrantyStatus.Valid || activeWarranty?.Status == EWarrantyStatus.Premium)
                    {
                        // A warranty counts here only if its code is one of the exclusive codes
                        // and it expires today or later. When exclusive codes exist, a warranty
                        // with a null ServiceLevelCode makes ToLower throw, and the catch then
                        // sends an empty list.
                        if(warrantyList.Where(s=> (exclusiveServiceLevelCodes != null && exclusiveServiceLevelCodes.Any() && exclusiveServiceLevelCodes.Any(e=> e == s.ServiceLevelCode.ToLower()) && s.ExpiryDate.Date >= DateTime.Now.Date)).FirstOrDefault() == null)
                        {
                            warrantyResponse.MessageHeader.Message.Add((EInitMessage.WarrantyList).ToString(), new List<Warranty> {activeWarranty}.Select(x => new DisplayWarranty(x.DisplayName,
                            Convert.ToDateTime(x.StartDate.Date, CultureInfo.InvariantCulture).ToString("MMMM dd, yyyy"),
                            Convert.ToDateTime(x.ExpiryDate.Date, CultureInfo.InvariantCulture).ToString("MMMM dd, yyyy"), string.Empty, x.Status)));
                            WorkflowEngineManager.SendResponse(warrantyResponse);
                            return;
                        }                      
                    }
                    //Removing Unknown warranty from list if SSL present
                    warrantyList.RemoveAll(x => x.Status.ToString().ToLower() == EWarrantyStatus.UnknownWarranty.ToString().ToLower()
                    && (exclusiveServiceLevelCodes == null || !exclusiveServiceLevelCodes.Any() || !exclusiveServiceLevelCodes.Any(e => e == x.ServiceLevelCode.ToLower())));
                    // When nothing is left, or the active warranty is null or NoWarranty, the
                    // reply is sent without any WarrantyList key.
                    if (warrantyList != null && warrantyList.Any() && activeWarranty != null && activeWarranty.Status != EWarrantyStatus.NoWarranty)
                    {
                        
                        //Get Active Warranty List
                        warrantyList = GetActiveWarrantyList(warrantyList, activeWarranty, exclusiveServiceLevelCodes);
                        // An empty result from GetActiveWarrantyList also leaves the WarrantyList
                        // key out. Dates here use the abbreviated month format.
                        if (warrantyList.Any())
                        {
                            warrantyResponse.MessageHeader.Message.Add((EInitMessage.WarrantyList).ToString(), warrantyList.Select(s => new DisplayWarranty(s.DisplayName,
                            Convert.ToDateTime(s.StartDate.Date, CultureInfo.InvariantCulture).ToString("MMM dd, yyyy"),
                                Convert.ToDateTime(s.ExpiryDate.Date, CultureInfo.InvariantCulture).ToString("MMM dd, yyyy"), s.ServiceLevelCode, s.Status)).ToList());
                        }
                    }
                }
                else
                {
                    // Only an empty or null stored list produces an explicit empty WarrantyList.
                    warrantyResponse.MessageHeader.Message.Add((EInitMessage.WarrantyList).ToString(), new List<Warranty>());
                }
                WorkflowEngineManager.SendResponse(warrantyResponse);
                Logger.Info("Get warranty Information details completed");
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occured at GetWarrantyInformation:  " + ex.Message);
                // After any exception the UI still gets a reply, with an empty WarrantyList.
                warrantyResponse.MessageHeader.Message.Add((EInitMessage.WarrantyList).ToString(), new List<Warranty>());
                WorkflowEngineManager.SendResponse(warrantyResponse);
            }
        }

        /// <summary>
        /// Finds the image whose file name without extension equals the device SystemId plus
        /// "SysInfo". The match is case-sensitive, any extension is accepted, and the first match
        /// wins. If the folder is missing, Directory.GetFiles throws and the caller's catch handles
        /// it.
        /// </summary>
        private string GetSystemImageByteStream()
        {
            string systemImageFileName = DataAccess.GetDeviceDetails().SystemId + "SysInfo";
            string InstallationDirPath = DataAccess.GetInstallationDir() + "\\App\\Content\\images";
            // Path.Combine places the installation path under Program Files, for example Program
            // Files plus "Foo\App\Content\images" for an install directory of "Foo". If the
            // combined relative part is rooted, Combine returns it unchanged.
            string folderPath = System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), InstallationDirPath);
            string imagePath = System.IO.Directory.GetFiles(folderPath).Where(file => System.IO.Path.GetFileNameWithoutExtension(file).Equals(systemImageFileName)).FirstOrDefault();
            if (string.IsNullOrEmpty(imagePath))
            {
                return string.Empty;
            }
            return SupportAssistUtilities.SADataMigrationUtilities.GetImageInBytes(imagePath, System.IO.Path.GetExtension(imagePath));
        }
        private BaseModel ConstructInitExtensionMessage(BaseModel request)
        {
            // isCommand selects the reply type. When true, the reply is a hardware redirection to
            // the Home page carrying the init data nested. When false, it is a plain
            // init-extension reply.
            bool isCommand = false;
            Logger.Info(string.Format("Forming message for MessageID-{0} and Command-{1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
            if (request.MessageHeader.Message != null)
            {
                // A missing Action key or a null Action value yields an empty action, which leaves
                // isCommand false.
                string action = request.MessageHeader.Message.ContainsKey(EInitExtensionDetails.Action.ToString())
                        && request.MessageHeader.Message[EInitExtensionDetails.Action.ToString()] != null ?
                        request.MessageHeader.Message[EInitExtensionDetails.Action.ToString()].ToString() : string.Empty;
                        
                if(!string.IsNullOrEmpty(action))
                {
                    if (action == EInitExtensionAction.Skip.ToString())
                    {
                        // The Skip action waits two seconds before updating the skip info and the
                        // hardware settings.
                        Thread.Sleep(2000);
                        isCommand = true;
                        DataAccess.UpdateUserSkipInfo(false);
                        bool isHardwareCheckEnabled;
                        bool isHardwareScanTriggered;
                        DataAccess.GetHardWareStatus(out isHardwareCheckEnabled, out isHardwareScanTriggered);
                        // With hardware checking disabled, the saved hardware scan status is set
                        // to Completed.
                        if (!isHardwareCheckEnabled)
                        {
                            //Stop Hardware error scan in tray by updating status to completed
                            DataAccess.SaveAppSettingValue(EAppSetting.HardwareScanStatus, EHardwareStatus.Completed.ToString());
                        }
                    }
                    else if (action == ESecondaryButton.OptionalHardwareSkip.ToString())
                    {
                        isCommand = true;
                    }
                }
               
            }

            var response = new BaseModel()
            {
                MetaData = new MetaData()
                {
                    MessageType = UtilityFiles.MessageType.Response,
                    Target = request.MetaData.Source,
                    Source = UtilityFiles.ClientSource.InterfaceClient,
                    Version = request.MetaData.Version,
                    AckRequired = false,
                    SequenceNumber = request.MetaData.SequenceNumber
                },
                MessageHeader = new MessageHeader()
                {
                    Command = isCommand ? Utilities.CommandTable.HardwareRedirectionHandler.Command : Utilities.CommandTable.InitExtensionHandler.Command,
                    MessageID = isCommand ? Utilities.CommandTable.HardwareRedirectionHandler.MessageID : Utilities.CommandTable.InitExtensionHandler.MessageID,
                    Status = true,
                    Message = new Dictionary<string, object>()
                }
            };

            // The init data is built by HandlerUtility from a fresh model with an empty message
            // dictionary, independent of the incoming request's contents.
            BaseModel infoMessage  = HandlerUtility.ConstructInitExtensionMessage(new BaseModel() { MessageHeader = new MessageHeader() { Message = new Dictionary<string, object>() } });
            if (isCommand)
            {
                response.MessageHeader.Message.Add(ERedirectToPage.Page.ToString(), "Home");
                response.MessageHeader.Message.Add(ERedirectToPage.Data.ToString(), infoMessage.MessageHeader.Message);
            }
            else
            {
                // The reply takes over the init dictionary itself rather than a copy, then adds
                // UILaunch and the page name chosen for the queued notification to it.
                response.MessageHeader.Message = infoMessage.MessageHeader.Message;
                response.MessageHeader.Message[EInitExtensionDetails.UILaunch.ToString()] = SupportAssistProcessor.isUILaunch;
                response.MessageHeader.Message.Add(ERedirectToPage.Page.ToString(), NotificationProcessor.ProcessNotificationAndGetPageName(ApplicationConstant.NotificationQueueId.ToString(), DiagnosticsScanManager.ScanningInfo.BaseInfo.IsPupFixValid, false));
                // The queued notification id is cleared after use, so the next init reply does not
                // pass the same id to ProcessNotificationAndGetPageName.
                ApplicationConstant.NotificationQueueId = string.Empty;

                // update warrenty
                var source = request?.MessageHeader?.Message?.ContainsKey("LaunchSource");
                // source is a nullable bool, and comparing it to true treats a null request,
                // header or message as having no launch source.
                if (source == true)
                {
                    // Launch sources are compared in upper case, so "desktop" and "Desktop" both
                    // match. Any other value skips the background warranty check.
                    if (request.MessageHeader.Message["LaunchSource"].ToString().ToUpper() == "DESKTOP"
                        || request.MessageHeader.Message["LaunchSource"].ToString().ToUpper() == "PROTOCOL"
                        || request.MessageHeader.Message["LaunchSource"].ToString().ToUpper() == "LANGUAGECHANGE"
                        || request.MessageHeader.Message["LaunchSource"].ToString().ToUpper() == "NOTIFICATION")
                    {
                        // The warranty check runs on a background thread so the reply is not
                        // delayed, and IsBackground keeps that thread from holding the process
                        // open.
                        Thread triggerNotification = new Thread(() => { HandlerUtility.CheckForWarranty(false); });
                        triggerNotification.IsBackground = true;
                        triggerNotification.Start();
                    }
                }
            }

            /// update message related to warrenty
            HandlerHelper.CheckWarrantyOnUILaunch();

            Logger.Info(string.Format("Formed message for MessageID-{0} and Command-{1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
            return response;
           
        }
        /// <summary>
        /// Collects three groups. The first is the entry matching the active warranty's expiry date
        /// and status, or failing that its expiry date alone. The second is every entry expiring
        /// after both today and the active warranty. The third is every entry with an exclusive
        /// code that expires today or later. For example, with A matching, B later and C an
        /// exclusive code expiring later, the list is A, B, C, C. Sorting by expiry and Distinct
        /// then give A, B, C. On an exception, whatever was collected before it is returned.
        /// </summary>
        private List<Warranty> GetActiveWarrantyList(List<Warranty> warrantyList, Warranty warrantyDetails, List<string> exclEntServiceLevelCodes)
        {
            List<Warranty> warranties = new List<Warranty>();
            try
            {
                //Get latest warranty date matched warranty
                var latestWarrantyDetail = warrantyList.Where(s=> s.ExpiryDate.Date == warrantyDetails.ExpiryDate.Date && s.Status == warrantyDetails.Status).FirstOrDefault();
                if(latestWarrantyDetail == null)
                {
                    latestWarrantyDetail = warrantyList.Where(s => s.ExpiryDate.Date == warrantyDetails.ExpiryDate.Date).FirstOrDefault();
                }
                if(latestWarrantyDetail != null)
                {
                    warranties.Add(latestWarrantyDetail);
                }

                //Get warranties that have a greater expiry date and is active
                List<Warranty> activeWarrantyList = warrantyList.Where(s => s.ExpiryDate.Date > DateTime.Now.Date
                                    && s.ExpiryDate.Date > warrantyDetails.ExpiryDate.Date).ToList();
                if (activeWarrantyList != null && activeWarrantyList.Any())
                {
                    warranties.AddRange(activeWarrantyList);
                }

                //Gets warranties that has SSL and is active
                if (exclEntServiceLevelCodes != null && exclEntServiceLevelCodes.Any())
                {
                    var sslWarrantyList = warrantyList.Where(s => s.ExpiryDate.Date >= DateTime.Now.Date &&
                    exclEntServiceLevelCodes.Any(e => e == s.ServiceLevelCode.ToLower())).ToList();
                    if (sslWarrantyList != null && sslWarrantyList.Any())
                    {
                        warranties.AddRange(sslWarrantyList);
                    }
                }
                if(warranties.Any())
                {
                    // Distinct removes warranties picked up by more than one rule, using
                    // Warranty's default equality.
                    warranties = warranties.OrderBy(x => x.ExpiryDate.Date).Distinct().ToList();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occured at Get Active Warranty List " + ex.Message);
            }
            return warranties;        
        }
    }
}
