/*
 * Returns what product generation for a recipe produced: the smallest product id, the
 * participating product master ids, and the created products. All three are get-only and stored as
 * given.
 */
using Bestmix.Domain.DomainObjects.Formulas;
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.PostProcessing
{
    public class RecipeGenerateProductsResult
    {
        public RecipeGenerateProductsResult(int minProductId, HashSet<int> participatingProductMasterIds, 
            OverwritableCollection<Product> createdProducts)
        {
            MinProductId = minProductId;
            ParticipatingProductMasterIds = participatingProductMasterIds;
            CreatedProducts = createdProducts;
        }

        public int MinProductId { get; }

        /// <summary>
        /// A HashSet, so each master id appears only once.
        /// </summary>
        public HashSet<int> ParticipatingProductMasterIds { get; }

        public OverwritableCollection<Product> CreatedProducts { get; }
    }
}
