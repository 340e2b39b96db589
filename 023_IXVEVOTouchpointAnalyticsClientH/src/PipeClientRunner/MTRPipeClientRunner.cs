/*
 * Talks to a local named-pipe server with JSON requests and replies, and keeps the resulting
 * subscription state in static fields. ConnectMTRNamedPipe is the entry point. On a disconnected
 * pipe it opens a shared stream, sends Register then Subscribe, and hands a successful Subscribe
 * reply to PeripheralInfo. If that fails, it runs a one-shot sequence on a private stream. On an
 * already connected pipe it pings instead. MTRpipeClient, MTRWriter, _SubscribeResponse and
 * bIsMTRConnected are shared by the methods, so each request written through WriteToPipe must be
 * followed by its reply read through ReadFromPipe before the next request goes out.
 */
using IXVEVO.TouchpointAnalyticsClient.HPTechpulseClientLib.TechPulsePipeClient;
using IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Models.MTR;
using IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Properties;
using IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Utils;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Text;

namespace IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.PipeClientRunner
{
    internal static class MTRPipeClientRunner
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(MTRPipeClientRunner));
        #region Consts

        public static string ProtocolVersion = "1";
        #endregion

        public static TechPulsePipeClient __MTRPipeClient = null;
        /// <summary>
        /// Last parsed Subscribe or Ping reply. It is set by the two-argument
        /// SubscribeMTR_NamedPipe and by RefreshtheMTRConnection, and ConnectMTRNamedPipe reads it
        /// right after a fresh connect.
        /// </summary>
        public static MTR_SubscribeResponse _SubscribeResponse = null;
        public static readonly string MTRNamedPipeClientName = "OEM_ConfAgent";
        public static readonly string MTRNamedPipeServerName = "TeamsWindowsAgentPipe";
        public static readonly string MTRResponseSuccess = "Success";
        /// <summary>
        /// Summary of the last connect, subscribe or ping outcome, which RefreshtheMTRConnection
        /// returns. It is separate from MTRpipeClient.IsConnected, which is what IsRunning and
        /// ConnectMTRNamedPipe test.
        /// </summary>
        public static bool bIsMTRConnected = false;
        public static bool bIsZoomINICollect = false;

        /// <summary>
        /// Created when the type is initialized but never connected, so the first
        /// ConnectMTRNamedPipe call sees IsConnected false and takes the full connect path, which
        /// replaces this instance.
        /// </summary>
        public static NamedPipeClientStream MTRpipeClient =
                      new NamedPipeClientStream(".", MTRNamedPipeServerName, PipeDirection.InOut,
                      PipeOptions.WriteThrough | PipeOptions.Asynchronous);
        /// <summary>
        /// Must wrap the same stream as MTRpipeClient, because Ping and the no-argument request
        /// methods write through MTRWriter but read from MTRpipeClient.
        /// </summary>
        internal static StreamWriter MTRWriter = new StreamWriter(MTRpipeClient);

        /// <summary>
        /// StartConfigReader and StopConfigReader only forward to this timer.
        /// </summary>
        internal static ConnectionTimer confTimer = new ConnectionTimer();

        public static void StartConfigReader()
        {
            confTimer.StartMTRConfigTimer();
            return;
        }

        public static void StopConfigReader()
        {
            confTimer.StopMTRConfigTimer();
            return;
        }

        /// <summary>
        /// Connect to MTR via Named pipe
        /// </summary>
        /// <returns></returns>
        internal static Response ConnectMTRNamedPipe()
        {
            try
            {
                LOG.Info("ConnectToMTR : Connecting to  MTR named pipe");
                LOG.Info($"MTR namedpipe is connected..?? :: [{MTRpipeClient?.IsConnected ?? false}]");

                // Convert.ToBoolean on a null boxed bool gives false, so a null stream is handled
                // like a disconnected one and goes down the connect path.
                if (!Convert.ToBoolean(MTRpipeClient?.IsConnected))
                {
                    try
                    {
                        // Connect_to_MTRNamedPipe returns true only after Register and Subscribe
                        // both completed without throwing. It can block for up to 60 seconds
                        // waiting for the server.
                        if (!Connect_to_MTRNamedPipe())
                        {
                            LOG.Warn("Error during connecting to MTR using NamedPipe Connect_to_MTRNamedPipe. Try with POC flow.");

                            // The fallback uses its own stream with a 2-second timeout and returns
                            // the parsed Subscribe reply or null. Here the result is only tested
                            // for null, so its status is not checked, _SubscribeResponse is not
                            // updated and bIsMTRConnected is not set to true on this Success path.
                            if (ConnectPOCStyle() == null)
                            {
                                LOG.Error($"Error during connecting to MTR using NamedPipe with POC way. \nReading all PNP entities.");
                                bIsMTRConnected = false;
                                return Response.Error;
                            }
                            return Response.Success;
                        }

                        // _SubscribeResponse was filled by the two-argument SubscribeMTR_NamedPipe
                        // during the connect. Only the exact, case-sensitive text "Success" counts
                        // as a good status.
                        if (_SubscribeResponse.response.Responsestatus == MTRResponseSuccess)
                        {
                            bIsMTRConnected = true;
                            PeripheralInfo.SetPeripheralBaseline(_SubscribeResponse);
                        }
                        else
                        {
                            bIsMTRConnected = false;
                            LOG.Error($"Error during connecting to MTR using NamedPipe. Return Value:" + _SubscribeResponse.response.Responsestatus + " \nReading all PNP entities.");
                            return Response.Error;
                        }
                    }
                    catch (System.Exception ex)
                    {
                        LOG.Error($"Exception Error during connecting to MTR using NamedPipe. Exception :" + ex.Message + " \nReading all PNP entities.");
                        bIsMTRConnected = false;
                        return Response.Error;
                    }
                }
                else
                {
                    // An already connected stream is not registered again; a Ping on it refreshes
                    // _SubscribeResponse and the baseline instead.
                    if (RefreshtheMTRConnection())
                    {
                        LOG.Info($"RefreshtheMTRConnection.");
                        bIsMTRConnected = true;
                        return Response.Success;
                    }
                    else
                    {
                        LOG.Error($"Error during RefreshtheMTRConnection. Hence reading all PNP entities.");
                        bIsMTRConnected = false;
                        return Response.Error;
                    }
                }
            }
            catch (System.Exception ex)
            {
                LOG.Error($"Error during connecting to MTR using NamedPipe. Error Message: {ex.Message}{ex.StackTrace}{ex.InnerException}");
                return Response.Error;
            }
            // Reached after a fresh connect whose Subscribe status was Success.
            return Response.Success;
        }

        /// <summary>
        /// Ping MTR and refresh the peripheral baseline from its response.
        /// </summary>
        /// <returns></returns>
        public static bool RefreshtheMTRConnection()
        {
            try
            {
                // PingtoMTR_NamedPipe may return its built-in fallback text instead of a server
                // reply, and that text is parsed here like any other reply.
                _SubscribeResponse = JsonConvert.DeserializeObject<MTR_SubscribeResponse>(PingtoMTR_NamedPipe()); 
                 // If the text parses to null or has no response object, this member access throws
                 // and the catch makes the method return false.
                 if (_SubscribeResponse.response.Responsestatus == MTRResponseSuccess)
                 {
                     bIsMTRConnected = true;
                     PeripheralInfo.SetPeripheralBaseline(_SubscribeResponse);
                 }
                 else
                 {
                     bIsMTRConnected = false;
                     LOG.Error("Failure during ping to MTR using NamedPipe. Return Value:" + _SubscribeResponse.response.Responsestatus + " \n Reading all PNP entities.");
                 }
            }
            catch (System.Exception ex)
            {
                // If deserialization failed, _SubscribeResponse can be null or stale here.
                LOG.Error($"Exception Error during ping to MTR using NamedPipe. Return Value:" + _SubscribeResponse?.response?.Responsestatus + " \n values collecting from MTR_Connection Failure Fallback Settings");
                bIsMTRConnected = false;
            }
            return bIsMTRConnected;
        }

        /// <summary>
        /// Ceate connection to MTR via NAmedPipe.
        /// </summary>
        /// <returns></returns>
        public static Response GenerateMTRConnectionForEvent()
        {
            LOG.Info($"GenerateConnectionForEvent:  Begin()");

            //Create MTR connection.
            try
            {
                // The connect outcome is recorded only in bIsMTRConnected. The returned value
                // reports only whether ConnectMTRNamedPipe threw.
                if (ConnectMTRNamedPipe() == Response.Success)
                {
                    bIsMTRConnected = true;
                }
                else
                {
                    bIsMTRConnected = false;
                }
            }
            catch (Exception ex)
            {
                bIsMTRConnected = false;
                return Response.Error;
            }

            return Response.Success;
        }

        /// <summary>
        /// Connceting to MTR Named pipe, calls Registeration, Susbscribe Service.
        /// </summary>
        /// <returns></returns>
        static bool Connect_to_MTRNamedPipe()
        {
            try
            {
                // The stream is kept open after connecting: it is the shared pipe that IsRunning,
                // Ping and Refresh use later.
                MTRpipeClient = new NamedPipeClientStream(".", MTRNamedPipeServerName, PipeDirection.InOut, PipeOptions.WriteThrough | PipeOptions.Asynchronous);
                {
                    LOG.Warn("Connect_to_MTRNamedPipe MTR Named pipe - Attempting to connect to pipe... ");
                    // On Ctrl+C or Ctrl+Break the handler disposes whatever stream the static
                    // MTRpipeClient holds at that moment, since the lambda reads the field rather
                    // than this local instance.
                    Console.CancelKeyPress += (object e, ConsoleCancelEventArgs n) =>
                    {
                        if (MTRpipeClient.IsConnected) { MTRpipeClient.Dispose(); }
                        LOG.Info("Existing Name pipe closed. Connecting newly.");
                    };

                    //Connect
                    LOG.Info("Connect_to_MTRNamedPipe connecting now... ");
                    // Blocks this thread for up to 60 seconds and throws TimeoutException if no
                    // server accepts; the catch below turns that into false.
                    MTRpipeClient.Connect(60000);
                    LOG.Info("Connect_to_MTRNamedPipe connecting try done... ");

                    if (MTRpipeClient.IsConnected)
                    {
                        LOG.Warn("\nConnect_to_MTRNamedPipeConnected - transmission mode set...[Connect_to_MTRNamedPipe]");
                        // Message mode lets ReadFromPipe read up to the end of a server message.
                        SetMessageReadMode(MTRpipeClient);
                        bIsMTRConnected = true;

                        // A fresh writer over the new stream. Without it, MTRWriter would still
                        // point at the stream created when the type was initialized.
                        MTRWriter = new StreamWriter(MTRpipeClient);
                        LOG.Info("Connection successful register the device with MTR now.");
                        //regiser with MTR namedpipe.
                        RegisterMTR_NamedPipe(MTRpipeClient, MTRWriter);

                        //subscribe with MTR namedpipe.
                        SubscribeMTR_NamedPipe(MTRpipeClient, MTRWriter);
                    }
                    else
                    {
                        LOG.Warn("Connect_to_MTRNamedPipe connection failed... ");
                        return false;
                    }
                    return true;
                }
            }
            catch (System.Exception ex)
            {
                LOG.Warn("Exception while connectiong to MTR {}.");
                bIsMTRConnected = false;
                 return false;
            }
        }

        /// <summary>
        /// Registering Teams device to MTR
        /// </summary>
        /// <param name="pipeClient"></param>
        /// <param name="wr"></param>
        static void RegisterMTR_NamedPipe(NamedPipeClientStream pipeClient, StreamWriter wr)
        {
            // The Register reply is only logged. Its content does not decide whether the connect
            // goes on to Subscribe.
            LOG.Info($"Register() RegisterMTR_NamedPipe: Begin.");
            // Register is sent before Subscribe on the same connection. Every request in this
            // class carries the same id value.
            string _RegisterMTRMessageJsonAsString = "{\"id\":\"84372699373731\",\"request\": \"Register\",\"parameters\": {\"name\": \"OEM_ConfAgent\",\"version\": 0}}";

            //Request MTR
            WriteToPipe(pipeClient, wr, _RegisterMTRMessageJsonAsString);

            //Response Read From MTR
            string RegisterResponse = ReadFromPipe(pipeClient);
            LOG.Warn($"RegisterMTR_NamedPipe MTR named pipe Register  " + RegisterResponse + " ");
        }

        /// <summary>
        /// Fetch Peripharal Ingest device configuration and the subscribe object holds the MTR configuration details of the enrolled device.
        /// </summary>
        /// <param name="pipeClient"></param>
        /// <param name="wr"></param>
        static void SubscribeMTR_NamedPipe(NamedPipeClientStream pipeClient, StreamWriter wr)
        {
            LOG.Info($"Register() RegisterMTR_NamedPipe: Begin.");
            string _SubscribeMTRMessageJsonAsString = "{\"id\":\"84372699373731\",\"request\": \"Subscribe\"}";

            //Request MTR
            WriteToPipe(pipeClient, wr, _SubscribeMTRMessageJsonAsString);

            //Response Read From MTR
            string SubscribeResponse = ReadFromPipe(pipeClient);
            LOG.Warn($"SubscribeMTR_NamedPipe MTR named pipe Register  " + SubscribeResponse + " ");
            // This fills the shared _SubscribeResponse that ConnectMTRNamedPipe inspects next. An
            // empty reply deserializes to null, so the status check below throws and
            // Connect_to_MTRNamedPipe returns false.
            _SubscribeResponse = JsonConvert.DeserializeObject<MTR_SubscribeResponse>(SubscribeResponse);
            if (_SubscribeResponse.response.Responsestatus == MTRResponseSuccess)
            {
                bIsMTRConnected = true;
                PeripheralInfo.SetPeripheralBaseline(_SubscribeResponse);
            }
        }

        /// <summary>
        /// Logs the given text and always returns true.
        /// </summary>
        public static bool ReceivedMessageFromMTRPipe(string arg)
        {
            string Message = arg;
            LOG.Warn($"ReceivedMessageFromMTRPipe  :" + Message);
            return true;
        }
        
        /// <summary>
        /// Check If MTR Named pipe is Running.
        /// </summary>
        /// <returns></returns>
        public static bool IsRunning()
        {
            try {
                // Only the stream's connection state is checked and no request is sent, so a
                // server that stopped answering but left the pipe open still counts as running.
                if (MTRpipeClient.IsConnected)
                {
                    return true;
                }
            }
            catch(Exception ex)
            {
                LOG.Warn($"Error Exception while check of MTRpipeClient.IsConnected. Error Message: " + ex.ToString ()+"");
            }
            return false;
        }

        /// <summary>
        /// Connceting to MTR Named pipe, calls Registeration, UnsubscribeSubscribe Service.
        /// POC style.
        /// </summary>
        /// <returns></returns>
        static MTR_SubscribeResponse ConnectPOCStyle()
        {
            // Stays null unless the Subscribe reply parses. Once set, it is returned even if a
            // later step throws.
            MTR_SubscribeResponse SubscribeResponse = null;
            string MTR_subscribe = "";
            try
            {
                // A private stream that is closed at the end of this block. Nothing done on it
                // touches MTRpipeClient, MTRWriter or _SubscribeResponse.
                using (NamedPipeClientStream pipeClient = new NamedPipeClientStream(".", MTRNamedPipeServerName, PipeDirection.InOut, PipeOptions.WriteThrough | PipeOptions.Asynchronous))
                {
                    LOG.Warn(" POC MTR Named pipe POC style- Attempting to connect to pipe... ");
                    Console.CancelKeyPress += (object e, ConsoleCancelEventArgs n) =>
                    {
                        if (pipeClient.IsConnected) { pipeClient.Dispose(); }
                        LOG.Info(" POC Name pipe closed, if aleady open");
                    };

                    //Connect
                    pipeClient.Connect(2000);

                    if (pipeClient.IsConnected)
                    {
                        LOG.Warn(" POC Connected - transmission mode set...");
                        SetMessageReadMode(pipeClient);
                    }
                    else
                    {
                        LOG.Warn(" POC Connection failed");
                        return null;
                    }

                    LOG.Info(" POC  Connected to pipe.");
                    LOG.Info($"There are currently {pipeClient.NumberOfServerInstances} pipe server instances open.");

                    // The four requests are sent in order on one connection: Register,
                    // GetDeviceId, Subscribe, then Unsubscribe. Each write is followed by one read
                    // of its reply.
                    string registerRequestString = "{\"id\":\"84372699373731\",\"request\": \"Register\",\"parameters\": {\"name\": \"OEM_ConfAgent\",\"version\": 0}}";
                    string getdeviceIDString = "{\"id\":\"84372699373731\",\"request\": \"GetDeviceId\"}";
                    string subscribeRequestString = "{\"id\":\"84372699373731\",\"request\": \"Subscribe\"}";
                    string unsubscribeRequestString = "{\"id\":\"84372699373731\",\"request\": \"Unsubscribe\"}";

                    StreamWriter wr = new StreamWriter(pipeClient);

                    //Step 0 read from pipe
                    {
                        LOG.Info($" POC Reading from pipe");
                    }
                    /// 1.send Registration request and read the respone
                    //Send Register Request MTR

                    WriteToPipe(pipeClient, wr, registerRequestString);
                    //Response Read From MTR
                    string RegisterResponse = ReadFromPipe(pipeClient);
                    LOG.Info($" POC Connection registerResponse = " + RegisterResponse);

                    /// 2.send GetDeviceId request and read the respone
                    //Send getdeviceIDString Request MTR
                    WriteToPipe(pipeClient, wr, getdeviceIDString);
                    //Response Read From MTR
                    string getdeviceIDString_Response = ReadFromPipe(pipeClient);
                    LOG.Info($" POC Connection MTR_DeviceID = " + getdeviceIDString_Response);

                    /// 3.send Subscribe request and read the respone
                    //Send subscribeRequest Request MTR
                    WriteToPipe(pipeClient, wr, subscribeRequestString);
                    //Response Read From MTR
                    MTR_subscribe = ReadFromPipe(pipeClient);
                    LOG.Info($" POC Connection MTR_subscribe = " + MTR_subscribe);
                    // If the reply is empty, DeserializeObject returns null and the ToString on
                    // the next line throws, so the method returns null.
                    SubscribeResponse = JsonConvert.DeserializeObject<MTR_SubscribeResponse>(MTR_subscribe);
                    LOG.Info($" POC Connection MTR_subscribe filled object in string = " + SubscribeResponse.ToString());

                    /// 4 - Unsubscribe:
                    /// Send M1Server an Unsubscribe message.
                    WriteToPipe(pipeClient, wr, unsubscribeRequestString);
                    //Response Read From MTR
                    string _MTR_ResponseUnsubscribe = ReadFromPipe(pipeClient);
                    LOG.Info($" POC Connection MTR_ResponseUnsubscribe = " + _MTR_ResponseUnsubscribe);

                    pipeClient.Dispose();
                    LOG.Info("Name pipe closed");
                }
            }
            catch (System.Exception ex)
            {
                LOG.Warn($"Error using NamedPipe. call again default Error Message: {ex.Message}{ex.StackTrace}{ex.InnerException}");
                bIsMTRConnected = false;
            }
            LOG.Info($" POC Connection " + MTR_subscribe);
            return SubscribeResponse;
        }

        /// <summary>
        /// Registering Teams device to MTR
        /// </summary>
        static string RegisterMTR_NamedPipe()
        {
            // Works on the shared stream and writer. Write and read failures are caught
            // separately, so a failed write still attempts a read, and an empty string is returned
            // if the read fails.
            string RegisterResponse = "";
            string RegisterMTRMessageJsonAsString = "";
            try
            {
                LOG.Info($"Register(): Begin.");
                RegisterMTRMessageJsonAsString = "{\"id\":\"84372699373731\",\"request\": \"Register\",\"parameters\": {\"name\": \"OEM_ConfAgent\",\"version\": 0}}";
                LOG.Info($"RegisterMessage: " + RegisterMTRMessageJsonAsString + ".");
                //Request MTR
                if (MTRpipeClient == null)
                {
                    LOG.Info($"MTRpipeClient is null.");
                }
                if (MTRpipeClient == null)
                {
                    LOG.Info($"MTRpipeClient is null.");
                }
                WriteToPipe(MTRpipeClient, MTRWriter, RegisterMTRMessageJsonAsString);
            }
            catch (System.Exception ec)
            {
                LOG.Warn($"Exception while Write Register ToPipe RegisterMTR_NamedPipe: " + ec.Message);
                bIsMTRConnected = false;
            }
            //Response Read From MTR
            try
            {
                RegisterResponse = ReadFromPipe(MTRpipeClient);
                LOG.Warn($"MTR named pipe Register  " + RegisterResponse + " ");
            }
            catch (System.Exception ex)
            {
                LOG.Info($"Exception while read Register ToPipe RegisterMTR_NamedPipe: " + ex.Message);
                bIsMTRConnected = false;
            }
            return RegisterResponse;
        }

        /// <summary>
        /// Ping to MTR, keep up Teams connection from going to "Connection Failure", to MTR.
        /// </summary>
        static string PingtoMTR_NamedPipe()
        {
            LOG.Info($"Ping(): Begin.");
            string dataJsonAsString = "";
            try
            {
                string PingMTRMessageJsonAsString = "{\"id\":\"84372699373731\",\"request\": \"Ping\"}";
                // Used as the reply text when the write or the read throws. It goes through the
                // same splice below as a real reply.
                string DefaultPingMTRMessageJsonAsString = "{\"id\":\"84372699373731\",\"response\":{\"status\":\"Success\",\"data\":null}}entState\":{\"status\":{\"exchangeSignedIn\":false,\"sfbSignedIn\":false,\"teamsSignedIn\":false,\"appState\":\"Idle\",\"teamsVersionState\":\"Uninitialized\",\"teamsRing\":\"general\"},\"settings\":{\"teamsMeetingsEnabled\":true,\"isTeamsDefaultClient\":true,\"webexMeetingsEnabled\":false,\"zoomMeetingsEnabled\":false,\"useThirdPartyMeetingGuestInfo\":false,\"thirdPartyMeetingGuestName\":\"\",\"thirdPartyMeetingEmail\":\"\",\"modernAuthExchangeEnabled\":false,\"audioCaptureCommunicationsDevice\":\"Microphone (IXVEVO Bang & Olufsen Audio Module)\",\"audioRenderCommunicationsDevice\":\"Headset (IXVEVO Elite Slice HD Audio)\",\"audioRenderDefaultDevice\":\"Speakers (IXVEVO Bang & Olufsen Audio Module)\",\"audioRenderCommunicationDeviceVolume\":50,\"audioRenderDefaultDeviceVolume\":50,\"autoScreenShare\":true,\"autoExitMeetingEnabled\":true,\"hideMeetingNames\":false,\"bluetoothAdvertisementEnabled\":true,\"noOfFrontOfRoomDisplays\":1,\"displayOrder\":0,\"duplicateIngestDefault\":true,\"contentCameraId\":\"\",\"contentCameraEnhancementEnabled\":true,\"contentCameraInverted\":false,\"allowSendLogs\":false,\"theme\":\"Purple Paradise\",\"byomAutoAcceptEnabled\":true,\"disableTacCommunication\":false,\"coordinatedMeetings\":{\"default\":false,\"trustedAccounts\":[\"\"],\"settings\":{\"audio\":{\"default\":false,\"enabled\":false},\"video\":{\"default\":false,\"enabled\":false},\"whiteboard\":{\"default\":false,\"enabled\":false}}},\"disableTeamsAudioSharing\":false,\"cortanaDeviceSettingEnabled\":false,\"cortanaWakeWordSettingEnabled\":false,\"disableSafelinkSupport\":false,\"enableSfbSignInError\":false,\"disableExchangeRoomInformation\":false},\"systemInfo\":{\"deviceId\":\"b5fa1595a3fa35d72e90466762a50061fec7e6111d4eeaac7d7c84830ac33b49\",\"appVersion\":\"4.8.19.0\",\"cpuModel\":\"Intel(R) Core(TM) i5-7500T CPU @ 2.70GHz\"},\"devices\":{\"connectedCameras\":[],\"ingestHidDevice\":\"vid_03f0&pid_0e67\",\"displayCount\":1,\"defaultCommunicationMicrophone\":null,\"defaultCommunicationSpeaker\":null,\"defaultSpeaker\":null,\"roomCamera\":null,\"contentCamera\":null,\"connectedMicrophones\":[],\"connectedSpeakers\":[]}}}}}";
                //Request MTR
                try
                {
                    WriteToPipe(MTRpipeClient, MTRWriter, PingMTRMessageJsonAsString);
                }
                catch (System.Exception e1)
                {
                    LOG.Warn($"Exception while ping WriteToPipe PingtoMTR_NamedPipe: " + e1.Message);
                    // Even after a failed write, the read below still runs and replaces this text
                    // if it succeeds.
                    dataJsonAsString = DefaultPingMTRMessageJsonAsString;
                }
                //Response Read From MTR
                try
                {
                    dataJsonAsString = ReadFromPipe(MTRpipeClient);
                }
                catch (System.Exception e2)
                {
                    LOG.Warn($"Exception while ping ReadFromPipe PingtoMTR_NamedPipe: " + e2.Message);
                    dataJsonAsString = DefaultPingMTRMessageJsonAsString;
                }
                string pinggdata1 = ":{\"currentState\":";
                // Keeps characters 0–59, puts the 17 characters of pinggdata1 in place of
                // characters 60–76, and keeps everything from 77 on. For a 200-character reply the
                // result is 60 + 17 + 123 = 200 characters, so the length is unchanged. Text
                // shorter than 77 characters makes Substring throw; the empty catch then returns
                // the text unspliced.
                dataJsonAsString = dataJsonAsString.Substring(0,60) + pinggdata1 + dataJsonAsString.Substring(77, dataJsonAsString.Length - 77);
                LOG.Info($"MTR named pipe Ping  " + dataJsonAsString + " ");
            }
            catch(System.Exception ex)
            { 
            }
            return dataJsonAsString;
        }

        /// <summary>
        /// Unlike the two-argument overload, this returns the raw reply and leaves
        /// _SubscribeResponse and the baseline unchanged. Write and read exceptions propagate to
        /// the caller.
        /// </summary>
        static string SubscribeMTR_NamedPipe()
        {
            LOG.Info($"SubscribeMTR_NamedPipe(): Begin.");
            string SubscribeMTRMessageJsonAsString = "{\"id\":\"84372699373731\",\"request\": \"Subscribe\"}";

            //Request MTR
            WriteToPipe(MTRpipeClient, MTRWriter, SubscribeMTRMessageJsonAsString);

            //Response Read From MTR
            string SubscribeResponse = ReadFromPipe(MTRpipeClient);
            LOG.Info($"MTR named pipe Subscribe  " + SubscribeResponse + " ");
            return SubscribeResponse;
        }

        /// <summary>
        /// Sends Unsubscribe on the shared stream and writer, with no catch, so pipe errors reach
        /// the caller.
        /// </summary>
        static string UnSubscribeMTR_NamedPipe()
        {
            LOG.Info($"UnSubscribeMTR_NamedPipe(): Begin.");
            string UnSubscribeMTRMessageJsonAsString = "{\"id\":\"84372699373731\",\"request\": \"Unsubscribe\"}";

            //Request MTR
            WriteToPipe(MTRpipeClient, MTRWriter, UnSubscribeMTRMessageJsonAsString);

            //Response Read From MTR
            string UnSubscribeResponse = ReadFromPipe(MTRpipeClient);
            LOG.Info($"MTR named pipe UnSubscribeMTR_NamedPipe  " + UnSubscribeResponse + " ");
            return UnSubscribeResponse;
        }

        /// <summary>
        /// The caller-supplied writer must wrap the same stream that is passed in, because the
        /// reply is read from pipeClient.
        /// </summary>
        static string UnSubscribeMTR_NamedPipe(NamedPipeClientStream pipeClient, StreamWriter wr)
        {
            LOG.Info($"MTR UnSubscribe(): Begin.");
            string UnSubscribeMTRMessageJsonAsString = "{\"id\":\"84372699373731\",\"request\": \"Unsubscribe\"}";

            //Request MTR
            WriteToPipe(pipeClient, wr, UnSubscribeMTRMessageJsonAsString);

            //Response Read From MTR
            string UnSubscribeResponse = ReadFromPipe(pipeClient);
            LOG.Info($"MTR named pipe UnSubscribe  " + UnSubscribeResponse + " ");
            return UnSubscribeResponse;
        }

        /// <summary>
        /// Pipes of systems without message mode (Unix) stay in byte mode; their replies end at a
        /// line end.
        /// </summary>
        static void SetMessageReadMode(NamedPipeClientStream pipeClient)
        {
            try
            {
                // ReadMode can only be set on a connected pipe; both connect paths call this only
                // after IsConnected is true.
                pipeClient.ReadMode = PipeTransmissionMode.Message;
            }
            catch (PlatformNotSupportedException)
            {
                LOG.Info("Message mode is not supported here; replies are read up to a line end.");
            }
        }

        /// <summary>
        /// WriteLine adds a newline after the JSON; Flush and then WaitForPipeDrain (where the
        /// system has it) block until the server has read the bytes.
        /// </summary>
        static void WriteToPipe(NamedPipeClientStream pipeClient, StreamWriter writer, string message)
        {
            LOG.Info("Sending message: " + message);
            writer.WriteLine(message);
            writer.Flush();
            try
            {
                // A system without WaitForPipeDrain throws PlatformNotSupportedException here,
                // which is ignored so the write still counts as done.
                pipeClient.WaitForPipeDrain();
            }
            catch (PlatformNotSupportedException)
            {
            }
        }

        /// <summary>
        /// Reads one whole reply in 2048-byte chunks: to the end of the message in message mode,
        /// else to the line end the server puts after it. The reply is UTF-8, as the requests are.
        /// </summary>
        static string ReadFromPipe(NamedPipeClientStream pipeClient)
        {
            string responseJson = "";
            var buffer = new byte[2048];
            // Chunks are collected as bytes and decoded once at the end, so a multi-byte UTF-8
            // character split across two chunks is still decoded correctly.
            using (var reply = new MemoryStream())
            {
                int read;
                // Read returns 0 when the server closes its end, which also ends the loop with
                // whatever bytes have arrived.
                while ((read = pipeClient.Read(buffer, 0, buffer.Length)) > 0)
                {
                    reply.Write(buffer, 0, read);
                    // In message mode, a 3000-byte reply arrives as 2048 bytes with
                    // IsMessageComplete false, then 952 bytes with it true, and the loop stops. In
                    // byte mode only the last byte of each chunk is tested, so a newline in the
                    // middle of a chunk does not end the read.
                    if (pipeClient.ReadMode == PipeTransmissionMode.Message ? pipeClient.IsMessageComplete : buffer[read - 1] == '\n')
                        break;
                }
                // Trim removes NUL, CR and LF from both ends, dropping the line end used for
                // framing; a reply with no bytes comes back as an empty string.
                responseJson = System.Text.Encoding.UTF8.GetString(reply.ToArray()).Trim('\0', '\r', '\n');
            }
            LOG.Info("MTR Received from server: " + responseJson);
            return responseJson; 
        }

    }
}
