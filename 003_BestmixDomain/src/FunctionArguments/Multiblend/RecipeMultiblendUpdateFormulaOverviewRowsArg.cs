/*
 * Passes a collection of recipe overview rows, together with the current dimension id, to an
 * update function; both values are set once in the constructor.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Multiblend.Rows;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendUpdateFormulaOverviewRowsArg : CustomFunctionArgument
{
    public RecipeMultiblendUpdateFormulaOverviewRowsArg(RecipeMultiblendRecipeOverviewRowCollection overviewRows,
        int currentDimensionId)
    {
        OverviewRows = overviewRows;
        CurrentDimensionId = currentDimensionId;
    }

    public RecipeMultiblendRecipeOverviewRowCollection OverviewRows { get; }
    public int CurrentDimensionId { get; }
}
