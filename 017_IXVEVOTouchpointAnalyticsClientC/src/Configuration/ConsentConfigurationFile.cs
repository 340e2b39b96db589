/*
 * Holds the consent settings delivered by a ConsentConfigurationDownloader and answers boolean
 * consent lookups from them. The downloader calls Notified, which copies its CanExecuteCCConfig
 * flag and, when the data is non-empty, stores it in a static JObject shared by every instance. It
 * then reports completion to the downloader and pushes the update to this file's own subscribers.
 * GetConsent reads from that shared object under the same static lock, so it returns its default
 * until the first non-empty delivery has arrived.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.HttpInterface;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using log4net;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Configuration
{
    public sealed class ConsentConfigurationFile : IHttpInterface, ISubscriber<ConsentConfigurationDownloader>, IPublisherV2<ConsentConfigurationFile>
    {
        #region Attributes
        private static readonly ILog LOG = LogManager.GetLogger(typeof(ConsentConfigurationFile));
        private readonly ObservableCollection<ISubscriber<ConsentConfigurationFile>> _subscriberCollection;
        /// <summary>
        /// Static, so one lock guards every instance and the shared static _data. Monitor locks are
        /// reentrant, which lets Notified call Notify while it already holds this lock.
        /// </summary>
        private static readonly object _opsMutex = new object();
        /// <summary>
        /// Shared by all instances. It stays null until a downloader delivers non-empty data.
        /// </summary>
        private static JObject _data = null;
        public const string DEVICE_HEALTH = "deviceHealth";
        public const string SOFTWARE_INVENTORY = "softwareInventory";
        public const string NOT_AVAILABLE = "not available";
        public const string WEB_ACTIVITY = "webActivity";
        #endregion

        #region Properties
        /// <summary>
        /// Static, and copied from the downloader on every notification, even one whose data is
        /// empty.
        /// </summary>
        public static bool CanExecuteCCConfig { get; private set; }
        public string Name => "ConsentConfigurationFile";

        public ReadOnlyCollection<ISubscriber<ConsentConfigurationFile>> SubscriberCollection
        {
            get
            {
                // Returns a copied list, so callers can iterate it while subscribers are attached
                // or detached. The copy is taken without the lock.
                return (_subscriberCollection ?? new ObservableCollection<ISubscriber<ConsentConfigurationFile>>()).ToList().AsReadOnly();
            }
        }
        #endregion

        #region Constructors
        public ConsentConfigurationFile()
        {
            _subscriberCollection = new ObservableCollection<ISubscriber<ConsentConfigurationFile>>();
        }
        #endregion

        #region Methods
        public static bool GetConsent(string tokenpath, bool defaultValue)
        {
            lock (_opsMutex)
            {
                var result = false;
                try
                {
                    // For example, GetConsent(path, true) called before any download returns true,
                    // because _data is still null.
                    result = _data?.SelectJToken<bool>(tokenpath) ?? defaultValue;
                }
                catch (Exception ex)
                {
                    // After a failed lookup the result stays false, whatever defaultValue was.
                    LOG.Error($"Unable to get consent value Exception : {ex}");
                }
                return result;
            }
        }

        public void WebWorker()
        {
            try
            {
                // Only reads and logs the installer's deployer-consent flag. Any failure is
                // rethrown as a new Exception that carries just the original message.
                var isDeployerHasConsent = TouchpointAnalyticsClientCommons.Code.TouchpointAnalyticsClient.Commons.Utils.TaInstallerUtils.HasDeployerConsent;
                LOG.Info("Print Whether Deployer has consent:" + isDeployerHasConsent);
            }
            catch (Exception ex) { throw new Exception("ConsentConfig Download failure" + ex.Message); }
        }
        public void Notified(IPublisher<ConsentConfigurationDownloader> publisher)
        {
            lock (_opsMutex)
            {
                if (publisher != null)
                {
                    IPublisherV2<ConsentConfigurationDownloader> publisherV2 = null;
                    try
                    {
                        // Errors can be reported back only when the publisher also implements
                        // IPublisherV2. Otherwise they are dropped without notice.
                        if (publisher is IPublisherV2<ConsentConfigurationDownloader> _publisherV2) { publisherV2 = _publisherV2; }
                        LOG.Info($"[{publisher.Name}] notified [{Name}].");
                        if (publisher is ConsentConfigurationDownloader downloader)
                        {
                            CanExecuteCCConfig = downloader.CanExecuteCCConfig;
                            if (downloader.Data != null && downloader.Data.HasValues)
                            {
                                // Data is replaced only by a non-empty object, so an empty
                                // download keeps the previous consent values.
                                _data = downloader.Data;
                                // The downloader is told of completion before this file's own
                                // subscribers are notified, and both happen inside the lock.
                                publisher.OnCompleted(this);
                                Notify();
                            }
                            else
                                publisherV2?.OnError(this, new Exception($"'{publisher.Name}' is no data in 'JObjectData'"));
                        }
                    }
                    catch (Exception ex) { publisherV2?.OnError(this, ex); }
                }
            }
        }
        public void Attach(ISubscriber<ConsentConfigurationFile> subscriber)
        {
            lock (_opsMutex)
            {
                // Uses the collection's equality check, so attaching the same subscriber twice
                // adds it only once. A null subscriber is not rejected.
                var found = _subscriberCollection.Contains(subscriber);
                LOG.Info($"[{subscriber}] already attached? :: [{found}]");
                if (!found)
                {
                    _subscriberCollection.Add(subscriber);
                    LOG.Info($"[{subscriber}] subscriber added successfully.");
                }
            }
        }
        public void Detach(ISubscriber<ConsentConfigurationFile> subscriber)
        {
            lock (_opsMutex)
            {
                try
                {
                    // A null subscriber is only logged. The lookup still runs and finds nothing
                    // unless null was attached.
                    if (subscriber == null) { LOG.Debug($"[{subscriber}] subscriber is not valid."); }
                    var found = _subscriberCollection.Contains(subscriber);
                    LOG.Info($"[{subscriber}] subscriber found? :: [{found}]");
                    if (found)
                    {
                        _subscriberCollection.Remove(subscriber);
                        LOG.Info($"[{subscriber}] subscriber removed successfully.");
                    }
                }
                catch (Exception ex) { LOG.Info($"Unable to detach [{subscriber?.Name}].Error :: {ex.Message}"); }
            }
        }
        public void Notify()
        {
            lock (_opsMutex)
            {
                // Subscribers are called synchronously under the static lock, so a slow subscriber
                // blocks GetConsent and every other instance. Null entries are skipped.
                if (_subscriberCollection.Count > 0)
                {
                    foreach (var subscriber in _subscriberCollection)
                    {
                        if (subscriber != null)
                        {
                            LOG.Info($"Notify [{subscriber.Name}] subscriber.");
                            subscriber.Notified(this);
                        }
                    }
                }
                else
                    LOG.Info("No subscriber found to notify.");
            }
        }
        public void OnCompleted(ISubscriber<ConsentConfigurationFile> subscriber)
        {
            lock (_opsMutex) LOG.Info($"[{subscriber.Name}] notified successfully");
        }
        public void OnError(ISubscriber<ConsentConfigurationFile> subscriber, Exception exception)
        {
            lock (_opsMutex) LOG.Info($"[{subscriber?.Name}] Exception :: {exception?.Message}");
        }
        #endregion
    }
}
