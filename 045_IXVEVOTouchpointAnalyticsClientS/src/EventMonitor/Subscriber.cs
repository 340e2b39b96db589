/*
 * Base class for event monitor groups that observe a provider of MonitorModel messages and handle
 * them off the provider's thread. BeginSubscription subscribes to the provider, starts one
 * background consumer thread, and then calls AfterSubscribe. OnNext only puts messages on an
 * unbounded blocking queue; the consumer thread takes them in arrival order and hands each one to
 * the derived ProcessMessage. CloseSubscription signals completion and then disposes the
 * subscription handle returned by the provider.
 */
using IXVEVO.Code.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.MonitorModels;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects.Attributes;
using IXVEVO.TouchpointAnalyticsClient.Commons.Providers.EventMonitor;
using log4net;
using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Threading;
using TouchpointAnalyticsClientAPI.Code.Cloud.Utils;

namespace IXVEVO.TouchpointAnalyticsClient.Service.EventMonitor
{
    public abstract class Subscriber : IObserverModel, IObserver<MonitorModel>, IEventMonitorGroup, IHasDataclass
    {
        private string _dataClassKey = string.Empty;

        protected IDisposable _unsubscriber;

        private readonly ILog LOG = LogManager.GetLogger(typeof(Subscriber));

        /// <summary>
        /// The collection is shared between the provider's calling thread, which adds in OnNext,
        /// and the consumer thread started in BeginSubscription.
        /// </summary>
        private BlockingCollection<MonitorModel> _msgQueue = new BlockingCollection<MonitorModel>();

        public abstract string Name { get; }
        public abstract System.Type DataClassType { get; }
        public virtual string DataClassKey => FetchDataClassKey();
        public abstract void AfterSubscribe();

        public void BeginSubscription(IObservableModel provider)
        {
            // When collection is not allowed, nothing is subscribed and no thread is started, so
            // _unsubscriber stays null.
            if (ShouldHelper.ShouldCollect())
            {
                try
                {
                    // The subscription happens before the consumer thread starts. Messages that
                    // arrive in between are only queued, not lost. If AfterSubscribe throws, the
                    // failure is logged as a warning, but the subscription and the thread both
                    // stay active.
                    _unsubscriber = provider.Subscribe(this);
                    (new Thread(ProcessMessages)
                    {
                        IsBackground = true
                    }).Start();
                    AfterSubscribe();
                }
                catch (Exception ex)
                {
                    var msg = "Error subscribing to Provider : " + ex.Message;
                    LOG.Warn(msg);
                }
            }
        }

        private void ProcessMessages()
        {
            // This loop blocks while the queue is empty. Because a failing message is caught and
            // logged, one bad message does not stop the thread from handling later ones.
            foreach (var msg in _msgQueue.GetConsumingEnumerable())
            {
                try
                {
                    ProcessMessage(msg);
                }
                catch (Exception ex)
                {
                    LOG.Info("Error processing message : " + ex.Message);
                }
            }
        }

        public virtual void CloseSubscription()
        {
            try
            {
                // OnCompleted runs before disposal. An exception from either step is logged at
                // info level and not rethrown.
                OnCompleted();
                if (_unsubscriber != null)
                {
                    _unsubscriber.Dispose();
                }
            }
            catch (Exception ex)
            {
                LOG.Info("Exception closing subscription : " + ex.Message);
            }
        }

        public virtual void OnCompleted()
        {
            LOG.Info("subscription complete; Cleaning");
        }

        public virtual void OnError(Exception error)
        {
            LOG.Info("Not implemented method : " + error.Message);
        }

        public virtual void OnNext(MonitorModel value)
        {
            LOG.Info(string.Format("Received {0}", value));
            // Adding never blocks, because the collection has no capacity bound.
            _msgQueue.Add(value);
        }
        public abstract void DeleteSnapshotOnTaskCancel();

        public abstract System.Type MonitorModel { get; }

        public abstract void ProcessMessage(MonitorModel message);

        protected virtual string FetchDataClassKey()
        {
            if (string.IsNullOrWhiteSpace(_dataClassKey))
            {
                // The key is cached after the first successful lookup. A null DataClassType or a
                // missing attribute leaves it empty, so this throws, and every later call tries
                // the lookup again.
                _dataClassKey = DataClassType?.GetCustomAttribute<DataClassKey>()?.value;
                if (string.IsNullOrEmpty(_dataClassKey))
                {
                    throw new Exception("Unable to get DataClassKey for provider '" + Name + "'");
                }
            }
            return _dataClassKey;
        }
    }
}
