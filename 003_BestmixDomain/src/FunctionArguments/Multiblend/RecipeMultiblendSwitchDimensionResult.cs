/*
 * Returns the dimension that was switched to, together with its ingredient price list.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendSwitchDimensionResult : CustomFunctionArgument
    {
        /// <summary>
        /// Lets Newtonsoft.Json deserialize into the get-only properties by matching constructor
        /// parameter names to JSON keys.
        /// </summary>
        [JsonConstructor]
        public RecipeMultiblendSwitchDimensionResult(ListDimension dimension, ListIngredientPricelist ingredientPricelist)
        {
            Dimension = dimension;
            IngredientPricelist = ingredientPricelist;
        }
        public ListDimension Dimension { get; }
        public ListIngredientPricelist IngredientPricelist { get; }
    }
}
