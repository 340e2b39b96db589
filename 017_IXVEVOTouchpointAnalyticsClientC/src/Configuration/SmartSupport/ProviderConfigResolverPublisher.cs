/*
 * Answers whether a provider may collect data, and tells subscribed orchestrators when to ask
 * again. One lazily built instance subscribes itself to the configuration file and to the
 * Smart-Support worker when first read. A notice from either one calls Notify, which reaches every
 * subscriber only while NotifySwitch is on. The check runs in a fixed order (availability,
 * deployer switch-off, privacy consent, entitlements) and stops at the first refusal, writing the
 * reason into the message. One static lock guards the instance, the subscriber list and each
 * notification round.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using IXVEVO.TouchpointAnalyticsClient.Commons.Helper;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.Model;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using log4net;
using TouchpointAnalyticsClientCommons.Code.TouchpointAnalyticsClient.Commons.Utils;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Configuration.SmartSupport
{
    /// <summary>
    /// The gate every orchestrator asks whether a provider may collect: the provider must be
    /// available in the config, not switched off by a non-Techpulse deployer, have the consent of
    /// its privacy class (BYOD, web activity, software inventory) and, on a TPM deployment with
    /// Smart-Support on, its data class must be one the device's entitlements allow. The
    /// orchestrators are told to ask again whenever the configuration or the allowed providers
    /// change, once the hub has switched notification on.
    /// </summary>
    public sealed class ProviderConfigResolverPublisher : IPublisherV2<ProviderConfigResolverPublisher>,
        ISubscriber<TaConfigurationFile>, ISubscriber<SmartSupportConfigWorker>
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(ProviderConfigResolverPublisher));
        private static readonly object _opsMutex = new object();
        /// <summary>
        /// The constructor runs once, on the first read of Instance, and that is when the two
        /// upstream subscriptions are made.
        /// </summary>
        private static readonly Lazy<ProviderConfigResolverPublisher> _instance = new Lazy<ProviderConfigResolverPublisher>(() => new ProviderConfigResolverPublisher());
        /// <summary>
        /// Touched only under _opsMutex; readers get copies of it.
        /// </summary>
        private readonly ObservableCollection<ISubscriber<ProviderConfigResolverPublisher>> _subscriberCollection;

        private ProviderConfigResolverPublisher()
        {
            _subscriberCollection = new ObservableCollection<ISubscriber<ProviderConfigResolverPublisher>>();
            TaConfigurationFile.Instance.Attach(this);
            SmartSupportConfigWorker.Instance.Attach(this);
        }

        public static ProviderConfigResolverPublisher Instance
        {
            get
            {
                lock (_opsMutex)
                {
                    return _instance.Value;
                }
            }
        }

        public string Name => "ProviderConfigResolverPublisher";

        /// <summary>
        /// Off until every orchestrator has loaded; Notify does nothing while it is off.
        /// </summary>
        public bool NotifySwitch { get; set; }

        public ReadOnlyCollection<ISubscriber<ProviderConfigResolverPublisher>> SubscriberCollection
        {
            get
            {
                lock (_opsMutex)
                {
                    // Returns a copy, so later Attach or Detach calls do not change a collection
                    // already handed out.
                    return _subscriberCollection.ToList().AsReadOnly();
                }
            }
        }

        public bool GetProviderAllowedToCollectData(Provider provider, ConcurrentDictionary<string, bool> providersAvailable, out StringBuilder message) =>
            GetProviderAllowedToCollectData(new ProviderDataCollector(provider?.Name, provider?.GetDataClassKey()), providersAvailable, out message);

        public bool GetProviderAllowedToCollectData(ProviderDataCollector collector, ConcurrentDictionary<string, bool> providersAvailable, out StringBuilder message)
        {
            message = new StringBuilder();
            // The name is trimmed and lower-cased once and used for every lookup below. For
            // example, " Battery " looks up "battery", so the providersAvailable keys must be
            // lower-case to match.
            string name = collector?.Name?.Trim().ToLower();
            if (string.IsNullOrEmpty(name))
            {
                message.Append("Provider has no name.");
                return false;
            }

            // Each refusal appends its reason to this prefix, e.g. "Provider [battery], data class
            // [k] is not available in the configuration."
            message.Append($"Provider [{name}], data class [{collector.DataClassKey?.value}]");
            try
            {
                // A null dictionary, a missing name and a name mapped to false are all refused the
                // same way.
                if (providersAvailable == null || !providersAvailable.TryGetValue(name, out bool available) || !available)
                {
                    message.Append(" is not available in the configuration.");
                    return false;
                }

                // Each disabled entry is compared ignoring case and its surrounding spaces; a new
                // helper is created on every call.
                if (new NonTechpulseDeployerHelper().GetDisabledProviders().Any(p => string.Equals(p?.Trim(), name, StringComparison.OrdinalIgnoreCase)))
                {
                    message.Append(" is disabled by the deployer.");
                    return false;
                }

                var blackLists = new BlackListedPrivacyProviderHelper();
                var privacyClasses = new Dictionary<string, List<string>>
                {
                    { "byod", blackLists.ByodBlackListProviders },
                    { ConsentConfigurationFile.WEB_ACTIVITY, blackLists.WebActivityBlackListProviders },
                    { ConsentConfigurationFile.SOFTWARE_INVENTORY, blackLists.SwInventoryBlackListProviders }
                };
                foreach (var privacyClass in privacyClasses)
                {
                    // List<string>.Contains is case-sensitive, so only lower-case list entries
                    // match the name. A provider on a class's list is refused only when GetConsent
                    // returns false for that class. A provider on no list passes this step.
                    if (privacyClass.Value.Contains(name) && !ConsentConfigurationFile.GetConsent(privacyClass.Key, true))
                    {
                        message.Append($" has no [{privacyClass.Key}] consent.");
                        return false;
                    }
                }

                // The entitlement check applies only when Smart-Support is enabled and one
                // deployer entry is exactly "tpm"; on other deployments the data class is not
                // checked.
                if (SmartSupportConfigDownloader.Instance.EnableSmartSupport && TaInstallerUtils.GetDeployersValueInToLower().Contains("tpm"))
                {
                    ReadOnlyCollection<string> allowed = SmartSupportConfigWorker.Instance.AllowedProviders;
                    string key = collector.DataClassKey?.value;
                    // The provider is refused when no allowed list is known or it has no data
                    // class key; the key itself is matched ignoring case.
                    if (allowed == null || string.IsNullOrEmpty(key) || !allowed.Contains(key, StringComparer.OrdinalIgnoreCase))
                    {
                        message.Append(" is not allowed by the device's entitlements.");
                        return false;
                    }
                }

                message.Append(" may collect.");
                return true;
            }
            catch (Exception ex)
            {
                // An exception from the helpers, the consent lookup or the Smart-Support
                // singletons refuses the provider instead of reaching the caller.
                message.Append($" could not be resolved :: {ex.Message}");
                return false;
            }
        }

        public void Attach(ISubscriber<ProviderConfigResolverPublisher> subscriber)
        {
            lock (_opsMutex)
            {
                // Null and already attached subscribers are ignored, so attaching twice still
                // gives one notice per round.
                if (subscriber != null && !_subscriberCollection.Contains(subscriber))
                {
                    _subscriberCollection.Add(subscriber);
                    LOG.Info($"[{subscriber.Name}] subscriber added successfully.");
                }
            }
        }

        public void Detach(ISubscriber<ProviderConfigResolverPublisher> subscriber)
        {
            lock (_opsMutex)
            {
                // Logs only when the subscriber was actually in the list.
                if (subscriber != null && _subscriberCollection.Remove(subscriber))
                {
                    LOG.Info($"[{subscriber.Name}] subscriber removed successfully.");
                }
            }
        }

        /// <summary>
        /// Tells each subscriber to ask the gate again; one failing subscriber does not stop the
        /// others.
        /// </summary>
        public void Notify()
        {
            // The lock is held through every subscriber's callback. C# locks are re-entrant, so a
            // subscriber calling Attach or Detach on the same thread does not block, and the
            // ToList copy keeps such changes from disturbing the loop.
            lock (_opsMutex)
            {
                // Notices that arrive while the switch is off are dropped, not queued; turning the
                // switch on does not replay them.
                if (!NotifySwitch)
                {
                    LOG.Debug("Notification is switched off; orchestrators are still loading.");
                    return;
                }

                foreach (var subscriber in _subscriberCollection.ToList())
                {
                    try
                    {
                        subscriber.Notified(this);
                    }
                    catch (Exception ex)
                    {
                        // The failure is only logged at debug level, and the remaining subscribers
                        // are still notified.
                        OnError(subscriber, ex);
                    }
                }
            }
        }

        public void OnCompleted(ISubscriber<ProviderConfigResolverPublisher> subscriber)
        {
            LOG.Debug($"[{subscriber?.Name}] notified successfully");
        }

        public void OnError(ISubscriber<ProviderConfigResolverPublisher> subscriber, Exception exception)
        {
            LOG.Debug($"Error while notifying [{subscriber?.Name}] :: {exception}");
        }

        public void Notified(IPublisher<TaConfigurationFile> publisher)
        {
            // A change from either upstream publisher starts a full round; the publisher argument
            // is not used.
            Notify();
        }

        public void Notified(IPublisher<SmartSupportConfigWorker> publisher)
        {
            Notify();
        }
    }
}
