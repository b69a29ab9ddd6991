/*
 * Gives the current dimension id for building formula overview rows, plus an optional data
 * language id that is null when omitted. Both are fixed at construction.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendBuildFormulaOverviewRowsArg : CustomFunctionArgument
    {
        public RecipeMultiblendBuildFormulaOverviewRowsArg(int currentDimensionId, int? dataLanguageId = null)
        {
            DataLanguageId = dataLanguageId;
            CurrentDimensionId = currentDimensionId;
        }

        public int CurrentDimensionId { get; }
        public int? DataLanguageId { get; }
    }
}
