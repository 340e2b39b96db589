/*
 * Collects small helpers for the host: the data folder path, invariant-culture number and boolean
 * parsing, UTC date ordering, named loggers, the build number, directory creation, conversion of
 * native devices to the add-on contract shapes, and HTTP GETs through an optional proxy. Proxy
 * settings flow from getProxySettings, which reads four app-state keys, into createWebProxy, which
 * getHttpClientString calls each time its async runs. The parsing, build-number and directory
 * helpers report failure as None (null) or false rather than throwing.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace Common.Utilities.FSharp
{
    /// <summary>
    /// Recomputed on each read; when ProgramData is unset it falls back to the common application
    /// data folder, then appends PCDr and SydeVel.
    /// </summary>
    public static class AppPath
    {
        /// <summary>The service's data folder under %ProgramData%.</summary>
        public static string appDataDirectory =>
            Path.Combine(Environment.GetEnvironmentVariable("ProgramData") ?? Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PCDr", "SydeVel");
    }
}

namespace Common
{
    public static class StringUtil
    {
        /// <summary>
        /// NumberStyles.Integer allows surrounding whitespace and a leading sign; text such as
        /// "12a", or "2147483648" (past int.MaxValue), gives None.
        /// </summary>
        public static FSharpOption<int> tryParseInt(string s) =>
            int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? FSharpOption<int>.Some(v) : null;

        /// <summary>
        /// The same rules for uint, so "-1" gives None while "4294967295" parses.
        /// </summary>
        public static FSharpOption<uint> tryParseUInt(string s) =>
            uint.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out uint v) ? FSharpOption<uint>.Some(v) : null;

        /// <summary>"true"/"false" in any case; anything else is None.</summary>
        public static FSharpOption<bool> ParseNullableBoolean(string s) =>
            bool.TryParse(s?.Trim(), out bool v) ? FSharpOption<bool>.Some(v) : null;
    }

    public static class DateUtil
    {
        public static class DateTime
        {
            /// <summary>Choice1Of3 when the first time is later, Choice2Of3 when earlier, Choice3Of3 when equal.</summary>
            public static FSharpChoice<Unit, Unit, Unit> compareDateTimes(System.DateTime first, System.DateTime second)
            {
                // Both values are converted to UTC so a local time and a UTC time compare by
                // instant; ToUniversalTime treats a value of Unspecified kind as local.
                int order = System.DateTime.Compare(first.ToUniversalTime(), second.ToUniversalTime());
                return order > 0 ? FSharpChoice<Unit, Unit, Unit>.NewChoice1Of3(null)
                    : order < 0 ? FSharpChoice<Unit, Unit, Unit>.NewChoice2Of3(null)
                    : FSharpChoice<Unit, Unit, Unit>.NewChoice3Of3(null);
            }
        }
    }
}

namespace _Reaver.FS
{
    public static class RalsaRa
    {
        public static class LoggerHolder
        {
            /// <summary>
            /// Both loggers are fetched once, when the holder class is first used, under the names
            /// "file" and "json" that NLog rules match on.
            /// </summary>
            public static readonly NLog.Logger FileLogger = NLog.LogManager.GetLogger("file");
            public static readonly NLog.Logger JsonLogger = NLog.LogManager.GetLogger("json");
        }
    }

    public static class BuildHelper
    {
        /// <summary>The build number: the third part of the file version of the running program.</summary>
        public static FSharpOption<string> getBDID()
        {
            try
            {
                // GetEntryAssembly can be null when managed code was started from unmanaged code,
                // hence the fallback to this assembly.
                Assembly assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
                string[] version = System.Diagnostics.FileVersionInfo.GetVersionInfo(assembly.Location).FileVersion?.Split('.');
                return version != null && version.Length == 4 ? FSharpOption<string>.Some(version[2]) : null;
            }
            catch (Exception) { return null; }
        }
    }
}

public static class TryHelper
{
    public static bool tryCreateDirectory(string path)
    {
        try
        {
            // CreateDirectory also creates missing parents and succeeds when the folder already
            // exists, so true means the folder exists now.
            Directory.CreateDirectory(path);
            return true;
        }
        catch (Exception ex)
        {
            // Every failure is logged with the path and turned into false, never rethrown.
            Logger.Log.Error(ex, "Could not create directory {0}", path);
            return false;
        }
    }
}

/// <summary>The engine's devices as the add-on contracts describe them.</summary>
public static class ReaverTransformations
{
    /// <summary>
    /// A PropertyV1 keeps the key and the localized string of each value; the property name, raw
    /// data and categories are dropped.
    /// </summary>
    public static IReaverAdapter.V1.PropertyV1 transformIDevicePropertyToProperty(reaver.IDeviceProperty property) =>
        new IReaverAdapter.V1.PropertyV1(property.key(), property.values().Select(v => v.localizedString()).ToList());

    /// <summary>
    /// DeviceV3 keeps guid, name, type, capabilities, properties and, recursively, children; the
    /// description is not carried over.
    /// </summary>
    public static IReaverAdapter.V3.DeviceV3 transformIDeviceToDevice(reaver.IDevice device) =>
        new IReaverAdapter.V3.DeviceV3(device.guid(), device.name(), device.type(), device.capabilities().ToList(),
            device.properties().Select(transformIDevicePropertyToProperty).ToList(), device.children().Select(transformIDeviceToDevice).ToList());

    /// <summary>
    /// The V1 shape drops type and capabilities as well as the description.
    /// </summary>
    public static IReaverAdapter.V1.DeviceV1 transformIDeviceToDeviceV1(reaver.IDevice device) =>
        new IReaverAdapter.V1.DeviceV1(device.guid(), device.name(), device.properties().Select(transformIDevicePropertyToProperty).ToList(),
            device.children().Select(transformIDeviceToDeviceV1).ToList());
}

/// <summary>The proxy the host reaches the network through, from the app-state settings.</summary>
public static class NetworkProxy
{
    [Serializable]
    public sealed class ProxySettings
    {
        public ProxySettings(FSharpOption<string> host, FSharpOption<int> port, FSharpOption<string> userName, FSharpOption<string> password)
        {
            Host = host; Port = port; UserName = userName; Password = password;
        }

        public FSharpOption<string> Host { get; }
        public FSharpOption<int> Port { get; }
        public FSharpOption<string> UserName { get; }
        public FSharpOption<string> Password { get; }
    }

    /// <summary>A web proxy when a host is set; None means a direct connection.</summary>
    public static FSharpOption<WebProxy> createWebProxy(NLog.Logger log, ProxySettings settings)
    {
        // No settings or no host means None, a direct connection; port, user and password are then
        // ignored.
        if (settings?.Host == null) return null;
        var proxy = settings.Port == null ? new WebProxy(settings.Host.Value) : new WebProxy(settings.Host.Value, settings.Port.Value);
        // Credentials are set only when a user name is present; a missing password becomes an
        // empty string.
        if (settings.UserName != null)
            proxy.Credentials = new NetworkCredential(settings.UserName.Value, settings.Password?.Value ?? "");
        log.Debug("Using proxy {0}", proxy.Address);
        return FSharpOption<WebProxy>.Some(proxy);
    }

    /// <summary>GETs the address; the body on a success status, otherwise None.</summary>
    public static FSharpAsync<FSharpOption<string>> getHttpClientString(Uri destUrl, FSharpOption<ProxySettings> settings, NLog.Logger log)
    {
        // Delay defers all work until the async is run, so each run builds a fresh handler, proxy
        // and client.
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FSharpFunc<Unit, FSharpAsync<FSharpOption<string>>>.FromConverter(_ =>
        {
            var handler = new HttpClientHandler();
            FSharpOption<WebProxy> proxy = createWebProxy(log, settings?.Value);
            // UseProxy is set only when there is a proxy; otherwise the handler keeps its default
            // proxy behaviour.
            if (proxy != null) { handler.Proxy = proxy.Value; handler.UseProxy = true; }
            var client = new HttpClient(handler);
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(FSharpAsync.AwaitTask(client.GetAsync(destUrl)), FSharpFunc<HttpResponseMessage, FSharpAsync<FSharpOption<string>>>.FromConverter(response =>
            {
                // A non-success status, for example 404, is logged as its number and gives None
                // after the client is disposed.
                if (!response.IsSuccessStatusCode)
                {
                    log.Debug("GET {0} answered {1}", destUrl, (int)response.StatusCode);
                    client.Dispose();
                    return ExtraTopLevelOperators.DefaultAsyncBuilder.Return<FSharpOption<string>>(null);
                }
                // On this path the client is disposed only after the body has been read, and the
                // body is returned as Some.
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(FSharpAsync.AwaitTask(response.Content.ReadAsStringAsync()), FSharpFunc<string, FSharpAsync<FSharpOption<string>>>.FromConverter(body =>
                {
                    client.Dispose();
                    return ExtraTopLevelOperators.DefaultAsyncBuilder.Return(FSharpOption<string>.Some(body));
                }));
            }));
        }));
    }
}

public static class NetworkProxyHelper
{
    /// <summary>
    /// Keys under which the app-state store holds the four proxy settings.
    /// </summary>
    public const string HostKey = "phobos.proxy.host";
    public const string PortKey = "phobos.proxy.port";
    public const string UserKey = "phobos.proxy.user";
    public const string PasswordKey = "phobos.proxy.password";

    /// <summary>The proxy settings stored in the app-state; all None without a store.</summary>
    public static NetworkProxy.ProxySettings getProxySettings(FSharpOption<datastore.AppStateDataStore> appState)
    {
        // read gives None when there is no store or the key is absent, and the stored string
        // otherwise.
        Func<string, FSharpOption<string>> read = key =>
            appState != null && appState.Value.contains(key) ? FSharpOption<string>.Some(appState.Value.data(key)) : null;
        FSharpOption<string> port = read(PortKey);
        // A port that is not an integer, for example "abc", becomes None, so createWebProxy then
        // uses the host alone.
        return new NetworkProxy.ProxySettings(read(HostKey), port == null ? null : Common.StringUtil.tryParseInt(port.Value), read(UserKey), read(PasswordKey));
    }
}
