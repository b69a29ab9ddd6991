/*
 * Converts rounding-factor strings between their saved form in base units and their visual form in
 * the chosen unit system. A string may carry one leading + or − as a rounding direction. The sign
 * is carried over unchanged and only the numeric part goes through UnitConverterComposition.
 */
using System;
using System.Globalization;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Extensions;
using Bestmix.Business.Helpers.UnitConverter;

namespace Bestmix.Business.Calculation
{
	public class RoundingFactorConverter
	{
		private readonly UnitConverterComposition _unitCompositionConverter;

		public RoundingFactorConverter(UnitConverterComposition unitCompositionConverter)
		{
			_unitCompositionConverter = unitCompositionConverter;
		}

		/// <summary>
		/// Parses the numeric part with invariant culture and returns null if it is blank or not a
		/// number. Otherwise it converts the number, rounds half away from zero to decimals, and
		/// formats it with that many fixed digits, or 4 when decimals is null. For example, "+0.5"
		/// with decimals 2 and a converted value of 0.5 gives "+0.50".
		/// </summary>
		public string? ConvertValueFromSavedToVisual(string? value, int? decimals)
		{
			var roundingMethod = GetRoundingMethodSign(value);
			var roundingValueString = GetRoundingValue(value);
			if (string.IsNullOrWhiteSpace(roundingValueString))
			{
				return null;
			}
			if (!double.TryParse(roundingValueString, NumberStyles.Any, CultureInfo.InvariantCulture, out var roundingValue))
			{
				return null;
			}
			var convertedValue = _unitCompositionConverter.ConvertValueFromBaseToUnitSystem(roundingValue);
			if (convertedValue.HasValue && decimals.HasValue)
			{
				convertedValue = Math.Round(convertedValue.Value, decimals.Value, MidpointRounding.AwayFromZero);
			}
			// A null sign interpolates as an empty string, so an unsigned input yields just the
			// number.
			return $"{roundingMethod}{convertedValue.Value.ToString($"F{decimals ?? 4}", CultureInfo.InvariantCulture)}";
		}

		

		/// <summary>
		/// Returns null for a blank numeric part or when the conversion yields no value.
		/// </summary>
		public string? ConvertValueFromVisualToSave(string? value)
		{
			var roundingMethod = GetRoundingMethodSign(value);
			var roundingValueString = GetRoundingValue(value);
			if (string.IsNullOrWhiteSpace(roundingValueString))
			{
				return null;
			}
			var roundingValue = roundingValueString.ToNullableDouble();
			var convertedValue = _unitCompositionConverter.ConvertValueFromUnitSystemToBase(roundingValue);
			if (convertedValue.HasValue)
			{
				// The "R" round-trip format keeps the stored base value at full precision instead
				// of rounding it for display.
				var convertedValueString = convertedValue.Value.ToString("R", CultureInfo.InvariantCulture);
				return $"{roundingMethod}{convertedValueString}";
			}
			return null;
		}

		/// <summary>
		/// Only the first character is inspected: "-10" returns "-", while "10" or "x5" returns
		/// null.
		/// </summary>
		public static string? GetRoundingMethodSign(string? value)
		{
			if (!string.IsNullOrWhiteSpace(value))
			{
				var roundingMethod = value.Substring(0, 1);
				if (roundingMethod is "+" or "-")
					return roundingMethod;
			}
			return null;
		}

		/// <summary>
		/// TrimStart removes every leading + and −, not just one; for example "--2" becomes "2"
		/// before parsing.
		/// </summary>
		public static double? GetRoundingNumericValue(string? roundingFactor)
		{
			return roundingFactor?.TrimStart('+', '-').ToNullableDouble();
		}

		private static string? GetRoundingValue(string? value)
		{
			return value?.TrimStart('+', '-');
		}
	}
}
