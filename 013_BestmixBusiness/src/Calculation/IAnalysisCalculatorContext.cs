/*
 * Declares what an analysis calculation reads: analysis values with their base, nutrient and unit
 * lookups keyed by id, reference-nutrient settings, density and a per-base flag. UpdateDryMatter
 * is the only member that takes an argument, a dry-matter nutrient id.
 */
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using System.Collections.Generic;

namespace Bestmix.Business.Calculation;

public interface IAnalysisCalculatorContext
{
    AnalysisValueCollection Analysis { get; }

    BestmixAnalysisBase AnalysisBase { get; }

    double? AnalysisBaseValue { get; }

    int DryMatterNutrientId { get; }

    int MoistureNutrientId { get; }

    Dictionary<int, INutrient> NutrientsById { get; }

    Dictionary<int, IUnit> UnitsById { get; }

    int? ReferenceNutrientId { get; }

    double? ReferenceNutrientBase { get; }

    double? ReferenceNutrientValue { get; }

    double? Density { get; }

    bool PerBaseForAnalysisUnit { get; }

    void UpdateDryMatter(int dryMatterNutrientId);
}
