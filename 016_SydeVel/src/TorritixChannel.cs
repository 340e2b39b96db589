using System;
using FSharp.Data.Runtime.BaseTypes;
using FSharpx.Control;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

// The channel between the connected client and the message handlers: the sending side holds the
// writer of the connected client (TorritixServerData), the receiving side the callback that
// handles the client's messages (TorritixClientData).
namespace TorritixChannel
{
    /// <summary>What a message callback tells the connection: go on, it failed, or close the connection.</summary>
    public enum CallbackReturn
    {
        Success = 0,
        Failure = 1,
        Terminate = 2
    }

    [Serializable]
    public abstract class TorritixServerData
    {
        internal TorritixServerData(int tag) { Tag = tag; }
        /// <summary>0 ClientConnected, 1 ClientDisconnected, 2 SendMessage, 3 ClientConnectionStatus.</summary>
        public int Tag { get; }
        public static TorritixServerData NewClientConnected(FSharpFunc<string, Unit> item) => new ClientConnected(item);
        public static TorritixServerData ClientDisconnectedMsg { get; } = new ClientDisconnected();
        public static TorritixServerData NewSendMessage(IJsonDocument item) => new SendMessage(item);
        public static TorritixServerData NewClientConnectionStatus(FSharpAsyncReplyChannel<bool> item) => new ClientConnectionStatus(item);

        /// <summary>A client connected; Item writes one JSON text to it.</summary>
        public sealed class ClientConnected : TorritixServerData { internal ClientConnected(FSharpFunc<string, Unit> item) : base(0) { Item = item; } public FSharpFunc<string, Unit> Item { get; } }
        public sealed class ClientDisconnected : TorritixServerData { internal ClientDisconnected() : base(1) { } }
        public sealed class SendMessage : TorritixServerData { internal SendMessage(IJsonDocument item) : base(2) { Item = item; } public IJsonDocument Item { get; } }
        /// <summary>Replies whether a client is connected.</summary>
        public sealed class ClientConnectionStatus : TorritixServerData { internal ClientConnectionStatus(FSharpAsyncReplyChannel<bool> item) : base(3) { Item = item; } public FSharpAsyncReplyChannel<bool> Item { get; } }
    }

    [Serializable]
    public abstract class TorritixClientData
    {
        internal TorritixClientData(int tag) { Tag = tag; }
        /// <summary>0 RegisterTorritixReceiver, 1 ReceivedMessage.</summary>
        public int Tag { get; }
        public static TorritixClientData NewRegisterTorritixReceiver(Tuple<FSharpFunc<IJsonDocument, CallbackReturn>, Guid, AutoCancelAgent<SydeVel.SequenceNumber.CoreSeqMsg>> item) => new RegisterTorritixReceiver(item);
        public static TorritixClientData NewReceivedMessage(Tuple<Guid, IJsonDocument, FSharpAsyncReplyChannel<CallbackReturn>> item) => new ReceivedMessage(item);

        /// <summary>The message callback of the client with the given id, and its sequence agent.</summary>
        public sealed class RegisterTorritixReceiver : TorritixClientData
        {
            internal RegisterTorritixReceiver(Tuple<FSharpFunc<IJsonDocument, CallbackReturn>, Guid, AutoCancelAgent<SydeVel.SequenceNumber.CoreSeqMsg>> item) : base(0) { Item = item; }
            public Tuple<FSharpFunc<IJsonDocument, CallbackReturn>, Guid, AutoCancelAgent<SydeVel.SequenceNumber.CoreSeqMsg>> Item { get; }
        }

        /// <summary>A message from the client with the given id; the reply is what its callback returned.</summary>
        public sealed class ReceivedMessage : TorritixClientData
        {
            internal ReceivedMessage(Tuple<Guid, IJsonDocument, FSharpAsyncReplyChannel<CallbackReturn>> item) : base(1) { Item = item; }
            public Tuple<Guid, IJsonDocument, FSharpAsyncReplyChannel<CallbackReturn>> Item { get; }
        }
    }

    /// <summary>The two agents of the channel and the send function over them.</summary>
    public static class TorritixChannelAgents
    {
        /// <summary>
        /// The sending side: holds the connected client's writer; messages sent while no client is
        /// connected are logged and dropped.
        /// </summary>
        public static AutoCancelAgent<TorritixServerData> torritixSenderMBP()
        {
            return AutoCancelAgent<TorritixServerData>.Start(FSharpFunc<FSharpMailboxProcessor<TorritixServerData>, FSharpAsync<Unit>>.FromConverter(inbox => SenderLoop(inbox, null)));
        }

        private static FSharpAsync<Unit> SenderLoop(FSharpMailboxProcessor<TorritixServerData> inbox, FSharpFunc<string, Unit> writer)
        {
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(inbox.Receive(null), FSharpFunc<TorritixServerData, FSharpAsync<Unit>>.FromConverter(msg =>
            {
                switch (msg)
                {
                    case TorritixServerData.ClientConnected connected:
                        return SenderLoop(inbox, connected.Item);
                    case TorritixServerData.ClientDisconnected _:
                        return SenderLoop(inbox, null);
                    case TorritixServerData.ClientConnectionStatus status:
                        status.Item.Reply(writer != null);
                        break;
                    case TorritixServerData.SendMessage send:
                        string text = send.Item.JsonValue.ToString(FSharp.Data.JsonSaveOptions.DisableFormatting);
                        if (writer == null)
                        {
                            Logger.Log.Warn("No client connected, message not sent");
                            break;
                        }
                        try
                        {
                            Logger.LogTorritixJSONMessage.Info("Sent: {0}", text);
                            writer.Invoke(text);
                        }
                        catch (Exception ex)
                        {
                            Logger.Log.Error(ex, "Could not send the message to the client");
                        }
                        break;
                }
                return SenderLoop(inbox, writer);
            }));
        }

        /// <summary>
        /// The receiving side: hands each received message to the callback registered for its client
        /// and replies what the callback returned (Terminate when no callback is registered).
        /// </summary>
        public static AutoCancelAgent<TorritixClientData> torritixReceiverMBP()
        {
            return AutoCancelAgent<TorritixClientData>.Start(FSharpFunc<FSharpMailboxProcessor<TorritixClientData>, FSharpAsync<Unit>>.FromConverter(inbox => ReceiverLoop(inbox, null, Guid.Empty)));
        }

        private static FSharpAsync<Unit> ReceiverLoop(FSharpMailboxProcessor<TorritixClientData> inbox, FSharpFunc<IJsonDocument, CallbackReturn> callback, Guid client)
        {
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(inbox.Receive(null), FSharpFunc<TorritixClientData, FSharpAsync<Unit>>.FromConverter(msg =>
            {
                if (msg is TorritixClientData.RegisterTorritixReceiver register)
                {
                    Logger.Log.Info("Registered the receiver of client {0}", register.Item.Item2);
                    return ReceiverLoop(inbox, register.Item.Item1, register.Item.Item2);
                }
                var received = (TorritixClientData.ReceivedMessage)msg;
                CallbackReturn result;
                if (callback == null || received.Item.Item1 != client)
                {
                    Logger.Log.Warn("Message from client {0} has no registered receiver", received.Item.Item1);
                    result = CallbackReturn.Terminate;
                }
                else
                {
                    try
                    {
                        result = callback.Invoke(received.Item.Item2);
                    }
                    catch (Exception ex)
                    {
                        Logger.Log.Error(ex, "Message handling failed");
                        result = CallbackReturn.Failure;
                    }
                }
                received.Item.Item3.Reply(result);
                return ReceiverLoop(inbox, callback, client);
            }));
        }

        /// <summary>The function the handlers send with: each message goes to the sending side.</summary>
        public static FSharpFunc<IJsonDocument, Unit> sendingFunc(AutoCancelAgent<TorritixServerData> sender)
        {
            return FSharpFunc<IJsonDocument, Unit>.FromConverter(json =>
            {
                sender.Post(TorritixServerData.NewSendMessage(json));
                return null;
            });
        }
    }
}
