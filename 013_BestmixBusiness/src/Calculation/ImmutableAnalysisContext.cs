/*
 * Holds a fixed snapshot of what analysis calculations need: the analysis values, the base and
 * base value, dry-matter and moisture nutrient ids, nutrient and unit lookups, reference nutrient
 * settings, density and the unit mode. Values are set once through the constructor or init
 * accessors and aren't changed afterwards.
 */
using System.Collections.Generic;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.Calculation
{
    public class ImmutableAnalysisContext: IAnalysisCalculatorContext, IAnalysisCalculatorPremixContext
    {
        public AnalysisValueCollection Analysis { get; init; }= new AnalysisValueCollection();
        public BestmixAnalysisBase AnalysisBase { get; init; }
        public double? AnalysisBaseValue { get; init; }
        public int DryMatterNutrientId { get; init; }
        public int MoistureNutrientId { get; init; }
        public Dictionary<int, INutrient> NutrientsById { get; init; } = new Dictionary<int, INutrient>();
        public Dictionary<int, IUnit> UnitsById { get; init; } = new Dictionary<int, IUnit>();
        public int? ReferenceNutrientId { get; init; }
        public double? ReferenceNutrientBase { get; init; }
        public double? ReferenceNutrientValue { get; init; }
        public double? Density { get; init; }
        public bool PerBaseForAnalysisUnit { get; init; }

        public ImmutableAnalysisContext(
            AnalysisValueCollection analysis,
            BestmixAnalysisBase analysisBase,
            double? analysisBaseValue,
            int dryMatterNutrientId,
            int moistureNutrientId,
            Dictionary<int, INutrient> nutrientsById,
            Dictionary<int, IUnit> unitsById,
            int? referenceNutrientId, double? referenceNutrientBase, double? referenceNutrientValue, double? density,
            bool perBaseForAnalysisUnit)
        {
            // Null arguments are swapped for empty collections, so lookups on Analysis,
            // NutrientsById and UnitsById need no null test after construction.
            Analysis = analysis ?? new AnalysisValueCollection();
            AnalysisBase = analysisBase;
            AnalysisBaseValue = analysisBaseValue;
            DryMatterNutrientId = dryMatterNutrientId;
            MoistureNutrientId = moistureNutrientId;
            NutrientsById = nutrientsById ?? new Dictionary<int, INutrient>();
            UnitsById = unitsById ?? new Dictionary<int, IUnit>();
            ReferenceNutrientId = referenceNutrientId;
            ReferenceNutrientBase = referenceNutrientBase;
            ReferenceNutrientValue = referenceNutrientValue;
            Density = density;
            PerBaseForAnalysisUnit = perBaseForAnalysisUnit;
        }
        /// <summary>
        /// Does nothing, so DryMatterNutrientId keeps the value given to the constructor.
        /// </summary>
        public void UpdateDryMatter(int dryMatterNutrientId)
        {
        }
        /// <summary>
        /// Not set by the constructor: without an object initializer it stays false, and
        /// InclusionRate stays null.
        /// </summary>
        public bool CalculateAnalysisOnEndProduct { get; init; }
        public double? InclusionRate { get; init; }
    }
}
