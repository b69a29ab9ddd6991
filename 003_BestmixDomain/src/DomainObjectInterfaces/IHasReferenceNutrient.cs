/*
 * Contract for a nullable reference nutrient id, its value and the value's Visual counterpart.
 */
#nullable enable

namespace Bestmix.Domain.DomainObjectInterfaces;

public partial interface IHasReferenceNutrient
{
    int? ReferenceNutrientId { get; set; }

    double? ReferenceNutrientValue { get; set; }

    double? VisualReferenceNutrientValue { get; set; }
}
