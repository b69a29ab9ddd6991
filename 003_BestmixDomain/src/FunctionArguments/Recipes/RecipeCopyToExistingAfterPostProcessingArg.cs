/*
 * Carries a copy from a loaded source recipe to existing target recipe ids, after post-processing,
 * together with the selected formula items and a reason for change.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Copy;

namespace Bestmix.Domain.FunctionArguments.Recipes
{
    /// <summary>
    /// Argument used for <see cref="NorrorelEntryPoints.Recipe_CopyToExistingAfterPostProcessingProcessCopy"/>
    /// </summary>
    public class RecipeCopyToExistingAfterPostProcessingArg : CustomFunctionArgument
    {
        /// <summary>
        /// Leaves all four properties null, so callers using this constructor must set them
        /// afterwards.
        /// </summary>
        public RecipeCopyToExistingAfterPostProcessingArg()
        {
        }

        public RecipeCopyToExistingAfterPostProcessingArg(
            Recipe sourceRecipe,
            List<int> targetRecipeIds,
            List<FormulaSelectionItem> formulaSelectionItems,
            string reasonForChange)
        {
            SourceRecipe = sourceRecipe;
            TargetRecipeIds = targetRecipeIds;
            FormulaSelectionItems = formulaSelectionItems;
            ReasonForChange = reasonForChange;
        }

        /// <summary>
        /// SourceRecipe is a whole Recipe object rather than an id, and the argument holds that
        /// object by reference.
        /// </summary>
        public Recipe SourceRecipe { get; set; }

        public List<int> TargetRecipeIds { get; set; }

        public List<FormulaSelectionItem> FormulaSelectionItems { get; set; }

        public string ReasonForChange { get; set; }
    }
}
