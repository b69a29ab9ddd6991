/*
 * Custom function argument that returns two id lists, one of recipe ids and one of ration ids; the
 * constructor parameter rationsIds feeds RationIds.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.QueryDefinitions;

public class ExecuteFormulaQueryUsedIngredientResponse : CustomFunctionArgument
{
    public ExecuteFormulaQueryUsedIngredientResponse(List<int> recipeIds, List<int> rationsIds)
    {
        RecipeIds = recipeIds;
        RationIds = rationsIds;
    }

    public List<int> RecipeIds { get; set; }
    public List<int> RationIds { get; set; }
}
