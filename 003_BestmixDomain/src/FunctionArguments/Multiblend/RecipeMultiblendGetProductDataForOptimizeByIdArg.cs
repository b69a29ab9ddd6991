/*
 * Requests product data for optimization by product id rather than recipe id; the id list is
 * stored by reference.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendGetProductDataForOptimizeByIdArg : CustomFunctionArgument
    {
        public RecipeMultiblendGetProductDataForOptimizeByIdArg(List<int> productIds)
        {
            ProductIds = productIds;
        }

        public List<int> ProductIds { get; }
    }
}
