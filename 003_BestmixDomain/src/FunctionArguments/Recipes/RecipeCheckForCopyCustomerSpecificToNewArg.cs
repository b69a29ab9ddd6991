using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Recipes
{
    /// <summary>
    /// Argument used for <see cref="NorrorelEntryPoints.Recipe_CheckForCopyCustomerSpecificToNew"/>.
    /// </summary>
    public class RecipeCheckForCopyCustomerSpecificToNewArg : CustomFunctionArgument
    {
        public RecipeCheckForCopyCustomerSpecificToNewArg(int sourceRecipeId, int? ingredientPricelistId)
        {
            SourceRecipeId = sourceRecipeId;
            IngredientPricelistId = ingredientPricelistId;
        }

        /// <summary>
        /// The id of the source recipe (customer specific) for the copy.
        /// </summary>
        public int SourceRecipeId { get; }

        /// <summary>
        /// The id of the ingredient pricelist for the source recipe (for the customer). If NULL, no pricelist has been
        /// assigned to the customer.
        /// </summary>
        public int? IngredientPricelistId { get; }
    }
}
