/*
 * Reads the ClientRequest carried in a client message, dispatches on its request type to helper
 * and processor services, and sends one reply through the workflow engine. Most action branches
 * run a helper call and keep a reply with an empty argument list. Query branches build a reply
 * whose Response holds key/value Arguments. Replies copy the request's routing fields into a new
 * BaseModel, so the sender can match them to its request. A missing or unreadable request, or any
 * exception, produces an error reply that echoes the parsed request type when there is one.
 */
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.CommunicationPipe;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SupportAssistAgentCore;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure.RemoteCommandExecution;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Unity;
using Newtonsoft.Json;
using System.Collections.Generic;
using System;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.ClientApis
{
   /// <summary>
   /// Clientapi request handler class
   /// </summary>
   public class ClientRequestHandler : IRequestHandler
   {
      #region Constants

      /// <summary>
      /// Message name which contains serialized ClientRequest object as value
      /// </summary>
      private const string LOOKUP_MESSAGE = "ClientRequest";

      #endregion

      /// <summary>
      /// Shared by all instances. It logs the missing-request case and any exception caught in
      /// GetApiResponse.
      /// </summary>
      private static readonly ILogger Logger = LogManager.GetLogger(typeof(ClientRequestHandler), "");

      #region Dependecy Objects

      /// <summary>
      /// Individual Process Manager Object
      /// </summary>
      [Dependency]
      public IWorkflowEngineManager WorkflowEngineManager { get; set; }

      /// <summary>
      /// To launch the client UI when BBU command is received from the browser 
      /// Dependency object.
      /// </summary>
      [Dependency]
      public IClientRequestHelper ClientRequestHelper { get; set; }

      /// <summary>
      /// RunDiags writes IndividualComponentType and DiagnosticFlowType on this processor before it
      /// may launch the UI.
      /// </summary>
      [Dependency]
      public ISupportAssistAlertProcessor SupportAssistAlertProcessor { get; set; }

      /// <summary>
      /// To get the SA UI model to send it while requested by the SRE
      /// Dependency object.
      /// </summary>
      [Dependency]
      public ISupportAssistProcessor SupportAssistProcessor { get; set; }

      /// <summary>
      /// Starts TechDirect's active troubleshoot session and tells how it runs.
      /// </summary>
      [Dependency]
      public IActiveRemoteCommandProcessor ActiveRemoteCommandProcessor { get; set; }

      /// <summary>
      /// The user's privacy choice, read by the installer.
      /// </summary>
      [Dependency]
      public IPrivacySettingsCheck PrivacySettingsCheck { get; set; }
      #endregion

      #region Interface Implementation Methods

      /// <summary>
      /// Gets the API response for the specified request.
      /// </summary>
      /// <param name="request">The request.</param>
      public void GetApiResponse(BaseModel request)
      {
         // Declared outside the try so the catch block can pass it to GetDefaultErrorResponse. If
         // deserialization has not happened yet, it stays null and the error reply carries
         // DefaultResponse.
         ClientRequest clientRequestObj = null;

         try
         {
            // The entry value is stored as an object. Its ToString text must be the ClientRequest
            // JSON for the deserializer to read it.
            if (request.MessageHeader.Message != null && request.MessageHeader.Message.ContainsKey(LOOKUP_MESSAGE))
            {
               clientRequestObj = JsonConvert.DeserializeObject<ClientRequest>(request.MessageHeader.Message[LOOKUP_MESSAGE].ToString());
            }

            // Deserializing the text "null" yields null, so this guard also catches an entry that
            // holds no request. Either case sends the default error reply and returns before any
            // dispatch.
            if (clientRequestObj == null || !request.MessageHeader.Message.ContainsKey(LOOKUP_MESSAGE))
            {
               WorkflowEngineManager.SendResponse(GetDefaultErrorResponse(request));
               Logger.Error("Error in processing request, default message returned");
               return;
            }

            ClientApi requestType = ClientApi.GetSystemImage;
            // The return value is ignored. A failed parse leaves requestType at the enum's zero
            // value. Member names, and numeric strings, select the matching case.
            Enum.TryParse(clientRequestObj.RequestType, out requestType);

            // Default reply with an empty Response list. Branches that only perform an action keep
            // it, so the client still gets an acknowledgement echoing MessageID and
            // SequenceNumber.
            BaseModel response = GetResponseModel(request, new List<Arguments>());

            switch (requestType)
            {
               case ClientApi.BBUEnabled:
                  response = GetResponseModel(request, ClientRequestHelper.IsHotKeyEnabled());
                  break;
               
               case ClientApi.ToolkitDeployComplete:
                  ClientRequestHelper.UploadToolKitLogFile();
                  break;

               case ClientApi.ToolkitReportSuccess:
                  ClientRequestHelper.SaveToolKitDetails();
                  break;

               case ClientApi.SetTorritixConnectStatus:
                  ClientRequestHelper.SaveTorritixConnectStatus(request);
                  break;
               
               case ClientApi.ScheduledScanReadyStatus:
                  ClientRequestHelper.StoreScheduleScanConfirmation(request);
                  break;

               case ClientApi.CheckForAnyNotification:
                  response = GetResponseModel(request, ClientRequestHelper.GetNotificationData(request));
                  break;
                  
               case ClientApi.GetTorritixConnectStatus:
                  response = GetResponseModel(request, ClientRequestHelper.CheckTorritixConnectStatus());
                  break;
                  
               case ClientApi.DeRegistration:
                  ClientRequestHelper.DeRegisterWithPhomeServer();
                  break;
		           
               case ClientApi.GetLatestHashDbFileName:
                  response = GetResponseModel(request, ClientRequestHelper.GetLatestHashDbPath());
                  break;
                  
               case ClientApi.ExecuteDriverCollection:
                  ClientRequestHelper.RunScheduleScan();
                  break;

               case ClientApi.SetProxyServerPort:
                   ClientRequestHelper.SaveProxyServerPort(request);
                   break;

               case ClientApi.IsSREEnabled:
                   response = GetResponseModel(request, ClientRequestHelper.IsSREEnabled());
                   break;

               case ClientApi.LaunchUI:
                  ClientRequestHelper.HandleUIInstance(request);
                  break;

               case ClientApi.LaunchMFEUWP:
                  ClientRequestHelper.LaunchUWPUI();
                  break;

               case ClientApi.OpenToolKitLogsAfterUpload:
                  ClientRequestHelper.SaveToolKitDetailsAndUploadFile();
                  break;

               case ClientApi.GetUIInstanceRunningStatus:
               // Both request types share one handler and return the same helper result.
               case ClientApi.IsUIRunningAutoupdateCheck:
                  response = GetResponseModel(request, ClientRequestHelper.IsUIRunningAutoupdateCheck());
                  break;

               case ClientApi.DeferDriverUpdateRequest:
                  ClientRequestHelper.DeferScheduleScan(request);
                  break;

               case ClientApi.LaunchToolKitUWP:
                  ClientRequestHelper.LaunchToolKitUWP(request);
                  // The reply always carries the fixed value "true" once the launch call returns.
                  // If the launch throws, the catch block sends the error reply instead.
                  response = GetResponseModel(request, new List<Arguments> { new Arguments { Key = "LaunchToolKitUWP", Value = "true"} });
                  break;

               case ClientApi.GetSessionId:
                  response = GetResponseModel(request, ClientRequestHelper.GetSessionInfo());
                  break;

               case ClientApi.ExecutePendingActiveRemoteCommands:
                  // The reply key is the enum member's name, and the value is the string form of
                  // whatever the query-and-execute call returns.
                  response = GetResponseModel(request, new List<Arguments> { new Arguments { Key = ClientApi.ExecutePendingActiveRemoteCommands.ToString(), Value = ActiveRemoteCommandProcessor.QueryAndExecuteActiveRemoteCommands().ToString() } });
                  break;

               case ClientApi.ActiveRemoteSessionRunStatus:
                  // The run status object is serialized to JSON, so the client must deserialize
                  // the Value rather than read it as plain text.
                  response = GetResponseModel(request, new List<Arguments> { new Arguments { Key = ClientApi.ActiveRemoteSessionRunStatus.ToString(), Value = JsonConvert.SerializeObject(ActiveRemoteCommandProcessor.GetActiveRemoteSessionRunStatus()) } });
                  break;

               case ClientApi.GetInstallerInitialSettings:
                  // The keys the installer reads: the stored proxy (JSON) and the privacy setting.
                  response = GetResponseModel(request, new List<Arguments> { new Arguments { Key = "UserProxy", Value = SupportAssistProcessor.GetUserProxyAsString() }, new Arguments { Key = "privacySetting", Value = PrivacySettingsCheck.GetUploadSettings().ToString() } });
                  break;

               case ClientApi.RedirectNotification:
                  // The UI posts QueueID=<id>; the notification command hands any other text on to RedirectNotification.
                  clientRequestObj.RequestArguments[0].Value = GetKeyValueFromListByKey(clientRequestObj.RequestArguments, "QueueID=", '=');
                  // The edited request is written back into the original message dictionary,
                  // because GetNotificationData reads it from the request rather than from
                  // clientRequestObj. The helper's return value is discarded, so the reply has an
                  // empty Response.
                  request.MessageHeader.Message[LOOKUP_MESSAGE] = JsonConvert.SerializeObject(clientRequestObj);
                  ClientRequestHelper.GetNotificationData(request);
                  break;

               case ClientApi.GetLaunchArguments:
                  response = GetResponseModel(request, ClientRequestHelper.GetLaunchArguments());
                  break;

               case ClientApi.GetPcdrNotificationPortNumber:
                  response = GetResponseModel(request, ClientRequestHelper.GetPcdrNotificationPortNumber());
                  break;
               case ClientApi.LaunchToolKit:
                  response = GetResponseModel(request, ClientRequestHelper.LaunchToolKit());
                  break;
               case ClientApi.RunDiags:
                  // Only the request's arguments are passed. The reply is the default empty one
                  // regardless of what RunDiags launches.
                  RunDiags(clientRequestObj.RequestArguments);
                  break;
               case ClientApi.RestartSystem:
                  ClientRequestHelper.RestartSystem();
                  break;

               case ClientApi.GetPreferenceValue:
                  var preferencevalue = ClientRequestHelper.GetPreferenceValue(request);
                  response = GetResponseModel(request, new List<Arguments> { new Arguments { Key = ClientApi.GetPreferenceValue.ToString(), Value = preferencevalue.ToString() } });
                  break;

               // Passive scans - AYIS Client APIs
               case ClientApi.RunPassiveMaintenanceScan:
                  ClientRequestHelper.RunPassiveMaintenanceScan();
                  break;

               case ClientApi.GetPassiveMaintenanceScanRemainingDeferralCount:
                  var scanCount = ClientRequestHelper.GetPassiveMaintenanceScanRemainingDeferralCount();
                  // The count is converted with ToString. A count of 2, for example, is sent as
                  // the string "2" under this literal key.
                  response = GetResponseModel(request, new List<Arguments> { new Arguments { Key = "GetPassiveMaintenanceScanRemainingDeferralCount", Value = scanCount.ToString() } });
                  break;

               case ClientApi.DeferPassiveMaintenanceScan:
                  ClientRequestHelper.DeferPassiveMaintenanceScan();
                  break;

               case ClientApi.DeferPassiveDriverScanNotification:
                  ClientRequestHelper.DeferPassiveDriverScanNotification();
                  break;

               case ClientApi.RetryPassiveDriverScan:
                  ClientRequestHelper.RetryPassiveDriverScan();
                  break;

               case ClientApi.GetPassiveDriverScanNotificationStatus:
                  var status = ClientRequestHelper.GetLastExecutedDriverScanNotificationStatus();
                  response = GetResponseModel(request, new List<Arguments> { new Arguments { Key = ClientApi.GetPassiveDriverScanNotificationStatus.ToString(), Value = status.ToString() } });
                  break;

               case ClientApi.CheckIfDirectConnectionIsSuccessful:
                  var status1 = ClientRequestHelper.IsDirectInternetConnectionSuccessful();
                  // The key here is a literal that differs from the enum member name, so the
                  // client must look up exactly "IsDirectInternetConnectionSuccessful".
                  response = GetResponseModel(request, new List<Arguments> { new Arguments { Key = "IsDirectInternetConnectionSuccessful", Value = status1.ToString() } });
                  break;

               case ClientApi.ClickFeedPath:
                  string clickfeedpath = ClientRequestHelper.ClickFeedPath();
                  response = GetResponseModel(request, new List<Arguments> {new Arguments{ Key = ClientApi.ClickFeedPath.ToString(),Value = clickfeedpath.ToString()}});
                  break;

               case ClientApi.TestService:
                  string status2 = ClientRequestHelper.TestService();
                  response = GetResponseModel(request, new List<Arguments> {new Arguments{ Key = ClientApi.TestService.ToString(), Value = status2.ToString()}});
                  break;


               case ClientApi.GetRecommendationScanButtonsDisableStatus:
                   var buttonsDisabledValue = ClientRequestHelper.GetRecommendationScanButtonsDisableStatus();
                   // Enum.GetName returns the member's name, the same text ToString would give, so
                   // the key matches the request type string.
                   response = GetResponseModel(request, new List<Arguments> {new Arguments{ Key = Enum.GetName(typeof (ClientApi) ,ClientApi.GetRecommendationScanButtonsDisableStatus), Value = buttonsDisabledValue.ToString()}});
                   break;

               case ClientApi.CheckIfAutoUpgradeIsInProgress:
                   var autoupgradeinProgress = ClientRequestHelper.IsAutoUpgradeInProgress();
                   response = GetResponseModel(request, new List<Arguments> {new Arguments{ Key = Enum.GetName(typeof (ClientApi) ,ClientApi.CheckIfAutoUpgradeIsInProgress), Value = autoupgradeinProgress.ToString()}});
                   break;

               case ClientApi.CheckIfTechDirectScanIsInProgress:
                   var tdScanInprogress = ClientRequestHelper.IsTechDirectScanInProgress();
                   // This key is the literal "CheckIfTDScanIsInProgress", not the request type's
                   // name.
                   response = GetResponseModel(request, new List<Arguments> { new Arguments { Key = "CheckIfTDScanIsInProgress", Value = tdScanInprogress.ToString() } });
                   break;

               case ClientApi.GetDeviceDetails:
                   var deviceValue = ClientRequestHelper.GetDeviceDetails();
                   // The device details string is placed in the reply unchanged, with no ToString
                   // conversion.
                   response = GetResponseModel(request, new List<Arguments> { new Arguments { Key = Enum.GetName(typeof(ClientApi), ClientApi.GetDeviceDetails), Value = deviceValue } });
                   break;

               default:
                  WorkflowEngineManager.SendResponse(GetDefaultErrorResponse(request, clientRequestObj));
                  break;
            }              
            
            // Every branch that does not return early reaches this single send of the reply built
            // above.
            WorkflowEngineManager.SendResponse(response);
         }
         catch (Exception error)
         {
            Logger.Error("Exception occured while getting system image : " + error.Message);
            // The catch reuses clientRequestObj, so a failure inside a branch still reports which
            // request type failed.
            WorkflowEngineManager.SendResponse(GetDefaultErrorResponse(request, clientRequestObj));
         }
      }

      

      #endregion
      #region Private Methods


      /// <summary>
      /// Gets the default error response.
      /// </summary>
      /// <param name="originalRequest">The original request.</param>
      /// <param name="clientRequestObj">The client request object.</param>
      private BaseModel GetDefaultErrorResponse(BaseModel originalRequest, ClientRequest clientRequestObj = null)
      {
         // The error reply shares the normal reply's routing fields, and its MessageHeader Status
         // is true, the same as a success reply. Clients distinguish errors by the RequestType
         // value and the empty Response.
         BaseModel response = CreateResponseModel(originalRequest);

         ClientRequest errorResponseClientApiModel = CreateClientResponse();
         // Echoes the caller's request type when the request parsed, otherwise DefaultResponse.
         // Response stays the empty list set by CreateClientResponse.
         errorResponseClientApiModel.RequestType = clientRequestObj != null ? clientRequestObj.RequestType.ToString() : ClientApi.DefaultResponse.ToString();
         response.MessageHeader.Message.Add(LOOKUP_MESSAGE, errorResponseClientApiModel);
         return response;
      }

      /// <summary>
      /// Gets the response model.
      /// </summary>
      /// <param name="originalRequest">The original request.</param>
      /// <param name="responseArgs">The arguments to be send as response.</param>
      private BaseModel GetResponseModel(BaseModel originalRequest, List<Arguments> responseArgs)
      {
         // Each call builds a fresh BaseModel with its own empty dictionary. This is why the Add
         // below cannot collide with an existing "ClientRequest" key.
         BaseModel response = CreateResponseModel(originalRequest);
         ClientRequest responseModel = CreateClientResponse();
         // The caller's list is stored as is. An empty list gives a reply with no arguments but a
         // still-present Response.
         responseModel.Response = responseArgs;
         response.MessageHeader.Message.Add(LOOKUP_MESSAGE, responseModel);
         return response;
      }

      /// <summary>
      /// Creates the client response.
      /// </summary>
      private ClientRequest CreateClientResponse()
      {
         // Response is initialized to an empty list so serialized replies carry an empty array
         // rather than a missing value, unless the caller replaces it.
         return new ClientRequest
         {
            Response = new List<Arguments>()
         };
      }

      /// <summary>
      /// Creates the response model.
      /// </summary>
      /// <param name="request">The original request.</param>
      private BaseModel CreateResponseModel(BaseModel request)
      {
         // The request's Source becomes the reply's Target, while Command, MessageID,
         // SequenceNumber and Version are copied so the sender can pair reply and request.
         // AckRequired is false, so no acknowledgement of the reply is expected.
         return new BaseModel
         {
            MetaData = new MetaData
            {
               MessageType = MessageType.Response,
               Target = request.MetaData.Source,
               Source = ClientSource.SupportAssistClient,
               Version = request.MetaData.Version,
               AckRequired = false,
               SequenceNumber = request.MetaData.SequenceNumber
            },
            MessageHeader = new MessageHeader
            {
               Command = request.MessageHeader.Command,
               MessageID = request.MessageHeader.MessageID,
               Status = true,
               Message = new Dictionary<string, object>()
            }
         };
      }

      /// <summary>
      /// Reads the "silent=", "key=" and "script=" arguments. It sets the diagnostic flow on the
      /// alert processor and launches the pre-scan UI unless silent is true. Example:
      /// ["script=memory"] sets IndividualComponentType to "ttk_memory" and launches the UI.
      /// </summary>
      private void RunDiags(List<Arguments> args)
      {
         bool silent;
         // A missing or unparseable value leaves silent false, so the UI launch below happens by
         // default. Only text bool.TryParse accepts as true, such as "true" or "True", suppresses
         // it.
         bool.TryParse(GetKeyValueFromListByKey(args, "silent=", '='), out silent);
         string key = GetKeyValueFromListByKey(args, "key=", '=');
         // The key comparison only decides whether the log line is written. It does not change the
         // flow below.
         if (!string.IsNullOrEmpty(key) && key.Equals("{4a0dca54-586c-45c2-b6d0-aa62b3623471}"))
         {
            Logger.Info("SupportAssist application is executed from SRE with silent param as: " + silent);
         }

         string script = GetKeyValueFromListByKey(args, "script=", '=');

         // A missing script argument yields the empty string, giving "ttk_".
         SupportAssistAlertProcessor.IndividualComponentType = string.Format("ttk_{0}", script);
         SupportAssistAlertProcessor.DiagnosticFlowType = "TTK";

         if (!silent)
         {
            CommandLineArgs launchSupportAssistArgs = new CommandLineArgs();
            launchSupportAssistArgs.Action = ApplicationConstant.LaunchAction.LaunchPreScanUI.ToString();
            launchSupportAssistArgs.Mode = ApplicationConstant.LaunchMode.Auto.ToString();
            // A new session id is generated for each launch, using the AutoLaunch session key.
            launchSupportAssistArgs.SessionId = CreateGuid.GenerateSessionId(CreateGuid.SessionIdKey.AutoLaunch);
            SupportAssistProcessor.LaunchUI(launchSupportAssistArgs);
         }
      }

      private string GetKeyValueFromListByKey(List<Arguments> args,string searchKey, char delimeter)
      {
         // The search is case-insensitive and matches anywhere in an argument's Value, and the
         // first matching argument wins. For example, "Script=Disk" matches a search for
         // "script=".
         Arguments arg = args.Find(x => x.Value.ToUpper().Contains(searchKey.ToUpper()));
         if (arg == null) { return string.Empty; }

         // The value is split on the delimiter and the second piece is returned. "script=disk"
         // gives "disk", "a=b=c" gives "b", and a value with no delimiter yields an empty string.
         string[] arguments = arg.Value.Split(delimeter);
         if (arguments.Length < 2) { return string.Empty; }
         return arguments[1];
      }

      #endregion
   }
}
