/*
 * Gathers the inputs for building an editable multiblend recipe. These are merge data for the main
 * recipe and for each optimizable included recipe, the previous solution's composition and
 * analysis values, a price list id, an optional batch weight and a swing-constraint setting name.
 * Every value is fixed at construction and stored as given, with no null checks.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.PreviousSolution;
using Newtonsoft.Json;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public sealed class RecipeMultiblendGetDataForEditRecipeArg : CustomFunctionArgument
    {
        public RecipeMultiblendGetDataForEditRecipeArg(RecipeMultiblendMergeFormulaDataIntoRecipeArg mainRecipeData,
            List<RecipeMultiblendMergeFormulaDataIntoRecipeArg> optimizableIncludedRecipesData,
            List<MultiblendRecipeEditPreviousSolutionFormulaComposition> previousSolutionCompositionValues,
            List<PreviousSolutionFormulaAnalysis> previousSolutionAnalysisValues,
            int ingredientPricelistId,
            double? batchWeightOverride,
            string applySwingConstraintsSettingName)
        {
            MainRecipeData = mainRecipeData;
            // Uses the same merge type as MainRecipeData, so the main recipe and the included
            // recipes arrive in one shape.
            OptimizableIncludedRecipesData = optimizableIncludedRecipesData;
            PreviousSolutionCompositionValues = previousSolutionCompositionValues;
            PreviousSolutionAnalysisValues = previousSolutionAnalysisValues;
            // A plain int, unlike the nullable price list override on the post-processing
            // argument, so a concrete value has to be supplied.
            IngredientPricelistId = ingredientPricelistId;
            BatchWeightOverride = batchWeightOverride;
            ApplySwingConstraintsSettingName = applySwingConstraintsSettingName;
        }

        public RecipeMultiblendMergeFormulaDataIntoRecipeArg MainRecipeData { get; }
        public List<RecipeMultiblendMergeFormulaDataIntoRecipeArg> OptimizableIncludedRecipesData { get; }
        public List<MultiblendRecipeEditPreviousSolutionFormulaComposition> PreviousSolutionCompositionValues { get; }
        public List<PreviousSolutionFormulaAnalysis> PreviousSolutionAnalysisValues { get; }
        public int IngredientPricelistId { get; }
        public double? BatchWeightOverride { get; }
        public string ApplySwingConstraintsSettingName { get; }
    }
}
