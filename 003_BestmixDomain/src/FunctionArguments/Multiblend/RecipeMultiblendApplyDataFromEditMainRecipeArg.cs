/*
 * Carries an edited main recipe so that its data can be applied into the multiblend. The recipe
 * reference is fixed at construction.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendApplyDataFromEditMainRecipeArg : CustomFunctionArgument
    {
        public RecipeMultiblendApplyDataFromEditMainRecipeArg(Recipe editedRecipe)
        {
            EditedRecipe = editedRecipe;
        }

        public Recipe EditedRecipe { get; }
    }
}
