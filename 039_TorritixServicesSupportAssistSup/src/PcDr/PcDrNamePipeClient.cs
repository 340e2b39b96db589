namespace Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr
{
    using System;
    using System.IO;
    using System.IO.Pipes;
    using System.Text;
    using Newtonsoft.Json;
    using Torritix.Services.SupportAssist.ApplicationSettings;
    using Torritix.Services.SupportAssist.Logger;
    using Torritix.Services.SupportAssist.UtilityFiles;
    using Torritix.Services.SupportAssist.WorkflowEngine;
    using Unity;

    /// <summary>
    /// Client of the PcDr engine's named pipe. Connect opens the pipe, checks that the process serving
    /// it is signed, and asks the engine, in one line of UTF-8 JSON, to open its data connection to the
    /// agent's WebSocket server (CertificateFile: the server's certificate file, PortNumber, SecurityGUID:
    /// the PcDr session signature). The engine's messages then reach the handlers through the workflow
    /// engine; the pipe stays open while the engine serves this client.
    /// </summary>
    public class PcDrNamePipeClient : IPcDrNamePipeClient
    {
        /// <summary>
        /// Name of the engine's pipe on the local machine.
        /// </summary>
        public const string PipeName = "Torritix-SupportAssist-HardwareModule";

        /// <summary>
        /// How long Connect waits for the engine to accept the connection.
        /// </summary>
        public const int ConnectTimeoutMilliseconds = 5000;

        private static readonly ILogger Logger = LogManager.GetLogger(typeof(PcDrNamePipeClient), "");

        private readonly object _syncObject = new object();

        private NamedPipeClientStream _pipeStream;

        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        [Dependency]
        public IPcdrCertificateValidation CertificateValidation { get; set; }

        /// <summary>
        /// True while the pipe to the engine is open.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                lock (_syncObject)
                {
                    return _pipeStream != null && _pipeStream.IsConnected;
                }
            }
        }

        /// <summary>
        /// Opens the pipe and sends the data-connection request; on any failure (no engine, a server
        /// that fails the signature check, a broken pipe) the pipe is closed and IsConnected stays false.
        /// </summary>
        public void Connect()
        {
            lock (_syncObject)
            {
                DisposeStream();
                NamedPipeClientStream pipeStream = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
                try
                {
                    pipeStream.Connect(ConnectTimeoutMilliseconds);
                    if (CertificateValidation == null || !CertificateValidation.IsValidCertificate(pipeStream, PipeName))
                    {
                        Logger.Error("PcDr pipe server failed the signature check, closing the pipe");
                        pipeStream.Dispose();
                        return;
                    }

                    string request = JsonConvert.SerializeObject(new
                    {
                        CertificateFile = Path.Combine(ApplicationConfiguration.AppSettings?.SupportAssistAppDataPath ?? string.Empty, (ApplicationConfiguration.AppSettings?.FriendlyName ?? string.Empty) + ".pfx"),
                        PortNumber = ApplicationConstant.WebSocketPort,
                        SecurityGUID = WorkflowEngineManager?.SessionManager?.GetSessionSignature(ClientSource.PCDR)
                    });
                    byte[] line = new UTF8Encoding(false).GetBytes(request + "\n");
                    pipeStream.Write(line, 0, line.Length);
                    pipeStream.Flush();
                    _pipeStream = pipeStream;
                    Logger.Info("Connected to the PcDr pipe and requested its data connection");
                }
                catch (Exception ex)
                {
                    Logger.Error("PcDr pipe connection failed: " + ex.Message);
                    pipeStream.Dispose();
                }
            }
        }

        /// <summary>
        /// Closes the pipe (the engine then ends this client's session).
        /// </summary>
        public void DisposePipeStream()
        {
            lock (_syncObject)
            {
                DisposeStream();
            }
        }

        private void DisposeStream()
        {
            _pipeStream?.Dispose();
            _pipeStream = null;
        }
    }
}
