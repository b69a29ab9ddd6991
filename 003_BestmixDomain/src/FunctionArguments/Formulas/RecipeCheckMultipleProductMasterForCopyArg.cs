/*
 * Holds the source recipe ids to check before copying, with the target recipes listed per source
 * id. The parameterless constructor leaves both properties null.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
    public class RecipeCheckMultipleProductMasterForCopyArg : CustomFunctionArgument
    {
        public RecipeCheckMultipleProductMasterForCopyArg()
        {
        }

        public RecipeCheckMultipleProductMasterForCopyArg(
            IEnumerable<int> sourceRecipesIds,
            Dictionary<int, List<Recipe>> targetRecipesBySourceId)
        {
            // The sequence is stored as given, so a deferred LINQ query is run again each time it
            // is enumerated.
            SourceRecipeIds = sourceRecipesIds;
            TargetRecipesBySourceId = targetRecipesBySourceId;
        }

        public IEnumerable<int> SourceRecipeIds { get; set; }
        public Dictionary<int, List<Recipe>> TargetRecipesBySourceId { get; set; }
    }
}
