/*
 * Keeps configuration values in a process-local dictionary keyed by full key and accepts every
 * type. Each get, set and remove locks the dictionary, so calls from several threads run one at a
 * time.
 */
using System.Collections.Generic;
using Torritix.Obviria.FrameworkCore;

namespace Torritix.Obviria.Configuration.Storage
{
    public sealed class InMemoryStorage : ConfigStorage
    {
        protected override bool CanStore<T>()
        {
            return true;
        }

        protected override bool DoTryGetValue<T>(string fullKey, out T value)
        {
            lock (_Map)
                return FrameworkCore.ObjectExtension.System_Collections_Generic_IDictionary.TryGetValue<string, object, T>(_Map, fullKey, out value);
        }

        protected override void DoSet<T>(string fullKey, T value)
        {
            lock (_Map)
                _Map [fullKey] = value;
        }

        protected override void DoRemove(string fullKey)
        {
            lock (_Map)
                _Map.Remove(fullKey);
        }

        /// <summary>
        /// Values are held boxed as object.
        /// </summary>
        private readonly Dictionary <string, object> _Map = new Dictionary <string, object>();
    }
}
