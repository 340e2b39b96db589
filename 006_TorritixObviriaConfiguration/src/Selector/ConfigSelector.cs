/*
 * Base for policies that decide which of several ConfigStorage instances serves a keyed read or
 * write; ConfigHandler passes full keys to Get and Set.
 */
using Torritix.Obviria.Configuration.Storage;
using System;

namespace Torritix.Obviria.Configuration.Selector
{
	public abstract class ConfigSelector
	{
		internal abstract ConfigValue<T> Get<T>(string fullKey, Func<T> getDefaultValue);
		internal abstract void Set<T>(string fullKey, ConfigValue<T> value);

		public ConfigStorage[] ConfigStorageArray { get; }

		internal ConfigSelector(params ConfigStorage[] configStorageArray)
		{
			ConfigStorageArray = configStorageArray;
		}
	}
}
