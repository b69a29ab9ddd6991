/*
 * Reports what still refers to the parameters being removed from a declaration set. Three
 * dictionaries map each parameter id to the linked declaration ingredient ids, ingredient ids and
 * recipe ids.
 */
using System.Collections.Generic;

using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.DeclarationSets
{
    public class RemoveParametersFromDeclarationSetResult : CustomFunctionArgument
    {
        public RemoveParametersFromDeclarationSetResult(Dictionary<int, List<int>> linkedDeclarationIngredientsByParameterId, Dictionary<int, List<int>> linkedIngredientsByParameterId,
            Dictionary<int, List<int>> linkedRecipesByParameterId, bool hasReferences)
        {
            LinkedDeclarationIngredientsByParameterId = linkedDeclarationIngredientsByParameterId;
            LinkedIngredientsByParameterId = linkedIngredientsByParameterId;
            LinkedRecipesByParameterId = linkedRecipesByParameterId;
            // Stored exactly as passed and not worked out from the dictionaries, so it can
            // disagree with them. Unlike the dictionaries, it can also be changed after
            // construction.
            HasReferences = hasReferences;
        }

        /// <summary>
        /// Keyed by parameter id. Each value lists the ids of the linked declaration ingredients.
        /// </summary>
        public Dictionary<int, List<int>> LinkedDeclarationIngredientsByParameterId { get; }
        public Dictionary<int, List<int>> LinkedIngredientsByParameterId { get; }
        public Dictionary<int, List<int>> LinkedRecipesByParameterId { get; }
        public bool HasReferences { get; set; }
    }
}
