/*
 * Bundles ingredients keyed by id, two-level lookups of customer and site ingredient overlays, a
 * site hierarchy helper and an integer-to-integer map into one object. It performs no lookups
 * itself; callers read the dictionaries directly. The parameterless constructor leaves every
 * property null until it is assigned. The other constructor stores the passed references as they
 * are, and all properties stay publicly settable.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Formulas
{
    public class FormulaCache : IMetaModelObject
    {
        public FormulaCache() { }

        public FormulaCache(Dictionary<int, Ingredient> ingredientsById, Dictionary<int, Dictionary<int, IngredientCustomerOverlay>> customerOverlayByCustomerId, Dictionary<int, Dictionary<int, IngredientSiteOverlay>> siteOverlayBySiteId, HierarchyHelper siteHierarchyHelper, Dictionary<int, int> siteIdForOverlayValuesByCustomerId)
        {
            IngredientsById = ingredientsById;
            CustomerOverlayByCustomerId = customerOverlayByCustomerId;
            SiteOverlayBySiteId = siteOverlayBySiteId;
            SiteHierarchyHelper = siteHierarchyHelper;
            SiteIdForOverlayValuesByCustomerId = siteIdForOverlayValuesByCustomerId;
        }

        /// <summary>
        /// Bevat de opgehaalde ingredienten
        /// </summary>
        public Dictionary<int, Ingredient> IngredientsById { get; set; }
        /// <summary>
        /// Bevat de opgehaalde ingredient overlays
        /// </summary>
        public Dictionary<int, Dictionary<int, IngredientCustomerOverlay>> CustomerOverlayByCustomerId { get; set; }
        /// <summary>
        /// Same two-level dictionary shape as the customer overlays, with site overlays as the
        /// inner values.
        /// </summary>
        public Dictionary<int, Dictionary<int, IngredientSiteOverlay>> SiteOverlayBySiteId { get; set; }
        public HierarchyHelper SiteHierarchyHelper { get; set; }
        public Dictionary<int, int> SiteIdForOverlayValuesByCustomerId { get; set; }
    }
}
