/*
 * Contract for material price display: Visual price values, including two DM-based ones, flags for
 * overlay, default and applied discount, and which site or customer the ingredient price came
 * from, both as ids and as ListSite and ListCustomer objects. Three read-only flags tell whether
 * the material is an ingredient, a product or a recipe base.
 */
using Bestmix.Domain.ListObjects;

#nullable enable

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasMaterialPriceDecoration
    {
        double? VisualPrice { get; }

        double? VisualPriceOnDM { get; }

        double? VisualPriceOnPercentDM { get; }

        bool IsPriceOverlay { get; }

        bool IsPriceDefault { get; }

        bool IsDiscountApplied { get; }

        int? IngredientPriceSiteId { get; }

        int? IngredientPriceCustomerId { get; }

        ListSite? IngredientPriceSite { get; }

        ListCustomer? IngredientPriceCustomer { get; }

        bool IsIngredient { get; }

        bool IsProduct { get; }

        bool IsRecipeBase { get; }
    }
}
