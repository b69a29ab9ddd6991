/*
 * Turns typed values into report text, choosing the format by the holder's data type. Both public
 * overloads pass formatForReport true into Format, which routes dates, multi-language text,
 * numbers, list values and booleans to their own formatting and falls back to ToString. Numbers
 * get the report decimal count that ApplyNumberOfDecimals reads from IHasDecimals.
 */
using System;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.NorrorelEnums;

namespace Norrorel.Framework.Extensions;

public static class TypedValueExtensions
{
    public static string FormatForReport(this IHasDataType hasDataType, object valueToFormat, int languageId, bool useSymbolsForBool = false)
    {
        if(valueToFormat == null)
            return null;
        var valueAsTypedListValue = valueToFormat as ITypedListValue;
        return Format(hasDataType, valueToFormat, valueAsTypedListValue, languageId, true, useSymbolsForBool);
    }

    public static string FormatForReport(this ITypedValue typedValue, int languageId, bool useSymbolsForBool = false)
    {
        // The null check uses Value, while the text is built from VisualValue and the list value
        // is taken from Value.
        if (typedValue == null || typedValue.Value == null)
            return null;
        var valueAsTypedListValue = typedValue.Value as ITypedListValue;
        return Format(typedValue, typedValue.VisualValue, valueAsTypedListValue, languageId, true, useSymbolsForBool);
    }

    private static string Format(IHasDataType hasDataType, object valueToFormat, ITypedListValue valueAsTypedListValue, int languageId, bool formatForReport, bool useSymbolsForBool)
    {
        // Each cast assumes the value matches the data type, so a Date value must be a boxed
        // DateTime or the unboxing throws; ToShortDateString follows the current culture.
        if (hasDataType.DataType == NorrorelDataType.Date)
            return ((DateTime)valueToFormat).ToShortDateString();
        if (hasDataType.DataType == NorrorelDataType.MultiLanguageText)
            return ((MultiLanguageText)valueToFormat).GetText(languageId);
        if (hasDataType.DataType == NorrorelDataType.MultiLanguageTextFieldList)
            return ((MultiLanguageText)valueAsTypedListValue?.Value)?.GetText(languageId);
        if (hasDataType.DataType == NorrorelDataType.Numeric || hasDataType.DataType == NorrorelDataType.Price)
            return ApplyNumberOfDecimals(hasDataType, formatForReport, valueToFormat);
        // For field lists, the decimals come from the list value's own data type, and its
        // VisualValue is formatted rather than the outer value.
        if (hasDataType.DataType == NorrorelDataType.PriceFieldList || hasDataType.DataType == NorrorelDataType.NumericFieldList)
            return valueAsTypedListValue == null ? null : ApplyNumberOfDecimals(valueAsTypedListValue, formatForReport, valueAsTypedListValue.VisualValue);
        // Booleans become a check mark or empty text only when symbols are requested; otherwise
        // they fall through to ToString.
        if (hasDataType.DataType == NorrorelDataType.Bool && useSymbolsForBool)
            return (bool)valueToFormat ? "✓" : "";
        // Default
        return valueToFormat.ToString();
    }

    private static string ApplyNumberOfDecimals(IHasDataType hasDataType, bool formatForReport, object valueToFormat)
    {
        // Both branches unbox to double?, so the value must be null or a boxed double; they differ
        // only in reading NumberOfDecimals or NumberOfDecimalsOnReport, and a holder without
        // IHasDecimals passes null.
        if (!formatForReport)
        {
            var valueToFormatAsDouble = (double?)valueToFormat;
            return valueToFormatAsDouble == null
                       ? null
                       : valueToFormatAsDouble.Value.FormatWithNumberOfDecimals((hasDataType as IHasDecimals)?.NumberOfDecimals);
        }
        else
        {
            var valueToFormatAsDouble = (double?)valueToFormat;
            return valueToFormatAsDouble == null
                       ? null
                       : valueToFormatAsDouble.Value.FormatWithNumberOfDecimals((hasDataType as IHasDecimals)?.NumberOfDecimalsOnReport);
        }
    }
}
