/*
 * Sets the multiblend's batch weight through the common SetBatchWeight shared function and
 * visualizes it on the entity. If a multiblend shared state was passed and the call succeeded, the
 * shared state is synchronized and the new batch weight is pushed as an override onto the formulas
 * of the current dimension. Sub-recipes are handled before main recipes. When the permission check
 * for comparing with production passes, products are handled the same way, sub-products before
 * main products. Each valid main formula whose related data is populated then recomputes its
 * visual amounts, its main amounts, its external sums and its rounded weights.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Enums;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.Trackers.Multiblend;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
    [ExecutesSharedFunctionAttribute("RecipeMultiblendSetBatchWeight")]
    public sealed class RecipeMultiblendSetBatchWeight : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
            // `as` yields null when no shared state, or one of another type, is passed; the batch
            // weight is still set and visualized, and only the propagation to formulas is skipped.
            var sharedState = args.PassThroughObject as RecipeMultiblendSharedState;
            var batchWeightHelper = new BatchWeightHelper(BusinessServices);
            var response = await base.ExecuteSharedFunction(SharedFunction.SetBatchWeight, this.Entity, args);
            // Runs whatever the response, including a failed or null one.
            await batchWeightHelper.VisualizeBatchWeight(this.Entity);
            // Propagation needs all three: shared state present, a response, and a successful
            // response.
            if (sharedState != null && response != null && response.Success)
            {
                // First synchronize changes to RecipeMultiblend back to dimension data to ensure we have the correct BatchWeight in dimension data
                await sharedState.SyncDataForOptimization();
                var dimensionData = await sharedState.Dimensions.GetDimensionData(sharedState.CurrentDimensionId);
                // set batch weight override for entire tree
                var (recipes, products) = dimensionData.Formulas.Values.Partition(f => f.IsRecipe);
                // Only IsMainRecipe == true counts as main, so a null IsMainRecipe puts the recipe
                // among the sub-formulas.
                var (mains, subFormulas) = recipes.Partition(r => r.Model.IsMainRecipe == true);

                // The override is the entity's BatchWeight only when its batch weight source is
                // Multiblend; for example, source Multiblend with BatchWeight 1000 sets 1000 on
                // every formula visited. Any other source gives null, which clears the override on
                // each of them.
                var batchWeightOverride = this.Entity.BatchWeightSourceName == BestmixBatchWeightSource.Multiblend.Name ? this.Entity.BatchWeight : null;

                var visualValuesHelper = new FormulaDataVisualValuesHelper(BusinessServices);

                // Sub-formulas come first, so every main recipe is recalculated after all
                // sub-formulas already carry the new override.
                foreach (var formula in subFormulas.Concat(mains))
                {
                    await ApplyFormulaBatchWeightOverride(this.Entity, formula, batchWeightOverride, sharedState, dimensionData, visualValuesHelper, batchWeightHelper);
                }

                // Also update products if user has permission to compare with production
                if (RecipeMultiblendDataHelper.CheckCompareWithProduction(BusinessServices.Context.Permissions, this.Entity))
                {
                    var (mainProducts, subProducts) = products.Partition(p => p.IsMainFormula);
                    // The same ordering is used for products, sub-products before main products.
                    foreach (var product in subProducts.Concat(mainProducts))
                    {
                        await ApplyFormulaBatchWeightOverride(this.Entity, product, batchWeightOverride, sharedState, dimensionData, visualValuesHelper, batchWeightHelper);
                    }
                }
            }
            return response;
        }

        /// <summary>
        /// The override is always assigned, even to formulas that are then not recalculated.
        /// Recalculation runs only for a valid main formula whose FormulaRelatedDataPopulated phase
        /// is not dirty. The steps run in order: visualize the batch weight, compute visual
        /// amounts, compute main amounts, compute the external sum, and finally compute rounded
        /// weights.
        /// </summary>
        private async Task ApplyFormulaBatchWeightOverride(RecipeMultiblend entity, FormulaData formula, double? batchWeightOverride, RecipeMultiblendSharedState sharedState, RecipeMultiblendDimensionData dimensionData, FormulaDataVisualValuesHelper visualValuesHelper, BatchWeightHelper batchWeightHelper)
        {
            formula.BatchWeightOverride = batchWeightOverride;
            if (formula.IsValidMainFormula && !formula.InitializationPhase.IsDirty(FormulaInitializationPhase.FormulaRelatedDataPopulated))
            {
                await batchWeightHelper.VisualizeBatchWeight(formula);
                var calculateCompositionAmountsHelper = new FormulaDataCalculateCompositionAmountsHelper(BusinessServices);
                // The only stored value to take into account in the next call is the BatchWeightOverride.
                await calculateCompositionAmountsHelper.CalculateVisualAmounts(formula, dimensionData.DimensionFormulaRelatedData, dimensionData.Formulas);
                var mainByParent = dimensionData.DimensionFormulaRelatedData.VisualAmountsMainByMainFormulaTypedId;
                // The indexer assignment replaces any earlier entry for this formula's TypedId or
                // adds a new one.
                mainByParent[formula.Model.TypedId] = await calculateCompositionAmountsHelper.CalculateVisualAmountsMain(formula, dimensionData.DimensionFormulaRelatedData, dimensionData.Formulas);
                // Uses the shared state's external constraints and multiblend formula cache, so
                // the external sums follow the newly stored main amounts.
                calculateCompositionAmountsHelper.CalculateVisualAmountsExternalSum(entity, formula, sharedState.ExternalConstraintsById, sharedState.GlobalFormulaRelatedData.MultiblendFormulaCache, dimensionData.DimensionFormulaRelatedData, dimensionData.Formulas);
                var calculateVisualValuesHelper = new FormulaDataCalculateProductionPropertiesHelper(formula, formula, sharedState.GlobalFormulaRelatedData, visualValuesHelper);
                // roundProduct is false, so product rounding is not requested here.
                await calculateVisualValuesHelper.CalculateRoundedWeights(roundProduct: false);
            }
        }
    }
}
