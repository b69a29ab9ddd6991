/*
 * Gives a named equality check for each of four OptimizationType values: Standard, Root,
 * CostConstraints and EvaluationConstraints. Each check is true only for an exact match, so a
 * value outside these four makes all of them false.
 */
using Norrorel.Framework.Extensions;

namespace Bestmix.Domain.Enums
{
    public static class OptimizationTypeExtensions
    {
        public static bool IsStandard(this OptimizationType optimizationType)
        {
            return optimizationType == OptimizationType.Standard;
        }

        public static bool IsRoot(this OptimizationType optimizationType)
        {
            return optimizationType == OptimizationType.Root;
        }

        public static bool IsCostConstraints(this OptimizationType optimizationType)
        {
            return optimizationType == OptimizationType.CostConstraints;
        }

        public static bool IsEvaluationConstraints(this OptimizationType optimizationType)
        {
            return optimizationType == OptimizationType.EvaluationConstraints;
        }
    }
}
