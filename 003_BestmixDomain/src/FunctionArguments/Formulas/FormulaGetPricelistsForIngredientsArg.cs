/*
 * Carries two id sets, one for ingredients and one for pricelists. Because they are HashSets, they
 * hold no duplicates.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
    public class FormulaGetPricelistsForIngredientsArg : CustomFunctionArgument
    {
        /// <summary>
        /// Ingredient ids come first here. Both parameters are HashSet&lt;int&gt;, so swapped
        /// arguments still compile.
        /// </summary>
        public FormulaGetPricelistsForIngredientsArg(HashSet<int> ingredientIds, HashSet<int> priceListIds)
        {
            IngredientIds = ingredientIds;
            PriceListIds = priceListIds;
        }
        
        public HashSet<int> PriceListIds { get; }
        public HashSet<int> IngredientIds { get;  }
    }
}
