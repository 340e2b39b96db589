/*
 * Holds one imported property: either a single value set by SetValue, or a list built by repeated
 * AddValue calls, which Value returns as a new object array. IsValid becomes true once any value
 * is set, even null.
 */
using System.Collections.Generic;

namespace Torritix.Obviria.Configuration.Transform
{
	sealed class PropertyItem : ImportItem
	{
		private readonly string _Name;
		private bool _IsValueSet;
		private object _Value;

		public string Name { get { return _Name; } }
		public object Value { get { return (_Value is List<object> list) ? list.ToArray() : _Value; } }
		public override bool IsValid { get { return _IsValueSet; } }

		public PropertyItem(string name)
		{
			_Name = name;
		}

		public void SetValue(object value)
		{
			_Value = value;
			_IsValueSet = true;
		}

		public void AddValue(object value)
		{
			// Starting a list replaces any single value set earlier, and a later SetValue replaces
			// the list in turn.
			if(!(_Value is List<object> list))
			{
				_Value = list = new List<object>();
			}

			list.Add(value);
			_IsValueSet = true;
		}
	}
}
