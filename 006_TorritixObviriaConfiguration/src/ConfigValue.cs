/*
 * Wraps a configuration value with a three-state origin flag: true for a default, false for a
 * value read from storage or import, and null for a value assigned from a plain T. Equality and
 * hashing look only at the value, so two instances that differ only in origin are equal.
 */
namespace Torritix.Obviria.Configuration
{
	[System.Diagnostics.DebuggerDisplay("{_Value}:({(_IsDefault != true) ? ValueGist.Custom : ValueGist.Default})")]
	public struct ConfigValue<T> : IConfigValue
	{
		private readonly T _Value;
		private readonly bool? _IsDefault;

		object IConfigValue.Value { get { return _Value; } }
		bool? IConfigValue.IsDefault { get { return _IsDefault; } }

		internal ConfigValue(T value, bool? isDefault)
		{
			_Value = value;
			_IsDefault = isDefault;
		}

		public override int GetHashCode()
		{
			var value = _Value;
			return (value == null) ? 0 : value.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			return (obj is ConfigValue<T>) ? System.Object.Equals(_Value, ((ConfigValue<T>)obj)._Value) : false;
		}

		public override string ToString()
		{
			var value = _Value;
			// Returns an empty string when the value is null.
			return (value == null) ? string.Empty : value.ToString();
		}

		public static implicit operator T(ConfigValue<T> configValue)
		{
			return configValue._Value;
		}

		public static implicit operator ConfigValue<T>(T value)
		{
			// Implicit conversion leaves the origin unknown (null), which ExportTree still treats
			// as non-default.
			return new ConfigValue<T>(value, null);
		}

		public static readonly ConfigValue<T> Default = new ConfigValue<T>(default(T), true);
	}
}
