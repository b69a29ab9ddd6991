/*
 * Identifies the main recipe whose formula detail analysis rows are built, plus an optional
 * nutrient selection table id that may be null. Both are fixed at construction.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendBuildFormulaDetailAnalysisRowsArg : CustomFunctionArgument
    {
        public RecipeMultiblendBuildFormulaDetailAnalysisRowsArg(int mainRecipeId, int? nutrientSelectionTableId)
        {
            MainRecipeId = mainRecipeId;
            NutrientSelectionTableId = nutrientSelectionTableId;
        }

        public int MainRecipeId { get; }
        public int? NutrientSelectionTableId { get;  }
    }
}
