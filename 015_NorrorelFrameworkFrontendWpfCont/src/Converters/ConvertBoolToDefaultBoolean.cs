using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using DevExpress.Utils;

namespace Norrorel.Framework.Frontend.WpfControls.Converters
{
    /// <summary>
    /// Maps true/false to DefaultBoolean.True/False and null to Default.
    /// </summary>
    public class ConvertBoolToDefaultBoolean : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value that is not a bool, including null, maps to Default.
            return value switch
            {
                true => DefaultBoolean.True,
                false => DefaultBoolean.False,
                _ => DefaultBoolean.Default
            };
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Default or a value that is not a DefaultBoolean gives null, so the bound source
            // should be a nullable bool.
            return value is DefaultBoolean defaultBoolean && defaultBoolean != DefaultBoolean.Default
                ? defaultBoolean == DefaultBoolean.True
                : null;
        }
    }
}
