/*
 * Keeps one process-wide JSON configuration in memory. At startup it loads the configuration from
 * an encrypted, hash-checked copy in the common data folder, or else from a signed copy in the
 * program folder, and later refreshes it from a gzip-compressed, signed download.
 * ProcessLocalConfig seeds Content and enables a 30-minute timer. Each tick first adopts a changed
 * copy of the data-folder file; once the interval read from the configuration has passed,
 * ProcessCloudConfig compares the stored Hash field with the server's content-hash header and
 * downloads only when they differ. New Content goes to attached subscribers through Notify and is
 * then written back to the data folder with its file hash recorded. Every public method takes one
 * static in-process lock, and file reads and writes also hold a machine-wide named mutex.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.Handler;
using IXVEVO.TouchpointAnalyticsClient.Commons.HttpInterface;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Properties;
using IXVEVO.TouchpointAnalyticsClient.Commons.Security;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security;
using System.Threading;
using System.Timers;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Configuration
{
	public sealed class TaConfigDownloader : IPublisherV2<TaConfigDownloader>,IHttpInterface
	{
        /// <summary>
        /// Writable copy under the common data folder. Save writes it, its hash is tracked in
        /// HashStore, and it is read back through EncryptionHelper; it is the first source tried at
        /// startup and on every timer tick.
        /// </summary>
        private readonly FileInfo _programDataConfigInfo;
        /// <summary>
        /// Signed fallback copy next to the installed program. It is only read, and only when the
        /// data-folder copy yields nothing usable.
        /// </summary>
        private readonly FileInfo _installedConfigInfo;
        /// <summary>
        /// The "Global\\" prefix makes this named mutex visible to every process and session on the
        /// machine. MutexHelper holds it around each read or write of the config files, so separate
        /// processes sharing these files do not interleave file access.
        /// </summary>
        private static readonly Mutex fmutex = new Mutex(false, "Global\\TouchpointAnalytics-ConfigMutex");
        /// <summary>
        /// How long MutexHelper waits for the machine-wide mutex before it gives up and returns
        /// default(T).
        /// </summary>
        private static readonly TimeSpan MUTEX_TIMEOUT = TimeSpan.FromSeconds(60);

        /// <summary>
        /// In-process lock taken by nearly every member; the static constructor assigns it. C# lock
        /// is reentrant on the same thread, which lets ProcessCloudConfig, DownloadFromCloud and
        /// DownloadConfigFile nest their locks without deadlocking.
        /// </summary>
        private static readonly object _opsMutex = null;

        /// <summary>
        /// The singleton, created on first read of Instance; the static constructor assigns it.
        /// </summary>
        private static readonly Lazy<TaConfigDownloader> _instance = null;

        /// <summary>
        /// Subscribers that receive Notified(this) each time Content is replaced.
        /// </summary>
        private readonly ObservableCollection<ISubscriber<TaConfigDownloader>> _subscriberCollection;
        /// <summary>
        /// Returns a snapshot list, so callers can enumerate it while Attach or Detach change the
        /// live collection.
        /// </summary>
        public ReadOnlyCollection<ISubscriber<TaConfigDownloader>> SubscriberCollection => _subscriberCollection?.ToList().AsReadOnly();
        public string Name => "TAConfigDownloader";
        private static readonly ILog LOG = null;

        /// <summary>
        /// Fires every 30 minutes into DownloadConfigViaTimer. It is disabled while
        /// ProcessCloudConfig runs and re-enabled in its finally block, and it is first enabled by
        /// ProcessLocalConfig or ProcessCloudConfig.
        /// </summary>
        private readonly System.Timers.Timer _poolingTimer;
        /// <summary>
        /// Earliest time the next timer tick may download. It stays null until a cloud check
        /// reports success, and while it is null every tick attempts a download.
        /// </summary>
        private DateTime? _poolingTimeThreshold;

        /// <summary>
        /// The extra lock around Lazy.Value serializes construction with the other locked
        /// operations; the constructor takes the same lock again, which is allowed because the lock
        /// is reentrant.
        /// </summary>
        public static TaConfigDownloader Instance
        {
            get
            {
                lock (_opsMutex)
                    return _instance.Value;
            }
        }
        /// <summary>
        /// Builds the download address on every read. The machine-level TA_ENV value becomes
        /// placeholder {0} and the major.minor version becomes {1}. For example, TA_ENV "QA" turns
        /// {0} into "-qa". With TA_ENV unset, env is null and string.Format renders {0} as empty.
        /// </summary>
        public string ConfigFileUrlAddress
		{
			get
			{
				// Only the machine scope is read, so a TA_ENV set for the user or the process has
				// no effect here.
				string env = Environment.GetEnvironmentVariable("TA_ENV", EnvironmentVariableTarget.Machine);
				if (!string.IsNullOrEmpty(env))
				{
                    LOG.Info("Downloading [" + env + "] configuration file for version: " + TouchpointAnalyticsClientConstants.ApplicationMajorMinorVersion);

                    // The leading dash and lower-casing produce the suffix inserted after the path
                    // prefix, for example "STAGE" becomes "-stage".
                    env = "-" + env.ToLower();
				}
				else
				{
                    LOG.Info("Downloading [PRODUCTION] configuration file for version: " + TouchpointAnalyticsClientConstants.ApplicationMajorMinorVersion);
                }
      
                string url = "https://downloads.ta-config.example/ta-client{0}/{1}/v2/config.json.gz";

                // A general.configFileLocation value in the current Content replaces the built-in
                // template. That value goes through the same string.Format, so it may use {0} and
                // {1}; a value without placeholders is used as is.
                if (Content != null && Content.HasValues)
                {
                    string endpointFromJson = Content.SelectToken("general")?.SelectToken("configFileLocation")?.ToString();

                    if (!string.IsNullOrEmpty(endpointFromJson))
                    {
                        url = endpointFromJson;
                    }
                }

                // The same address serves both the header request in GetCloudFileMetadata and the
                // download in DownloadConfigFile, so both always target the same file.
                string retValue = string.Format(url, env, TouchpointAnalyticsClientConstants.ApplicationMajorMinorVersion);

                LOG.DebugFormat("Configuration file will be retrieved from [{0}] endpoint", retValue);
                return retValue;
			}
		}

        /// <summary>
        /// The active configuration. Subscribers read it from the instance passed to Notified, and
        /// it carries the injected Hash field that later cloud checks compare against.
        /// </summary>
        public JObject Content { get; private set; } = null;

        /// <summary>
        /// Runs before any instance exists, so _opsMutex and LOG are set before Instance or the
        /// constructor lock on or log through them.
        /// </summary>
        static TaConfigDownloader()
        {
            _opsMutex = new object();
            LOG = LogManager.GetLogger(typeof(TaConfigDownloader));

            _instance = new Lazy<TaConfigDownloader>(() =>
            {
                return new TaConfigDownloader();
            });
        }

        /// <summary>
        /// Private, so instances come only through Instance. Building the object only prepares the
        /// two file paths and the timer; no file is read and the timer stays disabled until
        /// ProcessLocalConfig or ProcessCloudConfig enables it.
        /// </summary>
        TaConfigDownloader()
        {
            lock (_opsMutex)
            {
                this._subscriberCollection = new ObservableCollection<ISubscriber<TaConfigDownloader>>();
                this._programDataConfigInfo = new FileInfo(Path.Combine(TouchpointAnalyticsClientConstants.CommonDataFolderPath,
                                "Configuration", "Application", "v2", "config.json"));

                this._installedConfigInfo = new FileInfo(Path.Combine(TouchpointAnalyticsClientConstants.ProgramFilesFolder, "config.json"));
                // The timer interval is only the check frequency. The actual download interval
                // comes from configUpdateIntervalMs through _poolingTimeThreshold, so an interval
                // shorter than 30 minutes still waits for the next tick.
                this._poolingTimer = new System.Timers.Timer(TimeSpan.FromMinutes(30).TotalMilliseconds);
                this._poolingTimer.Elapsed += DownloadConfigViaTimer;
            }
        }

        /// <summary>
        /// Public entry for one cloud check under the lock; any exception is logged as a warning
        /// and not rethrown.
        /// </summary>
        public void WebWorker()
        {
            lock (_opsMutex)
            {
                try
                {
                    ProcessCloudConfig();
                }
                catch (Exception ex)
                {
                    LOG.Warn("Exception Occured. " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Startup load, meant to run before cloud checks so that Content and its Hash exist. The
        /// finally block enables the timer even when no config could be loaded.
        /// </summary>
        public void ProcessLocalConfig()
        {
            lock (_opsMutex)
            {
                try
                {
                    bool loadedFromInstaller = false;
                    //Try to get data from propgramdata folder if not available get data from installed folder..
                    JObject localData = LoadDataFromProgramDataFolder();

                    // An empty object {} from the data folder counts as missing as well, so the
                    // installer copy is tried.
                    if (localData == null || !localData.HasValues)
                    {
                        localData = LoadDataFromInstllerFolder();
                        loadedFromInstaller = true;
                    }

                    // Only a null result stops the load. The thrown exception is caught below and
                    // logged, and Content keeps its previous value.
                    if (localData == null)
                    {
                        throw new Exception("Fatal Error Not able to load config for Initial Use");
                    }

                    //Set Content and notify other services..
                    Content = localData;
                    // Content is assigned first because subscribers read the new values from the
                    // instance they receive.
                    Notify();

                    //See if Data is loaded from Other Folder other then program data. Save it to program data,
                    //This is done because the propgramdata folder will have all files extracted.
                    if (!loadedFromInstaller)
                    {
                        LOG.Debug("Data loaded from \\ProgramData\\, skip saving...!!");
                        return;
                    }

                    // Seeds the data folder from the installer copy so later startups and timer
                    // ticks find it there. The installer copy may lack a Hash field, so the first
                    // cloud check compares an empty stored hash with the header and downloads.
                    if (Save(Content, this._programDataConfigInfo))
                    {
                        LOG.Debug("Successfully saved Config file from Install Location to :: '" + this._programDataConfigInfo.FullName + "'");
                    }
                    else
                    {
                        string msg = "Unable to save config.json.";
                        LOG.Debug(msg);
                        EventLogUtils.WriteEntryInEvents(msg, System.Diagnostics.EventLogEntryType.Information,
                                WindowsEventCodes.NotAbleToDownloadConfiguration,
                                this.Name, System.Diagnostics.EventLogEntryType.Information, "HPTADiag", "IXVEVO Analytics");
                    }
                }
                catch (Exception ex)
                {
                    string msg = "Exception Occured while updating config data : " + ex.Message;
                    LOG.Warn(msg);
                    EventLogUtils.WriteEntryInEvents(msg, System.Diagnostics.EventLogEntryType.Information,
                                WindowsEventCodes.NotAbleToDownloadConfiguration,
                                this.Name, System.Diagnostics.EventLogEntryType.Information, "HPTADiag", "IXVEVO Analytics");
                }
                finally
                {
                    // Starts polling whether or not loading succeeded.
                    this._poolingTimer.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Duplicates are detected through Contains, which uses the subscriber's Equals, so a
        /// subscriber already in the collection is not added a second time.
        /// </summary>
        public void Attach(ISubscriber<TaConfigDownloader> subscriber)
        {
            lock (_opsMutex)
            {
                // Null is not rejected here, and Notify later skips null entries.
                bool subscriberExist = this._subscriberCollection.Contains(subscriber);
                LOG.Info($"[{subscriber}] already attached? :: [{subscriberExist}]");

                if (!subscriberExist)
                {
                    this._subscriberCollection.Add(subscriber);

                    LOG.Info($"[{subscriber}] subscriber added successfully.");
                }
            }
        }

        /// <summary>
        /// Removes the subscriber if present; an absent subscriber is only logged.
        /// </summary>
        public void Detach(ISubscriber<TaConfigDownloader> subscriber)
        {
            lock (_opsMutex)
            {
                try
                {
                    // A null subscriber is only logged; the lookup and removal below still run
                    // with null.
                    if (subscriber == null)
                        LOG.Debug($"[{subscriber}] subscriber is not valid.");

                    bool subscriberExist = this._subscriberCollection.Contains(subscriber);

                    LOG.Info($"[{subscriber}] subscriber found? :: [{subscriberExist}]");

                    if (subscriberExist)
                    {
                        this._subscriberCollection.Remove(subscriber);

                        LOG.Info($"[{subscriber}] subscriber removed successfully.");
                    }
                }
                catch (Exception ex)
                {
                    LOG.Info("Unable to detach [" + subscriber?.Name + "].Error :: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Calls Notified on each subscriber while holding the lock. One try block covers the whole
        /// loop, so the first exception from a subscriber is logged and the remaining subscribers
        /// are not notified in that round.
        /// </summary>
        public void Notify()
        {
            lock (_opsMutex)
            {
                try
                {
                    if (this._subscriberCollection.Count > 0)
                    {
                        // Notified runs inside this foreach. A subscriber that attaches or
                        // detaches from within it changes the collection during enumeration, which
                        // throws and ends the loop.
                        foreach (var subscriber in this._subscriberCollection)
                        {
                            if (subscriber != null)
                            {
                                LOG.Info("Notify [" + subscriber.Name + "] subscriber.");
                                subscriber.Notified(this);
                            }
                        }
                    }
                    else
                    {
                        LOG.Info("No subscriber found to notify.");
                    }
                }
                catch (Exception ex)
                {
                    LOG.Warn("Exception Occured while notifying subcriber. " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Subscriber callback reporting that it handled a notification; it only logs.
        /// </summary>
        public void OnCompleted(ISubscriber<TaConfigDownloader> subscriber)
        {
            lock (_opsMutex)
            {
                LOG.Info("[" + subscriber?.Name + "] notified successfully");
            }
        }

        /// <summary>
        /// One cloud refresh: read the stored hash from Content, read the server's hash header,
        /// download only on a mismatch, then swap Content, notify, save, and schedule the next
        /// download time. The timer is off for the whole run so a tick cannot queue behind a slow
        /// download.
        /// </summary>
        public void ProcessCloudConfig()
        {
            lock (_opsMutex)
            {
                try
                {
                    //Disable Polling here.
                    this._poolingTimer.Enabled = false;

                    // Returns an empty string when Content is null, empty or has no Hash field.
                    string storedFileMetaData = GetStoredFileMetaData(Content);
                    string cloudFileMetaData = GetCloudFileMetadata();

                    // Returns true when no exception escapes, including when the hashes match or
                    // the download produced nothing; changed is true only when a non-empty object
                    // was obtained.
                    bool downloaded = DownloadFromCloud(
                        storedFileMetaData: storedFileMetaData,
                        cloudFileMetaData: cloudFileMetaData,
                        downloadedContent: out JObject downloadedData,
                        dataChanged: out bool changed
                        );

                    // On any success the threshold moves forward even if nothing changed, so an
                    // unchanged file is not fetched again until the configured interval has
                    // passed.
                    if (downloaded)
                    {
                        if (changed)
                        {
                            //Set Variable to new content.
                            Content = downloadedData;

                            //Notify new change to other services
                            Notify();

                            //Save data to program Data folder so that it can be loaded if process restart.
                            if (Save(downloadedData, this._programDataConfigInfo))
                            {
                                LOG.Debug("Successfully saved data :: '" + this._programDataConfigInfo.FullName + "'");
                            }
                            else
                            {
                                EventLogUtils.WriteEntryInEvents("Unable to save config.json after downloading from cloud.", System.Diagnostics.EventLogEntryType.Information,
                                    WindowsEventCodes.NotAbleToOverrideConfiguration,
                                    this.Name, System.Diagnostics.EventLogEntryType.Information, "HPTADiag", "IXVEVO Analytics");
                            }
                        }

                        // Reads the interval from Content, which is the new data when it changed,
                        // so a newly downloaded configUpdateIntervalMs applies to the very next
                        // wait.
                        UpdatePoolingTimeThreshold();
                    }
                }
                catch (Exception ex)
                {
                    LOG.Warn("Exception Occured while processing cloud config. " + ex.Message);
                }
                //Enable Polling time here. irrespective of any condition..
                finally
                {
                    // Re-enables the timer even after an exception, so polling continues.
                    this._poolingTimer.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Subscriber callback reporting a failure while it handled a notification; it is logged
        /// and written to the event log under the subscriber's name.
        /// </summary>
        public void OnError(ISubscriber<TaConfigDownloader> subscriber, Exception exception)
        {
            lock(_opsMutex)
            {
                string msg = $"Error while notified [{subscriber?.Name}]. Error :: {exception}";
                LOG.Debug(msg);
                EventLogUtils.WriteEntryInEvents(msg, System.Diagnostics.EventLogEntryType.Information,
                    WindowsEventCodes.TaConfigSubscriberError,
                    subscriber?.Name, System.Diagnostics.EventLogEntryType.Information, "HPTADiag", "IXVEVO Analytics");
            }
        }

        #region Private Methods
        /// <summary>
        /// Timer handler running on a pool thread; the lock serializes it with startup and manual
        /// calls. The file check runs on every tick, but the cloud check runs only when no
        /// threshold exists yet or the threshold has passed.
        /// </summary>
        private void DownloadConfigViaTimer(object sender, ElapsedEventArgs e)
        {
            lock (_opsMutex)
            {
                CheckIfInMemoryHasDiffJObject();

                DateTime currentTime = DateTime.Now;

                // Example: with configUpdateIntervalMs 3600000 and a success at 10:05, the
                // threshold is 11:05. Ticks before that only do the file check, and the first tick
                // after 11:05 downloads.
                if (!this._poolingTimeThreshold.HasValue || currentTime > this._poolingTimeThreshold)
                {
                    ProcessCloudConfig();
                }
            }
        }

        /// <summary>
        /// Reloads the data-folder file and adopts it when its Hash differs from the one in memory.
        /// This picks up a copy written by another writer sharing the global mutex without a
        /// download. A file without a Hash is ignored, and errors are only logged.
        /// </summary>
        private void CheckIfInMemoryHasDiffJObject()
        {
            try
            {
                //Get data from propgramdata folder
                JObject programDataConfigData = LoadDataFromProgramDataFolder();

                //Validate data not null
                if (programDataConfigData != null)
                {
                    //FetchMetadata
                    string metaData = GetStoredFileMetaData(programDataConfigData);

                    //Validate metadata not null or empty..
                    if (!string.IsNullOrEmpty(metaData))
                    {
                        //Check if data is changed then adddate data to Json and save..
                        string currentMetaData = GetStoredFileMetaData(Content);
                        // An in-memory Content without Hash gives an empty string, so any hashed
                        // file differs from it and replaces it.
                        if (metaData != currentMetaData)
                        {
                            //Set Variable to new content.
                            Content = programDataConfigData;

                            //Notify new change to other services
                            Notify();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LOG.Info("Error in CheckIfInMemoryHasDiffJObject.Exception :: " + ex.Message);
            }
        }

        /// <summary>
        /// Sets the next allowed download time to now plus configUpdateIntervalMs from the root of
        /// Content, falling back to 6 hours.
        /// </summary>
        private void UpdatePoolingTimeThreshold()
        {
            // The interval is read at the JSON root, unlike configFileLocation, which sits under
            // "general".
            string pollingIntervalFromJson = Content?.SelectToken("configUpdateIntervalMs")?.ToString() ?? string.Empty;

            // double.TryParse uses the current culture. A missing value, or text such as "abc",
            // falls back to 21600000 ms (6 hours).
            if (string.IsNullOrEmpty(pollingIntervalFromJson) || !double.TryParse(pollingIntervalFromJson, out double timeToWaitBeforePoll))
            {
                LOG.Debug("No Pooling time avail for config.json.");
                timeToWaitBeforePoll = TimeSpan.FromHours(6).TotalMilliseconds;
            }

            // Example: "1800000" gives now plus 30 minutes; a fractional value keeps its fraction
            // in AddMilliseconds.
            this._poolingTimeThreshold = DateTime.Now.AddMilliseconds(timeToWaitBeforePoll);

            LOG.Info(string.Format("Next pooling time [{0}] to download config.json", this._poolingTimeThreshold));
        }
       
        /// <summary>
        /// Reads the Hash field that DownloadFromCloud injected. Null, empty or unhashed input
        /// gives an empty string, never null.
        /// </summary>
        private string GetStoredFileMetaData(JObject storedData)
        {
            try
            {
                if (storedData != null && storedData.HasValues)
                {
                    // The value is compared as text with the server header, so the saved form must
                    // match the header string exactly.
                    return (storedData?.SelectToken("Hash"))?.ToString() ?? string.Empty;
                }
            }
            catch (Exception ex)
            {
                LOG.Warn("Exception Occured while fetching metadata for stored file : " + ex.Message);
            }
            return string.Empty;
        }

        /// <summary>
        /// Asks the server for the file's headers without downloading the body and returns the
        /// content-hash header. An exception or a null header collection gives an empty string.
        /// </summary>
        private string GetCloudFileMetadata()
        {
            try
            {
                WebHeaderCollection headers = HttpHandler.GetHeaders(this.ConfigFileUrlAddress, TouchpointAnalyticsClientConstants.TAConfigurationMRUFile);
                String hashValue = string.Empty;

                if (headers != null)
                {
                    // WebHeaderCollection.Get returns null when the header is absent. Null then
                    // differs from any stored string, including an empty one, so a download
                    // follows.
                    hashValue = headers.Get("x-amz-meta-contenthash");
                }

                return hashValue;
            }
            catch (Exception ex)
            {
                LOG.Warn("Exception Occured while fetching metadata for cloud file : " + ex.Message);
            }

            return string.Empty;
        }

        /// <summary>
        /// Compares the two hashes and, when they differ, downloads, then stamps the cloud hash
        /// into the JSON as Hash. Stamping the hash lets the saved file and the in-memory Content
        /// answer the next comparison. Example: stored "" against cloud "abc" downloads; "abc"
        /// against "abc" skips.
        /// </summary>
        private bool DownloadFromCloud(string storedFileMetaData, string cloudFileMetaData, out JObject downloadedContent, out bool dataChanged)
        {
            lock (_opsMutex)
            {
                dataChanged = false;
                downloadedContent = null;

                try
                {
                    // When the header lookup failed (empty) and Content has no Hash (empty), the
                    // two compare equal and nothing is downloaded.
                    if (cloudFileMetaData != storedFileMetaData)
                    {
                        if (DownloadConfigFile(TouchpointAnalyticsClientConstants.TAConfigurationMRUFile, out downloadedContent))
                        {
                            if (downloadedContent != null && downloadedContent.HasValues)
                            {
                                //Injecting Hash into Json
                                if (string.IsNullOrEmpty(((downloadedContent.SelectToken("Hash")))?.ToString()))
                                {
                                    // Add is used when Hash is absent, because Add throws if the
                                    // property already exists; the else branch overwrites an
                                    // existing value.
                                    downloadedContent.Add("Hash", cloudFileMetaData);
                                }
                                else
                                {
                                    downloadedContent["Hash"] = cloudFileMetaData;
                                }

                                //Only if other things are not null. set dataChanged to true.
                                dataChanged = true;
                            }
                        }
                    }
                    else
                    {
                        LOG.Debug("Stored Hash and Downloaded Hash from HEAD Call is Same. File will not be downloaded");
                    }

                    // Reached whether or not a file came back, so the caller distinguishes
                    // outcomes only by dataChanged.
                    return true;
                }
                catch (Exception ex)
                {
                    LOG.Warn("Exception Occured while downloading filefrom cloud : " + ex.Message);
                }

                return false;
            }
        }
     
        /// <summary>
        /// Downloads the gzip body, decompresses it, checks its signature and parses the signed
        /// content. It returns true whenever a non-empty body arrived, even if the content was
        /// empty and downloadedData stays null. A bad signature, bad gzip or bad JSON throws, is
        /// logged, and returns false.
        /// </summary>
        private bool DownloadConfigFile(string mruIdentity, out JObject downloadedData)
        {
            lock (_opsMutex)
            {
                downloadedData = null;

                try
                {
                    // Retry count and the 10 to 30 second delay range are handed to HttpHandler;
                    // mruIdentity is the same identifier used for the header request.
                    byte[] response = HttpHandler.DownloadData(
                            address: this.ConfigFileUrlAddress,
                            mruIdentity: mruIdentity,
                            maxRetries: 2,
                            minDelayInMillis: Convert.ToInt32(TimeSpan.FromSeconds(10).TotalMilliseconds),
                            maxDelayInMillis: Convert.ToInt32(TimeSpan.FromSeconds(30).TotalMilliseconds));

                    // A null or zero-length body counts as a failed download and is reported to
                    // the event log.
                    if (response != null && response.Length > 0)
                    {
                        using (MemoryStream jsonCompressedStream = new MemoryStream(response))
                        {
                            // Throws InvalidDataException when the body is not gzip data, which is
                            // caught below.
                            string jsonContent = UncompressJsonContent(jsonCompressedStream);
                            if (!string.IsNullOrWhiteSpace(jsonContent))
                            {
                                // our config needs to come with a signature token
                                SignatureHelper signatureHelper = new SignatureHelper(jsonContent);

                                // Unsigned or altered content is rejected with a SecurityException
                                // before any JSON is parsed.
                                bool validSignature = signatureHelper.ValidSignature;
                                LOG.Info($"downloaded data has valid signature? :: [{validSignature}]");

                                if (validSignature)
                                {
                                    // signature is valid            
                                    string validJsonContent = signatureHelper.GetContent();

                                    LOG.Info($"downloaded data has valid content? :: [{!string.IsNullOrWhiteSpace(validJsonContent)}]");
                                    if (!(string.IsNullOrWhiteSpace(validJsonContent)))
                                    {
                                        downloadedData = JObject.Parse(validJsonContent);
                                    }
                                }
                                else
                                {
                                    // signature is invalid
                                    throw new SecurityException("Config Signature is Invalid.");
                                }
                            }
                            else
                            {
                                LOG.Warn("No content found in bundled config file");
                            }
                        }

                        LOG.Warn("New configuration file downloaded, validated and saved with success.");
                        // Note that nothing is saved here; ProcessCloudConfig saves only after it
                        // has replaced Content.
                        return true;
                    }
                    else
                    {
                        string msg = "Unable to Download Config.json";
                        LOG.Info(msg);
                        EventLogUtils.WriteEntryInEvents(msg, System.Diagnostics.EventLogEntryType.Information,
                             WindowsEventCodes.NotAbleToDownloadConfiguration,
                             this.Name, System.Diagnostics.EventLogEntryType.Information, "HPTADiag", "IXVEVO Analytics");
                    }
                }
                catch (Exception ex)
                {
                    string msg = "Unable to process the config file. Reason : " + ex.Message;
                    LOG.Info(msg);
                    EventLogUtils.WriteEntryInEvents(msg, System.Diagnostics.EventLogEntryType.Information,
                         WindowsEventCodes.NotAbleToDownloadConfiguration,
                         this.Name, System.Diagnostics.EventLogEntryType.Information, "HPTADiag", "IXVEVO Analytics");
                }

                return false;
            }
        }

        /// <summary>
        /// Decompresses the whole stream into one string. StreamReader defaults to UTF-8 and
        /// honours a byte-order mark.
        /// </summary>
        private string UncompressJsonContent(MemoryStream jsonCompressedStream)
        {
            if (jsonCompressedStream == null)
            {
                return "";
            }
            LOG.Debug("Compressed JSON content received from the cloud");

            // Disposing the reader also disposes the GZipStream and the caller's MemoryStream; the
            // caller's own using block then disposes it again, which MemoryStream allows.
            using (StreamReader gZipReader = new StreamReader(new GZipStream(jsonCompressedStream, CompressionMode.Decompress)))
            {
                String result = gZipReader.ReadToEnd();

                LOG.Debug("Received content was successfully decompressed");

                return result;
            }
        }

        /// <summary>
        /// Reads the signed installer copy under the machine-wide mutex and returns the parsed
        /// signed content, or null when the file is missing, empty, unsigned or unreadable.
        /// Failures go to the event log.
        /// </summary>
        private JObject LoadDataFromInstllerFolder()
        {
            lock (_opsMutex)
            {
                JObject jsonData = null;

                try
                {
                    // Refresh makes Exists reflect the disk now rather than when the FileInfo was
                    // created.
                    _installedConfigInfo.Refresh();
                    if (_installedConfigInfo.Exists)
                    {
                        // A mutex timeout returns null here, which then takes the "no content"
                        // branch.
                        string jsonContent = MutexHelper<string>(() => {
                            return FileSystemUtils.ReadLineWithPermission(this._installedConfigInfo);
                        });

                        // An invalid signature throws here, so the catch below logs it and the
                        // method returns null; the caller then treats it as fatal.
                        if (!string.IsNullOrWhiteSpace(jsonContent))
                        {
                            // our config needs to come with a signature token
                            SignatureHelper signatureHelper = new SignatureHelper(jsonContent);
                            bool validSignature = signatureHelper.ValidSignature;
                            LOG.Info($"{this._installedConfigInfo.FullName} content has valid signature? :: [{validSignature}]");

                            if (validSignature)
                            {
                                // signature is valid            
                                string validJsonContent = signatureHelper.GetContent();
                                LOG.Info($"{this._installedConfigInfo.FullName} content has valid content? :: [{!string.IsNullOrWhiteSpace(validJsonContent)}]");

                                if (!(string.IsNullOrWhiteSpace(validJsonContent)))
                                {
                                    jsonData = JObject.Parse(validJsonContent);
                                }
                            }
                            else
                            {
                                // signature is invalid
                                throw new SecurityException("Config Signature is Invalid.");
                            }
                        }
                        else
                        {
                            LOG.Warn("No content found in bundled config file");
                        }
                    }
                    else
                    {
                        LOG.Warn("No Config file found at path [" + _installedConfigInfo.FullName + "]");
                    }
                }
                catch (Exception ex)
                {
                    EventLogUtils.WriteEntryInEvents("Unable to load data from default configuration file. Reason: " + ex.Message, System.Diagnostics.EventLogEntryType.Information,
                         WindowsEventCodes.NotAbleToOverrideConfiguration,
                         this.Name, System.Diagnostics.EventLogEntryType.Information, "HPTADiag", "IXVEVO Analytics");
                }

                return jsonData;
            }
        }

        /// <summary>
        /// Reads the data-folder copy only when its file hash matches the one HashStore recorded at
        /// the last Save. It decrypts the file under the machine-wide mutex and returns the parsed
        /// JSON, or null on a missing file, hash mismatch, empty content or error.
        /// </summary>
        private JObject LoadDataFromProgramDataFolder()
        {
            lock (_opsMutex)
            {
                JObject jsonData = null;

                try
                {
                    _programDataConfigInfo.Refresh();
                    if (_programDataConfigInfo.Exists)
                    {
                        LOG.Debug("Validating if the configuration file hasn't been tampered with...");
                        // The stored hash is written by Save, so a file changed by any other means
                        // fails this check.
                        HashStore.HashMatchingResult hmr = HashStore.Instance.Validate(this._programDataConfigInfo.FullName);

                        LOG.Info($"HashMatching result of '{this._programDataConfigInfo.FullName}' :: [{hmr}]");
                        if (hmr == HashStore.HashMatchingResult.Matches)
                        {
                            // The file is read through EncryptionHelper rather than as plain text.
                            EncryptionHelper encryptionHelper = new EncryptionHelper(this._programDataConfigInfo.FullName);
                            string content = MutexHelper<string>(() => {
                                return encryptionHelper.Read();
                            });

                            if (!string.IsNullOrEmpty(content))
                            {
                                jsonData = JObject.Parse(content);
                            }
                            else
                            {
                                LOG.Warn("Warning Encrypted Data is empty");
                            }
                        }
                        else
                        {
                            // On a hash mismatch the method returns null; ProcessLocalConfig then
                            // falls back to the installer copy and saves over this file.
                            string eventLogMessage = "-- SECURITY WARNING -- Configuration File '" + this._programDataConfigInfo.FullName + "' has been tampered with! It will be deleted.";
                            LOG.WarnFormat(eventLogMessage);
                            EventLogUtils.WriteEntryInEvents(eventLogMessage, System.Diagnostics.EventLogEntryType.Information,
                                 WindowsEventCodes.SecurityConfigurationTamperedWith,
                                 this.Name, System.Diagnostics.EventLogEntryType.Information, "HPTADiag", "IXVEVO Analytics");
                        }
                    }
                    else
                    {
                        LOG.Warn("Warning config not present :: [" + this._programDataConfigInfo?.FullName + "]");
                    }
                }
                catch (Exception ex)
                {
                    string message = "Couldn't download configuration file , using default one. Cause: " + ex.Message;
                    LOG.Warn(message, ex);
                    EventLogUtils.WriteEntryInEvents(message, System.Diagnostics.EventLogEntryType.Information,
                         WindowsEventCodes.NotAbleToDownloadConfiguration,
                         this.Name, System.Diagnostics.EventLogEntryType.Information, "HPTADiag", "IXVEVO Analytics");
                }

                return jsonData;
            }
        }
       
        /// <summary>
        /// Runs ActionToExecute while holding the machine-wide mutex. A wait timeout or other wait
        /// failure skips the action and returns default(T), which is null for string and false for
        /// bool. Exceptions from the action release the mutex and are then passed on to the
        /// caller.
        /// </summary>
        private T MutexHelper<T>(Func<T> ActionToExecute)
        {
            // Holds the action's result so the mutex can be released before returning it.
            T retValue;
            try
            {
                // AbandonedMutexException still grants ownership, so execution continues to the
                // action and a release below.
                if (!fmutex.WaitOne(MUTEX_TIMEOUT))
                    throw new TimeoutException($"Took too long to wait for mutex. Waited for {MUTEX_TIMEOUT}");
            }
            catch (AbandonedMutexException e)
            {
                //The lock was successfully waited but there was another exception. 
                //Release the lock and continue normally. Most likely, it failed to release on the other process
                //and is just waiting for garbage collection.
                LOG.Warn("Another process terminated abnormally. Continuing normally: " + e.Message);
            }
            catch (Exception e)
            {
                LOG.Error("Synchronization failure in config file: " + e.Message);
                return default(T);
            }

            try
            {
                // On an exception the mutex is released before rethrowing, so a failed read or
                // write does not keep other processes waiting.
                retValue = ActionToExecute();
            }
            catch
            {
                fmutex.ReleaseMutex();
                throw;
            }

            try
            {
                fmutex.ReleaseMutex();
            }
            catch (Exception e)
            {
                //Something very bad happened, but we were able to get the result.
                //Just return it, and later releases may fail.
                LOG.Warn("Unable to release mutex: " + e.Message);
            }

            return retValue;
        }
       
        /// <summary>
        /// Serializes the object and writes it under the machine-wide mutex. It then records the
        /// new file hash in HashStore inside a FileVersioning transaction so the next
        /// LoadDataFromProgramDataFolder accepts the file. Both callers pass
        /// _programDataConfigInfo, which is the path whose hash is updated.
        /// </summary>
        private bool Save(JObject jObject, FileInfo fileInfo)
        {
            try
            {
                if (jObject != null)
                {
                    // The serialized text includes the injected Hash field, so a later load keeps
                    // the hash needed to skip unchanged downloads.
                    string data = JsonConvert.SerializeObject(jObject);
                    LOG.Debug($"Downloaded content has valid data? :: [{!string.IsNullOrEmpty(data)}]");
                    // A mutex timeout makes MutexHelper return false, so the write is skipped and
                    // Save reports failure without touching the hash.
                    if (!string.IsNullOrWhiteSpace(data) && MutexHelper<bool>(() => {
                        return FileSystemUtils.WriteLine(fileInfo, data, false, true, false);
                    }))
                    {
                        //lock the file
                        FileVersioning.Instance.BeginTransaction();

                        //update hash
                        HashStore.Instance.UpdateHash(this._programDataConfigInfo.FullName);

                        //unlock the file
                        FileVersioning.Instance.Commit(); //even though we make no pending operations, calling commit will unlock the files done in the transaction

                        // A true result means both the write and the hash update completed; an
                        // exception in either ends in the catch and returns false.
                        return true;
                    }
                }
            }
            catch(Exception ex)
            {
                LOG.Info("Error while saving config '" + fileInfo?.FullName + "'. Error :: " + ex.Message);
            }

            // Reached for a null object, empty text, a failed write or an exception.
            return false;
        }
        #endregion
    }
}
