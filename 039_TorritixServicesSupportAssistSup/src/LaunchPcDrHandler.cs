/*
 * Answers PC-DR requests from the UI. Each public method takes a request BaseModel and returns at
 * once if its MetaData or MessageHeader is null. Otherwise it builds one single-response BaseModel
 * addressed back to the request's Source and passes it to WorkflowEngineManager.SendResponse. The
 * two terms-and-conditions methods first read ProgRoot from the repository to decide between a
 * consent reply and a "not installed" reply. The privacy method fills the reply from app settings,
 * and the launch-style methods reply with a fixed true Status. Every method catches and logs all
 * exceptions, so none reach the caller.
 */
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Repository;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Unity;
using System;
using System.Collections.Generic;
using Helper = Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.SupportAssistAgentCore;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// This class is used to handle all PC-DR launch related requests
    /// </summary>
    public class LaunchPcDrHandler : IRequestHandler
    {
        #region Private Members

        /// <summary>
        /// Instance of loggger
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(LaunchPcDrHandler), "");

        #endregion Private Members

        #region Dependencies

        /// <summary>
        /// Dependency injection for WorkflowEngineManager
        /// </summary>
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }


        /// <summary>
        /// Gets or sets Repository reference through unity container
        /// </summary>
        [Dependency]
        public IRepository Repository
        {
            // Unity sets this and the other [Dependency] properties only when the handler is
            // resolved through the container. If the handler is created with new, they stay null,
            // and the first use inside a method throws an exception that the method's catch block
            // logs.
            get;
            set;
        }

        /// <summary>
        /// Unity dependency injection for DataAccess Layer.
        /// </summary>
        [Dependency]
        public IDataAccess DataAccess { get; set; }

        /// <summary>
        /// Unity dependency injection for PrivacySettingsCheck.
        /// </summary>
        [Dependency]
        public IPrivacySettingsCheck PrivacySettingsCheck { get; set; }
        /// <summary>
        /// Dependency injection for Handler Helper
        /// </summary>
        [Dependency]
        public IHandlerHelper HandlerHelper { get; set; }
        #endregion Dependencies


        /// <summary>
        /// Get true or false for GetTandC
        /// </summary>
        /// <param name="request">The request BaseModel.</param>
        public void GetTandC(BaseModel request)
        {
            // The whole body is inside the try. A null request, a null dependency or a failing
            // send is logged by the catch below instead of being thrown, and then no response and
            // no success log are produced.
            try
            {
                // A request missing either part gets no response at all, not even an error reply,
                // and nothing is logged for it.
                if (request.MetaData == null || request.MessageHeader == null)
                {
                    return;
                }
                // A non-null ProgRoot value under the product installation folder is treated as
                // "installed". Only a null result leads to the error 106 branch below.
                if (this.Repository.GetValue<string>(RegistryEnum.ProductInstallationFolder, "ProgRoot") != null)
                {
                    // This value is fixed to true in this branch, so the PcDrInstall entry always
                    // reads "true": ToString() gives "True" and ToLower makes it "true".
                    bool PcDrInstall = true;
                    // The upload consent flag becomes the response Status directly, so the UI sees
                    // Status false whenever consent has not been given.
                    bool Settingsstorage = PrivacySettingsCheck.GetUploadSettings();

                    // No SequenceNumber is copied into this reply. This method also sends no
                    // acknowledgement, even when the request has AckRequired set.
                    BaseModel response = new BaseModel()
                    {
                        MetaData = new MetaData()
                        {
                            AckRequired = false,
                            MessageType = MessageType.SingleResponse,
                            Target = request.MetaData.Source,
                            Source = ClientSource.UI_Application,
                            Version = request.MetaData.Version
                        },
                        MessageHeader = new MessageHeader()
                        {
                            Command = CommandTable.PcdrEulaHandler.Command,
                            MessageID = CommandTable.PcdrEulaHandler.MessageID,
                            Status = Settingsstorage,
                            Message = new Dictionary<string, object>(),
                            ErrorDetails = new List<object>()
                        }
                    };
                    response.MessageHeader.Message.Add(ELaunchPcDrEnum.PcDrInstall.ToString(), PcDrInstall.ToString().ToLower());
                    // ErrorDetails starts as an empty list and is replaced by the single 104 error
                    // object only when consent is missing. With consent, the UI receives the empty
                    // list.
                    if (!Settingsstorage)
                    {
                        response.MessageHeader.ErrorDetails = new ErrorDetails()
                        {
                            ErrorNumber = "104",
                            Description = "You haven’t agreed to SupportAssist’s terms & conditions."
                        };
                    }

                    WorkflowEngineManager.SendResponse(response);
                }
                else
                {
                    // In the not-installed case, Status is false and error 106 is set at
                    // construction. The Message map still gets a PcDrInstall entry, so the UI
                    // reads the same key in both branches.
                    BaseModel response = new BaseModel()
                    {
                        MetaData = new MetaData()
                        {
                            AckRequired = false,
                            MessageType = MessageType.SingleResponse,
                            Target = request.MetaData.Source,
                            Source = ClientSource.UI_Application,
                            Version = request.MetaData.Version
                        },
                        MessageHeader = new MessageHeader()
                        {
                            Command = CommandTable.PcdrEulaHandler.Command,
                            MessageID = CommandTable.PcdrEulaHandler.MessageID,
                            Status = false,
                            Message = new Dictionary<string, object>(),
                            ErrorDetails = new ErrorDetails()
                            {
                                ErrorNumber = "106",
                                Description = "SupportAssist is not installed"
                            }
                        }
                    };
                    // The literal "false" matches the lower-case form written in the installed
                    // branch.
                    response.MessageHeader.Message.Add(ELaunchPcDrEnum.PcDrInstall.ToString(), "false");
                    WorkflowEngineManager.SendResponse(response);
                }

                // This runs after either branch. It logs the request's own MessageID and Command,
                // not the PcdrEulaHandler values placed on the response.
                Logger.Info(string.Format("Response sent for MessageID-{0} and Command-{1}", request.MessageHeader.MessageID, request.MessageHeader.Command));

            }
            catch (Exception Ex)
            {
                // Any exception, including one from SendResponse, ends here, and the success log
                // above is skipped.
                Logger.Error("Exception occurred in while processing GetTandC request", Ex);
            }
        }


        /// <summary>
        /// EULA launcher
        /// </summary>
        /// <param name="request">The request BaseModel.</param>
        public void EULA(BaseModel request)
        {
            try
            {
                if (request.MetaData == null || request.MessageHeader == null)
                {
                    return;
                }
                // This is logged before the AckRequired check, so it appears even when no
                // acknowledgement is sent.
                Logger.Info(string.Format("Sending Ack for  MessageID-{0} and Command-{1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
                //Sending Ack message
                if (request.MetaData.AckRequired)
                {
                    // The acknowledgement goes out only when the request asks for one. The
                    // response below is sent either way.
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                }

                // The reply has no Message map and no error data, and Status is always true. It
                // only confirms the request under the PcdrLunchHandler command and MessageID.
                // SequenceNumber is copied from the request.
                BaseModel response = new BaseModel()
                {
                    MetaData = new MetaData()
                    {
                        AckRequired = false,
                        MessageType = MessageType.SingleResponse,
                        Target = request.MetaData.Source,
                        Source = ClientSource.UI_Application,
                        Version = request.MetaData.Version,
                        SequenceNumber = request.MetaData.SequenceNumber
                    },
                    MessageHeader = new MessageHeader()
                    {
                        Command = CommandTable.PcdrLunchHandler.Command,
                        MessageID = CommandTable.PcdrLunchHandler.MessageID,
                        Status = true
                    }
                };
                WorkflowEngineManager.SendResponse(response);
                Logger.Info(string.Format("Response sent for MessageID-{0} and Command-{1}", request.MessageHeader.MessageID, request.MessageHeader.Command));

            }
            catch (Exception Ex)
            {
                // This logs the failure, and the UI gets no reply for the request.
                Logger.Error("Exception occurred in while processing EULA request", Ex);
            }
        }


        /// <summary>
        /// Get Proxy Settings Details
        /// </summary>
        /// <param name="request">The request BaseModel.</param>
        public void GetProxy(BaseModel request)
        {
            // This follows the same order as EULA (null check, log, optional acknowledgement,
            // fixed reply). Only the command and MessageID taken from CommandTable differ.
            try
            {

                if (request.MetaData == null || request.MessageHeader == null)
                {
                    return;
                }
                Logger.Info(string.Format("Sending Ack for  MessageID-{0} and Command-{1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
                //Sending Ack message
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                }


                // Status is fixed at true. No proxy values are read or added here, so the reply
                // holds only the PcdrProxyLaunchHandler command and MessageID with the request's
                // SequenceNumber.
                BaseModel response = new BaseModel()
                {
                    MetaData = new MetaData()
                    {
                        AckRequired = false,
                        MessageType = MessageType.SingleResponse,
                        Target = request.MetaData.Source,
                        Source = ClientSource.UI_Application,
                        Version = request.MetaData.Version,
                        SequenceNumber = request.MetaData.SequenceNumber
                    },
                    MessageHeader = new MessageHeader()
                    {
                        Command = CommandTable.PcdrProxyLaunchHandler.Command,
                        MessageID = CommandTable.PcdrProxyLaunchHandler.MessageID,
                        Status = true
                    }
                };


                WorkflowEngineManager.SendResponse(response);
                Logger.Info(string.Format("Response sent for MessageID-{0} and Command-{1}", request.MessageHeader.MessageID, request.MessageHeader.Command));

            }
            catch (Exception Ex)
            {
                Logger.Error("Exception occurred in while processing GetProxy request", Ex);
            }

        }


        /// <summary>
        /// Run CheckUp in PC-DR UI
        /// </summary>
        /// <param name="request">The request BaseModel.</param>
        public void CheckUp(BaseModel request)
        {
            // This uses the same acknowledge-then-reply order as EULA, with the
            // PcdrCheckUpLaunchHandler command entries.
            try
            {
                if (request.MetaData == null || request.MessageHeader == null)
                {
                    return;
                }
                Logger.Info(string.Format("Sending Ack for  MessageID-{0} and Command-{1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
                //Sending Ack message
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                }

                // Unlike EULA and GetProxy, this reply does not copy the request's SequenceNumber.
                // It carries only the fixed true Status.
                BaseModel response = new BaseModel()
                {
                    MetaData = new MetaData()
                    {
                        AckRequired = false,
                        MessageType = MessageType.SingleResponse,
                        Target = request.MetaData.Source,
                        Source = ClientSource.UI_Application,
                        Version = request.MetaData.Version
                    },
                    MessageHeader = new MessageHeader()
                    {
                        Command = CommandTable.PcdrCheckUpLaunchHandler.Command,
                        MessageID = CommandTable.PcdrCheckUpLaunchHandler.MessageID,
                        Status = true
                    }
                };


                WorkflowEngineManager.SendResponse(response);
                Logger.Info(string.Format("Response sent for MessageID-{0} and Command-{1}", request.MessageHeader.MessageID, request.MessageHeader.Command));

            }
            catch (Exception Ex)
            {
                Logger.Error("Exception occurred in while processing CheckUp request", Ex);
            }
        }

        /// <summary>
        /// Open the PC-DR Settings tab
        /// </summary>
        /// <param name="request">The request BaseModel.</param>
        public void OpenSettings(BaseModel request)
        {
            // This uses the same acknowledge-then-reply order as CheckUp, with the
            // PcdrSettingsLaunchHandler command entries.
            try
            {
                if (request.MetaData == null || request.MessageHeader == null)
                {
                    return;
                }
                Logger.Info(string.Format("Sending Ack for  MessageID-{0} and Command-{1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
                //Sending Ack message
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                }

                // As in CheckUp, no SequenceNumber is copied and Status is always true.
                BaseModel response = new BaseModel()
                {
                    MetaData = new MetaData()
                    {
                        AckRequired = false,
                        MessageType = MessageType.SingleResponse,
                        Target = request.MetaData.Source,
                        Source = ClientSource.UI_Application,
                        Version = request.MetaData.Version
                    },
                    MessageHeader = new MessageHeader()
                    {
                        Command = CommandTable.PcdrSettingsLaunchHandler.Command,
                        MessageID = CommandTable.PcdrSettingsLaunchHandler.MessageID,
                        Status = true
                    }
                };
                WorkflowEngineManager.SendResponse(response);
                Logger.Info(string.Format("Response sent for MessageID-{0} and Command-{1}", request.MessageHeader.MessageID, request.MessageHeader.Command));

            }
            catch (Exception Ex)
            {
                Logger.Error("Exception occurred in while processing Settings request", Ex);
            }
        }

        /// <summary>
        /// Updates the Terms & Conditions.
        /// </summary>
        /// <param name="request">The request BaseModel.</param>
        public void UpdateTandC(BaseModel request)
        {
            // This method sends no acknowledgement, even when the request has AckRequired set, and
            // replies only once.
            try
            {
                if (request.MetaData == null || request.MessageHeader == null)
                {
                    return;
                }

                // This is the same installation check as GetTandC. A null ProgRoot skips the
                // settings update entirely and answers with error 106.
                if (this.Repository.GetValue<string>(RegistryEnum.ProductInstallationFolder, "ProgRoot") != null)
                {

                    // The helper receives the whole request. Its bool result becomes Status, and a
                    // false result also attaches error 104 below.
                    bool SettingsstorageUpdated = HandlerHelper.UpdatePrivacySettings(request);

                    // Command echoes the request's command, while MessageID is always the
                    // PcdrEulaHandler one. No Message map is created, so this reply has no
                    // PcDrInstall entry.
                    BaseModel response = new BaseModel()
                    {
                        MetaData = new MetaData()
                        {
                            AckRequired = false,
                            MessageType = MessageType.SingleResponse,
                            Target = request.MetaData.Source,
                            Source = ClientSource.UI_Application,
                            Version = request.MetaData.Version,
                            SequenceNumber = request.MetaData.SequenceNumber

                        },
                        MessageHeader = new MessageHeader()
                        {
                            Command = request.MessageHeader.Command,
                            MessageID = CommandTable.PcdrEulaHandler.MessageID,
                            Status = SettingsstorageUpdated,
                            ErrorDetails = new List<object>()
                        }

                    };
                    // If UpdatePrivacySettings returns false, the reply has Status false and the
                    // 104 object replaces the empty list. If it returns true, Status is true and
                    // the empty list stays.
                    if (!SettingsstorageUpdated)
                    {
                        response.MessageHeader.ErrorDetails = new ErrorDetails()
                        {
                            ErrorNumber = "104",
                            Description = "You haven’t agreed to SupportAssist’s terms & conditions."
                        };
                    }
                    WorkflowEngineManager.SendResponse(response);

                }
                else
                {
                    // Unlike GetTandC's not-installed reply, this one has no Message map and keeps
                    // the request's SequenceNumber.
                    BaseModel response = new BaseModel()
                    {
                        MetaData = new MetaData()
                        {
                            AckRequired = false,
                            MessageType = MessageType.SingleResponse,
                            Target = request.MetaData.Source,
                            Source = ClientSource.UI_Application,
                            Version = request.MetaData.Version,
                            SequenceNumber = request.MetaData.SequenceNumber
                        },
                        MessageHeader = new MessageHeader()
                        {
                            Command = request.MessageHeader.Command,
                            MessageID = CommandTable.PcdrEulaHandler.MessageID,
                            Status = false,
                            ErrorDetails = new ErrorDetails()
                            {
                                ErrorNumber = "106",
                                Description = "SupportAssist is not installed"
                            }
                        }
                    };
                    WorkflowEngineManager.SendResponse(response);
                }
                // This runs after either branch and logs the request's values, not the response's.
                Logger.Info(string.Format("Response sent for MessageID-{0} and Command-{1}", request.MessageHeader.MessageID, request.MessageHeader.Command));

            }
            catch (Exception Ex)
            {
                Logger.Error("Exception occurred in while processing UpdateTandC request", Ex);
            }
        }

        /// <summary>
        /// Get Privacy setting values
        /// </summary>
        /// <param name="request">The request BaseModel.</param>
        public void GetPrivacyUploadAndDownload(BaseModel request)
        {
            // This method sends no acknowledgement. Its reply is built whether or not the request
            // has AckRequired set.
            try
            {
                if (request.MetaData == null || request.MessageHeader == null)
                {
                    return;
                }
                // Both Command and MessageID are echoed from the request; no other method here
                // reuses the request's MessageID. Status is fixed at true, even though the
                // settings reads below happen later.
                BaseModel response = new BaseModel()
                {
                    MetaData = new MetaData()
                    {
                        AckRequired = false,
                        MessageType = MessageType.SingleResponse,
                        Target = request.MetaData.Source,
                        Source = ClientSource.UI_Application,
                        Version = request.MetaData.Version,
                        SequenceNumber = request.MetaData.SequenceNumber
                    },
                    MessageHeader = new MessageHeader()
                    {
                        Command = request.MessageHeader.Command,
                        MessageID = request.MessageHeader.MessageID,
                        Status = true,
                        Message = new Dictionary<string, object>()
                    }
                };
                // Each entry is keyed by the enum name and holds whatever GetAppSettingValue
                // returns for that setting, unchanged. If either read throws, the catch logs it
                // and no response is sent.
                response.MessageHeader.Message.Add(ELaunchPcDrEnum.PrivacyUpload.ToString(), DataAccess.GetAppSettingValue(Helper.EAppSetting.Upload));
                response.MessageHeader.Message.Add(ELaunchPcDrEnum.PrivacyDownload.ToString(), DataAccess.GetAppSettingValue(Helper.EAppSetting.Download));

                WorkflowEngineManager.SendResponse(response);
                Logger.Info(string.Format("Response sent for MessageID-{0} and Command-{1}", request.MessageHeader.MessageID, request.MessageHeader.Command));

            }
            catch (Exception Ex)
            {
                // This logs the failure, and the UI gets no reply carrying the privacy values.
                Logger.Error("Exception occurred in while processing GetPrivacyUploadAndDownload request", Ex);
            }
        }
    }
}
