/*
 * Keeps an in-memory list of MonitorModel observers and sends each published event to all of them.
 * Concrete publishers supply Name and the RegisterEvent/UnRegisterEvent hooks. AddSubscription
 * admits only Subscriber instances whose name is listed in Setting.AllowedSubscribers, and it
 * hands the publisher to that subscriber's BeginSubscription. Subscribe adds observers to the
 * shared list, and the Unsubscriber it returns removes them from that same list. PublishEvent and
 * Close loop over a copy of the list and catch each observer's exception, so one failing observer
 * does not stop delivery to the rest.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.MonitorModels;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Providers.EventMonitor;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using IXVEVO.TouchpointAnalyticsClient.Service.EventMonitor.Settings;
using log4net;

namespace IXVEVO.TouchpointAnalyticsClient.Service.EventMonitor.Publisher
{
    public abstract class EventMonitorPublisher : IObservableModel, IObservable<MonitorModel>
    {
        private readonly ILog LOG = LogManager.GetLogger(typeof(EventMonitorPublisher));

        /// <summary>
        /// Every Unsubscriber this publisher returns holds this same list, so disposing one edits
        /// it directly; Subscribe checks Contains before adding, so the list holds no duplicates.
        /// </summary>
        protected readonly List<IObserver<MonitorModel>> _subscribed;

        protected internal virtual PublisherSetting Setting { get; protected set; }

        protected EventMonitorPublisher()
        {
            this._subscribed = new List<IObserver<MonitorModel>>();
        }

        /// <summary>
        /// Get list of whitelisted subscribers
        /// </summary>
        protected List<string> WhitelistedSubscribers
        {
            get
            {
                // The list is rebuilt on each read, so changes to Setting apply at the next check;
                // a null Setting or null AllowedSubscribers gives an empty list, which rejects
                // every subscriber.
                List<string> list = new List<string>();
                IEnumerable<string> enumerable = this.Setting?.AllowedSubscribers;
                foreach (string item in enumerable ?? Enumerable.Empty<string>())
                {
                    // Entries are normalized the same way AddSubscription normalizes names, e.g. "
                    // Foo " becomes "foo"; null or blank entries are dropped.
                    string nameToLowerTrim = item?.ToLower().Trim() ?? string.Empty;
                    if (!string.IsNullOrWhiteSpace(nameToLowerTrim))
                    {
                        list.Add(nameToLowerTrim);
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// Add whitelisted subscriber to the subscriber list.
        /// </summary>
        /// <param name="subscriber"></param>
        public void AddSubscription(IEventMonitorGroup subscriber)
        {
            if (subscriber is Subscriber subscriberImpl)
            {
                // A null Name yields null here, which never matches because the whitelist holds no
                // null entries.
                if (!this.WhitelistedSubscribers.Contains(subscriberImpl.Name?.ToLower().Trim()))
                {
                    LOG.Debug($"[{subscriberImpl.Name}] is not whitelisted to collect data.");
                    return;
                }

                // A subscriber already in the list is skipped, so BeginSubscription is not called
                // twice for the same instance.
                bool isConnectionExists = this._subscribed?.Contains(subscriberImpl) ?? false;
                if (this._subscribed != null && !isConnectionExists)
                {
                    subscriberImpl.BeginSubscription(this);
                }
            }
        }

        /// <summary>
        /// Cancel subscription
        /// </summary>
        /// <param name="subscriber"></param>
        public void CancelSubscription(IEventMonitorGroup subscriber)
        {
            if (subscriber is Subscriber subscriberImpl)
            {
                // Only subscribers currently in the list get CloseSubscription; any other
                // subscriber is ignored.
                if (this._subscribed?.Contains(subscriberImpl) ?? false)
                {
                    subscriberImpl.CloseSubscription();
                }
            }
        }

        /// <summary>
        /// Remove the snapshot from the snapshot list and update configuration
        /// </summary>
        /// <param name="subscriber"></param>
        public void DeleteSnapshotOnTaskCancel(IEventMonitorGroup subscriber)
        {
            if (subscriber is Subscriber subscriberImpl)
            {
                subscriberImpl.DeleteSnapshotOnTaskCancel();
            }
        }

        /// <summary>
        /// Publish event
        /// </summary>
        /// <param name="msg"></param>
        public void PublishEvent(MonitorModel msg)
        {
            // Looping over a snapshot keeps the loop valid if an observer unsubscribes during
            // OnNext, because removing from a List while enumerating it throws.
            var subscriberMonitorList = this._subscribed?.ToArray();
            foreach (var subscriber in subscriberMonitorList ?? Enumerable.Empty<IObserver<MonitorModel>>())
            {
                try
                {
                    subscriber.OnNext(msg);
                }
                catch (Exception e)
                {
                    // Each failure is logged and swallowed, so the remaining observers still
                    // receive the message.
                    LOG.Info("cannot publish message : " + e.Message);
                }
            }
        }

        /// <summary>
        /// Subscribe to observables model
        /// </summary>
        /// <param name="subscriber">the instance of the observer</param>
        /// <returns></returns>
        public IDisposable Subscribe(IObserver<MonitorModel> subscriber)
        {
            if (subscriber == null)
            {
                LOG.Debug($"'{nameof(subscriber)}' value cannot be Null/Empty");
            }

            // A duplicate subscription is not added again, but a new Unsubscriber is still
            // returned; disposing any of them removes the single list entry.
            bool isConnectionExists = this._subscribed?.Contains(subscriber) ?? false;
            if (this._subscribed != null && !isConnectionExists)
            {
                this._subscribed.Add(subscriber);
            }

            return new Unsubscriber(this._subscribed, subscriber);
        }

        /// <summary>
        /// Close subscription
        /// </summary>
        public virtual void Close()
        {
            try
            {
                // The array copy lets OnCompleted handlers unsubscribe without breaking the loop;
                // the list itself is not cleared here.
                var onUpdatedObservers = new IObserver<MonitorModel>[this._subscribed.Count];

                this._subscribed.CopyTo(onUpdatedObservers);
                var subscribers = onUpdatedObservers;
                foreach (var subscriber in subscribers ?? Enumerable.Empty<IObserver<MonitorModel>>())
                {
                    try
                    {
                        subscriber.OnCompleted();
                        LOG.Info($"Closed subscriber");
                    }
                    catch (Exception e)
                    {
                        LOG.Warn("Error closing subscription : " + e.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors outside the per-observer handling, such as a failure while copying the
                // list, go to the Windows event log as well as the log file.
                string error = "error terminating publisher : " + ex.Message;
                LOG.Info(error);
                EventLogUtils.WriteEntryInEvents(error,
                    EventLogEntryType.Information, WindowsEventCodes.ET_PUBLISHER);
            }
        }

        //To state name method
        internal abstract string Name { get; }

        //regitser event logic
        public abstract void RegisterEvent();

        //unregitser event logic
        public abstract void UnRegisterEvent();
    }
}
