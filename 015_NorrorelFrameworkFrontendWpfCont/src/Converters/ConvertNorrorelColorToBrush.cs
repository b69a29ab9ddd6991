using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.WpfControls.Helpers;

namespace Norrorel.Framework.Frontend.WpfControls.Converters
{
    /// <summary>
    /// Turns a NorrorelColor into a solid brush; None or null gives no brush.
    /// </summary>
    public class ConvertNorrorelColorToBrush : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as NorrorelColor)?.ToSolidColorBrush();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
