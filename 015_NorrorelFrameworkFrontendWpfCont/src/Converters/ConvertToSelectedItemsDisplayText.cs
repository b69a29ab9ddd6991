/*
 * Turns a selection into display text: a List<object> with one item shows that item's display
 * value, several items show a translated count, and an empty list gives null. Any other value goes
 * through the same display lookup.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.Frontend.WpfControls.Converters
{
    public class ConvertToSelectedItemsDisplayText : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is List<object> selectedItems)
            {
                // Example: three selected items give UILabel_NumberOfItemsSelected filled with 3,
                // translated.
                return selectedItems.Count == 1 ? GetDisplayValue(selectedItems[0])
                    : selectedItems.Count > 1 ? NorrorelTranslateToken.UILabel_NumberOfItemsSelected.WithParams(selectedItems.Count)
                        .TokenTranslatedValue
                    : null;
            }

            return GetDisplayValue(value);
        }

        private static object GetDisplayValue(object convert)
        {
            // ICustomFilterDisplayValue is checked first, so an object implementing both
            // interfaces shows its filter text; objects with neither are returned unchanged.
            if (convert is ICustomFilterDisplayValue filterDisplay)
            {
                return filterDisplay.FilterDisplayValue;
            }
            else if (convert is IHasDisplayValue hasDisplayValue)
            {
                return hasDisplayValue.DisplayValue;
            }

            return convert;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Binding.DoNothing leaves the source untouched.
            return Binding.DoNothing;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Returning itself lets XAML use the converter inline as a markup extension without a
            // declared resource.
            return this;
        }
    }
}
