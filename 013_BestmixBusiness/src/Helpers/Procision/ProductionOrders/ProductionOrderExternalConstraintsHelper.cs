/*
 * Builds the external material constraints shown for a production order, and derives a reference
 * factor from such constraints or from the product analysis. GetExternalConstraintCollection pairs
 * every external constraint in the shared state with the order's own values, makes default entries
 * where the order has none, scales their limits into display units, and keeps only the requested
 * subtypes. CalculateReferenceExternalConstraintFactor reads either one nutrient value of the
 * product analysis or the display percentage of one constraint.
 */
namespace Bestmix.Business.Helpers.Procision.ProductionOrders
{
    using Bestmix.Business.Calculation;
    using Bestmix.Business.SharedFunctionExecutors;
    using Bestmix.Domain.NorrorelEnums;
    using Bestmix.Domain.Blobs;
    using Bestmix.Domain.DomainObjects;
    using Bestmix.Domain.DomainObjects.Formulas;
    using Bestmix.Domain.DomainObjects.Procision;
    using Bestmix.Domain.Dtos.Procision;
    using System;
    using System.Linq;
    using System.Threading.Tasks;

    public static class ProductionOrderExternalConstraintsHelper
    {
        public static async Task<ExternalMaterialConstraintCollection> GetExternalConstraintCollection(ProductionOrder productionOrder, ProductionOrderSharedState sharedState, IBestmixSharedBusinessServices businessServices, params string[] externalConstraintTypes)
        {
            var externalConstraintCollection = new ExternalMaterialConstraintCollection();
            // A null order gives an empty collection, and the shared state is then not read.
            if (productionOrder is not null)
            {
                var mainProduct = sharedState.Product;
                var productionOrderProduct = sharedState.ProductsById[productionOrder.ProductId];
                var unitConverterComposition = await UnitConverterFactory.BuildUnitCompositionConverter(businessServices);
                var unitConverterNutrient = await UnitConverterFactory.BuildUnitNutrientConverter(businessServices);
                Func<double?, double?> convertReferenceValueFromBase = value =>
                    FormulaCompositionDisplayHelper.ConvertReferenceValueFromBase(mainProduct, unitConverterNutrient, value);

                // Left join on Id: every known external constraint yields at least one row, and
                // one row per matching order entry. Rows are sorted by Id. Where the order has no
                // entry, a new constraint is made whose type is Absolute for Ratio constraints and
                // AmountMain for all others.
                var orderedRows = sharedState.ExternalConstraintsById.Values
                    .GroupJoin(
                        productionOrder.ProductionOrderExternalMaterialConstraints,
                        externalConstraint => externalConstraint.Id,
                        externalMaterialConstraint => externalMaterialConstraint.Id,
                        (externalConstraint, leftJoined) => new { externalConstraint, leftJoined })
                    .SelectMany(
                        a => a.leftJoined.DefaultIfEmpty(),
                        (a, externalMaterialConstraint) => new { a, externalMaterialConstraint })
                    .OrderBy(a => a.a.externalConstraint.Id)
                    .Select(a => a.externalMaterialConstraint is null
                        ? new
                        {
                            externalConstraint = a.a.externalConstraint,
                            externalMaterialConstraint = new ExternalMaterialConstraint
                            {
                                Id = a.a.externalConstraint.Id,
                                ConstraintTypeName = a.a.externalConstraint.ExtraConstraintType == BestmixExternalMaterialConstraintType.Ratio
                                    ? BestmixFormulaExtraMaterialConstraintType.Absolute.Name
                                    : BestmixFormulaExtraMaterialConstraintType.AmountMain.Name
                            }
                        }
                        : new { a.a.externalConstraint, a.externalMaterialConstraint })
                    .ToList();

                orderedRows.ForEach(x =>
                {
                    // The factor is worked out per row because it depends on the row's subtype and
                    // constraint type; defaulted rows use the type chosen above.
                    var factor = FormulaCompositionDisplayHelper.MaterialConstraintFactorWithFactor100(mainProduct, productionOrderProduct, x.externalConstraint.DomainSubTypeName, x.externalMaterialConstraint.ConstraintType, convertReferenceValueFromBase, unitConverterComposition);

                    // Order entries are the objects held by the order itself, so these assignments
                    // change the order's constraints in place.
                    x.externalMaterialConstraint.ExtraConstraintTypeName = x.externalConstraint.ExtraConstraintType.Name;
                    x.externalMaterialConstraint.VisualMinimum = x.externalMaterialConstraint.Minimum * factor;
                    x.externalMaterialConstraint.VisualMaximum = x.externalMaterialConstraint.Maximum * factor;
                    x.externalMaterialConstraint.VisualLowerLimit = x.externalMaterialConstraint.LowerLimit * factor;
                    x.externalMaterialConstraint.VisualUpperLimit = x.externalMaterialConstraint.UpperLimit * factor;
                });

                // Filtering comes after scaling, so rows of other subtypes are scaled too. With no
                // types passed, the result is empty.
                externalConstraintCollection.AddRange(orderedRows
                    .Where(x => externalConstraintTypes.Contains(x.externalConstraint.DomainSubTypeName))
                    .Select(x => x.externalMaterialConstraint));
            }

            return externalConstraintCollection;
        }

        public static double CalculateReferenceExternalConstraintFactor(
            ExternalMaterialConstraintCollection externalMaterialConstraints,
            AnalysisValueCollection productAnalysis,
            int referenceExternalConstraintId,
            int procisionReferenceNutrientId,
            double evaporationFactor,
            bool recalculateDryMatter)
        {
            // A nonzero nutrient id takes precedence over the constraint id. Example: value 80
            // with evaporation factor 0.8 and recalculation on gives 100. A nutrient missing from
            // the analysis gives 0.
            if (procisionReferenceNutrientId != 0)
            {
                var factor = productAnalysis.FirstOrDefault(x => x.NutrientId == procisionReferenceNutrientId)?.ValueOnProduct ?? 0d;
                return recalculateDryMatter ? factor / evaporationFactor : factor;
            }

            // The percentage is turned into a fraction, e.g. 25 gives 0.25. A missing constraint
            // or a null percentage gives 0.
            return externalMaterialConstraints.FirstOrDefault(x => x.Id == referenceExternalConstraintId)?.VisualAmountPercentage / 100d ?? 0d;
        }
    }
}
