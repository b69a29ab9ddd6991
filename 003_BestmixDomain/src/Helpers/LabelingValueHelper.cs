/*
 * Turns label field values into text for display or XML, or into per-language values. Print
 * settings supply the language, the date format and the separator names, and an optional unit
 * conversion is applied to numbers before rounding. GetVisualValue chooses its path from the
 * value's runtime type. GetVisualParameterValue and GetXmlParameterValue choose from a data type
 * name through the shared GetParameterValue, and differ only in the formatter and date format they
 * pass in. Every numeric path ends in FormatNumeric, which converts, rounds and formats.
 */
using System;
using System.Linq;

using Norrorel.Framework.Blobs;

using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Labels;

namespace Bestmix.Domain.Helpers
{
	public class LabelingValueHelper
	{
		private readonly LabelPrintSettings _printSettings;
		/// <summary>
		/// May be null, in which case numbers are rounded and formatted without conversion.
		/// </summary>
		private readonly Func<double?, double?> _unitConversion;

		public LabelingValueHelper(LabelPrintSettings printSettings, Func<double?, double?> unitConversion)
		{
			this._printSettings = printSettings;
			this._unitConversion = unitConversion;
		}

		public string GetVisualValue(object value, LabelValueFormatSettings valueFormatSettings)
		{
			int language1Id = this._printSettings.Language1Id;
			// Multi-language text is shown only in the first print language.
			if (value is IMultiLanguageTextRead multiLanguageTextRead)
			{
				return multiLanguageTextRead.GetText(language1Id);
			}
			if (value is DateTime)
			{
				DateTime dateTime = (DateTime)value;
				return BestmixDateFormat.FormatDate(dateTime, this._printSettings.DateFormat);
			}
			if (value is double)
			{
				// The separators are resolved from their names on every call. If both lookups
				// yield null, the separators are equal, ConvertDoubleToString throws, and
				// FormatNumeric returns "wrong settings".
				LabelNumberFormatter formatter = new LabelNumberFormatter(BestmixDecimalSign.GetByName(this._printSettings.DecimalSign)?.GetSign(), BestmixDecimalSign.GetByName(this._printSettings.ThousandSeparator)?.GetSign());
				return FormatNumeric((double?)value, formatter, valueFormatSettings);
			}
			// Null fails every type test above, so it reaches this check and returns null rather
			// than text.
			if (value == null)
			{
				return null;
			}
			return value.ToString();
		}

		public string GetVisualParameterValue(object value, string dataTypeName, LabelValueFormatSettings valueFormatSettings)
		{
			LabelNumberFormatter formatter = new LabelNumberFormatter(BestmixDecimalSign.GetByName(this._printSettings.DecimalSign)?.GetSign(), BestmixDecimalSign.GetByName(this._printSettings.ThousandSeparator)?.GetSign());
			return GetParameterValue(value, dataTypeName, valueFormatSettings, formatter, this._printSettings.DateFormat);
		}

		public LabelLocaleValues GetMultiLanguageValue(object value, string dataTypeName, LabelValueFormatSettings valueFormatSettings)
		{
			if (value == null)
			{
				return null;
			}
			switch (dataTypeName)
			{
			case "MultiLanguageText":
				// The value must be a MultiLanguageText; any other type throws
				// InvalidCastException, which nothing here catches.
				return LabelLocaleValues.CreateFromMultiLanguageText((MultiLanguageText)value, valueFormatSettings.LanguageIds);
			case "MultiLanguageTextFieldList":
			{
				ITypedListValue typedListValue = value as ITypedListValue;
				// A value that is not an ITypedListValue passes null text to
				// CreateFromMultiLanguageText.
				return LabelLocaleValues.CreateFromMultiLanguageText(value is ITypedListValue ? (MultiLanguageText)typedListValue.Value : null, valueFormatSettings.LanguageIds);
			}
			default:
				return null;
			}
		}

		public string GetXmlParameterValue(object value, string dataTypeName, LabelValueFormatSettings valueFormatSettings)
		{
			// XML output ignores the print settings. A "." decimal separator and an empty group
			// separator turn "1,234.5" into "1234.5".
			LabelNumberFormatter formatter = new LabelNumberFormatter(".", "");
			string dateFormat = BestmixDateFormat.DateFormatXml.Name;
			// A null result becomes an empty string, so callers building XML never receive null.
			return GetParameterValue(value, dataTypeName, valueFormatSettings, formatter, dateFormat) ?? "";
		}

		private string GetParameterValue(object value, string dataTypeName, LabelValueFormatSettings valueFormatSettings, LabelNumberFormatter formatter, string dateFormat)
		{
			if (value == null)
			{
				return null;
			}
			switch (dataTypeName)
			{
			case "MultiLanguageText":
				// Text uses the first configured language; an empty LanguageIds list makes First
				// throw.
				return ((MultiLanguageText)value).GetText(valueFormatSettings.LanguageIds.First());
			case "Date":
				return BestmixDateFormat.FormatDate((DateTime)value, dateFormat);
			case "Numeric":
				return FormatNumeric((double?)value, formatter, valueFormatSettings);
			case "Price":
				return FormatNumeric((double?)value, formatter, valueFormatSettings);
			case "MultiLanguageTextFieldList":
				// The list cases unwrap the ITypedListValue. A value of another type yields null
				// rather than an exception.
				return ((MultiLanguageText)((value as ITypedListValue)?.Value))?.GetText(valueFormatSettings.LanguageIds.First());
			case "NumericFieldList":
				return FormatNumeric((double?)((value as ITypedListValue)?.Value), formatter, valueFormatSettings);
			case "PriceFieldList":
				return FormatNumeric((double?)((value as ITypedListValue)?.Value), formatter, valueFormatSettings);
			default:
				return value.ToString();
			}
		}

		/// <summary>
		/// Any exception from conversion, rounding or formatting is swallowed and reported as the
		/// text "wrong settings". For example, a conversion that returns null makes value.Value
		/// throw, which ends there.
		/// </summary>
		private string FormatNumeric(double? value, LabelNumberFormatter formatter, LabelValueFormatSettings valueFormatSettings)
		{
			if (!value.HasValue)
			{
				return null;
			}
			try
			{
				if (this._unitConversion != null)
				{
					value = this._unitConversion(value);
				}
				double value2 = formatter.Round(value.Value, valueFormatSettings.RoundingFactor, valueFormatSettings.RoundingMethodEnum);
				return formatter.ConvertDoubleToString(value2, valueFormatSettings.MinDecimals, valueFormatSettings.MaxDecimals);
			}
			catch
			{
			}
			return "wrong settings";
		}
	}
}
