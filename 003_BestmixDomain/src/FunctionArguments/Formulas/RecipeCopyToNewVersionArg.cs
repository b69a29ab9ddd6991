/*
 * Carries the input for copying a recipe to a new version: the source recipe id, a database copy
 * flag, the recipe, the reason for change and optional copy DTOs. The parameterless constructor
 * leaves every property at its default.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Copy;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
    public class RecipeCopyToNewVersionArg : CustomFunctionArgument
    {
        public RecipeCopyToNewVersionArg()
        {
        }

        public RecipeCopyToNewVersionArg(
            int sourceRecipeId,
            bool databaseCopy,
            Recipe recipe,
            string reasonForChange,
            List<CopyRecipeDto> copyRecipeDtos = null)
        {
            SourceRecipeId = sourceRecipeId;
            DatabaseCopy = databaseCopy;
            Recipe = recipe;
            ReasonForChange = reasonForChange;
            // Stays null when the caller omits the list.
            CopyRecipeDtos = copyRecipeDtos;
        }

        public int SourceRecipeId { get; set; }
        public bool DatabaseCopy { get; set; }
        public Recipe Recipe { get; set; }
        public string ReasonForChange { get; set; }
        public List<CopyRecipeDto> CopyRecipeDtos { get; set; }
    }
}
