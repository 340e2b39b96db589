/*
 * Builds the command messages that the agent addresses to itself for a driver scan and for a
 * driver fix. The fix message carries a "DriverIds" entry copied from the model that the
 * diagnostics manager last received from the handler, or an empty list when that model has none.
 * Both public builders log any exception and return null instead of throwing, so callers must
 * check for null.
 */
using System;
using System.Collections.Generic;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Unity;
using Utilities = Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.ScanFlow
{
    public class TechDirectDriverScanMessageProducer
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(TechDirectDriverScanMessageProducer));

        private IDiagnosticsManager DiagnosticsScanManager { get; set; }

        public TechDirectDriverScanMessageProducer()
        {
            // The manager is resolved from the global container when the object is built, so the
            // container must be configured before any instance is created.
            DiagnosticsScanManager = UnityResolver.Container.Resolve<IDiagnosticsManager>();
        }

        public BaseModel GetModelForTechDirectDriverFix()
        {
            try
            {
                // If the manager holds no requested model, reading MessageHeader below throws. The
                // catch block then turns that into a null return.
                BaseModel requestedModel = DiagnosticsScanManager.RequestedModelFromHandler;

                BaseModel baseModel = ConstructBaseModelForTechDirectDriverFix();

                // When the requested model has no Message dictionary, the fix model is returned
                // with no "DriverIds" key at all, not even an empty list.
                if (requestedModel.MessageHeader.Message != null)
                {
                    // Add cannot hit a duplicate key here, because the dictionary was just created
                    // empty by ConstructBaseModelForTechDirectDriverFix.
                    baseModel.MessageHeader.Message.Add("DriverIds", requestedModel.MessageHeader.Message.ContainsKey("DriverIds")
                        ? requestedModel.MessageHeader.Message["DriverIds"] : new List<string>());
                }

                return baseModel;
            }
            catch(Exception ex)
            {
                Logger.Error($"Error in GetModelForTechDirectDriverFix", ex);
            }

            return null;
        }

        public BaseModel GetModelForTechDirectDriverScan()
        {
            try
            {
                // Source and Target are both the agent, so the command is routed back into the
                // agent itself. The Message dictionary starts empty because the scan command
                // carries no arguments.
                BaseModel baseModel = new BaseModel
                {
                    MetaData = new MetaData
                    {
                        Source = ClientSource.SupportAssistAgent,
                        Target = ClientSource.SupportAssistAgent,
                        Version = "1.0.0",
                        MessageType = MessageType.Command,
                        AckRequired = false
                    },
                    MessageHeader = new MessageHeader
                    {
                        MessageID = Utilities.CommandTable.DriversAndDownloadScanCommand.MessageID,
                        Command = Utilities.CommandTable.DriversAndDownloadScanCommand.Command,
                        Status = false,
                        Message = new Dictionary<string, object>(),
                    }
                };
                return baseModel;
            }
            catch (Exception ex)
            {
                Logger.Error($"Error in GetModelForTechDirectDriverScan", ex);
            }

            return null;
        }

        /// <summary>
        /// Uses the same metadata as the scan message but takes its ID and command from the
        /// auto-install drivers entry. The empty Message dictionary is filled in by
        /// GetModelForTechDirectDriverFix.
        /// </summary>
        private BaseModel ConstructBaseModelForTechDirectDriverFix()
        {
            return new BaseModel
            {
                MetaData = new MetaData
                {
                    Source = ClientSource.SupportAssistAgent,
                    Target = ClientSource.SupportAssistAgent,
                    Version = "1.0.0",
                    MessageType = MessageType.Command,
                    AckRequired = false
                },
                MessageHeader = new MessageHeader
                {
					MessageID = Utilities.CommandTable.DownloadAutoInstallDriversHandler.MessageID,
                    Command = Utilities.CommandTable.DownloadAutoInstallDriversHandler.Command,
                    Status = false,
                    Message = new Dictionary<string, object>()
                }
            };
        }
    }
}
