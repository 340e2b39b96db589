/*
 * Builds the BaseModel message envelopes that the diagnostic flow exchanges with other clients.
 * Each static method returns a new BaseModel with MetaData (source, target, version "1.0.0",
 * message type, acknowledgement flag) and a MessageHeader (command, message ID, empty Message
 * dictionary) that callers fill in afterwards. No state is shared between calls, so every call
 * yields its own objects and dictionaries. The builders differ mainly in routing, acknowledgement
 * and whether Status is set.
 */
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.UtilityFiles;
using System;
using System.Collections.Generic;
using SupportAssistUtilitiesCT = Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities.CommandTable;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager
{
    /// <summary>
    /// This class deal with DiagnosticExecuter Message related Object
    /// </summary>
    public class PcDrMessageProducer
    {
        /// <summary>
        /// This method deal with Default model crearion
        /// </summary>
        /// <param name="source">ClientSource</param>
        /// <param name="target">ClientSource</param>
        /// <param name="messageType">MessageType</param>
        /// <param name="ackReaured">Boolean</param>
        /// <param name="messageID">string</param>
        /// <param name="command">string</param>
        /// <returns>BaseModel</returns>
        public static BaseModel GetDefaultModel(ClientSource source, ClientSource target, MessageType messageType, bool ackReaured, string messageID, string command)
        {
            // The general builder takes every routing and acknowledgement value from the caller.
            // Unlike the other builders, it does not set Status, so Status keeps whatever default
            // MessageHeader gives it.
            return new BaseModel()
            {
                MetaData = new MetaData()
                {
                    Source = source,
                    Target = target,
                    Version = "1.0.0",
                    MessageType = messageType,
                    AckRequired = ackReaured
                },
                MessageHeader = new MessageHeader()
                {
                    Command = command,
                    MessageID = messageID,
                    Message = new Dictionary<string, object>()
                }
            };
        }
        /// <summary>
        /// This method deal creaties Pcdr Enumeration Message
        /// </summary>
        /// <param name="messageID">string</param>
        /// <param name="command">string</param>
        /// <returns>BaseModel</returns>
        public static BaseModel GetPcDrEnumerationMessage(string messageID, string command)
        {
            // The enumeration request goes from the service to DiagnosticHandler and requires an
            // acknowledgement. Status starts as true.
            return new BaseModel()
            {
                MetaData = new MetaData()
                {
                    Source = ClientSource.SupportAssistService,
                    Target = ClientSource.DiagnosticHandler,
                    Version = "1.0.0",
                    MessageType = MessageType.Request,
                    AckRequired = true
                },
                MessageHeader = new MessageHeader()
                {
                    Command = command,
                    MessageID = messageID,
                    Status = true,
                    Message = new Dictionary<string, object>()
                }
            };
        }

        /// <summary>
        /// This method deals with RunDiag Message
        /// </summary>
        /// <param name="messageID">string</param>
        /// <param name="command">string</param>
        /// <returns>BaseModel</returns>
        public static BaseModel GetHardwareTestRunDiagsMessage(string messageID, string command)
        {
            // Both source and target are SupportAssistService, and no acknowledgement is
            // requested. This sets it apart from the enumeration and system-info requests.
            return new BaseModel()
            {
                MetaData = new MetaData()
                {
                    Source = ClientSource.SupportAssistService,
                    Target = ClientSource.SupportAssistService,
                    Version = "1.0.0",
                    MessageType = MessageType.Request,
                    AckRequired = false
                },
                MessageHeader = new MessageHeader()
                {
                    Command = command,
                    MessageID = messageID,
                    Status = true,
                    Message = new Dictionary<string, object>()
                }
            };
        }
        /// <summary>
        /// This Method deals with GetSystemInfo Message
        /// </summary>
        /// <param name="messageID">string</param>
        /// <param name="command">string</param>
        /// <returns>BaseModel</returns>
        public static BaseModel GetHardwareGetSysInfoMessage(string messageID, string command)
        {
            // The metadata matches GetPcDrEnumerationMessage exactly; only the command and message
            // ID the caller passes distinguish the two.
            return new BaseModel()
            {
                MetaData = new MetaData()
                {
                    Source = ClientSource.SupportAssistService,
                    Target = ClientSource.DiagnosticHandler,
                    Version = "1.0.0",
                    MessageType = MessageType.Request,
                    AckRequired = true
                },
                MessageHeader = new MessageHeader()
                {
                    Command = command,
                    MessageID = messageID,
                    Status = true,
                    Message = new Dictionary<string, object>()
                }
            };
        }
        /// <summary>
        /// Builds the message sent to DriverAgent. The session signature is carried in the
        /// metadata, and the flow type becomes the Command.
        /// </summary>
        public static BaseModel GetUIResponseMessage(string sessionSignaure, String flowType, bool hasError)
        {
            // MessageID is always the RunDiagnostics entry from the command table, whatever
            // flowType is. This is the only builder that also allocates a Progress dictionary.
            return new BaseModel()
            {
                MetaData = new MetaData()
                {
                    AckRequired = false,
                    MessageType = MessageType.Request,
                    Target = ClientSource.DriverAgent,
                    Source = ClientSource.SupportAssistService,
                    Version = "1.0.0",
                    SessionSignature = sessionSignaure
                },
                MessageHeader = new MessageHeader()
                {
                    MessageID = SupportAssistUtilitiesCT.RunDiagnostics.MessageID,
                    Command = flowType,
                    Status = hasError,
                    Progress = new Dictionary<String, Object>(),
                    Message = new Dictionary<String, Object>()
                }
            };
        }
    }
}
