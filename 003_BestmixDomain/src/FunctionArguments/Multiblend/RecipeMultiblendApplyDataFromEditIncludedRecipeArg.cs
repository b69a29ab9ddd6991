/*
 * Carries an edited included recipe so that its data can be applied into the multiblend. The
 * recipe is fixed at construction, while the optional dimension id and affected recipe ids can be
 * set later and stay null until then.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendApplyDataFromEditIncludedRecipeArg : CustomFunctionArgument
    {
        public RecipeMultiblendApplyDataFromEditIncludedRecipeArg(Recipe editedRecipe)
        {
            EditedRecipe = editedRecipe;
        }

        public Recipe EditedRecipe { get; }
        public int? ChangedInDimensionId { get; set; }
        public List<int>? AffectedRecipeIds { get; set; }
    }
}
