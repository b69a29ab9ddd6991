using Norrorel.Framework.Extensions;

namespace Bestmix.Domain.Helpers
{
    public class CompareDifferenceHelper
    {
        private const double ConstBigDiffPerc = 100;

        public static double? CalculateDifference(double? sourceValue, double? targetValue)
        {
            if (sourceValue == null && targetValue == null)
            {
                return null;
            }

            // With only one side null, the null side counts as zero, e.g. source null, target 5
            // gives 5.
            return targetValue.GetValueOrDefault() - sourceValue.GetValueOrDefault();
        }

        public static double? CalculateNumericDifferencePercentage(double? valueSource, double? valueTarget, double? difference)
        {
            if (!IsZero(valueSource) && difference != null)
            {
                // Example: source 4, difference 1 gives 25.
                return (difference * 100) / valueSource;
            }

            // In the case that value source is zero but value target is not zero, this is a big difference
            if (IsZero(valueSource) && !IsZero(valueTarget))
            {
                // Capped at 100 rather than infinite when growing from zero.
                return ConstBigDiffPerc;
            }

            return null;
        }

        public static double? CalculateDifferencePercentage(double? valueSource, double? difference)
        {
            if (!IsZero(valueSource))
            {
                return (difference * 100) / valueSource;
            }

            return null;
        }

        public static (double? DifferenceValue, double? DifferencePerc) CalculateDifferences(double? valueSource, double? valueTarget)
        {
            double? resultDiff;
            double? resultDiffPerc;

            if (valueSource == null && valueTarget == null)
            {
                resultDiff = null;
                resultDiffPerc = null;
            }
            else if (IsZero(valueSource))
            {
                // Case source value zero
                resultDiff = valueTarget;
                // From zero the difference is the target itself, e.g. 0 to 7 gives 7 and 100%.
                resultDiffPerc = IsZero(valueTarget) ? 0.0 : ConstBigDiffPerc;
            }
            else if (IsZero(valueTarget))
            {
                // Case target value zero
                resultDiff = IsZero(valueSource) ? 0.0 : -valueSource;
                // Going to zero is always -100% and the difference is minus the source.
                resultDiffPerc = -100;
            }
            else
            {
                // Nominal case
                resultDiff = valueTarget - valueSource;
                resultDiffPerc = (resultDiff * ConstBigDiffPerc) / valueSource;

                // Sometimes rounded values leads to very small diff, 0.00001 for example. So % becomes -0.00001 but there is no diff in value for end user
                if (IsZero(resultDiff) || IsZero(resultDiffPerc))
                {
                    resultDiff = 0;
                    resultDiffPerc = 0;
                }
            }

            return (resultDiff, resultDiffPerc);
        }

        // The range of acceptable values is wide enough to satisfy the needs
        // https://docs.oracle.com/cd/E19957-01/806-3568/ncg_goldberg.html
        private const double ConstEpsilon = 0.000001;

        public static (double? DifferenceValue, double? DifferencePerc) CalculateConstraintDifferences(
            double? valueSource, string typeSource, double? valueTarget, string typeTarget)
        {
            // Missing constraint types are treated as comparable; differing types make the values
            // incomparable.
            if (typeSource.IsNullOrEmpty() || typeTarget.IsNullOrEmpty())
            {
                return CalculateDifferences(valueSource, valueTarget);
            }
            else if (typeSource != typeTarget)
            {
                return (null, null);
            }

            return CalculateDifferences(valueSource, valueTarget);
        }

        /// <summary>
        /// A difference counts only in a visible column and only when it is not zero once rounded
        /// to the given number of decimals; a null difference never counts.
        /// </summary>
        public static bool HasDifferenceValue(bool isVisible, double? difference, int decimals) =>
            isVisible && difference.HasValue && Math.Round(difference.Value, decimals) != 0;

        /// <summary>
        /// Null counts as zero; values within 1e-6 of zero also count as zero.
        /// </summary>
        private static bool IsZero(double? v) =>
            v == null || (v > -ConstEpsilon && v < ConstEpsilon);
    }
}
