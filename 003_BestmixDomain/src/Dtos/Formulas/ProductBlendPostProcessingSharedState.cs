/*
 * Bundles the original product master list with two lookups that start empty, one of product
 * masters by recipe id and one of products by RecipeWithProductMasterKey. The properties cannot be
 * reassigned after construction, but the list and dictionaries themselves stay mutable.
 */
using System.Collections.Generic;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Domain.Dtos.Formulas
{
    public class ProductBlendPostProcessingSharedState
    {
        public ProductBlendPostProcessingSharedState(
            bool hasSharedState,
            List<ListProductMaster> originalProductMasters)
        {
            HasSharedState = hasSharedState;

            // When hasSharedState is false, all three collection properties stay null, so readers
            // must check HasSharedState before touching them.
            if (HasSharedState)
            {
                OriginalProductMasters = originalProductMasters;
                CreatedProductMastersByRecipeId = new Dictionary<int, ListProductMaster>();
                CreatedProductByRecipeWithProductMasterKey =
                    new Dictionary<RecipeWithProductMasterKey, Product>();
            }
        }

        public bool HasSharedState { get; }

        public List<ListProductMaster> OriginalProductMasters { get; }

        public Dictionary<int, ListProductMaster> CreatedProductMastersByRecipeId { get; }

        public Dictionary<RecipeWithProductMasterKey, Product> CreatedProductByRecipeWithProductMasterKey { get; }
    }
}
