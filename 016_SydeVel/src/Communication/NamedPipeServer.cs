/*
 * Decides whether a process connecting over a named pipe may be trusted, and registers
 * authenticated clients for message handling. isClientProcessTrusted runs an integrity check on
 * the pipe first. It then takes the client's executable path from the pipe and passes it to
 * verifySignature. That check accepts the file only if one of its Authenticode certificates builds
 * a chain as of its own time and also appears in the local machine store named by
 * g_certStoreLocation. Failures come back as Error results carrying a reason string, not as
 * exceptions. authenticateDpm holds an outbound pipe open in the background, and registerClient
 * waits on an authentication query before it hooks a message callback into the receiver.
 */
using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using TorritixChannel;
using SydeVel;
using FSharp.Data.Runtime.BaseTypes;
using PhobosTelemetry;
using PhobosInterface;
using Common.Utilities.FileValidation;


namespace Communication
{
    /// <summary>
    /// Named pipe server for authentication portion of the DM
    /// </summary>
    public static partial class NamedPipeServer {

        /// <summary>
        /// verifySignature uses this value as the store name both when it lists the store's
        /// certificates and when it searches the store for a signer.
        /// </summary>
        public const string g_certStoreLocation = "PelviMex, Inc."; // note this string is embedded in all products so if it changes it would require republishing!

        /// <summary>
        /// A single instance is created when the class loads and is returned by the maybe property.
        /// </summary>
        private static readonly FSharpx.Option.MaybeBuilder maybeBuilder = new FSharpx.Option.MaybeBuilder();

        /// <summary>
        /// A single instance is created when the class loads and is returned by the result
        /// property, which isClientProcessTrusted uses to chain its steps.
        /// </summary>
        private static readonly ResultBuilder.Builder resultBuilder = new ResultBuilder.Builder();

        public static FSharpx.Option.MaybeBuilder maybe {
            get { return maybeBuilder; }
        }

        /// <summary>
        /// Returns Some with the process ID of the client on the other end of the pipe. It returns
        /// None if the kernel call reports failure or if anything throws, and logs both cases only
        /// at debug level.
        /// </summary>
        internal static FSharpOption<UInt32> getClientProcessIdFromNamedPipe(NamedPipeServerStream pipeServer)
        {
            try
            {
                // DangerousGetHandle gives the raw handle without adding a reference, so it is
                // only good while pipeServer stays open.
                var pipeHandle = pipeServer.SafePipeHandle.DangerousGetHandle();
                // Zero is only the starting value; the kernel call fills it in through the ref
                // parameter.
                UInt32 clientProcessId = 0;
                if (InteropWithKernel32.GetNamedPipeClientProcessId(pipeHandle, ref clientProcessId))
                {
                    return FSharpOption<UInt32>.Some(clientProcessId);
                }
                else
                {
                    Logger.Log.Debug("Failed to get client process ID");
                    return FSharpOption<UInt32>.None;
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Debug(ex);
                return FSharpOption<UInt32>.None;
            }
        }

        /// <summary>
        /// Only the certificate's serial number is logged; the DateTime paired with it is ignored
        /// here.
        /// </summary>
        internal static void printCertInformationAM(
            KeyValuePair<X509Certificate2, DateTime> cert)
        {
            Logger.Log.Debug("Certificate on file has serial '{0}'", cert.Key.SerialNumber);
            return;
        }

        /// <summary>
        /// Verify the authenticode signature of the given file is from a trusted signer
        /// </summary>
        /// <param name="file">The given file path</param>
        /// <param name="telemetrySend">Send function for telemetry messages</param>
        internal static bool verifySignature(String file, FSharpFunc<TelemetryHelper.TelemetryMsgs, Unit> telemetrySend)
        {
            Logger.Log.Trace("verifySignature");
#pragma warning disable 168
            try
            {
                // Verify the signature
                var arrayConvertCertsLog = WinTrust.LoadCertificates(file).ToArray();
                if (arrayConvertCertsLog == null)
                {
                    throw new ArgumentNullException("array");
                }

                // Every certificate found on the file is logged before any of them is checked.
                for (int i = 0; i < arrayConvertCertsLog.Length; i++)
                {
                    printCertInformationAM(arrayConvertCertsLog[i]);
                }
                // Decides the result for one certificate and its time. The chain must build, and
                // then the same certificate must be present in the store. A chain that builds is
                // not enough on its own.
                var checkDateFunction = FuncConvert.FromFunc<Tuple<X509Certificate2, DateTime>, bool>((certTuple) =>
                {
                    var cert = certTuple.Item1;
                    var certTime = certTuple.Item2;
                    var chain = X509Chain.Create();
                    // Revocation is never checked, and a certificate outside its validity period
                    // still passes. Building the chain as of certTime means a signature made while
                    // the certificate was valid keeps verifying after it expires.
                    chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                    chain.ChainPolicy.VerificationFlags = X509VerificationFlags.IgnoreNotTimeValid;
                    chain.ChainPolicy.UrlRetrievalTimeout = TimeSpan.FromMinutes(1);
                    chain.ChainPolicy.VerificationTime = certTime;
                    var certificateWasFoundInChain = chain.Build(cert);
                    // The store is loaded on every call only so its contents can be logged. The
                    // store check that decides the result happens separately below.
                    var certsInStore = ContentValidationUtility.LoadCertificatesFromStore(g_certStoreLocation, StoreLocation.LocalMachine, Logger.Log);
                    Logger.Log.Info("Loading certificates from store '{0}'", g_certStoreLocation);
                    Logger.Log.Info("Found {0} from store '{1}'", certsInStore.Count, g_certStoreLocation);
                    if (certsInStore.Count > 0)
                    {
                        SeqModule.Iterate(FuncConvert.FromAction<X509Certificate2>(c =>
                        {
                            Logger.Log.Info("Certificate found, subject: {0}, serial: {1}", c.Subject, c.SerialNumber);
                        }), certsInStore);
                    }
                    else
                    {
                        Logger.Log.Debug("The local machine 'PelviMex, Inc.' certificate store has no certificates in it!");
                    }
                    if (certificateWasFoundInChain)
                    {
                        Logger.Log.Debug("Certificate chain is trusted, looking for certificate '{0}' in PelviMex, Inc. store", cert.SerialNumber);
                        // The result is whatever the store lookup returns, so a certificate with a
                        // trusted chain is still rejected if it is missing from this store.
                        var certificateWasFoundInStore = ContentValidationUtility.FindCertificateInStore(g_certStoreLocation, StoreLocation.LocalMachine, cert, Logger.Log);
                        return certificateWasFoundInStore;
                    }
                    else
                    {
                        Logger.Log.Debug("Certificate chain is not trusted");
                        return false;
                    }
                });
                // Exists stops at the first pair that passes. For example, if the first
                // certificate's chain fails and the second builds and is in the store, the result
                // is true. If the file has no certificates, the result is false.
                var signatureVerified = ArrayModule.Exists(checkDateFunction, arrayConvertCertsLog.Select(_arg2 => new Tuple<X509Certificate2, DateTime>(_arg2.Key, _arg2.Value)).ToArray());
                Logger.Log.Info("Valid signature found for client process: {0}", signatureVerified);
                return signatureVerified;
            }
            catch (Exception ex)
            {
                // Any exception during loading or checking is logged, sent as telemetry with the
                // file path, and turned into false instead of propagating.
                var logMsg = PrintfModule.PrintFormatToStringThen(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string>("Could not verify signature of process: '%s'")).Invoke(file);
                Logger.Log.Error(ex, logMsg);
                telemetrySend.Invoke(TelemetryHelper.TelemetryMsgs.NewPushExceptionDetails(new Tuple<Exception, string>(ex, logMsg)));
                return false;
            }
#pragma warning restore 168
        } // verifySignature
        
        /// <summary>
        /// Gives access to the shared result builder used by isClientProcessTrusted.
        /// </summary>
        public static ResultBuilder.Builder result {
            get { return resultBuilder; }
        }

        /// <summary>
        /// Delay wraps the steps and the trailing Invoke(null) runs them at once with the unit
        /// value. If the integrity check returns Error, Bind returns that error and the signature
        /// is never checked.
        /// </summary>
        internal static FSharpResult<string, string> isClientProcessTrusted(NamedPipeServerStream pipeServer,
            FSharpFunc<TelemetryHelper.TelemetryMsgs, Unit> telemetrySend)
        {
            return result.Delay(

                FuncConvert.FromFunc<Unit, FSharpResult<String, String>>(

                    unitVar =>
                    {
                        return result.Bind(Security.clientProcessIntegrityCheck(pipeServer, Logger.Log), FuncConvert.FromFunc<Unit, FSharpResult<String, String>>(_arg1 =>
                            result.TryWith(
                                result.Delay(
                                    FuncConvert.FromFunc<Unit, FSharpResult<String, String>>(
                                        innerUnitVar =>
                                        {
                                            // A null option is how F# represents None, which means
                                            // no path could be found for the client.
                                            var clientFilePathOption = getClientFilePathFromNamedPipe(pipeServer);
                                            if (clientFilePathOption == null)
                                            {
                                                return FSharpResult<String, String>.NewError("Could not get a file path for the connecting client");
                                            }
                                            var filePath = clientFilePathOption.Value;
                                            if (verifySignature(filePath, telemetrySend))
                                            {
                                                return FSharpResult<String, String>.NewOk("Client process elevation and certificate verified");
                                            }
                                            return FSharpResult<String, String>.NewError("Could not verify the certificate on the client process executable");
                                        }
                            )),
                            FuncConvert.FromFunc<Exception, FSharpResult<string, string>>(
                            _arg2 =>
                            {
                                // This covers only the path lookup and signature step. The
                                // exception is discarded and the caller gets a generic message.
                                return FSharpResult<String, String>.NewError("Failed to verify the client process");
                            })

                            )
                        ));
                    }

        )).Invoke(null);

        } // isClientProcessTrusted 

        /// <summary>
        /// Start runs the computation in the background, so this method returns right away without
        /// waiting for the connection.
        /// </summary>
        internal static void authenticateDpm()
        {
            var asyncBuilder = ExtraTopLevelOperators.DefaultAsyncBuilder;
            var authentication = asyncBuilder.Delay(FuncConvert.FromFunc<Unit, FSharpAsync<Unit>>(unitVar =>
                asyncBuilder.TryWith(
                    asyncBuilder.Delay(FuncConvert.FromFunc<Unit, FSharpAsync<Unit>>(innerUnitVar =>
                    {
                        // On other variants the computation does nothing and finishes at once.
                        if (Helper.isPromVariant())
                        {
                            // The server side has to build the same name for the connection to
                            // succeed.
                            var pipeName = string.Concat("MELDANIX_DPM_", PipeHash.hashPathSHA1());
                            Logger.Log.Debug(string.Concat("Authenticating DPM with pipename: ", pipeName));
                            // Using disposes the client once the inner computation finishes, so
                            // the connection closes after the wait below.
                            return asyncBuilder.Using(new NamedPipeClientStream(".", pipeName, PipeDirection.Out),
                                FuncConvert.FromFunc<NamedPipeClientStream, FSharpAsync<Unit>>(pipeClient =>
                                {
                                    // Connect with no timeout waits until a server with this pipe
                                    // name is available.
                                    pipeClient.Connect();
                                    Logger.Log.Debug("Auth named pipe connected successfully");
                                    // 600000 milliseconds is ten minutes, the time the connection
                                    // is kept open before it is closed.
                                    return asyncBuilder.Bind(FSharpAsync.Sleep(600000), FuncConvert.FromFunc<Unit, FSharpAsync<Unit>>(_arg2 =>
                                    {
                                        Logger.Log.Debug("Auth named pipe connection closing");
                                        return asyncBuilder.Zero();
                                    }));
                                }));
                        }
                        return asyncBuilder.Zero();
                    })),
                    FuncConvert.FromFunc<Exception, FSharpAsync<Unit>>(edi => handleDpmAuthenticationError(edi)))));
            FSharpAsync.Start(authentication, null);
        }

        /// <summary>
        /// Logs a telemetry event, blocks until the authentication query returns, then registers a
        /// callback for incoming JSON messages under guid.
        /// </summary>
        internal static void registerClient(
            FSharpFunc<TelemetryHelper.TelemetryMsgs, Unit> telemetrySend,
            MessageHandler.MainState state,
            IPhobos phobos,
            TelemetryHelper.TelemetryAutoCancelAgent telemetry,
            Guid guid)
        {
            // Both optional fields of the event are sent as None.
            telemetrySend.Invoke(TelemetryHelper.TelemetryMsgs.NewPushClientEvent(new Tuple<string, FSharpOption<string>, FSharpOption<string>>("start_named_pipe_server", null, null)));

            Logger.Log.Info("Waiting on authentication response...");
            // This line will block until Phobos gives a response
            var authValidState = phobos.QueryAuthentication();
            Logger.Log.Info("Authentication RPC completed from Phobos");
            Logger.Log.Debug("Authentication state retrieved from Phobos: {0}", authValidState);
            // Connected a new client, give the client the new state object
            var coreSeqNumSync = SequenceNumber.CoreSeqNumberMBP();
            FSharpFunc<IJsonDocument, CallbackReturn> callback = FuncConvert.FromFunc<IJsonDocument, CallbackReturn>(json => {
                // authValidState was captured once at registration, so every later message is
                // handled with that same authentication state.
                var tupledResult = MessageHandler.handleMessage(authValidState, state.torritixSendingFunc, phobos, json, coreSeqNumSync, state, telemetrySend, telemetry);
                var result = tupledResult.Item1;
                var nextCoreSeqState = tupledResult.Item2;
                // The updated sequence value is posted back so the next message starts from it,
                // not from the value the agent had before.
                coreSeqNumSync.Post(SequenceNumber.CoreSeqMsg.NewSet(nextCoreSeqState));
                return result;
            });

            // The client is not registered until this point, after authentication has returned.
            state.torritixReceiver.Post(TorritixClientData.NewRegisterTorritixReceiver(new Tuple<FSharpFunc<IJsonDocument, CallbackReturn>, Guid, FSharpx.Control.AutoCancelAgent<SequenceNumber.CoreSeqMsg>>(callback, guid, coreSeqNumSync)));
        }
    }
}
