/*
 * Joins field validation errors into one text for a multi-binding, where values[0] holds the
 * errors and values[1] the set of field names to leave out. Each kept error becomes its translated
 * field token, " : ", its translated error and a newline, so two kept errors give two lines with a
 * trailing newline and no kept errors give an empty string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjects;

namespace Norrorel.Framework.Frontend.WpfControls.Converters;

internal class ConvertNorrorelFieldErrorsToString : MarkupExtension, IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        if (values[0] is not NorrorelFieldErrors errors
            || values[1] is not HashSet<string> fieldNamesToExclude)
        {
            // If either input is missing or of another type, the input array itself is returned.
            return values;
        }

        return ConvertToString(errors, fieldNamesToExclude);
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }

    public override object ProvideValue(IServiceProvider serviceProvider) => this;

    private string ConvertToString(NorrorelFieldErrors fieldErrors, HashSet<string> fieldNamesToExclude)
    {
        return string.Concat(fieldErrors
            .Where(x => !fieldNamesToExclude.Contains(x.FieldName))
            .Select(x => NorrorelTranslateToken.FromCode(x.FieldToken).TokenTranslatedValue + " : " + x.Error.ToTranslateToken().TokenTranslatedValue + "\n")
        );
    }
}
