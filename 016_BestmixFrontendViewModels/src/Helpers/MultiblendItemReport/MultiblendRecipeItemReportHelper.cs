using Norrorel.Framework.Cloning;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Business.Helpers.Reports;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json.Linq;

namespace Bestmix.Frontend.ViewModels.Helpers.MultiblendItemReport;

public partial class MultiblendRecipeItemReportHelper
{
    #region Public fields

    public HashSet<int> RequireRecalculationRecipeIds { get; set; } = [];

    #endregion

    #region Private fields

    private readonly RecipeMultiblend _multiblend;
    private readonly IBestmixSharedBusinessServices _businessServices;
    private readonly CostsHelper _costHelper;
    private readonly RecipeMultiblendSharedState _sharedState;

    #endregion
    
    #region Constructor

    /// <summary>
    /// Private so instances come only from CreateInstance, which must await the price converter
    /// before the CostsHelper can be built.
    /// </summary>
    private MultiblendRecipeItemReportHelper(RecipeMultiblend multiblend, RecipeMultiblendSharedState sharedState, IBestmixSharedBusinessServices businessServices, CostsHelper costHelper)
    {
        _multiblend = multiblend;
        _businessServices = businessServices;
        _costHelper = costHelper;
        _sharedState = sharedState;
    }

    /// <summary>
    /// Builds the unit price converter asynchronously, wraps it in a CostsHelper, then passes both
    /// to the private constructor together with the multiblend and shared state.
    /// </summary>
    public static async Task<MultiblendRecipeItemReportHelper> CreateInstance(RecipeMultiblend multiblend, RecipeMultiblendSharedState sharedState, IBestmixSharedBusinessServices businessServices)
    {
        UnitConverterPrice unitPriceConverter = await UnitConverterFactory.BuildUnitPriceConverter(businessServices);
        CostsHelper costsHelper = new(businessServices, unitPriceConverter);
        return new MultiblendRecipeItemReportHelper(multiblend, sharedState, businessServices, costsHelper);
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Keeps formulas whose status name is Suboptimal or Optimal, plus Loaded ones only when
    /// notOptimized is true, and drops Production optimization types. OfType then discards any
    /// formula that is not a ListRecipe. For example, a Loaded recipe is excluded when notOptimized
    /// is false.
    /// </summary>
    public List<ListRecipe> GetSelectableRecipeIds(bool notOptimized)
        => _multiblend.Formulas.Where(x => x.OptimizationStatus.Name == "Suboptimal" || x.OptimizationStatus.Name == "Optimal" || (notOptimized && x.OptimizationStatus.Name == "Loaded")).Where(x => x.OptimizationType != BestmixMultiblendOptimizationType.Production).Select(x=> x.Formula).OfType<ListRecipe>().ToList();

    /// <summary>
    /// Only selections flagged Default in the project template contribute their report definition
    /// id.
    /// </summary>
    public List<int> GetDefaultReportDefinitionIds()
        => _sharedState.ProjectTemplate.RecipeItemReportDefinitionSelections.Where(x => x.Default).Select(rd => rd.ReportDefinitionId).ToList();

    /// <summary>
    /// Unlike GetDefaultReportDefinitionIds, this returns every selection's definition in template
    /// order, whether or not it is flagged Default.
    /// </summary>
    public List<ListReportDefinition> GetReportDefinitions()
        => _sharedState.ProjectTemplate.RecipeItemReportDefinitionSelections.Select(rd => rd.ReportDefinition).ToList();
    
    public List<FormulaData> GetMainFormulasWithoutSyncData(List<int> selectedRecipeIds)
    {
        int dimensionId = _sharedState.CurrentDimensionId;
        return _sharedState.Dimensions.GetMainFormulasByRecipeIdsWithoutSyncData(_multiblend, dimensionId, selectedRecipeIds);
    }

    public async Task<List<RecipeBase>> ToDomainObjects(List<FormulaData> mainFormulaDatas)
    {
        // Cleared before mapping so ids flagged by an earlier batch do not carry over into this
        // one.
        RequireRecalculationRecipeIds.Clear();
        
        int DimensionId = _sharedState.CurrentDimensionId;
        // Fetched once and shared by every MapMainFormula call in this batch.
        RecipeMultiblendDimensionData dimensionData = await _sharedState.Dimensions.GetDimensionData(DimensionId);
        // A fresh price converter is built per call and handed to MapMainFormula for the
        // default-price conversion.
        UnitConverterPrice priceConverter = await UnitConverterFactory.BuildUnitPriceConverter(_businessServices);
        
        return mainFormulaDatas.Select(x => MapMainFormula(x, dimensionData, priceConverter)).ToList();
    }
    
    public async Task SetMaterialConsumption(List<RecipeBase> domainObjects)
    {
        int DimensionId = _sharedState.CurrentDimensionId;
        RecipeMultiblendDimensionData dimensionData = await _sharedState.Dimensions.GetDimensionData(DimensionId);
        UnitConverterComposition composition = await UnitConverterFactory.BuildUnitCompositionConverter(_businessServices);
        // The value 0.01 in the composition unit system, converted to base units once and passed
        // unchanged for every recipe.
        var oldValue = composition.ConvertValueFromUnitSystemToBase(0.01d);
        
        foreach (var recipeBase in domainObjects)
        {
            // Products are skipped; only Recipe instances receive material consumption.
            if (recipeBase is Recipe recipe)
            {
                // Null when the dimension has no forecast list or no entry matches this recipe id,
                // thanks to the null-conditional chain.
                var forecastValue = dimensionData.ForecastList?.ForecastValues.Find(BestmixDomainType.Recipe.Name, recipeBase.Id)?.VisualValue;
                // The same recipe is passed as both arguments.
                GetReportFormulaDataHelper.SetMaterialConsumption(recipe, recipe, forecastValue, oldValue);
            }
        }
    }
    #endregion
    #region Private methods

    /// <summary>
    /// Builds the domain object in five steps: copy scalar and constraint data from formulaData,
    /// resolve the price of each composition line, attach production properties for the formula's
    /// site, clone the result, then set the forecast on the clone.
    /// </summary>
    public RecipeBase MapMainFormula(FormulaData formulaData, RecipeMultiblendDimensionData dimensionData, UnitConverterPrice priceConvertor)
    {
        RecipeBase domainObject;
        // When IsRecipe is true it decides the type even if IsProduct is also set. Data that is
        // neither a recipe nor a product throws instead of being mapped.
        if (formulaData.IsRecipe)
        {
            domainObject = new Recipe();
        }
        else if (formulaData.IsProduct)
        {
            domainObject = new Product();
        }
        else
        {
            throw new NotImplementedException($"formulaData of type {formulaData.GetType().Name} is not implemented yet");
        }

        domainObject.Id = formulaData.Id;
        domainObject.Code = formulaData.Model.ListFormula.Code;
        domainObject.Description = new(formulaData.Model.ListFormula.Description);
        domainObject.ExtendedDescription = new(formulaData.Model.ListFormula.ExtendedDescription);
        domainObject.CustomerId = formulaData.CustomerId;
        domainObject.SiteId = formulaData.SiteId;
        domainObject.ArticleId = formulaData.Model.ListFormula.ArticleId;
        // A null template id becomes 0.
        domainObject.TemplateId = formulaData.Model.ListFormula.TemplateId??0;
        domainObject.Version = formulaData.Model.ListFormula.Version;
        domainObject.FolderId = formulaData.Model.ListFormula.FolderId;
        domainObject.DomainSubTypeName = formulaData.Model.ListFormula.DomainSubTypeName;
        domainObject.Sequence = formulaData.Model.ListFormula.Sequence;
        domainObject.BatchWeight = formulaData.Model.ListFormula.BatchWeight;
        domainObject.BatchWeightOverride = formulaData.BatchWeightOverride;
        domainObject.CompositionStateName = formulaData.CompositionStateName;
        domainObject.CompositionStateIncName = formulaData.CompositionStateIncName;
        domainObject.BlockedRecipe = formulaData.BlockedRecipe;

        domainObject.ReferenceNutrientId = formulaData.ReferenceNutrientId;
        domainObject.ReferenceNutrientValue = formulaData.ReferenceNutrientValue;

        domainObject.Evaporation = formulaData.Evaporation;
        domainObject.EvaporationMethodName = formulaData.EvaporationMethodName;
        domainObject.EvaporationFactor = formulaData.Model.EvaporationFactor;
        domainObject.EvaporationTill = formulaData.Model.EvaporationTill;

        domainObject.CurrencyId = formulaData.Model.CurrencyId;
        domainObject.AddedCost = formulaData.Model.AddedCost;
        domainObject.ProductionCost = formulaData.ProductionCost;

        domainObject.Margin = formulaData.Margin;
        domainObject.OverlayPrice = formulaData.OverlayPrice;
        domainObject.InclusionRate = formulaData.InclusionRate;
        domainObject.FormulateAsConcentrate = formulaData.FormulateAsConcentrate;
        domainObject.OptimizeMinPricePerRefNutr = formulaData.OptimizeMinPricePerRefNutr;
        domainObject.AnimalTypeId = formulaData.AnimalTypeId;
        domainObject.Premix = formulaData.Premix;
        domainObject.FormulaIngredientPricelistId = formulaData.IngredientPricelistId;
        domainObject.BlockedBySecurity = formulaData.BlockedRecipeWithNoPermissions;
        domainObject.FormulateAsConcentrate = formulaData.FormulateAsConcentrate;
        domainObject.DryMatterValue = formulaData.DryMatterValue;
        domainObject.ProductMasterId = formulaData.ProductMasterId;
        domainObject.ListIngredientsSettings = formulaData.ListIngredientsSettings;
        domainObject.RecipeDeclarationSettings = formulaData.RecipeDeclarationSettings;
        domainObject.FloaterId = formulaData.Model.FloaterId;
        domainObject.FloaterTypeName = formulaData.Model.FloaterTypeName;
        domainObject.CompositionDisplayTypeNameOverride = formulaData.Model.CompositionDisplayTypeName;
        domainObject.FormulaParameterValues = formulaData.Model.ParameterValues;
        domainObject.UseAnalysisOptionName = formulaData.Model.UseAnalysisOptionName;
        domainObject.FormulaAnalysis = formulaData.Analysis;
        domainObject.FormulaComposition = formulaData.Composition;
        domainObject.FormulaConsolidatedMaterialConstraints = formulaData.ConsolidatedMaterialConstraints;
        domainObject.FormulaConcentrateRatioConstraints = formulaData.ConcentrateRatioConstraints;

        domainObject.FormulaExternalMaterialConstraints = formulaData.ExternalMaterialConstraints;
        domainObject.FormulaInternalMaterialConstraints = formulaData.InternalMaterialConstraints;
        domainObject.FormulaMainMaterialConstraints = formulaData.MainMaterialConstraints;
        domainObject.FormulaMaterialConstraints = formulaData.MaterialConstraints;

        domainObject.FormulaMaterialInfos = formulaData.MaterialInfos;
        domainObject.FormulaIngredientOverlays = formulaData.IngredientOverlays;
        domainObject.FormulaNutrientConstraints = formulaData.NutrientConstraints;

        domainObject.VisualAddedCost = formulaData.VisualAddedCost;
        domainObject.VisualEvaporation = formulaData.VisualEvaporation;
        domainObject.VisualEvaporationTill = formulaData.VisualEvaporationTill;
        domainObject.VisualMargin = formulaData.VisualMargin;
        domainObject.VisualTotalWeight = formulaData.VisualTotalWeight;
        domainObject.VisualOverlayPrice = formulaData.VisualOverlayPrice;
        domainObject.VisualReferenceNutrientValue = formulaData.VisualReferenceNutrientValue;
        domainObject.VisualProductionCost = formulaData.VisualProductionCost;
        // Both total price fields take the multiblend price.
        domainObject.VisualTotalPrice = formulaData.VisualMultiblendPrice;
        domainObject.VisualTotalPriceOnProduct = formulaData.VisualMultiblendPrice;

        domainObject.CustomerProductionProperties = _sharedState.GlobalFormulaRelatedData.CustomerProductionPropertiesByDomainKey;

        // Starts empty and gains one PriceData per ingredient line in the loop below. Historical
        // products end up with no entries.
        domainObject.Prices = [];

        // Only recipes with an active product in this dimension get its product master id. The
        // Formulas indexer assumes the product's typed id is present.
        if (formulaData.IsRecipe && dimensionData.ActiveProductTypedIdByRecipeId.TryGetValue(formulaData.Id, out var productTypedId))
        {
            var activeProductFormula = dimensionData.Formulas[productTypedId];
            ((Recipe)domainObject).ActiveProductProductMasterId = activeProductFormula.ProductMasterId;
        }

        ApplicationSettings settings = new(ViewModelBase.ApplicationServices.ClientContext);

        // The null-forgiving operator means a null composition throws here rather than being
        // skipped.
        foreach (var composition in domainObject.Composition!)
        {
            // Historical product prices are not overridden: the visual price is cleared and no
            // PriceData is added for the line.
            if (formulaData.IsProduct && formulaData.HasHistoricalPrice)
            {
                //do not override prices in historical product
                composition.VisualPrice = null;
            }
            else
            {
                // When the material is itself a formula, its own site is used for the price
                // lookup. Otherwise the formula's site is used.
                int SiteId = composition.Material is IListFormula additive ? additive.SiteId : domainObject.SiteId;
                
                var pricesCacheBySiteAndPriceListId = dimensionData.DimensionFormulaRelatedData.PricesCacheBySiteAndPriceListId.GetValueForKey(SiteId);
                
                // Pricelist key -1 is tried first. Only when it yields nothing or an empty set
                // does the lookup fall back to the formula's pricelist, or else the dimension's
                // pricelist.
                var prices = pricesCacheBySiteAndPriceListId?.GetValueForKey(-1);

                if (prices == null || prices.IsEmpty)
                {
                    prices = pricesCacheBySiteAndPriceListId?.GetValueForKey(domainObject.FormulaIngredientPricelistId ?? dimensionData.IngredientPricelistId);
                }

                // Guarantees non-null lists for GetMaterialPriceData when the site or pricelist is
                // not cached.
                prices ??= [];

                // The default list always comes from the dimension's pricelist, whatever pricelist
                // the formula overrides.
                var pricesDefault = dimensionData.DimensionFormulaRelatedData.PricesCacheBySiteAndPriceListId.GetValueForKey(SiteId)?.GetValueForKey(dimensionData.IngredientPricelistId);

                pricesDefault ??= [];

                // Picks the material's price from the two lists and reports whether it came from
                // the default list.
                var materialPriceData = RecipeMultiblendMaterialPricesHelper.GetMaterialPriceData(composition.MaterialTypedId, pricesDefault, prices);
                
                composition.VisualPrice = materialPriceData.Price?.VisualPrice;
                composition.VisualPriceOnDM = materialPriceData.Price?.VisualPriceOnDM;
                composition.VisualPriceOnPercentDM = materialPriceData.Price?.VisualPriceOnPercentDM;
                
                // Only ingredients get the fallback. Example: an ingredient found in neither list
                // has a null Price, so the recipe id is recorded and its VisualPrice becomes the
                // settings default converted to the unit system. VisualPriceOnDM and
                // VisualPriceOnPercentDM stay null in that case.
                if (priceConvertor != null! && composition.IsIngredient)
                {
                    if (materialPriceData.Price == null! 
                        || materialPriceData.Price.VisualPrice == null!
                        || materialPriceData.IsDefaultPrice)
                    {
                        RequireRecalculationRecipeIds.Add(domainObject.Id);
                        composition.VisualPrice = priceConvertor.ConvertValueFromBaseToUnitSystem(settings.DefaultIngredientPriceInReports);
                    }
                }

                // Uses VisualPrice after any fallback, so the PriceData carries the substituted
                // default. The IngredientsById indexer assumes every ingredient is present in the
                // multiblend cache.
                if (composition.IsIngredient)
                {
                    var defaultPriceData = new PriceData
                    {
                        IngredientPricelistId = domainObject.FormulaIngredientPricelistId ?? dimensionData.IngredientPricelistId,
                        CustomerId = domainObject.CustomerId,
                        SiteId = domainObject.SiteId,
                        IngredientId = composition.IngredientId,
                        VisualPrice = composition.VisualPrice,
                        PriceBaseName =
                            _sharedState.GlobalFormulaRelatedData.MultiblendFormulaCache.IngredientsById[composition.IngredientId].PriceBaseName,
                    };
                    // Derives the on-product price from the visual price and price base before the
                    // entry is stored.
                    defaultPriceData.UpdateVisualPriceOnProduct();
                    domainObject.Prices.Add(defaultPriceData);
                }
            }
        }
        
        // Each domain object gets its own FormulaRelatedData. The per-site dictionaries inside it
        // are the shared instances from global state.
        domainObject.FormulaRelatedData = new FormulaRelatedData();
        domainObject.FormulaRelatedData.CustomerProductionProperties = _sharedState.GlobalFormulaRelatedData.CustomerProductionPropertiesByDomainKey;
        // A site with no entry gets an empty dictionary, so later code can read these maps without
        // null checks.
        if (_sharedState.GlobalFormulaRelatedData.IngredientProductionPropertiesBySiteId.TryGetValue(formulaData.SiteId, out Dictionary<int, ProductionProperties> ingredientProductionPropertiesForFormulaSite))
        {
            domainObject.FormulaRelatedData.IngredientProductionPropertiesForFormulaSite = ingredientProductionPropertiesForFormulaSite;
        }
        else
        {
            domainObject.FormulaRelatedData.IngredientProductionPropertiesForFormulaSite = [];
        }
        if (_sharedState.GlobalFormulaRelatedData.RecipeProductionPropertiesBySiteId.TryGetValue(formulaData.SiteId, out Dictionary<int, ProductionProperties> recipeProductionPropertiesForFormulaSite))
        {
            domainObject.FormulaRelatedData.RecipeProductionPropertiesForFormulaSite = recipeProductionPropertiesForFormulaSite;
        }
        else
        {
            domainObject.FormulaRelatedData.RecipeProductionPropertiesForFormulaSite = [];
        }

        if (_sharedState.GlobalFormulaRelatedData.ProductProductionPropertiesBySiteId.TryGetValue(formulaData.SiteId, out Dictionary<int, ProductionProperties> productProductionPropertiesForFormulaSite))
        {
            domainObject.FormulaRelatedData.ProductProductionPropertiesForFormulaSite = productProductionPropertiesForFormulaSite;
        }
        else
        {
            domainObject.FormulaRelatedData.ProductProductionPropertiesForFormulaSite = [];
        }

        // The clone, not domainObject, is returned, so the forecast set below exists only on the
        // returned object.
        var domain = domainObject.Clone();

        // Only recipes get a forecast. It is null when there is no forecast list or no entry for
        // this id.
        if (formulaData.IsRecipe)
        {
            ((Recipe)domain).ForecastValue = dimensionData.ForecastList?.ForecastValues.Find(BestmixDomainType.Recipe.Name, formulaData.Id)?.VisualValue;
        }
        
        return domain;
    }

    #endregion
}
