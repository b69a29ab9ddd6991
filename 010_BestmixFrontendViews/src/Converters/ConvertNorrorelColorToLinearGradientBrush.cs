namespace Bestmix.Frontend.Views.Converters;

using System;
using System.Globalization;
using System.Windows.Data;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.WpfControls.Helpers;

/// <summary>
/// Turns a NorrorelColor into a diagonal gradient brush from the colour to a lighter shade; None
/// or null gives no brush.
/// </summary>
public class ConvertNorrorelColorToLinearGradientBrush : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var color = value as NorrorelColor;
        return color?.ToSolidColorBrush() == null ? null : color.ToLinearGradientColorBrush();
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
