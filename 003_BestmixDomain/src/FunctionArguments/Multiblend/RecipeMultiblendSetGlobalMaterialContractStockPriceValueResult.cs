/*
 * Carries a price in VisualPrice, the flags IsPriceDefault and IsPriceOverlay, a customer id and a
 * site id each paired with a string, and an optional mapped dimension id. Every property has a
 * public setter, so values can change after construction.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendSetGlobalMaterialContractStockPriceValueResult : CustomFunctionArgument
{
    public RecipeMultiblendSetGlobalMaterialContractStockPriceValueResult(double? visualPrice,
        bool isPriceDefault,
        bool isPriceOverlay,
        int priceCustomerId,
        string ingredientPriceCustomer,
        int priceSiteId,
        string ingredientPriceSite,
        int? mappedDimensionId)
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
    /// Null when no dimension mapping is supplied; the customer and site ids above are plain ints
    /// and have no null case.
    /// </summary>
    public int? MappedDimensionId { get; set; }
}
