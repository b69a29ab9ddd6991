/*
 * Builds the consolidated-composition rows of a multiblend consumption raw-data sheet, grouped by
 * dimension and then by consolidated material constraint. For each material it emits rows for
 * selected main recipes that use it, then for included recipes and included products that hold it.
 * CreateConsolidatedCompositionRows syncs the shared state once, and the per-dimension method then
 * reads dimension data, forecasts, material trees and visual amounts from that state. Consumption
 * comes from RecipeMultiblendMaterialsHelper.CalculateConsumptionForNode, and optional product
 * consumption comes from linked active products. CreateRow resolves the material from the list
 * object cache and fills the localized text columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.Trackers.Multiblend;

namespace Bestmix.Business.Helpers.Multiblend.ConsumptionReport.RawData;

/// <summary>
/// Bound to one multiblend and its shared state; the helpers built in the constructor share these
/// and are reused for every dimension.
/// </summary>
public class MultiblendConsumptionConsolidatedCompositionRowFactory
{
    private readonly IBestmixSharedBusinessServices _businessServices;
    private readonly RecipeMultiblend _multiblend;
    private readonly RecipeMultiblendSharedState _multiblendSharedState;
    private readonly FormulaDataHelper _formulaDataHelper;
    private readonly RecipeMultiblendDimensionHelper _dimensionHelper;
    private RecipeMultiblendMaterialsHelper _materialsHelper;

    public MultiblendConsumptionConsolidatedCompositionRowFactory
    (
        RecipeMultiblend multiblend,
        RecipeMultiblendSharedState multiblendSharedState,
        IBestmixSharedBusinessServices businessServices
    )
    {
        _multiblend = multiblend;
        _multiblendSharedState = multiblendSharedState;
        _businessServices = businessServices;
        _formulaDataHelper = new FormulaDataHelper(businessServices);
        _dimensionHelper = new RecipeMultiblendDimensionHelper(_multiblend);
        // Built from the same shared state as this class, so the recipe and site lookups it makes
        // later see the data synced by CreateConsolidatedCompositionRows.
        _materialsHelper = new RecipeMultiblendMaterialsHelper(_businessServices, _multiblendSharedState, _multiblend);
    }

    /// <summary>
    /// Returns rows dimension by dimension, concatenated in the order of the shared state's
    /// dimension ids. selectedRecipes holds recipe ids. A selected recipe that does not participate
    /// in a dimension's forecast adds no rows for that dimension.
    /// </summary>
    public async Task<List<MultiblendConsumptionRawDataSheetFactory.Row>> CreateConsolidatedCompositionRows(IReadOnlyCollection<int> selectedRecipes, bool calculateConsumptionActiveProduct, int dataLanguageId)
    {
        // Runs once before the loop, and the per-dimension work reads mostly through the
        // WithoutSyncData getters, so this call must stay first.
        await _multiblendSharedState.SyncDataForOptimization();
        var result = new List<MultiblendConsumptionRawDataSheetFactory.Row>();

        foreach (int dimensionId in _multiblendSharedState.Dimensions.GetDimensionIds)
        {
            var rows = await CreateConsolidatedCompositionRowsForDimension(selectedRecipes, dimensionId, calculateConsumptionActiveProduct, dataLanguageId);
            result.AddRange(rows);
        }

        return result;
    }

    private async Task<List<MultiblendConsumptionRawDataSheetFactory.Row>> CreateConsolidatedCompositionRowsForDimension
    (
        IReadOnlyCollection<int> selectedRecipes,
        int dimensionId,
        bool calculateConsumptionActiveProduct,
        int dataLanguageId
    )
    {
        var result = new List<MultiblendConsumptionRawDataSheetFactory.Row>();

        // Without the UseProducts feature the product column is turned off. Only the local
        // parameter copy changes, so the check is repeated for each dimension.
        if (!_businessServices.Context.Permissions.HasFeature(BestmixFeature.UseProducts, false))
        {
            calculateConsumptionActiveProduct = false;
        }

        // Dimension id 0 has no list object; the null dimension makes CreateRow leave
        // DimensionDescription empty.
        var dimension = dimensionId == 0
            ? null
            : _businessServices.ListObjectCache.Get<ListDimension>(dimensionId);

        // The mapped id selects the project formulas and the consolidated constraints, while the
        // dimension data, forecast and formulas below are fetched with the unmapped dimensionId.
        int? mappedDimensionId = _dimensionHelper.GetMappedDimensionId(dimensionId);

        var dimensionData = await _multiblendSharedState.Dimensions.GetDimensionData(dimensionId);

        // Maps each project formula id to its position and is used as the sort key so rows follow
        // the project order; for formulas with ids 17 and 5 it gives {17: 0, 5: 1}. ToDictionary
        // throws if an id appears twice.
        var projectFormulasSequence = _dimensionHelper.GetProjectFormulas(mappedDimensionId)
            .Select((x, index) => (x.Id, index))
            .ToDictionary(x => x.Id, x => x.index);

        var recipesAndSitesByMaterialTypedId = await _materialsHelper.GetRecipesAndSitesByMaterialTypedId(dimensionId);

        // Keeps the constraints of the mapped dimension and turns each into its recipes-and-sites
        // entry. Materials without an entry are dropped, and Distinct keeps a material listed by
        // several constraints from producing duplicate rows.
        var relevantConsolidatedMaterials = _multiblend.ConsolidatedMaterialConstraints
            .Where(constraint => constraint.DimensionId == mappedDimensionId)
            .Select(x => recipesAndSitesByMaterialTypedId.GetValueForKey(x.MaterialTypedId))
            .Where(x => x != null)
            .Distinct();

        var forecast = new MultiblendForecastHelper(_multiblend, dimensionData.ForecastList);

        var mainRecipeIdsThatParticipate =
            forecast.GetMainRecipeIdsThatParticipate(dimensionId, false, false);

        // Intersects the caller's selection with the recipes that participate, as a set for the
        // Contains checks below.
        var selectedMainRecipesThatParticipate = selectedRecipes
            .Where(x => mainRecipeIdsThatParticipate.Contains(x))
            .ToHashSet();

        // Covers every participating recipe, not only the selected ones, so linked products are
        // known for all of them. ToDictionary throws if two formulas share a RecipeId.
        var mainFormulasByRecipeId = _multiblendSharedState.Dimensions
            .GetMainFormulasByRecipeIdsWithoutSyncData(_multiblend, dimensionId, mainRecipeIdsThatParticipate)
            .ToDictionary(x => x.RecipeId);

        // Recipe id to product used for the product-consumption column. A main formula that is
        // itself a product maps to itself. Otherwise its linked active product is used only if
        // that product is a valid main formula. Formulas matching neither rule get no entry, and
        // their product consumption stays null.
        var linkedProductsByRecipeId = new Dictionary<int, FormulaData>();
        if (calculateConsumptionActiveProduct)
        {
            foreach (var mainFormula in mainFormulasByRecipeId.Values)
            {
                bool getProduct = false;
                FormulaData product;
                if (mainFormula.IsProduct)
                {
                    product = mainFormula;
                    getProduct = true;
                }
                else if (_multiblendSharedState.Dimensions.TryGetLinkedActiveProductWithoutSyncData(mainFormula.Id, dimensionId, out product)
                         && product.IsValidMainFormula)
                {
                    getProduct = true;
                }

                if (getProduct)
                {
                    linkedProductsByRecipeId.Add(mainFormula.RecipeId, product);
                }
            }
        }

        foreach (var material in relevantConsolidatedMaterials)
        {
            // Key used to find this material's constraint on each main or included formula.
            var materialDomainKey = new FormulaProjectMaterial(material.MaterialTypedId.DomainTypeName, material.MaterialTypedId.Id, false, null).CreateMaterialDomainKey();

            // A null participant list counts as empty. Only selected participating recipes are
            // kept, ordered by project position.
            var mainRecipes = (material.ParticipatingMainRecipeIdsWithSiteId ?? [])
                .Where(x => selectedMainRecipesThatParticipate.Contains(x.RecipeId))
                .OrderBy(x => projectFormulasSequence.GetValueForKey(x.RecipeId))
                .ToList();

            // Keyed by RecipeId and limited to the selected participating recipes; its typed ids
            // filter the included-product loop.
            var selectedMainFormulasByRecipeId = _multiblendSharedState.Dimensions
                .GetMainFormulasByRecipeIdsWithoutSyncData(_multiblend, dimensionId, selectedMainRecipesThatParticipate)
                .ToDictionary(x => x.RecipeId);

            var selectedMainFormulaTypedIds = selectedMainFormulasByRecipeId
                .Values
                .Select(x => x.Model.TypedId)
                .ToHashSet();

            // Only formulas still dirty for the consumption phase are initialized here, before
            // their material trees and visual amounts are read below.
            var mainFormulasToInitialize = selectedMainFormulasByRecipeId
                .Values
                .Where(x => x.InitializationPhase.IsDirty(FormulaInitializationPhase.ConsumptionInitialized))
                .ToList();

            if (mainFormulasToInitialize.Any())
            {
                await _formulaDataHelper.InitializeRecipeModelsConsumption
                (
                    _multiblend,
                    dimensionId,
                    mainFormulasToInitialize,
                    dimensionData.ForecastList,
                    dimensionData.Formulas,
                    _multiblendSharedState.GlobalFormulaRelatedData,
                    dimensionData.DimensionFormulaRelatedData,
                    _multiblendSharedState.ExternalConstraintsById,
                    _multiblendSharedState.INutrientsById
                );
            }

            // Converts 0.01 from the unit system to base units; the result is passed unchanged
            // into every consumption calculation for this material.
            var factorVisualAmountAbsoluteMain = (await UnitConverterFactory
                .BuildUnitCompositionConverter(_businessServices))
                .ConvertValueFromUnitSystemToBase(0.01);

            // Main recipe usages...
            foreach (var mainRecipe in mainRecipes.Where(x => selectedMainFormulasByRecipeId.ContainsKey(x.RecipeId)))
            {
                // The Where on the loop guarantees this lookup finds the formula.
                var recipeModel = selectedMainFormulasByRecipeId.GetValueForKey(mainRecipe.RecipeId);
                bool isPercentual = recipeModel.IsPercentual;
                // A null forecast list gives a null forecast value, and it is passed on as such to
                // the consumption calculation and the row.
                var forecastValue =
                    dimensionData.ForecastList?.ForecastValues.Find(BestmixDomainType.Recipe.Name, recipeModel.RecipeId);

                // A row is written only when the recipe constrains this material or is itself a
                // product; other recipes are skipped for this material.
                if (recipeModel.MaterialConstraints.GetByDomainKey(materialDomainKey) != null || recipeModel.IsProduct)
                {
                    var materialTree = dimensionData.DimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId.GetValueForKey(recipeModel.Model.TypedId);
                    var sum = dimensionData.DimensionFormulaRelatedData.VisualAmountsMainByMainFormulaTypedId.GetValueForKey(recipeModel.Model.TypedId);

                    // Uses the material's node on the main level of this formula's tree; that
                    // node's visual amounts supply both the consumption and the row's weight and
                    // percentage.
                    int nodeId = materialTree.GetMainLevelNodeIdForTypedId(material.MaterialTypedId);
                    var visualAmountsMain = sum.GetValueForKey(nodeId);

                    var evaporationFactor = recipeModel.EvaporationFactor;
                    var evaporationFactorParent = visualAmountsMain.EvaporationFactorParent;

                    // Combines the forecast value, the node's visual amounts, the percentual flag,
                    // the formula's and parent node's evaporation factors and the unit factor.
                    double? consumption = RecipeMultiblendMaterialsHelper.CalculateConsumptionForNode(forecastValue, visualAmountsMain, isPercentual, evaporationFactor, evaporationFactorParent, factorVisualAmountAbsoluteMain);

                    // Stays null unless products are enabled, a linked product exists and a
                    // matching node is found in it.
                    double? productConsumption = null;
                    if (calculateConsumptionActiveProduct && linkedProductsByRecipeId.TryGetValue(recipeModel.Id, out var product))
                    {
                        var productTypedId = product.GetTypedId();
                        if (RecipeMultiblendConsolidatedMaterialHelper.TryGetCorrespondingNodeId(material.MaterialTypedId, recipeModel, productTypedId, dimensionData, out int productNodeId))
                        {
                            productConsumption = RecipeMultiblendConsolidatedMaterialHelper.GetLinkedProductConsumption(productNodeId, recipeModel.Id, dimensionData);
                        }
                    }

                    // Main-recipe rows carry the forecast value; rows for included formulas pass
                    // null instead.
                    var row = CreateRow(recipeModel.Model, material.MaterialTypedId, forecastValue, visualAmountsMain, consumption, dimension, dataLanguageId, productConsumption);

                    result.Add(row);
                }
            }

            // Included formula usages...

            var includedRecipeTypedIds = new List<NorrorelTypedId>();
            // Partition splits the include typed ids by IsRecipe: Item1 holds recipes, Item2 all
            // other ids, which are handled as products.
            var includedProductTypedIds = new List<NorrorelTypedId>();
            if (material.ParticipatingIncludeTypedIdsWithSiteId.IsNotNullOrEmpty())
            {
                var includedRecipesAndProducts = material.ParticipatingIncludeTypedIdsWithSiteId
                    .Select(x => x.FormulaTypedId)
                    .Partition(NorrorelTypedIdExt.IsRecipe);
                includedRecipeTypedIds.AddRange(includedRecipesAndProducts.Item1);
                includedProductTypedIds.AddRange(includedRecipesAndProducts.Item2);
            }

            // Included formula (recipe) usages...

            foreach (var includedRecipeTypedId in includedRecipeTypedIds)
            {
                // Includes missing from the dimension's formula data are skipped without a row.
                var formulaData = dimensionData.Formulas.GetValueForKey(includedRecipeTypedId);

                if (formulaData is null)
                {
                    continue;
                }

                bool isPercentual = formulaData.IsPercentual;
                var constraint = formulaData.MaterialConstraints.GetByDomainKey(materialDomainKey);
                // Main recipes that contain this included recipe, limited to the selected ones and
                // to those that are recipes, ordered by project position.
                var mainFormulasForInclude = dimensionData.DimensionFormulaRelatedData.MainRecipeIdsForIncludedRecipeId
                    .GetValueForKey(formulaData.Id)
                    .Where(selectedMainFormulasByRecipeId.ContainsKey)
                    .Select(x => selectedMainFormulasByRecipeId.GetValueForKey(x))
                    .Where(x => x.IsRecipe)
                    .OrderBy(x => projectFormulasSequence.GetValueForKey(x.RecipeId))
                    .ToList();

                // A row needs both a constraint for the material on the include and at least one
                // selected main formula that uses the include.
                if (constraint is not null && mainFormulasForInclude.Any())
                {
                    // Weight and percentage come from the first main formula only, whereas
                    // consumption below is summed over all of them.
                    var visualAmountsMain = VisualAmountsMain(dimensionData, material.MaterialTypedId, includedRecipeTypedId, mainFormulasForInclude);
                    double? consumption = CalculateConsumptionForIncludedFormula(dimensionData, dimensionData.ForecastList,
                        material.MaterialTypedId, includedRecipeTypedId, isPercentual, factorVisualAmountAbsoluteMain,
                        mainFormulasForInclude);

                    double? productConsumption = null;
                    if (calculateConsumptionActiveProduct)
                    {
                        productConsumption = GetProductConsumptionForIncludedFormula(mainFormulasForInclude, material.MaterialTypedId, includedRecipeTypedId, dimensionData, linkedProductsByRecipeId);
                    }

                    var row = CreateRow(formulaData.Model, material.MaterialTypedId, null, visualAmountsMain, consumption, dimension, dataLanguageId, productConsumption);

                    result.Add(row);
                }
            }


            // Included product usages...

            foreach (var includedProductTypedId in includedProductTypedIds)
            {
                // Same steps as the included-recipe loop, but the main formulas are found by typed
                // id through the product map.
                var formulaData = dimensionData.Formulas.GetValueForKey(includedProductTypedId);

                if (formulaData is null)
                {
                    continue;
                }

                bool isPercentual = formulaData.IsPercentual;
                var constraint = formulaData.MaterialConstraints.GetByDomainKey(materialDomainKey);
                // Keeps main formulas whose typed id is among the selected ones and resolves them
                // through the dimension's formulas. Unlike the recipe branch, no IsRecipe filter
                // is applied here.
                var mainFormulasForInclude = dimensionData.DimensionFormulaRelatedData.MainFormulaTypedIdsForIncludedProductId
                    .GetValueForKey(includedProductTypedId.Id)
                    .Where(selectedMainFormulaTypedIds.Contains)
                    .Select
                    (x => dimensionData.Formulas.GetValueForKey(x))
                    .OrderBy(x => projectFormulasSequence.GetValueForKey(x.RecipeId))
                    .ToList();

                // As with included recipes, a row needs a constraint on the material and at least
                // one selected main formula.
                if (constraint is not null && mainFormulasForInclude.Any())
                {
                    var visualAmountsMain =
                        VisualAmountsMain(dimensionData, material.MaterialTypedId, includedProductTypedId, mainFormulasForInclude);

                    double? consumption = CalculateConsumptionForIncludedFormula(dimensionData, dimensionData.ForecastList,
                        material.MaterialTypedId, includedProductTypedId, isPercentual, factorVisualAmountAbsoluteMain,
                        mainFormulasForInclude);

                    double? productConsumption = null;
                    if (calculateConsumptionActiveProduct)
                    {
                        productConsumption = GetProductConsumptionForIncludedFormula(mainFormulasForInclude, material.MaterialTypedId, includedProductTypedId, dimensionData, linkedProductsByRecipeId);
                    }

                    var row = CreateRow(formulaData.Model, material.MaterialTypedId, null, visualAmountsMain, consumption, dimension, dataLanguageId, productConsumption);

                    result.Add(row);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// The formula columns come from the given formula model and the material columns from the
    /// cached material. Forecast, visual amounts and dimension may be null, and their columns are
    /// then left null.
    /// </summary>
    private MultiblendConsumptionRawDataSheetFactory.Row CreateRow
    (
        Bestmix.Domain.Dtos.Multiblend.Models.FormulaModel mainFormulaModel,
        NorrorelTypedId materialTypedId,
        ForecastValue? forecast,
        Bestmix.Domain.Dtos.Multiblend.Nodes.VisualAmountsMainNodeData? visualAmountsMain,
        double? consumption,
        ListDimension dimension,
        int dataLanguageId,
        double? productConsumption
    )
    {
        // Looks up the material by its domain type's list object type. The cast throws if the
        // cached object is not an IMaterial.
        var material = (IMaterial)_businessServices.ListObjectCache.Get(materialTypedId.DomainType.ListObjectType, materialTypedId.Id, true);

        // Customer, site, version and article columns are filled only if the material implements
        // the matching interface; otherwise they stay null.
        var row = new MultiblendConsumptionRawDataSheetFactory.Row()
        {
            RecipeCode = mainFormulaModel.ListFormula.Code,
            RecipeDescription = mainFormulaModel.ListFormula.Description.GetText(dataLanguageId),
            RecipeCustomer = CustomerDescription(mainFormulaModel.ListFormula.Customer, dataLanguageId),
            RecipeSite = mainFormulaModel.ListFormula.Site?.Description.GetText(dataLanguageId).DescriptionOrNoDescription(),
            RecipeForecastValue = forecast?.VisualValue,
            MaterialCode = material.Code,
            MaterialDescription = material.Description.GetText(dataLanguageId),
            MaterialCustomerDescription = CustomerDescription((material as IHasCustomer)?.Customer, dataLanguageId),
            MaterialSiteDescription = (material as IHasSite)?.Site?.Description.GetText(dataLanguageId).DescriptionOrNoDescription(),
            MaterialVersion = (material as IHasVersion)?.Version,
            MaterialWeight = visualAmountsMain?.VisualAmountAbsoluteMain,
            MaterialPercentage = visualAmountsMain?.VisualAmountPercentageMain,
            DimensionDescription = dimension?.Description.GetText(dataLanguageId).DescriptionOrNoDescription(),
            Consumption = consumption,
            ProductConsumption = productConsumption,
            ArticleCode = mainFormulaModel.ListFormula.Article?.Code,
            ArticleDescription = mainFormulaModel.ListFormula.Article?.Description.GetText(dataLanguageId),
            MaterialArticleCode = (material as IHasArticle)?.Article?.Code,
            MaterialArticleDescription = (material as IHasArticle)?.Article?.Description.GetText(dataLanguageId),
            AnimalType = mainFormulaModel.ListFormula.AnimalType?.Description.GetText(dataLanguageId),
        };

        return row;
    }

    /// <summary>
    /// Returns the visual amounts of the first node holding the material under the include, taken
    /// from the first main formula's tree. It returns null when there are no main formulas or the
    /// tree has no such node.
    /// </summary>
    private static Bestmix.Domain.Dtos.Multiblend.Nodes.VisualAmountsMainNodeData? VisualAmountsMain(RecipeMultiblendDimensionData dimensionData, NorrorelTypedId materialTypedId, NorrorelTypedId includedTypedId, List<FormulaData> mainFormulas)
    {
        if (!mainFormulas.Any())
        {
            return null;
        }

        var recipeModel = mainFormulas.First();
        var mainTypedId = recipeModel.GetTypedId();
        var materialTree = dimensionData.DimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId.GetValueForKey(mainTypedId);
        var sum = dimensionData.DimensionFormulaRelatedData.VisualAmountsMainByMainFormulaTypedId.GetValueForKey(mainTypedId);

        var nodes = materialTree.GetNodeIdsForMaterialInParent(materialTypedId, includedTypedId);
        if (!nodes.Any())
        {
            return null;
        }

        int nodeId = nodes.First();
        var visualAmountsMain = sum.GetValueForKey(nodeId);
        return visualAmountsMain;
    }

    /// <summary>
    /// Sums node consumption over every main formula and every node of the material under the
    /// include. Nodes giving 2.0 and 3.5 sum to 5.5. With no nodes at all the result stays null.
    /// </summary>
    private static double? CalculateConsumptionForIncludedFormula
    (
        RecipeMultiblendDimensionData dimensionData,
        ForecastList forecastList,
        NorrorelTypedId materialTypedId,
        NorrorelTypedId includedFormulaTypedId,
        bool isPercentual,
        double? factorVisualAmountAbsoluteMain,
        List<FormulaData> mainFormulas
    )
    {
        double? consumption = null;

        foreach (var mainFormulaData in mainFormulas)
        {
            var mainFormulaTypedId = mainFormulaData.Model.TypedId;
            // Each main formula uses its own forecast value, so the same include is weighted by
            // every recipe that contains it.
            var forecastValue =
                forecastList?.ForecastValues.Find(BestmixDomainType.Recipe.Name, mainFormulaData.RecipeId);

            var materialTree = dimensionData.DimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId.GetValueForKey(mainFormulaTypedId);
            var sum = dimensionData.DimensionFormulaRelatedData.VisualAmountsMainByMainFormulaTypedId.GetValueForKey(mainFormulaTypedId);

            // consumption for included formula within any main formula...

            foreach (int nodeId in materialTree.GetNodeIdsForMaterialInParent(materialTypedId, includedFormulaTypedId))
            {
                var visualAmountsMain = sum.GetValueForKey(nodeId);

                var evaporationFactor = mainFormulaData.EvaporationFactor;
                var evaporationFactorParent = visualAmountsMain.EvaporationFactorParent;

                double? consumptionForNode = RecipeMultiblendMaterialsHelper.CalculateConsumptionForNode(forecastValue, visualAmountsMain, isPercentual, evaporationFactor, evaporationFactorParent, factorVisualAmountAbsoluteMain);

                // The first node seeds the sum. After that, double? addition yields null if either
                // side is null, so one null node result nulls the total.
                consumption = consumption.HasValue ? consumption + consumptionForNode : consumptionForNode;
            }
        }

        return consumption;
    }

    /// <summary>
    /// Returns null for a missing customer or an Id of zero or less; for a null customer the lifted
    /// comparison is false, so the negation is true.
    /// </summary>
    private static string CustomerDescription(ListCustomer customer, int dataLanguageId)
    {
        if (!(customer?.Id > 0))
        {
            return null;
        }

        return customer.Description
            .GetText(dataLanguageId)
            .DescriptionOrNoDescription();
    }

    /// <summary>
    /// Sums linked-product consumption over the main formulas that have a linked product and nodes
    /// for the material under the include.
    /// </summary>
    private double? GetProductConsumptionForIncludedFormula(
        List<FormulaData> mainFormulasForInclude,
        NorrorelTypedId materialTypedId,
        NorrorelTypedId includedFormulaTypedId,
        RecipeMultiblendDimensionData dimensionData,
        Dictionary<int, FormulaData> linkedProductsByRecipeId)
    {
        // Remains null when no main formula contributes, so the column stays empty instead of
        // showing zero.
        double? production = null;
        foreach (var mainFormula in mainFormulasForInclude)
        {
            if (linkedProductsByRecipeId.TryGetValue(mainFormula.Id, out var product))
            {
                var productTypedId = product.GetTypedId();
                var nodeIds = RecipeMultiblendConsolidatedMaterialHelper.GetCorrespondingNodeIdsFromInclude(materialTypedId, includedFormulaTypedId, mainFormula, productTypedId, dimensionData);
                if (nodeIds.Any())
                {
                    // (production ?? 0) starts the sum at zero on the first contribution; for
                    // example, contributions of 1.5 and 2.0 give 3.5.
                    production = (production ?? 0) + RecipeMultiblendConsolidatedMaterialHelper.GetLinkedProductConsumption(nodeIds, mainFormula.Id, dimensionData);
                }
            }
        }

        return production;
    }
}
