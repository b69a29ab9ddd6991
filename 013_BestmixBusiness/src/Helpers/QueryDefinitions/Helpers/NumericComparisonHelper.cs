/*
 * Numeric comparisons for query filters, with a tolerance scaled to the target value so that
 * values differing only by floating-point noise compare as equal. Compare and CheckMinMax apply
 * that tolerance unless told to ignore it. The two HandleNotFound methods settle the outcome when
 * the entity has no value, either by a fixed queryAsEmpty table or by comparing zero exactly.
 */
namespace Bestmix.Business.Helpers.QueryDefinitions.Helpers;

using System;

public static class NumericComparisonHelper
{
  private const Double Tolerance = 1e-9;

  public static Boolean Compare(Double value, String comparisonOperatorName, Double targetValue, Boolean ignoreTolerance = false)
  {
    // Example: target 1000 gives tolerance 1e-6, so Equal accepts 1000.0000005, IsGreaterThan
    // needs more than 1000.000001, and IsGreaterThanOrEqualTo accepts 999.9999995.
    var tolerance = ignoreTolerance ? 0 : DetermineTolerance(targetValue);

    Boolean result = comparisonOperatorName switch
    {
      "Equal" => Equal(value, targetValue, tolerance),
      "DoesNotEqual" => !Equal(value, targetValue, tolerance),
      "IsGreaterThan" => value > targetValue + tolerance,
      "IsGreaterThanOrEqualTo" => value >= targetValue - tolerance,
      "IsLessThan" => value < targetValue - tolerance,
      "IsLessThanOrEqualTo" => value <= targetValue + tolerance,
      _ => throw new ArgumentOutOfRangeException()
    };

    return result;
  }

  public static Boolean HandleNotFoundMinMaxClause(Double? minimum, Double? maximum, Boolean queryAsEmpty)
  {
    // With queryAsEmpty a missing value matches only a range that has a maximum but no minimum, as
    // though it lay below every bound.
    if (queryAsEmpty)
    {
      if (maximum != null && minimum == null)
        return true;

      return false;
    }

    // Otherwise the missing value counts as exactly zero: min 0, max 5 gives true, min 1 gives
    // false, and both bounds null throws from CheckMinMax.
    return CheckMinMax(0, minimum, maximum, true);
  }

  public static Boolean HandleNotFoundOperatorClause(String numericFilterOperatorName, Double filterValue, Boolean queryAsEmpty)
  {
    // Under queryAsEmpty a missing value satisfies DoesNotEqual, IsLessThan and
    // IsLessThanOrEqualTo and fails the other operators.
    if (queryAsEmpty)
    {
      return numericFilterOperatorName switch
      {
        "Equal" => false,
        "DoesNotEqual" => true,
        "IsGreaterThan" => false,
        "IsGreaterThanOrEqualTo" => false,
        "IsLessThan" => true,
        "IsLessThanOrEqualTo" => true,
        _ => throw new ArgumentOutOfRangeException()
      };
    }

    // Without queryAsEmpty, zero is compared with no tolerance: IsLessThan 5 gives true,
    // IsGreaterThan 0 gives false.
    return Compare(0, numericFilterOperatorName, filterValue, true);
  }

  /// <summary>
  /// Bounds are inclusive, and each is widened by its own tolerance; e.g. min 10, max 20 accepts
  /// 20.00000001 because the maximum tolerance is 2e-8.
  /// </summary>
  public static Boolean CheckMinMax(Double value, Double? minimum, Double? maximum, Boolean ignoreTolerance = false)
  {
    Double minimumTolerance = 0;
    Double maximumTolerance = 0;

    if (minimum != null && !ignoreTolerance)
      minimumTolerance = DetermineTolerance(minimum.Value);

    if (maximum != null && !ignoreTolerance)
      maximumTolerance = DetermineTolerance(maximum.Value);

    if (minimum != null && maximum != null)
      return value >= minimum.Value - minimumTolerance && value <= maximum.Value + maximumTolerance;

    if (minimum != null)
      return value >= minimum.Value - minimumTolerance;

    if (maximum != null)
      return value <= maximum.Value + maximumTolerance;

    throw new ArgumentException("minimum and maximum must not be null");
  }


  private static Boolean Equal(Double value, Double targetValue, Double tolerance)
  {
    return Math.Abs(value - targetValue) <= tolerance;
  }

  private static Double DetermineTolerance(Double targetValue)
  {
    Double tolerance;
    // A zero target would give a zero relative tolerance, so a fixed absolute 1e-12 is used to let
    // tiny residues still equal zero.
    if (Math.Abs(targetValue) == 0)
    {
      // for small values which are displayed as "0" in the view we can use this tolerance
      tolerance = 1e-12;
    }
    else
    {
      tolerance = Math.Abs(targetValue) * Tolerance;
    }
    return tolerance;
  }
}
