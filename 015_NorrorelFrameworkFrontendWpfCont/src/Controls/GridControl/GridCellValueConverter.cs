/*
 * Wraps a per-field delegate so it can act as a WPF binding converter for grid cells. Display
 * values go through the delegate, and ConvertBack hands edited values back untouched.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.GridControl
{
    public class GridCellValueConverter : IValueConverter
    {
        private readonly Func<object, object?>? _fieldGridCellValueConverter;

        public GridCellValueConverter(Func<object, object?> fieldGridCellValueConverter)
        {
            _fieldGridCellValueConverter = fieldGridCellValueConverter;
        }

        public object? Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The field is nullable even though the constructor parameter is not. With a null
            // delegate, a value such as 5 is returned as 5.
            if (_fieldGridCellValueConverter == null) return value;
            return _fieldGridCellValueConverter.Invoke(value);
        }

        public object? ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Written-back values skip the delegate entirely, so a delegate that reformats for
            // display has no reverse step here.
            return value;
        }
    }
}
