/*
 * Adjusts visual product prices for a formula and supplies a configured fallback price when an
 * ingredient price is missing. Each add-on method adds one visual cost (added cost, production
 * cost or margin) to a price. It does so only when the formula has an ingredient price list and
 * that cost is non-zero. The recipe and ration fallback prices are read from application settings
 * once, in the constructor. They are kept only when the configured action is Price, and are
 * converted from base to the unit system at that point.
 */
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.Helpers;

public class CostsHelper
{
    /// <summary>
    /// Fallback prices already in unit-system terms, or null when the matching setting's action is
    /// not Price.
    /// </summary>
    private double? _recipeNoIngredientPricePrice;
    private double? _rationNoIngredientPricePrice;
    private readonly int? _overrideCurrencyId;
    private readonly int? _overridePriceWeightUnitId;

    /// <summary>
    /// Takes only ApplicationSettings from the services.
    /// </summary>
    public CostsHelper(IBestmixSharedBusinessServices businessServices,
        UnitConverterPrice unitConverterPrice, int? overrideCurrencyId = null, int? overridePriceWeightUnitId = null) : this(businessServices.ApplicationSettings, unitConverterPrice, overrideCurrencyId, overridePriceWeightUnitId)
    {
    }
    
    public CostsHelper(ApplicationSettings applicationSettings, UnitConverterPrice unitConverterPrice, int? overrideCurrencyId = null, int? overridePriceWeightUnitId = null)
    {
        _overrideCurrencyId = overrideCurrencyId;
        _overridePriceWeightUnitId = overridePriceWeightUnitId;
        LoadApplicationSettingsForNoIngredientPrice(applicationSettings, unitConverterPrice);
    }

    /// <summary>
    /// Adds VisualAddedCost only when a price list is set and the added cost is non-zero. It is
    /// applied to a non-zero price that was not selected by default, or always when
    /// alwaysApplyAddedCost is set. Otherwise the out flag reports the skip. For example, price 10
    /// with added cost 2 gives 12, while price 0 stays 0 and sets the flag.
    /// </summary>
    public double? ApplyAddedCost(IHasCosts formula, double? visualPriceOnProduct, bool isPriceDefaultSelected, bool alwaysApplyAddedCost, out bool notAppliedBecauseNoPrice)
    {
        notAppliedBecauseNoPrice = false;
        if (formula.IngredientPricelistId != null
            && formula.VisualAddedCost != null && formula.VisualAddedCost != 0)
        {
            if ((visualPriceOnProduct != null && visualPriceOnProduct != 0 && !isPriceDefaultSelected) ||
                alwaysApplyAddedCost)
            {
                // A null price counts as 0, which can only reach this line through
                // alwaysApplyAddedCost. For example, a null price with added cost 2 gives 2.
                visualPriceOnProduct = (visualPriceOnProduct ?? 0) + formula.VisualAddedCost;
            }
            else
            {
                notAppliedBecauseNoPrice = true;
            }
       
        }

        return visualPriceOnProduct;
    }
    
    public double? ApplyAddedCost(IHasCosts formula, double? visualPriceOnProduct, bool isPriceDefaultSelected = false, bool alwaysApplyAddedCost = false)
    {
        return ApplyAddedCost(formula, visualPriceOnProduct, isPriceDefaultSelected, alwaysApplyAddedCost, out _);
    }

    public double? ApplyProductionCost(IHasCosts formula, double? visualPriceOnProduct)
    {
        if (formula.IngredientPricelistId != null
            && formula.VisualProductionCost != null && formula.VisualProductionCost != 0)
        {
            // Unlike the added cost, this is applied even to a null or zero price, which is
            // treated as 0.
            visualPriceOnProduct = (visualPriceOnProduct ?? 0) + formula.VisualProductionCost;
        }

        return visualPriceOnProduct;
    }
    
    public double? ApplyMargin(IHasCosts formula, double? visualPriceOnProduct)
    {
        if (formula.IngredientPricelistId != null
            && formula.VisualMargin != null && formula.VisualMargin != 0)
        {
            visualPriceOnProduct = (visualPriceOnProduct ?? 0) + formula.VisualMargin;
        }

        return visualPriceOnProduct;
    }

    /// <summary>
    /// When a fallback price was applied, returns a new PriceData built from the input with
    /// VisualPriceOnProduct set and UpdateVisualPrice called, paired with true. Otherwise returns
    /// the same instance paired with false.
    /// </summary>
    public Tuple<PriceData, bool> ApplyPriceForMissingIngredientPriceIfRequired(PriceData priceData,
        string parentFormulaDomainTypeName)
    {
        var (newPrice, calculated) = ApplyPriceForMissingIngredientPriceIfRequired(priceData.IngredientPricelistId,
            priceData.VisualPrice, parentFormulaDomainTypeName);
        if (calculated)
        {
            var newPriceData = new PriceData(priceData)
            {
                VisualPriceOnProduct = newPrice,
                HasAcceptedMissingPrice = priceData.HasAcceptedMissingPrice
            };
            
            newPriceData.UpdateVisualPrice();
            
            return new Tuple<PriceData, bool>(newPriceData, true);
        }

        return new Tuple<PriceData, bool>(priceData, false);
    }

    public (double? visualPrice, bool priceChanged) ApplyPriceForMissingIngredientPriceIfRequired(int ingredientPriceListId,
        double? price, string? parentFormulaDomainTypeName)
    {
        // The fallback is used only when a price list is selected (id not 0) and the price is null
        // or 0. For example, list 5 with a null price and a recipe fallback of 3.5 returns (3.5,
        // true).
        if (ingredientPriceListId == 0 || (price ?? 0) != 0)
        {
            return (price, false);
        }
        
        var priceForNoIngredientPrice = GetPriceForNoIngredientPrice(parentFormulaDomainTypeName);

        // If no fallback is configured for that type, the original price comes back unchanged with
        // false.
        if (priceForNoIngredientPrice != null)
        {
            return (priceForNoIngredientPrice, true);
        }

        return (price, false);
    }
    
    private double? GetPriceForNoIngredientPrice(string? parentFormulaDomainTypeName)
    {
        // Recipes and products share the recipe fallback. Every other type name, null included,
        // uses the ration fallback.
        if (parentFormulaDomainTypeName == BestmixDomainType.Recipe.Name ||
            parentFormulaDomainTypeName == BestmixDomainType.Product.Name)
        {
            return _recipeNoIngredientPricePrice;
        }
        else
        {
            return _rationNoIngredientPricePrice;
        }
    }

    private void LoadApplicationSettingsForNoIngredientPrice(ApplicationSettings applicationSettings, UnitConverterPrice unitConverterPrice)
    {
        _recipeNoIngredientPricePrice = applicationSettings.RecipeNoIngredientPriceActionName ==
                                        BestmixPriceAction.Price.Name
            ? applicationSettings.RecipeNoIngredientPricePrice
            : null;
        _rationNoIngredientPricePrice = applicationSettings.RationNoIngredientPriceActionName ==
                                        BestmixPriceAction.Price.Name
            ? applicationSettings.RationNoIngredientPricePrice
            : null;

        if (_recipeNoIngredientPricePrice != null || _rationNoIngredientPricePrice != null)
        {
            if (_recipeNoIngredientPricePrice != null)
            {
                // Stored already converted, so GetPriceForNoIngredientPrice can hand it out
                // directly as a visual price.
                _recipeNoIngredientPricePrice =
                    unitConverterPrice.ConvertValueFromBaseToUnitSystem(_recipeNoIngredientPricePrice, null, null, true);
            }

            if (_rationNoIngredientPricePrice != null)
            {
                _rationNoIngredientPricePrice =
                    unitConverterPrice.ConvertValueFromBaseToUnitSystem(_rationNoIngredientPricePrice, null, null,
                        true);
            }
        }
    }
}
