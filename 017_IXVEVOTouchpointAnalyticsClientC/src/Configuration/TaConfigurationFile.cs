using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration.LocalConfiguration;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.Test;
using log4net;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Configuration
{
    /// <summary>
    /// Process-wide singleton that holds the downloaded configuration and answers path lookups,
    /// with test and local overrides applied.
    /// </summary>
    public sealed class TaConfigurationFile : ISubscriber<TaConfigDownloader>, IPublisherV2<TaConfigurationFile>
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(TaConfigurationFile));
        static TaConfigurationFile _instance;
        private static readonly object mutex = new object();
        private readonly ObservableCollection<ISubscriber<TaConfigurationFile>> _subscriberCollection;
        public string Name => "TaConfigurationFile";
        public JObject _jsonObject { get; private set; }
        internal static readonly string FILE_NAME = "config.json";

        public static TaConfigurationFile Instance
        {
            get
            {
                // Double-checked locking; the second check stops two threads that both saw null
                // from each creating an instance.
                if (_instance == null)
                {
                    lock (mutex)
                    {
                        if (_instance == null)
                        {
                            _instance = new TaConfigurationFile();
                        }
                    }
                }
                return _instance;
            }
        }

        public ReadOnlyCollection<ISubscriber<TaConfigurationFile>> SubscriberCollection
        {
            get
            {
                lock (mutex)
                {
                    return (_subscriberCollection ?? new ObservableCollection<ISubscriber<TaConfigurationFile>>()).ToList().AsReadOnly();
                }
            }
        }

        private TaConfigurationFile()
        {
            lock (mutex)
            {
                _subscriberCollection = new ObservableCollection<ISubscriber<TaConfigurationFile>>();
            }
        }

        /// <summary>
        /// gets the JToken object for the specified path
        /// </summary>
        /// <param name="jsonPath"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        private JToken FindToken(string jsonPath)
        {
            // Until the first configuration arrives, every read throws, even for paths that have
            // an override. Callers are expected to fall back to defaults in code.
            if (_jsonObject == null) { throw new ArgumentException($"Waiting for subscriber to notify jsonObject, till use default value in code for '{jsonPath}'"); }

            // Precedence: test override first, then local configuration when enabled, then
            // downloaded JSON. Overrides match on the exact path string only.
            var testOverride = TestingProperties.Instance.ConfigurationOverrides.FirstOrDefault(conf => conf.Configuration == jsonPath);
            if (testOverride == null && TaLocalConfiguration.Instance().LocalConfigurationEnabled)
            {
                testOverride = TaLocalConfiguration.Instance().GetConfiguration(jsonPath);
            }
            if (testOverride != null)
            {
                LOG.InfoFormat("Using overridden configuration {0} = {1}", testOverride.Configuration, testOverride.Value);
                // Plain override values are wrapped in a JValue, so the typed readers below check
                // their JTokenType the same way they would for downloaded data.
                return (testOverride.Value is JToken)
                       ? (JToken)testOverride.Value : new JValue(testOverride.Value);
            }

            lock (mutex)
            {
                // Returns null when the path is missing, which the readers turn into null or
                // default.
                return _jsonObject.SelectToken(jsonPath);
            }
        }

        /// <summary>
        /// Read a nullable bool from the specified JSON path.
        /// </summary>
        /// <param name="jsonPath">JSON path to realize</param>
        /// <returns>null if the value is not found or is not a bool</returns>
        /// <exception cref="ArgumentException"></exception>
        public bool? ReadBool(string jsonPath)
        {
            JToken jtoken = FindToken(jsonPath);
            // No conversion between types: "true" as a string or 1 as an integer gives null.
            return jtoken?.Type == JTokenType.Boolean ? (bool?)jtoken : null;
        }

        /// <summary>
        /// Read a nullable int from the specified JSON path.
        /// </summary>
        /// <param name="jsonPath">JSON path to realize</param>
        /// <returns>null if the value is not found or is not a int</returns>
        /// <exception cref="ArgumentException"></exception>
        public int? ReadInt(string jsonPath)
        {
            JToken jtoken = FindToken(jsonPath);
            // A value written with a decimal point, such as 5.0, has type Float and gives null
            // here.
            return jtoken?.Type == JTokenType.Integer ? (int?)jtoken : null;
        }

        /// <summary>
        /// Read a nullable float from the specified JSON path.
        /// </summary>
        /// <param name="jsonPath">JSON path to realize</param>
        /// <returns>null if the value is not found or is not a float</returns>
        /// <exception cref="ArgumentException"></exception>
        public float? ReadFloat(string jsonPath)
        {
            JToken jtoken = FindToken(jsonPath);
            // Integers are not accepted; a value of 2 gives null, while 2.0 gives 2.
            return jtoken?.Type == JTokenType.Float ? (float?)jtoken : null;
        }

        /// <summary>
        /// Read a nullable string from the specified JSON path.
        /// </summary>
        /// <param name="jsonPath">JSON path to realize</param>
        /// <returns>null if the value is not found or is not a string</returns>
        /// <exception cref="ArgumentException"></exception>
        public string ReadString(string jsonPath)
        {
            JToken jtoken = FindToken(jsonPath);
            return jtoken?.Type == JTokenType.String ? (string)jtoken : null;
        }

        /// <summary>
        /// Reads an object for the specified path
        /// </summary>
        /// <param name="jsonPath"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public object ReadObject(string jsonPath)
        {
            return FindToken(jsonPath);
        }

        /// <summary>
        /// Reads an object for the specified path.
        /// </summary>
        /// <typeparam name="T">The object to be selected, see also SelectToken(string).ToObject&lt;T&gt;()</typeparam>
        /// <returns>The selected JValue converted into the T object or null.</returns>
        public T ReadObject<T>(string jsonPath)
        {
            var token = FindToken(jsonPath);
            // Unlike the typed readers, this converts any token type, so a type mismatch can throw
            // from ToObject.
            return token == null ? default(T) : token.ToObject<T>();
        }

        /// <summary>
        /// Reads a list for the specified path
        /// </summary>
        /// <param name="jsonPath"></param>
        /// <returns></returns>
        public List<T> ReadList<T>(string jsonPath)
        {
            var token = FindToken(jsonPath);
            // Anything other than a JSON array, including a single value, gives null.
            return token?.Type == JTokenType.Array ? token.ToObject<List<T>>() : null;
        }

        /// <summary>
        /// Notify TaConfigurationFile.
        /// </summary>
        /// <param name="publisher"></param>
        public void Notified(IPublisher<TaConfigDownloader> publisher)
        {
            lock (mutex)
            {
                if (publisher != null)
                {
                    LOG.Info($"[{publisher.Name}] notified [{Name}].");
                    IPublisherV2<TaConfigDownloader> publisherV2 = null;
                    try
                    {
                        if (publisher is IPublisherV2<TaConfigDownloader> _publisherV2) { publisherV2 = _publisherV2; }
                        if (publisher is TaConfigDownloader taConfig)
                        {
                            // Empty or missing content keeps the previous configuration.
                            if (taConfig.Content != null && taConfig.Content.HasValues)
                            {
                                _jsonObject = taConfig.Content;
                                // Here subscribers are notified before the downloader is
                                // acknowledged, the reverse of the consent file. Subscriber errors
                                // are caught in Notify, so they never reach the downloader.
                                Notify();
                                publisher.OnCompleted(this);
                            }
                            else
                            {
                                var message = "Warning :: Config Jobject value cannot be Null/Empty.";
                                LOG.Debug(message);
                                publisherV2?.OnError(this, new Exception(message));
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        var message = $"Error when parsing JSON config. Exception: {ex}";
                        LOG.Debug(message);
                        publisherV2?.OnError(this, new Exception(message));
                    }
                }
            }
        }

        /// <summary>
        /// Called when a subscriber encounters an error.
        /// </summary>
        /// <param name="subscriber"></param>
        /// <param name="exception"></param>
        public void OnError(ISubscriber<TaConfigurationFile> subscriber, Exception exception)
        {
            lock (mutex) LOG.Debug($"Error while notified [{subscriber?.Name}]. Error :: {exception}");
        }

        /// <summary>
        /// Attach subscriber to TaConfigurationFile.
        /// </summary>
        /// <param name="subscriber"></param>
        public void Attach(ISubscriber<TaConfigurationFile> subscriber)
        {
            lock (mutex)
            {
                try
                {
                    var found = _subscriberCollection.Contains(subscriber);
                    LOG.Info($"[{subscriber}] already attached? :: [{found}]");
                    if (!found)
                    {
                        _subscriberCollection.Add(subscriber);
                        LOG.Info($"[{subscriber}] subscriber added successfully.");
                    }
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Detach subscriber from TaConfigurationFile.
        /// </summary>
        public void Detach(ISubscriber<TaConfigurationFile> subscriber)
        {
            lock (mutex)
            {
                try
                {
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

        /// <summary>
        /// Notify to all subscribers attached to TaConfigurationFile.
        /// </summary>
        public void Notify()
        {
            lock (mutex)
            {
                var subscriberCollection = _subscriberCollection;
                // Each subscriber is isolated, so one failure does not skip the rest. A null entry
                // throws here and is also swallowed.
                foreach (var subscriber in subscriberCollection ?? Enumerable.Empty<ISubscriber<TaConfigurationFile>>())
                {
                    try
                    {
                        subscriber.Notified(this);
                    }
                    catch (Exception) { }
                }
            }
        }

        public void OnCompleted(ISubscriber<TaConfigurationFile> subscriber)
        {
            lock (mutex) LOG.Debug($"[{subscriber?.Name}] notified successfully");
        }
    }
}
