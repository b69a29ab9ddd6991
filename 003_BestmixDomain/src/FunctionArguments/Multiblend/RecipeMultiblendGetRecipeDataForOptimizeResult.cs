/*
 * Returns recipe rows and product rows for optimization, plus a lookup from product master id to
 * the typed id of the active product.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Multiblend.Models;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendGetRecipeDataForOptimizeResult : CustomFunctionArgument
    {
        public RecipeMultiblendGetRecipeDataForOptimizeResult(
            IList<RecipeMultiblendRecipeDataGetRowModel> recipes,
            IList<RecipeMultiblendProductDataRowModel> products,
            Dictionary<int, NorrorelTypedId> activeProductTypedIdByProductMasterId)
        {
            Recipes = recipes;
            Products = products;
            ActiveProductTypedIdByProductMasterId = activeProductTypedIdByProductMasterId;
        }

        public IList<RecipeMultiblendRecipeDataGetRowModel> Recipes { get; }
        public IList<RecipeMultiblendProductDataRowModel> Products { get; }
        /// <summary>
        /// A plain Dictionary, so reading an absent product master id through the indexer throws
        /// KeyNotFoundException; TryGetValue avoids that.
        /// </summary>
        public Dictionary<int, NorrorelTypedId> ActiveProductTypedIdByProductMasterId { get; }
    }
}
