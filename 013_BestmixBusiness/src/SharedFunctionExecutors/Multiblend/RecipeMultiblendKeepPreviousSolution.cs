/*
 * Takes a snapshot of the current multiblend solution, held in client-side shared state, so that
 * it can be compared after the next optimization. Execute decides from a flag whether a snapshot
 * may be taken. It syncs the shared state, clears the old snapshot and then walks each dimension
 * and each site. Main-formula sites get a recipe composition per material tree node and a nutrient
 * analysis. Every site, including the overall key -1, gets material, market, stock, contract
 * stock, contract and consolidated consumption values. InitializeDataStructure must run for a
 * dimension and site before the direct [dimensionId][siteId] lookups in Execute, or those lookups
 * would throw.
 */
#region

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Nodes;
using Bestmix.Domain.Dtos.Multiblend.PreviousSolution;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;

#endregion

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

/// <summary>
/// The attribute binds this executor to the shared function name it carries. Entity and
/// BusinessServices are not declared here and are used throughout as the recipe multiblend being
/// worked on and its services.
/// </summary>
[ExecutesSharedFunction("RecipeMultiblendKeepPreviousSolution")]
public class RecipeMultiblendKeepPreviousSolution : BestmixSharedFunctionExecutor<Domain.DomainObjects.Multiblend.RecipeMultiblend>
{
    /// <summary>
    /// Returns Ok both when the snapshot is skipped and when it is taken. The result lives only in
    /// sharedState.PreviousSolutionData, so callers must keep the same shared state object to read
    /// it.
    /// </summary>
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // Both checks run before the cast. A call outside a client context, or one without shared
        // state, fails with a clear message instead of a null reference.
        Ensure.That(BusinessServices.Context is INorrorelClientContext,
            "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject,
            "SharedFunction RecipeMultiblendKeepPreviousSolution requires RecipeMultiblendSharedState");
        // A pass-through object of any other type throws an InvalidCastException here.
        var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject!;

        // A missing or unparsable argument gives null, which the next check rejects. After that,
        // every setting is read once into locals.
        var arg = args.Json.FromJson<RecipeMultiblendKeepPreviousSolutionArg>();
        Ensure.That(arg != null,
            "SharedFunction RecipeMultiblendKeepPreviousSolution requires RecipeMultiblendKeepPreviousSolutionArg");
        var nutrientSelectionTableId = arg.NutrientSelectionTableId;
        var consumptionUsageName = arg.ConsumptionUsageName;
        var marketUsageName = arg.MarketUsageName;
        var stockUsageName = arg.StockUsageName;
        var contractStockUsageName = arg.ContractStockUsageName;
        var contractUsageName = arg.ContractUsageName;
        var usesLoadRsults = arg.UsesLoadedResults;
        var previousSolutionReason = arg.PreviousSolutionReason;
        var previousSolutionData = sharedState.PreviousSolutionData;
        // The flag is a one-shot gate. Example: with the flag true, a call with reason X captures
        // and sets the flag false. A later call with reason Y skips and leaves it false. A call
        // with reason None skips but sets it true, so the next call captures again. On the skip
        // path the old snapshot stays untouched.
        if (!previousSolutionData.CanOverwritePreviousSolution)
        {
            previousSolutionData.CanOverwritePreviousSolution = previousSolutionReason == PreviousSolutionReason.None;
            return FunctionResponse.Ok();
        }

        // The flag is set before the capture, so it already holds the new value even if a later
        // step throws.
        previousSolutionData.CanOverwritePreviousSolution = previousSolutionReason == PreviousSolutionReason.None;
        // The shared state is synced first so that dimension data, formulas and constraints read
        // below reflect the latest edits.
        await sharedState.SyncDataForOptimization();
        var dimensionHelper = new RecipeMultiblendDimensionHelper(Entity);
        var materialsHelper = new RecipeMultiblendMaterialsHelper(BusinessServices, sharedState, Entity);
        // A single-dimension multiblend snapshots only the current dimension. A multi-dimension
        // one covers the current and future dimensions, starting from FirstDimensionId in the
        // helper's order.
        var orderedDimensionIds = Entity.IsMultiDimension == false
            ? [sharedState.CurrentDimensionId]
            : dimensionHelper.GetOrderedListOfCurrentAndFutureDimensionIds(sharedState.FirstDimensionId);

        // The old snapshot is cleared only once capture is certain. Every nested dictionary below
        // is then rebuilt from empty.
        previousSolutionData.Clear();

        foreach (var dimensionId in orderedDimensionIds)
        {
            var dimensionData = await sharedState.Dimensions.GetDimensionData(dimensionId);
            var mainFormulas = dimensionData.Formulas.Values.Where(x => x.IsMainFormula).ToList();
            // These site ids, from the call with false as the third argument, decide which sites
            // get composition and analysis values.
            var mainSiteIds = sharedState.Dimensions.GetSiteIds(Entity, dimensionId, false, true);
            // These site ids, from the call with true, are the sites that get material and
            // consolidated values.
            var siteIds = sharedState.Dimensions.GetSiteIds(Entity, dimensionId, true, true);
            // The extra key -1 goes through the same material steps, with -1 passed to the helpers
            // as the site.
            siteIds.Add(-1); // -1 for overall solution
            var mappedDimensionId = dimensionHelper.GetMappedDimensionId(dimensionId);
            // Every multiblend contract is listed, with no filter by dimension or site. The same
            // list is then checked for each site.
            var contractTypedIds = sharedState.GlobalFormulaRelatedData.MultiblendContractsById.Values.Select(x => x.GetTypedId()).ToList();

            var formulaDataHelper = new FormulaDataHelper(BusinessServices);
            // Recipe models are prepared for the dimension's main formulas before the site loop.
            // KeepPreviousSolutionFormulaAnalysis reads mainFormula.Model from them.
            await formulaDataHelper.InitializeRecipeModels(Entity, mainFormulas, dimensionData.Formulas, 
                sharedState.GlobalFormulaRelatedData, dimensionData.DimensionFormulaRelatedData,
                sharedState.ExternalConstraintsById, sharedState.INutrientsById, false);

            foreach (var siteId in siteIds)
            {
                // This creates the per-dimension, per-site dictionaries that the direct indexers
                // below rely on.
                InitializeDataStructure(previousSolutionData, dimensionId, siteId, mainSiteIds.Contains(siteId));

                if (mainSiteIds.Contains(siteId))
                {
                    var formulaCompositionValuesForSite = previousSolutionData.PreviousSolutionFormulaComposition.FormulaCompositionValuesByFormulaTypedIdBySiteIdByDimensionId[dimensionId][siteId];
                    var formulaAnalysisValuesForSite = previousSolutionData.PreviousSolutionFormulaAnalysis.AnalysisValuesByFormulaTypedIdBySiteIdByDimensionId[dimensionId][siteId];

                    // Only recipe main formulas belonging to this exact site get composition and
                    // analysis. The earlier mainFormulas list has no IsRecipe or site filter.
                    var mainFormulasForSite = dimensionData.Formulas
                        .Where(x => x.Value.IsRecipe && x.Value.IsMainFormula && x.Value.SiteId == siteId)
                        .ToDictionary(x => x.Key, x => x.Value);
                    var mainFormulaTypedIds = mainFormulasForSite.Keys.ToList();
                    foreach (var mainFormulaTypedId in mainFormulaTypedIds)
                    {
                        var mainFormulaCompositionNodeValues = formulaCompositionValuesForSite.GetOrAddValueForKey(mainFormulaTypedId, () => new RecipeMultiblendPreviousSolutionFormulaCompositionValues());
                        // GetOrAddValueForKey hands back the container that the composition method
                        // fills by node id.
                        await KeepPreviousSolutionFormulaComposition(mainFormulaTypedId, mainFormulasForSite[mainFormulaTypedId], mainFormulaCompositionNodeValues, dimensionData, usesLoadRsults);

                        var analysisValues = formulaAnalysisValuesForSite.GetOrAddValueForKey(mainFormulaTypedId, () => new List<PreviousSolutionFormulaAnalysis>());
                        // Analysis entries are appended to the list stored for this formula and
                        // site.
                        KeepPreviousSolutionFormulaAnalysis(analysisValues, mainFormulasForSite[mainFormulaTypedId], sharedState, nutrientSelectionTableId);
                    }
                }

                // This set is not filtered by site. Every site, including -1, gathers materials
                // from all main recipe formulas of the dimension, and the helpers then give the
                // value for the given siteId.
                var mainFormulasWithMappedSiteIds = dimensionData.Formulas
                    .Where(x => x.Value.IsRecipe && x.Value.IsMainFormula)
                    .ToDictionary(x => x.Key, x => x.Value);
                var mainFormulaTypedIdsWithMappedSiteIds = mainFormulasWithMappedSiteIds.Keys.ToList();
                // These indexers cannot miss because InitializeDataStructure just created entries
                // for this dimension and site.
                var materialConsumptionValues = previousSolutionData.PreviousSolutionMaterials.MaterialsConsumptionValuesByMaterialTypedBySiteIdByDimensionId[dimensionId][siteId];
                var marketConsumptionValues = previousSolutionData.PreviousSolutionMaterials.MaterialsMarketConsumptionValuesByMaterialTypedIdBySiteIdByDimensionId[dimensionId][siteId];
                var stockConsumptionValues = previousSolutionData.PreviousSolutionMaterials.MaterialsStockConsumptionValuesByMaterialTypedIdBySiteIdByDimensionId[dimensionId][siteId];
                var contractStockConsumptionValues = previousSolutionData.PreviousSolutionMaterials.MaterialsContractStockConsumptionValuesByMaterialTypedIdBySiteIdByDimensionId[dimensionId][siteId];
                var contractConsumptionValues = previousSolutionData.PreviousSolutionMaterials.MaterialsContractConsumptionValuesByContractTypedIdBySiteIdByDimensionId[dimensionId][siteId];
                KeepPreviousSolutionFormulaMaterials(mainFormulaTypedIdsWithMappedSiteIds, siteId, mappedDimensionId, consumptionUsageName, marketUsageName, stockUsageName,
                    contractStockUsageName, contractUsageName, materialConsumptionValues, marketConsumptionValues, stockConsumptionValues, contractStockConsumptionValues,
                    contractConsumptionValues, contractTypedIds, dimensionData, materialsHelper);

                var consolidatedMaterialConsumptionValues = previousSolutionData.PreviousSolutionConsolidatedMaterials.ConsolidatedMaterialsConsumptionValuesByMaterialTypedIdBySiteIdByDimensionId[dimensionId][siteId];
                // Consolidated values go into their own dictionary, separate from the per-tab
                // material values.
                await KeepPreviousSolutionFormulaConsolidatedMaterials(mainFormulaTypedIdsWithMappedSiteIds, siteId, mappedDimensionId, dimensionData, materialsHelper, consolidatedMaterialConsumptionValues);
            }
        }
        return FunctionResponse.Ok();
    }

    /// <summary>
    /// Each dictionary level is created only when absent, so repeated calls for the same dimension
    /// and site keep what is already stored.
    /// </summary>
    private void InitializeDataStructure(RecipeMultiblendPreviousSolutionData previousSolutionData, int dimensionId, int siteId, bool isMainFormulaSite)
    {
        // Composition and analysis containers exist only for main-formula sites. Execute indexes
        // them only under the same condition.
        if (isMainFormulaSite)
        {
            previousSolutionData.PreviousSolutionFormulaComposition.FormulaCompositionValuesByFormulaTypedIdBySiteIdByDimensionId
                .GetOrAddValueForKey(dimensionId, () => new Dictionary<int, Dictionary<NorrorelTypedId, RecipeMultiblendPreviousSolutionFormulaCompositionValues>>())
                .GetOrAddValueForKey(siteId, () => new Dictionary<NorrorelTypedId, RecipeMultiblendPreviousSolutionFormulaCompositionValues>());
            previousSolutionData.PreviousSolutionFormulaAnalysis.AnalysisValuesByFormulaTypedIdBySiteIdByDimensionId
                .GetOrAddValueForKey(dimensionId, () => new Dictionary<int, Dictionary<NorrorelTypedId, List<PreviousSolutionFormulaAnalysis>>>())
                .GetOrAddValueForKey(siteId, () => new Dictionary<NorrorelTypedId, List<PreviousSolutionFormulaAnalysis>>());
        }
        // Material containers are created for every site, because the material steps run for every
        // site, including -1.
        previousSolutionData.PreviousSolutionMaterials.MaterialsConsumptionValuesByMaterialTypedBySiteIdByDimensionId
            .GetOrAddValueForKey(dimensionId, () => new Dictionary<int, Dictionary<NorrorelTypedId, double?>>())
            .GetOrAddValueForKey(siteId, () => new Dictionary<NorrorelTypedId, double?>());
        previousSolutionData.PreviousSolutionMaterials.MaterialsMarketConsumptionValuesByMaterialTypedIdBySiteIdByDimensionId
            .GetOrAddValueForKey(dimensionId, () => new Dictionary<int, Dictionary<NorrorelTypedId, double?>>())
            .GetOrAddValueForKey(siteId, () => new Dictionary<NorrorelTypedId, double?>());
        previousSolutionData.PreviousSolutionMaterials.MaterialsStockConsumptionValuesByMaterialTypedIdBySiteIdByDimensionId
            .GetOrAddValueForKey(dimensionId, () => new Dictionary<int, Dictionary<NorrorelTypedId, double?>>())
            .GetOrAddValueForKey(siteId, () => new Dictionary<NorrorelTypedId, double?>());
        previousSolutionData.PreviousSolutionMaterials.MaterialsContractStockConsumptionValuesByMaterialTypedIdBySiteIdByDimensionId
            .GetOrAddValueForKey(dimensionId, () => new Dictionary<int, Dictionary<NorrorelTypedId, double?>>())
            .GetOrAddValueForKey(siteId, () => new Dictionary<NorrorelTypedId, double?>());
        previousSolutionData.PreviousSolutionMaterials.MaterialsContractConsumptionValuesByContractTypedIdBySiteIdByDimensionId
            .GetOrAddValueForKey(dimensionId, () => new Dictionary<int, Dictionary<NorrorelTypedId, double?>>())
            .GetOrAddValueForKey(siteId, () => new Dictionary<NorrorelTypedId, double?>());
        previousSolutionData.PreviousSolutionConsolidatedMaterials.ConsolidatedMaterialsConsumptionValuesByMaterialTypedIdBySiteIdByDimensionId
            .GetOrAddValueForKey(dimensionId, () => new Dictionary<int, Dictionary<NorrorelTypedId, double?>>())
            .GetOrAddValueForKey(siteId, () => new Dictionary<NorrorelTypedId, double?>());
    }

    /// <summary>
    /// For each non-root node of the main formula's material tree, this stores the node's main
    /// visual amounts and a derived visual consumption. When loaded results are used, the nodes
    /// come from a tree rebuilt from the formula's constraints.
    /// </summary>
    private async Task KeepPreviousSolutionFormulaComposition(NorrorelTypedId mainFormulaTypedId, FormulaData mainFormula,
        RecipeMultiblendPreviousSolutionFormulaCompositionValues mainFormulaCompositionNodeValues,
        RecipeMultiblendDimensionData dimensionData, bool usesLoadRsults)
        {
            // Converting 0.01 from the unit system to base units gives the factor applied to the
            // absolute visual amount in CalculateVisualConsumption.
            var dmUnitValue = (await UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices)).ConvertValueFromUnitSystemToBase(0.01);
            
            var visualAmountsMain = dimensionData.DimensionFormulaRelatedData.VisualAmountsMainByMainFormulaTypedId.GetValueForKey(mainFormulaTypedId);
            var materialTree = dimensionData.DimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId.GetValueForKey(mainFormulaTypedId);
            var keepCalculatingMappedIds = new Dictionary<int,int>();
            // Without loaded results, the stored tree is walked directly and node ids need no
            // mapping.
            var keepCalculatingMaterialTree = materialTree;
        
            if (usesLoadRsults)
            {
                        // The tree is rebuilt from the formula's constraints, with the active
                        // product per product master, the dimension's formulas and the user's
                        // permissions.
                        var keepCalculatingMaterialTreesCalculatingTree = FormulaDataMaterialTreeHelper.BuildTreeFromConstraints(mainFormula, 
                            dimensionData.ActiveProductTypedIdByProductMasterId, dimensionData.Formulas, BusinessServices.Context.Permissions);
                        // The mapping takes the rebuilt tree's node ids to the stored tree's node
                        // ids. The visual amounts are stored under the stored tree's ids.
                        keepCalculatingMappedIds = MaterialTreeHelper.CreateMapping(materialTree, keepCalculatingMaterialTreesCalculatingTree);
                        keepCalculatingMaterialTree = keepCalculatingMaterialTreesCalculatingTree;
            }

            foreach (var materialTreeNode in keepCalculatingMaterialTree.TreeNodesWithoutRoot)
            {
                
                // The dictionary indexer throws KeyNotFoundException if a rebuilt node has no
                // counterpart in the mapping.
                var currenTreeNodeId = usesLoadRsults ? keepCalculatingMappedIds[materialTreeNode.NodeId] : materialTreeNode.NodeId;

                var visualAmountMain = visualAmountsMain.GetValueForKey(currenTreeNodeId);
                var visualConsumption = CalculateVisualConsumption(mainFormulaTypedId, visualAmountMain, dimensionData.ForecastList, mainFormula.IsPercentual, mainFormula.EvaporationFactor, dmUnitValue);
                // The entry is keyed by the walked tree's node id, which is the rebuilt tree's id
                // when loaded results are used. Add throws if that node id is already present.
                mainFormulaCompositionNodeValues.CompositionValuesByNodeId.Add(materialTreeNode.NodeId, 
                    new PreviousSolutionFormulaComposition(visualAmountMain, visualConsumption));
            }
        }

        /// <summary>
        /// All arithmetic is on nullable doubles. Any null operand, such as a missing forecast,
        /// makes the result null rather than zero.
        /// </summary>
        private double? CalculateVisualConsumption(NorrorelTypedId mainFormulaTypedId, VisualAmountsMainNodeData visualAmountMain, ForecastList? forecastList, bool isPercentual, double? evaporationFactorMain, double? factorVisualAmountAbsoluteMain)
        {
                // Example: an absolute amount of 40 with a factor of 0.01 gives 0.4.
                var factorVisualAmountAbsoluteMainSet = visualAmountMain.VisualAmountAbsoluteMain * factorVisualAmountAbsoluteMain;

                // Example: a percentage of 25 becomes a fraction of 0.25.
                var factorVisualAmountPercentMain = (visualAmountMain.VisualAmountPercentageMain / 100);

                // This is the forecast visual value for this recipe. It is null when there is no
                // forecast list or no entry for the recipe.
                var activeForecastValue = forecastList?.ForecastValues.Find(BestmixDomainType.Recipe.Name, mainFormulaTypedId.Id)?.VisualValue;

                // Percentual formulas use the scaled absolute amount times the node's own
                // evaporation factor. Other formulas use the fraction times the formula's
                // evaporation factor, but only when the helper switch is on, else times 1.
                // Example: 0.25 * 1 * a forecast of 200 gives 50.
                var factorVisualAmountPercentMainToSet = isPercentual 
                    ? factorVisualAmountAbsoluteMainSet * visualAmountMain.EvaporationFactor 
                    : factorVisualAmountPercentMain * (EvaporationFactorHelper.AbsoluteFormulasConsumptionApplyEvaporation ? evaporationFactorMain : 1);

                return factorVisualAmountPercentMainToSet * activeForecastValue;
        }
        
        /// <summary>
        /// Builds the analysis entries for one formula, in two steps. It merges the nutrients
        /// chosen in the selection table with the nutrients that carry a restricted constraint. It
        /// then adds one entry for each enabled value type that is allowed for the formula and has
        /// a display value.
        /// </summary>
        private void KeepPreviousSolutionFormulaAnalysis(List<PreviousSolutionFormulaAnalysis> analysisValues, FormulaData mainFormula,
            RecipeMultiblendSharedState sharedState, int? nutrientSelectionTableId)
        {
            // Without a selection table id, only nutrients that come from constraints are
            // reported.
            var nutrientSelectionValues = nutrientSelectionTableId != null
                ? sharedState.NutrientSelectionTablesById.GetValueForKey(nutrientSelectionTableId.Value).NutrientSelectionValues
                : null;
            var animalNutrientSelectionValues = new List<NutrientSelectionValue>();
            if (nutrientSelectionValues is not null)
            {
                // An animal type of -1 takes every selection value. Any other type keeps only
                // values listing that type.
                if (mainFormula.Model.ListFormula.AnimalTypeId != -1)
                {
                    animalNutrientSelectionValues = [..nutrientSelectionValues.Where(x => x.AnimalTypeIds.Contains(mainFormula.Model.ListFormula.AnimalTypeId))];
                }
                else
                {
                    animalNutrientSelectionValues = [..nutrientSelectionValues];
                }
            }
            // Percentual formulas allow only non-absolute value types. Others allow all
            // non-concentrate types, in both cases depending on whether the recipe is liquid.
            var nutrientConstraintTypes = mainFormula.IsPercentual
                ? FormulaNutrientConstraintHelper.GetNonAbsolute(mainFormula.LiquidRecipe)
                : FormulaNutrientConstraintHelper.GetAllNonConcentrate(mainFormula.LiquidRecipe);
            // On-reference values are dropped when the reference nutrient or its value is invalid.
            // On-volume values are dropped when there is no density to convert with.
            if (mainFormula.HasInvalidReferenceNutrientAndValue)
            {
                nutrientConstraintTypes.Remove(BestmixFormulaNutrientValueType.OnRef);
            }
            if (mainFormula.Density == null)
            {
                nutrientConstraintTypes.Remove(BestmixFormulaNutrientValueType.OnVolume);
            }
            var nutrientConstraintTypesHash = nutrientConstraintTypes.ToHashSet();

            // The values are copied, so setting flags below does not change the shared selection
            // table. ToDictionary throws if two selection values share a nutrient id.
            var nutrientSelectionValuesByNutrientId = animalNutrientSelectionValues
                .ToDictionary(x => x.NutrientId, x => new NutrientSelectionValue
                {
                    NutrientId = x.NutrientId,
                    Sequence = x.Sequence,
                    Absolute = x.Absolute,
                    OnProduct = x.OnProduct,
                    OnDryMatter = x.OnDryMatter,
                    OnReferenceNutrient = x.OnReferenceNutrient,
                });

            // Only constraints this checker counts as restricted add nutrients or flags. The check
            // depends on the solver optimization type and on whether local lower and upper limits
            // are in use.
            var hasMinMaxLowerUpperLimit = new HasMinMaxLowerUpperLimit(BusinessServices, sharedState.GetSolverModelOptimizationType(), Entity.UseLocalLowerUpperLimits);
            mainFormula.NutrientConstraints
                .Where(hasMinMaxLowerUpperLimit.HasRestriction)
                .ForEach(x =>
                {
                    var nutrientSelectionValue = nutrientSelectionValuesByNutrientId.GetValueForKey(x.NutrientId);
                    // A restricted nutrient that is missing from the selection gets Sequence
                    // int.MaxValue, so it sorts after every selected nutrient.
                    if (nutrientSelectionValue == null)
                    {
                        nutrientSelectionValue = new NutrientSelectionValue
                        {
                            NutrientId = x.NutrientId,
                            Sequence = int.MaxValue,
                        };
                        nutrientSelectionValuesByNutrientId.Add(x.NutrientId, nutrientSelectionValue);
                    }
                    // Each constraint turns on the one flag matching its type name. Types outside
                    // these four, such as on-volume, turn on no flag.
                    if (x.ConstraintTypeName == BestmixFormulaNutrientValueType.Absolute.Name)
                    {
                        nutrientSelectionValue.Absolute = true;
                    }
                    else if (x.ConstraintTypeName == BestmixFormulaNutrientValueType.OnProduct.Name)
                    {
                        nutrientSelectionValue.OnProduct = true;
                    }
                    else if (x.ConstraintTypeName == BestmixFormulaNutrientValueType.OnDM.Name)
                    {
                        nutrientSelectionValue.OnDryMatter = true;
                    }
                    else if (x.ConstraintTypeName == BestmixFormulaNutrientValueType.OnRef.Name)
                    {
                        nutrientSelectionValue.OnReferenceNutrient = true;
                    }
                });
            // Output order follows Sequence. Within each nutrient the order is absolute, on
            // product, on dry matter, then on reference. A nutrient with no analysis value adds
            // nothing.
            nutrientSelectionValuesByNutrientId.Values.OrderBy(x => x.Sequence).ForEach(x =>
            {
                var analysisValue = mainFormula.Analysis.GetByNutrientId(x.NutrientId);
                if (analysisValue != null)
                {
                    // Three conditions must all hold: the flag is set, the type was not removed
                    // above, and a display value exists.
                    if (x.Absolute && nutrientConstraintTypesHash.Contains(BestmixFormulaNutrientValueType.Absolute) && analysisValue.DisplayValueAbsolute?.Value != null)
                    {
                        analysisValues.Add(new PreviousSolutionFormulaAnalysis(x.NutrientId, BestmixFormulaNutrientValueType.Absolute.Name, analysisValue.DisplayValueAbsolute.Value.Value));
                    }
                    if (x.OnProduct && nutrientConstraintTypesHash.Contains(BestmixFormulaNutrientValueType.OnProduct) && analysisValue.DisplayValueOnProduct?.Value != null)
                    {
                        analysisValues.Add(new PreviousSolutionFormulaAnalysis(x.NutrientId, BestmixFormulaNutrientValueType.OnProduct.Name, analysisValue.DisplayValueOnProduct.Value.Value));
                    }
                    if (x.OnDryMatter && nutrientConstraintTypesHash.Contains(BestmixFormulaNutrientValueType.OnDM) && analysisValue.DisplayValueOnDryMatter?.Value != null)
                    {
                        analysisValues.Add(new PreviousSolutionFormulaAnalysis(x.NutrientId, BestmixFormulaNutrientValueType.OnDM.Name, analysisValue.DisplayValueOnDryMatter.Value.Value));
                    }
                    if (x.OnReferenceNutrient && nutrientConstraintTypesHash.Contains(BestmixFormulaNutrientValueType.OnRef) && analysisValue.DisplayValueOnReferenceNutrient?.Value != null)
                    {
                        analysisValues.Add(new PreviousSolutionFormulaAnalysis(x.NutrientId, BestmixFormulaNutrientValueType.OnRef.Name, analysisValue.DisplayValueOnReferenceNutrient.Value.Value));
                    }
                }
            });
        }

        /// <summary>
        /// Collects the distinct materials at the main level of every given formula tree. For each
        /// tab whose usage name matches, it stores the constraint's visual consumption for this
        /// site and mapped dimension. Contracts are handled per contract id, not per material.
        /// </summary>
        private void KeepPreviousSolutionFormulaMaterials(List<NorrorelTypedId> mainFormulaTypedIds, int siteId, int? mappedDimensionId,
            string consumptionUsageName, string marketUsageName, string stockUsageName, string contractStockUsageName, string contractUsageName,
            Dictionary<NorrorelTypedId, double?> materialConsumptionValues, Dictionary<NorrorelTypedId, double?> marketConsumptionValues,
            Dictionary<NorrorelTypedId, double?> stockConsumptionValues, Dictionary<NorrorelTypedId, double?> contractStockConsumptionValues,
            Dictionary<NorrorelTypedId, double?> contractConsumptionValues, List<NorrorelTypedId> contractTypedIds, RecipeMultiblendDimensionData dimensionData,
            RecipeMultiblendMaterialsHelper materialsHelper)
        {
            // A HashSet makes a material shared by several formulas count once.
            var materialTypedIds = new HashSet<NorrorelTypedId>();
            foreach (var mainFormulaTypedId in mainFormulaTypedIds)
            {
                var materialTree = dimensionData.DimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId.GetValueForKey(mainFormulaTypedId);
                foreach (var nodeId in materialTree.GetMainLevelNodeIds())
                {
                    materialTypedIds.Add(materialTree.GetTypedIdForNodeId(nodeId));
                }
            }
            foreach (var materialTypedId in materialTypedIds)
            {
                // The consumption tab writes either consumption or market values, depending on its
                // usage name. The ContainsKey guards keep the first value stored for a material.
                if (consumptionUsageName == RecipeMultiblendMaterialTabUsage.Consumption.Name && !materialConsumptionValues.ContainsKey(materialTypedId))
                {
                    var materialConsumptionConstraint = materialsHelper.GetOrCreateMaterialConsumptionConstraintForSite(materialTypedId, siteId, mappedDimensionId, solutionAvailable: true, null, null);
                    materialConsumptionValues[materialTypedId] = materialConsumptionConstraint.VisualConsumption;
                }
                else if (consumptionUsageName == RecipeMultiblendMaterialTabUsage.Market.Name && !marketConsumptionValues.ContainsKey(materialTypedId))
                {
                    var marketConsumptionConstraint = materialsHelper.GetOrCreateMaterialMarketConstraintForSite(materialTypedId, siteId, mappedDimensionId, solutionAvailable: true, null, null);
                    marketConsumptionValues[materialTypedId] = marketConsumptionConstraint.VisualConsumption;
                }
                // If the consumption tab already wrote the market value, this guard skips a second
                // lookup.
                if (marketUsageName == RecipeMultiblendMaterialTabUsage.Market.Name && !marketConsumptionValues.ContainsKey(materialTypedId))
                {
                    var marketConsumptionConstraint = materialsHelper.GetOrCreateMaterialMarketConstraintForSite(materialTypedId, siteId, mappedDimensionId, solutionAvailable: true, null, null);
                    marketConsumptionValues[materialTypedId] = marketConsumptionConstraint.VisualConsumption;
                }
                // Stock and contract stock both use the stock constraint, told apart by the stock
                // subtype.
                if (stockUsageName == RecipeMultiblendMaterialTabUsage.Stock.Name && !stockConsumptionValues.ContainsKey(materialTypedId))
                {
                    var stockConsumptionConstraint = materialsHelper.GetOrCreateMaterialStockConstraintForSite(BestmixStockSubType.Stock, materialTypedId, siteId, mappedDimensionId, solutionAvailable: true, null, null);
                    stockConsumptionValues[materialTypedId] = stockConsumptionConstraint.VisualConsumption;
                }
                if (contractStockUsageName == RecipeMultiblendMaterialTabUsage.ContractStock.Name && !contractStockConsumptionValues.ContainsKey(materialTypedId))
                {
                    var stockConsumptionConstraint = materialsHelper.GetOrCreateMaterialStockConstraintForSite(BestmixStockSubType.Contract, materialTypedId, siteId, mappedDimensionId, solutionAvailable: true, null, null);
                    contractStockConsumptionValues[materialTypedId] = stockConsumptionConstraint.VisualConsumption;
                }
            }
            // Contract values are filled only when the contract usage name matches. The lookup is
            // a static helper taking Entity.
            foreach (var contractTypedId in contractTypedIds)
            {
                if (contractUsageName == RecipeMultiblendMaterialTabUsage.Contract.Name && !contractConsumptionValues.ContainsKey(contractTypedId))
                {
                    var contractConsumptionConstraint = RecipeMultiblendMaterialsHelper.GetOrCreateContractConstraintForSite(Entity, contractTypedId, siteId, mappedDimensionId, solutionAvailable: true, null);
                    contractConsumptionValues[contractTypedId] = contractConsumptionConstraint.VisualConsumption;
                }
            }
        }

        /// <summary>
        /// Unlike the per-tab method, this takes every ingredient anywhere in each tree, not just
        /// the main-level nodes. It stores consolidated consumption converted to the visual unit.
        /// </summary>
        private async Task KeepPreviousSolutionFormulaConsolidatedMaterials(List<NorrorelTypedId> mainFormulaTypedIds,
            int siteId, int? mappedDimensionId, RecipeMultiblendDimensionData dimensionData, RecipeMultiblendMaterialsHelper materialsHelper,
            Dictionary<NorrorelTypedId, double?> consolidatedMaterialConsumptionValues)
        {
            var materialTypedIds = new HashSet<NorrorelTypedId>();
            foreach (var mainFormulaTypedId in mainFormulaTypedIds)
            {
                var materialTree = dimensionData.DimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId.GetValueForKey(mainFormulaTypedId);
                // The filter keeps only ingredient typed ids, and the HashSet removes repeats
                // across formulas.
                materialTypedIds.AddRange(materialTree.GetMaterialTypedIds().Where(x => x.IsIngredient()));
            }
            // Converting 1 from base to the unit system gives a multiplier. It is built once per
            // call rather than once per material.
            var visualFromInternalUnitFactor = (await UnitConverterFactory.BuildUnitConsumptionConverter(BusinessServices)).ConvertValueFromBaseToUnitSystem(1);
            foreach (var materialTypedId in materialTypedIds)
            {
                var consolidatedMaterialConsumptionConstraint = materialsHelper.GetOrCreateMaterialConsolidatedConsumptionConstraintForSite(materialTypedId, siteId, mappedDimensionId, solutionAvailable: true, null);
                // A null consumption stays null after the multiplication.
                consolidatedMaterialConsumptionValues[materialTypedId] = consolidatedMaterialConsumptionConstraint.Consumption * visualFromInternalUnitFactor;
            }
        }
}
