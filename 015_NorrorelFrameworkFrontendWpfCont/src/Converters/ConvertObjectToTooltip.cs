/*
 * Produces tooltip content by handing the bound value to a mapping function supplied at
 * construction. ConvertBack throws, so the binding is one-way.
 */
using System;
using System.Windows.Data;
namespace Norrorel.Framework.Frontend.WpfControls.Converters
{
    public class ConvertObjectToTooltip : IValueConverter
    {
        private readonly Func<object, string> _tooltipMapper;

        public ConvertObjectToTooltip(Func<object, string> tooltipMapper)
        {
            _tooltipMapper = tooltipMapper;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value, including null, goes to the mapper unchanged. Whatever the mapper returns
            // or throws reaches the binding as is.
            return _tooltipMapper(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
