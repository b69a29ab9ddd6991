/*
 * Returns the row models for a ration: the linked active product id, the ration row, its recipe
 * and product rows, and a lookup from product master id to the active product's typed id. Every
 * member is read-only after construction.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Formulas;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
    public class RationGetFormulaRowModelsResult : CustomFunctionArgument
    {
        public RationGetFormulaRowModelsResult(
            int linkedActiveProductId,
            RationRowModel ration,
            List<RecipeRowModel> recipes,
            List<ProductRowModel> products,
            Dictionary<int, NorrorelTypedId> activeProductTypedIdByProductMasterId)
        {
            LinkedActiveProductId = linkedActiveProductId;
            Ration = ration;
            Recipes = recipes;
            Products = products;
            ActiveProductTypedIdByProductMasterId = activeProductTypedIdByProductMasterId;
        }

        public int LinkedActiveProductId { get; }
        public RationRowModel Ration { get; }
        public List<RecipeRowModel> Recipes { get; }
        public List<ProductRowModel> Products { get; }
        /// <summary>
        /// The indexer throws KeyNotFoundException for a product master id with no entry, so
        /// TryGetValue suits ids that may be absent.
        /// </summary>
        public Dictionary<int, NorrorelTypedId> ActiveProductTypedIdByProductMasterId { get; }
    }
}
