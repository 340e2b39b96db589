/*
 * Lets a converter be used directly in XAML markup by returning itself as the value.
 */
using System;
using System.Windows.Markup;

namespace SurfaceDTX.Utility
{
    public class ConverterBase<T> : MarkupExtension where T : ConverterBase<T>
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
