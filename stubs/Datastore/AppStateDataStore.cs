// Stand-in for the native "datastore" library: the app-state key/value store (one SQLite table).
using System;
using System.IO;

namespace datastore
{
    public class AppStateDataStore : IDisposable
    {
        /// <summary>Each call opens and closes the file, so there is nothing to release.</summary>
        public void Dispose() { }

        private readonly SqliteFile file;

        private AppStateDataStore(string path)
        {
            file = new SqliteFile(path, "CREATE TABLE IF NOT EXISTS AppState (Key TEXT PRIMARY KEY, Value TEXT NOT NULL)");
        }

        /// <summary>Opens (or creates) appstate.db under the configured root folder.</summary>
        public static AppStateDataStore create() =>
            DataStoreSettings.AppStatePath == null ? null : create(Path.Combine(DataStoreSettings.AppStatePath, "appstate.db"));

        public static AppStateDataStore create(string path) => new AppStateDataStore(path);

        public bool insert(string key, string value) =>
            file.Execute("INSERT OR REPLACE INTO AppState (Key, Value) VALUES (@p0, @p1)", key, value) > 0;

        public bool remove(string key) => file.Execute("DELETE FROM AppState WHERE Key = @p0", key) > 0;

        public bool contains(string key) =>
            file.Query(r => r.GetInt64(0), "SELECT COUNT(*) FROM AppState WHERE Key = @p0", key)[0] > 0;

        /// <summary>The stored value, or an empty string when the key is absent.</summary>
        public string data(string key)
        {
            var rows = file.Query(r => r.GetString(0), "SELECT Value FROM AppState WHERE Key = @p0", key);
            return rows.Count == 0 ? "" : rows[0];
        }
    }
}
