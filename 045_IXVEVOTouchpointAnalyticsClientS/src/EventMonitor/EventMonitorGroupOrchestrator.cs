/*
 * Builds, from configuration, the PnP device-change publishers and ties each one to the
 * event-monitor groups whose monitor model it names. It then switches each group's subscription on
 * or off whenever the provider-config resolver notifies it. Load takes the groups from the loader
 * and reads the "eventMonitorGroup-v2" list. For each PnPDeviceChanged setting it creates one
 * publisher and a dictionary of collection tasks keyed by collector name. Notified runs under a
 * static lock: it asks the resolver whether each collector may collect, adjusts subscriptions
 * through the ProviderStarted flags, and then starts or stops the publisher's watchers. Load must
 * run first, because Notified and Stop work only on the task list that Load fills.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration.SmartSupport;
using IXVEVO.TouchpointAnalyticsClient.Commons.Helper;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces.Monitor;
using IXVEVO.TouchpointAnalyticsClient.Commons.Model;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Providers.EventMonitor;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using IXVEVO.TouchpointAnalyticsClient.Service.EventMonitor.Publisher;
using IXVEVO.TouchpointAnalyticsClient.Service.EventMonitor.Settings;
using log4net;
using IXVEVO.Code.TouchpointAnalyticsClient.Commons.Interfaces;

namespace IXVEVO.TouchpointAnalyticsClient.Service.EventMonitor
{
    /// <summary>
    /// Subscribes to the resolver publisher and also serves as a service orchestrator, so it is
    /// driven by both Load/Start/Stop and Notified.
    /// </summary>
    internal class EventMonitorGroupOrchestrator : ISubscriber<ProviderConfigResolverPublisher>,
        IServiceMonitorOrchestrator
    {
        /// <summary>
        /// The lock is static, so Notified calls are serialized across every instance of this
        /// class, not just one.
        /// </summary>
        private static readonly object _opsMutex = new object();

        private static readonly ILog LOG = LogManager.GetLogger(typeof(EventMonitorGroupOrchestrator));
        /// <summary>
        /// Supplies both the event-monitor groups and the provider availability values that
        /// Notified passes to the resolver.
        /// </summary>
        private readonly EventMonitorGroupLoader _loader;
        /// <summary>
        /// Holds every group Load has received; GetEventMonitorDataCollectionTask searches this
        /// list when building tasks.
        /// </summary>
        private readonly List<IEventMonitorGroup> _subscribers;
        /// <summary>
        /// Holds one entry per publisher setting that matched at least one group; Notified and Stop
        /// iterate it.
        /// </summary>
        private readonly List<EventMonitorProviderTask> _eventMonitorsTask;

        /// <summary>
        /// Name of orchestrator; it must be unique
        /// </summary>
        public string Name => "EventMonitorGroupOrchestrator";

        /// <summary>
        ///     The public constructor.
        /// </summary>
        public EventMonitorGroupOrchestrator()
        {
            _loader = new EventMonitorGroupLoader();
            _subscribers = new List<IEventMonitorGroup>();
            _eventMonitorsTask = new List<EventMonitorProviderTask>();
        }

        /// <summary>
        /// Returns false only when the loader yields no groups; it returns true even when no task
        /// could be built. When LoadGroups finds no task, the previous task list is kept as it is.
        /// </summary>
        public bool Load()
        {
            var subscriber = _loader.LoadProviders() ?? new List<IEventMonitorGroup>();
            if (subscriber == null || subscriber.Count() == 0)
            {
                LOG.Debug("No subscribers found of type '" + typeof(IEventMonitorGroup).Name + "'");
                return false;
            }
            // This must come before LoadGroups, because task building reads matching groups from
            // _subscribers rather than from the argument.
            _subscribers.AddRange(subscriber);
            if (LoadGroups(subscriber, out var eventMonitorTasks))
            {
                _eventMonitorsTask.Clear();
                _eventMonitorsTask.AddRange(eventMonitorTasks);
            }
            return true;
        }

        /// <summary>
        /// For each PnP publisher, stops its watchers and timer and then cancels every collector's
        /// subscription. The ProviderStarted flags are not reset. Returns true when there is
        /// nothing to stop, and false only if an exception was caught.
        /// </summary>
        public bool Stop()
        {
            try
            {
                if (_eventMonitorsTask == null || _eventMonitorsTask.Count == 0)
                {
                    LOG.Debug("No Event Monitor Task found..!!");
                    return true;
                }

                foreach (var monitorSubscriberTask in _eventMonitorsTask)
                {
                    if (monitorSubscriberTask != null && monitorSubscriberTask.PublisherDataCollection != null)
                    {
                        // Tasks whose publisher is not a PnPDeviceChangedPublisher are skipped
                        // here and in Notified.
                        if (monitorSubscriberTask.PublisherDataCollection.GetPublisherChangeEvent() is PnPDeviceChangedPublisher pnpPublisher)
                        {
                            pnpPublisher.UnRegisterEvent();
                            foreach (var item in monitorSubscriberTask.MonitorDCTasks)
                            {
                                pnpPublisher.CancelSubscription(item.Value.EventSubscriber);
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                LOG.Debug("Error :: " + ex);
            }
            return false;
        }

        /// <summary>
        /// Reports the outcome back to the resolver: OnError when there are no tasks or something
        /// throws, and OnCompleted after every task has been processed. A publisher of any other
        /// type is only logged.
        /// </summary>
        public void Notified(IPublisher<ProviderConfigResolverPublisher> publisher)
        {
            lock (_opsMutex)
            {
                if (publisher == null)
                {
                    return;
                }

                if (publisher is ProviderConfigResolverPublisher prcPublisher)
                {
                    try
                    {
                        if (_eventMonitorsTask == null || _eventMonitorsTask.Count == 0)
                        {
                            prcPublisher.OnError(this, new Exception("No Event Monitor Task found..!!"));
                            return;
                        }
                        // One availability snapshot is taken per notification and used for every
                        // collector of every task.
                        var providerAvailabilityStateDic = _loader.GetProvidersAvailableValue();

                        foreach (var monitorSubscriberTask in _eventMonitorsTask)
                        {
                            if (monitorSubscriberTask != null && monitorSubscriberTask.PublisherDataCollection != null)
                            {
                                if (monitorSubscriberTask.PublisherDataCollection.GetPublisherChangeEvent() is PnPDeviceChangedPublisher pnpPublisher)
                                {
                                    // The first pass records every collector's permission before
                                    // any subscription changes, so the register/unregister
                                    // decision below sees the complete set. Example: with
                                    // collector a allowed and b denied, a is subscribed if it was
                                    // not started, b is cancelled if it was started, and the
                                    // watchers are registered because a is allowed.
                                    var providerAllowedState = new ConcurrentDictionary<string, bool>();
                                    foreach (var item in monitorSubscriberTask.MonitorDCTasks)
                                    {
                                        // The out value from the resolver is discarded; only the
                                        // boolean result decides.
                                        var isAllowed = prcPublisher.GetProviderAllowedToCollectData(item.Value.DataCollector, providerAvailabilityStateDic, out var _);
                                        providerAllowedState[item.Key] = isAllowed;
                                    }

                                    foreach (var item in monitorSubscriberTask.MonitorDCTasks)
                                    {
                                        if (providerAllowedState[item.Key])
                                        {
                                            // ProviderStarted keeps repeated notifications from
                                            // adding the same subscriber twice or cancelling one
                                            // that was never added.
                                            if (item.Value.ProviderStarted == false)
                                            {
                                                pnpPublisher.AddSubscription(item.Value.EventSubscriber);
                                                item.Value.ProviderStarted = true;
                                            }
                                        }
                                        else
                                        {
                                            if (item.Value.ProviderStarted)
                                            {
                                                pnpPublisher.CancelSubscription(item.Value.EventSubscriber);
                                                // Besides cancelling, the publisher drops the
                                                // snapshot it kept for this subscriber, so a later
                                                // re-enable starts fresh.
                                                pnpPublisher.DeleteSnapshotOnTaskCancel(item.Value.EventSubscriber);
                                                item.Value.ProviderStarted = false;
                                            }
                                        }
                                    }

                                    // The shared watchers and timer stay running while at least
                                    // one collector of this publisher is allowed. They stop only
                                    // when none is. They start once the subscriptions are made, so
                                    // an event the watchers deliver at once reaches the subscribers.
                                    if (providerAllowedState.Values.Any(item => item))
                                    {
                                        pnpPublisher.RegisterEvent();
                                    }
                                    else
                                    {
                                        pnpPublisher.UnRegisterEvent();
                                    }
                                }
                            }
                        }
                        prcPublisher.OnCompleted(this);
                        return;

                    }
                    catch (Exception ex)
                    {
                        // Subscription changes made before the exception stay in effect; nothing
                        // is rolled back.
                        prcPublisher.OnError(this, ex);
                        return;
                    }
                }
                // Reached only for a non-null publisher that is not a
                // ProviderConfigResolverPublisher.
                LOG.Debug("[" + publisher?.Name + "] is not type of '" + typeof(ProviderConfigResolverPublisher).Name + "'");
            }
        }

        /// <summary>
        /// Does nothing; watchers and subscriptions are started only from Notified.
        /// </summary>
        public bool Start()
        {
            return true;
        }

        /// <summary>
        /// Replaces monitorDic with a new dictionary holding a task for each group whose
        /// MonitorModel.Name equals modeltype, ignoring case. Two null names also compare equal.
        /// Returns true when at least one task was added. A group that throws while being processed
        /// is logged and skipped without affecting the others.
        /// </summary>
        private bool GetEventMonitorDataCollectionTask(string modeltype, ref ConcurrentDictionary<string, EventMonitorDataCollectionTask> monitorDic)
        {
            monitorDic = new ConcurrentDictionary<string, EventMonitorDataCollectionTask>();
            try
            {
                if (_subscribers != null && _subscribers.Count > 0)
                {
                    foreach (var item in _subscribers)
                    {
                        try
                        {
                            if (item?.MonitorModel == null)
                            {
                                continue;
                            }
                            if (item.MonitorModel.Name?.ToLower() == modeltype?.ToLower())
                            {
                                var subscriberName = string.Empty;
                                // Groups that are not a Subscriber get an empty collector name, so
                                // they all share the empty key and only the last one is kept.
                                if (item is Subscriber sub)
                                {
                                    subscriberName = sub?.Name ?? string.Empty;
                                }
                                var dataCollectorTask = new EventMonitorDataCollectionTask()
                                {
                                    DataCollector = new ProviderDataCollector(subscriberName.ToLower(), new Commons.Objects.Attributes.DataClassKey(((IHasDataclass)item).DataClassKey)),
                                    EventSubscriber = item,
                                };
                                // A later group with the same lower-cased name overwrites the
                                // earlier one.
                                monitorDic[dataCollectorTask.DataCollector.Name] = dataCollectorTask;
                            }
                        }
                        catch (Exception ex)
                        {
                            LOG.Info(ex.Message ?? "");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LOG.Debug("Error :: " + ex);
            }
            return monitorDic?.Count > 0;
        }
        /// <summary>
        /// Walks group → publisher entry → setting, creating one PnPDeviceChangedPublisher per
        /// setting. Its task is kept only when some loaded group matches the setting's
        /// MonitorModel; otherwise the publisher is discarded. DisplayChanged entries are skipped
        /// without logging, and any other type only logs a warning.
        /// </summary>
        private bool LoadGroups(IEnumerable<IEventMonitorGroup> subscriber, out List<EventMonitorProviderTask> eventMonitorTasks)
        {
            eventMonitorTasks = new List<EventMonitorProviderTask>();
            if (subscriber == null || subscriber.Count() == 0)
            {
                return false;
            }
            var monitorGroups = TaConfigurationFile.Instance.ReadList<MonitorGroupSetting>("eventMonitorGroup-v2");
            monitorGroups = monitorGroups ?? new List<MonitorGroupSetting>();
            foreach (var group in monitorGroups ?? Enumerable.Empty<MonitorGroupSetting>())
            {
                try
                {
                    LOG.Info("Starting monitor group : " + group.MonitorGroupName);
                    var pubs = group.Publishers;
                    foreach (var pub in pubs ?? Enumerable.Empty<MonitorSetting>())
                    {
                        // A null Setting list throws NullReferenceException here; the catch below
                        // logs it, and the group's remaining entries are skipped.
                        foreach (var pubSetting in pub.Setting)
                        {
                            switch (pub.Type)
                            {
                                case Enums.MonitorType.PnPDeviceChanged:
                                    var monitorsTask = new EventMonitorProviderTask();
                                    var publisher = new PnPDeviceChangedPublisher(pubSetting);
                                    monitorsTask.PublisherDataCollection = new PublisherData(publisher);
                                    var subTask = new ConcurrentDictionary<string, EventMonitorDataCollectionTask>();
                                    // The method replaces subTask with its own dictionary, so the
                                    // instance created just above is never filled.
                                    if (GetEventMonitorDataCollectionTask(pubSetting.MonitorModel, ref subTask))
                                    {
                                        monitorsTask.MonitorDCTasks = subTask;
                                        eventMonitorTasks.Add(monitorsTask);
                                    }
                                    break;
                                case Enums.MonitorType.DisplayChanged:
                                    break;
                                default:
                                    LOG.Warn(string.Format("No monitor group implemented for : {0}", pub.Type));
                                    break;


                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // One failing group is logged and written to the Windows event log, while the
                    // remaining groups are still processed. Tasks added before the failure are
                    // kept.
                    var msg = "Exception initiating monitor : " + group.MonitorGroupName + ".Cause " + ex.Message;
                    LOG.Error(msg);
                    EventLogUtils.WriteEntryInEvents(msg, System.Diagnostics.EventLogEntryType.Information, WindowsEventCodes.EventMonitorError);
                }
            }
            return (eventMonitorTasks?.Count ?? 0) > 0;
        }
    }
    /// <summary>
    /// Wraps exactly one observable publisher. Initiate logs and swallows subscription errors,
    /// while Close logs and then rethrows.
    /// </summary>
    class PublisherData
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(PublisherData));

        private readonly IObservableModel _publisherEvent;
        public PublisherData(IObservableModel publisherEvent)
        {
            // A null publisher fails at construction, so GetPublisherChangeEvent never returns
            // null.
            _publisherEvent = publisherEvent ?? throw new ArgumentNullException("Value 'publisher' cannot be Null/Empty.");
        }

        public void Initiate(IEventMonitorGroup subscriber)
        {
            try
            {
                _publisherEvent.AddSubscription(subscriber);
            }
            catch (Exception e)
            {
                LOG.Info("Failed to initialize monitor : " + e.Message);
            }
        }
        public void Close()
        {
            try
            {
                _publisherEvent.Close();
            }
            catch (Exception e)
            {
                LOG.Info("Failed to close monitor : " + e.Message);
                throw;
            }
        }

       public IObservableModel GetPublisherChangeEvent()
        {
            return _publisherEvent;
        }
    }
}
