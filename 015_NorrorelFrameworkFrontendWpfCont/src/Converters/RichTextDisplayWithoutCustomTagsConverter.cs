/*
 * One-way converter that passes bound rich text through RichTextParser to strip its custom format
 * tags before display.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Norrorel.Framework.Utilities;

namespace Norrorel.Framework.Frontend.WpfControls.Converters
{
    /// <summary>
    /// Shows rich text without its custom format tags; for display only.
    /// </summary>
    public class RichTextDisplayWithoutCustomTagsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null, empty strings and non-string values come back unchanged, so the parser only
            // ever sees non-empty text; for example, an int 5 stays 5.
            return value is string text && !string.IsNullOrEmpty(text) ? RichTextParser.WithoutCustomFormatTags(text) : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
