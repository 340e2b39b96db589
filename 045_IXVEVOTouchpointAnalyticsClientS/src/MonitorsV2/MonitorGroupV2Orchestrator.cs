/*
 * Loads version-2 monitor groups from configuration and starts or stops them as a configuration
 * resolver allows. Load pairs each monitor key listed in a "monitorGroupV2" entry with a loaded
 * monitor of the same data class key. It stores one task per key, holding a new MonitorGroup with
 * its triggers and a data collector. Notified is called by the resolver publisher and decides,
 * task by task, whether the group may collect. It starts the group when allowed and not yet
 * started, and stops it and cleans its data folder in the opposite case. Stop ends every group
 * marked as started. Start does nothing, because groups are started only through Notified.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration.SmartSupport;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces.Monitor;
using IXVEVO.TouchpointAnalyticsClient.Commons.Model;
using IXVEVO.TouchpointAnalyticsClient.Commons.MonitorsV2;
using IXVEVO.TouchpointAnalyticsClient.Commons.MonitorsV2.Enums;
using IXVEVO.TouchpointAnalyticsClient.Commons.MonitorsV2.Triggers;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Properties;
using IXVEVO.TouchpointAnalyticsClient.Service.MonitorsV2.Confs;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace IXVEVO.TouchpointAnalyticsClient.Service.MonitorsV2
{
    class MonitorGroupV2Orchestrator : ISubscriber<ProviderConfigResolverPublisher>, IServiceMonitorOrchestrator
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(MonitorGroupV2Orchestrator));

        private readonly MonitorV2Loader _loader;
        private readonly List<MonitorGroup> _monitorGroups;

        /// <summary>
        /// Keyed by monitor data class key, and shared between Load, Notified and Stop.
        /// </summary>
        readonly ConcurrentDictionary<string, MonitorGroupV2ProviderTask> _monitorGpV2Dic;

        public MonitorGroupV2Orchestrator()
        {
            _monitorGroups = new List<MonitorGroup>();
            _monitorGpV2Dic = new ConcurrentDictionary<string, MonitorGroupV2ProviderTask>();
            _loader = new MonitorV2Loader();
        }
        public string Name => typeof(MonitorGroupV2Orchestrator).Name;

        public void Begin()
        {
            _monitorGroups.ForEach(monitor => monitor.Begin());
        }
        public void Notified(IPublisher<ProviderConfigResolverPublisher> publisher)
        {
            // The lock makes notifications run one at a time, so two notifications cannot both
            // decide to start or stop the same group.
            lock (this)
            {
                if (publisher == null)
                {
                    return;
                }
                if (publisher is ProviderConfigResolverPublisher resolver)
                {
                    try
                    {
                        // The availability map is rebuilt on every notification, so configuration
                        // changes take effect at the next notification.
                        var publisherDictionary = _loader.GetProvidersAvailableValue();
                        var definitions = _monitorGpV2Dic;

                        foreach (var group in definitions ?? Enumerable.Empty<KeyValuePair<string, MonitorGroupV2ProviderTask>>())
                        {
                            try
                            {
                                var groupValue = group.Value;
                                if (groupValue == null)
                                {
                                    continue;
                                }

                                var groupV2 = groupValue.MonitorGroup;
                                if (groupV2 == null)
                                {
                                    continue;
                                }
                                // The resolver decides from the task's collector name and data
                                // class key together with the availability map. Its explanation
                                // comes back in log and is written at debug level.
                                var allowed = resolver.GetProviderAllowedToCollectData(groupValue.DataCollector, publisherDictionary, out var log);

                                LOG.Debug(string.Format("[{0}][{1}] is allowed to collect data...?? :: [{2}]", groupValue.DataCollector.Name, groupValue.DataCollector.DataClassKey, allowed));
                                LOG.Debug(log);
                                if (allowed)
                                {
                                    if (!group.Value.ProviderStarted)
                                    {
                                        //Start Provider
                                        group.Value.MonitorGroup.Begin();
                                        group.Value.ProviderStarted = true;
                                        _monitorGpV2Dic[@group.Key] = group.Value;
                                    }
                                }
                                else
                                {
                                    if (group.Value.ProviderStarted)
                                    {
                                        //Stop Provider
                                        group.Value.MonitorGroup.Stop();
                                        group.Value.ProviderStarted = false;
                                        _monitorGpV2Dic[@group.Key] = group.Value;
                                        //Clean directory only if disabled.
                                        groupV2.CleanDataFolder(groupValue.DataCollector.Name);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure in one group is reported to the resolver and the loop
                                // moves on to the next group.
                                resolver.OnError(this, ex);
                            }

                        }

                        // Completion is reported only after every group has been visited. An
                        // exception outside the per-group handling reports an error instead of
                        // completion.
                        resolver.OnCompleted(this);
                        return;
                    }
                    catch (Exception ex)
                    {
                        resolver.OnError(this, ex);
                        return;
                    }
                }
                // A publisher of any other type is ignored apart from this debug message.
                LOG.Debug($"[{publisher?.Name}] is not type of '{typeof(ProviderConfigResolverPublisher).Name}'");
            }
        }

        /// <summary>
        /// Uses the monitor's own DataClassKey when it is not blank, and otherwise reads the
        /// DataClassKey attribute of its data class type. The result can be null when neither is
        /// present.
        /// </summary>
        private string ClassIdForMonitor(IMonitor monitor)
        {
            if (!string.IsNullOrWhiteSpace(monitor.DataClassKey))
            {
                return monitor.DataClassKey;
            }
            // The attribute lookup depends on DataClassType being set on the monitor.
            return monitor.DataClassType.GetCustomAttribute(typeof(Commons.Objects.Attributes.DataClassKey)) is Commons.Objects.Attributes.DataClassKey attribute ? attribute.value : null;
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so "Time" counts as unknown. The exception is not
        /// caught in LoadGroups, so it propagates out of Load.
        /// </summary>
        private Trigger GetTriggerForConf(TriggerConf conf)
        {
            switch (conf.Type)
            {
                case "powermodechange":
                    {
                        return new PowerModeChangeTrigger(conf.Settings);
                    }
                case "time":
                    {
                        return new TimeTrigger(conf.Settings);
                    }
                default:
                    {
                        throw new Exception("Unknown trigger type: " + conf.Type);
                    }
            }
        }

        private bool LoadGroups()
        {
            // ToDictionary throws when two monitors share a key or when a key is null, and that
            // exception propagates out of Load.
            var loadedMonitors = _loader.LoadProviders()?.ToDictionary(ClassIdForMonitor) ?? new Dictionary<string, IMonitor>();
            var monitorGroupConfs = TaConfigurationFile.Instance.ReadList<MonitorGroupConf>("monitorGroupV2") ?? new List<MonitorGroupConf>();
            // A new MonitorGroup is built for each listed monitor key, not once per entry. For
            // example, an entry listing "a" and "b" yields two groups, stored under the keys "a"
            // and "b". A key listed in two entries is overwritten by the later one.
            foreach (var monitorGroupConf in monitorGroupConfs)
            {
                foreach (var monitorClassId in monitorGroupConf.Monitors ?? Enumerable.Empty<string>())
                {
                    var monitorGroup = new MonitorGroup(monitorGroupConf.Name, monitorGroupConf.Version, monitorGroupConf.Type, monitorGroupConf.Aggregation, monitorGroupConf.Transfer, monitorGroupConf.MinSamples);

                    if (loadedMonitors.TryGetValue(monitorClassId, out IMonitor foundMonitor))
                    {
                        monitorGroup.AddMonitor(foundMonitor);
                        // The collector is named after the monitor and keyed by the configured
                        // class ID. These are the two values Notified later passes to the
                        // resolver.
                        _monitorGpV2Dic[monitorClassId] = new MonitorGroupV2ProviderTask()
                        {
                            MonitorGroup = monitorGroup,
                            DataCollector = new ProviderDataCollector(foundMonitor.Name, new Commons.Objects.Attributes.DataClassKey(monitorClassId))
                        };
                    }
                    else
                    {
                        LOG.WarnFormat("[MONITOR GROUP {0}] Unable to find monitor for class IDs {1}", monitorGroupConf.Name, monitorClassId);
                    }

                    // Triggers are built even when no monitor matched the key, so an unknown
                    // trigger type throws in that case too.
                    if (monitorGroupConf.Type == MonitorGroupType.Aggregation)
                    {
                        monitorGroupConf.AggregationTriggers.Select(GetTriggerForConf).ToList().ForEach(monitorGroup.AddAggregationTrigger);
                        monitorGroupConf.SampleTriggers.Select(GetTriggerForConf).ToList().ForEach(monitorGroup.AddSampleTrigger);
                    }
                    else if (monitorGroupConf.Type == MonitorGroupType.Event)
                    {
                        monitorGroupConf.EventTriggers.Select(GetTriggerForConf).ToList().ForEach(monitorGroup.AddEventTrigger);
                    }
                    else
                    {
                        LOG.WarnFormat("Unknown monitor group type: {0}", monitorGroupConf.Type);
                    }
                }
            }
            // The count includes tasks stored by earlier Load calls. The result is true only when
            // at least one monitor key has been matched.
            return Convert.ToInt32(_monitorGpV2Dic?.Count) > 0;
        }

        public bool Load()
        {
            return LoadGroups();
        }

        /// <summary>
        /// Always returns true without starting anything. Groups begin running only once Notified
        /// allows them.
        /// </summary>
        public bool Start()
        {
            return true;
        }

        /// <summary>
        /// Only groups marked as started are stopped. A failure is logged at debug level and does
        /// not stop the loop. The method always returns true.
        /// </summary>
        public bool Stop()
        {
            var monitors = _monitorGpV2Dic;
            foreach (var mgpd in monitors ?? Enumerable.Empty<KeyValuePair<string, MonitorGroupV2ProviderTask>>())
            {
                try
                {
                    if (mgpd.Value.ProviderStarted)
                    {
                        mgpd.Value.MonitorGroup?.Stop();
                    }
                }
                catch (Exception ex)
                {
                    LOG.Debug(string.Format("Exception :: [{0}] :: {1}", mgpd.Value?.DataCollector?.Name, ex));
                }
            }
            return true;
        }
    }
}
