/*
 * Two lists of pricelist overlays, one for sites and one for customers, with no behavior of their
 * own.
 */
using System.Collections.Generic;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Domain.Dtos.Formulas
{
    public class FormulaGetPricelistOverlaysData
    {
        public List<IngredientPricelistSiteOverlay> IngredientPricelistSiteOverlays { get; set; }
        public List<IngredientPricelistCustomerOverlay> IngredientPricelistCustomerOverlays { get; set; }
    }
}
