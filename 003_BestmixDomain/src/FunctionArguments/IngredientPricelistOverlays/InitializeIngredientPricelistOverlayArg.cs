/*
 * Argument for setting up an ingredient pricelist overlay under a parent entity for one customer
 * and one site, with an optional currency override.
 */
using Norrorel.Framework.Core;
using Newtonsoft.Json;

namespace Bestmix.Domain.FunctionArguments.IngredientPricelistOverlays;

public class InitializeIngredientPricelistOverlayArg : CustomFunctionArgument
{
    /// <summary>
    /// Json.NET deserializes through this empty constructor and then fills the public setters.
    /// </summary>
    [JsonConstructor]
    public InitializeIngredientPricelistOverlayArg() { }

    public InitializeIngredientPricelistOverlayArg(
        int parentEntityId,
        int customerId,
        int siteId,
        int? overrideCurrencyId = null
    )
    {
        ParentEntityId = parentEntityId;
        CustomerId = customerId;
        SiteId = siteId;
        OverrideCurrencyId = overrideCurrencyId;
    }

    public int ParentEntityId { get; set; }
    public int CustomerId { get; set; }
    public int SiteId { get; set; }
    public int? OverrideCurrencyId { get; set; }
}
