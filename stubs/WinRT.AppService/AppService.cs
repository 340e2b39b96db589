// Stand-in for the Windows Runtime app services (Windows.ApplicationModel.AppService, Windows.ApplicationModel.AppInfo).
// There is no package runtime here. An app service is provided by a process that creates an AppServiceProvider (in
// place of the package's background task that receives the connections): it listens on 127.0.0.1 and registers
// itself in the folder named by WINRT_APPSERVICES as the file "<PackageFamilyName>!<AppServiceName>" holding its
// port. AppServiceCatalog lists those files; AppServiceConnection.OpenAsync connects to the one named by its
// PackageFamilyName and AppServiceName (none registered: AppServiceUnavailable).
// On a connection each message is one line of UTF-8 text: "Q <id>" (a request) or "A <id>" (its answer), then
// " key=value" for each entry, key and value escaped with Uri.EscapeDataString (values travel as text). A request
// raises RequestReceived on the other side on a thread-pool thread; the answer goes back when the handler returns,
// which completes that side's SendMessageAsync. The connection of the process that opened it is read on a
// foreground thread, so that process stays up while the connection is open (on Windows the full-trust program
// holds on to the app's process, which Mono cannot wait for).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace Windows.ApplicationModel
{
    public sealed class AppInfo
    {
        internal AppInfo(string packageFamilyName)
        {
            PackageFamilyName = packageFamilyName;
        }

        public string PackageFamilyName { get; }
    }
}

namespace Windows.ApplicationModel.AppService
{
    public enum AppServiceConnectionStatus
    {
        Success = 0,
        AppUnavailable = 2,
        AppServiceUnavailable = 3,
        Unknown = 4
    }

    public enum AppServiceResponseStatus
    {
        Success = 0,
        Failure = 1
    }

    public sealed class AppServiceResponse
    {
        internal AppServiceResponse(AppServiceResponseStatus status)
        {
            Status = status;
        }

        public AppServiceResponseStatus Status { get; }
    }

    public sealed class AppServiceRequest
    {
        internal AppServiceRequest(ValueSet message)
        {
            Message = message;
        }

        public ValueSet Message { get; }
    }

    public sealed class AppServiceRequestReceivedEventArgs
    {
        internal AppServiceRequestReceivedEventArgs(AppServiceRequest request)
        {
            Request = request;
        }

        public AppServiceRequest Request { get; }
    }

    public static class AppServiceCatalog
    {
        /// <summary>The packages that provide an app service of that name.</summary>
        public static IAsyncOperation<IReadOnlyList<AppInfo>> FindAppServiceProvidersAsync(string appServiceName)
        {
            return Operations.Completed<IReadOnlyList<AppInfo>>(AppServiceRegistry.Families(appServiceName).Select(f => new AppInfo(f)).ToList());
        }
    }

    public sealed class AppServiceConnection : IDisposable
    {
        private static readonly Encoding Utf8 = new UTF8Encoding(false);

        private readonly object _lock = new object();
        private readonly Dictionary<int, AsyncOperation<AppServiceResponse>> _pending = new Dictionary<int, AsyncOperation<AppServiceResponse>>();
        private TcpClient _client;
        private StreamWriter _writer;
        private int _lastId;

        public string AppServiceName { get; set; }

        public string PackageFamilyName { get; set; }

        public event TypedEventHandler<AppServiceConnection, AppServiceRequestReceivedEventArgs> RequestReceived;

        public IAsyncOperation<AppServiceConnectionStatus> OpenAsync()
        {
            int port = AppServiceRegistry.Port(PackageFamilyName, AppServiceName);
            if (port <= 0)
                return Operations.Completed(AppServiceConnectionStatus.AppServiceUnavailable);
            var client = new TcpClient();
            try
            {
                client.Connect(IPAddress.Loopback, port);
            }
            catch (SocketException)
            {
                client.Close();
                return Operations.Completed(AppServiceConnectionStatus.AppUnavailable);
            }
            Attach(client, false);
            return Operations.Completed(AppServiceConnectionStatus.Success);
        }

        public IAsyncOperation<AppServiceResponse> SendMessageAsync(ValueSet message)
        {
            var operation = new AsyncOperation<AppServiceResponse>();
            lock (_lock)
            {
                if (_writer != null)
                {
                    int id = ++_lastId;
                    _pending[id] = operation;
                    try
                    {
                        _writer.WriteLine(Format("Q", id, message));
                        return operation;
                    }
                    catch (IOException)
                    {
                        _pending.Remove(id);
                    }
                }
            }
            operation.Source.SetResult(new AppServiceResponse(AppServiceResponseStatus.Failure));
            return operation;
        }

        public void Dispose()
        {
            Close();
        }

        /// <summary>Takes over the connected socket; ready runs once messages can be sent, before any is read.</summary>
        internal void Attach(TcpClient client, bool background, Action ready = null)
        {
            NetworkStream stream = client.GetStream();
            lock (_lock)
            {
                _client = client;
                _writer = new StreamWriter(stream, Utf8) { NewLine = "\n", AutoFlush = true };
            }
            ready?.Invoke();
            var reader = new StreamReader(stream, Utf8);
            new Thread(() => Read(reader)) { IsBackground = background, Name = "AppService " + AppServiceName }.Start();
        }

        private void Read(StreamReader reader)
        {
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string[] fields = line.Split(' ');
                    int id = int.Parse(fields[1]);
                    if (fields[0] == "Q")
                    {
                        var message = new ValueSet();
                        foreach (string entry in fields.Skip(2))
                        {
                            int split = entry.IndexOf('=');
                            message[Uri.UnescapeDataString(entry.Substring(0, split))] = Uri.UnescapeDataString(entry.Substring(split + 1));
                        }
                        ThreadPool.QueueUserWorkItem(_ => Answer(id, message));
                    }
                    else
                    {
                        AsyncOperation<AppServiceResponse> operation;
                        lock (_lock)
                        {
                            if (_pending.TryGetValue(id, out operation))
                                _pending.Remove(id);
                        }
                        operation?.Source.TrySetResult(new AppServiceResponse(AppServiceResponseStatus.Success));
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            Close();
        }

        private void Answer(int id, ValueSet message)
        {
            try
            {
                RequestReceived?.Invoke(this, new AppServiceRequestReceivedEventArgs(new AppServiceRequest(message)));
            }
            finally
            {
                lock (_lock)
                {
                    try
                    {
                        _writer?.WriteLine("A " + id);
                    }
                    catch (IOException)
                    {
                    }
                }
            }
        }

        private void Close()
        {
            List<AsyncOperation<AppServiceResponse>> pending;
            lock (_lock)
            {
                _writer = null;
                _client?.Close();
                _client = null;
                pending = _pending.Values.ToList();
                _pending.Clear();
            }
            foreach (AsyncOperation<AppServiceResponse> operation in pending)
                operation.Source.TrySetResult(new AppServiceResponse(AppServiceResponseStatus.Failure));
        }

        private static string Format(string kind, int id, ValueSet message)
        {
            var line = new StringBuilder(kind + " " + id);
            foreach (KeyValuePair<string, object> entry in message)
                line.Append(' ').Append(Uri.EscapeDataString(entry.Key)).Append('=').Append(Uri.EscapeDataString(Convert.ToString(entry.Value) ?? string.Empty));
            return line.ToString();
        }
    }

    /// <summary>
    /// Stand-in only: the providing side of an app service (the package's background task on Windows). Each
    /// connection opened to it is handed to onConnection once it can send, before its first message is read.
    /// </summary>
    public sealed class AppServiceProvider : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly List<AppServiceConnection> _connections = new List<AppServiceConnection>();
        private readonly string _registration;

        public AppServiceProvider(string packageFamilyName, string appServiceName, Action<AppServiceConnection> onConnection)
        {
            _listener.Start();
            _registration = AppServiceRegistry.Register(packageFamilyName, appServiceName, ((IPEndPoint)_listener.LocalEndpoint).Port);
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = _listener.AcceptTcpClient();
                        var connection = new AppServiceConnection { AppServiceName = appServiceName, PackageFamilyName = packageFamilyName };
                        lock (_connections)
                            _connections.Add(connection);
                        connection.Attach(client, true, () => onConnection(connection));
                    }
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    // Disposed: the listener stopped.
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            File.Delete(_registration);
            _listener.Stop();
            lock (_connections)
                _connections.ForEach(c => c.Dispose());
        }
    }

    internal static class AppServiceRegistry
    {
        private static string Folder => Environment.GetEnvironmentVariable("WINRT_APPSERVICES");

        internal static string Register(string packageFamilyName, string appServiceName, int port)
        {
            Directory.CreateDirectory(Folder);
            string path = Path.Combine(Folder, packageFamilyName + "!" + appServiceName);
            File.WriteAllText(path, port.ToString());
            return path;
        }

        internal static int Port(string packageFamilyName, string appServiceName)
        {
            string path = string.IsNullOrEmpty(Folder) ? null : Path.Combine(Folder, packageFamilyName + "!" + appServiceName);
            return path != null && File.Exists(path) && int.TryParse(File.ReadAllText(path).Trim(), out int port) ? port : 0;
        }

        internal static IEnumerable<string> Families(string appServiceName)
        {
            if (string.IsNullOrEmpty(Folder) || !Directory.Exists(Folder))
                return Enumerable.Empty<string>();
            string suffix = "!" + appServiceName;
            return Directory.GetFiles(Folder).Select(Path.GetFileName).Where(n => n.EndsWith(suffix, StringComparison.Ordinal)).Select(n => n.Substring(0, n.Length - suffix.Length)).ToList();
        }
    }
}

namespace Windows.Foundation
{
    internal static class Operations
    {
        internal static IAsyncOperation<T> Completed<T>(T result)
        {
            var operation = new AsyncOperation<T>();
            operation.Source.SetResult(result);
            return operation;
        }
    }
}
