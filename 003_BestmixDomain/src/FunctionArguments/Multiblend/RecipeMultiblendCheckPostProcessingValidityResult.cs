/*
 * Returns three things from the validity check: the main recipe ids, the included recipe ids
 * without a main, and the error messages.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendCheckPostProcessingValidityResult : CustomFunctionArgument
{
    public RecipeMultiblendCheckPostProcessingValidityResult(
        List<int> mainRecipeIds,
        List<int> includedRecipeIdsWithoutMain,
        FormulaMessageRowCollection errorMessages)
    {
        MainRecipeIds = mainRecipeIds;
        IncludedRecipeIdsWithoutMain = includedRecipeIdsWithoutMain;
        ErrorMessages = errorMessages;
    }

    /// <summary>
    /// Both id lists have setters, unlike ErrorMessages, so a caller can replace them after
    /// construction.
    /// </summary>
    public List<int> MainRecipeIds { get; set; }
    public List<int> IncludedRecipeIdsWithoutMain { get; set; }
    public FormulaMessageRowCollection ErrorMessages { get; }
}
