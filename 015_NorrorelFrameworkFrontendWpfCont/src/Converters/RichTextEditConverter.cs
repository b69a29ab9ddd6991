using System;
using System.Globalization;
using System.Windows.Data;
using Norrorel.Framework.Utilities;

namespace Norrorel.Framework.Frontend.WpfControls.Converters
{
    /// <summary>
    /// Converts rich text between its stored format and the editor's format in both directions.
    /// </summary>
    public class RichTextEditConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is string text && !string.IsNullOrEmpty(text) ? RichTextParser.ToFormatIdentifier(text) : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is string text ? RichTextParser.ToCustomRichTextFormat(text, "~") : value;
        }
    }
}
