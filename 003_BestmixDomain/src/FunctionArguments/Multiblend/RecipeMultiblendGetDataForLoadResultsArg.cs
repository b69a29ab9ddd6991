/*
 * Requests stored multiblend results for a set of recipe ids, with a multi-dimension flag, a
 * dimension id and the project dimension object.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendGetDataForLoadResultsArg : CustomFunctionArgument
    {
        public RecipeMultiblendGetDataForLoadResultsArg(
            List<int> recipeIds,
            bool isMultiDimension,
            int dimensionId,
            RecipeProjectDimension recipeProjectDimension)
        {
            RecipeIds = recipeIds;
            IsMultiDimension = isMultiDimension;
            // A non-nullable int whatever IsMultiDimension says, so a value is passed in both
            // cases.
            DimensionId = dimensionId;
            RecipeProjectDimension = recipeProjectDimension;
        }

        public List<int> RecipeIds { get; }
        public bool IsMultiDimension { get; }
        public int DimensionId { get; }
        public RecipeProjectDimension RecipeProjectDimension { get; }
    }
}
