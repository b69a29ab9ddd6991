/*
 * Converts multi-language rich text between its stored form and the form an editor binds to.
 * Convert rewrites only the Text property with ToFormatIdentifier, while ConvertBack rewrites each
 * locale value with ToCustomRichTextFormat and "~". Both methods change the object returned by
 * Clone, not the bound value.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Blobs.Common;
using Norrorel.Framework.Utilities;

namespace Norrorel.Framework.Frontend.WpfControls.Converters
{
    public class RichMultiLanguageTextEditConverter : MarkupExtension, IValueConverter
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null, other types and empty Text pass through untouched.
            if (value is MultiLanguageText multiLanguageText && !string.IsNullOrEmpty(multiLanguageText.Text))
            {
                var result = RichTextParser.ToFormatIdentifier(multiLanguageText.Text);
                var newValue = multiLanguageText.Clone();
                newValue.Text = result;
                return newValue;
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is MultiLanguageText mlt)
            {
                var newValue = mlt.Clone();
                // On the way back every locale entry is rewritten, not just Text.
                foreach (LocaleValue localeValue in newValue)
                {
                    localeValue.Text = RichTextParser.ToCustomRichTextFormat(localeValue.Text, "~");
                }

                return newValue;
            }

            return value;
        }
    }
}
