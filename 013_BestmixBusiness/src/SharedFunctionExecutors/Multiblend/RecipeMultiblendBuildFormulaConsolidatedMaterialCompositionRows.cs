/*
 * Builds consolidated material composition rows for one formula, whose id comes from args.Int, in
 * the multiblend dimension that is currently selected. After syncing the client-side shared state,
 * a helper consolidates the main formula's composition. Execute then adds up each material's
 * visual consumption over every tree node where that material appears. When the previous solution
 * is being compared and exists, it also fills the previous-solution amounts and consumption. If a
 * linked active product applies, TryGetLinkedMainActiveProduct,
 * GetLinkedProductVisualAmountPercentageMainByTypedIds, UpdateLinkedProductVisualAmountPercentage
 * and FillInProductOnlyMaterials run in that order. Together they add the product's percentages
 * and differences, and append rows for materials that only the product contains.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Nodes;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using System;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
    [ExecutesSharedFunction(nameof(RecipeMultiblendBuildFormulaConsolidatedMaterialCompositionRows), false)]
    public class RecipeMultiblendBuildFormulaConsolidatedMaterialCompositionRows : BestmixSharedFunctionExecutor<Domain.DomainObjects.Multiblend.RecipeMultiblend>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            Ensure.That(BusinessServices.Context is INorrorelClientContext, $"{nameof(RecipeMultiblendSharedState)} needs to remain client side and PassThroughObject is NOT serialized over the wire");
            Ensure.NotNull(args.PassThroughObject, $"SharedFunction {nameof(RecipeMultiblendBuildFormulaConsolidatedMaterialCompositionRows)} requires {nameof(RecipeMultiblendSharedState)}");
            var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
            Ensure.That(args.Int.HasValue, $"SharedFunction {nameof(RecipeMultiblendBuildFormulaConsolidatedMaterialCompositionRows)} requires recipe id to initialize");
            int formulaId = args.Int!.Value;
            var rowCollection = new RecipeMultiblendConsolidatedMaterialCompositionRowCollection();
            await sharedState.SyncDataForOptimization();
            // Starts true only when the entity asks for the comparison and previous-solution data
            // exists. It is narrowed again once the lookup for this formula is done.
            var compareWithPreviousSolution = Entity.CompareWithPreviousSolution && sharedState.PreviousSolutionData.PreviousSolutionFormulaComposition.HasPreviousSolutionData;
            var materialsHelper = new Helpers.Multiblend.RecipeMultiblendMaterialsHelper(BusinessServices, sharedState, Entity);
            var unitConverter = await UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices);
            // Converts the unit-system value 0.01 to base units. The result is passed to every
            // per-node consumption calculation below.
            double? factorVisualAmountAbsoluteMain = unitConverter.ConvertValueFromUnitSystemToBase(0.01);
            var currentDimensionId = sharedState.CurrentDimensionId;
            var dimensionData = await sharedState.Dimensions.GetDimensionData(currentDimensionId);
            // First() throws if no main formula is found for the requested id.
            var mainFormula = sharedState.Dimensions.GetMainFormulasByRecipeIdsWithoutSyncData(Entity, currentDimensionId, new List<int> { formulaId }).First();
            var formulaDataHelper = new Helpers.Multiblend.FormulaDataConsolidatedCompositionHelper(BusinessServices);
            var consolidatedCompositionRows = formulaDataHelper.ConsolidateComposition(Entity, mainFormula, sharedState.GlobalFormulaRelatedData.MultiblendFormulaCache, dimensionData.DimensionFormulaRelatedData, dimensionData.Formulas, out Dictionary<int, Dictionary<int, VisualConsolidatedAmounts>> _);
            RecipeMultiblendPreviousSolutionFormulaCompositionValues? previousSolutionFormulaCompositionValuesByMainFormulaTypedId = null;
            Dictionary<int, VisualConsolidatedAmounts>? visualConsolidatedAmountAbsoluteAndPercentageByMaterialId = null;
            if (compareWithPreviousSolution)
            {
                // Walks the nested lookup by dimension id, then site id, then the formula's typed
                // id. A missing key at any level gives null.
                previousSolutionFormulaCompositionValuesByMainFormulaTypedId = sharedState.PreviousSolutionData.PreviousSolutionFormulaComposition.FormulaCompositionValuesByFormulaTypedIdBySiteIdByDimensionId
                    .GetValueForKey(currentDimensionId)?.GetValueForKey(mainFormula.SiteId)?.GetValueForKey(mainFormula.GetTypedId());
                // Turns the comparison off when this formula has no previous-solution entry, so
                // the loop below skips all previous-solution work.
                compareWithPreviousSolution = previousSolutionFormulaCompositionValuesByMainFormulaTypedId != null;
                // This dereferences CompositionValuesByNodeId directly, so it runs only when the
                // lookup above found a value.
                if (compareWithPreviousSolution)
                    visualConsolidatedAmountAbsoluteAndPercentageByMaterialId = formulaDataHelper.GetVisualConsolidatedAmountsByIngredientId(mainFormula, dimensionData.DimensionFormulaRelatedData, previousSolutionFormulaCompositionValuesByMainFormulaTypedId!.CompositionValuesByNodeId, dimensionData.Formulas);
            }
            var isPercentual = mainFormula.IsPercentual;
            // Null when the dimension has no forecast list or no forecast value for this recipe.
            // The consumption calculation receives it as-is.
            var forecastValue = dimensionData.ForecastList?.ForecastValues.Find(BestmixDomainType.Recipe.Name, formulaId);
            var evaporationFactor = mainFormula.EvaporationFactor;
            var tree = dimensionData.DimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId.GetValueForKey(mainFormula.Model.TypedId);
            foreach (RecipeMultiblendConsolidatedMaterialCompositionRow row in consolidatedCompositionRows)
            {
                var id = row.MaterialTypedId;
                double visualConsumption = 0;
                double compareWithPreviousSolution_visualConsumption = 0;
                var visualAmountMainNodeDatas = dimensionData.DimensionFormulaRelatedData.VisualAmountsMainByMainFormulaTypedId.GetValueForKey(mainFormula.Model.TypedId);
                // A material can sit on several nodes of the tree, so its consumption is the sum
                // over those nodes, and a null node result counts as 0. For example, nodes
                // yielding 2.5 and null give 2.5.
                foreach (int nodeId in tree.GetNodeIdsForTypedId(id))
                {
                    VisualAmountsMainNodeData visualAmountMainNodeData = visualAmountMainNodeDatas.GetValueForKey(nodeId);
                    double evaporationFactorParent = visualAmountMainNodeData.EvaporationFactorParent;

                    double? visualConsumptionForNode = Helpers.Multiblend.RecipeMultiblendMaterialsHelper.CalculateConsumptionForNode(forecastValue, visualAmountMainNodeData, isPercentual, evaporationFactor, evaporationFactorParent, factorVisualAmountAbsoluteMain);
                    visualConsumption += visualConsumptionForNode ?? 0;
                    if (compareWithPreviousSolution)
                    {
                        double? compareWithPreviousSolution_visualConsumptionForNode = previousSolutionFormulaCompositionValuesByMainFormulaTypedId?.CompositionValuesByNodeId.GetValueForKey(nodeId).VisualConsumption;
                        compareWithPreviousSolution_visualConsumption += compareWithPreviousSolution_visualConsumptionForNode ?? 0;
                    }
                }
                row.VisualConsumption = visualConsumption;
                if (compareWithPreviousSolution)
                {
                    // The previous amounts are keyed by MaterialId, not by typed id. They come
                    // from the dictionary built above, which exists only when the comparison is
                    // still on.
                    row.VisualPreviousSolutionAmountAbsolute = visualConsolidatedAmountAbsoluteAndPercentageByMaterialId.GetValueForKey(row.MaterialId).VisualAmountAbsolute;
                    row.VisualPreviousSolutionAmountPercentage = visualConsolidatedAmountAbsoluteAndPercentageByMaterialId.GetValueForKey(row.MaterialId).VisualAmountPercentage;
                    row.VisualPreviousSolutionConsumption = compareWithPreviousSolution_visualConsumption;
                }
            }
            var (hasLinkedActiveProduct, linkedMainActiveProduct) = await TryGetLinkedMainActiveProduct(sharedState, dimensionData, mainFormula, currentDimensionId);
            if (hasLinkedActiveProduct)
            {
                var linkedProductTree = dimensionData.DimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId.GetValueForKey(linkedMainActiveProduct.Model.TypedId);
                var linkedProductVisualAmountPercentageMainByTypedIds = GetLinkedProductVisualAmountPercentageMainByTypedIds(dimensionData.DimensionFormulaRelatedData, linkedProductTree, linkedMainActiveProduct);
                // UpdateLinkedProductVisualAmountPercentage removes every entry it matches to an
                // existing row. The check after it therefore sees only materials that appear in
                // the product alone. If all entries matched, no extra rows are added.
                if (linkedProductVisualAmountPercentageMainByTypedIds.IsNotNullOrEmpty())
                {
                    UpdateLinkedProductVisualAmountPercentage(consolidatedCompositionRows, linkedProductVisualAmountPercentageMainByTypedIds);
                    if (linkedProductVisualAmountPercentageMainByTypedIds.IsNotNullOrEmpty())
                    {
                        FillInProductOnlyMaterials(consolidatedCompositionRows, linkedProductVisualAmountPercentageMainByTypedIds, sharedState.GlobalFormulaRelatedData.MultiblendFormulaCache);
                    }
                }
            }
            rowCollection.AddRange(consolidatedCompositionRows);
            return FunctionResponse.Ok(rowCollection);
        }

        /// <summary>
        /// Returns a linked product only when the compare-with-production check passes and the
        /// optimization is not simply a loaded one, meaning the status is not Loaded or loaded
        /// results are used. A main formula that is itself a product counts as its own linked
        /// product. Otherwise the product is looked up in the dimension. Its consumption is
        /// initialized when the MaterialStates phase is dirty, so that its visual amounts exist
        /// before they are read.
        /// </summary>
        private async Task<(bool, FormulaData?)> TryGetLinkedMainActiveProduct(RecipeMultiblendSharedState sharedState, RecipeMultiblendDimensionData dimensionData, FormulaData mainFormula, int dimensionId)
        {
            var checkCompareWithProduction = Helpers.Multiblend.RecipeMultiblendDataHelper.CheckCompareWithProduction(BusinessServices.Context.Permissions, Entity);
            var usesSavedProjectOptimization = sharedState.ProjectOptimizationStatus != BestmixFormulaOptimizationStatus.Loaded || sharedState.UsesLoadedResults;
            bool hasLinkedActiveProduct = false;
            FormulaData linkedActiveProduct = null;
            if (checkCompareWithProduction && usesSavedProjectOptimization)
            {
                if (mainFormula.IsProduct)
                {
                    linkedActiveProduct = mainFormula;
                    hasLinkedActiveProduct = true;
                }
                else
                {
                    hasLinkedActiveProduct = sharedState.Dimensions.TryGetLinkedActiveProductWithoutSyncData(mainFormula.Id, dimensionId, out linkedActiveProduct);
                }
                if (hasLinkedActiveProduct && linkedActiveProduct.InitializationPhase.IsDirty(FormulaInitializationPhase.MaterialStates))
                {
                    var formulaDataHelper = new Helpers.Multiblend.FormulaDataHelper(BusinessServices, null);
                    await formulaDataHelper.InitializeRecipeModelsConsumption(Entity, dimensionId, new List<FormulaData> { linkedActiveProduct }, dimensionData.ForecastList, dimensionData.Formulas, sharedState.GlobalFormulaRelatedData, dimensionData.DimensionFormulaRelatedData, sharedState.ExternalConstraintsById, sharedState.INutrientsById);
                }
            }
            return (hasLinkedActiveProduct, linkedActiveProduct);
        }

        /// <summary>
        /// Adds up VisualAmountPercentageMain per ingredient typed id over all non-root nodes of
        /// the product's tree, and skips non-ingredient nodes. The addition uses nullable doubles,
        /// so one null makes the total null. For example, 10 plus null gives null, not 10.
        /// </summary>
        private Dictionary<NorrorelTypedId, double?> GetLinkedProductVisualAmountPercentageMainByTypedIds(RecipeMultiblendDimensionFormulaRelatedData DimensionFormulaRelatedData, MaterialTree tree, FormulaData mainActiveProduct)
        {
            Dictionary<NorrorelTypedId, double?> linkedProductVisualAmountPercentageMainByTypedIds = new Dictionary<NorrorelTypedId, double?>();

            var visualAmountMainNodeDatas = DimensionFormulaRelatedData.VisualAmountsMainByMainFormulaTypedId[mainActiveProduct.Model.TypedId];
            foreach (var node in tree.TreeNodesWithoutRoot)
            {
                NorrorelTypedId materialTypedId = tree.GetTypedIdForNodeId(node.NodeId);
                if (materialTypedId.IsIngredient())
                {
                    double? visualAmountPercentageMain = visualAmountMainNodeDatas[node.NodeId].VisualAmountPercentageMain;
                    if (linkedProductVisualAmountPercentageMainByTypedIds.ContainsKey(materialTypedId))
                    {
                        linkedProductVisualAmountPercentageMainByTypedIds[materialTypedId] = linkedProductVisualAmountPercentageMainByTypedIds[materialTypedId] + visualAmountPercentageMain;
                    }
                    else
                    {
                        linkedProductVisualAmountPercentageMainByTypedIds.Add(materialTypedId, visualAmountPercentageMain);
                    }
                }
            }
            return linkedProductVisualAmountPercentageMainByTypedIds;
        }

        /// <summary>
        /// For each row whose material the product also contains, this sets the linked percentage
        /// and the difference, which is the row's percentage minus the product's. For example, 12.0
        /// and 10.5 give 1.5. Matched entries are removed from the caller's dictionary, which the
        /// later fill-in step relies on.
        /// </summary>
        private void UpdateLinkedProductVisualAmountPercentage(List<RecipeMultiblendConsolidatedMaterialCompositionRow> consolidatedCompositionRows, Dictionary<NorrorelTypedId, double?> linkedProductVisualAmountPercentageMainByTypedIds)
        {
            foreach (var row in consolidatedCompositionRows)
            {
                NorrorelTypedId materialTypedId = row.MaterialTypedId;
                if (linkedProductVisualAmountPercentageMainByTypedIds.ContainsKey(materialTypedId))
                {
                    var linkedProductVisualAmountPercentageMain = linkedProductVisualAmountPercentageMainByTypedIds.GetValueForKey(materialTypedId);
                    linkedProductVisualAmountPercentageMainByTypedIds.Remove(materialTypedId);
                    row.LinkedProductVisualAmountPercentage = linkedProductVisualAmountPercentageMain;
                    row.LinkedProductVisualAmountPercentageDiff = row.VisualAmountPercentage - linkedProductVisualAmountPercentageMain;
                }
            }
        }

        /// <summary>
        /// Appends a row for each ingredient still left in the dictionary, meaning it is in the
        /// linked product but not in the formula. Each such row starts from empty visual amounts
        /// and gets only the linked percentage, so no difference is set.
        /// </summary>
        private void FillInProductOnlyMaterials(List<RecipeMultiblendConsolidatedMaterialCompositionRow> consolidatedCompositionRows, Dictionary<NorrorelTypedId, double?> linkedProductVisualAmountPercentageMainByTypedIds, Domain.Dtos.Formulas.FormulaCache multiblendFormulaCache)
        {
            // A customer overlay is looked up only when the entity has a positive customer id.
            // Otherwise the overlay description stays null.
            var customerOverlayByIngredientId = Entity.CustomerId > 0 ? multiblendFormulaCache.CustomerOverlayByCustomerId.GetValueForKey(Entity.CustomerId) : null;
            foreach (var kvp in linkedProductVisualAmountPercentageMainByTypedIds)
            {
                var productOnlyIngredientTypedId = kvp.Key;
                // The ingredient's list object is read from the cache by the numeric part of its
                // typed id.
                var listIngredient = BusinessServices.ListObjectCache.Get<Bestmix.Domain.ListObjects.ListIngredient>(productOnlyIngredientTypedId.Id);
                var ingredientCustomerOverlayDescription = customerOverlayByIngredientId?.GetValueForKey(listIngredient.Id)?.OverlayDescription;
                var row = new RecipeMultiblendConsolidatedMaterialCompositionRow(listIngredient)
                    .SetVisualValuesWithConstraint(null, new VisualConsolidatedAmounts(), ingredientCustomerOverlayDescription);
                row.LinkedProductVisualAmountPercentage = kvp.Value;
                consolidatedCompositionRows.Add(row);
            }
        }
    }
}
