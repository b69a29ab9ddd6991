/*
 * Carries an update of the ingredients linked to a declaration set: the declaration rows to
 * update, the rows to remove grouped by ingredient id, and the declaration set id.
 */
using System.Collections.Generic;

using Norrorel.Framework.Core;

using Bestmix.Domain.Dtos;

namespace Bestmix.Domain.FunctionArguments.DeclarationSets
{
    public class UpdateLinkedIngredientsArg : CustomFunctionArgument
    {
        public UpdateLinkedIngredientsArg(IEnumerable<IngredientDeclarationRow> ingredientDeclarationValuesToUpdate,
            Dictionary<int, List<IngredientDeclarationRow>> rowsToRemoveByIngredientId, int declarationSetId)
        {
            // The sequence is stored without being materialized, so a deferred query runs each
            // time it is enumerated.
            IngredientDeclarationValuesToUpdate = ingredientDeclarationValuesToUpdate;
            RowsToRemoveByIngredientId = rowsToRemoveByIngredientId;
            DeclarationSetId = declarationSetId;
        }

        /// <summary>
        /// The private setters mean these values can be set only by the constructor.
        /// </summary>
        public IEnumerable<IngredientDeclarationRow> IngredientDeclarationValuesToUpdate { get; private set; }
        public Dictionary<int, List<IngredientDeclarationRow>> RowsToRemoveByIngredientId { get; private set; }
        public int DeclarationSetId { get; private set; }
    }
}
