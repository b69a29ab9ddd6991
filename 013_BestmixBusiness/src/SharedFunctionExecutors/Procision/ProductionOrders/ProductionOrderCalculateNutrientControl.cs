/*
 * Builds the nutrient-control analysis for the production order in Entity from client-side shared
 * state passed in PassThroughObject, which supplies lots, formulas, products and other production
 * orders. Materials are paired with their lots and turned into a composition plus ingredient
 * overlays. That composition is analysed per ingredient and then converted into nutrient-control
 * rows. Rows tied to a lot get that lot's linked material type and id. When the Bool argument is
 * true, the rows are also merged per lot by ConsolidateNutrientControlData, and both lists are
 * returned together as one JSON response.
 */
using System.Collections.Concurrent;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Business.Helpers.Procision.ProductionOrders;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.NutrientControl;
using Bestmix.Domain.Dtos.Procision;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrders;
using Domain.DomainObjects.Procision;
using Calculation;

[ExecutesSharedFunction("ProductionOrderCalculateNutrientControl")]
public sealed class ProductionOrderCalculateNutrientControl : BestmixSharedFunctionExecutor<ProductionOrder>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "ProductionOrderSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction ProductionOrderCalculateNutrientControl requires ProductionOrderSharedState");

        // The cast expects the concrete ProductionOrderSharedState, so any other pass-through type
        // throws InvalidCastException.
        ProductionOrderSharedState sharedState = (ProductionOrderSharedState)args.PassThroughObject;
        // Nullable: only an explicit true requests the per-lot consolidation below, while false or
        // a missing value gives an empty consolidated list.
        bool? calculateConsolidatedComposition = args.Bool;
        
        
        var product = sharedState.Product;
        var formulaCache = sharedState.ProcisionFormulaCache;
        var lotsById = sharedState.LotsById;
        var productionOrderCache = sharedState.ProductionOrdersById;
        
        CompositionAnalysisCalculator compositionAnalysisCalculator = new(BusinessServices);
        


            // The materials of Entity are first paired with their lots and then reduced to a
            // composition and an overlay collection, so the same composition object feeds both the
            // ingredient analysis and the nutrient-control calculation.
            var (composition, entityIngredientOverlaysCollection) = ProductionOrderCalculateAnalysisHelper.GetAnalysisData(
                ProductionOrderCalculateAnalysisHelper.GetMaterialsWithLots(Entity,lotsById, productionOrderCache),
                product,
                sharedState.ProductsById,
                productionOrderCache);

            // The order's overlays are included; the inclusion rate factor of 1 below keeps
            // contributions unscaled.
            var ingredientAnalysis = await compositionAnalysisCalculator.GetIngredientAnalysis(
                composition,
                formulaCache,
                referenceNutrientId: Entity.ReferenceNutrientId,
                referenceNutrientBase: Entity.ReferenceNutrientBase,
                density: Entity.Density,
                entityIngredientOverlaysCollection: entityIngredientOverlaysCollection);
            var nutrientControlCompositionAnalysis = NutrientControlAnalysisCalculator.CalculateNutrientControlAnalysis(
                null,
                composition,
                ingredientAnalysis,
                1);

            // assign material type name & material id
            foreach (var row in nutrientControlCompositionAnalysis)
            {
                // Rows without a lot keep the material fields the calculator gave them. Each lot
                // id found here must be a key of lotsById, since it is read through the indexer.
                if (row.LotId.HasValue)
                {
                    var lot = lotsById[row.LotId.Value];
                    row.MaterialTypeName = lot.LinkedMaterialTypeName;
                    row.MaterialId = lot.LinkedMaterialId;
                }
            }
            

                
            var consolidated = calculateConsolidatedComposition == true
                ? ConsolidateNutrientControlData(
                    nutrientControlCompositionAnalysis)
                : [];

            ProductionOrderCalculateNutrientControlResponse response = new(nutrientControlCompositionAnalysis, consolidated);
            return FunctionResponse.Ok(new FunctionArgument().WithJsonObject(response));
    }
    /// <summary>
    /// Merges rows per lot and drops rows without a LotId. For each lot, the first row's analysis
    /// is cloned and the later rows' values are added onto it nutrient by nutrient. Cloning leaves
    /// the rows passed in unchanged, and those rows are also returned uncombined.
    /// </summary>
    private static List<ProductionOrderNutrientControlConsolidatedCompositionAnalysisValue> ConsolidateNutrientControlData(List<NutrientControlCompositionAnalysisValue> nutrientControlCompositionAnalysis)
    {
        List<ProductionOrderNutrientControlConsolidatedCompositionAnalysisValue>
            newAnalysis =
                [];
        foreach (var group in nutrientControlCompositionAnalysis.Where(x => x.LotId.HasValue)
                     .GroupBy(x => x.LotId.Value))
        {
            ProductionOrderNutrientControlConsolidatedCompositionAnalysisValue newCompositionAnalysisValue = new()
            {
                LotId = group.Key
            };
            using var groupEnum = group.GetEnumerator();
            // GroupBy never yields an empty group, so this first MoveNext always succeeds and
            // Current is the group's first row.
            groupEnum.MoveNext();
            var current = groupEnum.Current;
            newCompositionAnalysisValue.Analysis =
                NorrorelCloner.Clone(current.Analysis);
            while (groupEnum.MoveNext())
            {
                // Join matches on NutrientId, so a nutrient that appears in a later row but not in
                // the first row's analysis is not added to the merged result.
                foreach (var (x, y) in groupEnum.Current.Analysis.Join(
                             newCompositionAnalysisValue.Analysis, x => x.NutrientId, y => y.NutrientId,
                             (x, y) => (x, y)))
                {
                    // Null-aware sum: a null total takes the incoming value as it is, and
                    // otherwise a null incoming value counts as 0. Example: a null total plus 2.5
                    // gives 2.5, then plus 1.5 gives 4.0, and 2.5 plus null stays 2.5.
                    if (y.ContributionPercentage == null)
                        y.ContributionPercentage = x.ContributionPercentage;
                    else
                        y.ContributionPercentage += x.ContributionPercentage ?? 0;
                    if (y.DisplayContributionAbsolute == null)
                        y.DisplayContributionAbsolute = x.DisplayContributionAbsolute;
                    else
                        y.DisplayContributionAbsolute += x.DisplayContributionAbsolute ?? 0;
                }
            }
            
            newAnalysis.Add(newCompositionAnalysisValue);
        }
        return newAnalysis;
    }
}
