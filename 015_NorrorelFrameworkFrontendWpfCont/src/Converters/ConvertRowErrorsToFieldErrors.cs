/*
 * Extracts the error messages for one field, named at construction, from a dictionary that maps
 * field names to lists of translate tokens. It returns their distinct translated texts, or null
 * when there are none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
namespace Norrorel.Framework.Frontend.WpfControls.Converters
{
    public class ConvertRowErrorsToFieldErrors : IValueConverter
    {
        private readonly string _fieldName;

        public ConvertRowErrorsToFieldErrors(string fieldName)
        {
            _fieldName = fieldName;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only this exact dictionary type matches. Null or any other type returns null.
            if (value is not Dictionary<string, List<NorrorelTranslateToken>> rowErrors)
                return null;                                    

            // A missing key leaves fieldErrors null, which the next check treats as no errors. A
            // null _fieldName makes Dictionary.TryGetValue throw.
            rowErrors.TryGetValue(_fieldName, out var fieldErrors);            

            if (!fieldErrors.IsNullOrEmpty())
                return fieldErrors.Select(t => t.TokenTranslatedValue).Distinct();

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Binding.DoNothing leaves the error dictionary untouched.
            return Binding.DoNothing;
        }
    }
}
