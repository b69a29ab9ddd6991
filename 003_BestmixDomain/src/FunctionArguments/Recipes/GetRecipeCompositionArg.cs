/*
 * Names one recipe composition request by recipe and customer ids, with a dimension id that may be
 * null; all three stay publicly settable after construction.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Recipes
{
    public class GetRecipeCompositionArg : CustomFunctionArgument
    {
        public GetRecipeCompositionArg(
            int recipeId, int customerId, int? dimensionId)
        {
            RecipeId = recipeId;
            CustomerId = customerId;
            DimensionId = dimensionId;
        }

        public int RecipeId { get; set; }
        public int CustomerId { get; set; }
        public int? DimensionId { get; set; }
    }
}
