/*
 * Defines how configuration values are stored. Callers use TryGetValue and Set, which pass on to
 * the abstract Do* hooks. Set first checks CanStore, then either writes the value or, when the
 * value is marked default, removes what is stored.
 */
using System.Collections.Concurrent;


namespace Torritix.Obviria.Configuration.Storage
{
    public abstract class ConfigStorage
    {
        abstract protected bool CanStore<T>();
        abstract protected bool DoTryGetValue<T>(string fullKey, out T value);
        abstract protected void DoRemove(string fullKey);
        abstract protected void DoSet<T>(string fullKey, T value);

        internal ConfigStorage() { } //Only packaged definitions can be created!

        internal bool TryGetValue<T>(string fullKey, out T value)
        {
            return DoTryGetValue(fullKey, out value);
        }

        internal void Set<T>(string fullKey, ConfigValue<T> value)
        {
            // A type the backend cannot hold is rejected with ArgumentException before anything is
            // written or removed.
            if (CanStore<T>())
            {
                if (((IConfigValue)value).IsDefault != true)
                {
                    DoSet(fullKey, (T)value);
                }
                else //Removes the persisted value if the Config Value is default in first place
                {
                    this.DoRemove(fullKey);
                }
            }
            else
            {
                throw new System.ArgumentException($"Unable to store '{typeof(T).FullName}' type in the '{GetType().Name}'");
            }
        }
    }
}
