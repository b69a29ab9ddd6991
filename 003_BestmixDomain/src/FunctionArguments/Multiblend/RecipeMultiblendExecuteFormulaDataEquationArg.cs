/*
 * Carries one equation id and a map from dimension id to recipe ids for executing a formula data
 * equation. The map is stored by reference, not copied.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendExecuteFormulaDataEquationArg : CustomFunctionArgument
{
    public RecipeMultiblendExecuteFormulaDataEquationArg(
        int equationId,
        Dictionary<int, List<int>> recipeIdsByDimensionId)
    {
        EquationId = equationId;
        RecipeIdsByDimensionId = recipeIdsByDimensionId;
    }

    public int EquationId { get; }
    public Dictionary<int, List<int>> RecipeIdsByDimensionId { get; }
}
