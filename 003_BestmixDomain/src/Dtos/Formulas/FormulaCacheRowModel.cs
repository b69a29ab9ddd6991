using Bestmix.Domain.Dtos.Ingredients;
using Bestmix.Domain.DomainObjects;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.Dtos.Formulas
{
    public class FormulaCacheRowModel
    {
        public FormulaCacheRowModel() { }
        /// <summary>
        /// The three dictionaries are stored as given, and ToFormulaCache reads them later.
        /// </summary>
        public FormulaCacheRowModel(Dictionary<int, Dictionary<int, IngredientOverlayRowModel>> customerOverlayByCustomerId, Dictionary<int, Dictionary<int, IngredientOverlayRowModel>> siteOverlayBySiteId, Dictionary<int, int> siteIdForOverlayValuesByCustomerId)
        {
            this.CustomerOverlayByCustomerId = customerOverlayByCustomerId;
            this.SiteOverlayBySiteId = siteOverlayBySiteId;
            this.SiteIdForOverlayValuesByCustomerId = siteIdForOverlayValuesByCustomerId;
        }

        public Dictionary<int, Dictionary<int, IngredientOverlayRowModel>> CustomerOverlayByCustomerId { get; set; }
        public Dictionary<int, Dictionary<int, IngredientOverlayRowModel>> SiteOverlayBySiteId { get; set; }
        public Dictionary<int, int> SiteIdForOverlayValuesByCustomerId { get; set; }

        /// <summary>
        /// Both overlay maps must be non-null, because LINQ ToDictionary throws on a null source.
        /// For example, {5: {12: row}} becomes {5: {12: IngredientCustomerOverlay}}.
        /// </summary>
        public FormulaCache ToFormulaCache(HierarchyHelper siteHierarchyHelper, Dictionary<int, Ingredient> ingredientsById)
        {
            return new FormulaCache
            {
                IngredientsById = ingredientsById,
                CustomerOverlayByCustomerId = this.CustomerOverlayByCustomerId.ToDictionary(outer => outer.Key, outer => outer.Value
                    .ToDictionary(inner => inner.Key, inner => inner.Value.ToDomainObject<IngredientCustomerOverlay>())),
                SiteOverlayBySiteId = this.SiteOverlayBySiteId.ToDictionary(outer => outer.Key, outer => outer.Value
                    .ToDictionary(inner => inner.Key, inner => inner.Value.ToDomainObject<IngredientSiteOverlay>())),
                SiteHierarchyHelper = siteHierarchyHelper,
                SiteIdForOverlayValuesByCustomerId = this.SiteIdForOverlayValuesByCustomerId
            };
        }
    }
}
