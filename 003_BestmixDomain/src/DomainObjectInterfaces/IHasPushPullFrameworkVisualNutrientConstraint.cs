/*
 * Adds settable Visual minimum and maximum guaranteed values to the four Visual bounds from
 * IHasPushPullFrameworkVisualMinMaxLowerUpperLimit.
 */
#nullable enable

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasPushPullFrameworkVisualNutrientConstraint : IHasPushPullFrameworkVisualMinMaxLowerUpperLimit
    {
        double? VisualMinimumGuaranteed { get; set; }

        double? VisualMaximumGuaranteed { get; set; }
    }
}
