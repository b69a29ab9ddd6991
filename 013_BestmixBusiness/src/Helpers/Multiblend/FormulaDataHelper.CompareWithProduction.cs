/*
 * Builds the nutrient lists used to compare a formula with production, applies production
 * properties to formulas, and copies or merges formula state. To compare with production, the code
 * loads the linked active product's historical analysis and turns it into one entry per nutrient
 * and value type. It then lays supply values over those entries by matching on nutrient id and
 * value type name. Applying production properties walks each main formula's material tree and runs
 * rounding and then availability on every recipe node. Cloning and merging copy collections and
 * flags from a source object into a `FormulaData`.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.CompareAnalysis;
using Bestmix.Domain.Dtos.Multiblend.Models;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Business.Helpers.Multiblend;

public sealed partial class FormulaDataHelper
{
    /// <summary>
    /// Adds supply values to the compare list for every analysis row that has SupplyFromEquation
    /// set. Rows without that flag leave their existing entries untouched.
    /// </summary>
    private static void HydrateCompareSupplyAnalysis(List<CompareFormulaAnalysis> compareFormulaAnalysisList, AnalysisValueCollection analysis)
    {
        // ToDictionary throws if two flagged rows share a NutrientId, so each nutrient may appear
        // only once among the supply rows.
        var nutrientAnalysisMap = analysis
            .Where(x => x.SupplyFromEquation.GetValueOrDefault())
            .ToDictionary(x => x.NutrientId);

        // Keys entries by (nutrient, value type name), so a duplicate pair in the incoming list
        // throws here.
        var compareAnalysisDict = compareFormulaAnalysisList.ToDictionary(x => (x.NutrientId, x.NutrientConstraintTypeName));
        var nutrientAnalysisSet = compareFormulaAnalysisList.Select(x => x.NutrientId).ToHashSet();

        // The list is emptied but its entries stay reachable through compareAnalysisDict. The list
        // is rebuilt from the dictionary at the end, in the dictionary's enumeration order.
        compareFormulaAnalysisList.Clear();

        foreach (var kvp in nutrientAnalysisMap)
        {
            // A nutrient with no entries in the list gets a new supply-only entry for each value
            // type that has a display supply value. For example, a row with only Absolute and OnDM
            // supply values adds two entries.
            if (!nutrientAnalysisSet.Contains(kvp.Value.NutrientId))
            {
                if (kvp.Value.DisplaySupplyValueAbsolute?.Value.HasValue is true)
                {
                    compareAnalysisDict[(kvp.Key, BestmixFormulaNutrientValueType.Absolute.Name)] = CreateCompareAnalysisValue(kvp.Value.NutrientId, BestmixFormulaNutrientValueType.Absolute.Name, kvp.Value.DisplaySupplyValueAbsolute.Value);
                }
                if (kvp.Value.DisplaySupplyValueOnProduct?.Value.HasValue is true)
                {
                    compareAnalysisDict[(kvp.Key, BestmixFormulaNutrientValueType.OnProduct.Name)] = CreateCompareAnalysisValue(kvp.Value.NutrientId, BestmixFormulaNutrientValueType.OnProduct.Name, kvp.Value.DisplaySupplyValueOnProduct.Value);
                }
                if (kvp.Value.DisplaySupplyValueOnDryMatter?.Value.HasValue is true)
                {
                    compareAnalysisDict[(kvp.Key, BestmixFormulaNutrientValueType.OnDM.Name)] = CreateCompareAnalysisValue(kvp.Value.NutrientId, BestmixFormulaNutrientValueType.OnDM.Name, kvp.Value.DisplaySupplyValueOnDryMatter.Value);
                }
                if (kvp.Value.DisplaySupplyValueOnReferenceNutrient?.Value.HasValue is true)
                {
                    compareAnalysisDict[(kvp.Key, BestmixFormulaNutrientValueType.OnRef.Name)] = CreateCompareAnalysisValue(kvp.Value.NutrientId, BestmixFormulaNutrientValueType.OnRef.Name, kvp.Value.DisplaySupplyValueOnReferenceNutrient.Value);
                }
            }
            else
            {
                // The nutrient already has entries, so only those existing (nutrient, type)
                // entries are updated. A type with a supply value but no existing entry gets no
                // new entry.
                if (compareAnalysisDict.TryGetValue((kvp.Value.NutrientId, BestmixFormulaNutrientValueType.Absolute.Name),
                        out var compareAnalysisAbsolute))
                {
                    if (kvp.Value.DisplaySupplyValueAbsolute?.Value.HasValue is true)
                    {
                        compareAnalysisAbsolute.SupplyValue = kvp.Value.DisplaySupplyValueAbsolute.Value.Value;
                        compareAnalysisDict[(kvp.Key, BestmixFormulaNutrientValueType.Absolute.Name)] = compareAnalysisAbsolute;
                    }
                }
                if (compareAnalysisDict.TryGetValue((kvp.Value.NutrientId, BestmixFormulaNutrientValueType.OnProduct.Name),
                        out var compareAnalysisOnProduct))
                {
                    if (kvp.Value.DisplaySupplyValueOnProduct?.Value.HasValue is true)
                    {
                        compareAnalysisOnProduct.SupplyValue = kvp.Value.DisplaySupplyValueOnProduct.Value.Value;
                        compareAnalysisDict[(kvp.Key, BestmixFormulaNutrientValueType.OnProduct.Name)] = compareAnalysisOnProduct;
                    }
                }
                if (compareAnalysisDict.TryGetValue((kvp.Value.NutrientId, BestmixFormulaNutrientValueType.OnDM.Name),
                        out var compareAnalysisOnDm))
                {
                    if (kvp.Value.DisplaySupplyValueOnDryMatter?.Value.HasValue is true)
                    {
                        compareAnalysisOnDm.SupplyValue = kvp.Value.DisplaySupplyValueOnDryMatter.Value.Value;
                        compareAnalysisDict[(kvp.Key, BestmixFormulaNutrientValueType.OnDM.Name)] = compareAnalysisOnDm;
                    }
                }
                if (compareAnalysisDict.TryGetValue((kvp.Value.NutrientId, BestmixFormulaNutrientValueType.OnRef.Name),
                        out var compareAnalysisOnRef))
                {   
                    if (kvp.Value.DisplaySupplyValueOnReferenceNutrient?.Value.HasValue is true)
                    {
                        compareAnalysisOnRef.SupplyValue = kvp.Value.DisplaySupplyValueOnReferenceNutrient.Value.Value;
                        compareAnalysisDict[(kvp.Key, BestmixFormulaNutrientValueType.OnRef.Name)] = compareAnalysisOnRef;
                    }
                }
            }
        }

        compareFormulaAnalysisList.AddRange(compareAnalysisDict.Select(x => x.Value).ToList());
    }

    /// <summary>
    /// Creates an entry that has only its key and SupplyValue set.
    /// </summary>
    private static CompareFormulaAnalysis CreateCompareAnalysisValue(int nutrientId, string constraintTypeName, double? supplyValue)
    {
        return new CompareFormulaAnalysis(nutrientId, constraintTypeName)
        {
            SupplyValue = supplyValue,
        };
    }

    /// <summary>
    /// Returns an empty list when no linked active product is found or when its historical analysis
    /// is null or empty.
    /// </summary>
    public async Task<List<CompareFormulaAnalysis>> GetHistoricalAnalysisForCompareWithProduction(FormulaData mainFormula, int dimensionId, int? nutrientSelectionTableId, RecipeMultiblendSharedState sharedState)
    {
        // The product lookup and hydration below depend on the shared formula cache, so a missing
        // cache fails at this point instead.
        if (sharedState.GlobalFormulaRelatedData.MultiblendFormulaCache == null)
            throw new NullReferenceException("RecipeMultiblendDimensionFormulaRelatedData FormulaCache");
            
        var historicalAnalysis = new List<CompareFormulaAnalysis>();

        // Shared data is synced and the dimension's data is loaded before GetLinkedActiveProduct
        // reads them.
        await sharedState.SyncDataForOptimization();
        await sharedState.Dimensions.GetDimensionData(dimensionId);
        
        var activeProduct = GetLinkedActiveProduct(mainFormula, dimensionId, sharedState);
        
        if (activeProduct is not null && activeProduct.Model.HistoricalAnalysis.IsNotNullOrEmpty())
        {
            // Order matters: this call clears the list and fills it with display values.
            // HydrateCompareSupplyAnalysis then uses that list to decide which nutrients get
            // updated rather than added.
            HydrateCompareAnalysisList(historicalAnalysis, activeProduct.Model.HistoricalAnalysis, mainFormula, sharedState, nutrientSelectionTableId);
            HydrateCompareSupplyAnalysis(historicalAnalysis, activeProduct.Model.HistoricalAnalysis);
        }

        return historicalAnalysis;
    }

    /// <summary>
    /// Fills analysisList with one entry per analysis row and allowed value type, taking its
    /// display value and using 0 when that value is missing.
    /// </summary>
    private void HydrateCompareAnalysisList(
        List<CompareFormulaAnalysis> analysisList, 
        AnalysisValueCollection analyses, 
        FormulaData mainRecipe,
        RecipeMultiblendSharedState sharedState,
        int? nutrientSelectionTableId)
    {
        analysisList.Clear();

        // A percentual recipe starts from the non-absolute constraint types, and any other recipe
        // starts from all non-concentrate types. Both lists depend on whether the recipe is
        // liquid.
        var nutrientConstraintTypesList = mainRecipe.IsPercentual
            ? FormulaNutrientConstraintHelper.GetNonAbsolute(mainRecipe.LiquidRecipe)
            : FormulaNutrientConstraintHelper.GetAllNonConcentrate(mainRecipe.LiquidRecipe);

        if (mainRecipe.HasInvalidReferenceNutrientAndValue)
        {
            //No reference nutrient analysis available
            nutrientConstraintTypesList.Remove(BestmixFormulaNutrientValueType.OnRef);
        }

        // Without a density, values per volume cannot be offered.
        if (mainRecipe.Density == null)
        {
            nutrientConstraintTypesList.Remove(BestmixFormulaNutrientValueType.OnVolume);
        }
        // Only Absolute, OnProduct, OnDM and OnRef produce entries below, so other types left in
        // the set, such as OnVolume, add nothing.
        var nutrientConstraintTypesHash = nutrientConstraintTypesList.ToHashSet();
        
        analyses.ForEach(x =>
        {
            // A null display value is stored as 0. For example, a row with no dry-matter value
            // still gets an OnDM entry of 0 when OnDM is allowed.
            void AddAnalysisValue(BestmixFormulaNutrientValueType nutrientConstraintType, double? value)
            {
                analysisList.Add(new CompareFormulaAnalysis(x.NutrientId, nutrientConstraintType.Name, value ?? 0));
            }

            if (nutrientConstraintTypesHash.Contains(BestmixFormulaNutrientValueType.Absolute))
            {
                AddAnalysisValue(BestmixFormulaNutrientValueType.Absolute, x.DisplayValueAbsolute?.Value);
            }

            if (nutrientConstraintTypesHash.Contains(BestmixFormulaNutrientValueType.OnProduct))
            {
                AddAnalysisValue(BestmixFormulaNutrientValueType.OnProduct, x.DisplayValueOnProduct?.Value);
            }

            if (nutrientConstraintTypesHash.Contains(BestmixFormulaNutrientValueType.OnDM))
            {
                AddAnalysisValue(BestmixFormulaNutrientValueType.OnDM, x.DisplayValueOnDryMatter?.Value);
            }

            if (nutrientConstraintTypesHash.Contains(BestmixFormulaNutrientValueType.OnRef))
            {
                AddAnalysisValue(BestmixFormulaNutrientValueType.OnRef, x.DisplayValueOnReferenceNutrient?.Value);
            }
        });
    }

    /// <summary>
    /// When sub-recipe availability is restricted for customer recipes, product list objects are
    /// loaded into the cache once for all formulas. This happens before the per-formula pass, which
    /// is synchronous.
    /// </summary>
    public async Task ApplyProductionProperties(List<FormulaData> mainFormulas, RecipeMultiblendFormulaRelatedData globalFormulaRelatedData, RecipeMultiblendDimensionFormulaRelatedData dimensionFormulaRelatedData, IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId)
    {
        if (_businessServices.ApplicationSettings.GeneralSubRecipesUnavailableInCustomerRecipes )
        {
            await HydrateListObjectCacheForAvailabilities(mainFormulas);
        }

        foreach (var mainFormula in mainFormulas)
        {
            ApplyProductionProperties(mainFormula, globalFormulaRelatedData, dimensionFormulaRelatedData, formulasByTypedId);
        }
    }

    /// <summary>
    /// Collects the product material ids from the main formulas and their included sub-formulas,
    /// preferring CloneFromId over Id. The hash set removes duplicates, so each product is
    /// requested from the cache once.
    /// </summary>
    private async Task HydrateListObjectCacheForAvailabilities(List<FormulaData> mainFormulas)
    {
        var materialIds = mainFormulas.SelectMany(x => x.MaterialConstraints)
            .Concat(mainFormulas.SelectMany(x => x.IncludedSubFormulas).SelectMany(x => x.MaterialConstraints))
            .Where(x => x.MaterialTypeName == BestmixDomainType.Product.Name)
            .Select(x => x.CloneFromId ?? x.Id).ToHashSet();

        await _businessServices.ListObjectCache.CacheListObjects<ListProduct>(materialIds);
    }

    /// <summary>
    /// Applies rounding and then availability to every recipe node in the main formula's material
    /// tree.
    /// </summary>
    public void ApplyProductionProperties(
        FormulaData mainFormula,
        RecipeMultiblendFormulaRelatedData globalFormulaRelatedData,
        RecipeMultiblendDimensionFormulaRelatedData dimensionFormulaRelatedData,
        IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId)
    {
        var materialTree = dimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId.GetValueForKey(mainFormula.Model.TypedId);
        // The rounding and threshold choices are taken from the main formula and shared by every
        // node in its tree.
        var useRoundingFactorAsStepValue = UseRoundingFactorAsStepValue(mainFormula);
        var useThresholdAsProductionMinimum = UseThresholdAsProductionMinimum(mainFormula);
        var applicationSettings = _businessServices.ApplicationSettings;
        // Availability for included recipes applies only when the main formula is a recipe, has a
        // customer and the application setting is on.
        bool useMaterialAvailabilityIncludedRecipe = mainFormula.IsRecipe && mainFormula.HasCustomer && applicationSettings.GeneralSubRecipesUnavailableInCustomerRecipes;

        foreach (var node in materialTree.TreeNodes)
        {
            var nodeTypedId = materialTree.GetTypedIdForNodeId(node.NodeId);
            // Nodes that are not recipe-based, such as plain materials, are skipped.
            if (nodeTypedId.IsRecipeBase())
            {
                var formulaData = formulasByTypedId.GetValueForKey(nodeTypedId);

                var helper = new FormulaDataCalculateProductionPropertiesHelper(
                    mainFormula,
                    formulaData,
                    globalFormulaRelatedData,
                    _visualValuesHelper);

                // rounding logic
                ApplyProductionPropertiesToInteger(
                    formulaData,
                    useRoundingFactorAsStepValue,
                    useThresholdAsProductionMinimum,
                    helper);
                // Runs after rounding and shares the same helper instance, which was built for
                // this node's formula.
                ApplyAvailabilityForMaterials(
                    formulaData,
                    applicationSettings.RecipeApplyMaterialAvailability,
                    useMaterialAvailabilityIncludedRecipe,
                    helper);
            }
        }
    }

    /// <summary>
    /// Builds a new `FormulaData` around a cloned model, then copies the calculated collections,
    /// status flags and visual values. These are values the model clone does not cover.
    /// </summary>
    public static FormulaData CloneFormula(FormulaData formula, RecipeMultiblend recipeMultiblend, bool onlyCollectionsForExport = false)
    {
        var formulaData = new FormulaData(FormulaModel.Clone(formula.Model, onlyCollectionsForExport), recipeMultiblend);

        // The calculated composition is copied in both modes. Calculated analysis is copied only
        // for a full clone, so an export clone leaves it as the new object initialised it.
        formulaData.CalculatedComposition.ReplaceAll(formula.CalculatedComposition);
        
        if (!onlyCollectionsForExport)
        {
            formulaData.CalculatedAnalysis.ReplaceAll(formula.CalculatedAnalysis);   
        }

        formulaData.InvalidRecipeWithNoMaterials = formula.InvalidRecipeWithNoMaterials;
        formulaData.BlockedRecipeWithNoPermissions = formula.BlockedRecipeWithNoPermissions;
        formulaData.HasMultipleVersionsOfSameIncludedRecipe = formula.HasMultipleVersionsOfSameIncludedRecipe;
        formulaData.HasFixedIncludes = formula.HasFixedIncludes;
        formulaData.HasIncludedRecipes = formula.HasIncludedRecipes;
        formulaData.HasIncludedMaster = formula.HasIncludedMaster;

        formulaData.DryMatterValue = formula.DryMatterValue;
        formulaData.TotalWeight = formula.TotalWeight;
        formulaData.VisualTotalWeight = formula.VisualTotalWeight;
        formulaData.BatchWeight = formula.BatchWeight;
        formulaData.VisualTotalWeight = formula.VisualTotalWeight;
        formulaData.VisualAddedCost = formula.VisualAddedCost;
        formulaData.VisualProductionCost = formula.VisualProductionCost;
        formulaData.VisualMargin = formula.VisualMargin;
        formulaData.VisualOverlayPrice = formula.VisualOverlayPrice;
        formulaData.VisualEvaporation = formula.VisualEvaporation;
        formulaData.VisualEvaporationTill = formula.VisualEvaporationTill;
        formulaData.VisualReferenceNutrientValue = formula.VisualReferenceNutrientValue;

        return formulaData;
    }

    /// <summary>
    /// Replaces the formula's collections with the recipe's and then merges the editable
    /// constraints and swing data.
    /// </summary>
    public static void MergeRecipeIntoFormulaData(Recipe recipe, FormulaData formulaData, RecipeMultiblendDimensionData dimensionData)
    {
        // Analysis is always cleared, so when manual analysis is not allowed the formula ends up
        // with no analysis rows at all.
        formulaData.Analysis.Clear();

        if (formulaData.AllowManualAnalysis)
        {
            formulaData.Analysis.AddRange(recipe.Analysis);
        }

        formulaData.Composition.Clear();
        formulaData.Composition.AddRange(recipe.Composition);
        formulaData.ParameterValues.Clear();
        formulaData.ParameterValues.AddRange(recipe.ParameterValues);
        formulaData.ListIngredientsSettings.Clear();
        formulaData.ListIngredientsSettings.AddRange(recipe.ListIngredientsSettings);
        formulaData.RecipeDeclarationSettings.Clear();
        formulaData.RecipeDeclarationSettings.AddRange(recipe.RecipeDeclarationSettings);

        MergeEditableRecipeConstraintsIntoFormulaData(recipe, formulaData);
        MergeEditableRecipeSwingConstraintsIntoFormulaData(recipe, formulaData);
        // Unlike the two calls above it, this merge writes the recipe's swing into the dimension
        // data, not into the formula.
        MergeEditableRecipeSwingIntoFormulaData(recipe, dimensionData);
    }
}
