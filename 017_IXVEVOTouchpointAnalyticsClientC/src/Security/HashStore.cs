using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using IXVEVO.TouchpointAnalyticsClient.Commons.Properties;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using Newtonsoft.Json;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Security
{
    /// <summary>
    /// Tamper check of the files the client writes: the SHA-256 of each file as last written by
    /// the client, kept encrypted (CryptoUtils) in Security\hashstore.dat of the data folder. A file
    /// whose content no longer hashes to the stored value has been changed by someone else.
    /// </summary>
    public sealed class HashStore
    {
        public enum HashMatchingResult
        {
            Matches,
            DoesNotMatch,
            NotFound
        }

        private static readonly log4net.ILog LOG = log4net.LogManager.GetLogger(typeof(HashStore));
        private static readonly Lazy<HashStore> _instance = new Lazy<HashStore>(() => new HashStore());
        private readonly object _lock = new object();

        private HashStore()
        {
        }

        public static HashStore Instance => _instance.Value;

        private static string StorePath => Path.Combine(TouchpointAnalyticsClientConstants.CommonDataFolderPath, "Security", "hashstore.dat");

        public HashMatchingResult Validate(string path)
        {
            lock (_lock)
            {
                if (!File.Exists(path) || !Load().TryGetValue(Key(path), out string stored))
                    return HashMatchingResult.NotFound;
                return string.Equals(stored, ComputeHash(path), StringComparison.Ordinal)
                    ? HashMatchingResult.Matches
                    : HashMatchingResult.DoesNotMatch;
            }
        }

        /// <summary>
        /// Records the file's current hash. Inside a FileVersioning transaction the store is
        /// written at Commit.
        /// </summary>
        public void UpdateHash(string path)
        {
            lock (_lock)
            {
                Dictionary<string, string> hashes = Load();
                hashes[Key(path)] = ComputeHash(path);
                if (FileVersioning.Instance.IsActive)
                    FileVersioning.Instance.Enlist(() => Save(hashes));
                else
                    Save(hashes);
            }
        }

        private static string Key(string path) => Path.GetFullPath(path).ToLowerInvariant();

        private static string ComputeHash(string path)
        {
            using (SHA256 sha = SHA256.Create())
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                return Convert.ToBase64String(sha.ComputeHash(stream));
            }
        }

        private Dictionary<string, string> Load()
        {
            try
            {
                if (File.Exists(StorePath))
                {
                    string json = CryptoUtils.DecryptString(File.ReadAllText(StorePath));
                    if (!string.IsNullOrEmpty(json))
                        return JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
                }
            }
            catch (Exception ex)
            {
                LOG.Warn($"Unable to read the hash store :: {ex.Message}");
            }
            return new Dictionary<string, string>();
        }

        private void Save(Dictionary<string, string> hashes)
        {
            lock (_lock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(StorePath));
                File.WriteAllText(StorePath, CryptoUtils.EncryptString(JsonConvert.SerializeObject(hashes)));
            }
        }
    }

    /// <summary>
    /// Groups the writes of the hash store: between BeginTransaction and Commit they are held and
    /// then done together.
    /// </summary>
    public sealed class FileVersioning
    {
        private static readonly Lazy<FileVersioning> _instance = new Lazy<FileVersioning>(() => new FileVersioning());
        private readonly object _lock = new object();
        private readonly List<Action> _pending = new List<Action>();

        private FileVersioning()
        {
        }

        public static FileVersioning Instance => _instance.Value;

        public bool IsActive { get; private set; }

        public void BeginTransaction()
        {
            lock (_lock)
            {
                IsActive = true;
            }
        }

        /// <summary>
        /// Runs the held writes and ends the transaction.
        /// </summary>
        public void Commit()
        {
            lock (_lock)
            {
                try
                {
                    foreach (Action write in _pending)
                        write();
                }
                finally
                {
                    _pending.Clear();
                    IsActive = false;
                }
            }
        }

        internal void Enlist(Action write)
        {
            lock (_lock)
            {
                _pending.Add(write);
            }
        }
    }
}
