using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Http
{
    /// <summary>
    /// Keeps a most-recently-used list in an XML file.
    /// </summary>
    public sealed class MRUXmlFileStore<T>
    {
        private static readonly log4net.ILog LOG = log4net.LogManager.GetLogger(typeof(MRUXmlFileStore<T>));
        private readonly string _path;

        public MRUXmlFileStore(string path)
        {
            _path = path;
        }

        /// <summary>
        /// The stored list, most recent first; empty when there is none or it can't be read.
        /// </summary>
        public List<T> Load()
        {
            try
            {
                if (File.Exists(_path))
                {
                    using (var stream = File.OpenRead(_path))
                    {
                        return (List<T>)new XmlSerializer(typeof(List<T>)).Deserialize(stream);
                    }
                }
            }
            catch (Exception ex)
            {
                LOG.Debug($"Unable to read MRU '{_path}' :: {ex.Message}");
            }
            return new List<T>();
        }

        public void Save(List<T> items)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_path));
                using (var stream = File.Create(_path))
                {
                    new XmlSerializer(typeof(List<T>)).Serialize(stream, items);
                }
            }
            catch (Exception ex)
            {
                LOG.Debug($"Unable to save MRU '{_path}' :: {ex.Message}");
            }
        }
    }

    /// <summary>
    /// Tries the candidates most-recently-successful first; the first one the action accepts is
    /// moved to the front of the stored list.
    /// </summary>
    public sealed class MRUAction<T>
    {
        public delegate bool MRUActionDelegate(T item);

        private readonly List<T> _candidates;
        private readonly IEqualityComparer<T> _comparer;
        private readonly MRUXmlFileStore<T> _store;

        public MRUAction(IEnumerable<T> candidates, IEqualityComparer<T> comparer, MRUXmlFileStore<T> store)
        {
            _candidates = (candidates ?? Enumerable.Empty<T>()).ToList();
            _comparer = comparer ?? EqualityComparer<T>.Default;
            _store = store;
        }

        /// <summary>
        /// Runs the action on each candidate in MRU order and yields it; stops after the first
        /// success.
        /// </summary>
        public IEnumerable<T> TryNextAction(MRUActionDelegate action)
        {
            List<T> recent = _store?.Load() ?? new List<T>();
            IEnumerable<T> ordered = recent.Where(item => _candidates.Contains(item, _comparer))
                .Concat(_candidates.Where(item => !recent.Contains(item, _comparer)))
                .ToList();

            foreach (T candidate in ordered)
            {
                bool succeeded = action(candidate);
                yield return candidate;
                if (succeeded)
                {
                    recent.RemoveAll(item => _comparer.Equals(item, candidate));
                    recent.Insert(0, candidate);
                    _store?.Save(recent);
                    yield break;
                }
            }
        }
    }
}
