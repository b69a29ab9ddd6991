/*
 * Measures how far a value falls outside an optional lower and upper bound, either in absolute
 * units or as a percentage of the bound it crossed, and returns null when no bound is crossed.
 */
using Norrorel.Framework.Extensions;

namespace Bestmix.Frontend.ViewModels.Helpers
{
	public static class DeviationReportHelper
	{
		public static double? CalculateDeviation(double? value, double? lowerConstraint, double? higherConstraint, bool percentual = false)
		{
			// A missing value is measured as zero, so it counts as a deviation against any lower
			// bound above zero.
			if (value == null)
			{
				value = 0;
			}

			value = value.ApplyWithTolerance();
			lowerConstraint = lowerConstraint.ApplyWithTolerance();
			higherConstraint = higherConstraint.ApplyWithTolerance();

			// The lower bound is checked first, so if both bounds are crossed the result is
			// relative to the lower one; e.g. value 8 with lower 10 gives -2, or -20 when
			// percentual.
			if (lowerConstraint != null && value < lowerConstraint)
			{
				if (percentual == false)
				{
					return value - lowerConstraint;
				}
				return (value - lowerConstraint) / lowerConstraint * 100;
			}

			// Upper deviations come out positive; e.g. value 12 with upper 10 gives 2, or 20 when
			// percentual.
			if (higherConstraint != null && value > higherConstraint)
			{
				if (percentual == false)
				{
					return value - higherConstraint;
				}
				return (value - higherConstraint) / higherConstraint * 100;
			}
			return null;
		}
	}
}
