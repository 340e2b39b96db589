using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.MonitorsV2
{
    /// <summary>
    /// A file that keeps the items (data classes) of one monitor as a JSON array. Appended items go
    /// to the end; when the file would grow past maxFileSize bytes the oldest items are dropped.
    /// </summary>
    public class SerializedCache
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(SerializedCache));
        private static readonly ConcurrentDictionary<string, object> _fileLocks = new ConcurrentDictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The files this process has made writable, by full name.
        /// </summary>
        public static readonly Dictionary<string, FileInfo> _tempFiles = new Dictionary<string, FileInfo>(StringComparer.OrdinalIgnoreCase);

        protected readonly FileInfo _file;
        protected readonly Type _itemType;
        protected readonly string _identifier;
        protected readonly int _maxFileSize;

        protected SerializedCache(string path, Type itemType, string identifier, int maxFileSize)
        {
            _file = new FileInfo(path);
            _itemType = itemType;
            _identifier = identifier;
            _maxFileSize = maxFileSize;
        }

        /// <summary>
        /// Makes sure the file can be written (it is not read-only) and records it.
        /// </summary>
        protected virtual void MakeFileWritable()
        {
            _file.Refresh();
            if (_file.Exists && _file.IsReadOnly)
                _file.IsReadOnly = false;
            lock (_tempFiles)
            {
                _tempFiles[_file.FullName] = _file;
            }
        }

        public void AppendToFile(IEnumerable items)
        {
            lock (_fileLocks.GetOrAdd(_file.FullName, _ => new object()))
            {
                _file.Directory?.Create();
                MakeFileWritable();
                JArray array = ReadArray();
                foreach (object item in items ?? Enumerable.Empty<object>())
                {
                    if (item != null)
                        array.Add(JToken.FromObject(item));
                }

                string text = array.ToString(Formatting.None);
                while (array.Count > 1 && Encoding.UTF8.GetByteCount(text) > _maxFileSize)
                {
                    array.RemoveAt(0);
                    text = array.ToString(Formatting.None);
                }

                File.WriteAllText(_file.FullName, text, new UTF8Encoding(false));
                _file.Refresh();
                LOG.Debug($"[{_identifier}] {array.Count} item(s) in '{_file.FullName}'.");
            }
        }

        private JArray ReadArray()
        {
            try
            {
                _file.Refresh();
                if (_file.Exists)
                    return JArray.Parse(File.ReadAllText(_file.FullName, Encoding.UTF8));
            }
            catch (Exception ex)
            {
                LOG.Warn($"[{_identifier}] '{_file.FullName}' could not be read, it starts anew :: {ex.Message}");
            }
            return new JArray();
        }
    }
}
