/*
 * Builds the raw-data rows of a multiblend consumption report, one row for each material and each
 * selected main recipe that takes part in the forecast, one dimension after another.
 * CreateCompositionRows walks the dimension ids and concatenates what
 * CreateCompositionRowsForDimension returns for each. For a dimension, the selected recipes are
 * filtered and ordered, their consumption is initialized through InitializeFormulasConsumption and
 * AddLinkedActiveProduct, and then each row is filled from the dimension's visual amounts and
 * forecast values. When product consumption is requested and the feature is allowed,
 * compare-with-production is calculated first so each row can also carry the linked product's
 * consumption. The multiblend and its shared state given to the constructor are read by every
 * call.
 */
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Business.Helpers.Multiblend.ConsumptionReport.RawData;

public class MultiblendConsumptionCompositionRowFactory
{
    private readonly IBestmixSharedBusinessServices _businessServices;
    private readonly Domain.DomainObjects.Multiblend.RecipeMultiblend _multiblend;
    private readonly RecipeMultiblendSharedState _multiblendSharedState;
    private readonly FormulaDataHelper _formulaDataHelper;
    private readonly RecipeMultiblendDimensionHelper _dimensionHelper;

    public MultiblendConsumptionCompositionRowFactory(Domain.DomainObjects.Multiblend.RecipeMultiblend multiblend, RecipeMultiblendSharedState multiblendSharedState, IBestmixSharedBusinessServices businessServices)
    {
        _multiblend = multiblend;
        _multiblendSharedState = multiblendSharedState;
        _businessServices = businessServices;
        // Built once from the same business services and reused for the bulk initialization of
        // every material's formulas.
        _formulaDataHelper = new FormulaDataHelper(_businessServices);
        _dimensionHelper = new RecipeMultiblendDimensionHelper(_multiblend);
    }

    /// <summary>
    /// Dimensions are processed one at a time, each awaited before the next, so rows appear grouped
    /// by dimension in the order GetDimensionIds yields them.
    /// </summary>
    public async Task<List<MultiblendConsumptionRawDataSheetFactory.Row>> CreateCompositionRows(IReadOnlyCollection<int> selectedRecipes, bool calculateConsumptionActiveProduct,
        int dataLanguageId)
    {
        List<MultiblendConsumptionRawDataSheetFactory.Row> result = [];

        foreach (int dimensionId in _multiblendSharedState.Dimensions.GetDimensionIds)
        {
            List<MultiblendConsumptionRawDataSheetFactory.Row> dimensionRows = await CreateCompositionRowsForDimension(selectedRecipes, dimensionId, calculateConsumptionActiveProduct, dataLanguageId);
            result.AddRange(dimensionRows);
        }

        return result;
    }

    public async Task<List<MultiblendConsumptionRawDataSheetFactory.Row>> CreateCompositionRowsForDimension(IReadOnlyCollection<int> selectedRecipes, int dimensionId, bool calculateConsumptionActiveProduct,
        int dataLanguageId)
    {
        // Without the UseProducts feature the flag is forced off, so compare-with-production is
        // skipped, no linked products are initialized and ProductConsumption stays null on every
        // row.
        if (!_businessServices.Context.Permissions.HasFeature(BestmixFeature.UseProducts, false))
        {
            calculateConsumptionActiveProduct = false;
        }

        // The mapped id only picks the project formulas that set the row order; all other lookups
        // use the original dimensionId.
        int? mappedDimensionId = _dimensionHelper.GetMappedDimensionId(dimensionId);

        var dimensionData = await _multiblendSharedState.Dimensions.GetDimensionData(dimensionId);
        // An id of zero or less gives no ListDimension, so DimensionDescription becomes null on
        // every row of this dimension.
        var dimension = dimensionId > 0 ? _businessServices.ListObjectCache.Get<ListDimension>(dimensionId) : null;

        // Maps each project formula id to its position, e.g. formulas 7, 3, 9 give {7:0, 3:1,
        // 9:2}; ToDictionary throws if an id occurs twice.
        var projectFormulasSequence = _dimensionHelper.GetProjectFormulas(mappedDimensionId)
                                                      .Select((x, index) => (x.Id, index))
                                                      .ToDictionary(x => x.Id, x => x.index);

        MultiblendForecastHelper multiblendForecastHelper = new MultiblendForecastHelper(_multiblend, dimensionData.ForecastList);
        var mainRecipeIdsThatParticipate = multiblendForecastHelper.GetMainRecipeIdsThatParticipate(dimensionId, false, false);

        // Keeps only selected recipes that participate in this dimension's forecast; the HashSet
        // makes the per-material Contains checks cheap.
        var selectedMainRecipesThatParticipate = selectedRecipes.Where(x => mainRecipeIdsThatParticipate.Contains(x))
                                                                .ToHashSet();

        List<MultiblendConsumptionRawDataSheetFactory.Row> result = new List<MultiblendConsumptionRawDataSheetFactory.Row>();

        // Fills dimensionData.CompareWithProduction, which the product consumption lookup inside
        // the material loop reads, so it must run before that loop.
        if (calculateConsumptionActiveProduct)
        {
            await (await MultiblendCompareWithProductionHelper.CreateInstance(_businessServices))
                .CalculateCompareWithProduction(dimensionId, _multiblend, _multiblendSharedState);
        }

        // Dimension 0 matches materials whose DimensionId is null; materials marked
        // FromFutureDimension are left out.
        int? materialDimensionId = dimensionId != 0 ? dimensionId : null;
        var materials = _multiblend.Materials.Where(x => x.DimensionId == materialDimensionId && !x.FromFutureDimension);

        foreach (var material in materials)
        {
            // Sorting by the project sequence makes rows for a material follow the project's
            // formula order rather than the material's own list order.
            var materialFormulaIds = material.Formulas.Where(x => selectedMainRecipesThatParticipate.Contains(x))
                                            .OrderBy(formulaId => projectFormulasSequence.GetValueForKey(formulaId)).ToList();

            var materialFormulas = _multiblendSharedState.Dimensions.GetMainFormulasByRecipeIdsWithoutSyncData(_multiblend, dimensionId, materialFormulaIds);
            // Consumption must be fully initialized here, before the visual amounts are read for
            // the rows below.
            await InitializeFormulasConsumption(materialFormulas, dimensionId, dimensionData, calculateConsumptionActiveProduct);

            var unitComposition = await UnitConverterFactory.BuildUnitCompositionConverter(_businessServices);
            // Converts 0.01 in the current unit system to base units, giving the grams that stand
            // for one percent; GetVisualConsumption needs this for percentual formulas.
            var gramsOfMaterialProvidingOnePercentOfTypedMaterial = unitComposition.ConvertValueFromUnitSystemToBase(0.01);
            // This key finds the material's constraint on each main formula in the loop below.
            string materialDomainKey = material.CreateMaterialDomainKey();

            foreach (var mainFormula in materialFormulas)
            {
                // May be null when the recipe has no forecast entry; then both RecipeForecastValue
                // and the forecast argument to GetVisualConsumption are null.
                var forecastRecipeValue = dimensionData.ForecastList.ForecastValues.Find(BestmixDomainType.Recipe.Name, mainFormula.RecipeId);

                // Recipes without a constraint on this material get no row, while products always
                // get one, constraint or not.
                if (mainFormula.MaterialConstraints.GetByDomainKey(materialDomainKey) == null && !mainFormula.IsProduct)
                {
                    continue;
                }

                double? productConsumption = null;

                if (calculateConsumptionActiveProduct)
                {
                    FormulaData? linkedProduct = null;
                    // For a recipe the linked active product is used; a product formula stands for
                    // itself in the else branch.
                    if (mainFormula.IsRecipe && _multiblendSharedState.Dimensions.TryGetLinkedActiveProductWithoutSyncData(mainFormula.Id, dimensionId, out linkedProduct))
                    {
                        // The product is normally initialized already by
                        // InitializeFormulasConsumption; this checks again and initializes only
                        // this one product if it is still not fully initialized.
                        if (linkedProduct.InitializationPhase.IsDirty(FormulaInitializationPhase.Fully))
                        {
                            FormulaDataHelper formulaDataHelper = new FormulaDataHelper(_businessServices);
                            await formulaDataHelper.InitializeRecipeModelsConsumption(_multiblend, dimensionId, [linkedProduct], dimensionData.ForecastList, dimensionData.Formulas,
                                _multiblendSharedState.GlobalFormulaRelatedData, dimensionData.DimensionFormulaRelatedData, _multiblendSharedState.ExternalConstraintsById,
                                _multiblendSharedState.INutrientsById);
                        }
                    }
                    else
                    {
                        if (mainFormula.IsProduct)
                        {
                            linkedProduct = mainFormula;
                        }
                    }

                    {
                        int productTypedMaterialId;
                        // The material has to be a main-level node in the product's material tree;
                        // if it is not, productConsumption stays null.
                        if (linkedProduct != null && dimensionData.DimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId.GetValueForKey(linkedProduct.Model.TypedId)
                                        .TryGetMainLevelNodeIdForTypedId(material.MaterialTypedId, out productTypedMaterialId))
                        {
                            // Two-level lookup, product node id first and recipe id second; a
                            // missing node entry gives null through the ?. operator.
                            var consumptionForRecipe = dimensionData.CompareWithProduction.VisualProductConsumptionByRecipeIdByProductNodeId
                                                                    .GetValueForKey(productTypedMaterialId)
                                                                    ?.GetValueForKey(mainFormula.RecipeId);
                            productConsumption = consumptionForRecipe;
                        }
                    }
                }

                // Amounts come from the main formula's own tree, not the product's; unlike the Try
                // lookup above, GetMainLevelNodeIdForTypedId below expects the material to be
                // present.
                var materialTree = dimensionData.DimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId.GetValueForKey(mainFormula.Model.TypedId);

                var visualAmountsMainNodeDataByNodeId = dimensionData.DimensionFormulaRelatedData.VisualAmountsMainByMainFormulaTypedId.GetValueForKey(mainFormula.Model.TypedId);

                int materialTypedMaterialNodeId = materialTree.GetMainLevelNodeIdForTypedId(material.MaterialTypedId);
                var visualAmountsMainNodeData = visualAmountsMainNodeDataByNodeId.GetValueForKey(materialTypedMaterialNodeId);

                var recipe = mainFormula.Model.ListFormula;
                // Weight and percentage are copied from the visual amounts, while Consumption is
                // derived from the percentual flag, both evaporation factors, the amounts, the
                // one-percent gram value and the forecast.
                var row = new MultiblendConsumptionRawDataSheetFactory.Row
                {
                    RecipeCode = recipe.Code,
                    RecipeDescription = recipe.Description.GetText(dataLanguageId),
                    RecipeCustomer = CustomerDescription(recipe.Customer, dataLanguageId),
                    RecipeSite = recipe.Site?.Description.GetText(dataLanguageId).DescriptionOrNoDescription(),
                    RecipeForecastValue = forecastRecipeValue?.VisualValue,
                    MaterialCode = material.Material.Code,
                    MaterialDescription = material.GetMaterialDescription(dataLanguageId),
                    MaterialCustomerDescription = CustomerDescription(material.Customer, dataLanguageId),
                    MaterialSiteDescription = material.Site?.Description.GetText(dataLanguageId).DescriptionOrNoDescription(),
                    MaterialVersion = material.Version,
                    MaterialWeight = visualAmountsMainNodeData.VisualAmountAbsoluteMain,
                    MaterialPercentage = visualAmountsMainNodeData.VisualAmountPercentageMain,
                    DimensionDescription = dimension?.Description.GetText(dataLanguageId).DescriptionOrNoDescription(),
                    Consumption = RecipeMultiblendMaterialConsumptionDetailPerRecipeRow.GetVisualConsumption(mainFormula.IsPercentual, mainFormula.EvaporationFactor,
                        visualAmountsMainNodeData.EvaporationFactorParent, visualAmountsMainNodeData.VisualAmountAbsoluteMain,
                        visualAmountsMainNodeData.VisualAmountPercentageMain, gramsOfMaterialProvidingOnePercentOfTypedMaterial, forecastRecipeValue?.VisualValue),
                    ProductConsumption = productConsumption,
                    ArticleCode = recipe.Article?.Code,
                    ArticleDescription = recipe.Article?.Description.GetText(dataLanguageId),
                    MaterialArticleCode = (material.Material as IHasArticle)?.Article?.Code,
                    MaterialArticleDescription = (material.Material as IHasArticle)?.Article?.Description.GetText(dataLanguageId),
                    AnimalType = recipe.AnimalType?.Description.GetText(dataLanguageId)
                };
                result.Add(row);
            }
        }

        return result;
    }

    private async Task InitializeFormulasConsumption(List<FormulaData> materialFormulas, int dimensionId, RecipeMultiblendDimensionData dimensionData, bool calculateConsumptionActiveProduct)
    {
        // A copy, so linked products added below do not change materialFormulas, which the caller
        // then loops over to build rows.
        var formulasThatNeedToBeInitialized = materialFormulas.ToList();

        if (calculateConsumptionActiveProduct)
        {
            foreach (var materialFormula in materialFormulas)
            {
                AddLinkedActiveProduct(formulasThatNeedToBeInitialized, dimensionId, materialFormula);
            }
        }

        // Only formulas not yet fully initialized are passed on, so finished ones are not
        // recomputed; with none left, nothing is called.
        var materialFormulasNotInitialized = formulasThatNeedToBeInitialized.Where(x => x.InitializationPhase.IsDirty(FormulaInitializationPhase.Fully))
                                                                            .ToList();

        if (materialFormulasNotInitialized.Any())
        {
            await _formulaDataHelper.InitializeRecipeModelsConsumption(_multiblend, dimensionId, materialFormulasNotInitialized, dimensionData.ForecastList, dimensionData.Formulas,
                _multiblendSharedState.GlobalFormulaRelatedData, dimensionData.DimensionFormulaRelatedData, _multiblendSharedState.ExternalConstraintsById,
                _multiblendSharedState.INutrientsById);
        }
    }

    private void AddLinkedActiveProduct(List<FormulaData> formulasThatNeedToBeInitialized, int dimensionId, FormulaData formula)
    {
        // Products are already in the list themselves and have no linked active product to add.
        if (formula.IsProduct)
        {
            return;
        }

        FormulaData? linkedActiveProduct;

        if (_multiblendSharedState.Dimensions.TryGetLinkedActiveProductWithoutSyncData(formula.Id, dimensionId, out linkedActiveProduct))
        {
            // The linked product is initialized together with the recipes, so the product
            // consumption lookup later finds its amounts ready.
            formulasThatNeedToBeInitialized.Add(linkedActiveProduct);
        }
    }

    /// <summary>
    /// A null customer or one with an id of zero or less gives null; otherwise the localized
    /// description, or the fallback text from DescriptionOrNoDescription.
    /// </summary>
    private static string? CustomerDescription(ListCustomer? customer, int dataLanguageId)
    {
        return customer?.Id > 0 ? customer.Description.GetText(dataLanguageId)
                                          .DescriptionOrNoDescription() : null;
    }
}
