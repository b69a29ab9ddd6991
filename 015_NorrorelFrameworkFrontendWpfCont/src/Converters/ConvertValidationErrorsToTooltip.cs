/*
 * Flattens a dictionary of validation error tokens into one tooltip string: each token in every
 * list is translated, duplicate texts are dropped, and the rest are joined with line breaks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;
using Norrorel.Framework.NorrorelEnums;

namespace Norrorel.Framework.Frontend.WpfControls.Converters
{
    public class ConvertValidationErrorsToTooltip : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                // Null input yields no tooltip.
                return null;
            }

            var tooltipContents =
                (value as Dictionary<string, List<NorrorelTranslateToken>>).Values.SelectMany(x => x.Select(t => t.TokenTranslatedValue)).Distinct();

            return string.Join("\n", tooltipContents);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
