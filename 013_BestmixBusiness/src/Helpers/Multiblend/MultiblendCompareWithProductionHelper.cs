/*
 * Recomputes the compare-with-production data of one multiblend dimension. Formulas are taken from
 * the mapped dimension, while linked products, forecasts and results belong to the requested
 * dimension. Each valid main formula is matched to its linked active product, which must itself be
 * a valid main formula. Then two flags on the dimension's CompareWithProduction data decide the
 * work: one fills visual material consumption per tree node and recipe, the other recalculates
 * prices from each product's composition. Each flag is set back to false after its pass, so a
 * repeated call does nothing until a flag is set again.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Nodes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.Helpers.Multiblend
{
    public class MultiblendCompareWithProductionHelper
    {
        private readonly FormulaDataHelper _formulaDataHelper;
        /// <summary>
        /// The same price converter instance is also handed to the CostsHelper, so direct
        /// conversions here and cost calculations use one unit setup.
        /// </summary>
        private UnitConverterPrice _priceConverter;
        private readonly CostsHelper _costsHelper;
        private UnitConverterComposition _unitConverterComposition;

        /// <summary>
        /// Private, so instances come only from CreateInstance, which builds the converters
        /// asynchronously.
        /// </summary>
        private MultiblendCompareWithProductionHelper(FormulaDataHelper formulaDataHelper, 
            UnitConverterComposition unitConverterComposition, UnitConverterPrice priceConverter, 
            CostsHelper costsHelper)
        {
            _formulaDataHelper = formulaDataHelper;
            _unitConverterComposition = unitConverterComposition;
            _priceConverter = priceConverter;
            _costsHelper = costsHelper;
        }

        public static async Task<MultiblendCompareWithProductionHelper> CreateInstance(IBestmixSharedBusinessServices businessServices)
        {
            var formulaDataHelper = new FormulaDataHelper(businessServices);
            var unitConverterComposition = await UnitConverterFactory.BuildUnitCompositionConverter(businessServices);
            var priceConverter = await UnitConverterFactory.BuildUnitPriceConverter(businessServices);
            // The price converter must be built before this line because CostsHelper takes it as a
            // constructor argument.
            var costsHelper = new CostsHelper(businessServices, priceConverter);

            return new MultiblendCompareWithProductionHelper(formulaDataHelper, unitConverterComposition, priceConverter, costsHelper);
        }

        public async Task CalculateCompareWithProduction(int dimensionId, RecipeMultiblend multiblend, RecipeMultiblendSharedState sharedState)
        {
            var dimensionData = await sharedState.Dimensions.GetDimensionData(dimensionId);

            var dimensionHelper = new RecipeMultiblendDimensionHelper(multiblend);

            // The project formulas come from this mapped id, but linked products and stored
            // results use the original dimensionId.
            var dimensionIdThatCanHaveSyncProduct = dimensionHelper.GetMappedDimensionId(dimensionId);

            // When neither flag is set, the method returns without doing any work.
            if (dimensionData.CompareWithProduction.RecalculateProductConsumption || dimensionData.CompareWithProduction.RecalculateProductPrices)
            {
                var forecastList = dimensionData.ForecastList;

                // Bepaal dimensies waarop de formules waarop de lineaire lookup actief is geimplementeerd worden. Alleen hierop kan namelijk hetgeen in Compare With Production gekozen wordt doorgetrokken worden. Syncen naar bijvoorbeeld multiblendpricing of multiblendvariety is in principe niet mogelijk
                var formulaProjectFormulas = dimensionHelper.GetProjectFormulas(dimensionIdThatCanHaveSyncProduct);

                // Yields (recipe id, forecast) pairs, where the forecast is looked up by formula
                // type name and entity id. It is null when there is no forecast list or no match.
                // Distinct drops repeated identical pairs.
                var validFormulasWithForecast = formulaProjectFormulas.Where(x => x.IsValidMainFormula).Select(x => (x.Id, forecastValue: forecastList?.ForecastValues.Find(x.FormulaTypeName, x.EntityId))).Distinct().ToList();

                // Holds only recipes whose linked active product is itself a valid main formula;
                // recipes without one are skipped in both passes.
                Dictionary<int, FormulaData> linkedProductByRecipeId = [];

                foreach (var (recipeId, __) in validFormulasWithForecast)
                {
                    if (sharedState.Dimensions.TryGetLinkedActiveProductWithoutSyncData(recipeId, dimensionId, out var linkedFormula) && linkedFormula.IsValidMainFormula)
                    {
                        linkedProductByRecipeId.Add(recipeId, linkedFormula);
                    }
                }

                if (dimensionData.CompareWithProduction.RecalculateProductConsumption)
                {
                    MultiblendForecastHelper.GetMinimumForecast(multiblend, false);

                    // Only products whose ComputedRecipeModel phase is dirty are initialized, so
                    // models that are already up to date are not recomputed.
                    var linkedProductsWithInvalidInitializationPhase = linkedProductByRecipeId.Values.Where(x => x.InitializationPhase.IsDirty(FormulaInitializationPhase.ComputedRecipeModel)).ToList();

                    if (linkedProductsWithInvalidInitializationPhase.Any())
                    {
                        await _formulaDataHelper.InitializeRecipeModelsConsumption(multiblend, dimensionId, linkedProductsWithInvalidInitializationPhase, dimensionData.ForecastList, dimensionData.Formulas, sharedState.GlobalFormulaRelatedData, dimensionData.DimensionFormulaRelatedData, sharedState.ExternalConstraintsById, sharedState.INutrientsById);
                    }

                    // The value 0.01 in the selected unit system is converted to the base unit
                    // once and passed unchanged for every node.
                    var oneSecentInBaseUnit = _unitConverterComposition.ConvertValueFromUnitSystemToBase(0.01);

                    var formulaDatasById = dimensionData.Formulas;

                    foreach (var (recipeId, forecastValue) in validFormulasWithForecast)
                    {
                        if (linkedProductByRecipeId.TryGetValue(recipeId, out var formula))
                        {
                            var isPercentual = formula.IsPercentual;
                            var amountsByVisualProductNodeId = dimensionData.DimensionFormulaRelatedData.VisualAmountsMainByMainFormulaTypedId[formula.Model.TypedId];
                            var materialTree = dimensionData.DimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId.GetValueForKey(formula.Model.TypedId);

                            // int.MinValue serves as a starting value that no real parent id is
                            // expected to equal, so the first node always resolves its parent's
                            // evaporation factor.
                            var previousParentNodeId = int.MinValue;
                            Dictionary<int, double> evaporationFactorByParentNodeId = [];
                            var compositeEvaporation = 1D;

                            foreach (var node in materialTree.TreeNodesWithoutRoot)
                            {
                                if(node.ParentNodeId != previousParentNodeId)
                                {
                                    // The old value is saved first because TryGetValue sets its
                                    // out variable to 0 when the key is missing.
                                    var compositeEvaporationOld = compositeEvaporation;

                                    if (!evaporationFactorByParentNodeId.TryGetValue(node.ParentNodeId, out compositeEvaporation))
                                    {
                                        // The cumulative factor for the root parent (id 0) is 1.
                                        // Otherwise it is the previous group's factor times the
                                        // evaporation factor of the parent's formula. Example:
                                        // parent 5 under the root with factor 0.9 gives 0.9; its
                                        // child group under parent 8 with factor 0.8 gives 0.72.
                                        // This depends on the tree listing a parent's group right
                                        // after its own parent's group.
                                        compositeEvaporation = node.ParentNodeId == 0 ? 1D : compositeEvaporationOld * FormulaDataMaterialTreeHelper.GetFormulaForNodeId(node.ParentNodeId, materialTree, formulaDatasById).EvaporationFactor;

                                        // Factors are cached per parent, so a parent seen again
                                        // later is not multiplied a second time.
                                        evaporationFactorByParentNodeId.Add(node.ParentNodeId, compositeEvaporation);
                                    }

                                    previousParentNodeId = node.ParentNodeId;
                                }

                                var typedIdNode = materialTree.GetTypedIdForNodeId(node.NodeId);

                                var amounts = amountsByVisualProductNodeId.GetValueForKey(node.NodeId);

                                // The forecast's VisualValue is passed as null when the recipe has
                                // no forecast.
                                var productConsumption = RecipeMultiblendDataHelper.CalculateVisualMaterialConsumption(new CompositionValue(typedIdNode) 
                                { 
                                    VisualAmountAbsoluteFE = amounts.VisualAmountAbsoluteMain, 
                                    VisualAmountPercentageFE = amounts.VisualAmountPercentageMain 
                                }, oneSecentInBaseUnit, isPercentual, forecastValue?.VisualValue, formula.EvaporationFactor, compositeEvaporation);

                                // Results are keyed first by product node id and then by recipe
                                // id, creating the inner dictionary for a node on first use.
                                dimensionData.CompareWithProduction.VisualProductConsumptionByRecipeIdByProductNodeId.GetOrAddValueForKey(node.NodeId, () => []).Add(recipeId, productConsumption);
                            }
                        }
                    }

                    // Cleared only after every linked product has been processed.
                    dimensionData.CompareWithProduction.RecalculateProductConsumption = false;
                }

                if (dimensionData.CompareWithProduction.RecalculateProductPrices)
                {
                    // One price unit in the selected system is converted to its base value, which
                    // is then used for every product.
                    var onePpmInSelectedUnit = _priceConverter.ConvertValueFromUnitSystemToBase(1D, null, 0, true);

                    var onePpmValue = onePpmInSelectedUnit.Value;

                    foreach (var formula in linkedProductByRecipeId.Values)
                    {
                        // Falls back to 0 when there is no forecast list or no entry for the
                        // product's recipe id.
                        var forecast = forecastList?.ForecastValues.Find(BestmixDomainType.Recipe.Name, formula.RecipeId)?.Value ?? 0;

                        RecipeMultiblendDataHelper.CalculatePricesFromFormulaComposition(onePpmValue, forecast, formula, dimensionData.Formulas, dimensionData.DimensionFormulaRelatedData.PricesCacheBySiteAndPriceListId, dimensionData.IngredientPricelistId, _costsHelper);
                    }

                    // Cleared after every linked product's prices are recalculated, so this pass
                    // does not run again until the flag is set.
                    dimensionData.CompareWithProduction.RecalculateProductPrices = false;
                }
            }
        }
    }
}
