/*
 * Carries the input for creating recipe labels: the main recipe id, its main product master ids,
 * and whether the evaluation and financial equations run automatically. It also holds a nested
 * post-processing argument for generating products. Every member is read-only after construction.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.FunctionArguments.Recipes;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
    public class RecipeCreateRecipeLabelsArg : CustomFunctionArgument
    {
        public RecipeCreateRecipeLabelsArg(
            int mainRecipeId,
            List<int> mainProductMasterIds,
            bool automaticRunEvaluationEquation,
            bool automaticRunFinancialEquation,
            RecipePostProcessingGenerateProductsArg recipePostProcessingGenerateProductsArg)
        {
            MainRecipeId = mainRecipeId;
            MainProductMasterIds = mainProductMasterIds;
            AutomaticRunEvaluationEquation = automaticRunEvaluationEquation;
            AutomaticRunFinancialEquation = automaticRunFinancialEquation;
            // The nested argument is kept by reference, so changes made to it elsewhere are
            // visible through this property.
            RecipePostProcessingGenerateProductsArg = recipePostProcessingGenerateProductsArg;
        }

        public int MainRecipeId { get; }
        public List<int> MainProductMasterIds { get; }
        public bool AutomaticRunEvaluationEquation { get; }
        public bool AutomaticRunFinancialEquation { get; }
        public RecipePostProcessingGenerateProductsArg RecipePostProcessingGenerateProductsArg { get; }
    }
}
