/*
 * Mirrors the contract stock price result member for member: VisualPrice and the two price flags,
 * customer and site ids each with a string, and a nullable mapped dimension id. All setters are
 * public, and nothing here stops IsPriceDefault and IsPriceOverlay from both being true.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendSetGlobalMaterialMarketPriceValueResult : CustomFunctionArgument
{
    public RecipeMultiblendSetGlobalMaterialMarketPriceValueResult(double? visualPrice,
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
    public int? MappedDimensionId { get; set; }
}
