using Norrorel.Framework.NorrorelEnums;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Business.Helpers.Formulas;

public partial class FormulaCalculatePricesHelper
{
    readonly IBestmixSharedBusinessServices _businessServices;
    readonly FormulaHelper _formulaHelper;
    readonly WorkingDataSet _wds;

    CostsHelper? _costsHelper;
    readonly int? _overrideCurrencyId;
    readonly int? _overridePriceWeightUnitId;

    UnitConverterPrice? _priceConverter;
    UnitConverter.UnitConverter? _unitConverter;
    HierarchyHelper? _hierarchyHelper;

    bool? _recipeNoIngredientPriceApplyNotAvailable;
    double? _recipeNoIngredientPricePrice;
    bool _rationNoIngredientPriceApplyNotAvailable;
    double? _rationNoIngredientPricePrice;

    /// <summary>
    /// Built once on first call and reused; later calls ignore any change to the override ids
    /// because they are readonly and fixed in the constructor.
    /// </summary>
    async Task<UnitConverterPrice?> GetPriceConverter()
    {
        if (_priceConverter == null)
            _priceConverter = await UnitConverterFactory.BuildUnitPriceConverter(_businessServices, overrideCurrencyId: _overrideCurrencyId, overridePriceweightUnitId: _overridePriceWeightUnitId);

        return _priceConverter;
    }

    public async Task<UnitConverter.UnitConverter?> GetUnitConverter()
    {
        if (_unitConverter == null)
            _unitConverter = await UnitConverterFactory.BuildUnitConverter(_businessServices);

        return _unitConverter;
    }


    /// <summary>
    /// Built on first use and kept; it takes the price converter built with the same override
    /// currency and price weight unit, so both agree on units.
    /// </summary>
    async Task<CostsHelper> CostsHelper()
    {
        if (_costsHelper == null)
            _costsHelper = new CostsHelper(_businessServices, await GetPriceConverter(), _overrideCurrencyId, _overridePriceWeightUnitId);

        return _costsHelper;
    }

    public async Task<HierarchyHelper> GetHierarchyHelper()
    {
        if (_hierarchyHelper == null)
        {
            //Not in sharedFunction to avoid huge object will reside in cache. Sharedfunction objects remain in cache during redis timeout.
            await _businessServices.ListObjectCache.CacheListObjects<ListSite>();
            var sites = _businessServices.ListObjectCache.Get<ListSite>().ToList();

            _hierarchyHelper = HierarchyHelper.Create(sites);
        }

        return _hierarchyHelper;
    }

    async Task LoadApplicationSettingsForNoIngredientPrice()
    {
        // The recipe flag doubles as the loaded marker: once it is set, the settings are not read
        // again for the life of this helper.
        if (_recipeNoIngredientPriceApplyNotAvailable == null)
        {
            var settings = _businessServices.ApplicationSettings;

            // Skipping ingredients without a price as not available only applies when material
            // availability is switched on for recipes as well.
            _recipeNoIngredientPriceApplyNotAvailable = settings.RecipeNoIngredientPriceActionName == BestmixPriceAction.IngredientNotAvailable.Name && settings.RecipeApplyMaterialAvailability;
            // A fallback price is kept only when the action is Price; otherwise it stays null and
            // no fallback price is applied.
            _recipeNoIngredientPricePrice = settings.RecipeNoIngredientPriceActionName == BestmixPriceAction.Price.Name ? settings.RecipeNoIngredientPricePrice : null;

            _rationNoIngredientPriceApplyNotAvailable = settings.RationNoIngredientPriceActionName == BestmixPriceAction.IngredientNotAvailable.Name && settings.RationApplyMaterialAvailability;
            _rationNoIngredientPricePrice = settings.RationNoIngredientPriceActionName == BestmixPriceAction.Price.Name ? settings.RationNoIngredientPricePrice : null;

            // The price converter is fetched only when at least one fallback price exists, so
            // settings without fallback prices never build it.
            if (_recipeNoIngredientPricePrice != null || _rationNoIngredientPricePrice != null)
            {
                var pc = await GetPriceConverter();

                // Configured fallback prices are stored in base units and converted here once into
                // the active currency and price weight unit.
                if (_recipeNoIngredientPricePrice != null)
                    _recipeNoIngredientPricePrice = pc!.ConvertValueFromBaseToUnitSystem(value: _recipeNoIngredientPricePrice);

                if (_rationNoIngredientPricePrice != null)
                    _rationNoIngredientPricePrice = pc!.ConvertValueFromBaseToUnitSystem(value: _rationNoIngredientPricePrice);
            }
        }
    }

    public FormulaCalculatePricesHelper(IBestmixSharedBusinessServices businessServices, int? overrideCurrencyId = null, int? overridePriceWeightUnitId = null)
    {
        _businessServices = businessServices;

        _overrideCurrencyId = overrideCurrencyId;
        _overridePriceWeightUnitId = overridePriceWeightUnitId;

        _formulaHelper = new FormulaHelper(_businessServices);
        _wds = _businessServices.WorkingDataSet;
    }

    /// <summary>
    /// A single formula always has obsolete prices removed; use the list overload to keep them.
    /// </summary>
    public async Task UpdatePriceData(Formula mainFormula, bool alwaysUsePricesFromPricelist = true, BatchPostProcessingIngredientPricelistData? ingredientPricelistData = null)
    {
        await UpdatePriceData([mainFormula], alwaysUsePricesFromPricelist, removeObsoletePrices: true, ingredientPricelistData);
    }

    public async Task UpdatePriceData(List<Formula> mainFormulas, bool alwaysUsePricesFromPricelist = true, bool removeObsoletePrices = true, BatchPostProcessingIngredientPricelistData? ingredientPricelistData = null)
    {
        //In Norrorel Bestmix 3.25, there is a fast approach for product, but there are 2 concerns about this fast approach. Refactoring can't be done on all Norrorel Bestmix versions.
        //1. Start products must have prices.
        //2. Between start products the prices must be known. When using Norrorel Bestmix prices for included products, there can still be used formulas which are not accessible to the user (Feature request: Norrorel Bestmix should provide an option to ensure all included formulas are accessible).
        //So, if there are associated products, the entire approach must be used. This is not fast, but must work for all versions of Norrorel Bestmix.
        if (alwaysUsePricesFromPricelist || !mainFormulas.Any(x => x is Product) || mainFormulas.All(x => x.IsOpenedAsIncludedSubFormula))
        {
            // The order matters: pricelist prices are loaded first, then overlaid by ingredient
            // prices on includes, and last by included product prices, so later steps overwrite
            // earlier ones.
            await UpdatePriceDataFromIngredientPricelist(mainFormulas, removeObsoletePrices, ingredientPricelistData);
            await SetOverlayPricesFromIngredientOnIncludes(mainFormulas);
            await SetOverlayPricesForIncludedProducts(mainFormulas);
        }
        else
            await UpdatePriceDataProducts(mainFormulas);
    }
}
