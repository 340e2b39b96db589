/*
 * Reads a key from the first storage, in array order, that holds it, and writes only to the last
 * storage.
 */
using Torritix.Obviria.Configuration.Storage;
using System;

namespace Torritix.Obviria.Configuration.Selector
{
	public sealed class FirstReadLastWriteSelector : ConfigSelector
	{
		public FirstReadLastWriteSelector(params ConfigStorage[] configStorageArray) : base(configStorageArray) { }

		internal sealed override ConfigValue<T> Get<T>(string fullKey, Func<T> getDefaultValue)
		{
			foreach (var configStorage in ConfigStorageArray)
			{
				// A hit is marked IsDefault false; the default factory is called only when no
				// storage has the key, and its value is marked true. With an empty storage array,
				// Get always falls back to the default.
				if (configStorage.TryGetValue(fullKey, out T value))
				{
					return new ConfigValue<T>(value, false);
				}
			}

			return new ConfigValue<T>(getDefaultValue(), true);
		}

		internal sealed override void Set<T>(string fullKey, ConfigValue<T> value)
		{
			// With an empty storage array this index is -1 and Set throws
			// IndexOutOfRangeException.
			ConfigStorageArray[ConfigStorageArray.Length - 1].Set(fullKey, value);
		}
	}
}
