/*
 * Runs the calculation sequence for one main formula of a multiblend recipe dimension, and works
 * out the composition analysis that the evaporation factor and historical lookups rely on.
 * ExecuteFormulaCalculations can set the evaporation factor first. It then computes visual main
 * amounts, amounts, external visual sums and rounded weights, in that order, with helpers that
 * read and write the shared dimension data. The evaporation path splits contract-backed product
 * lines out of the composition and lowers the matching ingredient lines for a while. It calculates
 * the analysis through the two private CalculateAnalysis overloads and then puts the lines back.
 */
using System.Linq.Dynamic.Core;

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Client;
using Norrorel.Framework.Core;
using Norrorel.Framework.Core.Common;
using Norrorel.Framework.Service.Backend;

using Bestmix.Business.Calculation;
using Bestmix.Business.Calculation.Multiblend;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.Helpers.MultiBlend;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.IngredientTrees;
using Bestmix.Domain.Dtos.Multiblend.MaterialTreeJoins;
using Bestmix.Domain.Dtos.Multiblend.Nodes;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Multiblend;

namespace Bestmix.Business.Helpers.Multiblend
{
    public sealed partial class FormulaDataHelper
    {
        /// <summary>
        /// Works in place on mainFormula and the dimension data and returns nothing. Later steps
        /// read what earlier ones wrote, so the order of the calls below matters.
        /// </summary>
        public async Task ExecuteFormulaCalculations(FormulaData mainFormula, RecipeMultiblend entity, 
            RecipeMultiblendFormulaRelatedData globalFormulaRelatedData,
            RecipeMultiblendDimensionFormulaRelatedData dimensionFormulaRelatedData,
            IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId,
             Dictionary<int, INutrient> nutrientsById,
            IDictionary<int, ExternalConstraint> externalConstraintsById,
            bool disableCalculateAnalysisAndPrices, bool automaticRunEvaluationEquation,
            bool automaticRunFinancialEquation)
        {
            // Runs before any amount calculation, so the following steps see the evaporation
            // factor this sets on mainFormula.
            if (mainFormula.HasEvaporationTill)
            {
                await SetEvaporationFactor(entity, mainFormula, globalFormulaRelatedData, dimensionFormulaRelatedData, formulasByTypedId, nutrientsById);
            }
            Dictionary<NorrorelTypedId, Dictionary<int, VisualAmountsMainNodeData>> visualAmountsMainNodeDataByMainFormulaTypedId = dimensionFormulaRelatedData.VisualAmountsMainByMainFormulaTypedId;
            NorrorelTypedId key = mainFormula.Model.TypedId;
            Dictionary<int, VisualAmountsMainNodeData> visualAmountsMainNodeDatas = await _formulaDataCalculateCompositionAmountsHelper.CalculateVisualAmountsMain(mainFormula, dimensionFormulaRelatedData, formulasByTypedId);
            // Indexer assignment replaces any earlier entry for this formula, so running the
            // sequence again overwrites the stored amounts rather than throwing.
            visualAmountsMainNodeDataByMainFormulaTypedId[key] = visualAmountsMainNodeDatas;
            await _formulaDataCalculateCompositionAmountsHelper.CalculateAmounts(mainFormula, dimensionFormulaRelatedData, formulasByTypedId);
            _formulaDataCalculateCompositionAmountsHelper.CalculateVisualAmountsExternalSum(entity, mainFormula, externalConstraintsById, globalFormulaRelatedData.MultiblendFormulaCache, dimensionFormulaRelatedData, formulasByTypedId);
            // mainFormula is passed as both of the first two arguments. The false argument goes
            // straight to CalculateRoundedWeights.
            var formulaDataCalculateProductionPropertiesHelper = new FormulaDataCalculateProductionPropertiesHelper(mainFormula, mainFormula, globalFormulaRelatedData, _visualValuesHelper);
            await formulaDataCalculateProductionPropertiesHelper.CalculateRoundedWeights(false);
        }

        public async Task SetEvaporationFactor(RecipeMultiblend recipeMultiblend, FormulaData mainFormula,
            RecipeMultiblendFormulaRelatedData globalFormulaRelatedData, RecipeMultiblendDimensionFormulaRelatedData dimensionFormulaRelatedData,
            IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId, Dictionary<int, INutrient> nutrientsById
            )
        {
            // Null when no product dimension has the formula's DimensionId; the null tree is
            // passed on unchanged to the analysis.
            MaterialTree materialTree = recipeMultiblend.ProductDimensions.FirstOrDefault(a => a.Id == mainFormula.DimensionId)?.MaterialTree;
            // Starts with an empty set of used historical product ids; this public path does not
            // collect them.
            HasAnalysis hasAnalysis = await SetEvaporationFactor(recipeMultiblend, mainFormula, materialTree,
                globalFormulaRelatedData,
                dimensionFormulaRelatedData, formulasByTypedId, nutrientsById,
                usedHistoricalProductIds: new HashSet<int>());
            // The factor is set from the dry matter of the analysis worked out above.
            int? dryMatterNutrientId = _businessServices.ApplicationSettings.SystemNutrientDryMatterId;
            // A missing dry matter value in the analysis becomes 0 here.
            SetFormulaEvaporationFactor(mainFormula, hasAnalysis.Analysis.GetByNutrientId(dryMatterNutrientId.Value)?.PersistedValue ?? 0, 1);

        }
        /// <summary>
        /// Builds a temporary composition where each contract-backed product also appears as an
        /// extra line carrying the contract's analysis, computes the analysis of that composition,
        /// and always restores the formula's lines before returning.
        /// </summary>
        private async Task<HasAnalysis> SetEvaporationFactor(RecipeMultiblend recipeMultiblend, FormulaData mainFormula, MaterialTree materialTree,
            RecipeMultiblendFormulaRelatedData globalFormulaRelatedData,
            RecipeMultiblendDimensionFormulaRelatedData dimensionFormulaRelatedData,
            IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId,
            Dictionary<int, INutrient> nutrientsById, HashSet<int> usedHistoricalProductIds)
        {

            // May return the shared global cache itself; the reference check further down relies
            // on that.
            FormulaCache ingredientsById = globalFormulaRelatedData.MultiblendFormulaCache.ExtendWithWithIngredientsWithAnalysesOverlay(mainFormula.CustomerId, mainFormula.SiteId);
            // Lazily evaluated, so the division happens as the loop below pulls each item.
            // Example: a product line of 50 with an evaporation factor of 2 yields (its id, 25).
            IEnumerable<KeyValuePair<int, double>> multiblendContractIds = mainFormula
                .Composition
                .Where(a => a.IsProduct)
                .Select(a => new KeyValuePair<int, double>(a.MaterialTypedId.Id, a.Value!.Value / mainFormula.EvaporationFactor));

            Dictionary<int, Contract> multiblendContractsById = globalFormulaRelatedData.OverlayContracts.MultiblendContractsById;

            // The split works on a copy of the list, so added entries never reach
            // mainFormula.Composition. The existing line objects are shared, though, so the
            // subtraction below changes the formula's own lines until the analysis is done, when
            // their earlier values are put back.
            List<CompositionValueWithCustomerSite> composition = mainFormula.Composition.ToList();
            // Undo actions for the line changes made below, run in the finally block.
            List<Action> restoreLines = new List<Action>();
            // Pre-decremented before use, so the extra lines get ids -2, -3 and so on.
            int id = -1;
            foreach (KeyValuePair<int, double> item in multiblendContractIds)
            {
                // Indexer lookup throws KeyNotFoundException if a product line has no entry in the
                // overlay contracts.
                Contract contract = multiblendContractsById[item.Key];
                // Takes the first composition line for the contract's ingredient. A product with
                // no such line gets no extra line and changes nothing.
                CompositionValueWithCustomerSite calculationCompositionValue = composition.FirstOrDefault(a => a.MaterialTypedId == contract.IngredientTypedId);
                if (calculationCompositionValue != null)
                {
                    // ValueOutgoing divides by the evaporation factor again, on top of the
                    // division already in item.Value. With 25 and a factor of 2 that gives 12.5.
                    CompositionValueWithCustomerSite compositionValueWithCustomerSite = new CompositionValueWithCustomerSite()
                    {
                        Id = --id,
                        MaterialTypeName = calculationCompositionValue.MaterialTypeName,
                        IsConcentrate = calculationCompositionValue.IsConcentrate,
                        MainId = calculationCompositionValue.MainId,
                        MainMaterialTypeName = calculationCompositionValue.MainMaterialTypeName,
                        FormulaTypedId = calculationCompositionValue.FormulaTypedId,
                        CustomerId = calculationCompositionValue.CustomerId,
                        SiteId = calculationCompositionValue.SiteId,
                        CompositionValue = calculationCompositionValue.CompositionValue,
                        EnzymeModel = calculationCompositionValue.EnzymeModel,
                        Value = item.Value,
                        ValueOutgoing = item.Value / mainFormula.EvaporationFactor,
                        RecipeOverlayPrice = calculationCompositionValue.RecipeOverlayPrice
                    };
                    composition.Add(compositionValueWithCustomerSite);

                    // Copies the ingredient dictionary once, and only while the cache is still the
                    // shared instance, so the extra ingredients never land in the global cache.
                    // Later iterations reuse the copy; the overlay objects are passed by
                    // reference.
                    if (ReferenceEquals(ingredientsById, globalFormulaRelatedData.MultiblendFormulaCache))
                    {
                        ingredientsById = new FormulaCache(new Dictionary<int, Ingredient>(ingredientsById.IngredientsById),
                            ingredientsById.CustomerOverlayByCustomerId, ingredientsById.SiteOverlayBySiteId,
                            ingredientsById.SiteHierarchyHelper, ingredientsById.SiteIdForOverlayValuesByCustomerId);
                    }
                    // Registers the contract's analysis under the extra line's negative id, so the
                    // calculation finds that analysis for the split-off amount.
                    ingredientsById.IngredientsById.Add(compositionValueWithCustomerSite.Id, new Ingredient()
                    {
                        Id = compositionValueWithCustomerSite.Id,
                        Analysis = contract.Analysis,
                        AnalysisBaseName = contract.AnalysisBase.Name,
                        CustomerId = contract.Ingredient.CustomerId,
                        Evaporate = contract.Ingredient.Evaporate
                    });

                    // Snapshot taken before the subtraction below, so the restore action brings
                    // back the untouched values.
                    var originalValue = calculationCompositionValue.Value;
                    var originalValueOutgoing = calculationCompositionValue.ValueOutgoing;
                    // Inserted at the front so the actions run in reverse. If the same line is
                    // reduced twice, the last restore to run is the first snapshot, the real
                    // original.
                    restoreLines.Insert(0, () =>
                    {
                        calculationCompositionValue.Value = originalValue;
                        calculationCompositionValue.ValueOutgoing = originalValueOutgoing;
                    });
                    // Example: an ingredient line of 80 drops to 55 while the extra line holds 25,
                    // so the total amount stays the same; ValueOutgoing drops by 12.5.
                    calculationCompositionValue.Value -= compositionValueWithCustomerSite.Value;
                    calculationCompositionValue.ValueOutgoing -= compositionValueWithCustomerSite.ValueOutgoing;
                }
            }

            try
            {
                return await CalculateAnalysis(composition, mainFormula, string.Empty,
                    multiblendContractsById, materialTree,
                    formulasByTypedId, ingredientsById, globalFormulaRelatedData, recipeMultiblend, dimensionFormulaRelatedData, nutrientsById, usedHistoricalProductIds); ;
            }
            finally
            {
                // Runs even when the analysis throws, so mainFormula.Composition never keeps the
                // lowered values.
                restoreLines.ForEach(restore => restore());
            }
        }

        /// <summary>
        /// Wraps the line list in a composition weighted by the formula's Weight and returns the
        /// result as HasAnalysis.
        /// </summary>
        private async Task<HasAnalysis> CalculateAnalysis(
            List<CompositionValueWithCustomerSite> compositionValues, CompositionData compositionData, string materialTypedId,
            Dictionary<int, Contract> multiblendContractsById,
            MaterialTree materialTree,
            IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId,
            FormulaCache ingredientsById, RecipeMultiblendFormulaRelatedData globalFormulaRelatedData, RecipeMultiblend recipeMultiblend,
            RecipeMultiblendDimensionFormulaRelatedData dimensionData, IDictionary<int, INutrient> nutrientsById,
            HashSet<int> usedHistoricalProductIds)
        {
            var composition = new CompositionValues(compositionValues, compositionData.Weight);
            AnalysisValueCollection analysis = await CalculateAnalysis(composition, compositionData, materialTypedId,
                multiblendContractsById, materialTree,
                formulasByTypedId,
                ingredientsById, globalFormulaRelatedData, recipeMultiblend, dimensionData, nutrientsById, usedHistoricalProductIds);
            return new HasAnalysis(analysis);
        }

        /// <summary>
        /// Sets up the calculator and the nutrient-type mapping for the material, then hands
        /// everything to the static CompositionAnalysisCalculator.CalculateAnalysis.
        /// </summary>
        private async Task<AnalysisValueCollection> CalculateAnalysis(
           HasComposition composition, CompositionData compositionData, string materialTypedId,
            Dictionary<int, Contract> multiblendContractsById,
           MaterialTree materialTree,
           IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId,
           FormulaCache ingredientsById, RecipeMultiblendFormulaRelatedData globalFormulaRelatedData, RecipeMultiblend recipeMultiblend,
           RecipeMultiblendDimensionFormulaRelatedData dimensionData, IDictionary<int, INutrient> nutrientsById,
           HashSet<int> usedHistoricalProductIds)
        {
            // The contribution specification gets the composition being analysed, which on the
            // evaporation path includes the extra contract lines.
            CompositionAnalysisCalculator compositionCalculator = new CompositionAnalysisCalculator(compositionData,
                _businessServices, _logger, _backendService, _equationKeywordParsator,
                new MultiblendNutrientContributionsCalculationSpecification(composition, globalFormulaRelatedData, multiblendContractsById, formulasByTypedId));

            // The constraint type is looked up from the global overlay contracts, not from the
            // multiblendContractsById argument.
            string? materialConstraintType = await CompositionAnalysisCalculator.GetMaterialConstraintType(materialTree, materialTypedId,
                globalFormulaRelatedData.OverlayContracts.MultiblendContractsById, formulasByTypedId, _backendService.EntityManager);
            // ToDictionary throws ArgumentException if GetDictionaryMapping returns the same
            // nutrient value type twice.
            Dictionary<BestmixFormulaNutrientValueType, bool> mapping = GetDictionaryMapping(materialTypedId, materialConstraintType).ToDictionary(x => x.NutrientValueType, x => x.CalculateNutrient)!;

            // Prices use the dimension's price date together with the recipe's contract price
            // dates and nutrient overlays.
            return await CompositionAnalysisCalculator.CalculateAnalysis(compositionCalculator, materialTree, materialTypedId,
                multiblendContractsById, formulasByTypedId, ingredientsById,
                globalFormulaRelatedData.OverlayForRecipe.OverlayNutrients, globalFormulaRelatedData.OverlayForRecipe.NutrientOverlayIdByContractId, recipeMultiblend, recipeMultiblend.ApplicationSettings, globalFormulaRelatedData.OverlayForRecipe.ContractPriceDatesById, dimensionData.RecipeMultiblendDimension.DimensionPriceDate!.Value,
                nutrientsById, mapping!, usedHistoricalProductIds, globalFormulaRelatedData.Translations);
        }
        /// <summary>
        /// Returns only the analysis part of the result.
        /// </summary>
        public async Task<AnalysisValueCollection> CalculateHistoricalAnalysis(FormulaData mainFormula, int dimensionId, RecipeMultiblendSharedState sharedState)
        {
            // The collected product ids are passed down to the analysis call as
            // usedHistoricalProductIds.
            HashSet<int> usedHistoricalProductIds = GetUsedMultiblendProductIds(mainFormula, sharedState.FormulasByTypedId);
            // FirstOrDefault on the dictionary gives a default pair with a null Value when the
            // dimension is absent. Fresh data is then prepared from a new dimension formula, and
            // it is not stored in sharedState here.
            RecipeMultiblendDimensionFormulaRelatedData dimensionFormulaRelatedData = sharedState.RelatedDataByDimensionId.FirstOrDefault(a => a.Key == dimensionId).Value ?? await PrepareFormulaData(FormulaData.CreateNewMultiblendDimensionFormula(mainFormula.ProductMasterId, dimensionId, sharedState.RecipeMultiblend));
            // Calls with useHistoricalAnalysis set to false, using the dimension's ingredients and
            // material tree.
            var result = await CalculateAnalysis(mainFormula, sharedState.RecipeMultiblend, sharedState.GlobalFormulaRelatedData.OverlayContracts.MultiblendContractsById, sharedState.FormulasByTypedId, dimensionFormulaRelatedData.Ingredients, dimensionFormulaRelatedData.MaterialTree, usedHistoricalProductIds, sharedState.GlobalFormulaRelatedData, dimensionFormulaRelatedData, sharedState.MaterialConstraintTypeByTypedId, sharedState.GlobalFormulaRelatedData.Nutrients, useHistoricalAnalysis: false);
            return result.Analysis;
        }
    }
}
