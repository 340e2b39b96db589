/*
 * Keeps one static TechPulsePipeClient connection to a local agent pipe and sends JSON text over
 * it. ConnectToTechpluseClient builds a new client only when there is none or its pipe is not
 * connected. SignInToTMAgent and SendLocalMessageToAgent call it first, so a dropped pipe is
 * reopened before use. GenerateConnectionForEvent connects and then signs in. SendEvent,
 * SendMessage and IsRunning use the existing client without connecting, so a connect must already
 * have created it. ReceivedMessageFromAgent is handed to the client as its callback and only logs
 * what it gets.
 */
using IXVEVO.TouchpointAnalyticsClient.HPTechpulseClientLib.TechPulsePipeClient;
using IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Models.Events;
using IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Models.TMLocalMessages;
using IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Models.MTR;
using IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Providers;
using IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Utils;

using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.Management;

namespace IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.PipeClientRunner
{
    internal static class TechPulsePipeClientRunner
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(TechPulsePipeClientRunner));
        #region Consts

        /// <summary>
        /// Holds the same text as TMAgentLocalMessage.ProtocolVersion; the client is built with
        /// that one.
        /// </summary>
        public static string ProtocolVersion = "ProviderProtocol.v3.2014-09-15";
        /// <summary>
        /// Same value as TMAgentLocalMessage.ServerPipeName; this field is what the client is built
        /// with.
        /// </summary>
        private static string _serverPipeName = "LHAgent2ServerForProvider";
        public static TechPulsePipeClient _techPulsePipeClient = null;
        #endregion


        internal static Response ConnectToTechpluseClient()
        {
            try
            {
                LOG.Debug($"Connecting to Techpulse pipe client ");
                LOG.Debug($"Techpulse namepipe is connected..?? :: [{_techPulsePipeClient?.Pipe?.IsConnected ?? false}]");

                // A null client or null Pipe converts to false, so both are handled as not
                // connected and a new client replaces the old reference.
                if (!Convert.ToBoolean(_techPulsePipeClient?.Pipe?.IsConnected))
                {
                    _techPulsePipeClient = new TechPulsePipeClient(TMAgentLocalMessage.CaaSClientName, _serverPipeName, TMAgentLocalMessage.ProtocolVersion, ReceivedMessageFromAgent);

                    // If Connect returns false, control falls through to the Error return at the
                    // end.
                    bool bIsConnected = _techPulsePipeClient.Connect();
                    LOG.Debug($"Client Connection status :: [{bIsConnected}]");
                    if (bIsConnected)
                    {
                        LOG.Info("Connection successful with Techpulse pipe client");
                        return IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Utils.Response.Success;
                    }
                }
                else
                {
                    LOG.Info("Techpulse client already connected via Namepipe stream [" + _techPulsePipeClient?.Pipe?.PipeName + "]");
                    return Response.Success;
                }
            }
            catch (Exception ex)
            {
                LOG.Error($"Error during connecting to TM using NamedPipe. Error Message: {ex.Message}{ex.StackTrace}{ex.InnerException}");
            }

            return Response.Error;
        }

        /// <summary>
        /// Create a common connection and reuse to send messages to TechPulse.
        /// </summary>
        /// <returns></returns>
        public static Response GenerateConnectionForEvent()
        {
            try
            {
                //Create connection to Techpulse pipe client
                if (ConnectToTechpluseClient().ToString() != AnalyticsResult.Success.ToString())
                    return Response.Error;


                //Sign in to Agent to interact with Agent.
                LOG.Info($"Signing in to TMAgent.");
                if (SignInToTMAgent().ToString() != AnalyticsResult.Success.ToString())
                    return Response.Error;
                return Response.Success;
            }
            catch (Exception ex)
            {
                LOG.Error($"Error during sending eventtest Message. Error Message: {ex.Message}{ex.StackTrace}{ex.InnerException}");
                return Response.Error;
            }
        }

        public static bool ReceivedMessageFromAgent(string arg)
        {
            string message = arg;
            LOG.Info($"ReceivedMessageFromAgent :" + message);
            return true;
        }

        /// <summary>
        /// Connects again; right after GenerateConnectionForEvent's connect this finds the pipe
        /// connected and returns Success without building a new client.
        /// </summary>
        static Response SignInToTMAgent()
        {
            if (ConnectToTechpluseClient() != Response.Success)
                return Response.Error;

            //Sign in to Agent
            bool bIsConnected = _techPulsePipeClient.SignInToLHAgent();
            LOG.Debug($"SignInToLHAgent status :: [{bIsConnected}]");
            if (!bIsConnected)
            {
                return Response.Error;
            }

            return Response.Success;
        }

        public static bool SendLocalMessageToAgent(TMAgentLocalMessage TMAgentLocalMessage)
        {
            if (ConnectToTechpluseClient() != Response.Success)
                return false;

            // The whole local message is serialized again, including its Object field that already
            // holds JSON text, so Object travels as an escaped string.
            return _techPulsePipeClient.SendMessage(JsonConvert.SerializeObject(TMAgentLocalMessage));
        }

        /// <summary>
        /// Sending event to Agent.
        /// </summary>
        /// <returns></returns>
        static Response SendMessage()
        {
            LOG.Info($"SendMessage(): Begin.");
            string message = "This is test message from HPTechPulseSampleClientApp.";

            // Needs _techPulsePipeClient to have been created by an earlier connect; a null client
            // throws here.
            bool _bState = _techPulsePipeClient.SendMessage(message);
            LOG.Info($"SendMessage(): End.");

            if (!_bState)
            {
                return Response.Error;
            }
            return Response.Success;
        }

        public static bool IsRunning()
        {
            // Like SendMessage, this needs a client created by an earlier connect.
            return _techPulsePipeClient.IsRunning();
        }

        public static bool SendEvent(PnPDeviceDataClass CaaS_event)
        {
            LOG.Info($"SendEvent(): Begin.");
            Event Event = new Event();
            Event.EventType = MTR_DeviceSlot.EVENT_TYPE_CaaS;
            // The device data goes in as JSON text, and the severity keeps its default "info".
            Event.payloadData = JsonConvert.SerializeObject(CaaS_event);
            Event.service_key = "com.hp/caasIncident/v1";
            string msg = Event.ToJson().ToString();
            LOG.Info(msg);
            // ToJson runs a second time for the send; with unchanged properties it gives the same
            // text that was logged above.
            bool _bState = _techPulsePipeClient.SendMessage(Event.ToJson());
            LOG.Warn($"Event payload sent to TM {msg} ");
            return _bState;
        }

    }
}
