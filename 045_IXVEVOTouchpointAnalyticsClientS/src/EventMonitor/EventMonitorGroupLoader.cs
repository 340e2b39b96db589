/*
 * Builds a lookup of which event subscribers may collect data, and loads event monitor group
 * implementations from assembly files. GetProvidersAvailableValue reads the "eventMonitorGroup-v2"
 * setting list. It walks each group, then each publisher, then each publisher setting, and records
 * the setting's Available flag under every allowed subscriber name. LoadAssembliesFromDll creates
 * instances of the exported concrete types of one file and keeps those that implement
 * IEventMonitorGroup. LoadProviders hands the loading work to the inherited InternalLoadAssembly.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Providers.EventMonitor;
using IXVEVO.TouchpointAnalyticsClient.Service.EventMonitor.Settings;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;

namespace IXVEVO.TouchpointAnalyticsClient.Service.EventMonitor
{
    public sealed class EventMonitorGroupLoader : DynamicTypeLoader<IEventMonitorGroup>
    {
        public override ConcurrentDictionary<string, bool> GetProvidersAvailableValue()
        {
            var directory = new ConcurrentDictionary<string, bool>();

            // The null fallback means the null test below can never be true here, so only an empty
            // list leads to the early return of an empty map.
            var monitorGroups = _taConfig.Value.ReadList<MonitorGroupSetting>("eventMonitorGroup-v2") ?? new List<MonitorGroupSetting>();
            if (monitorGroups == null || monitorGroups.Count == 0)
            {
                return directory;
            }
            foreach (var grp in monitorGroups)
            {
                // Null or empty levels are skipped at every depth rather than failing the whole
                // scan, so one malformed group or publisher does not hide the others.
                if (grp != null && grp.Publishers != null && grp.Publishers.Count != 0)
                {
                    foreach (var pb in grp.Publishers)
                    {
                        if (pb != null && pb.Setting != null && pb.Setting.Count != 0)
                        {
                            foreach (var s in pb.Setting)
                            {
                                if (s != null && s.AllowedSubscribers != null && s.AllowedSubscribers.Count != 0)
                                {
                                    var available = s.Available;
                                    var subscribers = s.AllowedSubscribers;
                                    foreach (var sn in subscribers ?? Enumerable.Empty<string>())
                                    {
                                        if (!string.IsNullOrWhiteSpace(sn))
                                        {
                                            // Keys are lower-cased and then trimmed, so " Foo " is
                                            // stored as "foo". When the same subscriber appears in
                                            // several settings, the last one visited sets its
                                            // flag.
                                            directory[sn.ToLower().Trim()] = available;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return directory;
        }

        protected override List<IEventMonitorGroup> LoadAssembliesFromDll(string fileName)
        {
            var monitors = new List<IEventMonitorGroup>();
            // If the file cannot be read, the outer catch returns whatever instances were
            // collected before the failure, which may be none.
            try
            {
                foreach (Type type in GetAssemblyExportedTypes(fileName))
                {
                    // Interfaces and static classes also carry the Abstract flag, so they are
                    // skipped here along with abstract classes.
                    if ((type.Attributes & TypeAttributes.Abstract) != TypeAttributes.Abstract)
                    {
                        // Types that lack a public parameterless constructor, or whose constructor
                        // throws, are silently dropped. Instances that do not implement
                        // IEventMonitorGroup are discarded.
                        try
                        {
                            if (Activator.CreateInstance(type) is IEventMonitorGroup monitor)
                            {
                                monitors.Add(monitor);
                            }
                        }
                        catch (Exception) { }
                    }
                }
            }
            catch (Exception) { }
            return monitors;
        }

        public override List<IEventMonitorGroup> LoadProviders()
        {
            return InternalLoadAssembly();
        }
    }
}
