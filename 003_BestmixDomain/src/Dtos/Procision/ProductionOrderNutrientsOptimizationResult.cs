/*
 * Bundles the nutrient outcome of optimizing one production order: two flags, plus the analysis
 * and nutrient constraints of both the order and its product. All values are fixed in the
 * constructor, and the four collections are required.
 */
using Bestmix.Domain.Blobs;
using System;

namespace Bestmix.Domain.Dtos.Procision
{
    public class ProductionOrderNutrientsOptimizationResult
    {
        public ProductionOrderNutrientsOptimizationResult(int productionOrderId, bool hasAbsoluteComposition, bool hasValidReferenceNutrientAndValue, AnalysisValueCollection productionOrderAnalysis, NutrientConstraintCollection productionOrderNutrientConstraints, AnalysisValueCollection productAnalysis, NutrientConstraintCollection productNutrientConstraints)
        {
            ProductionOrderId = productionOrderId;
            HasAbsoluteComposition = hasAbsoluteComposition;
            HasValidReferenceNutrientAndValue = hasValidReferenceNutrientAndValue;

            // Each collection is checked in turn, so the first null argument is the one named in
            // the ArgumentNullException, and no instance is created with a missing collection.
            ProductionOrderAnalysis = productionOrderAnalysis ?? throw new ArgumentNullException(nameof(productionOrderAnalysis));
            ProductionOrderNutrientConstraints = productionOrderNutrientConstraints ?? throw new ArgumentNullException(nameof(productionOrderNutrientConstraints));
            ProductAnalysis = productAnalysis ?? throw new ArgumentNullException(nameof(productAnalysis));
            ProductNutrientConstraints = productNutrientConstraints ?? throw new ArgumentNullException(nameof(productNutrientConstraints));
        }

        /// <summary>
        /// Get-only throughout, so the result cannot change after it has been built.
        /// </summary>
        public int ProductionOrderId { get; }
        public bool HasAbsoluteComposition { get; }
        public bool HasValidReferenceNutrientAndValue { get; }
        public AnalysisValueCollection ProductionOrderAnalysis { get; }
        public NutrientConstraintCollection ProductionOrderNutrientConstraints { get; }
        public AnalysisValueCollection ProductAnalysis { get; }
        public NutrientConstraintCollection ProductNutrientConstraints { get; }
    }
}
