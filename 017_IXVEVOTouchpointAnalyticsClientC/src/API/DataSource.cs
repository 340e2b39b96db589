using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Properties;
using log4net;
using Newtonsoft.Json;

namespace IXVEVO.TouchpointAnalyticsClient.API
{
    /// <summary>
    /// The data classes a provider has collected, oldest first: the JSON files (each an array of
    /// data classes) in the provider's folder under ProviderDataFolderPath, e.g.
    /// ProviderData\Battery\*.json. With allFiles false only the newest file is read; the filter
    /// (null: none) keeps the data classes it returns true for.
    /// </summary>
    public class DataSource<TProvider, TDataClass> : IEnumerable<TDataClass>
        where TProvider : Provider, new()
        where TDataClass : DataClass
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(DataSource<TProvider, TDataClass>));

        private readonly List<TDataClass> _dataClasses = new List<TDataClass>();

        public DataSource(bool allFiles, Func<TDataClass, bool> filter)
        {
            var folder = new DirectoryInfo(Path.Combine(TouchpointAnalyticsClientConstants.ProviderDataFolderPath, new TProvider().Name));
            if (!folder.Exists)
                return;

            var files = folder.GetFiles("*.json").OrderBy(f => f.LastWriteTimeUtc).ToList();
            foreach (var file in allFiles ? files : files.Skip(Math.Max(0, files.Count - 1)))
            {
                try
                {
                    var read = JsonConvert.DeserializeObject<List<TDataClass>>(File.ReadAllText(file.FullName)) ?? new List<TDataClass>();
                    _dataClasses.AddRange(read.Where(d => d != null && (filter == null || filter(d))));
                }
                catch (Exception ex)
                {
                    LOG.Warn($"Unable to read data file {file.FullName} :: {ex.Message}");
                }
            }
            _dataClasses.Sort((a, b) => a.DateTime.CompareTo(b.DateTime));
        }

        public int Count => _dataClasses.Count;

        public TDataClass this[int index] => _dataClasses[index];

        public IEnumerator<TDataClass> GetEnumerator() => _dataClasses.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
