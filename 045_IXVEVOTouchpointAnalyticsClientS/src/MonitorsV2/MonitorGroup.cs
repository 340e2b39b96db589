/*
 * Runs a named group of monitors driven by triggers, in one of two modes. In an aggregation group,
 * sample triggers make each monitor collect a sample into an in-memory list. Aggregation triggers
 * then turn each list into a data class once it holds at least the minimum count, and the list is
 * cleared either way. In an event group, each event trigger turns whatever each monitor has cached
 * into a data class straight away. Data classes are stamped with the group name and version,
 * appended to the monitor's history file and then to its monitor cache. Begin must pass
 * authentication and consent checks before any handler is attached, and Stop detaches them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using IXVEVO.TouchpointAnalyticsClient.API.Cloud;
using IXVEVO.TouchpointAnalyticsClient.API.Cloud.Utils;
using IXVEVO.TouchpointAnalyticsClient.Commons.MonitorsV2;
using IXVEVO.TouchpointAnalyticsClient.Commons.MonitorsV2.Enums;
using IXVEVO.TouchpointAnalyticsClient.Commons.MonitorsV2.Exceptions;
using IXVEVO.TouchpointAnalyticsClient.Commons.MonitorsV2.Helpers;
using IXVEVO.TouchpointAnalyticsClient.Commons.MonitorsV2.Triggers;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Properties;
using IXVEVO.TouchpointAnalyticsClient.Commons.Security;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using log4net;
using Newtonsoft.Json;
using TouchpointAnalyticsClientAPI.Code.Cloud.Utils;
using TouchpointAnalyticsClientCommons.Code.TouchpointAnalyticsClient.Commons.MonitorsV2;

namespace IXVEVO.TouchpointAnalyticsClient.Service.MonitorsV2
{
    internal class MonitorGroup
    {
        private static ILog LOG = LogManager.GetLogger(typeof(MonitorGroup));

        private readonly string _name;
        private readonly string _version;
        private readonly MonitorGroupType _type;
        private readonly AggregationType _aggregationType;
        private readonly TransferType _transferType;

        /// <summary>
        /// Triggers per kind. Which lists can be filled depends on the group type, and the Add
        /// methods enforce this.
        /// </summary>
        private readonly List<Trigger> _sampleTriggers = new List<Trigger>();
        private readonly List<Trigger> _aggregationTriggers = new List<Trigger>();
        private readonly List<Trigger> _eventTriggers = new List<Trigger>();
        private readonly List<IMonitor> _monitors = new List<IMonitor>();
        private readonly Random _random = new Random();

        /// <summary>
        /// Samples waiting for aggregation, keyed by monitor type full name and only read or
        /// created through CachedSamples.
        /// </summary>
        private readonly Dictionary<string, List<Sample>> _samplesDictionary =
            new Dictionary<string, List<Sample>>();

        /// <summary>
        /// Fewest cached samples a monitor needs at an aggregation trigger to produce a data class;
        /// smaller lists are dropped.
        /// </summary>
        private readonly int _minSamples;

        private CloudUploaderHandler _uploaderHandler;
        /// <summary>
        /// Consent as read in Begin. Once a handler sees consent withdrawn, the flag stays false
        /// and every later trigger is ignored until Begin runs again.
        /// </summary>
        private bool _hasConsent;
        /// <summary>
        /// Counter bumped by each Begin and Stop, so a delayed aggregation start can tell whether
        /// it is still current.
        /// </summary>
        private int _startGeneration;


        public MonitorGroup(string name, string version, MonitorGroupType type, AggregationType aggregationType, TransferType transferType, int minSamples=5)
        {
            _name = name;
            _version = version;
            _type = type;
            _aggregationType = aggregationType;
            _transferType = transferType;
            _minSamples = minSamples;
        }

        /// <summary>
        /// Valid only for aggregation groups; an event group throws MonitorStateException. Triggers
        /// added after the delayed attach in Begin are never subscribed.
        /// </summary>
        public void AddSampleTrigger(Trigger trigger)
        {
            switch (_type)
            {
                case MonitorGroupType.Aggregation:
                    _sampleTriggers.Add(trigger);
                    break;

                case MonitorGroupType.Event:
                    throw new MonitorStateException("Cannot add sample trigger for event groups");
            }
        }

        /// <summary>
        /// Same rules as AddSampleTrigger: aggregation groups only, and added triggers are
        /// subscribed only by the delayed attach in Begin.
        /// </summary>
        public void AddAggregationTrigger(Trigger trigger)
        {
            switch (_type)
            {
                case MonitorGroupType.Aggregation:
                    _aggregationTriggers.Add(trigger);
                    break;

                case MonitorGroupType.Event:
                    throw new MonitorStateException("Cannot add aggregation trigger for event groups");
            }
        }

        /// <summary>
        /// Event groups only; aggregation groups throw MonitorStateException. Begin subscribes the
        /// list as it stands, so triggers added afterwards fire no handlers.
        /// </summary>
        public void AddEventTrigger(Trigger trigger)
        {
            switch (_type)
            {
                case MonitorGroupType.Aggregation:
                    throw new MonitorStateException("Cannot add event trigger for aggregation groups");

                case MonitorGroupType.Event:
                    _eventTriggers.Add(trigger);
                    break;
            }
        }

        /// <summary>
        /// Monitors must derive from the generic Monitor base. Anything that implements IMonitor
        /// directly is logged and left out of the group without an exception.
        /// </summary>
        public void AddMonitor(IMonitor monitor)
        {
            if (!ReflectionHelper.IsSubClassOfGeneric(monitor.GetType(), typeof (Monitor<,,>)))
            {
                LOG.Error("Do not inherit from IMonitor directly. Be sure to inherit from Monitor.");
                return;
            }

            _monitors.Add(monitor);
        }

        /// <summary>
        /// Nothing is opened or attached when authentication returns any level other than NONE or
        /// when consent is missing. Both cases only log a warning and return.
        /// </summary>
        public void Begin()
        {
            _uploaderHandler = new CloudUploaderHandler();
            if (_uploaderHandler.Authenticate() != ControlInterventionLevel.NONE)
            {
                LOG.Warn("No permissions to upload. Won't start triggers.'");
                return;
            }

            _hasConsent = ShouldHelper.ShouldCollect();
            if (!_hasConsent)
            {
                LOG.Warn("Monitors disabled due to lack of consent (ProcessData is FALSE).");
                return;
            }

            _monitors.ForEach(monitor => monitor.Open());

            switch (_type)
            {
                case MonitorGroupType.Aggregation:
                    // Aggregation handlers are attached only after the delay, so sampling begins
                    // on an hour or half-hour boundary. Calling Stop before the delay ends keeps
                    // them from being attached.
                    int generation;
                    lock (this)
                    {
                        // Each Begin takes a new generation, so only the continuation of the
                        // latest Begin, with no Stop after it, attaches handlers.
                        generation = ++_startGeneration;
                    }
                    Task
                        .Delay(DelayFinder.ForAggregationType(_aggregationType))
                        .ContinueWith(_ =>
                        {
                            lock (this)
                            {
                                if (generation != _startGeneration)
                                {
                                    return;
                                }
                                _sampleTriggers.ForEach(t => t.Triggered += SampleTriggered);
                                _aggregationTriggers.ForEach(t => t.Triggered += AggregationTriggered);
                            }
                        });
                    break;

                case MonitorGroupType.Event:
                    _eventTriggers.ForEach(t => t.Triggered += EventTriggered);
                    break;

                default:
                    throw new MonitorStateException(String.Format("Unknown MonitorGroupType: {0}", _type));
            }
        }

        internal void CleanDataFolder(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return;
            }
            // Only the argument is trimmed. Monitor names are compared lower-cased but untrimmed,
            // so " Disk " matches a monitor named "disk" but not one named "disk ".
            name = name.Trim().ToLower();
            var monitors = _monitors.Where(item => !string.IsNullOrWhiteSpace(item.Name) && item.Name.ToLower() == name)?.ToList();

            foreach (var monitor in monitors ?? Enumerable.Empty<IMonitor>())
            {
                monitor.CleanSampleFolder();
            }
        }

        /// <summary>
        /// Bumping the generation under the same lock as Begin's continuation cancels a pending
        /// attach. Removing an event handler that was never attached has no effect, so Stop works
        /// whether or not handlers were attached.
        /// </summary>
        public void Stop()
        {
            lock (this)
            {
                _startGeneration++;
            }
            _monitors.ForEach(monitor => monitor.Close());
            _sampleTriggers.ForEach(t => t.Triggered -= SampleTriggered);
            _aggregationTriggers.ForEach(t => t.Triggered -= AggregationTriggered);
            _eventTriggers.ForEach(t => t.Triggered -= EventTriggered);
        }

        /// <summary>
        /// Keyed by the monitor's type full name, so two monitors of the same type share one list.
        /// The same list object is returned on each call, so callers that add to it or clear it
        /// change the cache itself.
        /// </summary>
        private List<Sample> CachedSamples(IMonitor monitor)
        {
            var name = monitor.GetType().FullName;
            List<Sample> list;

            // Called from the parallel workers of every trigger, so the lookup and the insert are
            // made under the dictionary's lock.
            lock (_samplesDictionary)
            {
                if (this._samplesDictionary.TryGetValue(name, out list))
                {
                    return list;
                }

                list = new List<Sample>();
                this._samplesDictionary[name] = list;
                return list;
            }
        }

        private void UploadDataClasses(List<MonitorDataClass> dataClasses)
        {
            Task
                .Run(() =>
                {
                    var serialized = JsonConvert.SerializeObject(
                        new Event { Unit = Unit.CreateDefault(), DataClasses = dataClasses.Cast<DataClass>().ToList() },
                        Formatting.Indented,
                        new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

                    var encrypted = CryptoUtils.EncryptString(serialized);

                    try
                    {
                        FileInfo file;
                        lock (this)
                        {
                            file = new FileInfo(Path.Combine(TouchpointAnalyticsClientConstants.CommonDataFolderPath, "JSON Files", $"MonitorsV2_{TimeUtils.UtcNowTimestamp()}_{Guid.NewGuid()}.json"));
                        }
						LOG.InfoFormat("Serializing to file {0}", file.FullName);
                        file.Directory.Create();

                        File.WriteAllText(file.FullName, encrypted);

                        _uploaderHandler.AddToBacklog(new List<FileInfo>() {file});
                    }
                    catch (Exception e)
                    {
                        LOG.Error("Unable to serialize content to disk. Reason: " + e.Message);
                    }
                })
                .ContinueWith(async _ => { await Task.Delay(DelayFinder.ForTransferType(_transferType)); })
                .ContinueWith(_ => _uploaderHandler.FlushBacklog());
        }

        /// <summary>
        /// Starts the append on a thread pool task and returns at once, so callers neither wait for
        /// the write nor see its exceptions.
        /// </summary>
        private void AddDataclassesToCache(IMonitor fromMonitor, params MonitorDataClass[] dataClasses)
        {
            Task.Run(() =>
            {
                ((SerializedCache)MonitorCache.ForMonitor(fromMonitor)).AppendToFile(dataClasses);
            });
        }

        /// <summary>
        /// Returns the stamped data class, or null when the monitor produced none or an exception
        /// occurred. In every case the monitor's cached samples are emptied afterwards, so they are
        /// never reused by a later trigger.
        /// </summary>
        private MonitorDataClass ProcessSamples(IMonitor monitor, TriggerEventData triggerEventData)
        {
            MonitorDataClass dataClass;

            try
            {
                // The monitor builds its data class from the cached samples; a null result means
                // it produced nothing for this trigger.
                dataClass = monitor.GetDataClass(CachedSamples(monitor), triggerEventData);

                if (dataClass != null)
                {
                    dataClass.GroupName = _name;
                    dataClass.GroupVersion = _version;

                    var sampleFile = MonitorHistoryFile.FileForMonitor(monitor);
                    // The history file is resolved per monitor, and its path is handed back to the
                    // monitor before the data class is appended.
                    monitor.SampleFile = sampleFile.SampleFile;

                    ((SerializedCache)sampleFile).AppendToFile(new MonitorDataClass[] { dataClass });
                }
                else
                {
                    LOG.Info(String.Format("Sample not processed by monitor {0}", monitor));
                }
            }
            catch (Exception e)
            {
                LOG.Error(String.Format("Failed to process sample for monitor {0}", monitor), e);
                dataClass = null;
            }

            CachedSamples(monitor).Clear();

            return dataClass;
        }

        private void SampleTriggered(object sender, TriggerEventData e)
        {
            // Short-circuits on the cached flag, so once consent is lost, triggers no longer call
            // ShouldCollect.
            if (!_hasConsent || !ShouldHelper.ShouldCollect())
            {
                _hasConsent = false;
                LOG.Warn("Monitors disabled due to lack of consent (ProcessData is FALSE).");
                return;
            }

            // Locking the group serializes the sample, aggregation and event handlers, so an
            // aggregation never runs while samples are being added.
            lock (this)
            {
                Parallel.ForEach(_monitors, monitor =>
                {
                    try
                    {
                        // A null sample is skipped. An exception is logged for that monitor only,
                        // while the other monitors in the parallel loop continue.
                        var sampleTaken = monitor.CollectSample(e);

                        if (sampleTaken != null)
                        {
                            lock (_samplesDictionary)
                            {
                                CachedSamples(monitor).Add(sampleTaken);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LOG.Warn("Failed to sample monitor " + monitor.Name, ex);
                    }
                });
            }
        }

        private void AggregationTriggered(object sender, TriggerEventData e)
        {
            if (!_hasConsent || !ShouldHelper.ShouldCollect())
            {
                _hasConsent = false;
                LOG.Warn("Monitors disabled due to lack of consent (ProcessData is FALSE).");
                return;
            }

            lock (this)
            {
                Parallel.ForEach(_monitors, monitor =>
                {
                    try
                    {
                        var samples = CachedSamples(monitor);

                        // Example: with the default minimum of 5, four cached samples are cleared
                        // without output. Five or more are processed and then cleared by
                        // ProcessSamples.
                        if (samples.Count >= _minSamples)
                        {
                            var dataClass = ProcessSamples(monitor, e);

                            if (dataClass != null)
                            {
                                // The append to the monitor cache runs on its own task, so the
                                // handler moves on without waiting for it.
                                AddDataclassesToCache(monitor, dataClass);
                            }
                        }
                        else
                        {
                            samples.Clear();
                        }
                    }
                    catch (Exception ex)
                    {
                        LOG.Warn("Failed to sample monitor " + monitor.Name, ex);
                    }
                });
            }
        }

        private void EventTriggered(object sender, TriggerEventData e)
        {
            if (!_hasConsent || !ShouldHelper.ShouldCollect())
            {
                _hasConsent = false;
                LOG.Warn("Monitors disabled due to lack of consent (ProcessData is FALSE).");
                return;
            }

            lock (this)
            {
                Parallel.ForEach(_monitors, monitor =>
                {
                    try
                    {
                        // Unlike aggregation, there is no minimum count: each event processes
                        // whatever the monitor has cached, possibly nothing.
                        var dataClass = ProcessSamples(monitor, e);

                        if (dataClass != null)
                        {
                            AddDataclassesToCache(monitor, dataClass);
                        }
                    }
                    catch (Exception ex)
                    {
                        LOG.Warn("Failed to sample monitor " + monitor.Name, ex);
                    }
                });
            }
        }
    }
}
