// Rebuilt helpers of the missing Torritix.Obviria.FrameworkCore assembly: only the members this part calls.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Torritix.Obviria.FrameworkCore
{
	public static class EnumerableExtension
	{
		public static void Execute<T>(this IEnumerable<T> source, Action<T> action)
		{
			foreach (var item in source)
				action(item);
		}
	}

	public static class TypeExtension
	{
		/// <summary>
		/// The nearest declaring type first, the outermost last.
		/// </summary>
		public static IEnumerable<Type> DeclaringTypes(this Type type)
		{
			for (var declaringType = type.DeclaringType; declaringType != null; declaringType = declaringType.DeclaringType)
				yield return declaringType;
		}
	}

	/// <summary>
	/// Convert.ChangeType in the invariant culture that also takes null, enums (by name),
	/// Nullable&lt;T&gt;, DateTime (round-trip kind) and TimeSpan.
	/// </summary>
	public static class ConvertEx
	{
		public static object ChangeType(object value, Type conversionType)
		{
			if (value == null)
				return null;
			conversionType = Nullable.GetUnderlyingType(conversionType) ?? conversionType;
			if (conversionType.IsInstanceOfType(value))
				return value;
			if (conversionType.IsEnum)
				return (value is string name) ? Enum.Parse(conversionType, name) : Enum.ToObject(conversionType, value);
			if (value is string text)
			{
				if (conversionType == typeof(DateTime))
					return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
				if (conversionType == typeof(TimeSpan))
					return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
			}
			return Convert.ChangeType(value, conversionType, CultureInfo.InvariantCulture);
		}
	}

	/// <summary>
	/// Maps each key to its position in the array given; an unknown key maps to -1.
	/// </summary>
	public sealed class CaseMap<T>
	{
		private readonly Dictionary<T, int> _Map = new Dictionary<T, int>();

		public CaseMap(T[] cases)
		{
			for (var index = 0; index < cases.Length; index++)
				_Map.Add(cases[index], index);
		}

		public int this[T key] { get { return _Map.TryGetValue(key, out var index) ? index : -1; } }
	}
}

namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
	public static class System_Collections_Generic_IDictionary
	{
		/// <summary>
		/// The stored value is cast to T.
		/// </summary>
		public static bool TryGetValue<TKey, TValue, T>(this IDictionary<TKey, TValue> dictionary, TKey key, out T value)
		{
			if (dictionary.TryGetValue(key, out var storedValue))
			{
				value = (T)(object)storedValue;
				return true;
			}
			value = default(T);
			return false;
		}
	}
}

namespace Torritix.Obviria.FrameworkCore.Runtime.InteropServices
{
	// Named by a using directive of XmlFileStorage; nothing of it is called.
}
