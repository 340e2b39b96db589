/*
 * Keeps one process-wide JWT payload for the client. A singleton takes a token string, checks it
 * with JwtTokenValidator and stores it as an encrypted JSON file in a ClientIdentity folder. When
 * no fresh token is supplied, it reads the payload back from the newest matching file. The static
 * ParseJwtToken entry points serialize work across processes with a named machine-wide mutex,
 * while the singleton getter and most instance members share the in-process _fileOperationLock.
 * Construction selects the token file, loads it and starts a timer whose callback reloads the file
 * and calls SmartSupportConfigDownloader.Instance.Notify whenever the loaded payload differs from
 * the last one it reported.
 */
#region Using Directives

using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration.SmartSupport;
using IXVEVO.TouchpointAnalyticsClient.Commons.Enums;
using IXVEVO.TouchpointAnalyticsClient.Commons.Enums.SmartSupport;
using IXVEVO.TouchpointAnalyticsClient.Commons.Helper;
using IXVEVO.TouchpointAnalyticsClient.Commons.Properties;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading;

#endregion Using Directives

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Security
{
    /// <summary>
    /// JWT-Parser help us validate the token.If valid save it in the location specified.
    /// </summary>
    public sealed class JwtSecurityTokenParser
    {
        #region Private Members

        /// <summary>
        /// A name matches only if it is the fixed prefix, an underscore, five dash-separated groups
        /// of 8, 4, 4, 4 and 12 letters or digits, then .json, compared case-insensitively.
        /// GetNewTechpulseTokenFileInfo builds names of this form, and GetTechpulseTokenFileInfo
        /// ignores every other file in the folder.
        /// </summary>
        private const string _fileNamePattern = @"^TechpulseToken_(?<guid>[0-9a-zA-Z]{8}-[0-9a-zA-Z]{4}-[0-9a-zA-Z]{4}-[0-9a-zA-Z]{4}-[0-9a-zA-Z]{12})\.json$";

        /// <summary>
        /// The Global\ prefix places the mutex in the machine-wide namespace, so processes in other
        /// sessions open the same object.
        /// </summary>
        private const string _fileMutexUniqueName = @"Global\JwtToken_674E85DB15144A2DB9B766EE9695F75E";
        /// <summary>
        /// Monitor locks are re-entrant, so members that hold this lock can call one another on the
        /// same thread without deadlocking, as the constructor does through
        /// RefreshOrRestoreSecurityToken.
        /// </summary>
        private static readonly object _fileOperationLock = new object();
        private static readonly DirectoryInfo _tokenDirectoryInfo = new DirectoryInfo(Path.Combine(TouchpointAnalyticsClientConstants.ProviderDataFolderPath, "ClientIdentity"));
        private static readonly LazyFunc<JwtSecurityTokenParser> _instance = new LazyFunc<JwtSecurityTokenParser>(() => { return new JwtSecurityTokenParser(); });
        private static readonly ILog LOG = LogManager.GetLogger(typeof(JwtSecurityTokenParser));
        /// <summary>
        /// Current payload handed to callers; after construction it holds at least a default
        /// payload.
        /// </summary>
        private JwtTokenPayload _jwtSecurityToken;
        /// <summary>
        /// Last payload the monitor reported to SmartSupportConfigDownloader; it starts null.
        /// </summary>
        private JwtTokenPayload _cachedJwtSecurityToken;
        /// <summary>
        /// Chosen token file. RefreshOrRestoreSecurityToken replaces it on each run, and Save
        /// replaces it when writing to the current file fails.
        /// </summary>
        private FileInfo _tokenFileInfo;
        private readonly TimerActionUtils _jwtFileMonitor;
        /// <summary>
        /// Holds, under the key "lastRefreshTime", the earliest time RefreshJwtTokenPayload may
        /// reload from disk.
        /// </summary>
        private readonly ConcurrentDictionary<string, DateTime> _cache;
        /// <summary>
        /// Passed to ArgumentSenderHelper when deciding whether launcher arguments may be parsed.
        /// </summary>
        public static readonly LazyFunc<JwtArgParserInfo> JwtArgParserInfo = new LazyFunc<JwtArgParserInfo>(() => Security.JwtArgParserInfo.CreateInstance());

        #endregion Private Members

        #region Constructor

        private JwtSecurityTokenParser()
        {
            lock (_fileOperationLock)
            {
                // _cache must exist before the lazy value is forced below, because
                // RefreshOrRestoreSecurityToken calls SetRefreshTokenTime, which writes into it.
                _cache = new ConcurrentDictionary<string, DateTime>();
                _refreshOrRestoreSecurityToken = new LazyFunc<bool>(() => RefreshOrRestoreSecurityToken());
                // The timer gets the shared lock and two intervals, 30 minutes and one hour.
                // Reading Value afterwards makes construction select and load the token file at
                // once instead of waiting for the first tick.
                _jwtFileMonitor = new TimerActionUtils(TimeSpan.FromMinutes(30), TimeSpan.FromHours(1), MonitorUpdatedJwtSecurityFile, _fileOperationLock);
                _jwtFileMonitor.Start();
                // Initialize
                var x = _refreshOrRestoreSecurityToken.Value;
            }
        }

        /// <summary>
        /// An explicit static constructor, even an empty one, makes C# initialize the static fields
        /// on the type's first use rather than at an earlier point the runtime may choose.
        /// </summary>
        static JwtSecurityTokenParser()
        {
        }

        #endregion Constructor

        #region Public Statics

        /// <summary>
        /// Read the JWT token from CLI args and convert to Security Token & Save if valid content found.
        /// </summary>
        /// <param name="argsKeyValuePair">Valid launcher args pair</param>
        /// <returns></returns>
        public static JwtTokenPayload ParseJwtToken(ConcurrentDictionary<InputAgrsTypeEnum, string> argsKeyValuePair)
        {
            try
            {
                // The string overload acquires the same named mutex again. A mutex may be
                // re-acquired by the thread that owns it, and each wait here is paired with a
                // release in a finally block.
                WaitOneMutex();

                ArgumentSenderHelper argumentSenderHelper = new ArgumentSenderHelper(JwtArgParserInfo, argsKeyValuePair);

                // Parsing proceeds only when ArgumentSenderHelper allows it. A refusal, a missing
                // JwtToken key or any exception all return null.
                var allowedToParseToken = argumentSenderHelper.AllowedToParseToken();
                LOG.Debug($"Allowed to parse Jwt Token..?? :: [{allowedToParseToken}]");

                if (allowedToParseToken)
                {
                    var hasValue = argsKeyValuePair.TryGetValue(InputAgrsTypeEnum.JwtToken, out string securityTokenContent);
                    LOG.Debug($"[{InputAgrsTypeEnum.JwtToken}] key has value..?? :: [{hasValue}]");
                    if (hasValue)
                    {
                        // A null value becomes empty text, which the string overload treats as "no
                        // token" and answers from the stored or file payload.
                        securityTokenContent = securityTokenContent ?? string.Empty;
                        return ParseJwtToken(securityTokenContent);
                    }
                    else
                    {
                        LOG.Warn("Argument has no token to parse.");
                    }
                }
                else
                {
                    LOG.Warn("Skip jwt token parsing");
                }

                return null;
            }
            catch (Exception) { return null; }
            finally
            {
                ReleaseMutex();
            }
        }

        /// <summary>
        /// Read the JWT token from CLI args and convert to Security Token & Save if valid content found.
        /// </summary>
        /// <param name="securityTokenContent">Jwt Token value from cli</param>
        /// <returns>Custom JWT Payload</returns>
        public static JwtTokenPayload ParseJwtToken(string securityTokenContent)
        {
            WaitOneMutex();
            LOG.Debug($"Received jwt of length :: {securityTokenContent?.Length ?? 0}");
            // Getting Instance may construct the singleton, which already loads the file, so
            // _jwtSecurityToken can be set before this token is examined.
            var instance = JwtSecurityTokenParser.Instance;
            try
            {
                if (string.IsNullOrWhiteSpace(securityTokenContent))
                {
                    LOG.Debug("Value 'securityTokenContent' is null/empty.");
                }
                else
                {
                    var valid = instance.ConvertFromJwtSecurityToken(securityTokenContent, out var tokenPayload);
                    if (valid)
                    {
                        LOG.Debug("Have valid jwt token.");
                        instance._jwtSecurityToken = tokenPayload;
                        instance.Save();
                    }
                    else
                    {
                        // An invalid token leaves an existing payload in place. Only when none
                        // exists is the default payload from ConvertFromJwtSecurityToken kept, and
                        // since it is non-null the finally block then skips the file load.
                        instance._jwtSecurityToken = instance._jwtSecurityToken ?? tokenPayload;
                        LOG.Debug("Have no jwt token to save.");
                    }
                }
            }
            catch (Exception e)
            {
                LOG.Debug($"Error in JwtSecurityTokenHelper::ConvertToJwtTokenPayload.Exception :: {e}");
            }
            finally
            {
                // Reached with null after blank input or an exception when no payload existed.
                // LoadFromFile always supplies a payload, so this overload returns non-null unless
                // getting Instance itself throws.
                if (instance._jwtSecurityToken == null)
                {
                    var success = instance.LoadFromFile(out var tokenPayload);
                    instance._jwtSecurityToken = tokenPayload;
                }

                ReleaseMutex();
            }
            return instance._jwtSecurityToken;
        }

        #endregion Public Statics

        #region Public

        /// <summary>
        /// Get the latest token found
        /// </summary>
        /// <returns></returns>
        public JwtTokenPayload GetJwtSecurityToken()
        {
            // Returns the held payload without touching disk; RefreshJwtTokenPayload or
            // ForceRefreshJwtTokenPayload reload it.
            lock (_fileOperationLock)
            {
                return _jwtSecurityToken;
            }
        }

        /// <summary>
        /// Get the latest token found
        /// </summary>
        /// <returns></returns>
        public FileInfo TokenFileInfo
        {
            get
            {
                lock (_fileOperationLock)
                {
                    // Refresh re-reads the file's attributes so Exists reflects the disk now,
                    // which Read and Save depend on.
                    _tokenFileInfo.Refresh();
                    return _tokenFileInfo;
                }
            }
        }

        /// <summary>
        /// Re-Read the File based on static values
        /// </summary>
        public void RefreshJwtTokenPayload()
        {
            lock (_fileOperationLock)
            {
                try
                {
                    // Throttles reloads. A reload at 10:00 stores 10:15, so calls before 10:15 do
                    // nothing. The window restarts even when the load fails, so a failed read is
                    // not retried until the window passes.
                    if (DateTime.Now >= GetRefreshTokenTime())
                    {
                        // A failed load leaves the previous payload in place rather than the
                        // default one.
                        var success = LoadFromFile(out var tokenPayload);
                        if (success)
                        {
                            _jwtSecurityToken = tokenPayload;
                        }

                        SetRefreshTokenTime();
                    }
                }
                catch (Exception e)
                {
                    LOG.Debug($"Error in JwtSecurityTokenHelper::{nameof(RefreshJwtTokenPayload)}.Exception :: {e}");
                }
            }
        }

        /// <summary>
        /// Instanciate object of <see cref="JwtSecurityTokenParser"/>
        /// </summary>
        public static JwtSecurityTokenParser Instance
        {
            get
            {
                lock (_fileOperationLock)
                {
                    return _instance.Value;
                }
            }
        }

        /// <summary>
        /// Re-Read the token payload based on static values
        /// </summary>
        public void ForceRefreshJwtTokenPayload()
        {
            lock (_fileOperationLock)
            {
                try
                {
                    // Unlike RefreshJwtTokenPayload this ignores the time window, but it still
                    // restarts the window afterwards.
                    var success = LoadFromFile(out var tokenPayload);
                    if (success)
                    {
                        _jwtSecurityToken = tokenPayload;
                    }

                    SetRefreshTokenTime();
                }
                catch (Exception e)
                {
                    LOG.Debug($"Error in JwtSecurityTokenHelper::{nameof(RefreshJwtTokenPayload)}.Exception :: {e}");
                }
            }
        }

        #endregion Public

        #region Private
        /// <summary>
        /// Assigned in the constructor and replaced by the monitor on later ticks; it must be set
        /// before any reader uses it.
        /// </summary>
        public LazyFunc<bool> _refreshOrRestoreSecurityToken;

        private bool Save()
        {
            lock (_fileOperationLock)
            {
                try
                {
                    // Only payloads marked valid are written, so a default payload never
                    // overwrites a stored token.
                    if (!_jwtSecurityToken.HasVaildPayload)
                    {
                        LOG.Debug($"JWT-Token doesn't have vaild content :: {_jwtSecurityToken}. Skip saving..!!");
                        return false;
                    }

                    string data = JsonConvert.SerializeObject(_jwtSecurityToken);

                    if (string.IsNullOrWhiteSpace(data))
                    {
                        LOG.Debug("JSON data is empty/null.");
                        return false;
                    }

                    try
                    {
                        // Reading TokenFileInfo refreshes the file's attributes before the write.
                        if (Save(TokenFileInfo, data))
                        {
                            return true;
                        }
                    }
                    catch (Exception e)
                    {
                        LOG.Debug($"Unable to save data :: '{TokenFileInfo.FullName}'.Exception :: {e}");
                    }

                    // Reached when the first write fails or throws. The data goes to a newly named
                    // file in the same folder, which stays the token file for later reads and
                    // saves, and there is no further retry.
                    try
                    {
                        _tokenFileInfo = GetNewTechpulseTokenFileInfo();
                        LOG.Debug("Retry to generate new file to save data :: " + _tokenFileInfo.FullName);
                        if (Save(TokenFileInfo, data))
                        {
                            return true;
                        }
                    }
                    catch (Exception e)
                    {
                        LOG.Debug($"Unable to save data :: '{TokenFileInfo.FullName}'.Exception :: {e}");
                    }
                }
                catch (Exception e)
                {
                    LOG.Debug($"Error in JwtSecurityTokenHelper::{nameof(Save)}.Exception :: {e}");
                }

                return false;
            }
        }

        private bool Save(FileInfo fileInfo, string data)
        {
            lock (_fileOperationLock)
            {
                // The file holds the CryptoUtils-encrypted JSON on one line, and Read applies
                // CryptoUtils.DecryptString to it.
                var encryptData = CryptoUtils.EncryptString(data);

                if (string.IsNullOrWhiteSpace(encryptData))
                {
                    LOG.Debug($"Encrypted data is empty/null. Skip saving jwttoken, file :: {TokenFileInfo}");
                    return false;
                }

                // append: false replaces the whole file. Parent directories are not created here.
                var success = Utils.FileSystemUtils.WriteLine(fileInfo, encryptData, append: false, createParentDirectories: false);
                if (success)
                {
                    LOG.Info($"File saved :: '{TokenFileInfo.FullName}'");
                    LOG.Debug($"Token being used :: {_jwtSecurityToken}");
                    return true;
                }
                else
                {
                    LOG.Debug($"Unable to Save data :: [{fileInfo.FullName}]");
                    return false;
                }
            }
        }

        private bool LoadFromFile(out JwtTokenPayload tokenPayload)
        {
            lock (_fileOperationLock)
            {
                tokenPayload = null;
                try
                {
                    string content = Read();
                    if (!string.IsNullOrWhiteSpace(content))
                    {
                        tokenPayload = JsonConvert.DeserializeObject<JwtTokenPayload>(content);
                        // Any payload read from the file is marked valid, whatever its fields
                        // contain.
                        tokenPayload.HasVaildPayload = true;
                        return true;
                    }
                    else
                    {
                        LOG.Debug($"No token found at path ::" + TokenFileInfo?.FullName);
                    }
                }
                catch (Exception e)
                {
                    LOG.Debug($"Error in JwtSecurityTokenHelper::{nameof(LoadFromFile)}.Exception :: {e}");
                }
                finally
                {
                    // Any miss, including an exception or JSON that deserializes to null, yields a
                    // default payload, so the out value is never null; only the return value says
                    // whether it came from the file.
                    if (tokenPayload == null)
                    {
                        tokenPayload = new JwtTokenPayload();
                        LOG.Debug("Using default values of 'JwtTokenPayload'");
                    }
                    LOG.Info($"Jwt Payload :: {tokenPayload}");
                }

                return false;
            }
        }

        /// <summary>
        /// Returns true only when JwtTokenValidator accepts the text. The out payload is never
        /// null, falling back to a default instance.
        /// </summary>
        private bool ConvertFromJwtSecurityToken(string securityTokenContent, out JwtTokenPayload tokenPayload)
        {
            lock (_fileOperationLock)
            {
                tokenPayload = null;
                try
                {
                    var validator = new JwtTokenValidator(securityTokenContent);
                    var valid = validator.ValidateToken(out tokenPayload);

                    if (valid)
                    {
                        tokenPayload.HasVaildPayload = true;
                        return true;
                    }
                }
                catch (Exception e)
                {
                    LOG.Debug($"Error in JwtSecurityTokenHelper::{nameof(ConvertFromJwtSecurityToken)}.Exception :: {e}");
                }
                finally
                {
                    if (tokenPayload == null)
                    {
                        tokenPayload = new JwtTokenPayload();
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Read the single line from FileInfo specified
        /// </summary>
        /// <returns>the first line else string.Empty</returns>
        private string Read()
        {
            lock (_fileOperationLock)
            {
                try
                {
                    // Empty text is returned for a missing file, a blank first line or any
                    // exception, and callers treat it as "no stored token".
                    if (TokenFileInfo.Exists)
                    {
                        string content = Utils.FileSystemUtils.ReadLineWithPermission(TokenFileInfo);

                        if (!string.IsNullOrWhiteSpace(content))
                        {
                            return CryptoUtils.DecryptString(content);
                        }
                    }
                    else
                    {
                        LOG.Debug($"{TokenFileInfo} is not Exists");
                    }
                }
                catch (Exception e)
                {
                    LOG.Debug($"Error in JwtSecurityTokenHelper::{nameof(Read)}.Exception :: {e}");
                }

                return String.Empty;
            }
        }

        private FileInfo GetTechpulseTokenFileInfo()
        {
            lock (_fileOperationLock)
            {
                FileInfo fileInfo = null;
                try
                {
                    _tokenDirectoryInfo.Refresh();

                    if (_tokenDirectoryInfo.Exists)
                    {
                        Regex regex = new Regex(pattern: _fileNamePattern,
                            options: RegexOptions.CultureInvariant
                            | RegexOptions.IgnoreCase);

                        // Sorted FileInfo based on time OR pick the latest file
                        var allfiles = _tokenDirectoryInfo.GetFiles();
                        LOG.Info($"Total '{allfiles?.Count()}' files found in '{_tokenDirectoryInfo.FullName}'");
                        if (allfiles != null && allfiles.Count() > 0)
                        {
                            // Newest write first. With two matching files written at 09:00 and
                            // 11:00, the 11:00 file is chosen; non-matching files are skipped
                            // whatever their age.
                            var sortedFiles = allfiles.OrderByDescending(item => item.LastWriteTime);

                            foreach (var file in sortedFiles)
                            {
                                if (file != null && regex != null && regex.IsMatch(file.Name))
                                {
                                    fileInfo = file;
                                    break;
                                }
                            }
                        }
                    }
                    else { LOG.Debug("No directory found :: " + _tokenDirectoryInfo.FullName); }

                    // When nothing matches, a fresh path is generated but not created; the first
                    // successful Save creates it.
                    if (fileInfo == null || !fileInfo.Exists)
                    {
                        fileInfo = GetNewTechpulseTokenFileInfo();
                    }

                    LOG.Debug($"Token file :: " + fileInfo?.FullName);
                }
                catch (Exception e)
                {
                    LOG.Debug(e);
                }

                // Can be null if an exception is thrown before a path is chosen.
                return fileInfo;
            }
        }

        private FileInfo GetNewTechpulseTokenFileInfo()
        {
            // Each call makes a new GUID, so each call yields a different path.
            return new FileInfo($"{_tokenDirectoryInfo.FullName}\\TechpulseToken_{Guid.NewGuid()}.json");
        }

        private static void WaitOneMutex()
        {
            try
            {
                var mutex = CreateGlobalProcessMutex();
                if (mutex != null)
                {
                    // Waits up to 30 seconds for ownership.
                    mutex.WaitOne(TimeSpan.FromSeconds(30));
                    LOG.Debug("Mutex Acquired ...!!");
                }
                else
                {
                    LOG.Debug("No Mutex found to Acquired...!!");
                }
            }
            catch (Exception e) { LOG.Debug(e); }
        }

        private static void ReleaseMutex()
        {
            try
            {
                var mutex = CreateGlobalProcessMutex();
                if (mutex != null)
                {
                    mutex.ReleaseMutex();
                    LOG.Debug("Mutex released...!!");
                }
                else
                {
                    LOG.Debug("No Mutex found to released...!!");
                }
            }
            catch (Exception e) { LOG.Debug(e); }
        }

        private static Mutex CreateGlobalProcessMutex()
        {
            try
            {
                // If the mutex does not exist yet, it is created without initial ownership, and
                // every account (the world SID) gets full control so processes running under other
                // accounts can open and wait on it.
                if (!Mutex.TryOpenExisting(_fileMutexUniqueName, out Mutex mutex))
                {
                    mutex = new Mutex(false, _fileMutexUniqueName);
                    MutexAccessRule allowEveryoneRule = new MutexAccessRule(
                                         new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                                         MutexRights.FullControl, AccessControlType.Allow);
                    MutexSecurity mSec = new MutexSecurity();
                    mSec.AddAccessRule(allowEveryoneRule);
                    mutex.SetAccessControl(mSec);
                }

                return mutex;
            }
            catch (Exception e) { LOG.Debug(e); }

            // Null makes WaitOneMutex and ReleaseMutex log and continue without a lock.
            return null;
        }

        private void SetRefreshTokenTime(TimeSpan? addTimeSpan = null)
        {
            var now = DateTime.Now;
            // Default window is 15 minutes: a call at 10:00 stores 10:15.
            addTimeSpan = addTimeSpan ?? TimeSpan.FromMinutes(15);
            _cache["lastRefreshTime"] = now.Add(addTimeSpan.Value);
        }

        private DateTime GetRefreshTokenTime()
        {
            if (_cache.TryGetValue("lastRefreshTime", out var result))
            {
                return result;
            }
            else
            {
                // With no stored time the current time is returned, so the >= check in
                // RefreshJwtTokenPayload passes.
                return DateTime.Now;
            }
        }

        private bool RefreshOrRestoreSecurityToken()
        {
            lock (_fileOperationLock)
            {
                // The file is re-selected on every run, so a newer matching file written by
                // another process becomes the token file. Always returns true, with a default
                // payload when nothing loads.
                _tokenFileInfo = GetTechpulseTokenFileInfo();
                LoadFromFile(out var tokenPayload);
                _jwtSecurityToken = tokenPayload;
                SetRefreshTokenTime();
                return true;
            }
        }

        private static void MonitorUpdatedJwtSecurityFile()
        {
            lock (_fileOperationLock)
            {
                try
                {
                    if (Instance._refreshOrRestoreSecurityToken.IsValueCreated)
                    {
                        // A Lazy value already created is replaced with the one returned by its
                        // Refresh before Value is read.
                        Instance._refreshOrRestoreSecurityToken = Instance._refreshOrRestoreSecurityToken.Refresh();
                    }

                    var x = Instance._refreshOrRestoreSecurityToken.Value;

                    LOG.Debug($"Cached Data :: [{Instance._cachedJwtSecurityToken?.ToString() ?? "NULL"}]");
                    LOG.Debug($"Latest Data :: [{Instance._jwtSecurityToken?.ToString() ?? "NULL"}]");

                    // When the reloaded payload differs from the last one reported, the downloader
                    // is notified once and the payload is recorded, so identical reloads on later
                    // ticks send nothing.
                    var equals = Instance._jwtSecurityToken.Equals(Instance._cachedJwtSecurityToken);
                    LOG.Debug($"Cached Data & Latest Data entitlement are same..?? :: [{equals}]");

                    if (!equals)
                    {
                        LOG.Debug("Notifying Smart-Support Downloader to use latest Entitlement.");
                        SmartSupportConfigDownloader.Instance.Notify();

                        Instance._cachedJwtSecurityToken = Instance._jwtSecurityToken;
                    }
                }
                catch (Exception e) { LOG.Debug($"Error in MonitorJwtLastestFile :: {e}"); }
            }
        }

        #endregion Private
    }
}
