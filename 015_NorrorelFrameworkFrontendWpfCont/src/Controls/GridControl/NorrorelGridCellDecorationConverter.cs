/*
 * A one-way multi-binding converter. It takes the row object in values[0] and the cell value in
 * values[1], and returns the decorator's decoration for them. It returns null when there is no row
 * or no decorator. ConvertBack always throws, since a decoration cannot be turned back into a row.
 */
using Norrorel.Framework.Frontend.Classes.Grid;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.GridControl
{
    public class NorrorelGridCellDecorationConverter : IMultiValueConverter
    {
        private readonly INorrorelGridCellDecorator _decorator;

        public NorrorelGridCellDecorationConverter(INorrorelGridCellDecorator decorator)
        {
            _decorator = decorator;
        }

        public object? Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Assumes the binding supplies at least two values in this order.
            object? row = values[0];
            object? cellValue = values[1];

            if (row == null)
            {
                return null;
            }

            return _decorator?.Decorator.Invoke(new RowCellValue(row, cellValue));
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
