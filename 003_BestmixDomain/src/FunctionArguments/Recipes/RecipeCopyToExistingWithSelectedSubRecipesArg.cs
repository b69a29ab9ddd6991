/*
 * Pairs a source main recipe id with an already loaded target recipe, the sub-recipe rows chosen
 * for copying to existing recipes, and a nested copy recipe argument.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Copy;

namespace Bestmix.Domain.FunctionArguments.Recipes
{
    public class RecipeCopyToExistingWithSelectedSubRecipesArg : CustomFunctionArgument
    {
        /// <summary>
        /// Leaves the id at 0 and the other properties null until they are assigned.
        /// </summary>
        public RecipeCopyToExistingWithSelectedSubRecipesArg()
        {
        }

        public RecipeCopyToExistingWithSelectedSubRecipesArg(
            int sourceMainRecipeId,
            Recipe targetRecipe,
            List<SubRecipeToExistingRow> subRecipeToExistingRows,
            CopyRecipeArgument copyRecipeArgument)
        {
            SourceMainRecipeId = sourceMainRecipeId;
            TargetRecipe = targetRecipe;
            SubRecipeToExistingRows = subRecipeToExistingRows;
            CopyRecipeArgument = copyRecipeArgument;
        }

        public int SourceMainRecipeId { get; set; }

        public Recipe TargetRecipe { get; set; }

        public List<SubRecipeToExistingRow> SubRecipeToExistingRows { get; set; }

        /// <summary>
        /// The nested argument is stored by reference and carried along as given.
        /// </summary>
        public CopyRecipeArgument CopyRecipeArgument { get; set; }
    }
}
