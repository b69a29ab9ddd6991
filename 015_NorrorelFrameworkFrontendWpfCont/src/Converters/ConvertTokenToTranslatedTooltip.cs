/*
 * One-way converter that reads the translated tooltip text of a bound NorrorelTranslateToken.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Norrorel.Framework.NorrorelEnums;

namespace Norrorel.Framework.Frontend.WpfControls.Converters
{
    /// <summary>
    /// Turns a translate token into its translated tooltip text.
    /// </summary>
    public class ConvertTokenToTranslatedTooltip : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The as-cast together with ?. gives null for a null value or a non-token value
            // instead of throwing.
            return (value as NorrorelTranslateToken)?.TokenTranslatedTooltip;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
