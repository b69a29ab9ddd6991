/*
 * Returns the price state computed after a stock price change to the caller in one object, filled
 * through its constructor. Unlike the matching argument, every property has a public setter, so
 * the receiver can adjust values after construction.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendSetGlobalMaterialStockPriceValueResult : CustomFunctionArgument
{
    public RecipeMultiblendSetGlobalMaterialStockPriceValueResult(double? visualPrice, bool isPriceDefault,
        bool isPriceOverlay, int priceCustomerId, string ingredientPriceCustomer, int priceSiteId,
        string ingredientPriceSite, int? mappedDimensionId)
    {
        VisualPrice = visualPrice;
        IsPriceDefault = isPriceDefault;
        IsPriceOverlay = isPriceOverlay;
        PriceCustomerId = priceCustomerId;
        IngredientPriceCustomer = ingredientPriceCustomer;
        PriceSiteId = priceSiteId;
        IngredientPriceSite = ingredientPriceSite;
        MappedDimensionId = mappedDimensionId;
    }

    public double? VisualPrice { get; set; }
    public bool IsPriceDefault { get; set; }
    public bool IsPriceOverlay { get; set; }
    public int PriceCustomerId { get; set; }
    public string IngredientPriceCustomer { get; set; }
    public int PriceSiteId { get; set; }
    public string IngredientPriceSite { get; set; }
    /// <summary>
    /// Nullable, unlike the site and customer ids, so a result can carry no mapped dimension.
    /// </summary>
    public int? MappedDimensionId { get; set; }
}
