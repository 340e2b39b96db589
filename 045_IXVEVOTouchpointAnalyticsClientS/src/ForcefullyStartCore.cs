/*
 * Keeps the scheduler state that decides whether the client should run straight away after an
 * upgrade. DeserializeObject reads the scheduler file. It tries hash-checked JSON first, then the
 * older two-line time-and-hash layout, and otherwise builds defaults. It then detects the
 * installed version through a configurable chain of sources. When forced collection is enabled,
 * that version is newer than the stored one and nothing was collected today, it clears the last
 * schedule time. Save records the detected version and rewrites the file as JSON with a fresh
 * hash, to the path held in a static field that the latest DeserializeObject call set for every
 * instance.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.Commons.Json;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;
using IXVEVO.TouchpointAnalyticsClient.Commons.Properties;
using IXVEVO.TouchpointAnalyticsClient.Commons.Security;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using TouchpointAnalyticsClientCommons.Code.TouchpointAnalyticsClient.Commons.Utils;

namespace IXVEVO.TouchpointAnalyticsClient.Service
{
    internal sealed class ForcefullyStartCore
    {
        /// <summary>
        /// One lock for all instances; the V1 and V2 readers take it again while DeserializeObject
        /// already holds it, which works because C# lock is re-entrant on the same thread.
        /// </summary>
        private static readonly Object _lockObject = default;
        private static readonly ILog LOG = default;
        private static readonly TaConfigurationFile _taConfig = default;
        /// <summary>
        /// Used both to parse the V1 text and as the argument to the JSON converter for "d", so
        /// both layouts share this time format.
        /// </summary>
        private const string DATE_FORMAT = "yyyyMMdd HHmmss";
        /// <summary>
        /// Sources are tried in order to detect the installed version; DefaultValue ends the search
        /// and yields version 0.0.
        /// </summary>
        private enum VersionSourceEnum { DefaultValue = 0, Registry, CoreExe };
        /// <summary>
        /// Static, so it is shared by every instance: Save writes to whatever path the most recent
        /// DeserializeObject call set, and calling Save before any load has no path to use.
        /// </summary>
        private static FileInfo _schedulerFileInfo = default;
        /// <summary>
        /// Built on first use, so the configuration is read once, at the first version lookup.
        /// </summary>
        private static readonly Lazy<IEnumerable<VersionSourceEnum>> _versionSource = default;
        /// <summary>
        /// Keys removed from the JSON before hashing. "h" must go because the hash cannot cover
        /// itself. "u" and "i" are already left out by JsonIgnore, so the hash in effect covers
        /// only "v" and "d".
        /// </summary>
        private static readonly string[] _ignorePropertyHash = new string[] { "h", "u", "i" };

        /// <summary>
        /// Version stored by the last Save; V1 files do not carry it, so it stays null there and
        /// GreaterInstalledVersion treats null as 0.0.
        /// </summary>
        [JsonProperty("v"), JsonConverter(typeof(VersionJsonConverter))]
        public Version PreviousInstalledVersion { get; private set; }
        /// <summary>
        /// Time of the last scheduled run; set to null when an upgrade forces the client to run.
        /// </summary>
        [JsonProperty("d"), JsonConverter(typeof(TouchpointAnalyticsClientDateTimeConverter), DATE_FORMAT)]
        public DateTime? PreviousScheduleDatetime { get; internal set; }
        [JsonProperty("h")]
        public string Hash { get; private set; }

        /// <summary>
        /// Not written to the file because of JsonIgnore; it only exists in memory after
        /// DeserializeObject marks an upgrade.
        /// </summary>
        [JsonProperty("u")]
        [JsonIgnore]
        public bool ClientUpgraded { get; private set; }
        /// <summary>
        /// Not written to the file; filled from the version-source chain each time the state is
        /// loaded or defaulted.
        /// </summary>
        [JsonProperty("i")]
        [JsonIgnore]
        public Version InstalledVersion { get; private set; }



        /// <summary>
        /// Used for the debug log at the end of DeserializeObject; Hash is left out of the text.
        /// </summary>
        public override string ToString()
        {
            StringBuilder logMessage = new StringBuilder();
            logMessage.Append($"{nameof(PreviousInstalledVersion)} :: {PreviousInstalledVersion}");
            logMessage.Append(", ");
            logMessage.Append($"{nameof(PreviousScheduleDatetime)} :: {PreviousScheduleDatetime}");
            logMessage.Append(", ");
            logMessage.Append($"{nameof(ClientUpgraded)} :: {ClientUpgraded}");
            logMessage.Append(", ");
            logMessage.Append($"{nameof(InstalledVersion)} :: {InstalledVersion}");
            return Convert.ToString(logMessage);
        }

        /// <summary>
        /// Sets the shared fields once per process; the Lazy delays reading the version-source
        /// setting until a version is first needed.
        /// </summary>
        static ForcefullyStartCore() 
        {
            LOG = LogManager.GetLogger(typeof(ForcefullyStartCore));
            _taConfig = TaConfigurationFile.Instance;
            _lockObject = new object();
            _versionSource = new Lazy<IEnumerable<VersionSourceEnum>>(GetVersionSources);
        }
        private ForcefullyStartCore() { }

        #region Public Methods

        /// <summary>
        /// Sets the shared file path, then loads state in order: JSON (V2), two-line text (V1),
        /// defaults. Each loader also fills InstalledVersion, which the upgrade check below
        /// compares against the stored version.
        /// </summary>
        public static ForcefullyStartCore DeserializeObject(string schedulerFilePath)
        {
            lock (_lockObject)
            {
                ForcefullyStartCore forcefullyStart = null;
                _schedulerFileInfo = new FileInfo(schedulerFilePath);
                if (_schedulerFileInfo.Exists)
                {
                    forcefullyStart = DeserializeObject_V2();
                    if (forcefullyStart == null)
                    {
                        forcefullyStart = DeserializeObject_V1();
                    }
                }
                if (forcefullyStart == null)
                {
                    forcefullyStart = SetDefaultValues();
                }
                // Forced collection needs the config switch on and a detected version strictly
                // above the stored one, e.g. installed 5.1 against stored 5.0; for equal or lower
                // versions nothing changes.
                if (Convert.ToBoolean(_taConfig.ReadBool("service.clientScheduling.enableForceCollection"))
                    && forcefullyStart.GreaterInstalledVersion(forcefullyStart.InstalledVersion, forcefullyStart.PreviousInstalledVersion))
                {
                    // DataCollectedForToday returns true when no collection has happened on
                    // today's date, so only then are the values reset to invoke the client.
                    if (forcefullyStart.DataCollectedForToday())
                    {
                        LOG.Debug($"Invoking client to collect data after upgrade");
                        forcefullyStart.ResetValuesToInvokeCore();
                    }
                    else
                    {
                        LOG.Debug($"No Data collection required after upgrade.");
                    }
                }
                // Recomputed after a possible reset so Hash matches the current "v" and "d" values
                // held in memory.
                forcefullyStart.Hash = forcefullyStart.ConvertToHash(_ignorePropertyHash);
                LOG.Debug($"{forcefullyStart}");
                return forcefullyStart;
            }
        }

        /// <summary>
        /// Returns true only if the write helper reports success; the lock keeps it from running
        /// alongside a load.
        /// </summary>
        public bool Save()
        {
            lock (_lockObject)
            {
                // Fetches the version afresh from the source chain rather than reusing
                // InstalledVersion, so a later load compares against whatever was detected at save
                // time.
                this.PreviousInstalledVersion = GetTAClientInstalledVersion();
                // Hash must be set before serialising so the "h" written to the file matches the
                // hash a V2 load recomputes from "v" and "d".
                this.Hash = ConvertToHash(_ignorePropertyHash);
                string serializedObj = JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.None);
                if (FileSystemUtils.WriteLine(_schedulerFileInfo, serializedObj, false, false))
                {
                    LOG.Debug($"Successfully saved data, path :: '{_schedulerFileInfo.FullName}'");
                    return true;
                }
                else
                {
                    LOG.Debug($"Unable to save data, path :: '{_schedulerFileInfo.FullName}'");
                    return false;
                }
            }
        }
        #endregion

        #region Private methods
        private Version GetTAClientInstalledVersion()
        {
            return GetTAClientInstalledVersion(new ConcurrentQueue<VersionSourceEnum>(_versionSource.Value));
        }

        /// <summary>
        /// Works through the queue recursively, one source per call. With Registry, CoreExe,
        /// DefaultValue: an unparsable registry value moves on to the executable's file version,
        /// and if that also fails DefaultValue returns 0.0.
        /// </summary>
        private static Version GetTAClientInstalledVersion(ConcurrentQueue<VersionSourceEnum> versionSources)
        {
            Version result = null;
            // An empty queue yields null; this only happens when the configured list runs out
            // without DefaultValue.
            if (versionSources is null || versionSources.Count <= 0)
                return result;
            if (versionSources.TryDequeue(out VersionSourceEnum curVersionSource))
            {
                LOG.Debug($"Fetching client version from '{curVersionSource}'");
                switch (curVersionSource)
                {

                    case VersionSourceEnum.Registry:
                        try
                        {
                            // A null registry value becomes an empty string, which fails TryParse
                            // and falls through to the next source.
                            if (Version.TryParse(TaInstallerUtils.VersionInstalled?.Trim() ?? string.Empty, out result))
                                return result;

                        }
                        catch (Exception ex)
                        {
                            LOG.Debug(ex);
                        }
                        LOG.Debug($"Unable to fetch client version from '{curVersionSource}'");
                        // Exceptions are logged and treated like a failed parse, moving on to the
                        // next source in the queue.
                        return GetTAClientInstalledVersion(versionSources);

                    case VersionSourceEnum.CoreExe:
                        try
                        {
                            FileVersionInfo coreVersionInfo = FileVersionInfo.GetVersionInfo(Path.Combine(TouchpointAnalyticsClientConstants.ProgramFilesFolder, TouchpointAnalyticsClientConstants.ExeName));
                            if (coreVersionInfo != null && !string.IsNullOrWhiteSpace(coreVersionInfo.FileVersion) && Version.TryParse(coreVersionInfo.FileVersion, out result))
                                return result;

                        }
                        catch (Exception ex)
                        {
                            LOG.Debug(ex);
                        }
                        LOG.Debug($"Unable to fetch client version from '{curVersionSource}'");
                        return GetTAClientInstalledVersion(versionSources);

                    // DefaultValue, and any value not handled above, ends the chain with version
                    // 0.0.
                    default:
                        return new Version();
                }
            }
            return result;
        }
        /// <summary>
        /// Returns null on an empty file, invalid JSON or a hash mismatch, which makes the caller
        /// try the V1 layout next.
        /// </summary>
        private static ForcefullyStartCore DeserializeObject_V2()
        {
            lock (_lockObject)
            {
                try
                {
                    LOG.Debug($"Loading Next schedule time using v2 from '{_schedulerFileInfo.FullName}'");
                    string serializedObj = FileSystemUtils.ReadLineWithPermission(_schedulerFileInfo.FullName);
                    if (!string.IsNullOrWhiteSpace(serializedObj))
                    {
                        ForcefullyStartCore forcefullyStart = JsonConvert.DeserializeObject<ForcefullyStartCore>(serializedObj);
                        // Recomputing the hash from the loaded "v" and "d" and comparing it with
                        // the stored "h" rejects files whose values were changed after Save.
                        if (forcefullyStart != null 
                            && forcefullyStart.Hash == forcefullyStart.ConvertToHash(_ignorePropertyHash))
                        {
                            forcefullyStart.InstalledVersion = forcefullyStart.GetTAClientInstalledVersion();
                            return forcefullyStart;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LOG.Debug(ex);
                }
                return null;
            }
        }

        /// <summary>
        /// Expects exactly two non-empty lines: the schedule time and its salted hash. Any other
        /// count, or a hash mismatch, returns null so defaults are used.
        /// </summary>
        private static ForcefullyStartCore DeserializeObject_V1()
        {
            lock (_lockObject)
            {
                LOG.Debug($"Loading Next schedule time using v1 from '{_schedulerFileInfo.FullName}'");
                ForcefullyStartCore forcefullyStart = null;
                try
                {
                    // Splits on both '\r' and '\n' and drops empty pieces, so CRLF and LF line
                    // endings give the same two entries.
                    string[] dataArray = FileSystemUtils.ReadLineWithPermission(_schedulerFileInfo.FullName)?.Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    if (dataArray != null && dataArray.Length == 2)
                    {
                        string lastScheduleTimeString = dataArray[0];
                        string lastScheduleHostString = dataArray[1];
                        // Same salted SHA-512 as ConvertToHash, but applied to the raw time string
                        // rather than to JSON.
                        var hashValue = CryptoUtils.HashWithSha512AndSalt(Encoding.UTF8.GetBytes(lastScheduleTimeString), Encoding.UTF8.GetBytes(typeof(ClientScheduler).FullName));
                        bool isMatched = (lastScheduleHostString == hashValue);
                        if (isMatched == false)
                        {
                            LOG.Warn("Hashes don't match for last scheduled time");
                        }
                        else
                        {
                            forcefullyStart = new ForcefullyStartCore();
                            // PreviousInstalledVersion is left null here, so the upgrade check
                            // treats it as 0.0 and any detected version above 0.0 counts as newer.
                            forcefullyStart.InstalledVersion = forcefullyStart.GetTAClientInstalledVersion();
                            // If the time text does not match DATE_FORMAT, the object is still
                            // returned with a null schedule time.
                            if (DateTime.TryParseExact(lastScheduleTimeString, DATE_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out DateTime taFormatedPreviousScheduleDateTime))
                            {
                                forcefullyStart.PreviousScheduleDatetime = taFormatedPreviousScheduleDateTime;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LOG.Debug(ex);
                }
                return forcefullyStart;
            }
        }

        /// <summary>
        /// Stored version 0.0 means any version detected above 0.0 is treated as an upgrade on
        /// first run.
        /// </summary>
        private static ForcefullyStartCore SetDefaultValues()
        {
            LOG.Debug($"No Next schedule time found using default values");
            ForcefullyStartCore forcefullyStart = new ForcefullyStartCore() { PreviousInstalledVersion = new Version() };
            forcefullyStart.InstalledVersion = forcefullyStart.GetTAClientInstalledVersion();
            return forcefullyStart;
        }

        /// <summary>
        /// Serialises this object to JSON, strips the given keys and hashes the text with the
        /// ClientScheduler type's full name as salt. Property order follows the declarations, so
        /// equal values give equal hashes across save and load.
        /// </summary>
        private string ConvertToHash(params string[] ignoreField)
        {
            var jObject = JObject.FromObject(this);
            if (jObject != null)
            {
                foreach (var field in ignoreField ?? Enumerable.Empty<string>())
                {
                    jObject.Remove(field);
                }
                return CryptoUtils.HashWithSha512AndSalt(Encoding.UTF8.GetBytes(jObject.ToString()), Encoding.UTF8.GetBytes(typeof(ClientScheduler).FullName));
            }
            return string.Empty;
        }

        private bool GreaterInstalledVersion(Version installedVersion, Version prevInstalledVersion)
        {
            // A missing stored version compares as 0.0.
            if (prevInstalledVersion == null)
            {
                prevInstalledVersion = new Version();
            }
            if (installedVersion > prevInstalledVersion)
            {
                LOG.Info($"Installed Version :: {installedVersion} is higher than Prev-Installed Version :: {prevInstalledVersion}, Invoking Client forcefully.");
                return true;
            }
            else if (installedVersion == prevInstalledVersion)
            {
                LOG.Info($"Installed Version :: {installedVersion} is equal to Prev-Installed Version :: {prevInstalledVersion}, No forcefully Client Execution required.");
                return false;
            }
            else
            {
                LOG.Info($"Installed Version :: {installedVersion} is lower than Prev-Installed Version :: {prevInstalledVersion}, No forcefully Client Execution required.");
                return false;
            }
        }

        private void ResetValuesToInvokeCore()
        {
            this.PreviousScheduleDatetime = null;
            this.ClientUpgraded = true;
        }

        private bool DataCollectedForToday()
        {
            DateTime? curScheduleDateTime = PreviousScheduleDatetime;
            // A null schedule time counts as not collected today and returns true.
            if (curScheduleDateTime != null && curScheduleDateTime.HasValue)
            {
                // Tick counts converted to whole days give a day number since the start of
                // DateTime. A previous run at 23:50 and now 00:10 the next day differ by 1, so
                // this returns true; two times on the same date differ by 0 and return false.
                if (Math.Floor(TimeSpan.FromTicks(DateTime.Now.Ticks).TotalDays)
                    - Math.Floor(TimeSpan.FromTicks(curScheduleDateTime.Value.Ticks).TotalDays) < 1)
                {
                    LOG.Info($"Data collection already done for today, version ::{PreviousInstalledVersion}, Collection DateTime :: {curScheduleDateTime}.");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Reads the ordered source list from configuration; any failure or missing setting falls
        /// back to Registry, CoreExe, DefaultValue.
        /// </summary>
        private static IEnumerable<VersionSourceEnum> GetVersionSources()
        {
            IEnumerable<VersionSourceEnum> versionSources = null;
            try
            {
                versionSources = (_taConfig.ReadString("service.clientScheduling.installVersionSource")?.ConvertToEnumCollection<VersionSourceEnum>());
                // When the configured list does not end with DefaultValue, it is removed and
                // re-inserted at position Count(), so the chain still has a final 0.0 fallback.
                if (versionSources != null && versionSources.LastOrDefault() != VersionSourceEnum.DefaultValue)
                {
                    versionSources = versionSources.Remove(VersionSourceEnum.DefaultValue);
                    versionSources = versionSources.Insert(VersionSourceEnum.DefaultValue, versionSources.Count());
                }
            }
            catch (Exception ex)
            {
                LOG.Debug(ex);
            }
            if (versionSources == null)
                versionSources = new VersionSourceEnum[] { VersionSourceEnum.Registry, VersionSourceEnum.CoreExe, VersionSourceEnum.DefaultValue };
            return versionSources;
        }
        #endregion


    }
}
