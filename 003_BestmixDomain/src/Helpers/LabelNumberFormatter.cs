/*
 * Rounds numbers to a multiple of a step and turns them into text with chosen decimal and group
 * separators. A rounding-factor string carries both the step and, through a leading "+" or "-",
 * the direction. The nullable Round overload splits that string with GetRoundingFactorNumericValue
 * and GetRoundingMethodEnum, then hands both parts to the numeric Round. ConvertDoubleToString
 * formats in invariant culture first and swaps the separators afterwards.
 */
using System;
using System.Globalization;

using Norrorel.Framework.Extensions;

using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Domain.Helpers
{
	public partial class LabelNumberFormatter
	{
		private const double _tolerance = 1E-07;

		public string DecimalSeparator { get; }

		public string GroupSeparator { get; }

		/// <summary>
		/// The separators are stored as given; their clash is checked only when
		/// ConvertDoubleToString runs, not here.
		/// </summary>
		public LabelNumberFormatter(string decimalSeparator, string thousandSeparator)
		{
			DecimalSeparator = decimalSeparator;
			GroupSeparator = thousandSeparator;
		}

		/// <summary>
		/// A null number stays null. For example, "+0.5" becomes step 0.5 with method Up, so 12.3
		/// gives 12.5.
		/// </summary>
		public double? Round(double? number, string roundingFactor)
		{
			if (!number.HasValue)
			{
				return null;
			}
			return Round(number.Value, GetRoundingFactorNumericValue(roundingFactor), GetRoundingMethodEnum(roundingFactor));
		}

		/// <summary>
		/// Rounds to a multiple of the rounding factor: up, down, or to the nearest multiple (halves
		/// away from zero). A factor of 0 leaves the number as it is. Example: 12.3 with factor 0.5
		/// gives 12.5 up, 12 down and 12.5 to the nearest.
		/// </summary>
		public double Round(double number, double roundingFactor, BestmixRoundingMethod roundingMethod)
		{
			// An exact zero step is caught before the division, which would otherwise produce
			// Infinity or NaN.
			if (roundingFactor == 0)
			{
				return number;
			}

			var steps = number / roundingFactor;
			if (roundingMethod == BestmixRoundingMethod.Up)
			{
				steps = Math.Ceiling(steps);
			}
			else if (roundingMethod == BestmixRoundingMethod.Down)
			{
				steps = Math.Floor(steps);
			}
			else
			{
				steps = Math.Round(steps, MidpointRounding.AwayFromZero);
			}

			return steps * roundingFactor;
		}

		public string ConvertDoubleToString(double? number, int minDecimals, int maxDecimals)
		{
			if (!number.HasValue)
			{
				return string.Empty;
			}
			if (DecimalSeparator == GroupSeparator)
			{
				throw new ArgumentException("Decimal & thousand separators cannot be the same");
			}
			if (minDecimals > maxDecimals)
			{
				throw new ArgumentException("MinDecimals cannot be greater than Maxdecimals");
			}
			if (minDecimals < 0 || maxDecimals < 0)
			{
				throw new ArgumentException("Decimals cannot be negative");
			}
			// With minDecimals 1 and maxDecimals 3 the format is "{0:#,0.0##}", so 1234.5 prints
			// as "1,234.5".
			string arg = new string('0', minDecimals);
			string arg2 = new string('#', maxDecimals - minDecimals);
			string format = "{0:#,0." + arg + arg2 + "}";
			string text = string.Format(CultureInfo.InvariantCulture.NumberFormat, format, number);
			if (GroupSeparator != "," || DecimalSeparator != ".")
			{
				// Dots and commas go through the placeholders D and G so the two swaps cannot
				// overwrite each other. With decimal "," and group ".", "1,234.5" becomes
				// "1G234D5" and then "1.234,5".
				text = text.Replace(".", "D").Replace(",", "G").Replace("D", DecimalSeparator)
					.Replace("G", GroupSeparator);
			}
			return text;
		}

		public double GetRoundingFactorNumericValue(string roundingFactor)
		{
			// The sign is stripped so only the step size is parsed. A null parse result gives 0.0,
			// which makes Round return the number unchanged.
			return roundingFactor?.TrimStart('+', '-').ToNullableDouble() ?? 0.0;
		}

		public BestmixRoundingMethod GetRoundingMethodEnum(string roundingFactor)
		{
			if (!string.IsNullOrWhiteSpace(roundingFactor))
			{
				// Only the first character sets the direction. Any other first character, or a
				// blank string, means rounding to the nearest multiple.
				string text = roundingFactor.Substring(0, 1);
				if (text == "+")
				{
					return BestmixRoundingMethod.Up;
				}
				if (text == "-")
				{
					return BestmixRoundingMethod.Down;
				}
			}
			return BestmixRoundingMethod.Rounding;
		}
	}
}
