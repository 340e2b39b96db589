using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using FSharp.Data;
using FSharp.Data.Runtime;
using FSharp.Data.Runtime.BaseTypes;
using FSharpx.Control;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using PhobosInterface;
using PhobosTelemetry;
using SydeVel;
using TorritixChannel;

namespace Communication
{
    /// <summary>
    /// The named pipe the client connects to: one client at a time; each message is one line of
    /// UTF-8 JSON. A connecting process must pass the trust check (elevated, and its executable
    /// signed by a certificate of the "PelviMex, Inc." machine store) before its messages are read.
    /// </summary>
    public static partial class NamedPipeServer
    {
        /// <summary>
        /// Serves clients on the pipe, one after the other, for as long as the pipe can be created;
        /// a client that fails the trust check is disconnected at once.
        /// </summary>
        public static T Start<T>(string pipeName, FSharpFunc<IJsonDocument, Unit> newPipeDataConnection, FSharpFunc<TelemetryHelper.TelemetryMsgs, Unit> telemetrySend,
            MessageHandler.MainState state, IPhobos phobos, TelemetryHelper.TelemetryAutoCancelAgent telemetry)
        {
            authenticateDpm();
            Logger.Log.Info("Named pipe server '{0}' started", pipeName);
            while (true)
            {
                using (var server = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                {
                    server.WaitForConnection();
                    Logger.Log.Info("Client connected to the named pipe");
                    FSharpResult<string, string> trust = isClientProcessTrusted(server, telemetrySend);
                    if (trust.IsError)
                    {
                        Logger.Log.Warn("Client refused: {0}", trust.ErrorValue);
                        telemetrySend.Invoke(TelemetryHelper.TelemetryMsgs.NewPushClientEvent(Tuple.Create("failure_client_trust", (FSharpOption<string>)null, FSharpOption<string>.Some(trust.ErrorValue))));
                        continue;
                    }
                    Logger.Log.Info(trust.ResultValue);
                    Guid client = Guid.NewGuid();
                    registerClient(telemetrySend, state, phobos, telemetry, client);
                    serveConnection(server, client, newPipeDataConnection, state);
                }
            }
        }

        /// <summary>
        /// Reads the registered client's messages until it disconnects or its callback answers
        /// Terminate; meanwhile the client is the one the handlers' messages are written to. A
        /// message carrying a SecurityGUID asks for the data connection (WebSocket) instead.
        /// </summary>
        internal static void serveConnection(Stream connection, Guid client, FSharpFunc<IJsonDocument, Unit> newPipeDataConnection, MessageHandler.MainState state)
        {
            var encoding = new UTF8Encoding(false);
            var writer = new StreamWriter(connection, encoding) { AutoFlush = true, NewLine = "\n" };
            var reader = new StreamReader(connection, encoding);
            state.torritixSender.Post(TorritixServerData.NewClientConnected(FSharpFunc<string, Unit>.FromConverter(text =>
            {
                lock (writer)
                {
                    writer.WriteLine(text);
                }
                return null;
            })));
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Trim().Length == 0)
                    {
                        continue;
                    }
                    Logger.LogTorritixJSONMessage.Info("Received: {0}", line);
                    IJsonDocument json;
                    try
                    {
                        json = JsonDocument.Create(JsonValue.Parse(line), "");
                    }
                    catch (Exception ex)
                    {
                        Logger.Log.Warn(ex, "The client sent a message that is not JSON");
                        continue;
                    }
                    if (JsonRuntime.TryGetPropertyUnpacked(json, "SecurityGUID") != null)
                    {
                        newPipeDataConnection.Invoke(json);
                        continue;
                    }
                    CallbackReturn result = state.torritixReceiver.PostAndReply(FSharpFunc<FSharpAsyncReplyChannel<CallbackReturn>, TorritixClientData>.FromConverter(
                        rc => TorritixClientData.NewReceivedMessage(Tuple.Create(client, json, rc))), null);
                    if (result == CallbackReturn.Terminate)
                    {
                        Logger.Log.Info("Closing the client connection");
                        break;
                    }
                }
            }
            catch (IOException ex)
            {
                Logger.Log.Info(ex, "The client connection was lost");
            }
            finally
            {
                state.torritixSender.Post(TorritixServerData.ClientDisconnectedMsg);
                // Waits until the messages sent so far (the last answer included) are written.
                state.torritixSender.PostAndReply(FSharpFunc<FSharpAsyncReplyChannel<bool>, TorritixServerData>.FromConverter(rc => TorritixServerData.NewClientConnectionStatus(rc)), null);
            }
        }
    }
}
