/*
 * Converts a NorrorelColor to a WPF Color by copying its alpha, red, green and blue bytes, and
 * converts back by parsing the Color's text form. ProvideValue returns the instance itself, so
 * XAML can use the converter inline as a markup extension.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Markup;
using Norrorel.Framework.NorrorelEnums;

namespace Norrorel.Framework.Frontend.WpfControls.Converters;

public class ConvertNorrorelColorToMediaColor : MarkupExtension, IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Null or a value that is not a NorrorelColor becomes Transparent.
        var norrorelColor = (value as NorrorelColor) ?? NorrorelColor.Transparent;
        return Color.FromArgb(norrorelColor.ArgbColor.Alpha, norrorelColor.ArgbColor.Red, norrorelColor.ArgbColor.Green, norrorelColor.ArgbColor.Blue);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Color.ToString gives the #AARRGGBB hex form; a value that is not a Color throws on the
        // cast.
        return NorrorelColor.FromHexValueOrName(((Color)value).ToString());
    }

    public override object ProvideValue(IServiceProvider serviceProvider) => this;
}
