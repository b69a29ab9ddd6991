/*
 * Tells which concrete overlay type a generic argument is. Each check compares types exactly, so a
 * class derived from the named overlay returns false. The constraints only limit which overlay
 * family may be asked about.
 */
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Domain.Helpers
{
    public static class DomainOverlayHelper
    {
        public static bool IsSiteAnalysisOverlay<TOverlay>() where TOverlay : IngredientOverlay =>
          typeof(TOverlay) == typeof(IngredientSiteOverlay);

        public static bool IsCustomerAnalysisOverlay<TOverlay>() where TOverlay : IngredientOverlay =>
          typeof(TOverlay) == typeof(IngredientCustomerOverlay);

        public static bool IsSitePriceOverlay<TOverlay>() where TOverlay : IngredientPricelistOverlay =>
          typeof(TOverlay) == typeof(IngredientPricelistSiteOverlay);

        public static bool IsCustomerPriceOverlay<TOverlay>() where TOverlay : IngredientPricelistOverlay =>
          typeof(TOverlay) == typeof(IngredientPricelistCustomerOverlay);
    }
}
