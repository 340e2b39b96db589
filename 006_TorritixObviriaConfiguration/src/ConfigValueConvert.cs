/*
 * Converts between plain values and boxed ConfigValue<T> without knowing T at compile time. For
 * each value type, FromSimple compiles once a lambda that calls the internal constructor with
 * IsDefault null, and reuses it from a cache. ToSimple unwraps any IConfigValue.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace Torritix.Obviria.Configuration
{
	public static class ConfigValueConvert
	{
		static readonly Dictionary<Type, Func<object, object>> _TypeToCreateMap = new Dictionary<Type, Func<object, object>>();

		public static object FromSimple(object value)
		{
			// The runtime type decides T, and null has no type to build from.
			if (value == null)
			{
				throw new ArgumentNullException(nameof(value));
			}

			return FromSimple(value.GetType(), value);
		}

		public static object FromSimple(Type valueType, object value)
		{
			if (!_TypeToCreateMap.TryGetValue(valueType, out var fromFunc))
			{
				var generic = typeof(ConfigValue<>).MakeGenericType(valueType);

				// Example: valueType int finds the constructor ConfigValue<int>(int, bool?), and
				// FromSimple(5) returns a boxed ConfigValue<int> holding 5 with IsDefault null.
				var constructor = generic.GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { valueType, typeof(bool?) }, null);

				var parameter = Expression.Parameter(typeof(object), "Value");

				_TypeToCreateMap.Add(valueType,
					fromFunc = Expression.Lambda<Func<object, object>>(
						Expression.Convert(
							Expression.New(
								constructor,
								Expression.Convert(parameter, valueType),
								Expression.Constant(null, typeof(bool?))
							),
							typeof(object)
						),
						parameter
					).Compile()
				);
			}

			return fromFunc(value);
		}

		public static object ToSimple(object configValue)
		{
			if (configValue is IConfigValue cfg)
			{
				return cfg.Value;
			}
			else
			{
				throw new ArgumentException("Value expected to be of ConfigValue<T> type", nameof(configValue));
			}
		}
	}
}
