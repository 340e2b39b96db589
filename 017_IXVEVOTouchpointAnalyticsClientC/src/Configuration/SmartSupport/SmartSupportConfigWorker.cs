/*
 * Receives notifications from SmartSupportConfigDownloader and builds AllowedProviders, then
 * notifies its own subscribers. It takes the "SmartSupportConfigData" entry from the downloader's
 * dictionary and reads the entitlement list at "SmartHealth.Manifest.Entitlements". It maps each
 * entitlement name to its TouchpointAnalytics whitelist and takes the union of those lists for
 * every entitlement found in the JWT token. One shared instance is created lazily, and every
 * public member locks the same static mutex, so provider updates, attach, detach and notification
 * run one at a time. Subscribers are notified only after the provider list is rebuilt; the
 * downloader gets OnCompleted or, through IPublisherV2, OnError.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.Security;
using log4net;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Configuration.SmartSupport
{
    public sealed class SmartSupportConfigWorker : ISubscriber<SmartSupportConfigDownloader>, IPublisherV2<SmartSupportConfigWorker>
    {
        /// <summary>
        /// Assigned in the static constructor, which runs before any static member is used, so
        /// Instance never locks on null.
        /// </summary>
        private static readonly object _opsMutex = null;
        /// <summary>
        /// The factory runs once, on the first read of Instance; later reads return the same
        /// object.
        /// </summary>
        private static readonly Lazy<SmartSupportConfigWorker> _instance = null;
        private static readonly ILog LOG = LogManager.GetLogger("SmartSupportConfigWorker");

        private readonly ObservableCollection<ISubscriber<SmartSupportConfigWorker>> _subscriberCollection;

        //Properties

        /// <summary>
        /// Name of the class/instance
        /// </summary>
        public string Name { get { return "SmartSupportConfig"; } }

        /// <summary>
        /// Instance of SmartSupportConfigWorker
        /// </summary>
        public static SmartSupportConfigWorker Instance
        {
            // The constructor also locks _opsMutex, which works because a thread may re-enter a
            // lock it already holds.
            get
            {
                lock (_opsMutex)
                {
                    return _instance.Value;
                }
            }
        }

        /// <summary>
        /// List of allowed providers as per Configuration.
        /// </summary>
        public ReadOnlyCollection<string> AllowedProviders { get; private set; }

        /// <summary>
        /// List of subscribers attached to this publisher
        /// </summary>
        public ReadOnlyCollection<ISubscriber<SmartSupportConfigWorker>> SubscriberCollection
        {
            get
            {
                lock (_opsMutex)
                {
                    // Returns a copied snapshot, so a later Attach or Detach does not change a
                    // list the caller already holds.
                    return (_subscriberCollection ?? new ObservableCollection<ISubscriber<SmartSupportConfigWorker>>()).ToList().AsReadOnly();
                }
            }
        }

        //Static constructor
        static SmartSupportConfigWorker()
        {
            _opsMutex = new Object();
            _instance = new Lazy<SmartSupportConfigWorker>(() =>
            {
                return new SmartSupportConfigWorker();
            });
        }

        //Instance constructor
        private SmartSupportConfigWorker()
        {
            lock (_opsMutex)
            {
                _subscriberCollection = new ObservableCollection<ISubscriber<SmartSupportConfigWorker>>();
            }
        }

        //Inherited Methods

        /// <summary>
        /// Method notify to all subscribers
        /// </summary>
        /// <param name="publisher">Instance of SmartSupportConfigDownloader. This is added to support Getting Data (from Downloader) from its Public Property</param>
        public void Notified(IPublisher<SmartSupportConfigDownloader> publisher)
        {
            lock (_opsMutex)
            {
                if (publisher == null)
                {
                    return;
                }

                // Errors can be reported back only when the publisher implements IPublisherV2;
                // otherwise every failure path below ends silently.
                IPublisherV2<SmartSupportConfigDownloader> publisherV2 = null;

                try
                {
                    if (publisher is IPublisherV2<SmartSupportConfigDownloader>)
                    {
                        publisherV2 = publisher as IPublisherV2<SmartSupportConfigDownloader>;
                    }

                    LOG.Info("[" + publisher.Name + "] notified [" + Name + "].");
                    if (publisher is SmartSupportConfigDownloader smartSupportConfigDownloader)
                    {
                        // A null or empty dictionary ends the call with OnError and no
                        // OnCompleted.
                        if (smartSupportConfigDownloader.DicOfSmartSupportData == null || smartSupportConfigDownloader.DicOfSmartSupportData.Count == 0)
                        {
                            if (publisherV2 != null)
                            {
                                publisherV2.OnError(this, new Exception($"'{publisher.Name}' is no data in Smart-Support."));
                            }
                            return;
                        }

                        // If the key is missing or its value is null, the call returns with
                        // neither OnCompleted nor OnError.
                        if (smartSupportConfigDownloader.DicOfSmartSupportData.TryGetValue("SmartSupportConfigData", out Object obj))
                        {
                            if (obj != null)
                            {
                                // Serializes the stored object into a JSON tree; a value that is
                                // not JSON-object shaped throws and is reported by the catch
                                // below.
                                JObject jObject = JObject.FromObject(obj);
                                if (jObject != null && jObject.HasValues)
                                {
                                    // The list is passed on unchecked; a null list becomes an
                                    // empty dictionary in ConvertFromEntitlementJtoken.
                                    List<EntitlementInfo> entitlementInfoList = jObject.SelectJToken<List<EntitlementInfo>>("SmartHealth.Manifest.Entitlements");

                                    //Null is checked in below method only. Hence no need to check here again
                                    var blnProviderFound = UpdateAllowedProviders(smartSupportConfigDownloader, entitlementInfoList, out List<string> allowedProviders);

                                    LOG.Debug($"Provider found..?? :: [{blnProviderFound}]");
                                    LOG.Debug($"allowedProviders count..?? :: [{allowedProviders?.Count ?? 0}]");

                                    // When the rebuild fails, AllowedProviders keeps its previous
                                    // value and subscribers are not told.
                                    if (blnProviderFound)
                                    {
                                        AllowedProviders = (allowedProviders ?? new List<string>()).AsReadOnly();
                                        // Called while still holding the lock; subscribers that
                                        // read Instance or AllowedProviders on this thread
                                        // re-enter the lock.
                                        Notify();
                                    }
                                    // Sent whether or not the providers were rebuilt, once a
                                    // non-empty object was parsed.
                                    publisher.OnCompleted(this);
                                }
                                else if (publisherV2 != null)
                                {
                                    publisherV2.OnError(this, new Exception($"'{publisher.Name}' is no data in 'JObjectData'"));
                                }
                            }
                        }
                    }
                    else if (publisherV2 != null)
                    {
                        publisherV2.OnError(this, new Exception($"'{publisher.Name}' is not type of {typeof(SmartSupportConfigDownloader).Name}"));
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from parsing, provider building or notifying lands here and is
                    // forwarded only through IPublisherV2.
                    if (publisherV2 != null)
                    {
                        publisherV2.OnError(this, ex);
                    }
                }
            }
        }

        /// <summary>
        /// Errors raised by this worker's subscribers are only logged; no retry or detach follows.
        /// </summary>
        public void OnError(ISubscriber<SmartSupportConfigWorker> subscriber, Exception exception)
        {
            lock (_opsMutex)
            {
                LOG.Debug($"Error while notified [{subscriber?.Name}]. Error :: {exception}");
            }
        }



        //Custom Methods

        /// <summary>
        /// Method to attach the caller/subscriber to this publisher
        /// </summary>
        /// <param name="subscriber">Instance of ISubscriber</param>
        public void Attach(ISubscriber<SmartSupportConfigWorker> subscriber)
        {
            lock (_opsMutex)
            {
                try
                {
                    // Contains uses the subscriber's equality, so attaching the same subscriber
                    // twice keeps one entry.
                    var alreadyAttached = _subscriberCollection.Contains(subscriber);
                    LOG.Info($"[{subscriber}] already attached? :: [{alreadyAttached}]");
                    if (!alreadyAttached)
                    {
                        _subscriberCollection.Add(subscriber);
                        LOG.Info($"[{subscriber}] subscriber added successfully.");
                    }
                }
                catch (Exception e)
                {
                    LOG.Info("Unable to attach [" + subscriber?.Name + "].Error :: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Method to detach the caller/subscriber to this publisher
        /// </summary>
        /// <param name="subscriber">Instance of ISubscriber</param>
        public void Detach(ISubscriber<SmartSupportConfigWorker> subscriber)
        {
            lock (_opsMutex)
            {
                try
                {
                    // A null subscriber is only logged; the lookup still runs and removes nothing
                    // unless null was attached.
                    if (subscriber == null)
                    {
                        LOG.Debug($"[{subscriber}] subscriber is not valid.");
                    }

                    var isSubsciberFound = _subscriberCollection.Contains(subscriber);
                    LOG.Info($"[{subscriber}] subscriber found? :: [{isSubsciberFound}]");
                    if (isSubsciberFound)
                    {
                        _subscriberCollection.Remove(subscriber);
                        LOG.Info($"[{subscriber}] subscriber removed successfully.");
                    }
                }
                catch (Exception e)
                {
                    LOG.Info("Unable to detach [" + subscriber?.Name + "].Error :: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Method to notify all subscribers.
        /// </summary>
        public void Notify()
        {
            lock (_opsMutex)
            {
                // Iterates a copy so a subscriber may attach or detach during its callback; each
                // failure is caught so the remaining subscribers are still notified.
                foreach (var subscriber in (_subscriberCollection ?? Enumerable.Empty<ISubscriber<SmartSupportConfigWorker>>()).ToList())
                {
                    try
                    {
                        subscriber.Notified(this);
                    }
                    catch (Exception e)
                    {
                        LOG.Info("Unable to notify [" + subscriber?.Name + "].Error :: " + e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Method call to notify the subscriber that the changes are completed.
        /// </summary>
        /// <param name="subscriber"></param>
        public void OnCompleted(ISubscriber<SmartSupportConfigWorker> subscriber)
        {
            lock (_opsMutex)
            {
                LOG.Info("[" + subscriber.Name + "] notified successfully");
            }
        }

        /// <summary>
        /// Method to update the allowed provider (by comparing with whitelisted providers of the entitlements in the token)
        /// <para>Private method</para>
        /// </summary>
        /// <param name="handler"></param>
        /// <param name="entitlementValues"></param>
        /// <param name="allowedProviders"></param>
        /// <returns></returns>
        private bool UpdateAllowedProviders(SmartSupportConfigDownloader handler, List<EntitlementInfo> entitlementValues, out List<String> allowedProviders)
        {
            lock (_opsMutex)
            {
                // Set first so callers always receive a non-null list, even when false is
                // returned.
                allowedProviders = new List<string>();

                if (handler == null)
                {
                    return false;
                }

                // Outer keys are lower-cased entitlement names; each inner dictionary holds at
                // most the key "touchpointanalytics".
                var dicValues = ConvertFromEntitlementJtoken(entitlementValues);

                LOG.Debug($"entitlement count :: [{entitlementValues?.Count ?? 0}]");
                try
                {
                    LOG.Debug("Fetching valid Token file.");
                    JwtTokenInformationHelper jwtHelper = new JwtTokenInformationHelper();

                    // A null result leaves the loop empty, and the method still returns true with
                    // an empty list.
                    var entitlements = jwtHelper.GetEntitlements()?.ToList();

                    List<string> allowedProvider = new List<string>();

                    foreach (var entitlement in entitlements ?? Enumerable.Empty<string>())
                    {
                        try
                        {
                            // Token entitlements are trimmed and lower-cased; config names are
                            // lower-cased but not trimmed, so a config name with surrounding
                            // spaces never matches.
                            string key = (entitlement ?? string.Empty).Trim().ToLower();

                            if (dicValues.ContainsKey(key))
                            {
                                // An entitlement without a TouchpointAnalytics app has an empty
                                // inner dictionary, so the indexer throws KeyNotFoundException and
                                // that entitlement is skipped.
                                var providerList = dicValues[key]["TouchpointAnalytics".ToLower()] ?? new List<string>();
                                // Union drops duplicates and keeps first-seen order, e.g.
                                // ["a","b"] with ["b","c"] gives ["a","b","c"].
                                allowedProvider = allowedProvider.Union(providerList)?.ToList();
                            }
                        }
                        catch (KeyNotFoundException ex)
                        {
                            LOG.Debug($"KeyNotFoundException :: {ex}");
                        }
                        catch (Exception ex)
                        {
                            LOG.Debug($"Exception :: {ex}");
                        }
                    }

                    LOG.Debug($"Whitelisted Provider :: [{allowedProvider?.Count ?? 0}]");

                    if (allowedProvider != null)
                    {
                        // After Union each value occurs at most once, so one Remove each clears
                        // the empty string and null.
                        allowedProvider.Remove(string.Empty);
                        allowedProvider.Remove(null);

                        allowedProviders = allowedProvider;

                        // Returns true even for an empty list, which then replaces
                        // AllowedProviders and triggers notification.
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    LOG.Debug($"{ex}");
                }

                // Reached only when creating the helper, reading the token or a later step threw
                // outside the per-entitlement catch.
                return false;
            }
        }

        /// <summary>
        /// Method to convert the list of <see cref="EntitlementInfo"/> to a dictionary of entitlement name to app name and whitelisted providers
        /// </summary>
        /// <param name="entitlementValues"></param>
        /// <returns></returns>
        private Dictionary<string, Dictionary<string, List<string>>> ConvertFromEntitlementJtoken(List<EntitlementInfo> entitlementValues)
        {
            // Each entitlement and app is handled in its own try block, so one bad entry is logged
            // and skipped instead of discarding the whole map.
            var outputDic = new Dictionary<string, Dictionary<string, List<string>>>();

            try
            {
                LOG.Debug($"entitlement count :: [{entitlementValues?.Count ?? 0}]");
                if (entitlementValues != null && entitlementValues.Count > 0)
                {
                    foreach (EntitlementInfo eleEntitlement in entitlementValues)
                    {
                        try
                        {
                            LOG.Debug($"EntitleInfo :: [{eleEntitlement?.ConvertToString() ?? "No Data"}]");
                            if (eleEntitlement == null)
                            {
                                LOG.Debug($"EntitleInfo is Null");
                                continue;
                            }

                            // Entries without a usable name are skipped, since the name is the
                            // lookup key.
                            if (string.IsNullOrWhiteSpace(eleEntitlement.EntitlementName))
                            {
                                LOG.Debug($"EntitleInfo Name is Null/Empty");
                                continue;
                            }
                            var catAppInfoDic = new Dictionary<string, List<string>>();

                            foreach (var entitlementBasedApp in eleEntitlement.EntitlementBasedApps ?? Enumerable.Empty<EntitlementBasedApps>())
                            {
                                try
                                {
                                    LOG.Debug($"EntitlementBasedApps :: [{entitlementBasedApp?.ConvertToString() ?? "No Data"}]");

                                    if (entitlementBasedApp == null)
                                    {
                                        continue;
                                    }

                                    if (string.IsNullOrWhiteSpace(entitlementBasedApp.AppName))
                                    {
                                        LOG.Debug($"entitlementBasedApps Name is Null/Empty");
                                        continue;
                                    }

                                    // App names are matched case-insensitively against
                                    // "touchpointanalytics"; all other apps are ignored.
                                    string key = (entitlementBasedApp.AppName ?? string.Empty).Trim().ToLower();
                                    if (key == "TouchpointAnalytics".ToLower())
                                    {
                                        // A null WhitelistedDataClasses makes the comparison
                                        // false, so it yields an empty list instead of null.
                                        List<string> lstProviders = entitlementBasedApp.WhitelistedDataClasses?.Count() > 0
                                            ? entitlementBasedApp.WhitelistedDataClasses.ToList()
                                            : new List<string>();

                                        // If an entitlement lists the TouchpointAnalytics app
                                        // twice, the later whitelist replaces the earlier one.
                                        catAppInfoDic[key] = lstProviders;
                                    }
                                }
                                catch (Exception ex1)
                                {
                                    LOG.Debug($"Error in getting values for EntitlementBasedApps. Exception :: {ex1}");
                                }
                            }

                            // Names differing only in case share one key, so the later entitlement
                            // wins; one without a matching app is stored with an empty inner
                            // dictionary.
                            outputDic[eleEntitlement.EntitlementName.ToLower()] = catAppInfoDic;
                        }
                        catch (Exception ex)
                        {
                            LOG.Debug($"Error in getting values for EntitlementInfo. Exception :: {ex}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LOG.Debug($"Error while ConvertFromEntitlementJtoken. Exception :: {ex}");
            }

            return outputDic;
        }
    }
}
