// Rebuilt helper of the missing Torritix.Obviria.FrameworkCore assembly: only the members this part calls.
using System.Reflection;

namespace Torritix.Obviria.FrameworkCore.Reflection
{
	/// <summary>
	/// Gets and sets one static property through reflection.
	/// </summary>
	public abstract class StaticPropertyAccessor<T>
	{
		public PropertyInfo PropertyInfo { get; }
		public bool CanWrite { get { return PropertyInfo.CanWrite; } }

		protected StaticPropertyAccessor(PropertyInfo propertyInfo)
		{
			PropertyInfo = propertyInfo;
		}

		public T GetValue()
		{
			return (T)PropertyInfo.GetValue(null);
		}

		protected virtual void SetValue(T value)
		{
			PropertyInfo.SetValue(null, value);
		}
	}
}
