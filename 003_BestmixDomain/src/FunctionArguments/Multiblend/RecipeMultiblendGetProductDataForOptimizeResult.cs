/*
 * Returns product data row models for optimization. The recipe-data result uses the same row type,
 * so products arrive in one shape from both.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Multiblend.Models;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendGetProductDataForOptimizeResult : CustomFunctionArgument
    {
        public RecipeMultiblendGetProductDataForOptimizeResult(IList<RecipeMultiblendProductDataRowModel> products)
        {
            Products = products;
        }

        public IList<RecipeMultiblendProductDataRowModel> Products { get; }
    }
}
