/*
 * Turns peripheral change-event watchers on and off according to the CaaS configuration and the
 * publisher's permission check, but only on devices that report themselves as slice devices. Load
 * builds one task per peripheral event from CaasLoader, keyed by lower-cased name, and starts each
 * event. Notified, called by a ProviderConfigResolverPublisher, re-reads the application type,
 * config and availability, then registers or unregisters each task's WMI watcher. Load, Notified,
 * Start, Stop and IsSliceDevice share one static lock, so none of them overlap across any
 * instance, and the task map is only touched under it.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration.SmartSupport;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces.Monitor;
using IXVEVO.TouchpointAnalyticsClient.Commons.Model;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects.Attributes;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Models.Config;
using IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Properties;
using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib
{
    public class CaaSOrchestrator : ISubscriber<ProviderConfigResolverPublisher>, IServiceMonitorOrchestrator
    {
        /// <summary>
        /// Static, so every orchestrator instance serializes on the same object; Monitor locks are
        /// re-entrant, which lets Load and Notified read IsSliceDevice while already holding it.
        /// </summary>
        private static readonly object _opsMutex = null;
        private readonly CaasLoader _loader;
        private static readonly log4net.ILog LOG = log4net.LogManager.GetLogger(typeof(CaaSOrchestrator));

        /// <summary>
        /// Maps lower-cased peripheral event name to its task; filled by Load and walked by
        /// Notified, which only flips ProviderStarted and never adds keys. A null name becomes the
        /// empty-string key.
        /// </summary>
        private readonly ConcurrentDictionary<string, CaaSProviderDataCollectionTask> _collectionTask;

        static CaaSOrchestrator()
        {
            _opsMutex = new object();
        }

        public CaaSOrchestrator()
        {
            _loader = new CaasLoader();

            _collectionTask = new ConcurrentDictionary<string, CaaSProviderDataCollectionTask>();
        }

        /// <summary>
        /// Queried afresh on each read, not cached; when it is false both Load and Notified return
        /// without doing anything else.
        /// </summary>
        public bool IsSliceDevice
        {
            get
            {
                lock (_opsMutex)
                {
                    return HPCaaSClientLib.Properties.SliceLoader.IsSliceDevice();
                }
            }
        }

        public string Name
        {
            get
            {
                return "CaasOrchestrator";
            }
        }

        /// <summary>
        /// Returns true even on non-slice devices, where no task is created. Each call replaces
        /// existing entries with new tasks whose ProviderStarted is false, because LoadPeripherals
        /// hands back fresh event objects; two events with the same lower-cased name leave only the
        /// last in the map, though both are started.
        /// </summary>
        public bool Load()
        {
            lock (_opsMutex)
            {
                var sliceDevice = this.IsSliceDevice;

                LOG.Warn($"Is Slice Device..?? :: [{sliceDevice}]");

                if (!sliceDevice)
                {
                    LOG.Warn("Skip CaaS provider Data Collection.");

                    return true;
                }

                foreach (IPeripheralsChangeEvent peripheralsChangeEvent in _loader.LoadPeripherals() ?? Enumerable.Empty<IPeripheralsChangeEvent>())
                {
                    if (peripheralsChangeEvent != null)
                    {
                        string provider = peripheralsChangeEvent.Name?.ToLower() ?? string.Empty;

                        _collectionTask[provider] = new CaaSProviderDataCollectionTask() { PeripheralsChangeEvent = peripheralsChangeEvent };
                        peripheralsChangeEvent.Start();
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// The registry read, config read and availability map are taken once per notification and
        /// shared by every task in the loop.
        /// </summary>
        public void Notified(IPublisher<ProviderConfigResolverPublisher> publisher)
        {
            lock (_opsMutex)
            {
                try
                {
                    var sliceDevice = this.IsSliceDevice;

                    LOG.Warn($"Is Slice Device..?? :: [{sliceDevice}]");

                    if (!sliceDevice)
                    {
                        LOG.Warn("Skip CaaS provider Data Collection.");

                        return;
                    }

                    // On a registry error GetApplicationTypeFromReg returns the current
                    // CaaSConstants.ApplicationType, so this assignment then leaves the value
                    // unchanged.
                    CaaSConstants.ApplicationType = GetApplicationTypeFromReg();
                    ConcurrentDictionary<string, CaaSConfig> caasConfigs = _loader.GetCaaSConfig();
                    ConcurrentDictionary<string, bool> providerAvailableValues = _loader.GetProvidersAvailableValue(caasConfigs);

                    if (publisher is ProviderConfigResolverPublisher pub)
                    {
                        foreach (KeyValuePair<string, CaaSProviderDataCollectionTask> keyAndValue in _collectionTask ?? Enumerable.Empty<KeyValuePair<string, CaaSProviderDataCollectionTask>>())
                        {
                            try
                            {
                                string provider = keyAndValue.Key?.ToLower() ?? string.Empty;

                                // Config keys are the lower-cased ProviderName, so an event named
                                // "Cam" matches a config whose ProviderName is "CAM" (both give
                                // "cam"); tasks with no matching entry are skipped without calling
                                // OnCompleted.
                                if (!caasConfigs.TryGetValue(provider, out CaaSConfig providerConfig))
                                    continue;

                                if (providerConfig == null)
                                    continue;

                                ProviderDataCollector dataCollector = new ProviderDataCollector(
                                    providerConfig.ProviderName,
                                    new DataClassKey(providerConfig.DataClassKey)
                                );

                                bool isCollectionAllowed = pub.GetProviderAllowedToCollectData(
                                    dataCollector, providerAvailableValues,
                                    out StringBuilder errorMessage);

                                LOG.Debug($"[{dataCollector.Name}][{dataCollector.DataClassKey?.value}] allowed to collect data..?? :: [{isCollectionAllowed}]");
                                LOG.Debug(errorMessage);

                                // ProviderStarted makes both branches idempotent: repeated allowed
                                // notifications do not register the watcher twice, and repeated
                                // denials do not unregister twice. Load already called Start once,
                                // and this branch calls it again after registering the watcher.
                                if (isCollectionAllowed)
                                {
                                    if (!keyAndValue.Value.ProviderStarted)
                                    {
                                        keyAndValue.Value.PeripheralsChangeEvent.RegisterWmiWatcher();

                                        keyAndValue.Value.PeripheralsChangeEvent.Start();

                                        keyAndValue.Value.ProviderStarted = true;
                                    }
                                }
                                else
                                {
                                    // Only the watcher is unregistered; Start is not undone and
                                    // the task stays in the map, so a later allowed notification
                                    // registers and starts it again.
                                    if (keyAndValue.Value.ProviderStarted)
                                    {
                                        keyAndValue.Value.PeripheralsChangeEvent.UnRegisterWmiWatcher();

                                        keyAndValue.Value.ProviderStarted = false;
                                    }
                                }

                                // Reported once per task that reached the decision, so one
                                // notification can produce several OnCompleted calls or none.
                                pub.OnCompleted(this);
                            }
                            catch (Exception ex)
                            {
                                // A failure in one task is reported to the publisher and the loop
                                // moves on to the next task.
                                pub.OnError(this, ex);
                            }
                        }
                    }
                    else
                        LOG.Debug($"[{publisher?.Name}] is not type of '{typeof(ProviderConfigResolverPublisher).Name}'");
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Does no work; taking the lock only makes the caller wait for a running Load or Notified
        /// before reporting success.
        /// </summary>
        public bool Start()
        {
            lock (_opsMutex)
            {

                return true;
            }
        }

        /// <summary>
        /// Like Start, only waits on the shared lock and reports success; it does not unregister
        /// any watcher.
        /// </summary>
        public bool Stop()
        {
            lock (_opsMutex)
            {

                return true;
            }
        }

        /// <summary>
        /// Returns the integer DefaultConfigApp value under HKLM as a string, e.g. 2 becomes "2".
        /// When the read yields null, falls back to "ZR" if PeripheralInfo.IsZoomRoomDevice() is
        /// true, else "MTR". Any exception, including one from that device check, is logged and
        /// yields the current CaaSConstants.ApplicationType.
        /// </summary>
        public static string GetApplicationTypeFromReg()
        {
            try
            {
                object readValue = null;

                readValue = RegistryUtils.ReadValue<int>(RegistryHive.LocalMachine, @"Policies\MellaDor\HPConfApplication\", "DefaultConfigApp");

                string applicationType = readValue?.ToString();
                LOG.Info("Application Type in the Reg : " + applicationType);

                if (applicationType == null)
                {
                    if (HPCaaSClientLib.Properties.PeripheralInfo.IsZoomRoomDevice())
                        return "ZR";
                    else
                        return "MTR";
                }
                else
                    return applicationType;
            }
            catch (Exception e)
            {
                var message = "Error reading an Application type entry from the registry. Hence taking default";
                LOG.Error(message, e);
            }

            return CaaSConstants.ApplicationType;
        }
    }

    /// <summary>
    /// Per-provider state: the event object and whether Notified currently has its WMI watcher
    /// registered.
    /// </summary>
    class CaaSProviderDataCollectionTask
    {
        public bool ProviderStarted { get; set; }
        public IPeripheralsChangeEvent PeripheralsChangeEvent { get; set; }
    }
}
