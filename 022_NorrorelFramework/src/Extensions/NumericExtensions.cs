using System.Globalization;

namespace Norrorel.Framework.Extensions;

public static partial class NumericExtensions
{
	/// <summary>
	/// The bounds can be given in either order, because the smaller of val1 and val2 becomes the
	/// lower limit. So 5.Clamp(10, 1) and 5.Clamp(1, 10) both give 5, and 12.Clamp(10, 1) gives 10.
	/// </summary>
	public static T Clamp<T>(this T value, T val1, T val2)
		where T : IComparable
	{
		T t;
		T result;
		if (val1.CompareTo(val2) < 0)
		{
			t = val1;
			result = val2;
		}
		else
		{
			t = val2;
			result = val1;
		}
		if (value.CompareTo(t) < 0)
		{
			return t;
		}
		if (value.CompareTo(result) > 0)
		{
			return result;
		}
		return value;
	}

	private const int ToleranceDecimals = 6;
	private const double Tolerance = 1E-06;

	/// <summary>
	/// Two nulls count as equal and a null against a value never does; two values go through the
	/// absolute-difference check below.
	/// </summary>
	public static bool EqualsWithinTolerance(this double? val1, double? val2, double tolerance = 1E-06)
	{
		if (val1.HasValue && val2.HasValue)
		{
			return val1.Value.EqualsWithinTolerance(val2.Value, tolerance);
		}
		if (!val1.HasValue && !val2.HasValue)
		{
			return true;
		}
		return false;
	}

	public static bool EqualsWithinTolerance(this double val1, double val2, double tolerance = 1E-06)
	{
		// The check is absolute and ignores magnitude, so with the default 1E-06 the values
		// 1000000.0 and 1000000.5 count as different.
		return Math.Abs(val1 - val2) < tolerance;
	}

	public static bool IsNotEqualToWithinTolerance(this double? num1, double? num2, double tolerance = 1E-06)
	{
		return !num1.EqualsWithinTolerance(num2, tolerance);
	}

	public static bool IsNotEqualToWithinTolerance(this double num1, double num2, double tolerance = 1E-06)
	{
		return !num1.EqualsWithinTolerance(num2, tolerance);
	}

	public static string? FormatWithNumberOfDecimals(this double? val, int? numberOfDecimals)
	{
		if (val == null)
		{
			return null;
		}
		return FormatWithNumberOfDecimals(val.GetValueOrDefault(), numberOfDecimals);
	}

	public static string FormatWithNumberOfDecimals(this double val, int? numberOfDecimals)
	{
		if (!numberOfDecimals.HasValue)
		{
			return val.ToString();
		}
		// Builds a custom format with group separators and exactly the requested decimals, e.g. 2
		// gives "#,##0.00" and 1234.5 then prints as 1,234.50. No format provider is passed, so
		// the current culture supplies the separators.
		string format = "#,##0." + new string('0', numberOfDecimals.GetValueOrDefault());
		return val.ToString(format);
	}

	public static double ApplyWithTolerance(this double val)
	{
		// Rounds to 6 decimals, the same scale as the default 1E-06 tolerance, so 2.0000004
		// becomes 2.0.
		return val.Round(6, MidpointRounding.AwayFromZero);
	}

	public static double? ApplyWithTolerance(this double? val)
	{
		return val.Round(6, MidpointRounding.AwayFromZero);
	}

	public static bool GreaterThanWithinTolerance(this double num1, double num2, double tolerance = 1E-06)
	{
		// Greater only when num1 exceeds num2 by more than the tolerance, so values within the
		// tolerance are never reported as greater.
		return num1 - num2 > tolerance;
	}

	/// <summary>
	/// Equal when the difference is within the tolerance relative to the larger value; two nulls
	/// are equal, a null and a value are not.
	/// </summary>
	public static bool EqualsWithinRelativeTolerance(this double? val1, double? val2, double tolerance = 1E-06)
	{
		if (!val1.HasValue || !val2.HasValue)
		{
			return !val1.HasValue && !val2.HasValue;
		}
		// The allowed gap scales with the larger magnitude, so 1000000 and 1000000.5 are equal
		// (0.5 <= about 1.0). Zero against any non-zero value is never equal, because the bound
		// shrinks along with the value.
		return Math.Abs(val1.Value - val2.Value) <= tolerance * Math.Max(Math.Abs(val1.Value), Math.Abs(val2.Value));
	}

	public static bool GreaterThanWithinRelativeTolerance(this double num1, double num2, double tolerance = 1E-06)
	{
		// Values within the relative tolerance are treated as equal and so are never greater;
		// otherwise the plain comparison decides.
		if (((double?)num1).EqualsWithinRelativeTolerance((double?)num2, tolerance))
		{
			return false;
		}
		return num1 > num2;
	}

	public static bool LessThanWithinTolerance(this double num1, double num2, double tolerance = 1E-06)
	{
		return num2 - num1 > tolerance;
	}

	public static bool LessThanWithinRelativeTolerance(this double num1, double num2, double tolerance = 1E-06)
	{
		if (((double?)num1).EqualsWithinRelativeTolerance((double?)num2, tolerance))
		{
			return false;
		}
		return num1 < num2;
	}

	public static bool GreaterThanOrEqualToWithinTolerance(this double num1, double num2, double tolerance = 1E-06)
	{
		// Equal within the absolute tolerance satisfies the comparison; otherwise the stricter
		// greater-than check decides.
		if (!num1.EqualsWithinTolerance(num2, tolerance))
		{
			return num1.GreaterThanWithinTolerance(num2, tolerance);
		}
		return true;
	}

	public static bool LessThanOrEqualToWithinTolerance(this double num1, double num2, double tolerance = 1E-06)
	{
		// Same pattern as above, with the less-than check deciding when the values are not within
		// tolerance.
		if (!num1.EqualsWithinTolerance(num2, tolerance))
		{
			return num1.LessThanWithinTolerance(num2, tolerance);
		}
		return true;
	}

	public static double Round(this double val, MidpointRounding midpointRounding = MidpointRounding.AwayFromZero)
	{
		// Rounds to a whole number; with the default midpoint rule 2.5 gives 3 and -2.5 gives -3.
		return val.Round(0, midpointRounding);
	}
	public static double? Round(this double? val, int? numberOfDecimals, MidpointRounding midpointRounding = MidpointRounding.AwayFromZero)
	{
		if (val == null)
		{
			return null;
		}
		return val.GetValueOrDefault().Round(numberOfDecimals, midpointRounding);
	}

	public static double Round(this double val, int? numberOfDecimals, MidpointRounding midpointRounding = MidpointRounding.AwayFromZero)
	{
		// A null decimal count means no rounding, so the value is returned unchanged.
		if (!numberOfDecimals.HasValue)
		{
			return val;
		}
		return Math.Round(val, numberOfDecimals.Value, midpointRounding);
	}

	public static double? ToNullableDouble(this object? value)
	{
		string val = value?.ToString();
		if (string.IsNullOrWhiteSpace(val))
		{
			return null;
		}
		// Both dot and comma notation are accepted. When exactly one '.' or one ',' appears, the
		// later such separator is taken as the decimal point. Every other separator becomes a
		// comma, which the invariant culture reads as a group separator.
		int numberOfCommas = val.Count((char x) => x == ',');
		int numberOfPoints = val.Count((char x) => x == '.');
		// Text is rejected here only when it holds more than one point and also more than one
		// comma.
		if ((numberOfPoints != 0 || numberOfCommas != 0) && (
			numberOfPoints > 1 &
			numberOfCommas > 1
		))
		{
			return null;
		}
		int num = -1;
		if (numberOfPoints == 1)
		{
			num = val.LastIndexOf('.');
		}
		if (numberOfCommas == 1)
		{
			// With one of each, the later one wins, e.g. "1.234,5" has its point at index 1 and
			// its comma at index 5, so index 5 is kept.
			num = Math.Max(num, val.LastIndexOf(','));
		}
		val = val.Replace('.', ',');
		if (num != -1)
		{
			// Continuing the example, "1,234,5" becomes "1,234.5", which parses as 1234.5; "3,5"
			// likewise becomes "3.5".
			val = val.Remove(num, 1).Insert(num, ".");
		}

		// NumberStyles.Any with the invariant culture allows signs, surrounding whitespace, comma
		// group separators and a currency symbol; text that still fails to parse gives null.
		return
			double.TryParse(val, NumberStyles.Any, CultureInfo.InvariantCulture, out double result) ?
				result : null;
	}


	public static double ToDouble(this object? value)
	{
		// Null, blank or unparseable input gives 0.
		return value.ToNullableDouble().GetValueOrDefault();
	}

	/// <summary>
	/// Reads a bool, "true"/"false" text or a number (non-zero is true); null for anything else.
	/// </summary>
	public static bool? ToNullableBool(this object? value)
	{
		if (value is bool b)
		{
			return b;
		}
		string val = value?.ToString();
		if (bool.TryParse(val, out bool result))
		{
			return result;
		}
		// Numeric text goes through the same parser, so "2" and "1,5" are true and "0" is false.
		double? number = value.ToNullableDouble();
		return number.HasValue ? number.Value != 0 : null;
	}

	public static bool ToBool(this object? value)
	{
		return value.ToNullableBool().GetValueOrDefault();
	}

	public static int GetInt(this object? value)
	{
		// The cast truncates toward zero, so "3.9" gives 3 and "-3.9" gives -3; unparseable input
		// gives 0.
		return (int)value.ToNullableDouble().GetValueOrDefault();
	}

	public static int? GetNullableInt(this object? value)
	{
		// Null stays null; a parsed value is truncated toward zero.
		return (int?)value.ToNullableDouble();
	}

	public static bool IsNumeric(this Type type)
	{
		switch (Type.GetTypeCode(type))
		{
			case TypeCode.Byte:
			case TypeCode.SByte:
			case TypeCode.UInt16:
			case TypeCode.UInt32:
			case TypeCode.UInt64:
			case TypeCode.Int16:
			case TypeCode.Int32:
			case TypeCode.Int64:
			case TypeCode.Decimal:
			case TypeCode.Double:
			case TypeCode.Single:
				return true;
			case TypeCode.Object:
				// Nullable<T> reports TypeCode.Object, so it is unwrapped and its underlying type
				// is checked. Other object types, and char, bool, string and DateTime, are not
				// numeric.
				if (!type.IsGenericType || type.GetGenericTypeDefinition() != typeof(Nullable<>))
				{
					break;
				}
				return type.GetGenericArguments()[0].IsNumeric();
		}
		return false;
	}

	public static bool IsNumericWholeNumber(this Type type)
	{
		switch (Type.GetTypeCode(type))
		{
			case TypeCode.Byte:
			case TypeCode.SByte:
			case TypeCode.UInt16:
			case TypeCode.UInt32:
			case TypeCode.UInt64:
			case TypeCode.Int16:
			case TypeCode.Int32:
			case TypeCode.Int64:
				return true;
			case TypeCode.Object:
				if (!type.IsGenericType || type.GetGenericTypeDefinition() != typeof(Nullable<>))
				{
					break;
				}
				// Nullable<T> is unwrapped as in IsNumeric; decimal, double and single are not
				// whole-number types here.
				return type.GetGenericArguments()[0].IsNumericWholeNumber();
		}
		return false;
	}

	public static bool IsNumeric(this string s)
	{
		// Every character must be a digit, so signs, separators and spaces make it false: "123" is
		// true, while "-1" and "1.5" are false.
		return s.ToCharArray().All(char.IsDigit);
	}
	
	public static bool IsNotNullNaNOrInfinity(this double? value)
	{
		// Null returns false here, and it also returns false from IsNaNOrInfinity below.
		return value != null && !value.Value.IsNaNOrInfinity();
	}

	public static bool IsNaNOrInfinity(this double? value)
	{
		return value != null && value.Value.IsNaNOrInfinity();
	}

	public static bool IsNaNOrInfinity(this double value)
	{
		return double.IsNaN(value) || double.IsInfinity(value);
	}
	
	public static bool IsNonZeroNumericValue(this double? value)
	{
		return (value != null) && value.Value.IsNonZeroNumericValue();
	}
	public static bool IsNonZeroNumericValue(this double value)
	{
		// NaN and infinities are excluded, so only finite non-zero values pass.
		return value != 0 && ! value.IsNaNOrInfinity();
	}

	public static double? SanitizeForDatabase(this double? value)
	{
		// NaN and infinities become null; null and finite values pass through unchanged.
		if (value.HasValue && value.Value.IsNaNOrInfinity())
			return null;
		return value;
	}
}
