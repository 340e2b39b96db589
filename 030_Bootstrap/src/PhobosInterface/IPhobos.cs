/*
 * Declares every call the service makes on the engine host, covering diagnostics, system
 * information, history, app-state, add-ons, notifications, telemetry and settings. Optional values
 * use F# options, where null on the C# side means None, and callbacks are F# functions that return
 * `Unit`. Results are the records from `PhobosInterface` and `SystemInformationRecords`. Only
 * signatures are declared here, so each implementation sets its own order of calls and failure
 * behaviour.
 */
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace PhobosInterface
{
    /// <summary>
    /// What the SydeVel service asks of the Phobos engine host: diagnostics, system information,
    /// history, app-state, add-ons and notifications, telemetry and engine settings.
    /// </summary>
    public interface IPhobos
    {
        IEnumerable<LocalizationRecord> LocalizeString(IEnumerable<LocalizationRecord> stringsToLocalize);
        /// <summary>
        /// Entries are passed as (key, value) string pairs.
        /// </summary>
        void AppStateDatastoreEntryAdd(IEnumerable<Tuple<string, string>> keyValPairs);
        void AppStateDatastoreEntryRemove(IEnumerable<string> keysToRemove);
        /// <summary>
        /// Each queried key comes back paired with an F# option for its value.
        /// </summary>
        IEnumerable<Tuple<string, FSharpOption<string>>> AppStateDatastoreEntryQuery(IEnumerable<string> keysToQuery);
        bool CheckSystemInformationPresent();
        SystemInformationRecords.FullSysInfo RequestFullSysInfo();
        bool AbortDiagnosticScript();
        bool SetLanguage(string language);
        bool QueryAuthentication();
        IEnumerable<SettingRecord> QuerySettings(IEnumerable<SettingRecord> settingsToQuery);
        bool RegisterEnumObserver(reaver.IEnumerationObserver enumObs);
        /// <summary>
        /// Together with the `ProxyType` summary, settings belong only with `Manual`. For no
        /// settings, pass null (None).
        /// </summary>
        void SetProxySettings(ProxyType proxyType, FSharpOption<ProxySettings> updatedProxySettings);
        bool RegisterScriptObserver(reaver.IScriptObserver scriptObs);
        /// <summary>
        /// `xml`, `deviceId` and `parentId` are F# options, so passing null means None. Results
        /// reach the caller through `callback`, not through the return value.
        /// </summary>
        bool RunDiagnosticScript(FSharpFunc<Phobos.Reaver.ScriptObserver.ScriptObserverResults, Unit> callback, FSharpOption<string> xml, FSharpOption<string> deviceId, FSharpOption<int> parentId);
        /// <summary>
        /// Takes several script XMLs in one call, with the same callback and optional arguments as
        /// a single run.
        /// </summary>
        bool RunDiagnosticScriptsAsMerged(FSharpFunc<Phobos.Reaver.ScriptObserver.ScriptObserverResults, Unit> callback, IEnumerable<string> xmlScripts, FSharpOption<string> deviceId, FSharpOption<int> parentId);
        /// <summary>
        /// Real-time results arrive through `callback`. Pause and Resume below take no arguments.
        /// </summary>
        bool StartRealTimeSystemInformation(FSharpFunc<Phobos.Reaver.RealtimeObserver.RealtimeObserverResults, Unit> callback);
        bool PauseRealTimeSystemInformation();
        bool ResumeRealTimeSystemInformation();
        bool ShutdownReaverConnection();
        /// <summary>
        /// `includeEventsAndTips` selects whether the event and tip lists of the scan records are
        /// asked for.
        /// </summary>
        IEnumerable<ScanDetails> GetSystemScans(DateTime retrievalDate, bool includeEventsAndTips);
        FSharpOption<ScanDetails> GetSystemScanByGuid(string scriptGuid, bool includeEventsAndTips);
        IEnumerable<SystemInformationRecords.SystemAlert> GetSystemEvents(DateTime retrievalDate);
        bool RequestSystemIdleCheck();
        bool RequestScriptRunning();
        /// <summary>
        /// The live variant returns a record directly, while the historical one below wraps its
        /// result in an option.
        /// </summary>
        SystemInformationRecords.SystemChanges GetSystemChanges(DateTime fromDate, DateTime toDate);
        FSharpOption<SystemInformationRecords.SystemChanges> GetHistoricalSystemChanges(DateTime fromDate, DateTime toDate);
        bool ApplyXmlDiagLoggerWithFilter(SystemInformationRecords.XMLDiagLoggerFilter xmlDiagLoggerFilter);
        bool RemoveAllXmlDiagLoggers();
        bool FlushXmlDiagLoggers();
        void FlushEnumerationData();
        string RequestTelemetrySystemId();
        ProxyGuidRecords.ProxyGuidResources RequestProxyGuidResources(ProxyGuidRecords.ProxyGuidResources proxyGuidResources);
        IEnumerable<Tuple<string, string>> RequestProxyGuidResolve(ProxyGuidRecords.ProxyGuidResources proxyGuidResources, FSharpList<string> guidToResolve);
        /// <summary>
        /// The cache lifetime is a nullable long, so null passes no lifetime at all.
        /// </summary>
        bool CacheEnumerationData(long? enumerationCacheTTL);
        /// <summary>
        /// Returns each result paired with a string, next to the `ScriptSpec` built for it.
        /// </summary>
        IEnumerable<Tuple<string, ScriptObserverRecords.ScriptSpec>> RequestScriptSpecsFromScriptProviders(IEnumerable<ScriptProvider> scriptSpecs);
        bool TerminationRequest();
        /// <summary>
        /// The certificate store location picks which `CertStoreLocation` is used. A None result is
        /// null on the C# side.
        /// </summary>
        FSharpOption<NotificationRecords.Notifications> QueryAllNotification(CertStoreLocation certStoreLoc);
        FSharpOption<NotificationRecords.Notifications> ForceResyncQueryAllNotifications(bool downloadedAllowed, CertStoreLocation certStoreLoc);
        void ProcessAddons(bool downloadAllowed, CertStoreLocation certStoreLoc);
        void CancelAddons();
        void PushNotificationEvent(string notificationId, FSharpMap<string, string> parameters);
        void RequestTelemetryUiView(TelemetryRecords.TelemetryView telemetryView);
        void PushToolboxNotificationEvent(string notificationId, int notificationVersion, string eventName, FSharpMap<string, string> parameters);
        /// <summary>
        /// The engine version is optional, so callers must handle null (None).
        /// </summary>
        FSharpOption<reaver.Version> GetReaverVersion();
        void RunWithUserImpersonationAsync(string absolutePath, string[] arguments, FSharpOption<int> parentPid);
        void runExecutableAsProcessUser(uint procPID, bool elevated, string absolutePath, string[] arguments);
        Locale GetLocale();
    }
}
