/*
 * Test doubles and helpers for the bootstrap tests: a telemetry engine and an upload provider that
 * record what the host gives them, a loopback HTTP server that serves in-memory files, a polling
 * wait, and a SQL runner. Tests hand RecordingTelemetry and RecordingUploader to the host, then
 * inspect their queues or field, often through Wait.Until. LocalServer starts answering on a
 * background thread inside its constructor. Entries added to Files are looked up on every request,
 * so files can be added at any time.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using Common;
using Telemetry;

/// <summary>A telemetry engine that keeps what it is given, to see what the host records.</summary>
public class RecordingTelemetry : ITelemetry
{
    /// <summary>
    /// Only client events, views and add-on records are kept; every other pushRecord overload
    /// discards its record. Concurrent queues let a test read records that other threads push,
    /// without locking.
    /// </summary>
    public readonly ConcurrentQueue<View> Views = new ConcurrentQueue<View>();
    public readonly ConcurrentQueue<string> ClientEvents = new ConcurrentQueue<string>();
    public readonly ConcurrentQueue<Telemetry.Addon> Addons = new ConcurrentQueue<Telemetry.Addon>();

    public HandleRef GetInterfaceCPtr() => new HandleRef(null, IntPtr.Zero);
    public void shutdown() { }
    /// <summary>
    /// Only the string returned by _event() is kept, not the ClientEvent itself.
    /// </summary>
    public void pushRecord(ClientEvent record) => ClientEvents.Enqueue(record._event());
    public void pushRecord(View record) => Views.Enqueue(record);
    public void pushRecord(Telemetry.Addon record) => Addons.Enqueue(record);
    public void pushRecord(Click record) { }
    public void pushRecord(ErrorRecord record) { }
    public void pushRecord(ExceptionRecord record) { }
    public void pushRecord(InstallUninstall record) { }
    public void pushRecord(AddonAction record) { }
    public void pushRecord(Warranty record) { }
    public void pushRecord(JsonError record) { }
    public void pushRecord(JsonInitAckSettings record) { }
    public void pushRecord(JsonMessage record) { }
    public void pushRecord(JsonNotification record) { }
    public void pushRecord(Alert record) { }
    public void pushRecord(ApplicationCrash record) { }
    public void pushRecord(DriverIssue record) { }
    public void pushRecord(OSCrash record) { }
    public void pushRecord(OSHibernateTime record) { }
    public void pushRecord(OSShutdownTime record) { }
    public void pushRecord(OSSleepTime record) { }
    public void pushRecord(OSStartupTime record) { }
    public void pushRecord(OSUnexpectedShutdown record) { }
    public void pushRecord(UpdaterLaunched record) { }
    public void pushRecord(UpdaterAvailableProductUpdate record) { }
    public void pushRecord(UpdaterDownloadProductUpdate record) { }
    public void pushRecord(UpdaterExecuteInstaller record) { }
    public void pushRecord(SystemInformationCollection record) { }
    public void createAndPushRecordError(string component, optionalString source, optionalInt64 code, optionalString message, optionalString description, optionalString details) { }
    public bool uploadStoredRecords() => true;
}

/// <summary>An upload provider that keeps the proxy host it is given.</summary>
public class RecordingUploader : IUploadProvider
{
    /// <summary>
    /// volatile, so a test polling this field sees a value that another thread wrote; a proxy with
    /// no host is stored as an empty string.
    /// </summary>
    public volatile string ProxyHost;
    public override void setProxy(Proxy proxy) => ProxyHost = proxy.Host.isPresent() ? proxy.Host.get() : "";
}

/// <summary>A local HTTP server on 127.0.0.1 answering the paths it is given.</summary>
public sealed class LocalServer : IDisposable
{
    public readonly ConcurrentDictionary<string, byte[]> Files = new ConcurrentDictionary<string, byte[]>();
    private readonly HttpListener listener = new HttpListener();
    public readonly string BaseUrl;

    public LocalServer()
    {
        // Binding to port 0 makes the OS choose a free loopback port; the probe is stopped right
        // away so HttpListener can take that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        BaseUrl = "http://127.0.0.1:" + port + "/";
        listener.Prefixes.Add(BaseUrl);
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    private void Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            // GetContext throws once Dispose closes the listener; returning then ends the
            // background thread.
            try { context = listener.GetContext(); } catch (Exception) { return; }
            // The leading slash is stripped, so a file stored under "data/x.bin" answers BaseUrl +
            // "data/x.bin". A hit is sent with the default status 200; a miss gets 404 and no
            // body.
            if (Files.TryGetValue(context.Request.Url.AbsolutePath.TrimStart('/'), out byte[] body))
                context.Response.OutputStream.Write(body, 0, body.Length);
            else
                context.Response.StatusCode = 404;
            // Closing each response completes it for the client.
            context.Response.Close();
        }
    }

    public void Dispose() => listener.Close();
}

static class Wait
{
    /// <summary>
    /// Checks the condition every 50 ms until it holds or the deadline passes, then checks once
    /// more, so a condition that became true during the last sleep still counts. It returns false
    /// only if that final check also fails.
    /// </summary>
    public static bool Until(Func<bool> condition, int timeoutMs = 15000)
    {
        var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        while (DateTime.UtcNow < deadline)
        {
            if (condition()) return true;
            Thread.Sleep(50);
        }
        return condition();
    }
}

static class Sql
{
    /// <summary>Runs a statement on the database; a date goes in as its UTC ticks.</summary>
    public static void Run(string dbPath, string sql, params object[] args) =>
        TestDatabase.Execute(dbPath, sql, args.Select(arg => arg is DateTime t ? (object)t.ToUniversalTime().Ticks : arg).ToArray());
}
