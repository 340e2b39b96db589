/*
 * Turns the add-on download folder into loaded add-ons and notifications. AddonDownloader fetches
 * the master manifest, stores its XML in the app-state under MasterManifestKey, and downloads each
 * listed file that is absent or has another hash. RetrieveMasterManifest reads that stored XML
 * back, and LoadAddOns uses it to skip any DLL not listed with its SHA-256. LoadAddOns then hands
 * each public concrete type to the versioned loader of every contract it implements.
 * AddonLoaderCommon keeps the first trigger time per id and version in the app-state, so it
 * survives later loads. An assembly that fails to load is skipped, and a failed add-on download
 * does not stop the others.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Xml.Linq;
using Addon.Interfaces.V2;
using Addon.Interfaces.V3;
using Addon.Interfaces.V4;
using AddOn.Interfaces.V1;
using FSharp.Data.Runtime.BaseTypes;
using Microsoft.FSharp.Core;
using PhobosTelemetry;

/// <summary>Helpers the versioned add-on loaders share: error tracking, criticality and first trigger times.</summary>
public static class AddonLoaderCommon
{
    /// <summary>
    /// Selects the key prefix in TriggerTimeKey, so an add-on and a notification with the same id
    /// and version keep separate trigger times.
    /// </summary>
    public enum AddonOrNotification
    {
        Addon,
        Notification
    }

    /// <summary>
    /// Writes the error to the log and pushes the same exception and message to telemetry, so both
    /// carry identical text.
    /// </summary>
    public static void LogAndTrackException(Exception ex, string message, FSharpFunc<TelemetryHelper.TelemetryMsgs, Unit> telemetrySend)
    {
        Logger.Log.Error(ex, message);
        telemetrySend.Invoke(TelemetryHelper.TelemetryMsgs.NewPushExceptionDetails(new Tuple<Exception, string>(ex, message)));
    }

    /// <summary>
    /// Maps the three loading criticalities to the matching determination. Any other value, such as
    /// NotLoad, becomes DETERMINATION_FALSE, so a notification that declines to load is still
    /// reported.
    /// </summary>
    public static Telemetry.DeterminationType TransformCriticalityToDetermination(NotificationCriticalityV1 criticality)
    {
        switch (criticality)
        {
            case NotificationCriticalityV1.Low: return Telemetry.DeterminationType.LOW;
            case NotificationCriticalityV1.Medium: return Telemetry.DeterminationType.MEDIUM;
            case NotificationCriticalityV1.High: return Telemetry.DeterminationType.HIGH;
            default: return Telemetry.DeterminationType.DETERMINATION_FALSE;
        }
    }

    /// <summary>
    /// Example: id "demo", version 3 and Notification give
    /// "phobos.notification.demo.3.triggertime". The id is inserted unchanged, so any dot in it
    /// stays in the key.
    /// </summary>
    public static string TriggerTimeKey(string id, int version, AddonOrNotification aon) =>
        string.Format("phobos.{0}.{1}.{2}.triggertime", aon == AddonOrNotification.Addon ? "addon" : "notification", id, version);

    /// <summary>
    /// The time the add-on or notification was first triggered: the stored one, or else the given
    /// time, which is stored (and reported as a trigger) so later loads keep it.
    /// </summary>
    public static DateTime GetAndUpdateInitialTriggerTime(string id, int version, DateTime currentTriggerTime, AddonOrNotification aon, IAppStateDataStoreAdapterV1 appState, FSharpFunc<TelemetryHelper.TelemetryMsgs, Unit> telemetrySend)
    {
        string key = TriggerTimeKey(id, version, aon);
        // A missing entry or one that does not parse falls through and is overwritten below.
        // RoundtripKind keeps the UTC kind written by the "o" format, so a stored UTC time comes
        // back as UTC.
        FSharpOption<string> stored = appState.RequestEntry(key);
        if (stored != null && DateTime.TryParse(stored.Value, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind, out DateTime storedTime))
            return storedTime;
        // Writing in the "o" round-trip format lets the parse above recover the same instant on
        // the next load.
        appState.AddEntry(key, currentTriggerTime.ToString("o", System.Globalization.CultureInfo.InvariantCulture));
        // The TRIGGER record is sent only on this first-time path, so each id and version is
        // reported as triggered once for as long as the stored entry stays readable.
        telemetrySend.Invoke(TelemetryHelper.TelemetryMsgs.NewPushAddon(new Telemetry.Addon(id, (uint)version, Telemetry.AddonRecordType.TRIGGER, Telemetry.DeterminationType.DETERMINATION_TRUE, Common.optionalString.none())));
        return currentTriggerTime;
    }
}

public static class AddonLoaderV2
{
    /// <summary>Same flow as the V1 notification loader, with the V2 parameters.</summary>
    public static FSharpOption<AddonOrNotificationOptionV2> InstantiateAndLoadNotificationFromTypeV2(LoadParametersV2 loadParameters, Type notificationType, FSharpFunc<TelemetryHelper.TelemetryMsgs, Unit> telemetrySend)
    {
        try
        {
            // The type needs a public parameterless constructor. If it lacks one, or the cast
            // fails, the exception reaches the catch below and the type yields None.
            var notification = (ITorritixNotificationV2)Activator.CreateInstance(notificationType);
            Tuple<NotificationCriticalityV1, string> loadResult = notification.Load(loadParameters);
            Logger.Log.Debug("Notification '{0}' with version '{1}' load result {2} with reason '{3}'", notification.Id, notification.Version, loadResult.Item1, loadResult.Item2);
            // The TARGET record is sent before the NotLoad check, so declined notifications are
            // reported too, with the reason string as the optional detail.
            telemetrySend.Invoke(TelemetryHelper.TelemetryMsgs.NewPushAddon(new Telemetry.Addon(notification.Id, (uint)notification.Version, Telemetry.AddonRecordType.TARGET,
                AddonLoaderCommon.TransformCriticalityToDetermination(loadResult.Item1), Common.optionalString.makeOptional(loadResult.Item2))));
            // Without an app-state adapter no trigger time can be kept, so the notification is
            // dropped even when it loaded.
            if (loadResult.Item1 == NotificationCriticalityV1.NotLoad || loadParameters.appStateDataStoreAdapter == null)
                return null;
            // The trigger time comes from the store when present; on the first load it is the
            // current UTC time, which is then stored.
            DateTime triggerTime = AddonLoaderCommon.GetAndUpdateInitialTriggerTime(notification.Id, notification.Version, DateTime.UtcNow,
                AddonLoaderCommon.AddonOrNotification.Notification, loadParameters.appStateDataStoreAdapter.Value, telemetrySend);
            // Id and version are passed last, following the TriggeredNotificationV2 constructor
            // order rather than its Item order.
            return FSharpOption<AddonOrNotificationOptionV2>.Some(AddonOrNotificationOptionV2.NewNotificationOption(
                new AddonCommon.TriggeredNotificationV2(notification, loadResult.Item1, triggerTime, notification.Id, notification.Version)));
        }
        catch (Exception ex)
        {
            // Any exception from creating or loading the instance yields None, so LoadAddOns adds
            // nothing for this type.
            AddonLoaderCommon.LogAndTrackException(ex, string.Format("Error when instantiating notification type '{0}'.", notificationType.FullName), telemetrySend);
            return null;
        }
    }

    /// <summary>A loaded add-on (tag 0) or a loaded V2 notification (tag 1).</summary>
    [Serializable]
    public abstract class AddonOrNotificationOptionV2
    {
        internal AddonOrNotificationOptionV2() { }
        public static AddonOrNotificationOptionV2 NewAddonOption(AddonLoaderV1.TriggeredAddonV1 item) => new AddonOption(item);
        public static AddonOrNotificationOptionV2 NewNotificationOption(AddonCommon.TriggeredNotificationV2 item) => new NotificationOption(item);
        /// <summary>
        /// Tag is derived from the runtime type rather than stored: 1 for NotificationOption and 0
        /// for anything else, which here means AddonOption.
        /// </summary>
        public int Tag => this is NotificationOption ? 1 : 0;

        public sealed class AddonOption : AddonOrNotificationOptionV2
        {
            internal readonly AddonLoaderV1.TriggeredAddonV1 item;
            internal AddonOption(AddonLoaderV1.TriggeredAddonV1 item) { this.item = item; }
            public AddonLoaderV1.TriggeredAddonV1 Item => item;
        }

        public sealed class NotificationOption : AddonOrNotificationOptionV2
        {
            internal readonly AddonCommon.TriggeredNotificationV2 item;
            internal NotificationOption(AddonCommon.TriggeredNotificationV2 item) { this.item = item; }
            public AddonCommon.TriggeredNotificationV2 Item => item;
        }
    }
}

/// <summary>
/// Finds the add-ons in a folder: every assembly (checked against the master manifest when one is
/// given) is loaded and each public type is created and loaded by the loader of the contract it
/// implements.
/// </summary>
public static class AddonLoader
{
    /// <summary>App-state key holding the master manifest last downloaded.</summary>
    public const string MasterManifestKey = "phobos.addons.mastermanifest";

    /// <summary>
    /// Returns None when the key is absent or its XML cannot be parsed; a parse failure is only
    /// logged as a warning. With None, LoadAddOns loads every DLL without the manifest check.
    /// </summary>
    public static FSharpOption<XmlElement> RetrieveMasterManifest(FSharpFunc<string, bool> keyExists, FSharpFunc<string, string> readValue)
    {
        if (!keyExists.Invoke(MasterManifestKey)) return null;
        try { return FSharpOption<XmlElement>.Some(XmlElement.Create(new StringReader(readValue.Invoke(MasterManifestKey)))); }
        catch (Exception ex)
        {
            Logger.Log.Warn(ex, "Stored master manifest cannot be read");
            return null;
        }
    }

    /// <summary>
    /// Returns the file's SHA-256 as lowercase hex, two characters per byte; for example, bytes
    /// 0x0A 0xFF become "0aff". The comparison in ListedInManifest ignores case, so uppercase
    /// manifest hashes also match.
    /// </summary>
    public static string Sha256(string path)
    {
        using (var sha = SHA256.Create())
        using (var stream = File.OpenRead(path))
            return string.Concat(sha.ComputeHash(stream).Select(b => b.ToString("x2")));
    }

    /// <summary>True when the manifest lists the file by name with the file's SHA-256.</summary>
    public static bool ListedInManifest(XElement manifest, string path)
    {
        // Matching uses the file name only and ignores case; the first addon element with that
        // name wins.
        string name = Path.GetFileName(path);
        var entry = manifest.Elements("addon").FirstOrDefault(a => string.Equals((string)a.Attribute("name"), name, StringComparison.OrdinalIgnoreCase));
        // A missing sha256 attribute reads as null and never equals the hash. The file is hashed
        // only after a name match, because && short-circuits.
        return entry != null && string.Equals((string)entry.Attribute("sha256"), Sha256(path), StringComparison.OrdinalIgnoreCase);
    }

    public static Tuple<AddonLoaderV1.AddonOrNotificationOptionV1[], AddonLoaderV2.AddonOrNotificationOptionV2[], AddonLoaderV3.AddonOrNotificationOptionV3[], AddonLoaderV4.AddonOrNotificationOptionV4[]> LoadAddOns(
        string folder, LoadParametersV1 parametersV1, LoadParametersV2 parametersV2, LoadParametersV3 parametersV3, LoadParametersV4 parametersV4,
        FSharpOption<XmlElement> masterManifest, FSharpFunc<TelemetryHelper.TelemetryMsgs, Unit> telemetrySend, PhobosInterface.CertStoreLocation certStoreLocation)
    {
        // One list per contract version; the add helpers drop None results, which arrive as null.
        var v1 = new List<AddonLoaderV1.AddonOrNotificationOptionV1>();
        var v2 = new List<AddonLoaderV2.AddonOrNotificationOptionV2>();
        var v3 = new List<AddonLoaderV3.AddonOrNotificationOptionV3>();
        var v4 = new List<AddonLoaderV4.AddonOrNotificationOptionV4>();
        Action<FSharpOption<AddonLoaderV1.AddonOrNotificationOptionV1>> add1 = o => { if (o != null) v1.Add(o.Value); };
        Action<FSharpOption<AddonLoaderV2.AddonOrNotificationOptionV2>> add2 = o => { if (o != null) v2.Add(o.Value); };
        Action<FSharpOption<AddonLoaderV3.AddonOrNotificationOptionV3>> add3 = o => { if (o != null) v3.Add(o.Value); };
        Action<FSharpOption<AddonLoaderV4.AddonOrNotificationOptionV4>> add4 = o => { if (o != null) v4.Add(o.Value); };
        // Files are taken in ordinal name order, so assemblies load in the same order on every
        // run. A missing folder yields no files and four empty arrays.
        foreach (string file in Directory.Exists(folder) ? Directory.GetFiles(folder, "*.dll").OrderBy(f => f, StringComparer.Ordinal).ToArray() : new string[0])
        {
            // With a manifest, a DLL is loaded only if it is listed with a matching hash; with
            // None, every DLL in the folder is loaded.
            if (masterManifest != null && !ListedInManifest(masterManifest.Value.XElement, file))
            {
                Logger.Log.Warn("Addon '{0}' is not listed in the master manifest with its hash; not loaded", file);
                telemetrySend.Invoke(TelemetryHelper.TelemetryMsgs.NewPushClientEvent(new Tuple<string, FSharpOption<string>, FSharpOption<string>>("failure_addon_manifest_check", null, FSharpOption<string>.Some(Path.GetFileName(file)))));
                continue;
            }
            Type[] types;
            // Only exported (public) types are inspected; if loading or listing them throws, the
            // whole file is skipped.
            try { types = Assembly.LoadFrom(file).GetExportedTypes(); }
            catch (Exception ex)
            {
                AddonLoaderCommon.LogAndTrackException(ex, string.Format("Error when loading addon assembly '{0}'.", file), telemetrySend);
                continue;
            }
            // Interfaces and abstract classes cannot be instantiated, so only concrete classes are
            // tried.
            foreach (Type type in types.Where(t => t.IsClass && !t.IsAbstract))
            {
                // The checks are independent, not else-if: a class that implements several
                // contracts goes to every matching loader and can appear in more than one list.
                if (typeof(IAddonV1).IsAssignableFrom(type)) add1(AddonLoaderV1.InstantiateAndRunAddonFromTypeV1(parametersV1, type, telemetrySend));
                if (typeof(ITorritixNotificationV1).IsAssignableFrom(type)) add1(AddonLoaderV1.InstantiateAndLoadNotificationFromTypeV1(parametersV1, type, telemetrySend));
                if (typeof(ITorritixNotificationV2).IsAssignableFrom(type)) add2(AddonLoaderV2.InstantiateAndLoadNotificationFromTypeV2(parametersV2, type, telemetrySend));
                if (typeof(IToolboxCustomNotificationV3).IsAssignableFrom(type)) add3(AddonLoaderV3.InstantiateAndLoadToolboxCustomNotificationFromTypeV3(parametersV3, type, telemetrySend));
                if (typeof(IToolboxRealtimeAddonV3).IsAssignableFrom(type)) add3(AddonLoaderV3.InstantiateAndLoadToolboxRealtimeAddonFromTypeV3(parametersV3, type, telemetrySend));
                if (typeof(IToolboxCustomNotificationV4).IsAssignableFrom(type)) add4(AddonLoaderV4.InstantiateAndLoadToolboxCustomNotificationFromTypeV4(parametersV4, type, telemetrySend));
                if (typeof(IToolboxRealtimeAddonV4).IsAssignableFrom(type)) add4(AddonLoaderV4.InstantiateAndLoadToolboxRealtimeAddonFromTypeV4(parametersV4, type, telemetrySend));
            }
        }
        Logger.Log.Info("Loaded {0} V1, {1} V2, {2} V3 and {3} V4 addons from {4}", v1.Count, v2.Count, v3.Count, v4.Count, folder);
        // The arrays are returned in V1 to V4 order.
        return Tuple.Create(v1.ToArray(), v2.ToArray(), v3.ToArray(), v4.ToArray());
    }
}

/// <summary>Downloads the master manifest and the add-ons it lists into the download folder.</summary>
public static class AddonDownloader
{
    /// <summary>
    /// The manifest is stored in the app-state for the loader's check; an add-on whose file is
    /// already there with the listed hash is not downloaded again. Failures are logged and tracked.
    /// </summary>
    public static void DownloadAddons(string masterManifestUrl, string folder, FSharpOption<datastore.AppStateDataStore> appState, reaver.IReaver reaver, FSharpFunc<TelemetryHelper.TelemetryMsgs, Unit> telemetrySend)
    {
        // The outer catch covers the proxy setup and the manifest download and parse. Inside the
        // loop, each add-on download has its own catch.
        try
        {
            using (var client = new WebClient())
            {
                // A None proxy leaves the client's default proxy in place.
                FSharpOption<WebProxy> proxy = NetworkProxy.createWebProxy(Logger.Log, NetworkProxyHelper.getProxySettings(appState));
                if (proxy != null) client.Proxy = proxy.Value;
                string manifestXml = client.DownloadString(masterManifestUrl);
                XElement manifest = XElement.Parse(manifestXml);
                // The manifest is stored before any add-on is fetched, so the loader checks files
                // against this manifest even if some downloads fail. Without an app-state, nothing
                // is stored.
                if (appState != null) appState.Value.insert(AddonLoader.MasterManifestKey, manifestXml);
                foreach (XElement addon in manifest.Elements("addon"))
                {
                    // Only the file-name part of the name attribute is used, so the target lands
                    // directly in the download folder.
                    string target = Path.Combine(folder, Path.GetFileName((string)addon.Attribute("name")));
                    // A file already present with the listed hash is skipped; a present file with
                    // a different hash is downloaded over.
                    if (File.Exists(target) && AddonLoader.ListedInManifest(manifest, target)) continue;
                    try
                    {
                        client.DownloadFile((string)addon.Attribute("url"), target);
                        // Download records use the file name without extension as the id and
                        // version 0, with the source URL as the optional detail.
                        telemetrySend.Invoke(TelemetryHelper.TelemetryMsgs.NewPushAddon(new Telemetry.Addon(Path.GetFileNameWithoutExtension(target), 0, Telemetry.AddonRecordType.DOWNLOAD,
                            Telemetry.DeterminationType.DETERMINATION_TRUE, Common.optionalString.makeOptional((string)addon.Attribute("url")))));
                    }
                    catch (Exception ex)
                    {
                        AddonLoaderCommon.LogAndTrackException(ex, string.Format("Error when downloading addon '{0}'.", target), telemetrySend);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            AddonLoaderCommon.LogAndTrackException(ex, string.Format("Error when downloading the master manifest from '{0}'.", masterManifestUrl), telemetrySend);
        }
    }
}
