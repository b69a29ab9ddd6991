/*
 * Contract for multiblend price display: a Visual price, overlay and default flags, and the source
 * site and customer as ids and nullable strings.
 */
#nullable enable

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasMultiblendMaterialPriceDecoration
    {
        double? VisualPrice { get; }

        bool IsPriceOverlay { get; }

        bool IsPriceDefault { get; }

        int? IngredientPriceSiteId { get; }

        int? IngredientPriceCustomerId { get; }

        /// <summary>
        /// Unlike IHasMaterialPriceDecoration, the site and customer here are plain strings, not
        /// ListSite or ListCustomer objects, and the DM prices and the discount flag are left out.
        /// </summary>
        string? IngredientPriceSite { get; }

        string? IngredientPriceCustomer { get; }

        bool IsIngredient { get; }

        bool IsProduct { get; }

        bool IsRecipeBase { get; }
    }
}
