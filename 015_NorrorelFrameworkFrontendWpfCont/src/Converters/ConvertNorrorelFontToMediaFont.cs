using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using Norrorel.Framework.NorrorelEnums;

namespace Norrorel.Framework.Frontend.WpfControls.Converters;

public class ConvertNorrorelFontToMediaFont : MarkupExtension, IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var norrorelFont = value as NorrorelFont;
        // Returns null both when value is null and when the font has no name.
        if (norrorelFont?.FontName == null)
        {
            return null;
        }

        return new System.Windows.Media.FontFamily(norrorelFont?.FontName);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // A value that is not a FontFamily yields a NorrorelFont with a null name, which Convert
        // maps back to null.
        return new NorrorelFont((value as FontFamily)?.Source);
    }

    public override object ProvideValue(IServiceProvider serviceProvider) => this;
}
