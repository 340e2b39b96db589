using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.WebSockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using FSharp.Data;
using FSharp.Data.Runtime.BaseTypes;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using PhobosInterface;
using PhobosTelemetry;
using SydeVel;
using TorritixChannel;

namespace Communication
{
    /// <summary>
    /// The data connection a client may ask for over the pipe: the service connects to the client's
    /// WebSocket server on this machine (wss://127.0.0.1:port/), accepting only the certificate the
    /// client named, sends the client's security guid first and then exchanges the same JSON
    /// messages as on the pipe (one text message each).
    /// </summary>
    public static class WebSocketClient
    {
        /// <summary>
        /// Nothing runs until the async starts. Errors are logged and sent to telemetry, not
        /// rethrown, so the async always completes.
        /// </summary>
        public static FSharpAsync<Unit> startWebSocket(MessageHandler.MainState state, string certificateFile, ushort port, Guid securityGuid, FSharpFunc<TelemetryHelper.TelemetryMsgs, Unit> telemetrySend)
        {
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_ =>
            {
                try
                {
                    // A missing or unreadable certificate file fails here and reaches the same
                    // catch.
                    run(state, new X509Certificate2(File.ReadAllBytes(certificateFile)), port, securityGuid, telemetrySend);
                }
                catch (Exception ex)
                {
                    Logger.Log.Error(ex, "The WebSocket data connection failed");
                    telemetrySend.Invoke(TelemetryHelper.TelemetryMsgs.NewPushExceptionDetails(Tuple.Create(ex, "The WebSocket data connection failed")));
                }
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }));
        }

        private static void run(MessageHandler.MainState state, X509Certificate2 expected, ushort port, Guid securityGuid, FSharpFunc<TelemetryHelper.TelemetryMsgs, Unit> telemetrySend)
        {
            var uri = new Uri("wss://127.0.0.1:" + port + "/");
            // Only the certificate the client named is accepted for this connection; other
            // connections made meanwhile keep the usual validation.
            RemoteCertificateValidationCallback previous = ServicePointManager.ServerCertificateValidationCallback;
            // The named certificate is accepted regardless of chain errors. Any other certificate
            // goes to the earlier callback, or without one must have no SSL errors.
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) =>
                certificate != null && new X509Certificate2(certificate).Thumbprint == expected.Thumbprint
                || (previous != null ? previous(sender, certificate, chain, errors) : errors == SslPolicyErrors.None);
            using (var socket = new ClientWebSocket())
            {
                try
                {
                    // Waiting keeps the handshake, and so the callback, before the finally
                    // restores the previous callback. A connect failure surfaces as an
                    // AggregateException.
                    socket.ConnectAsync(uri, CancellationToken.None).Wait();
                }
                finally
                {
                    ServicePointManager.ServerCertificateValidationCallback = previous;
                }
                Logger.Log.Info("WebSocket data connection open on port {0}", port);
                // The guid goes first, before any other message, in its default 36-character
                // hyphenated form.
                send(socket, securityGuid.ToString());
                FSharpOption<IPhobos> phobos = state.phobos.PostAndReply(FSharpFunc<FSharpAsyncReplyChannel<FSharpOption<IPhobos>>, MessageHandler.PhobosMsgs>.FromConverter(rc => MessageHandler.PhobosMsgs.NewGetPhobos(rc)), null);
                // Each connection gets a fresh client id.
                Guid client = Guid.NewGuid();
                // phobos must be Some; None throws here and ends the connection through the outer
                // catch.
                NamedPipeServer.registerClient(telemetrySend, state, phobos.Value, state.telemetry, client);
                // The socket is locked for every send from the server side, since ClientWebSocket
                // allows only one send at a time.
                state.torritixSender.Post(TorritixServerData.NewClientConnected(FSharpFunc<string, Unit>.FromConverter(text => { lock (socket) send(socket, text); return null; })));
                try
                {
                    string text;
                    // The loop ends on a close or on Terminate. The finally always reports the
                    // disconnect, also when a message fails to parse.
                    while ((text = receive(socket)) != null)
                    {
                        Logger.LogTorritixJSONMessage.Info("Received: {0}", text);
                        IJsonDocument json = JsonDocument.Create(JsonValue.Parse(text), "");
                        CallbackReturn result = state.torritixReceiver.PostAndReply(FSharpFunc<FSharpAsyncReplyChannel<CallbackReturn>, TorritixClientData>.FromConverter(
                            rc => TorritixClientData.NewReceivedMessage(Tuple.Create(client, json, rc))), null);
                        if (result == CallbackReturn.Terminate)
                        {
                            break;
                        }
                    }
                }
                finally
                {
                    state.torritixSender.Post(TorritixServerData.ClientDisconnectedMsg);
                }
            }
        }

        private static void send(ClientWebSocket socket, string text)
        {
            socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(text)), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
        }

        /// <summary>The next text message; null when the server closes.</summary>
        private static string receive(ClientWebSocket socket)
        {
            // Larger messages arrive in parts that are appended until EndOfMessage: a 20000-byte
            // message reads as 8192 + 8192 + 3616.
            var buffer = new byte[8192];
            using (var message = new MemoryStream())
            {
                while (true)
                {
                    WebSocketReceiveResult result = socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).Result;
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        return null;
                    }
                    message.Write(buffer, 0, result.Count);
                    if (result.EndOfMessage)
                    {
                        // The text is decoded only once the message is whole, so a UTF-8 character
                        // split across reads stays intact.
                        return Encoding.UTF8.GetString(message.ToArray());
                    }
                }
            }
        }
    }
}
