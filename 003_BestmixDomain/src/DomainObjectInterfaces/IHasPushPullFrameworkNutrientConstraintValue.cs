/*
 * Combines nutrient override tracking with constraint bounds for one nutrient. It adds settable
 * nullable minimum and maximum guaranteed values next to the min/max and limit values it inherits.
 */
#nullable enable

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasPushPullFrameworkNutrientConstraintValue : IHasPushPullFrameworkNutrientValue, IHasPushPullFrameworkValue, IHasPushPullFrameworkConstraint
    {
        int NutrientId { get; }

        double? MinimumGuaranteed { get; set; }

        double? MaximumGuaranteed { get; set; }
    }
}
