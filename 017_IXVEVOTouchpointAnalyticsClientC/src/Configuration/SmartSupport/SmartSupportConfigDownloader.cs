using IXVEVO.TouchpointAnalyticsClient.Commons.Enums;
using IXVEVO.TouchpointAnalyticsClient.Commons.Helper;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Properties;
using IXVEVO.TouchpointAnalyticsClient.Commons.Security;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using IXVEVO.TouchpointAnalyticsClient.Commons.Wrapper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Timers;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Configuration.SmartSupport
{
    /// <summary>
    /// This is configuration downloader class responsible for managing whole Config business.
    /// 1.Download or copy the config and provide the latest config file.
    /// 2.Cache the config on disk and keep an in-memory copy.
    /// 3.Report the failure in case the download/copy attempt fails.
    /// </summary>
    public sealed class SmartSupportConfigDownloader : IPublisherV2<SmartSupportConfigDownloader>
    {
        #region CONSTANTS

        private const string _configName = "config_{0}.json";

        private const string _configDirPath = @"{0}\Configuration\SmartSupport\v1";

        #endregion CONSTANTS

        #region Private Property

        private static readonly Lazy<SmartSupportConfigDownloader> _instance = null;

        private static readonly object _opsMutex = null;

        private Lazy<FileInfo> _configFileInfo;

        private readonly Lazy<FileInfo> _configMruFileInfo;

        private static readonly log4net.ILog LOG = log4net.LogManager.GetLogger("SmartSupportConfigDownloader");

        private static readonly IEventLog EventLog = EventLogManager.GetEventLogWrapper(typeof(SmartSupportConfigDownloader));

        private static readonly GlobalFileMutexHelper _fmutex = null;

        #endregion Private Property

        #region Static\Const Property

        public const string Key_SmartSupportConfigData = "SmartSupportConfigData";

        #endregion Static\Const Property

        #region Public Property

        public readonly ConcurrentDictionary<string, object> DicOfSmartSupportData;

        private readonly ObservableCollection<ISubscriber<SmartSupportConfigDownloader>> _subscriberCollection;

        private readonly System.Timers.Timer _poolingTimer;

        private LazyFunc<SmartSupportConfigToggle> _configToggleLazy;

        //Time when this.ConfigFileInfo will be reloaded from the disk.
        private DateTime? _poolingTimeThreshold;

        //Holds the in-memory copy of the latest config
        private JObject _jObjectData;

        #endregion Public Property

        #region CTOR\Init

        static SmartSupportConfigDownloader()
        {
            _opsMutex = new object();
            // The mutex is named in the Global namespace so every process and session on the
            // machine shares one lock around the config file, not just threads in this process.
            _fmutex = new GlobalFileMutexHelper(new System.Threading.Mutex(false, @"Global\SmartSupport-ConfigMutex"));
            _instance = new Lazy<SmartSupportConfigDownloader>(() => { return new SmartSupportConfigDownloader(); });
        }

        private SmartSupportConfigDownloader()
        {
            // Locking here is harmless, since the Lazy in the static constructor already creates
            // only one instance.
            lock (_opsMutex)
            {
                DicOfSmartSupportData = new ConcurrentDictionary<string, object>();

                this.AbsSmartSupportConfigHelper = new Lazy<AbsSmartSupportConfigHelper>(() =>
                {
                    return IXVEVO.TouchpointAnalyticsClient.Commons.Configuration.SmartSupport.AbsSmartSupportConfigHelper.CreateInstanceOfSSConfigHelper();
                });

                _configFileInfo = new Lazy<FileInfo>(() => { return GetConfigFileInfo(); });
                _configMruFileInfo = new Lazy<FileInfo>(() => { return GetConfigMruFileInfo(); });

                _subscriberCollection = new ObservableCollection<ISubscriber<SmartSupportConfigDownloader>>();
                // config toggling
                _configToggleLazy = new LazyFunc<SmartSupportConfigToggle>(() => SmartSupportConfigToggle.GetInstance());
                //Initialize Timer for checking config
                _poolingTimer = new System.Timers.Timer(TimeSpan.FromMinutes(15).TotalMilliseconds);
                // The timer is only created here, not started; it runs once ProcessLocalConfig or
                // DownloadOrCopyConfig enables it in their finally blocks.
                _poolingTimer.Elapsed += DownloadConfigViaTimer;
            }
        }

        #endregion CTOR\Init

        #region Singelton Property

        public static SmartSupportConfigDownloader Instance
        {
            get
            {
                lock (_opsMutex)
                {
                    return _instance.Value;
                }
            }
        }

        #endregion Singelton

        #region Public Property

        /// <summary>
        /// This instance is used to pick the correct concrete type
        /// </summary>
        internal Lazy<AbsSmartSupportConfigHelper> AbsSmartSupportConfigHelper { get; private set; }

        /// <summary>
        /// This instance is the handle to the curent Config
        /// </summary>
        public FileInfo ConfigFileInfo
        {
            get
            {
                lock (_opsMutex)
                {
                    if (_configFileInfo.Value != null)
                    {
                        // Refresh updates cached attributes so Exists and LastWriteTime reflect
                        // the disk now.
                        _configFileInfo.Value.Refresh();
                    }

                    return _configFileInfo.Value;
                }
            }
        }

        public FileInfo ConfigMruFileInfo
        {
            get
            {
                lock (_opsMutex)
                {
                    if (_configMruFileInfo.Value != null)
                    {
                        _configMruFileInfo.Value.Refresh();
                    }

                    return _configMruFileInfo.Value;
                }
            }
        }

        #region IPublisher Property

        /// <summary>
        /// Name used to identify the publisher 
        /// </summary>
        public string Name { get { return "SmartSupportConfigDownloader"; } }

        /// <summary>
        /// List of subcribers that are expected to be notified when this downloader's data is changed.
        /// </summary>
        public ReadOnlyCollection<ISubscriber<SmartSupportConfigDownloader>> SubscriberCollection
        {
            get
            {
                // Returns a snapshot copy, so callers cannot change the subscriber list through
                // it.
                return _subscriberCollection?.ToList()?.AsReadOnly();
            }
        }

        #endregion IPublisher Property

        /// <summary>
        /// Toggle SS config
        /// </summary>
        public bool EnableSmartSupport
        {
            get
            {
                lock (_opsMutex)
                {
                    return _configToggleLazy.Value.Enable;
                }
            }
        }

        #endregion Public Property

        #region Methods

        private void DownloadConfigViaTimer(object sender, ElapsedEventArgs e)
        {
            lock (_opsMutex)
            {
                //sync the config
                _configToggleLazy = _configToggleLazy.Refresh();

                LOG.Debug(string.Format("Is Smart-Support config enable?. [{0}]", _configToggleLazy.Value.Enable));

                if (!_configToggleLazy.Value.Enable)
                {
                    return;
                }

                // A new helper is created each tick so the concrete helper type is chosen again
                // from the current settings.
                this.AbsSmartSupportConfigHelper = new Lazy<AbsSmartSupportConfigHelper>(() =>
                {
                    return IXVEVO.TouchpointAnalyticsClient.Commons.Configuration.SmartSupport.AbsSmartSupportConfigHelper.CreateInstanceOfSSConfigHelper();
                });

                //Check if any other process has downloaded the latest file.
                CheckIfInMemoryHasDiffJObject();

                DateTime now = DateTime.Now;

                // While _poolingTimeThreshold is null (no download has run yet) this comparison is
                // false, so the timer only re-reads the disk copy until DownloadOrCopyConfig sets
                // a threshold.
                if (now > _poolingTimeThreshold)
                {
                    LOG.Debug(string.Format("{0} is greater than {1}, trying to download new config if available.!!", now, _poolingTimeThreshold));
                    DownloadOrCopyConfig();

                    // Notifies after every download attempt, even when nothing changed; Notify
                    // republishes the current in-memory copy.
                    Notify();
                }
            }
        }

        /// <summary>
        /// This method uses helper to download/copy the config, responsible to send event if it sees new config.
        /// also updates the remote server response through
        /// 1.<paramref name="dataChanged"/> :: there is change in the data or not.
        /// 2.<paramref name="updatedData"/> :: if data is changed, updated jObject is shared 
        /// </summary>
        /// <param name="dataChanged"></param>
        /// <param name="updatedData"></param>
        /// <returns>sucess or failure, this method is just used to trigger the logic of downloading the config.it doesnt concern with config file state</returns>
        private bool DownloadOrCopyConfig(out bool dataChanged, out JObject updatedData)
        {
            lock (_opsMutex)
            {
                dataChanged = false;
                updatedData = null;
                try
                {
                    //Guard
                    if (!_configToggleLazy.Value.Enable)
                    {
                        return dataChanged;
                    }

                    // The hash of the in-memory copy is sent along, so an empty string (no copy
                    // loaded yet) leads to a full fetch.
                    string jObjectHash = GetHashFromJObject(_jObjectData);
                    Dictionary<string, object> data = new Dictionary<string, object>()
                    {
                        {"Hash",jObjectHash },
                        { "MruFilePath", ConfigMruFileInfo.FullName}
                    };
                    bool downloadStatus;
                    StringBuilder dataStoringFailureCause;
                    downloadStatus = this.AbsSmartSupportConfigHelper.Value.DownloadOrCopyConfig(data, out dataChanged, out updatedData, out dataStoringFailureCause);

                    LOG.Debug(string.Format("Config processed..?? :: [{0}]", downloadStatus));
                    LOG.Debug(string.Format("[{0}] has download/copy valid conifg data :: [{1}]", this.AbsSmartSupportConfigHelper.Value.TypeName, updatedData != null));
                    LOG.Debug(string.Format("{0}", dataStoringFailureCause));
                    //Send a windows event, saying the config checker was not able to update the config.
                    if (!downloadStatus)
                    {
                       EventLog.LogWindowsEventWarning($"[Smart-Support] Error while downloading/copy Smart-Support config.json,"+ 
                           $" message :: {dataStoringFailureCause}, Instance type [{this.AbsSmartSupportConfigHelper.Value.TypeName}]", WindowsEventCodes.Smart_Support_Download_Copy_Config_Failure);
                    }

                    return downloadStatus;
                }
                catch (Exception e)
                {
                    LOG.Info("Unable to download Smart-Support config_*.json." + "Error :: " + e.Message);
                }
                return false;
            }
        }

        private FileOperationEnum StoreConfigData(string data)
        {
            lock (_opsMutex)
            {
                try
                {
                    if (string.IsNullOrWhiteSpace(data))
                    {
                        LOG.Info("No valid data to save in Smart-Support config '[" + ConfigFileInfo.FullName + "]'");
                        return FileOperationEnum.EmptyOrInvalidData;
                    }

                    // The write runs under the machine-wide file mutex, so another process reading
                    // in CheckIfInMemoryHasDiffJObject never sees a half-written file.
                    if (!_fmutex.PerformOperation(() => FileSystemUtils.WriteLine(ConfigFileInfo, data, false, true, false)))
                    {
                        LOG.Info("Unable to save Smart-Support config '[" + ConfigFileInfo.FullName + "]'");
                        return FileOperationEnum.Unknown;
                    }

                    LOG.Info("Successfully saved in Smart-Support config '[" + ConfigFileInfo.FullName + "]'");
                    // Ensures a versioning transaction is open before the hash update, commits it,
                    // then reopens one so a transaction is active again when this method returns.
                    if (!FileVersioning.Instance.IsActive)
                    {
                        FileVersioning.Instance.BeginTransaction();
                    }
                    HashStore.Instance.UpdateHash(ConfigFileInfo.FullName);
                    FileVersioning.Instance.Commit();
                    if (!FileVersioning.Instance.IsActive)
                    {
                        FileVersioning.Instance.BeginTransaction();
                    }
                    return FileOperationEnum.Success;
                }
                catch (UnauthorizedAccessException e)
                {
                    LOG.Info("Error while storing Smart-Support config data." + "[" + e.Message + "]");
                    return FileOperationEnum.UnauthorizedAccessException;
                }
                catch (Exception e)
                {
                    LOG.Info("Error while storing Smart-Support config data." + "[" + e.Message + "]");
                    return FileOperationEnum.GenericException;
                }
            }
        }

        private FileInfo GetConfigFileInfo()
        {
            lock (_opsMutex)
            {
                return CreateOrFetchLatestFile(string.Format(_configDirPath, TouchpointAnalyticsClientConstants.CommonDataFolderPath), 
                    FileTypeEnum.Config);
            }
        }

        private FileInfo GetConfigMruFileInfo()
        {
            lock (_opsMutex)
            {
                return CreateOrFetchLatestFile(TouchpointAnalyticsClientConstants.MRUFolderPath, FileTypeEnum.Mru);
            }
        }

        /// <summary>
        /// This method checks for files with "Config_[GUID]" pattern or "mru-[GUID]" patter in <paramref name="dirPath"/>, if multiple files found it returns the one with latest update timestamp.
        /// However if no file found then, it will create the new file and add GUID in the name and return its reference.
        /// </summary>
        /// <param name="dirPath"></param>
        /// <param name="fileType"></param>
        /// <returns></returns>
        private FileInfo CreateOrFetchLatestFile(string dirPath, FileTypeEnum fileType)
        {
            lock (_opsMutex)
            {
                FileInfo file = null;
                DirectoryInfo dirInfo = null;
                try
                {
                    dirInfo = new DirectoryInfo(dirPath);
                    if (dirInfo.Exists)
                    {
                        string searchPattern = FileSearchPattern(fileType);

                        Regex pattern = new Regex(FileNamePattern(fileType), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

                        IEnumerable<FileInfo> files = dirInfo.GetFiles(searchPattern);

                        LOG.Info($"Total '{files?.Count()}' {searchPattern} type files found in '{dirInfo.FullName}'");
                        if (files!=null && files.Count() > 0)
                        {
                            //Sort in Desc due as we want to track the Config with latest TimeStamp (LastWriteTime)
                            foreach (FileInfo item in files.OrderByDescending(item => item.LastWriteTime))
                            {
                                // The wildcard search is loose; the regex keeps only names whose
                                // token has the GUID shape, e.g.
                                // config_0f8fad5b-d9cb-469f-a165-70867728950e.json.
                                if (item != null && pattern != null && pattern.IsMatch(item.Name))
                                {
                                    file = item;
                                    break; //Since we have used LINQ with descending sort, we need to pick the first file which is latest one amongst everything
                                }
                            }
                        }
                    }
                    else
                    {
                        LOG.Debug("No directory found :: " + dirInfo.FullName);
                    }
                }
                catch (Exception e)
                {
                    LOG.Debug(e);
                }
                finally
                {
                    //Create the new one only if the old one was not found
                    if (file == null || !file.Exists)
                    {
                        // dirInfo is null only if the DirectoryInfo constructor threw (for example
                        // on an invalid path); then null is returned and callers must handle it.
                        if (dirInfo != null)
                        {
                            file = CreateNewFile(dirInfo, fileType);
                        }
                    }
                    LOG.Debug("Token file :: " + (file?.FullName));
                }
                return file;
            }
        }

        private FileInfo CreateNewFile(DirectoryInfo dirInfo, FileTypeEnum fileType)
        {
            switch (fileType)
            {
                case FileTypeEnum.Config:
                    return new FileInfo(dirInfo.FullName + "\\" + string.Format(_configName, Guid.NewGuid()));
                case FileTypeEnum.Mru:
                    return new FileInfo(dirInfo.FullName + "\\" + string.Format(TouchpointAnalyticsClientConstants.SmartSupprtConfigurationMRU, Guid.NewGuid()));
                default:
                    throw new NotSupportedException(string.Format("[{0}] is not Supported", fileType));
            }
        }

        private string FileSearchPattern(FileTypeEnum fileType)
        {
            switch (fileType)
            {
                case FileTypeEnum.Config:
                    return string.Format(_configName, "*");
                case FileTypeEnum.Mru:
                    return string.Format(TouchpointAnalyticsClientConstants.SmartSupprtConfigurationMRU, "*");
                default:
                    throw new NotSupportedException(string.Format("[{0}] is not Supported", fileType));
            }
        }

        /// <summary>
        /// Regex pattern used to track/find the unique GUID token in the file name.
        /// </summary>
        /// <param name="fileType"></param>
        /// <returns></returns>
        private string FileNamePattern(FileTypeEnum fileType)
        {
            switch (fileType)
            {
                case FileTypeEnum.Config:
                    // The trailing backslash escapes the dot that follows in the formatted name,
                    // so "." matches literally; "$" anchors the match at the end of the file name.
                    return string.Format(_configName, "(?<guid>[0-9a-zA-Z]{8}-[0-9a-zA-Z]{4}-[0-9a-zA-Z]{4}-[0-9a-zA-Z]{4}-[0-9a-zA-Z]{12})\\") + "$";
                case FileTypeEnum.Mru:
                    return string.Format(TouchpointAnalyticsClientConstants.SmartSupprtConfigurationMRU + "$", "(?<guid>[0-9a-zA-Z]{8}-[0-9a-zA-Z]{4}-[0-9a-zA-Z]{4}-[0-9a-zA-Z]{4}-[0-9a-zA-Z]{12})\\");
                default:
                    throw new NotSupportedException(string.Format("[{0}] is not Supported", fileType));
            }
        }

        /// <summary>
        /// tracks the pooling time to refresh the in-memory copy from config  
        /// </summary>
        private void UpdatePoolingTime()
        {
            //Check whether we are not just requesting the default time mentioned in the XML
            if (_configToggleLazy.Value.ConfigPoolTime == TimeSpan.FromSeconds(0))
            {
                LOG.Debug("No Pooling time avail for smart-support config.");
                _configToggleLazy.Value.ConfigPoolTime = TimeSpan.FromHours(6);
            }

            LOG.Info($"Using {_configToggleLazy.Value.ConfigPoolTime} pooling time to pool smart-support config.");
            // Example: a six hour pool time with now at 09:00 gives a threshold of 15:00; timer
            // ticks before that skip the download.
            _poolingTimeThreshold = DateTime.Now.AddMilliseconds(_configToggleLazy.Value.ConfigPoolTime.TotalMilliseconds);
        }

        /// <summary>
        /// compare metadata between local config and config that is in-memory
        /// 1. if new data available, save in-memory and notify subs
        /// 2. if the latest file differs from the tracked one, track the latest file
        /// uses <see cref="GlobalFileMutexHelper"/> to sync access until file operation is completed 
        /// </summary>
        private void CheckIfInMemoryHasDiffJObject()
        {
            try
            {
                FileInfo latestConfigFile = GetConfigFileInfo();
                //Compare metadata between local config and config that is in-memory
                if (latestConfigFile != null)
                {
                    //read encrypt data and decrypt data
                    EncryptionHelper encryptionHelper = new EncryptionHelper(latestConfigFile.FullName);
                    //Provide helper with exclusive access so that, access is synchronised between two processes(tiem that we read + time it took to save)
                    string rawJson = _fmutex.PerformOperation(() => encryptionHelper.Read());
                    // An empty or unreadable file leaves the in-memory copy unchanged and sends no
                    // notification.
                    if (!string.IsNullOrEmpty(rawJson))
                    {
                        JObject latestStoredData = JObject.Parse(rawJson);
                        string hashInStorage = GetHashFromJObject(latestStoredData);
                        // A stored config without a Hash value is never loaded into memory.
                        if (!string.IsNullOrWhiteSpace(hashInStorage))
                        {
                            string hashInMemory = GetHashFromJObject(_jObjectData);
                            if (hashInStorage != hashInMemory)
                            {
                                _jObjectData = latestStoredData;
                                Notify();
                            }
                            else
                            {
                                LOG.Debug($"Different Hash found from :: {latestConfigFile} [{hashInStorage}] and in-memory hash [{hashInMemory}]");
                            }
                        }
                        else
                        {
                            LOG.Debug($"No Has found in file :: {latestConfigFile}");
                        }
                    }
                    else
                    {
                        LOG.Info("Warning Encrypted Data is empty/null");
                    }
                }

                // Compares references, not paths: GetConfigFileInfo always builds a new FileInfo,
                // so this replaces the tracked file on every timer pass, even when the path is
                // unchanged.
                if (latestConfigFile != _configFileInfo.Value)
                {
                    //Need to refresh _configFileInfo with the new file-instance so that next time encision is tracked,
                    // and if new 'config_*.json' available ,this block will trigger to update.
                     LOG.Debug($"Updated config :: {latestConfigFile}");
                    // Captures the already resolved file so later reads of ConfigFileInfo point at
                    // the newest config_*.json on disk instead of the one picked at start-up.
                    _configFileInfo = new Lazy<FileInfo>(() => latestConfigFile);
                 }
            }
            catch (Exception e)
            {
                LOG.Info("Error in CheckIfInMemoryHasDiffJObject.Exception :: " + e?.Message);
            }
        }

        private string GetHashFromJObject(JObject storedData)
        {
            try
            {
                // Null or empty objects yield an empty string, so two missing hashes compare
                // equal.
                if (storedData != null && storedData.HasValues)
                {
                    return storedData?.SelectToken("Hash")?.ToString() ?? string.Empty;
                }
            }
            catch (Exception e)
            {
                LOG.Warn("Exception Occured while fetching metadata for stored file : " + e.Message);
            }
            return string.Empty;
        }

        private bool SaveData(JObject data)
        {
            try
            {
                JsonSerializerSettings settings = new JsonSerializerSettings();
                settings.Formatting = Formatting.Indented;
                settings.NullValueHandling = NullValueHandling.Ignore;
                string rawdata = JsonConvert.SerializeObject(data, settings);
                FileOperationEnum result = StoreConfigData(rawdata);
                //StoreData Methods returns  0 if success, -1 for exception
                //A Second Attemp can be made if some exception, Also blank file is important
                //an empty file can be due to system's failure after creation before store
                LOG.Debug("Storing data path [" + ConfigFileInfo.FullName + "]");
                LOG.Info($"File storing status {result}");
                switch (result)
                {
                    case FileOperationEnum.Success:
                    case FileOperationEnum.EmptyOrInvalidData:
                        break;
                    default:
                        // On a failed write, switch to a fresh config_{guid}.json in the same
                        // directory and write once more, so a locked or damaged file does not
                        // block saving; the directory of ConfigFileInfo is read before the field
                        // is reassigned.
                        DirectoryInfo configDir = ConfigFileInfo.Directory;
                        _configFileInfo = new Lazy<FileInfo>(() =>
                        {
                            return CreateNewFile(configDir, FileTypeEnum.Config);
                        });
                        LOG.Debug("Retry again to save data , path [" + ConfigFileInfo.FullName + "]");
                        result = StoreConfigData(rawdata);
                        LOG.Info($"File storing status [{result}], path [{ConfigFileInfo.FullName}]");
                        break;
                }
                // FileOperationEnum.Success is taken to be the zero value, as the comment above
                // states; an EmptyOrInvalidData result therefore reports false even though no
                // retry is made.
                return result == 0 ? true : false;
            }
            catch (Exception e)
            {
                LOG.Debug($"Unable to save at path [{ConfigFileInfo}], Error :: {e}");
            }
            return false;
        }

        #endregion Methods

        #region IPublisherV2 Methods

        /// <summary>
        /// This method is used to fetch and sync the latest Config data from file system, 
        /// which was downloaded during previous crash or system restart.
        /// </summary>
        public void ProcessLocalConfig()
        {
            lock (_opsMutex)
            {
                try
                {
                    //Stop pooling bw the downloading and encrypting of the config
                    _poolingTimer.Enabled = false;

                    LOG.Debug(string.Format("Is Smart-Support config enable?. [{0}]", _configToggleLazy.Value.Enable));

                    if (!_configToggleLazy.Value.Enable)
                    {
                        return;
                    }

                    bool configProcessedStatus;
                    JObject configJObject;
                    // The helper receives the file mutex so its read is serialised with writes
                    // from other processes.
                    configProcessedStatus = this.AbsSmartSupportConfigHelper.Value.ReadLocalConfig(ConfigFileInfo, _fmutex, out configJObject);
                    LOG.Debug(string.Format("Able to process/load local config from path :: [{0}]..?? :: [{1}]", ConfigFileInfo, configProcessedStatus));

                    if (configProcessedStatus)
                    {
                        //During crash -> restart, New in-memory copy is valid on, 
                        // 1. successful loading the local config
                        // 2. if it has valid data
                        // process the loaded config
                        bool isValidConfig = configJObject != null && configJObject.HasValues;
                        LOG.Info(string.Format("Loaded config has valid JObject :: [{0}]", isValidConfig));
                        // Loads the stored copy into memory without notifying; subscribers get it
                        // on the next timer-driven Notify.
                        if (isValidConfig)
                        {
                            _jObjectData = configJObject;
                            IXVEVO.TouchpointAnalyticsClient.Commons.Configuration.SmartSupport.AbsSmartSupportConfigHelper.UpdatePrevInstanceTypeName(configJObject);
                        }
                        else
                        {
                            LOG.Debug("Skip notifing to subscriber.");
                        }
                    }
                    return;
                }
                catch (Exception e)
                {
                    LOG.Debug($"Error while ProcessLocalConfig :: {e}");
                    return;
                }
                finally
                {
                    _poolingTimer.Enabled = true;
                }
            }
        }

        /// <summary>
        /// This method holds the logic of
        /// 1.Downloading or copying config from server
        /// 2.caching it locally at disk and updating the in-memory copy
        /// </summary>
        public void DownloadOrCopyConfig()
        {
            lock (_opsMutex)
            {
                try
                {
                    //Stop pooling bw the downloading and encrypting of the config
                    _poolingTimer.Enabled = false;

                    bool status, dataChanged = false;
                    JObject updatedData = null;
                    if ((status = DownloadOrCopyConfig(out dataChanged, out updatedData)))
                    {
                        LOG.Info($"Cloud config data is different from local config?? :: [{dataChanged}]");
                        //Update the cache from the latest Config file.
                        if (dataChanged)
                        {
                            //flag help us to undertstand that, valid source of data is available
                            bool isValidConfig = updatedData != null ? true : false;
                            LOG.Info(string.Format("Download data has valid JObject :: [{0}]", isValidConfig));
                            //if we have valid json data then only refresh the in-memory copy
                            if (isValidConfig)
                            {
                                _jObjectData = updatedData;
                                SaveData(updatedData);
                            }
                            else
                            {
                                LOG.Debug("Skip notifing to subscriber.");
                            }
                        }
                    }
                    else
                    {
                        LOG.Info("Unable to download Smart-Support config_*.json.");
                    }

                    //Whenever Download of config invokes..and config toggle is ON the Pooling timer needs to be updated.
                    UpdatePoolingTime();

                    return;

                }
                catch (Exception e)
                {
                    LOG.Info("Error in downloading smart-support config file :: " + e.Message);
                    return;
                }
                finally
                {
                    _poolingTimer.Enabled = true;
                }
            }
        }

        public void Attach(ISubscriber<SmartSupportConfigDownloader> subscriber)
        {
            lock (_opsMutex)
            {
                //Guard
                //By default config toggle is "false"
                LOG.Info($"Smart-support config is enable in config? :: [{_configToggleLazy.Value.Enable}]");
                if (!_configToggleLazy.Value.Enable)
                {
                    LOG.Info("Skip attaching '" + subscriber?.Name + "'");
                    return;
                }

                // Duplicate subscribers are ignored; when the feature is disabled no subscriber is
                // ever attached.
                bool alreadyAttched = _subscriberCollection.Contains(subscriber);

                LOG.Info($"[{subscriber}] already attached? :: [{alreadyAttched}]");
                if (!alreadyAttched)
                {
                    _subscriberCollection.Add(subscriber);
                    LOG.Info($"[{subscriber}] subscriber added successfully.");
                }
            }
        }

        /// <summary>
        /// This is used to advise Publisher thst this subscriber is no longer interested in receiving updates.
        /// </summary>
        /// <param name="subscriber">subscriber object that no longer want to receive updates</param>
        public void Detach(ISubscriber<SmartSupportConfigDownloader> subscriber)
        {
            lock (_opsMutex)
            {
                try
                {
                    if (subscriber == null)
                    {
                        LOG.Debug($"[{subscriber}] subscriber is not valid.");
                    }

                    bool isAvailable = _subscriberCollection.Contains(subscriber);
                    LOG.Info($"[{subscriber}] subscriber found? :: [{isAvailable}]");
                    if (isAvailable)
                    {
                        _subscriberCollection.Remove(subscriber);
                        LOG.Info($"[{subscriber}] subscriber removed successfully.");
                    }
                    return;
                }
                catch (Exception e)
                {
                    LOG.Info("Unable to detach [" + subscriber?.Name + "]." + "Error :: " + e.Message);
                    return;
                }
            }
        }

        /// <summary>
        /// This method is used to update all subscriber if data collection is updated for Smart-support config.
        /// </summary>
        public void Notify()
        {
            lock (_opsMutex)
            {
                //Guard
                if (_subscriberCollection.Count < 1)
                {
                    LOG.Info("No subscriber found to notify.");
                    return;
                }

                // The dictionary is cleared and refilled before subscribers are called, so each
                // one reads the current copy under the key Key_SmartSupportConfigData; the value
                // may be null if nothing is loaded yet.
                DicOfSmartSupportData.Clear();
                DicOfSmartSupportData[Key_SmartSupportConfigData] = _jObjectData;

                foreach (ISubscriber<SmartSupportConfigDownloader> item in _subscriberCollection)
                {
                    if (item != null)
                    {
                        LOG.Info($"Notify [{item.Name}] subscriber.");
                        // Called while holding the lock; a subscriber that calls back into this
                        // instance on the same thread re-enters it, since Monitor locks are
                        // reentrant.
                        item.Notified(this);
                    }
                }
                return;
            }
        }

        /// <summary>
        /// This method is used to update when data collection is notified for subscriber.
        /// </summary>
        public void OnCompleted(ISubscriber<SmartSupportConfigDownloader> subscriber)
        {
            lock (_opsMutex)
            {
                LOG.Info("[" + subscriber.Name + "] notified successfully");
            }
        }

        public void Dispose()
        {
            if (_subscriberCollection != null && _subscriberCollection.Count > 0)
            {
                // Iterates over a snapshot because Detach removes items from the collection.
                foreach (ISubscriber<SmartSupportConfigDownloader> item in _subscriberCollection.ToList())
                {
                    Detach(item);
                }
            }
        }

        #region IPublisher Methods

        /// <summary>
        /// This is parse failure in case any exception
        /// </summary>
        /// <param name="subscriber">Name of subscriber</param>
        /// <param name="exception">Need to be logged in Log file</param>
        public void OnError(ISubscriber<SmartSupportConfigDownloader> subscriber, Exception exception)
        {
            lock (_opsMutex)
            {
                LOG.Info("[" + subscriber?.Name + "] Exception :: " + exception?.Message);
            }
        }

        #endregion IPublisher Methods

        #endregion IPublisherV2 Methods
    }
}
