/*
 * Adapts one static ConfigValue<T> property of a container class to the untyped IConfigProperty
 * interface that ConfigHandler uses for reset, export and import. Imported values are converted to
 * T, element by element for array types, and are stored with IsDefault false.
 */
using System;
using System.Reflection;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.Reflection;

namespace Torritix.Obviria.Configuration
{
	internal sealed class ConfigProperty<T> : StaticPropertyAccessor<ConfigValue<T>>, IConfigProperty
	{
		public string Name { get { return PropertyInfo.Name; } }

		public ConfigProperty(PropertyInfo propertyInfo) : base(propertyInfo) { }

		void IConfigProperty.Reset()
		{
			SetValue(ConfigValue<T>.Default);
		}

		Type IConfigProperty.GetPropertyType()
		{
			return typeof(T);
		}

		IConfigValue IConfigProperty.GetValue()
		{
			return (IConfigValue)GetValue();
		}

		void IConfigProperty.SetValue(object value)
		{
			if (value != null)
			{
				var expectingType = typeof(T);
				var actualType = value.GetType();

				// Example: the importer value object[] {"1", "2"} for an int[] property becomes a
				// new array of length 2, with each element passed through ConvertEx.ChangeType
				// with int.
				if (expectingType.IsArray && expectingType.HasElementType)
				{
					var elementType = expectingType.GetElementType();

					if (actualType.IsArray)
					{
						var valueArray = (Array) value;

						var valueCount = valueArray.Length;
						var resultArray = Array.CreateInstance(elementType, valueCount);

						var index = 0;
						foreach (var valueItem in valueArray)
						{
							resultArray.SetValue((object)ConvertEx.ChangeType(valueItem, elementType), index++);
						}

						SetValue(new ConfigValue<T>((T)(object)resultArray, false));
					}
					else
					{
						throw new ArgumentException(string.Format("Value for the property of '{0}' type is expected to be an array", expectingType.FullName));
					}
				}
				else
				{
					// Scalar and array shapes must match; an array given for a non-array property
					// is rejected, not converted.
					if (actualType.IsArray)
					{
						throw new ArgumentException(string.Format("Value for the property of '{0}' type is expected to be a non-array", expectingType.FullName));
					}
					else
					{
						SetValue(new ConfigValue<T>((T)(object)ConvertEx.ChangeType(value, expectingType), false));
					}
				}
			}
			else
			{
				SetValue(new ConfigValue<T>((T)(object)null, false));
			}
		}

		/// <summary>
		/// Writes to a property without a setter are dropped silently, so reset and import pass
		/// over read-only properties.
		/// </summary>
		protected override void SetValue(ConfigValue<T> objValue)
		{
			if (CanWrite)
			{
				base.SetValue(objValue);
			}
		}
	}
}
